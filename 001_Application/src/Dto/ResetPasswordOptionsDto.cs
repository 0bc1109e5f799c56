namespace Application.Dto
{
    /// <summary>
    ///     Represents the reset password options(if message method because of failure can't be returned phone mask will be
    ///     set to default mask).
    /// </summary>
    public class ResetPasswordOptionsDto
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
        ///    Indicates if password reset available via MFA
        /// </summary>
        public bool IsResetByMfaAvailable { get; set; }
    }
}
