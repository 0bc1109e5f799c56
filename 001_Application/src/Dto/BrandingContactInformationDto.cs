using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     Data transfer for <see cref="Domain.Branding.BrandingContactInformation" />
    /// </summary>
    public class BrandingContactInformationDto
    {
        /// <summary>
        ///     The contact information.
        /// </summary>
        public string ContactInfo { get; set; }

        /// <summary>
        ///     The address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        ///     The city.
        /// </summary>
        public string City { get; set; }

        /// <summary>
        ///     The state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        ///     The country.
        /// </summary>
        public string Country { get; set; }

        /// <summary>
        ///     The zip code.
        /// </summary>
        public string ZipCode { get; set; }

        /// <summary>
        ///     The phone number.
        /// </summary>
        public string PhoneNumber { get; set; }

        /// <summary>
        ///     The email address.
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        ///     The website.
        /// </summary>
        public string Website { get; set; }

        /// <summary>
        ///     The link to the facebook account.
        /// </summary>
        public string FacebookLink { get; set; }

        /// <summary>
        ///     The link to the linkedin account.
        /// </summary>
        public string LinkedinLink { get; set; }

        /// <summary>
        ///     The link to the twitter account.
        /// </summary>
        public string TwitterLink { get; set; }

        /// <summary>
        ///     The link to the youtube account.
        /// </summary>
        public string YoutubeLink { get; set; }
    }
}
