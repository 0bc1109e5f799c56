namespace Domain.Shortcut
{
    /// <summary>
    /// The outcome of a trusted-device check. The parts name each outcome several ways; every name
    /// of one outcome has the same value.
    /// </summary>
    public enum AuthenticationResult
    {
        Ok = 1,
        Success = Ok,
        SuccessAuthentication = Ok,

        UntrustedDevice = 2,
        DeviceIsIncorrect = UntrustedDevice,
        NonCompatibleDevices = UntrustedDevice,
        DeviceTokenIsOutdated = UntrustedDevice,
        APIErrorResponse = UntrustedDevice,

        Failure = 3,
    }
}
