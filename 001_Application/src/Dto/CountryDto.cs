using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     Country data transfer object
    /// </summary>
    public class CountryDto
    {
        /// <summary>
        ///     Gets or sets the name of the country
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the country's dial code
        /// </summary>
        [JsonProperty("dial_code")]
        public string DialCode { get; set; }

        /// <summary>
        ///     Gets or sets the country code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
