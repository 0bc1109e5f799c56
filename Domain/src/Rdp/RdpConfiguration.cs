/*
 * Holds every session setting as a public property, offers the starting set for new users, and
 * compares configurations by reflection. Equals and GetHashCode both walk all public properties of
 * the runtime type. A property added to the class therefore joins the comparison and the hash with
 * no further change.
 */
using System;
using System.Linq;

namespace Domain.Rdp
{
    /// <summary>
    /// The remote-desktop settings of a user or a domain. Two configurations with the same values
    /// have the same hash, which is how the settings screen sees an edit.
    /// </summary>
    public class RdpConfiguration
    {
        public ScreenMode ScreenMode { get; set; }
        public int DesktopHeight { get; set; }
        public int DesktopWidth { get; set; }
        public Dimension Dimension { get; set; }
        public Quality Quality { get; set; }
        public KeyboardHook KeyboardHook { get; set; }
        public SharedAudio SharedAudio { get; set; }
        public RedirectedVideoCompression RedirectedVideoCompression { get; set; }
        /// <summary>
        /// The default is string.Empty, and Equals compares strings by content, so a null value
        /// counts as different from the default.
        /// </summary>
        public string SharedDrives { get; set; }
        public bool DisableCursorSettings { get; set; }
        public bool DisableFullWindowDrag { get; set; }
        public bool DisableMenuAnimation { get; set; }
        public bool DisableThemes { get; set; }
        public bool DisableWallpaper { get; set; }
        public bool IsAudioCaptured { get; set; }
        public bool IsAutoReconnectionEnabled { get; set; }
        public bool IsBitmapCaching { get; set; }
        public bool IsConnectionBarPinned { get; set; }
        public bool IsConnectionBarVisible { get; set; }
        public bool IsDesktopComposition { get; set; }
        public bool IsDirectXRendering { get; set; }
        public bool IsDynamicResolution { get; set; }
        public bool IsHighQualityFonts { get; set; }
        public bool IsRedirectedVideoEncoded { get; set; }
        public bool IsSharedCameras { get; set; }
        public bool IsSharedClipboard { get; set; }
        public bool IsSharedComPorts { get; set; }
        public bool IsSharedDevices { get; set; }
        public bool IsSharedPosDevices { get; set; }
        public bool IsSharedPrinters { get; set; }
        public bool IsSharedSmartCards { get; set; }
        public bool IsVideoPlaybackMode { get; set; }
        public bool IsWindowContentScaled { get; set; }
        public bool IsZeroTrustEnabled { get; set; }

        /// <summary>
        /// The settings a new user starts with.
        /// </summary>
        public static RdpConfiguration PrepareDefaultConfiguration()
        {
            // Properties not named here keep their defaults: DesktopHeight and DesktopWidth are 0,
            // and every other flag is false, for example IsAudioCaptured and IsZeroTrustEnabled.
            return new RdpConfiguration
            {
                ScreenMode = ScreenMode.Fullscreen,
                Dimension = Dimension.Size1920x1080,
                Quality = Quality.High,
                KeyboardHook = KeyboardHook.FullScreenOnly,
                SharedAudio = SharedAudio.PlayOnThisComputer,
                RedirectedVideoCompression = RedirectedVideoCompression.Medium,
                SharedDrives = string.Empty,
                IsSharedClipboard = true,
                IsSharedPrinters = true,
                IsAutoReconnectionEnabled = true,
                IsBitmapCaching = true,
                IsConnectionBarVisible = true,
                IsHighQualityFonts = true,
                IsDesktopComposition = true,
                IsDynamicResolution = true,
            };
        }

        public override bool Equals(object obj)
        {
            // Uses object.Equals on each property, so boxed enums and bools compare by value and
            // strings by content. Two results of PrepareDefaultConfiguration are equal, and
            // setting Quality to Low on one of them makes them differ.
            return obj is RdpConfiguration other && GetType().GetProperties()
                .All(property => Equals(property.GetValue(this), property.GetValue(other)));
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            // Hashes the same properties as Equals, so equal configurations hash alike. Because
            // the hash follows the values, changing a property of a configuration used as a
            // dictionary key or set entry changes its hash.
            foreach (var property in GetType().GetProperties())
                hash.Add(property.GetValue(this));
            return hash.ToHashCode();
        }
    }
}
