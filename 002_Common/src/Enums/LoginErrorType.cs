namespace Common.Enums
{
    /// <summary>
    /// Which part of a sign-in the server refused.
    /// </summary>
    public enum LoginErrorType
    {
        None = 0,
        BadPassword = 1,
        InvalidPassword = BadPassword,
        BadMfa = 2,
        InvalidMfa = BadMfa,
        UserInput = 3,
        ActiveDirectoryAccount = 4,
    }
}
