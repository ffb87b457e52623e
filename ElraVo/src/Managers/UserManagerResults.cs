/*
 * Outcome codes for logging in, registering and deleting a user, plus the two agreement types.
 * LoginUserResult, RegisterUserResult and DeleteUserResult each list Success first, so the default
 * value of each of them is Success.
 */
namespace ElraVo.Managers
{
    public enum AgreementType
    {
        Privacy,
        TermsOfUse,
    }

    public enum LoginUserResult
    {
        Success,
        Failure,
        NetworkError,
        MaintenanceMode,
        TooManyRequestsError,
    }

    public enum RegisterUserResult
    {
        Success,
        AlreadyRegistered,
        TooShortPassword,
        TooCommonPassword,
        Failure,
        ServerFailure,
        NetworkError,
        Blacklisted,
        MaintenanceMode,
        TooManyRequestsError,
    }

    public enum DeleteUserResult
    {
        Success,
        Failure,
        NetworkError,
        MaintenanceMode,
        TooManyRequestsError,
        PasswordMismatch,
        DeletionBlockedClinician,
        DeletionBlockedReturnRequest,
        DeletionBlockedSubscription,
        DeletionBlockedOrder,
    }
}
