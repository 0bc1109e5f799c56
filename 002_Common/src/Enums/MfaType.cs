using System;

namespace Common.Enums
{
    /// <summary>
    /// The kinds of one-time code. The parts name each kind several ways; every name of one kind
    /// has the same value.
    /// </summary>
    [Flags]
    public enum MfaType
    {
        None = 0,
        Undefined = None,
        Unknown = None,

        Email = 1,
        IsEmail = Email,

        Sms = 2,
        Text = Sms,
        TextMessage = Sms,
        Phone = Sms,
        IsPhoneNumber = Sms,

        Authenticator = 4,
        AuthApp = Authenticator,
        GoogleAuthenticator = Authenticator,
        GalsaNexAuthenticator = Authenticator,
        Totp = Authenticator,
        Code = Authenticator,
        IsApp = Authenticator,
        Mfa = Authenticator,

        Question = 8,
    }
}
