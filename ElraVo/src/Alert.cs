/*
 * Shows user-facing alerts. Show wraps Xamarin.Forms page alerts, and the fixed error dialogs use
 * UserDialogs with localized Lang texts. ShowFromException maps an exception's type onto one of
 * those dialogs, and StimulationBlockedError further picks its message from the exception's block
 * type.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Resources;
using Acr.UserDialogs;
using ElraVo.Api;
using ElraVo.Localization;
using StimulationBlockedException = ElraVo.Api.StimulationBlockedException;

namespace ElraVo
{
    public static class Alert
    {
        /// <summary>
        /// Returns true only when a negative button is given and the user taps the first button;
        /// the one-button form always yields false.
        /// </summary>
        public static async Task<bool> Show(Page page, string title, string message, string firstButton, string negativeButton = null)
        {
            var result = false;

            if (negativeButton == null)
            {
                await page.DisplayAlert(title, message, firstButton);
            }
            else
            {
                result = await page.DisplayAlert(title, message, firstButton, negativeButton);
            }

            return result;
        }
        
        public static async Task NetworkError()
        {
            await UserDialogs.Instance.AlertAsync(Lang.NetworkErrorAlert_text, Lang.NetworkErrorAlert_title, Lang.Alert_close);
        }
        
        public static async Task UnexpectedError()
        {
            await UserDialogs.Instance.AlertAsync(Lang.UnexpectedErrorAlert_text, Lang.UnexpectedErrorAlert_title, Lang.Alert_close);
        }
        
        public static async Task MaintenanceModeError()
        {
            await UserDialogs.Instance.AlertAsync(Lang.MaintenanceModeAlert_text, Lang.MaintenanceModeAlert_title, Lang.Alert_close);
        }
        
        public static async Task TooManyRequestsError()
        {
            await UserDialogs.Instance.AlertAsync(Lang.TooManyRequestsAlert_text, Lang.TooManyRequestsAlert_title, Lang.Alert_close);
        }
        
        public static async Task StimulationBlockedError(StimulationBlockedException ex)
        {
            // The null-conditional chain sends a null exception or a missing ErrorMeta to the
            // default arm, so it gets the device-disabled text, the same as any unrecognized block
            // type.
            var errorMessage = ex?.ErrorMeta?.BlockType switch
            {
                "device-disabled" => Lang.CantStimulate_DeviceDisabled,
                "device-blacklisted" => Lang.CantStimulate_DeviceBlacklisted,
                "needs-firmware-update" => Lang.CantStimulate_FirmwareOutdated,
                "user-stimulation-limit" => Lang.CantStimulate_StimulationLimitReached,
                "license-too-many-members" => Lang.CantStimulate_TooManyLicenseMembers,
                _ => Lang.CantStimulate_DeviceDisabled            
            };

            await UserDialogs.Instance.AlertAsync(errorMessage, Lang.Toolbar_CantStimulateScheduledStimulation_Title,
                Lang.Alert_close);
        }

        /// <summary>
        /// The checks run in order and each exception gets exactly one dialog; any type not listed,
        /// including null, falls through to the unexpected-error alert.
        /// </summary>
        public static async Task ShowFromException(System.Exception ex)
        {
            if (ex is NetworkException)
            {
                await NetworkError();
            }
            else if (ex is MaintenanceModeException)
            {
                await MaintenanceModeError();
            }
            else if (ex is TooManyRequestsException)
            {
                await TooManyRequestsError();
            } 
            else if (ex is StimulationBlockedException e)
            {
                await StimulationBlockedError(e);
            }
            else
            {
                await UnexpectedError();
            }
        }
    }
}
