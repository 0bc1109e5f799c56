/*
 * Maps outcome names to numbers: 0 to 10 and 14 each have several names, while 15, 16, 17, 21 and
 * 22 have one each.
 */
namespace Application.Shortcut
{
    /// <summary>
    /// Where the processing of a shortcut file ended. The shortcut processors, the screens they
    /// open and the loading screen name each outcome several ways; every name of one outcome has
    /// the same value.
    /// </summary>
    public enum ShortcutProcessingStatus
    {
        /// <summary>
        /// Two names of one value can't both be case labels in a switch, since C# rejects duplicate
        /// case values; ToString of a shared value may give any of its names, so compare values,
        /// not text.
        /// </summary>
        Success = 0,
        ProcessSuccess = Success,
        Completed = Success,

        Failed = 1,
        Error = Failed,
        Unknown = Failed,
        Undefined = Failed,
        UnableToConnectToAD = Failed,
        FileNotFound = Failed,

        Canceled = 2,
        Stop = Canceled,
        RequestCanceled = Canceled,

        MfaSetupRequired = 3,
        ShortcutMfaRequired = MfaSetupRequired,
        LoginMfaPin = MfaSetupRequired,

        MaxAttemptsExceeded = 4,
        AttemptsLimitExceeded = MaxAttemptsExceeded,
        LimitAttemptsExceeded = MaxAttemptsExceeded,
        AttemptLimitExceeded = MaxAttemptsExceeded,
        AttemptsExceeded = MaxAttemptsExceeded,

        NotEnoughLicense = 5,
        NotEnoughLicenses = NotEnoughLicense,

        RapidClickDelayNeeded = 6,
        RapidClicks = RapidClickDelayNeeded,
        SecurityLimitReached = RapidClickDelayNeeded,
        MfaRequestLimitExceeded = RapidClickDelayNeeded,

        NotInternetConnection = 7,
        NoInernetConnection = NotInternetConnection,

        PasswordUpdateRequired = 8,
        PasswordExpired = PasswordUpdateRequired,
        ExpiredCredentials = PasswordUpdateRequired,

        UserBlocked = 9,
        LimitedAccess = UserBlocked,
        PasswordVaultNotAvailable = UserBlocked,
        ErroneousLogin = UserBlocked,

        NewSession = 10,
        AuthCredentials = NewSession,
        NotValidUserInput = NewSession,

        /// <summary>
        /// Numbers 11 to 13 and 18 to 20 carry no name; a new outcome needs a number not listed
        /// here, or it merges with an existing one.
        /// </summary>
        UpdateApplication = 14,
        Retry = UpdateApplication,
        TrustedDeviceFailure = UpdateApplication,
        Disconnected = 15,
        LoginFailure = 16,
        UserAuthentificationFailed = 17,
        UserCredentialsInvalid = 21,
        ServerOverload = 22,
    }
}
