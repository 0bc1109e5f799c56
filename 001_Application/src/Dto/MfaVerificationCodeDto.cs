namespace Application.Dto
{
    /// <summary>
    ///     Result for <see cref="Services.MfaApi.IMfaApiService.CreateSmsMfaCodeAsync" /> call.
    /// </summary>
    public sealed class MfaVerificationCodeDto
    {
        /// <summary>
        ///     Part of email masked with asterisks.
        /// </summary>
        /// <example>
        ///     "abc***@domain.com"
        /// </example>
        public string EmailMask { get; set; }

        /// <summary>
        ///     Part of phone number masked with asterisks.
        /// </summary>
        /// <example>
        ///     "(321) ****"
        /// </example>
        public string PhoneMask { get; set; }

        /// <summary>
        ///     Hash to validate mfa code on next api queries.
        /// </summary>
        public string PinHash { get; set; }
    }
}
