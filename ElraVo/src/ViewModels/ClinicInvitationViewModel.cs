using System.Linq;
using ElraVo.Api;
using ElraVo.Api.V2;
using ElraVo.Views;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// The clinic invitation popup: who invites. Accepting and declining are the Clinic's
    /// commands.
    /// </summary>
    public class ClinicInvitationViewModel
    {
        public ClinicViewModel Clinic { get; set; }

        public string ClinicInvitation_ClinicName => Clinic?.ClinicName ?? "";

        /// <summary>
        /// The inviting clinician's honorific and names, e.g. "Dr Jane Doe".
        /// </summary>
        public string ClinicInvitation_InvitedBy
        {
            get
            {
                var clinician = Clinic?.Model.Clinician;
                return clinician == null ? "" : string.Join(" ", new[] { clinician.Honorific, clinician.FirstName, clinician.LastName }.Where(name => !string.IsNullOrEmpty(name)));
            }
        }

        /// <summary>
        /// The answer goes to the server through the Clinic, so the cacher and container are not
        /// kept here.
        /// </summary>
        public ClinicInvitationViewModel(ResponseCacher<PatientClinicConnectionsResponseModel> cacher, SubPageContainer container)
        {
        }
    }
}
