/*
 * Pairs an MFA pin with its token; it is created only through Create.
 */
namespace Application.Models
{
    public class MfaDataDto
    {
        public string Pin { get; private set; }
        public string Token { get; private set; }

        private MfaDataDto()
        {
        }

        /// <summary>
        /// Performs no validation, so null or empty values are stored as given.
        /// </summary>
        public static MfaDataDto Create(string pin, string mfaToken)
        {
            return new MfaDataDto
            {
                Pin = pin,
                Token = mfaToken
            };
        }
    }
}
