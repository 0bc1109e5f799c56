/*
 * Result of a login attempt: whether login is allowed, the error details and the error type.
 */
using Common.Enums;
using Newtonsoft.Json;

namespace Application.Dto
{
    public class LoginResultDto
    {
        public bool CanLogin { get; set; }

        public bool WrongInputsCountExceeded { get; set; }

        /// <summary>
        /// The JSON "Errors" value maps to this single string.
        /// </summary>
        [JsonProperty("Errors")]
        public string Error { get; set; }

        [JsonProperty("IncorrectTrustedDeviceId")]
        public bool IsIncorrectTrustedDeviceId { get; set; }

        public LoginErrorType LoginErrorType { get; set; }
    }
}
