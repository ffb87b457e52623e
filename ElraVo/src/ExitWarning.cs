/*
 * Runs an action, but may first ask for confirmation when the headset is stimulating and leaving
 * the app would interrupt it. Platform flags choose whether the check applies. PiP on Android, or
 * background stimulation on iOS, skips the prompt.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using ElraVo.Localization;
using ElraVo.Utils;

namespace ElraVo
{
    public static class ExitWarning
    {
        public static async Task ExecuteWithExitWarning(
            System.Func<Task> action, bool checkOniOS = false, bool checkOnAndroid = true
        )
        {
            
            if (App.AppManager.Headset.IsStimulating)
            {
                // && binds tighter than ||, so each platform is paired with its own flag. With the
                // defaults, iOS always runs the action directly.
                if (checkOnAndroid && Device.RuntimePlatform == Device.Android || 
                    checkOniOS && Device.RuntimePlatform == Device.iOS)
                {
                    if (Device.RuntimePlatform == Device.Android && PlatformUtils.IsPipAvailable() ||
                        Device.RuntimePlatform == Device.iOS && PlatformUtils.AllowStimulationInBackground())
                    {
                        await action();
                    }
                    else
                    {
                        // Example: on Android, stimulating, with no PiP available, the action runs
                        // only if the user picks "leave the app".
                        if (await AskUserIfLeavesTheApp())
                        {
                            await action();
                        }
                    }
                }
                else
                {
                    await action();
                }
            }
            else
            {
                await action();
            }
            
        }
        private static Task<bool> AskUserIfLeavesTheApp()
        {
            return UserDialogs.Instance.ConfirmAsync(Lang.AskUserIfStaysInTheApp_Message,
                okText: Lang.AskUserIfStaysInTheApp_Leave_the_app, cancelText: Lang.AskUserIfStaysInTheApp_Stay_in_app);
        }
    }
}
