namespace Application.Models
{
    /// <summary>
    ///     Model for <see cref="Branding" />
    /// </summary>
    public class BrandingModel
    {
        /// <summary>
        ///     Gets or sets if branding is active.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        ///     Gets or sets if the background should be inverted
        /// </summary>
        public bool UseInvertedColorScheme { get; set; }

        /// <summary>
        ///     Gets or sets the logo.
        /// </summary>
        public byte[] Logo { get; set; }

        /// <summary>
        ///     Gets or sets the background color.
        /// </summary>
        public string BackgroundColor { get; set; }

        /// <summary>
        ///     Gets or sets the contact information.
        /// </summary>
        public BrandingContactInformationModel ContactInformation { get; set; }
    }
}
