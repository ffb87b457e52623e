/*
 * Attached ScrollTo property for CollectionView: binding an item to it scrolls the view to center
 * that item without animation, and on any other element the change is ignored.
 */
using System;
using Xamarin.Forms;

namespace ElraVo.Utils
{
    public class CollectionViewExtensions
    {
        public static BindableProperty ScrollToProperty = BindableProperty
           .CreateAttached("ScrollTo", typeof(object), typeof(Nullable), null, BindingMode.OneWay, null, HandleChanged);

        public static object GetScrollTo(BindableObject view)
        {
            return view.GetValue(ScrollToProperty);
        }

        public static void SetScrollTo(BindableObject view, object cmd)
        {
            view.SetValue(ScrollToProperty, cmd);
        }

        /// <summary>
        /// Runs only when the value changes, so setting the same item again does not scroll again.
        /// </summary>
        static void HandleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as CollectionView)?.ScrollTo(newValue, null, ScrollToPosition.Center, false);
        }
    }
}
