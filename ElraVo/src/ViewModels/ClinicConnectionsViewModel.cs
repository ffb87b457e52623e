using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Localization;
using ElraVo.Models;
using ElraVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// The clinic page: the user's clinic connections, or how to get connected when there are
    /// none. Ended (inactive) connections are not listed.
    /// </summary>
    public class ClinicConnectionsViewModel : INotifyPropertyChanged
    {
        private readonly ResponseCacher<PatientClinicConnectionsResponseModel> cacher;
        private readonly SubPageContainer container;
        private IEnumerable<ClinicViewModel> clinics;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null until the connections have loaded, so that neither section shows before.
        /// </summary>
        public IEnumerable<ClinicViewModel> Clinics
        {
            get => clinics;
            private set
            {
                clinics = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Clinics)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowConnectedClinics)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowSharingInformation)));
            }
        }

        public bool ShowConnectedClinics => Clinics?.Any() == true;

        public bool ShowSharingInformation => Clinics?.Any() == false;

        /// <summary>
        /// Shares the app's message and link, for example with a clinic.
        /// </summary>
        public ICommand ShareCommand { get; }

        public ClinicConnectionsViewModel(ResponseCacher<PatientClinicConnectionsResponseModel> cacher, SubPageContainer container)
        {
            this.cacher = cacher;
            this.container = container;

            ShareCommand = new Command(async () =>
            {
                App.AppManager.TrackingManager.TrackShareClinicClicked();
                await ExitWarning.ExecuteWithExitWarning(() => Share.RequestAsync(new ShareTextRequest
                {
                    Text = Lang.SharedMessage,
                    Uri = Lang.WebsiteAppUrl,
                }), false, true);
            });
        }

        /// <summary>
        /// Shows the cached connections first, then the server's when they differ.
        /// </summary>
        public void Init()
        {
            cacher.LoadResponse(ShowClinics, (response, isUpdated) =>
            {
                if (isUpdated != false)
                {
                    ShowClinics(response);
                }
            });
        }

        private void ShowClinics(PatientClinicConnectionsResponseModel response)
        {
            Clinics = (response?.ClinicConnections ?? new List<ClinicConnectionModel>())
                .Where(connection => connection.Status != ClinicConnectionModel.ConnectionStatuses.INACTIVE)
                .Select(connection => new ClinicViewModel(connection, container))
                .ToList();
        }
    }
}
