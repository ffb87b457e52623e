/*
 * Shows an Acr.UserDialogs action sheet and turns the user's choice into an awaitable string. One
 * TaskCompletionSource is shared by every button callback, and the method awaits it after the
 * sheet is shown. On Android, a cancel entry with no label is also added, and its callback
 * completes the same task.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace ElraVo
{
    public static class ActionSheet
    {
        public static async Task<string> ShowImplicitCancel(string title, params string[] buttons)
        {
            var taskCompletionSource = new TaskCompletionSource<string>();

            var config = new ActionSheetConfig();
            if (title != null)
            {
                config.Title = title;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                config.SetCancel("", () =>
                {
                    taskCompletionSource.TrySetResult("");
                });
            }

            foreach (var btn in buttons)
            {
                config.Add(btn, () =>
                {
                    // TrySetResult lets only the first completion count, so a second callback is
                    // ignored instead of throwing.
                    taskCompletionSource.TrySetResult(btn);
                });
            }

            Acr.UserDialogs.UserDialogs.Instance.ActionSheet(config);
            return await taskCompletionSource.Task;
        }
    }
}
