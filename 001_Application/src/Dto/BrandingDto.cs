using Application.Converters;
using Newtonsoft.Json;

namespace Application.Dto
{
    /// <summary>
    ///     Data transfer for <see cref="Domain.Branding.Branding" />
    /// </summary>
    public class BrandingDto
    {
        /// <summary>
        ///     Gets or sets if branding is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        ///     Gets or sets if background of the application was inverted
        /// </summary>
        public bool UseInvertedColorScheme { get; set; }

        /// <summary>
        ///     Gets or sets the logo in byte array format.
        /// </summary>
        [JsonConverter(typeof(Base64Converter))]
        public byte[] Logo { get; set; }

        /// <summary>
        ///     Gets or sets the background color.
        /// </summary>
        public string BackgroundColor { get; set; }

        /// <summary>
        ///     Gets or sets the contact information.
        /// </summary>
        public BrandingContactInformationDto ContactInformation { get; set; }
    }
}
