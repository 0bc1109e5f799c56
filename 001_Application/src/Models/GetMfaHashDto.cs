/*
 * Request data for fetching an MFA hash, created only through a validating factory.
 */
using System;
using System.Web;

namespace Application.Models
{
    public class GetMfaHashDto
    {
        public string Email { get; private set; }
        public string Code { get; private set; }

        private GetMfaHashDto()
        {
        }

        public static GetMfaHashDto Create(string email, string phoneCode)
        {
            if (string.IsNullOrEmpty(email))
            {
                throw new ArgumentNullException(nameof(email));
            }

            if (string.IsNullOrEmpty(phoneCode))
            {
                throw new ArgumentNullException(nameof(phoneCode));
            }

            return new GetMfaHashDto
            {
                Email = HttpUtility.UrlEncode(email),
                Code = phoneCode
            };
        }
    }
}
