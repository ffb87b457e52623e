/*
 * Wraps the server's v2 endpoints in typed async methods for the rest of the app. Each public
 * method builds a relative URL and an optional body (dictionary, anonymous object or model), then
 * calls the inherited PerformRequest with an HTTP verb name and the type to deserialize the reply
 * into. Authorize stores the returned token in the inherited AuthToken, state that later calls on
 * the same instance share, and DeleteUser briefly changes the instance's timeout. Several methods
 * catch RequestException and turn certain status codes and decoded error bodies into domain
 * exceptions, reporting failures through the app's tracking manager. The response models map
 * snake_case JSON fields through Newtonsoft attributes, and some add filtered or local-time views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ElraVo.Managers;
using ElraVo.Models;
using Newtonsoft.Json;

namespace ElraVo.Api.V2
{
	/**
	 * ApiClient specific to Flow.
	 *
	 * Exposes methods resembling the API http requests
	 * as one might expect to be able to access api endpoints
	 * from the main app code.
	 */
    public class MainApiClient : ApiClient
    {
        /// <summary>
        /// Runs the base constructor with apiUrl first, then sets the instance's ApiVersion to
        /// "v2", overwriting any value the base set.
        /// </summary>
        public MainApiClient(string apiUrl) : base(apiUrl)
        {
            ApiVersion = "v2";
        }

        /// <summary>
        /// Sends the email under the "username" key, not "email", and returns the whole reply so
        /// callers also get the user model.
        /// </summary>
        public async Task<AuthResponseModel> Authorize(string email, string password)
        {
            var dataDict = new Dictionary<string, string>
            {
                {"username", email},
                {"password", password},
            };
            var responseModel = await PerformRequest<AuthResponseModel>("auth/", "POST", dataDict);
            // The token is kept on this client instance only after the request returns. If
            // PerformRequest throws, AuthToken keeps its previous value.
            AuthToken = responseModel.Token;
            return responseModel;
        }

        /// <summary>
        /// Sends email, password and lang as a POST form and returns only the echoed email from the
        /// reply.
        /// </summary>
        public async Task<RegisterResponseModel> Register(string email, string password, string lang)
        {
            var dataDict = new Dictionary<string, string>
            {
                {"email", email},
                {"password", password},
                {"lang", lang},
            };
            return await PerformRequest<RegisterResponseModel>("register/", "POST", dataDict);
        }

        public async Task<UserModel> GetUserInfo()
        {
            return await PerformRequest<UserModel>("user/", "GET", null);
        }
        
        /// <summary>
        /// Each agreement type maps to exactly one key set to true. The server is told that the
        /// agreement was accepted, never revoked.
        /// </summary>
        public async Task<object> SetAgreement(AgreementType agreementType)
        {
            Dictionary<string, bool> dataDict;
            switch (agreementType)
            {
                case AgreementType.Privacy:
                    dataDict = new Dictionary<string, bool>
                    {
                        {"privacy", true},
                    };
                    break;
                case AgreementType.TermsOfUse:
                    dataDict = new Dictionary<string, bool>
                    {
                        {"terms_of_use", true},
                    };
                    break;
                // Any agreement type the switch does not name sends an empty dictionary, so the
                // POST still goes out with no flags.
                default:
                    dataDict = new Dictionary<string, bool>();
                    break;
            }
            
            return await PerformRequest<object>("agreements/", "POST", dataDict);
        }

        public async Task<object> ResetPassword(string email)
        {
            var dataDict = new Dictionary<string, string>
            {
                {"email", email.ToLower()},
            };
            return await PerformRequest<object>("reset_password/", "POST", dataDict);
        }

        /// <summary>
        /// Starts a new chat session. Status 412 (PreconditionFailed) becomes
        /// StimulationLimitExceededException carrying the same URL, message and response. Every
        /// other RequestException is rethrown unchanged.
        /// </summary>
        public async Task<TreatmentSessionResponseModel> CreateTreatmentSession(string timezoneName, string lang, string sessionId)
        {
            var dataDict = new Dictionary<string, string>
            {
                {"timezone", timezoneName},
                {"lang", lang},
                {"session_id", sessionId},
            };
            try
            {
                return await PerformRequest<TreatmentSessionResponseModel>(
                    "treatment_session/", "POST", dataDict);
            }
            catch (RequestException e)
            {
                // Only RequestException is caught here, so other failures, such as deserialization
                // errors, pass through untouched.
                if (e.Response.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    throw new StimulationLimitExceededException(e.ResourceUrl, e.Message, e.Response);
                }

                throw;
            }
        }

        /// <summary>
        /// Loads an existing session by id under "treatment_session/{id}/", sending the timezone
        /// with the GET. Status 412 is translated the same way as in CreateTreatmentSession.
        /// </summary>
        public async Task<TreatmentSessionResponseModel> GetChatSession(string userSessionId, string timezoneName)
        {
            var dataDict = new Dictionary<string, string>
            {
                {"timezone", timezoneName},
            };
            try
            {
                var url = $"treatment_session/{userSessionId}/"; 
                return await PerformRequest<TreatmentSessionResponseModel>(url, "GET", dataDict);
            }
            catch (RequestException e)
            {
                if (e.Response.StatusCode == HttpStatusCode.PreconditionFailed)
                {
                    throw new StimulationLimitExceededException(e.ResourceUrl, e.Message, e.Response);
                }

                throw;
            }
        }

        
        /// <summary>
        /// Builds the URL from the session and message ids, with an optional comma-joined option
        /// path segment. The responseValue object itself is the PUT body.
        /// </summary>
        public async Task<RespondToTreatmentSessionResponseModel> RespondToChatSessionMessage(
		    string sessionId, string userMessageId, string[] optionKeys, object responseValue)
        {
            var url = $"treatment_session/{sessionId}/{userMessageId}/response/";
            // Example: sessionId "s1", userMessageId "m2" and optionKeys ["a","b"] give
            // "treatment_session/s1/m2/response/a,b/". A null array leaves the URL ending at
            // "response/".
            if (optionKeys != null)
            {
                url += string.Join(",", optionKeys) + "/";
            }

	        return await PerformRequest<RespondToTreatmentSessionResponseModel>(
		        url, "PUT", responseValue);
        }

        /// <summary>
        /// Sends the new status string as-is. The reply's session model reflects the server's view
        /// after the change.
        /// </summary>
        public async Task<ChatSessionStatusResponseModel> PutChatSessionStatus(string sessionId, string status)
        {
	        var dataDict = new Dictionary<string, string>
	        {
		        {"status", status},
	        };
	        
	        var url = $"treatment_session/{sessionId}/status/"; 
            return await PerformRequest<ChatSessionStatusResponseModel>(url, "PUT", dataDict);
        }

        /// <summary>
        /// A null sessionId asks "treatment_session/resumable/". Passing "abc" asks
        /// "treatment_session/resumable/abc/". Only the reply's SessionId is returned, and it may
        /// be null if the server sends none.
        /// </summary>
        public async Task<string> GetResumableChatSession(string sessionId)
        {
	        var url = "treatment_session/resumable/";
	        if (sessionId != null)
	        {
		        url += $"{sessionId}/";
	        }

	        var response = await PerformRequest<ResumableChatSessionResponseModel>(url, "GET", null);
	        return response.SessionId;
        }

        public async Task<ScheduleResponseModel> GetSchedule()
        {
	        return await PerformRequest<ScheduleResponseModel>("schedule/", "GET", null);
        }
        
        /// <summary>
        /// The event list itself is the PUT body. EventsResponseModel has no members, so the
        /// reply's content is discarded after the request succeeds.
        /// </summary>
        public async Task<EventsResponseModel> PutEvents(List<EventModel> events)
        {
	        return await PerformRequest<EventsResponseModel>("events/", "PUT", events);
        }

        /// <summary>
        /// Copies four properties of appInstance into the form, so a null appInstance throws before
        /// sending. The reply tells the caller whether a new or forced update exists.
        /// </summary>
        public async Task<AppVersionCheckResponseModel> RegisterAppInstance(AppInstanceModel appInstance)
        {
	        var dataDict = new Dictionary<string, string>()
	        {
		        {"platform", appInstance.Platform},
		        {"app_version", appInstance.AppVersion},
		        {"app_id", appInstance.AppId},
		        {"fcm_token", appInstance.FcmToken}
	        };
	        
	        return await PerformRequest<AppVersionCheckResponseModel>(
		        "app_instance/", "POST", dataDict);
        }

        /// <summary>
        /// Sends lang and timezone with a GET, unlike GetArchive, which puts lang into the URL
        /// itself.
        /// </summary>
        public async Task<UserTreatmentProgramResponseModel> GetUserTreatmentProgram(string lang, string timezoneName)
        {
	        var dataDict = new Dictionary<string, string>()
	        {
		        {"lang", lang},
		        {"timezone", timezoneName},
	        };
	        var url = "program/";
	        return await PerformRequest<UserTreatmentProgramResponseModel>(url, "GET", dataDict);
        }

        public async Task<ArchiveResponseModel> GetArchive(string lang = null)
        {
	        var url = "archive/";
	        // lang goes into the query string directly: "en" gives "archive/?lang=en". When lang
	        // is null, the bare "archive/" is requested.
	        if (lang != null)
	        {
		        url += $"?lang={lang}";
	        }
	        return await PerformRequest<ArchiveResponseModel>(url, "GET", null);
        }

        public async Task<NextStimulationResponseModel> GetNextStimulation(string timezoneName)
        {
	        var dataDict = new Dictionary<string, string>()
	        {
		        {"timezone", timezoneName},
	        };
	        return await PerformRequest<NextStimulationResponseModel>("next_stimulation/", "GET", dataDict);
        }
        
        public async Task<StimulationScheduleResponseModel> GetStimulationSchedule()
        {
	        var url = "stimulation-schedule/v2/";
	        return await PerformRequest<StimulationScheduleResponseModel>(url, "GET", null);
        }

        public async Task<object> PutNextStimulation(
		    DateTimeOffset datetime, string lang, string timezoneName, bool remind)
        {
	        // The anonymous type's member names become the body's field names, and timezoneName is
	        // renamed to "timezone". The DateTimeOffset is passed with its offset intact.
	        var dataDict = new
	        {
		        datetime,
		        lang,
		        timezone = timezoneName,
		        remind
	        };

	        return await PerformRequest<object>("next_stimulation/", "PUT", dataDict);
        }

        public async Task<UserProfileResponseModel> GetUserProfile()
        {
	        return await PerformRequest<UserProfileResponseModel>("profile/", "GET", null);
        }

        /// <summary>
        /// Asks the server to reset the session back to the given message. The reply holds that
        /// single message rather than a list.
        /// </summary>
        public async Task<ResetTreatmentSessionResponseModel> ResetChatSession(string sessionId, string messageId)
        {
	        var url = $"treatment_session/{sessionId}/{messageId}/reset/";
	        return await PerformRequest<ResetTreatmentSessionResponseModel>(url, "POST", null);
        }

        /// <summary>
        /// The reply is requested as object and dropped. Only success or an exception reaches the
        /// caller.
        /// </summary>
        public async Task ResendEmailConfirmation()
        {
	        const string url = "resend_confirmation_email/";
	        await PerformRequest<object>(url, "POST", null);
        }

        /// <summary>
        /// Asks the server, per headset serial number, for stimulation parameters before a
        /// stimulation starts. The device and app details travel as GET data, and a 403 reply may
        /// become StimulationBlockedException.
        /// </summary>
        public async Task<InitStimulationResponseModel> InitStimulation(
		    string headsetSerialNumber, string headsetFirmwareRevision, string timezoneName,
		    string platform, string appId, string appVersion, string headsetModel, bool stimulationInClinic)
        {
	        var url = $"stimulation/init/{headsetSerialNumber}/";
	        // bool.ToString gives "True" or "False", and ToLower turns these into the "true" or
	        // "false" strings sent here.
	        var dataDict = new Dictionary<string, string>
	        {
		        {"firmware", headsetFirmwareRevision},
		        {"timezone", timezoneName},
		        {"platform", platform},
		        {"app_id", appId},
		        {"app_version", appVersion},
		        {"device_type", headsetModel},
		        {"stimulation_in_clinic", stimulationInClinic.ToString().ToLower()}
	        };

	        try
	        {
		        return await PerformRequest<InitStimulationResponseModel>(url, "GET", dataDict);
	        }
	        catch (RequestException e)
	        {
		        // Any status other than 403 is reported to tracking and then rethrown as the
		        // original exception.
		        if (e.Response.StatusCode != HttpStatusCode.Forbidden)
		        {
			        App.AppManager.TrackingManager.TrackError(e, true);
			        throw;
		        }
		        // On 403 the raw response body is decoded to find out whether stimulation is
		        // blocked. A body that is not valid JSON is reported to tracking and then handled
		        // like an unknown 403.
		        try
		        {
			        var responseData =
				        JsonConvert.DeserializeObject<InitStimulationErrorResponseModel>(e.ResponseString);
			        // Only the "stimulation-blocked" error code is translated. The block type is
			        // tracked, with "" when Meta or BlockType is missing, and the exception
			        // carries Meta to the caller.
			        if (responseData?.ErrorCode == "stimulation-blocked")
			        {
				        App.AppManager.TrackingManager.TrackStimulationNotAllowed(
					        responseData?.Meta?.BlockType ?? "", headsetSerialNumber, headsetFirmwareRevision);
				        throw new StimulationBlockedException(
					        e.ResourceUrl, e.Message, e.Response, responseData?.Meta);
			        }
		        }
		        catch (JsonException jsonDecodeError)
		        {
			        App.AppManager.TrackingManager.TrackError(jsonDecodeError, true);
		        }

		        // Reached for a 403 that has another error code, a null body or JSON that cannot
		        // be decoded. The original RequestException is rethrown.
		        throw;
	        }
        }

        public async Task ResetStimulationSchedule()
        {
	        const string url = "reset-stimulation/";
	        await PerformRequest<object>(url, "POST", null);
        }

        public async Task<PatientClinicConnectionsResponseModel> GetPatientClinicConnections()
        {
	        var url = "clinic/patient/";
	        return await PerformRequest<PatientClinicConnectionsResponseModel>(url, "GET", null);
        }

        /// <summary>
        /// Posts the clinic id and the accept flag. The same "clinic/patient/" path is read with
        /// GET by GetPatientClinicConnections.
        /// </summary>
        public async Task SetClinicConnection(string clinicId, bool accept)
        {
	        var dataDict = new
	        {
		        clinic = clinicId,
		        accept
	        };

	        await PerformRequest<object>("clinic/patient/", "POST", dataDict);
        }
        
        public async Task<ClinicianClinicConnectionsResponseModel> GetClinicianClinicConnections()
        {
	        var url = "clinic/clinician/";
	        return await PerformRequest<ClinicianClinicConnectionsResponseModel>(url, "GET", null);
        }

        public async Task<FlownautsResponseModel> GetFlownautsStatus()
        {
	        var url = "flownauts/user/";
	        return await PerformRequest<FlownautsResponseModel>(url, "GET", null);
        }

        public async Task SetFlownautsStatus(bool accept)
        {
	        var dataDict = new { accept };

	        await PerformRequest<object>("flownauts/user/", "POST", dataDict);
        }

        /// <summary>
        /// The itemType string is sent as-is under "item_type". Nothing is returned.
        /// </summary>
        public async Task DismissOverviewItem(string itemType)
        {
	        var dataDict = new { item_type = itemType };

	        await PerformRequest<object>("overview/dismiss/", "POST", dataDict);
        }

        /// <summary>
        /// Deletion gets a longer 35-second timeout on this instance, which shared requests on the
        /// same client would also see while it runs.
        /// </summary>
        public async Task DeleteUser(string password)
        {
	        SetTimeout(TimeSpan.FromSeconds(35));
	        var dataDict = new { password = password };
	        
	        try
	        {
		        await PerformRequest<object>("user/delete/", "POST", dataDict);
	        }
	        finally
	        {
		        // Runs in finally, so the default timeout comes back even when the request throws.
		        SetTimeout(DefaultTimeout);
	        }
        }
        
        /// <summary>
        /// The reply is deserialized as UserFeatureModel but discarded. The caller only learns
        /// success or failure.
        /// </summary>
        public async Task SetUserFeature(UserFeatureModel userFeatureModel)
        {
	        await PerformRequest<UserFeatureModel>("user/feature/", "POST", userFeatureModel);
        }

        public async Task<GetRecoveryFirmwareResponseModel> GetRecoveryFirmware()
        {
	        var url = "firmware/recovery/";
	        return await PerformRequest<GetRecoveryFirmwareResponseModel>(url, "GET", null);
        }
        
        public async Task<IList<MadrsResultModel>> SetMadrsResult(MadrsResultModel result)
        {
	        // Only the scores and the seconds spent are sent, under snake_case names. Other
	        // members of the result are not part of the body.
	        var dataDict = new { scores=result.Scores, seconds_spent=result.SecondsSpent };
	        // The server answers with the full list of stored results, which is returned in place
	        // of the single submitted one.
	        var r = await PerformRequest<MadrsResponseModel>("form/madrs/", "POST", dataDict);
	        return r.MadrsResults;
        }

        public async Task RegisterLicenseOwner(string activationCode)
        {
	        try
	        {
		        var dataDict = new { activation_code = activationCode };
		        await PerformRequest<object>("license/register_owner/", "POST", dataDict);
	        }
	        catch (RequestException e)
	        {
		        // Only 400, 403 and 404 replies are examined for a structured license error. Other
		        // statuses go straight to tracking and rethrow.
		        if (e.Response.StatusCode == HttpStatusCode.BadRequest ||
		            e.Response.StatusCode == HttpStatusCode.Forbidden ||
		            e.Response.StatusCode == HttpStatusCode.NotFound)
		        {
			        try
			        {
				        var responseData =
					        JsonConvert.DeserializeObject<RegisterLicenseOwnerErrorResponseModel>(e.ResponseString);
				        // A decoded body with a non-null ErrorCode becomes LicenseException
				        // carrying the code and Meta. Without one, control falls through to the
				        // generic tracking and rethrow below.
				        if (responseData?.ErrorCode != null)
				        {
					        throw new LicenseException(e.ResourceUrl, e.Message, e.Response,
						        responseData.ErrorCode, responseData.Meta);
				        }
			        }
			        catch (JsonException jsonDecodeError)
			        {
				        App.AppManager.TrackingManager.TrackError(jsonDecodeError, true);
			        }
		        }

		        // Reached for unexamined statuses, for bodies with no error code, and after a JSON
		        // decode error has been tracked. The original exception is rethrown each time.
		        App.AppManager.TrackingManager.TrackError(e, true);
		        throw;
	        }
        }

        public async Task ResendActivationCode(string email)
        {
	        var dataDict = new { email = email };
	        await PerformRequest<object>("license/resend_activation_code/", "POST", dataDict);
        }
        
        public async Task SetNetPromoterScore(int score, string feedback)
        {
	        var dataDict = new { score=score, feedback=feedback };
	        await PerformRequest<object>("form/promoter_score/", "POST", dataDict);
        }

        public async Task<MainLicenseResponseModel> GetMainLicense()
        {
	        return await PerformRequest<MainLicenseResponseModel>("license/main/", "GET", null);
        }

        public async Task InviteLicenseMember(string email)
        {
	        var dataDict = new { email = email };
	        await PerformRequest<object>("license/member/invite/", "POST", dataDict);
        }
        
        public async Task RemoveLicenseMember(string email)
        {
	        var dataDict = new { email = email };
	        await PerformRequest<object>("license/member/remove/", "POST", dataDict);
        }

        public async Task RespondToLicenseMemberInvitation(
	        string ownerEmail, bool isAccepted, bool isSwitchingPlans)
        {
	        try
	        {
		        // Sends the owner's email, the accept decision and whether the user is changing
		        // plans, under snake_case field names.
		        var dataDict = new { owner_email=ownerEmail, is_accepted = isAccepted, is_switching_plans=isSwitchingPlans };
		        await PerformRequest<object>("license/member/invite/respond/", "POST", dataDict);
	        }
	        catch (RequestException e)
	        {
		        if (e.Response.StatusCode == HttpStatusCode.Forbidden)
		        {
			        try
			        {
				        var responseData =
					        JsonConvert.DeserializeObject<LicenseInvitationErrorResponseModel>(e.ResponseString);
				        // LicenseInvitationException is thrown only when both ErrorCode and Meta
				        // are present. Otherwise the original request exception is thrown again.
				        if (responseData?.ErrorCode != null)
				        {
					        if (responseData?.Meta != null)
					        {
						        throw new LicenseInvitationException(e.ResourceUrl, e.Message, e.Response,
							        responseData.ErrorCode, responseData.Meta);
					        }
				        }

				        throw e;
			        }
			        catch (JsonException jsonDecodeError)
			        {
				        App.AppManager.TrackingManager.TrackError(jsonDecodeError, true);
			        }
		        }
	        }
        }
    }

    #region Response models

    /// <summary>
    /// Reply to Authorize. Token is copied into the client's AuthToken by that method.
    /// </summary>
    public class AuthResponseModel
    {
        [JsonProperty("user")]
        public UserModel User { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }
    }
    
    public class RegisterResponseModel
    {
        [JsonProperty("email")]
        public string Email { get; set; }
    }

    /// <summary>
    /// Shared by CreateTreatmentSession and GetChatSession: the session record plus the messages to
    /// show.
    /// </summary>
    public class TreatmentSessionResponseModel
    {
	    [JsonProperty("user_session")] 
	    public UserSessionModel UserSession { get; set; }

	    [JsonProperty("messages")] 
	    public IList<UserMessageModel> Messages { get; set; }
    }
    
    public class RespondToTreatmentSessionResponseModel
    {
	    [JsonProperty("messages")]
	    public IList<UserMessageModel> Messages { get; set; }
    }

    public class ChatSessionStatusResponseModel
    {
	    [JsonProperty("user_session")] 
	    public UserSessionModel UserSession { get; set; }
    }
    
    public class ResetTreatmentSessionResponseModel
    {
	    [JsonProperty("message")] 
	    public UserMessageModel Message { get; set; }
    }

    public class ScheduleResponseModel : ComparableResponseModel
    {
	    [JsonProperty("schedule_items")]
	    public IList<ScheduleItemModel> ScheduleItems { get; set; }
    }

    /// <summary>
    /// Has no members, so any fields in the events reply are ignored during deserialization.
    /// </summary>
    public class EventsResponseModel
    {
        
    }

    public class ResumableChatSessionResponseModel
    {
	    [JsonProperty("session_id")]
	    public string SessionId { get; set; }
    }

    /// <summary>
    /// Reply to RegisterAppInstance. UpdateLink is a string that the server supplies.
    /// </summary>
    public class AppVersionCheckResponseModel
    {
	    [JsonProperty("new_version_available")]
	    public bool NewVersionAvailable { get; set; }

	    [JsonProperty("update_link")]
	    public string UpdateLink { get; set; }
	    
	    [JsonProperty("force_update")]
	    public bool ForceUpdate { get; set; }
    }

    /// <summary>
    /// The three item lists and the mandatory item are read into private properties. Newtonsoft
    /// fills them through their JsonProperty attributes, and callers see only the filtered public
    /// views.
    /// </summary>
    public class UserTreatmentProgramResponseModel : ComparableResponseModel
    {
	    [JsonProperty("courses")]
	    public IList<CourseModel> Courses { get; set; }
	    
	    [JsonProperty("mandatory_item")]
	    private TreatmentProgramItemModel MandatoryItemInternal { get; set; }

	    public TreatmentProgramItemModel MandatoryItem
	    {
		    // Returns null both when the server sent no mandatory item and when the item's type is
		    // not supported, so callers cannot tell those cases apart.
		    get => MandatoryItemInternal != null && MandatoryItemInternal.IsTypeSupported ? MandatoryItemInternal : null;
	    }

	    [JsonProperty("recommended_items")]
	    private IList<TreatmentProgramItemModel> RecommendedItemsInternal { get; set; }

	    public IEnumerable<TreatmentProgramItemModel> RecommendedItems
	    {
		    // Null when the list is missing. Otherwise it is a lazy filter that runs again on each
		    // enumeration, keeping only supported item types.
		    get => RecommendedItemsInternal?.Where(item => item.IsTypeSupported);
	    }
	    
	    [JsonProperty("stimulation_items")]
	    private IList<TreatmentProgramItemModel> StimulationItemsInternal { get; set; }

	    public IEnumerable<TreatmentProgramItemModel> StimulationItems
	    {
		    get => StimulationItemsInternal?.Where(item => item.IsTypeSupported);
	    }

	    [JsonProperty("ask_to_rate_app")]
	    public bool AskToRateApp { get; set; }

	    [JsonProperty("has_clinic_invitation")]
	    public bool HasClinicInvitation { get; set; }
	    
	    /// <summary>
	    /// Unlike the lists above, alert items are exposed unfiltered, including unsupported types.
	    /// </summary>
	    [JsonProperty("alert_items")]
	    public IList<TreatmentProgramItemModel> AlertItems { get; set; }

	    [JsonProperty("earliest_stimulation")]
	    public DateTimeOffset EarliestStimulation { get; set; }

	    /// <summary>
	    /// ToLocalTime keeps the same instant and only changes the offset to the device's local
	    /// zone.
	    /// </summary>
	    public DateTimeOffset LocalEarliestStimulation => EarliestStimulation.ToLocalTime();

	    public static class WebBrowsingPermissions
	    {
		    public const string AllowAppInBackground = "allow-app-in-background";
		    public const string AllowInAppBrowsing = "allow-in-app-browsing";
		    public const string Disallow = "disallow";
	    }

	    /// <summary>
	    /// Defaults to AllowAppInBackground when the reply has no such field. The other expected
	    /// values are listed in WebBrowsingPermissions.
	    /// </summary>
	    [JsonProperty("web_browsing_permission")]
	    public string WebBrowsingPermission { get; set; } = WebBrowsingPermissions.AllowAppInBackground;
    }
    
    public class ArchiveResponseModel : ComparableResponseModel
    {
	    [JsonProperty("sessions")]
	    public IList<TreatmentProgramItemModel> Sessions { get; set; }
	    
	    [JsonProperty("videos")]
	    public IList<MessageMediaContent> Videos { get; set; }
    }

    /// <summary>
    /// Reply for the next-stimulation endpoint. WizardType chooses between the default and short
    /// wizard flows.
    /// </summary>
    public class NextStimulationResponseModel
    {
	    public static class WizardTypes
	    {
		    public const string DEFAULT = "default";
		    public const string SHORT = "short";
	    }
	    
	    /// <summary>
	    /// DateTimeOffset comparison uses the instant, so converting to local time does not change
	    /// the result. Stimulation is allowed only once the earliest time is strictly in the past.
	    /// </summary>
	    public bool IsStimulationAllowed => LocalEarliestStimulation < DateTimeOffset.Now;

	    [JsonProperty("earliest_stimulation")]
	    public DateTimeOffset EarliestStimulation { get; set; }

	    public DateTimeOffset LocalEarliestStimulation => EarliestStimulation.ToLocalTime();

	    [JsonProperty("scheduled_stimulation")]
	    public DateTimeOffset? ScheduledStimulation { get; set; } = null;

	    public DateTimeOffset? LocalScheduledStimulation => ScheduledStimulation?.ToLocalTime();

	    [JsonProperty("wizard_type")]
	    public string WizardType { get; set; } = "";

	    /// <summary>
	    /// Only "short" gives true. The default "" used when the field is missing, and "default",
	    /// both mean the regular wizard.
	    /// </summary>
	    public bool IsShortWizard => WizardType == WizardTypes.SHORT;
    }
    
    public class StimulationScheduleResponseModel : ComparableResponseModel
    {
	    /// <summary>
	    /// Expected values of ResetBlockType, which explains why CanReset is false.
	    /// </summary>
	    public static class ResetBlockTypes
	    {
		    public const string DISABLED = "disabled";
		    public const string ACTIVE_PATIENT = "active-patient";
		    public const string NEVER_STIMULATED = "never-stimulated";
		    public const string NOT_ENOUGH_TIME_SINCE_RESET = "not-enough-time-since-reset";
		    public const string STIMULATED_TOO_MUCH = "stimulated-too-much";
	    }
				    
	    [JsonProperty("periods")]
	    public IList<StimulationSchedulePeriodModel> Periods { get; set; }
	    
	    [JsonProperty("stimulated_time")]
	    public int StimulatedTime { get; set; }

	    [JsonProperty("can_reset")]
	    public bool CanReset { get; set; }
	    
	    /// <summary>
	    /// Defaults to "" when absent, which matches none of the ResetBlockTypes values.
	    /// </summary>
	    [JsonProperty("reset_block_type")]
	    public string ResetBlockType { get; set; } = "";
    }

    public class UserProfileResponseModel
    {
	    [JsonProperty("completed_tasks")]
	    public int CompletedTasks { get; set; }
	    
	    [JsonProperty("completed_sessions")]
	    public int CompletedSessions { get; set; }
	    
	    [JsonProperty("stimulated_time")]
	    public int StimulatedTime { get; set; }

	    [JsonProperty("madrs_results")]
	    public IList<MadrsResultModel> MadrsResults { get; set; }
    }

    /// <summary>
    /// Reply to InitStimulation: stimulation parameters, check-in sessions, an optional firmware
    /// update and license details.
    /// </summary>
    public class InitStimulationResponseModel
    {
	    [JsonProperty("stimulation_parameters")]
	    public StimulationParametersModel StimulationParameters { get; set; }
	    [JsonProperty("sessions")]
	    public StimulationCheckInSessionsModel StimulationCheckInSessions { get; set; }
		[JsonProperty("firmware_update")]
		public FirmwareUpdateModel FirmwareUpdate { get; set; }
		[JsonProperty("license")]
		public InitStimulationLicenseModel License { get; set; }
    }

    /// <summary>
    /// Reply to GetPatientClinicConnections: the patient's connections to clinics.
    /// </summary>
    public class PatientClinicConnectionsResponseModel : ComparableResponseModel
    {
	    [JsonProperty("clinic_connections")]
	    public IList<ClinicConnectionModel> ClinicConnections { get; set; }
    }
    #endregion
}
