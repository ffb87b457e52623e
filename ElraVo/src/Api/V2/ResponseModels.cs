/*
 * Declares the shapes of the v2 API answers that PerformRequest decodes with Newtonsoft.Json, each
 * JsonProperty naming the snake_case field it reads. The success models serve as the T of a
 * request. The error models fit a RequestException's ResponseString, and three of their Meta types
 * are the ErrorMeta types carried by StimulationBlockedException, LicenseException and
 * LicenseInvitationException.
 */
using System.Collections.Generic;
using ElraVo.Models;
using Newtonsoft.Json;

namespace ElraVo.Api.V2
{
    #region Response models

    public class MadrsResponseModel
    {
	    [JsonProperty("madrs_results")]
	    public IList<MadrsResultModel> MadrsResults { get; set; }
    }

    public class GetRecoveryFirmwareResponseModel
    {
	    [JsonProperty("firmware_update")]
	    public FirmwareUpdateModel FirmwareUpdate { get; set; }
    }

    /// <summary>
    /// Deriving from ComparableResponseModel lets ResponseCacher report isUpdated for this answer;
    /// both properties are settable, so both take part in ContentEquals.
    /// </summary>
    public class MainLicenseResponseModel : ComparableResponseModel
    {
	    [JsonProperty("license")]
	    public LicenseModel License { get; set; }

	    [JsonProperty("seats")]
	    public SeatsModel Seats { get; set; }
    }

    /// <summary>
    /// A missing "accepted" field leaves Accepted false, the same as a refusal.
    /// </summary>
    public class FlownautsResponseModel
    {
	    [JsonProperty("accepted")]
	    public bool Accepted { get; set; }
    }

    public class ClinicianClinicConnectionsResponseModel
    {
	    [JsonProperty("is_active_clinician")]
	    public bool IsActiveClinician { get; set; }
    }

    #endregion

    #region Error response models

    public class InitStimulationErrorResponseModel
    {
	    [JsonProperty("error_code")]
	    public string ErrorCode { get; set; }

	    [JsonProperty("meta")]
	    public InitStimulationErrorMetaModel Meta { get; set; }
    }

    public class RegisterLicenseOwnerErrorResponseModel
    {
	    [JsonProperty("error_code")]
	    public string ErrorCode { get; set; }

	    [JsonProperty("meta")]
	    public RegisterLicenseOwnerErrorMetaModel Meta { get; set; }
    }

    public class LicenseInvitationErrorResponseModel
    {
	    [JsonProperty("error_code")]
	    public string ErrorCode { get; set; }

	    [JsonProperty("meta")]
	    public LicenseInvitationErrorMetaModel Meta { get; set; }
    }

    /// <summary>
    /// The reason for a refused sign-up is the error code inside meta.
    /// </summary>
    public class RegisterUserErrorResponseModel
    {
	    [JsonProperty("meta")]
	    public RegisterUserErrorMetaModel Meta { get; set; }
    }

    /// <summary>
    /// As in the other error models, a field absent from the body stays null after decoding.
    /// </summary>
    public class DeleteUserErrorResponseModel
    {
	    [JsonProperty("error_code")]
	    public string ErrorCode { get; set; }

	    [JsonProperty("meta")]
	    public DeleteUserErrorMetaModel Meta { get; set; }
    }

    #endregion
}
