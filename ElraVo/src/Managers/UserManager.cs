/*
 * Keeps the signed-in user, their auth token and their per-user settings, restoring them from
 * settings storage at startup and saving them again on login, user refresh, agreement changes and
 * logout. The constructor builds a set of response cachers, each given this manager, the app
 * manager, a cache key and a delegate that calls the API client. Login authenticates and stores
 * the user and token, loads settings, then waits for the treatment program and next stimulation
 * cachers before raising UserLogin. Logout is refused while the headset is stimulating; it clears
 * memory and storage and raises UserLogOut, and an unauthorized error from the API client triggers
 * the same logout. Registration and deletion turn API exceptions, HTTP status codes and JSON error
 * bodies into result enums.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Utils;

namespace ElraVo.Managers;

public class UserManager
{
    public Models.UserModel? CurrentUser { get; private set; }
    public string? AuthToken { get; private set; }

    /// <summary>
    /// All three parts must hold: a user object, an Id that passes the HasValue extension, and a
    /// token that passes it too, so a stored user without a loaded token counts as logged out.
    /// </summary>
    public bool IsLoggedIn => CurrentUser is not null &&
                              CurrentUser.Id.HasValue() &&
                              AuthToken.HasValue();

    public bool IsEmailAddressConfirmed => CurrentUser is not null && CurrentUser.IsEmailConfirmed;

    /// <summary>
    /// Starts as a fresh UserSettings in the constructor and is replaced by the stored settings
    /// only while logged in, so after logout it keeps the previous object until the next load.
    /// </summary>
    public UserSettings CurrentUserSettings { get; private set; }

    /// <summary>
    /// Each cacher has its own string key, and its delegate runs the matching API call when the
    /// cacher loads.
    /// </summary>
    public Api.ResponseCacher<Api.V2.UserProfileResponseModel> ProfileResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.ArchiveResponseModel> ArchiveResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.NextStimulationResponseModel> NextStimulationCacher { get; }
    public Api.ResponseCacher<Api.V2.StimulationScheduleResponseModel> StimulationScheduleResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.UserTreatmentProgramResponseModel> UserTreatmentProgramCacher { get; }
    public Api.ResponseCacher<Api.V2.PatientClinicConnectionsResponseModel> PatientClinicConnectionsResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.ClinicianClinicConnectionsResponseModel> ClinicianClinicConnectionsResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.FlownautsResponseModel> FlownautsResponseCacher { get; }
    public Api.ResponseCacher<Api.V2.MainLicenseResponseModel> MainLicenseResponseCacher { get; }


    public delegate void UserLogOutEventHandler(Models.UserModel userModel);

    public delegate void UserUserLogInEventHandler(Models.UserModel userModel);

    public event UserLogOutEventHandler? UserLogOut;
    public event UserUserLogInEventHandler? UserLogin;


    private Akavache.IBlobCache cache;
    private Api.V2.MainApiClient mainApiClient;
    private Headset.BaseHeadset headset;
    private string language;
    private Database.SettingsStorage settingsStorage;

    public UserManager(AppManager appManager, Api.V2.MainApiClient mainApiClient, Headset.BaseHeadset headset,
                       SegmentManager trackingManager, string language)
    {
        this.cache = Akavache.BlobCache.Secure;
        this.mainApiClient = mainApiClient;
        this.headset = headset;
        this.language = language;

        CurrentUserSettings = new UserSettings();

        // Any unauthorized error reported by the API client ends the session through
        // OnUnauthorizedError.
        mainApiClient.UnauthorizedError += OnUnauthorizedError;

        ProfileResponseCacher = new Api.ResponseCacher<Api.V2.UserProfileResponseModel>(
            this,
            appManager,
            "user-profile",
            async () => await mainApiClient.GetUserProfile());

        ArchiveResponseCacher = new Api.ResponseCacher<Api.V2.ArchiveResponseModel>(
            this,
            appManager,
            "user-archive",
            async () => await mainApiClient.GetArchive(language));

        NextStimulationCacher = new Api.ResponseCacher<Api.V2.NextStimulationResponseModel>(
            this,
            appManager,
            "next-stimulation-v2",
            async () => await mainApiClient.GetNextStimulation(TimeZoneInfo.Local.DisplayName));

        StimulationScheduleResponseCacher = new Api.ResponseCacher<Api.V2.StimulationScheduleResponseModel>(
            this,
            appManager,
            "user-stimulation-schedule",
            async () => await mainApiClient.GetStimulationSchedule());

        UserTreatmentProgramCacher = new Api.ResponseCacher<Api.V2.UserTreatmentProgramResponseModel>(
            this,
            appManager,
            "user-program-v2",
            async () => await mainApiClient.GetUserTreatmentProgram(language, TimeZoneInfo.Local.DisplayName));

        PatientClinicConnectionsResponseCacher = new Api.ResponseCacher<Api.V2.PatientClinicConnectionsResponseModel>(
            this,
            appManager,
            "user-clinic-connection",
            async () => await mainApiClient.GetPatientClinicConnections());

        ClinicianClinicConnectionsResponseCacher = new Api.ResponseCacher<Api.V2.ClinicianClinicConnectionsResponseModel>(
            this,
            appManager,
            "clinician-clinic-connection",
            async () => await mainApiClient.GetClinicianClinicConnections());

        FlownautsResponseCacher = new Api.ResponseCacher<Api.V2.FlownautsResponseModel>(
            this,
            appManager,
            "user-flownauts",
            async () => await mainApiClient.GetFlownautsStatus());

        MainLicenseResponseCacher = new Api.ResponseCacher<Api.V2.MainLicenseResponseModel>(
            this,
            appManager,
            "user-main-license",
            async () => await mainApiClient.GetMainLicense());

        // The tracking manager passed to the constructor is used only by the settings storage.
        settingsStorage = new Database.SettingsStorage(trackingManager);
    }

    /// <summary>
    /// Loads user credentials and other data. Should be called in the app's background thread.
    /// </summary>
    public async Task<bool> Init()
    {
        try
        {
            // With a stored user whose Id has a value, the token and settings are loaded;
            // otherwise a null token is saved so no token stays behind without a user.
            CurrentUser = settingsStorage.LoadCurrentUser();
            if (CurrentUser?.Id?.HasValue() == true)
            {
                AuthToken = await settingsStorage.LoadAuthToken();

                // Runs after the token is assigned, because LoadUserSettings does nothing unless
                // IsLoggedIn is already true.
                LoadUserSettings();
            }
            else
            {
                AuthToken = null;
                await settingsStorage.SaveAuthToken(AuthToken);
            }
        }
        catch (KeyNotFoundException)
        {
            // A missing storage key leaves the manager fully logged out and reports false to the
            // caller.
            CurrentUser = null;
            AuthToken = null;
            return false;
        }

        return true;
    }

    public void SaveUserSettings()
    {
        if (IsLoggedIn)
        {
            // Settings are stored under the current user's Id; when not logged in the call does
            // nothing.
            settingsStorage.SaveUserSettings(CurrentUser?.Id, CurrentUserSettings);
        }
    }

    private void LoadUserSettings()
    {
        if (IsLoggedIn)
        {
            CurrentUserSettings = settingsStorage.LoadUserSettings(CurrentUser?.Id);
        }
    }

    public async Task<LoginUserResult> LoginUser(string email, string password)
    {
        try
        {
            // The email is lowercased before sending; the returned user and token replace any
            // earlier session.
            Api.V2.AuthResponseModel authResponse = await mainApiClient.Authorize(email.ToLower(), password);
            CurrentUser = authResponse.User!;
            AuthToken = authResponse.Token;

            // User and token are saved before LoadUserSettings because that method needs
            // IsLoggedIn to be true.
            settingsStorage.SaveCurrentUser(CurrentUser);
            await settingsStorage.SaveAuthToken(AuthToken);

            LoadUserSettings();

            // Both loads must finish before UserLogin is raised; if one throws a caught API
            // exception, the matching error result is returned even though the user and token are
            // already stored.
            await Task.WhenAll(
                UserTreatmentProgramCacher.LoadResponse(),
                NextStimulationCacher.LoadResponse());

            if (CurrentUser != null)
            {
                UserLogin?.Invoke(CurrentUser);
            }

            return LoginUserResult.Success;
        }
        catch (Api.NetworkException)
        {
            return LoginUserResult.NetworkError;
        }
        catch (Api.MaintenanceModeException)
        {
            return LoginUserResult.MaintenanceMode;
        }
        catch (Api.TooManyRequestsException)
        {
            return LoginUserResult.TooManyRequestsError;
        }
        catch (Api.RequestException)
        {
            // Exception types not listed here propagate to the caller.
            return LoginUserResult.Failure;
        }
    }

    public async Task<bool> UpdateUserData()
    {
        try
        {
            // Replaces the cached user with fresh server data and saves it; the auth token is left
            // unchanged.
            CurrentUser = await mainApiClient.GetUserInfo();
            settingsStorage.SaveCurrentUser(CurrentUser);

            return true;
        }
        catch (Api.NetworkException)
        {
            return false;
        }
        catch (Api.RequestException)
        {
            return false;
        }
    }

    public async Task<RegisterUserResult> RegisterUser(string email, string password)
    {
        try
        {
			// Unlike login, the email is trimmed as well as lowercased, and the manager's language
			// goes with the request.
			await mainApiClient.Register(email.Trim().ToLower(), password, language);
            return RegisterUserResult.Success;
        }
        catch (Api.NetworkException)
        {
            return RegisterUserResult.NetworkError;
        }
        catch (Api.MaintenanceModeException)
        {
            return RegisterUserResult.MaintenanceMode;
        }
        catch (Api.TooManyRequestsException)
        {
            return RegisterUserResult.TooManyRequestsError;
        }
        catch (Api.RequestException exception)
        {
            // For example, a 409 gives AlreadyRegistered, while a 400 reads its body so a
            // "too-short-password" code becomes TooShortPassword; other statuses give Failure.
            return exception.Response.StatusCode switch
            {
                System.Net.HttpStatusCode.Conflict => RegisterUserResult.AlreadyRegistered,
                System.Net.HttpStatusCode.InternalServerError => RegisterUserResult.ServerFailure,
                System.Net.HttpStatusCode.Forbidden => RegisterUserResult.Blacklisted,
                System.Net.HttpStatusCode.BadRequest => ParseRegisterErrorResponse(exception.ResponseString),
                _ => RegisterUserResult.Failure
            };
        }
    }

    private RegisterUserResult ParseRegisterErrorResponse(string responseString)
    {
        try
        {
            var errorResponseModel =
                Newtonsoft.Json.JsonConvert.DeserializeObject<Api.V2.RegisterUserErrorResponseModel>(
                    responseString);

            // A body that deserializes to null, has no Meta error code, or has an unlisted code
            // all end as Failure.
            if (errorResponseModel != null)
            {
                if (errorResponseModel.Meta?.ErrorCode != null)
                {
                    switch (errorResponseModel?.Meta?.ErrorCode)
                    {
                        case "too-short-password":
                            return RegisterUserResult.TooShortPassword;
                        case "too-common-password":
                            return RegisterUserResult.TooCommonPassword;
                        default:
                            return RegisterUserResult.Failure;
                    }
                }
            }
        }
        catch (Newtonsoft.Json.JsonException jsonException)
        {
            // Malformed JSON is sent to the tracking manager and then also ends as Failure.
            App.AppManager.TrackingManager.TrackError(jsonException, true);
        }
        return RegisterUserResult.Failure;
    }

    public async Task SetAgreement(AgreementType agreementType)
    {
        try
        {
            // With no current user the method does nothing.
            if (CurrentUser != null)
            {
                switch (agreementType)
                {
                    case AgreementType.Privacy:
                        // The server call comes first, so the local flag is set and saved only
                        // after it succeeds.
                        await mainApiClient.SetAgreement(agreementType);
                        CurrentUser.PrivacyApproved = true;
                        break;
                    case AgreementType.TermsOfUse:
                        await mainApiClient.SetAgreement(agreementType);
                        CurrentUser.TermsOfUseApproved = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(agreementType), agreementType, null);
                }

                settingsStorage.SaveCurrentUser(CurrentUser);
            }
        }
        catch (Exception e)
        {
            // Every exception, including the one for an unknown agreement type, is reported to App
            // Center and swallowed, so callers cannot tell if the agreement was recorded.
            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
        }
    }

    public void LogoutUser()
    {
        if (!IsLoggedIn)
        {
            return;
        }

        // The guard also applies when logout comes from OnUnauthorizedError, so the exception
        // would leave that handler.
        if (headset.IsStimulating)
        {
            throw new UserIsStimulatingException("User cannot be logged out during the stimulation");
        }

        // Settings are saved first, while IsLoggedIn is still true, since SaveUserSettings needs
        // it.
        SaveUserSettings();

        Models.UserModel? oldUser = CurrentUser;
        CurrentUser = null;
        AuthToken = null;
        // The API client's token is cleared too, so later requests go without it.
        mainApiClient.AuthToken = null;
        settingsStorage.RemoveCurrentUser();
        settingsStorage.RemoveAuthToken();

        if (oldUser != null)
        {
            // Subscribers receive the departed user only after memory and storage are cleared.
            UserLogOut?.Invoke(oldUser);
        }
    }

    public bool HasApprovedAgreement(AgreementType agreementType)
    {
        // Without a user the result is false before the switch runs, so an unknown agreement type
        // throws only when a user is present.
        return CurrentUser != null && agreementType switch
        {
            AgreementType.Privacy => CurrentUser.PrivacyApproved,
            AgreementType.TermsOfUse => CurrentUser.TermsOfUseApproved,
            _ => throw new ArgumentOutOfRangeException(nameof(agreementType), agreementType, null)
        };
    }

    private void OnUnauthorizedError(Api.UnauthorizedException exception)
    {
        LogoutUser();
    }

    /// <summary>
    /// Guard for callers that need a session; it throws rather than returning false.
    /// </summary>
    public void AssertUserLoggedIn()
    {
        if (!IsLoggedIn)
        {
            throw new UserNotLoggedInException();
        }
    }

    public async Task LoadUserProfile(Action<Api.V2.UserProfileResponseModel?> cachedCallback,
                                  Api.ResponseCacher<Api.V2.UserProfileResponseModel>.ResponseLoadedEventHandler? loadedCallback)
    {
        // Both callbacks are passed to the profile cacher unchanged.
        await ProfileResponseCacher.LoadResponse(cachedCallback, loadedCallback);
    }

    public async Task ResendEmailConfirmation()
    {
        // No exceptions are caught here; API failures reach the caller.
        await mainApiClient.ResendEmailConfirmation();
    }

    public async Task<DeleteUserResult> DeleteUser(string password)
    {
        try
        {
            // Success returns a result only; this method does not log out or clear stored data.
            await mainApiClient.DeleteUser(password);
            return DeleteUserResult.Success;
        }
        catch (Api.NetworkException)
        {
            return DeleteUserResult.NetworkError;
        }
        catch (Api.MaintenanceModeException)
        {
            return DeleteUserResult.MaintenanceMode;
        }
        catch (Api.TooManyRequestsException)
        {
            return DeleteUserResult.TooManyRequestsError;
        }
        catch (Api.RequestException requestException)
        {
            return GetDeleteUserErrorCode(requestException);
        }
    }

    private DeleteUserResult GetDeleteUserErrorCode(Api.RequestException requestException)
    {
        try
        {
            // Only 403 and 409 responses carry a body worth parsing; every other status gives
            // Failure at once.
            if (requestException.Response.StatusCode != System.Net.HttpStatusCode.Forbidden &&
                requestException.Response.StatusCode != System.Net.HttpStatusCode.Conflict)
            {
                return DeleteUserResult.Failure;
            }
            
            var errorResponseModel =
                Newtonsoft.Json.JsonConvert.DeserializeObject<Api.V2.DeleteUserErrorResponseModel>(
                    requestException.ResponseString);

            // Here the error code sits at the top level of the body, and the block type under
            // Meta; for example a 409 with "deletion-blocked" and block type "subscription" gives
            // DeletionBlockedSubscription.
            switch (errorResponseModel?.ErrorCode)
            {
                case "password-mismatch":
                    return DeleteUserResult.PasswordMismatch;
                case "deletion-blocked":
                    switch (errorResponseModel.Meta?.BlockType)
                    {
                        case "order":
                            return DeleteUserResult.DeletionBlockedOrder;
                        case "clinician":
                            return DeleteUserResult.DeletionBlockedClinician;
                        case "subscription":
                            return DeleteUserResult.DeletionBlockedSubscription;
                        case "return-request":
                            return DeleteUserResult.DeletionBlockedReturnRequest;
                    }

                    // An unlisted block type falls through to the final Failure.
                    break;
            }
        }
        catch (Newtonsoft.Json.JsonException jsonException)
        {
            // A JSON parse error is reported to the tracking manager before falling back to
            // Failure.
            App.AppManager.TrackingManager.TrackError(jsonException, true);
        }
        return DeleteUserResult.Failure;
    }
}
