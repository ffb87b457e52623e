/*
 * Keeps the activity's content view as tall as the visible part of the window: each global layout
 * pass measures the visible display frame and, when its height has changed, sets the view's layout
 * height to it and requests a new layout. The instance created by assistActivity is referenced
 * only by its GlobalLayout handler.
 */
using System;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Graphics;

namespace ElraVo.Droid
{
    public class AndroidBug5497Workaround
    {
        View mChildOfContent;
        int usableHeightPrevious;
        FrameLayout.LayoutParams frameLayoutParams;

        public static void assistActivity(Activity activity)
        {
            new AndroidBug5497Workaround(activity);
        }

        private AndroidBug5497Workaround(Activity activity)
        {
            FrameLayout content = (FrameLayout)activity.FindViewById(Android.Resource.Id.Content);
            mChildOfContent = content?.GetChildAt(0);
            ViewTreeObserver viewTreeObserver = mChildOfContent?.ViewTreeObserver;

            if (viewTreeObserver == null) return;

            viewTreeObserver.GlobalLayout += (object sender, EventArgs e) =>
            {
                PossiblyResizeChildOfContent();
            };

            frameLayoutParams = (FrameLayout.LayoutParams)mChildOfContent?.LayoutParameters;
        }

        private void PossiblyResizeChildOfContent()
        {
            int usableHeightNow = ComputeUsableHeight();
            if (usableHeightNow != usableHeightPrevious)
            {

                if(mChildOfContent != null && mChildOfContent.RootView != null && frameLayoutParams != null)
                {
                    int usableHeightSansKeyboard = mChildOfContent.RootView.Height;
                    int heightDifference = usableHeightSansKeyboard - usableHeightNow;

                    // This equals usableHeightNow: a root of 2000 and a visible height of 1200
                    // give a difference of 800 and a height of 2000 - 800 = 1200.
                    frameLayoutParams.Height = usableHeightSansKeyboard - heightDifference;

                    mChildOfContent.RequestLayout();
                    // This starts at 0, so the first layout with a nonzero visible height resizes
                    // the view; it is updated only after a resize is applied.
                    usableHeightPrevious = usableHeightNow;
                }
            }
        }

        private int ComputeUsableHeight()
        {
            Rect r = new Rect();
            mChildOfContent?.GetWindowVisibleDisplayFrame(r);
            return (r.Bottom - r.Top);
        }
    }
}
