using System;
using Common.Enums;
using Common.JsonConverters;
using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     Represents result of <see cref="Services.SignInService.SignInService.GetSignInDataAsync(string,System.Threading.CancellationToken)" /> request.
    /// </summary>
    public class SigninValidationResultDto
    {
        /// <summary>
        ///     Default mask for phone
        /// </summary>
        private static readonly string DefaultMask = "(***) ****-****";

        /// <summary>
        ///     The owner domain id of user.
        /// </summary>
        public Guid DomainId { get; set; }

        /// <summary>
        ///     The id of user.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        ///     Part of email masked with asterisks.
        /// </summary>
        /// <example>
        ///     "abc***@domain.com"
        /// </example>
        public string EmailMask { get; set; }

        /// <summary>
        ///     Indicates if password resetting is available via AD.
        /// </summary>
        public bool IsAdPasswordResetAvailable { get; set; }

        /// <summary>
        ///     Indicates if MFA is enabled to domain.
        /// </summary>
        public bool IsMfaEnabled { get; set; }

        /// <summary>
        ///     Indicates if MFA pin was set previously for user.
        /// </summary>
        public bool IsMfaPinSetup { get; set; }

        /// <summary>
        ///     Indicates if phone for user was set.
        /// </summary>
        public bool IsPhoneSetup { get; set; }

        /// <summary>
        ///     Indicates type of MFA allowed for domain. See also <see cref="Common.Enums.MfaType" />
        /// </summary>
        public MfaType MfaType { get; set; }

        /// <summary>
        ///     If phone exists this property gives masked phone of user.
        /// </summary>
        /// <example>
        ///     "(123) ****-****"
        /// </example>
        public string PhoneMask { get; set; } = DefaultMask;

        /// <summary>
        ///     Indicates if domain is synced with active directory or created as local.
        /// </summary>
        public DomainOrigin DomainOrigin { get; set; }

        /// <summary>
        ///     Indicates if branding is active (<see cref="Branding.IsActive" />).
        /// </summary>
        public bool IsBrandingActive { get; set; }

        /// <summary>
        /// Indicates if password resetting via contacting admin and MFA is enabled.
        /// </summary>
        public bool IsResetMfaAvailable { get; set; }

        /// <summary>
        ///     Branding changes were last time applied or has useless value if <see cref="IsBrandingActive" /> is false.
        /// </summary>
        public DateTime? BrandingUpdatedAt { get; set; }

        /// <summary>
        ///     Indicates if remember me functionality is enabled.
        /// </summary>
        public bool IsRememberMeEnabled { get; set; }

        /// <summary>
        ///     Get user role
        /// </summary>
        [JsonConverter(typeof(ArrayToFlagsConverter<Roles>))]
        public Roles Roles { get; set; }

        /// <summary>
        ///     Should user use trusted device
        /// </summary>
        public bool CanHaveTrustedDevice { get; set; }

        /// <summary>
        ///     Indicates how many days trusted device should exist
        /// </summary>
        public int TrustedDeviceExpirationDays { get; set; }

        /// <summary>
        ///     Indicates if AzureAd forces interaction based sign in
        /// </summary>
        public bool IsAzureAdStaySignedInEnabled { get; set; }

        /// <summary>
        ///     Indicates can login be to shortcut without mfa
        /// </summary>
        public bool IsShortcutMfaRequired { get; set; }
    }
}
