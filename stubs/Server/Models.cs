// Stands in for the vendor's sign-in/management service: the records of its seed (seed.json, or the
// state file) and the state it keeps while it runs (sessions, one-time codes).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Server
{
    public class SeedData
    {
        public List<DomainRec> Domains { get; set; } = new();
        public List<UserRec> Users { get; set; } = new();
        public List<MachineRec> Machines { get; set; } = new();
        public List<AppRec> Apps { get; set; } = new();
        public Dictionary<string, CountryRec> Countries { get; set; } = new();
        public Dictionary<string, AzureGrant> AzureAccessTokens { get; set; } = new();
        public Dictionary<string, AzureGrant> AzureRefreshTokens { get; set; } = new();
    }

    // What the Azure AD stand-in granted: an authorization code, an access or a refresh token.
    public record AzureGrant(string Login, string ClientId, string RedirectUri, string Challenge, string Scope, DateTime Expires);

    public class DomainRec
    {
        public Guid Id { get; set; }
        public string DnsName { get; set; }
        public string Origin { get; set; } = "OnPremise";
        public int Status { get; set; }
        public bool IsActive { get; set; } = true;
        public string ActivationCode { get; set; }
        public Guid? SpDomainId { get; set; }
        public bool IsAppPublishingEnabled { get; set; }
        public int Licenses { get; set; }
        public List<SentryRec> Sentries { get; set; } = new();
        public JsonObject Branding { get; set; }
        public JsonObject RdpConfiguration { get; set; }

        public bool IsAzure => Origin.Contains("Azure", StringComparison.OrdinalIgnoreCase);
    }

    public class SentryRec
    {
        public string HostName { get; set; }
        public string Version { get; set; }
        public bool IsOnline { get; set; }
    }

    public class UserRec
    {
        public Guid Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public string DisplayName { get; set; }
        public List<string> Roles { get; set; } = new();
        public Guid? DomainId { get; set; }
        public bool MfaEnabled { get; set; }
        public string Mfa { get; set; } = MfaKind.None;
        public int? PhoneCountryCode { get; set; }
        public string Phone { get; set; }
        public string ResetPhone { get; set; }
        public bool ResetByEmail { get; set; }
        public bool ResetByMfa { get; set; }
        // The domain offers password reset, even to a user with no reset option.
        public bool ResetAvailable { get; set; }
        public bool ResetMfaAvailable { get; set; }
        public bool ShouldSetupPhoneForPasswordReset { get; set; }
        public bool RememberMe { get; set; }
        public bool PasswordExpired { get; set; }
        // Seconds a password lasts from when it is set (the start, or a change); 0: no limit.
        public int PasswordMaxAgeSeconds { get; set; }
        public bool Blocked { get; set; }
        public int TimeoutDuration { get; set; }
        public bool CanHaveTrustedDevice { get; set; }
        public int TrustedDeviceExpirationDays { get; set; }
        public bool ShortcutMfaRequired { get; set; }
        public bool AzureStaySignedIn { get; set; }
        public bool LeftDirectory { get; set; }
        public bool EulaAccepted { get; set; }
        public int PersonalMachineLimit { get; set; }
        public string MfaToken { get; set; }
        public string Photo { get; set; }
        public JsonObject RdpConfiguration { get; set; }

        public DateTime PasswordSetAt { get; set; } = DateTime.UtcNow;
        public string TrustedDeviceId { get; set; }
        public DateTime TrustedDeviceSetAt { get; set; }
        public int WrongInputs { get; set; }
        public int ResetAttempts { get; set; }
        public int CodeRequests { get; set; }
        public DateTime LastMfaRequest { get; set; }
        public bool ResetAuthorized { get; set; }

        public bool MfaSetUp => Mfa != MfaKind.None;

        public bool PasswordOutdated => PasswordExpired
            || (PasswordMaxAgeSeconds > 0 && DateTime.UtcNow - PasswordSetAt > TimeSpan.FromSeconds(PasswordMaxAgeSeconds));
    }

    public static class MfaKind
    {
        public const string None = "none";
        public const string Email = "email";
        public const string Sms = "sms";
        public const string Authenticator = "authenticator";
    }

    public class MachineRec
    {
        public Guid Id { get; set; }
        public string Hostname { get; set; }
        public string Ip { get; set; }
        public Guid? DomainId { get; set; }
        public string Owner { get; set; }
        public List<string> AssignedUsers { get; set; } = new();
        public int AssignedGroupCount { get; set; }
        public bool IsActive { get; set; }
        public bool IsPooled { get; set; }
        public bool IsAzureJoined { get; set; }
        public bool IsServer { get; set; }
        public string ReportedBy { get; set; }
    }

    public class AppRec
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Group { get; set; }
        public Guid DomainId { get; set; }
        public Guid MachineId { get; set; }
        public List<string> AssignedUsers { get; set; } = new();
        public int AssignedGroupCount { get; set; }
        public bool IsActive { get; set; }
        public string Icon { get; set; }
    }

    public class CountryRec
    {
        public string Name { get; set; }
        [JsonPropertyName("dial_code")]
        public string DialCode { get; set; }
        public string Code { get; set; }
    }

    public enum CodePurpose { SignIn, AuthenticatorSetup, PhoneMfa, PhoneReset, Email, PasswordSms, MfaResetSms }

    public class PendingCode
    {
        public string Hash { get; set; }
        public string Code { get; set; }
        public Guid UserId { get; set; }
        public CodePurpose Purpose { get; set; }
        public int? CountryCode { get; set; }
        public string Phone { get; set; }
        public DateTime Expires { get; set; }
    }

    public class Session
    {
        public string Token { get; set; }
        public Guid UserId { get; set; }
        public bool Authenticated { get; set; }
        public bool PasswordChangePending { get; set; }
    }
}
