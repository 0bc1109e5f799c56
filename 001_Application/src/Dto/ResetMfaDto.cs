/*
 * Request for resetting MFA. It can be built only through Create, which rejects missing values,
 * and it is serialized with the JSON names userName and mfaPin.
 */
using System;
using Newtonsoft.Json;

namespace Application.Dto
{
    public class ResetMfaDto
    {
        [JsonProperty("userName")]
        public string Email { get; private set; }

        public string MfaHash { get; private set; }

        [JsonProperty("mfaPin")]
        public string SmsCode { get; private set; }

        /// <summary>
        /// Private constructor, so every instance passes the checks in Create.
        /// </summary>
        private ResetMfaDto()
        {
        }

        public static ResetMfaDto Create(string email, string mfaHash, string smsCode)
        {
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (string.IsNullOrEmpty(mfaHash))
            {
                throw new ArgumentNullException(nameof(mfaHash));
            }

            if (string.IsNullOrEmpty(smsCode))
            {
                throw new ArgumentNullException(nameof(smsCode));
            }


            return new ResetMfaDto
            {
                Email = email,
                MfaHash = mfaHash,
                SmsCode = smsCode
            };
        }
    }
}
