using Domain;

namespace Application.Dto
{
    /// <summary>
    ///     Represents the sms verification DTO.
    /// </summary>
    public class SmsVerificationDto
    {
        /// <summary>
        ///     Gets or sets the users e-mail.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        ///     Gets the phone country code.
        /// </summary>
        public int PhoneCountryCode { get; set; }

        /// <summary>
        ///     Gets the phone.
        /// </summary>
        public string Phone { get; set; }

        /// <summary>
        ///     Gets the MFA pin code, sent by sms
        /// </summary>
        public string MfaPin { get; set; }

        /// <summary>
        ///     Gets MFA hash
        /// </summary>
        public string MfaHash { get; set; }
    }
}
