namespace Common.Enums
{
    /// <summary>
    /// Values of the user's domain status, which the server sends as a number.
    /// </summary>
    public static class VerificationStatus
    {
        public const int Ok = 1;
    }
}
