/*
 * One clinic connection as shown in lists and popups. It formats the clinic name and join date
 * from the model and offers the commands the views bind. These commands present the invitation
 * popup, send an accept or decline to the main API, or open settings. Respond writes the new
 * status into the model only after the server call succeeds and then raises CanConnect. Close
 * dismisses the top subpage and reports to PopupsManager that the clinic invitation popup is no
 * longer presenting. Every path through Respond except a successful decline ends in Close.
 */
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ElraVo.Api;
using ElraVo.Localization;
using ElraVo.Managers;
using ElraVo.Models;
using ElraVo.SubPages;
using ElraVo.SubPages.ClinicConnection;
using ElraVo.Views;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// One clinic connection. Its commands show the invitation, answer it to the server and lead
    /// through the popups that follow: accepting closes the invitation, declining shows the
    /// declined popup.
    /// </summary>
    public class ClinicViewModel : INotifyPropertyChanged
    {
        private readonly ClinicConnectionModel model;
        private readonly SubPageContainer container;

        public event PropertyChangedEventHandler PropertyChanged;

        public ClinicConnectionModel Model => model;

        public string ClinicName => model.Clinic?.Name ?? "";

        /// <summary>
        /// The local join date as day number, full month name and four-digit year, in the UI
        /// culture.
        /// </summary>
        public string DateText => model.LocalDateJoined.ToString("d MMMM yyyy", LangUtils.GetCurrentUiCulture());

        /// <summary>
        /// A pending invitation, or one declined before, can still be accepted.
        /// </summary>
        public bool CanConnect => model.Status == ClinicConnectionModel.ConnectionStatuses.PENDING || model.Status == ClinicConnectionModel.ConnectionStatuses.DISMISSED;

        public ICommand ShowInvitationCommand { get; }
        public ICommand AcceptCommand { get; }
        public ICommand DenyCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand GoToSettingsCommand { get; }

        public ClinicViewModel(ClinicConnectionModel model, SubPageContainer container)
        {
            this.model = model;
            this.container = container;

            // Each command wraps an async lambda that Command runs without awaiting, so each
            // handler finishes in the background.
            ShowInvitationCommand = new Command(async () => await container.PresentSubPage(new ClinicInvitationPopup(this), SubPageTransition.SlideVertical));
            AcceptCommand = new Command(async () => await Respond(true));
            DenyCommand = new Command(async () => await Respond(false));
            CloseCommand = new Command(async () => await Close());
            // The current subpage is closed first, so settings opens over what remains beneath it.
            GoToSettingsCommand = new Command(async () =>
            {
                await Close();
                await container.PresentSubPage(new SettingsSubPage(), SubPageTransition.SlideHorizontal);
            });
        }

        /// <summary>
        /// A failed answer is shown as an alert and closes the invitation as it is.
        /// </summary>
        private async Task Respond(bool accept)
        {
            // Stays false when the call throws, so a failed decline ends in Close, just like an
            // accept.
            var declined = false;
            try
            {
                await App.AppManager.MainApiClient.SetClinicConnection(model.Clinic?.Id, accept);
                App.AppManager.TrackingManager.TrackClinicInvitationResponse(ClinicName, accept);

                // Reached only after the server call returns. On an ApiClientException the model
                // keeps its old status and CanConnect is not raised.
                model.Status = accept ? ClinicConnectionModel.ConnectionStatuses.ACTIVE : ClinicConnectionModel.ConnectionStatuses.DISMISSED;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanConnect)));
                declined = !accept;
            }
            catch (ApiClientException ex)
            {
                await Alert.ShowFromException(ex);
            }

            // A successful decline swaps the invitation popup for the declined popup. This branch
            // skips Close, so PopupsManager is not told here that the invitation popup ended.
            if (declined)
            {
                await container.DismissCurrentSubPage(SubPageTransition.SlideVertical);
                await container.PresentSubPage(new ClinicInvitationDeniedPopup(this), SubPageTransition.SlideVertical);
            }
            else
            {
                await Close();
            }
        }

        /// <summary>
        /// Dismisses whichever subpage is on top, then reports the clinic invitation popup as no
        /// longer presenting. It runs after an accept, after a failure, for the close command and
        /// before settings opens.
        /// </summary>
        private async Task Close()
        {
            await container.DismissCurrentSubPage(SubPageTransition.SlideVertical);
            App.AppManager.PopupsManager.IsPopupPresenting(false, PopupType.ClinicInvitation);
        }
    }
}
