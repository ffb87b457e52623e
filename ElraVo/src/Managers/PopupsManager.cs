/*
 * Collects in-app popups from three separate checks and hands them out one at a time through
 * NewPopup. Nothing is raised until all of CheckForAlertItems, CheckForClinicInvitations and
 * CheckForStimulationEnabled have been called and no popup is on screen. The UI reports shows and
 * dismissals through IsPopupPresenting, which takes the closed type off the queue and tries the
 * next. Invitation popups go to the front of the queue, and the other types wait in the order they
 * arrived.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Models;
using Xamarin.Forms;

namespace ElraVo.Managers
{
    public class PopupsManager
    {
        /// <summary>
        /// Seconds to wait before raising NewPopup, that is 500 ms.
        /// </summary>
        private const float showDialogDelay = 0.5f;

        private UserManager userManager;
        private ResponseCacher<PatientClinicConnectionsResponseModel> clinicConnectionCacher;
        private ResponseCacher<UserTreatmentProgramResponseModel> userTreatmentProgramCacher;

        /// <summary>
        /// The head is the next popup to raise. AddPopupToQueue checks Contains, so each type is
        /// held at most once.
        /// </summary>
        private List<PopupType> popUpQueue = new List<PopupType>();

        public ClinicConnectionModel ClinicModel { get; set; }
        public delegate void NewPopupEventHandler(PopupType popUpType);
        public event NewPopupEventHandler NewPopup;
        public string OwnerEmail { get; set; }
        public bool IsPresenting { get; set; }

        /// <summary>
        /// These flags are set at the start of their check, even when the check ends early, so the
        /// gate in ShowNextPopup opens once all three checks have been called, not once each has
        /// found something.
        /// </summary>
        private bool hasCheckedAlertItems;
        private bool hasCheckedClinicInvitation;
        private bool hasCheckedStimulationEnabled;

        public PopupsManager(UserManager userManager)
        {
            this.userManager = userManager;
            clinicConnectionCacher = userManager.PatientClinicConnectionsResponseCacher;
            userTreatmentProgramCacher = userManager.UserTreatmentProgramCacher;
        }

        /// <summary>
        /// The UI calls this with true when a popup appears and with false when it closes.
        /// Recording StimulationEnabled as shown and saving it makes later
        /// CheckForStimulationEnabled calls return at once.
        /// </summary>
        public void IsPopupPresenting(bool isPresenting, PopupType popUpType)
        {
            IsPresenting = isPresenting;
            if (isPresenting == false)
            {
                if (popUpQueue.Contains(popUpType))
                {
                    popUpQueue.Remove(popUpType);
                }

                if (popUpType == PopupType.StimulationEnabled)
                {
                    userManager.CurrentUserSettings.HasShownStimulationUnlockedDialog = true;
                    userManager.SaveUserSettings();
                }

                ShowNextPopup();
            }
        }

        public void CheckForAlertItems(IList<TreatmentProgramItemModel> alertItems)
        {
            hasCheckedAlertItems = true;

            // A null list still counts as checked, so it does not hold back the other popups.
            if (alertItems == null)
            {
                return;
            }

            // Only the first item of each type is used.
            var stimulationResetAvailableItem = alertItems.Where(item => item.Type == "stimulation-reset-available-alert").FirstOrDefault();
            var licenseMemberItem = alertItems.Where(item => item.Type == "license-member-invitation").FirstOrDefault();

            if (stimulationResetAvailableItem != null)
            {
                AddPopupToQueue(PopupType.StimulationResetAvailable);
            }

            if(licenseMemberItem != null)
            {
                // OwnerEmail stays null when Meta is missing, but the invitation popup is still
                // queued.
                OwnerEmail = licenseMemberItem?.Meta?.LicenseInvitationOwnerEmail;
                AddPopupToQueue(PopupType.HeadsetAccountInvitation);
            }
        }

        public async Task CheckForClinicInvitations()
        {
            hasCheckedClinicInvitation = true;

            // OnClinicsLoaded runs as the cacher's callback once a response is available.
            await clinicConnectionCacher.LoadResponse(OnClinicsLoaded);
        }

        public async Task CheckForStimulationEnabled()
        {
            hasCheckedStimulationEnabled = true;

            // The unlocked dialog is skipped if it was already shown, if the program has a
            // mandatory item, or if the cached next-stimulation response is missing or disallows
            // stimulation.
            if (userManager.CurrentUserSettings.HasShownStimulationUnlockedDialog)
            {
                return;
            }

            var userProgram = await userManager.UserTreatmentProgramCacher.LoadCachedResponse();
            if (userProgram != null && userProgram.MandatoryItem != null)
            {
                return;
            }

            var nextStimulationResponse = await userManager.NextStimulationCacher.LoadCachedResponse();

            if (nextStimulationResponse == null || !nextStimulationResponse.IsStimulationAllowed)
            {
                return;
            }

            var userProfile = await userManager.ProfileResponseCacher.LoadCachedResponse();

            // A cached profile is handled at once; otherwise the profile is loaded and
            // CheckIfUserHasStimulated runs as the callback.
            if (userProfile != null)
            {
                CheckIfUserHasStimulated(userProfile, true);
            }
            else
            {
                await userManager.ProfileResponseCacher.LoadResponse(CheckIfUserHasStimulated);
            }
        }

        private void CheckIfUserHasStimulated(UserProfileResponseModel userProfile, bool? isUpdated)
        {
            // A user who has already stimulated gets no unlocked popup, but ShowNextPopup still
            // runs so that popups queued by the other checks can appear.
            if (userProfile.StimulatedTime > 0)
            {
                ShowNextPopup();
                return;
            }

            AddPopupToQueue(PopupType.StimulationEnabled);
        }

        private void OnClinicsLoaded(PatientClinicConnectionsResponseModel responseModel, bool? isUpdated)
        {
            // Only the first pending connection becomes ClinicModel, so one clinic invitation is
            // handled at a time.
            var pending = responseModel.ClinicConnections.FirstOrDefault(x => x.Status == "pending");

            if (pending == null)
            {
                ShowNextPopup();
                return;
            }

            ClinicModel = pending;
            AddPopupToQueue(PopupType.ClinicInvitation);
        }

        private void AddPopupToQueue(PopupType popUpType)
        {
            if (!popUpQueue.Contains(popUpType))
            {
                switch (popUpType)
                {
                    case PopupType.ClinicInvitation:
                    case PopupType.HeadsetAccountInvitation:
                        // Goes to the front: with [StimulationResetAvailable] queued, adding
                        // ClinicInvitation gives [ClinicInvitation, StimulationResetAvailable],
                        // and adding HeadsetAccountInvitation after that puts it first.
                        popUpQueue.Insert(0, popUpType);
                        break;
                    default:
                        popUpQueue.Add(popUpType);
                        break;
                }
            }

            // Runs even when the type was already queued, which gives a stalled queue another
            // chance to show.
            ShowNextPopup();
        }

        /// <summary>
        /// async void, so callers do not wait for the delay. The head is raised but stays queued;
        /// only IsPopupPresenting(false) removes it.
        /// </summary>
        private async void ShowNextPopup()
        {
            if (!IsPresenting && hasCheckedStimulationEnabled == true && hasCheckedAlertItems == true && hasCheckedClinicInvitation == true && popUpQueue.Count() > 0)
            {
                await Task.Delay(TimeSpan.FromSeconds(showDialogDelay));
                NewPopup?.Invoke(popUpQueue.FirstOrDefault());
            }
        }
    }
}
