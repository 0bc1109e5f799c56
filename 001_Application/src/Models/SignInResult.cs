using System;
using Common.Enums;

namespace Application.Models
{
    /// <summary>
    ///     Aggregates all important information about user that was loaded via email input (first signin page).
    /// </summary>
    public class SignInResult
    {
        /// <summary>
        ///     The owner domain id of user.
        /// </summary>
        public Guid DomainId { get; internal set; }

        /// <summary>
        ///     The id of user.
        /// </summary>
        public Guid UserId { get; internal set; }

        /// <summary>
        ///     Part of email masked with asterisks.
        /// </summary>
        /// <example>
        ///     abc***@domain.com
        /// </example>
        public string EmailMask { get; internal set; }

        /// <summary>
        ///     Indicates if password resetting is available via AD.
        /// </summary>
        public bool IsAdPasswordResetAvailable { get; internal set; }

        /// <summary>
        ///     Indicates if MFA is enabled to domain.
        /// </summary>
        public bool IsMfaEnabled { get; internal set; }

        /// <summary>
        ///     Indicates if MFA pin was set previously for user.
        /// </summary>
        public bool IsMfaPinSetup { get; internal set; }

        /// <summary>
        ///     Indicates if phone for user was set.
        /// </summary>
        public bool IsPhoneSetup { get; internal set; }

        /// <summary>
        ///     Indicates type of MFA allowed for domain.
        /// </summary>
        public MfaType MfaType { get; internal set; }

        /// <summary>
        ///     If phone exists this property gives masked phone of user.
        /// </summary>
        /// <example>
        ///     (123) ****-****
        /// </example>
        public string PhoneMask { get; internal set; }

        /// <summary>
        ///     Indicates if domain is synced with active directory or created as local.
        /// </summary>
        public DomainOrigin DomainOrigin { get; internal set; }

        /// <summary>
        ///     Indicates if branding is active (<see cref="Branding.IsActive" />).
        /// </summary>
        public bool IsBrandingActive { get; internal set; }

        /// <summary>
        ///     Indicates if password resetting via contacting admin and MFA is enabled.
        /// </summary>
        public bool IsResetMfaAvailable { get; internal set; }

        /// <summary>
        ///     Branding changes were last time applied or has useless value if <see cref="IsBrandingActive" /> is false.
        /// </summary>
        public DateTime? BrandingUpdatedAt { get; internal set; }

        /// <summary>
        ///     Indicates if remember me functionality is enabled.
        /// </summary>
        public bool IsRememberMeEnabled { get; internal set; }

        /// <summary>
        ///     Indicates can user have trusted device after MFA.
        /// </summary>
        public bool CanHaveTrustedDevice { get; internal set; }

        /// <summary>
        ///     Indicates how many days trusted device should exist
        /// </summary>
        public int TrustedDeviceExpirationDays { get; internal set; }

        /// <summary>
        ///     Indicates can login be to shortcut without mfa
        /// </summary>
        public bool IsShortcutMfaRequired { get; internal set; }

        /// <summary>
        /// Setters are internal, so outside this assembly the values arrive only through
        /// SignInResultMapper, copied from SigninValidationResultDto. PhoneMask therefore carries
        /// the DTO default "(***) ****-****" unless the response set its own value.
        /// BrandingUpdatedAt only means something while IsBrandingActive is true. This constructor
        /// leaves the Guids empty, the strings null, every flag false and
        /// TrustedDeviceExpirationDays at 0.
        /// </summary>
        public SignInResult()
        {
        }
    }
}
