/*
 * Profile of the signed-in user as read from JSON, with each property given its camel-case JSON
 * name. Roles arrive as an array and are folded into one flags value by ArrayToFlagsConverter. The
 * photo and QR image arrive as Base64 strings that Base64Converter decodes into bytes, and they
 * become null when the value is absent, "default" or unreadable. Properties that have no
 * JsonProperty attribute are matched by their own names.
 */
using System;
using Application.Converters;
using Common.Enums;
using Common.JsonConverters;
using Newtonsoft.Json;

namespace Application.Dto
{
    public class UserInfoDto
    {
        /// <summary>
        ///     Id of the user
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// ArrayToFlagsConverter folds the JSON roles array into one Roles value, so several roles
        /// become combined flags.
        /// </summary>
        [JsonProperty("roles")]
        [JsonConverter(typeof(ArrayToFlagsConverter<Roles>))]
        public Roles Roles { get; set; }

        /// <summary>
        /// Typed as object, so whatever JSON value arrives is kept without conversion to a fixed
        /// type.
        /// </summary>
        [JsonProperty("ip")]
        public object Ip { get; set; }

        [JsonProperty("dnsDomainName")]
        public string DnsDomainName { get; set; }

        [JsonProperty("domainActivationCode")]
        public string DomainActivationCode { get; set; }

        /// <summary>
        /// Nullable, so a missing or null domain gives null instead of Guid.Empty.
        /// </summary>
        [JsonProperty("domainId")]
        public Guid? DomainId { get; set; }

        /// <summary>
        /// Kept as a raw int rather than an enum.
        /// </summary>
        [JsonProperty("domainStatus")]
        public int DomainStatus { get; set; }

        [JsonProperty("isOnpremise")]
        public bool IsOnpremise { get; set; }

        [JsonProperty("displayName")]
        public string DisplayName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        /// Holds decoded bytes; it is null when the JSON value is missing, "default" or not valid
        /// Base64.
        /// </summary>
        [JsonProperty("photo")]
        [JsonConverter(typeof(Base64Converter))]
        public byte[] Photo { get; set; }

        /// <summary>
        ///     User's multi factor authentication phone number
        /// </summary>
        [JsonProperty("phoneMfa")]
        public string PhoneMfa { get; set; }

        /// <summary>
        /// Stays null when the JSON has no sentries value.
        /// </summary>
        [JsonProperty("sentries")]
        public Sentry[] Sentries { get; set; }

        /// <summary>
        ///     User's phone country code
        /// </summary>
        [JsonProperty("phoneCountryCode")]
        public int? PhoneCountryCode { get; set; }

        [JsonProperty("isPhoneMfaActive")]
        public bool IsPhoneMfaActive { get; set; }

        [JsonProperty("isMfaActive")]
        public bool IsMfaActive { get; set; }

        [JsonProperty("mustSetupMfa")]
        public bool MustSetupMfa { get; set; }

        [JsonProperty("mfaToken")]
        public string MfaToken { get; set; }

        [JsonProperty("mfaTokenManual")]
        public string MfaTokenManual { get; set; }

        /// <summary>
        /// Despite its name, this holds bytes decoded by Base64Converter, not URL text.
        /// </summary>
        [JsonProperty("mfaQrUrl")]
        [JsonConverter(typeof(Base64Converter))]
        public byte[] MfaQrUrl { get; set; }

        /// <summary>
        ///     Checks if the e-mail address has been validated
        /// </summary>
        [JsonProperty("emailHasToBeValidated")]
        public bool EmailHasToBeValidated { get; set; }

        /// <summary>
        ///     Url for mail confirmation
        /// </summary>
        [JsonProperty("link")]
        public Uri Link { get; set; }

        /// <summary>
        ///     Url for sentry download
        /// </summary>
        [JsonProperty("downloadSentryLink")]
        public Uri DownloadSentryLink { get; set; }

        /// <summary>
        ///     Url for secure connect download
        /// </summary>
        [JsonProperty("downloadSecureConnectLink")]
        public Uri DownloadSecureConnectLink { get; set; }

        /// <summary>
        ///     Checks if should setup phone for password reset(where MFA is forced)
        /// </summary>
        public bool ShouldSetupPhoneForPasswordReset { get; set; }

        [JsonProperty("spApplicationWasSubmitted")]
        public bool SpApplicationWasSubmitted { get; set; }

        [JsonProperty("spApplicationWasApproved")]
        public bool SpApplicationWasApproved { get; set; }

        [JsonProperty("spApplicationIsPending")]
        public bool SpApplicationIsPending { get; set; }

        [JsonProperty("isEulaAccepted")]
        public bool IsEulaAccepted { get; set; }

        /// <summary>
        ///     Gets or sets user id hash.
        /// </summary>
        [JsonProperty("userIdHash")]
        public string UserIdHash { get; set; }

        /// <summary>
        ///     Personal machine limit.
        /// </summary>
        [JsonProperty("personalMachineLimit")]
        public int PersonalMachineLimit { get; set; }

        /// <summary>
        /// This value and the two that follow are typed as object, so each is stored in whatever
        /// JSON form arrives.
        /// </summary>
        [JsonProperty("popcashWid")]
        public object PopcashWid { get; set; }

        [JsonProperty("admavenWid")]
        public object AdmavenWid { get; set; }

        [JsonProperty("admavenBid")]
        public object AdmavenBid { get; set; }

        [JsonProperty("canHaveCustomerElements")]
        public bool CanHaveCustomerElements { get; set; }

        /// <summary>
        /// Deserialized into the DomainOrigin enum.
        /// </summary>
        [JsonProperty("domainOrigin")]
        public DomainOrigin DomainOrigin { get; set; }

        /// <summary>
        /// Has no JsonProperty attribute, so it binds by its own property name.
        /// </summary>
        public int TimeoutDuration { get; set; }
    }
}
