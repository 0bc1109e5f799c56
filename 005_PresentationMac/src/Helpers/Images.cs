/*
 * Maps fixed asset names to AppKit images for the UI, exposing each one as a read-only instance
 * property. No image is cached here: every getter calls NSImage.ImageNamed with its name, so each
 * access does a fresh lookup, and a name with no matching image yields null. The class holds no
 * state, so any instance gives the same results and properties can be read in any order. Several
 * names come in default and hovered pairs, and a few properties share one asset name.
 */
using AppKit;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// Non-static, so callers need an instance, but all members are independent getters with no
    /// shared fields.
    /// </summary>
    public class Images
    {
        public NSImage Check
        {
            get { return NSImage.ImageNamed("ImageCheck"); }
        }

        public NSImage BlueCheck
        {
            get { return NSImage.ImageNamed("ImageBlueCheck"); }
        }

        public NSImage GroupMachines
        {
            get { return NSImage.ImageNamed("ImageGroupMachines"); }
        }

        public NSImage SingleMachine
        {
            get { return NSImage.ImageNamed("ImageSingleMachine"); }
        }

        public NSImage SecureConnectMachine
        {
            get { return NSImage.ImageNamed("ImageSecureConnectMachine"); }
        }

        public NSImage AzureMachine
        {
            get { return NSImage.ImageNamed("ImageAzureMachine"); }
        }

        /// <summary>
        /// ArrowUp and ArrowDown load different assets from the TriangleArrow and Triangle
        /// properties further down.
        /// </summary>
        public NSImage ArrowUp
        {
            get { return NSImage.ImageNamed("ImageArrowUp"); }
        }

        public NSImage ArrowDown
        {
            get { return NSImage.ImageNamed("ImageArrowDown"); }
        }

        public NSImage Search
        {
            get { return NSImage.ImageNamed("ImageSearch"); }
        }

        public NSImage EmptyAppIcon
        {
            get { return NSImage.ImageNamed("ImageEmptyAppIcon"); }
        }

        public NSImage Refresh
        {
            get { return NSImage.ImageNamed("ImageRefresh"); }
        }

        /// <summary>
        /// Info and InfoHovered are separate assets, so showing a hover state means reading the
        /// second property; nothing here switches between them.
        /// </summary>
        public NSImage Info
        {
            get { return NSImage.ImageNamed("ImageInfo"); }
        }

        public NSImage InfoHovered
        {
            get { return NSImage.ImageNamed("ImageInfoHovered"); }
        }

        public NSImage LeftArrow
        {
            get { return NSImage.ImageNamed("ImageLeftArrow"); }
        }

        /// <summary>
        /// Loads the same asset name, ImageTriangleUp, as TriangleUp below, so the two properties
        /// return the same picture.
        /// </summary>
        public NSImage TriangleArrowUp
        {
            get { return NSImage.ImageNamed("ImageTriangleUp"); }
        }

        /// <summary>
        /// Shares the asset name ImageTriangleDown with TriangleDown below.
        /// </summary>
        public NSImage TriangleArrowDown
        {
            get { return NSImage.ImageNamed("ImageTriangleDown"); }
        }

        public NSImage RightSmallArrow
        {
            get { return NSImage.ImageNamed("ImageRightSmallArrow"); }
        }

        public NSImage Logout
        {
            get { return NSImage.ImageNamed("ImageLogout"); }
        }

        public NSImage Microsoft
        {
            get { return NSImage.ImageNamed("ImageMicrosoft"); }
        }

        public NSImage Settings
        {
            get { return NSImage.ImageNamed("ImageSettings"); }
        }

        public NSImage Warning
        {
            get { return NSImage.ImageNamed("ImageWarning"); }
        }
        
        public NSImage Back
        {
            get { return NSImage.ImageNamed("ImageBack"); }
        }

        /// <summary>
        /// HelpDefault and HelpHovered are a default and hover pair, like Info and InfoHovered.
        /// </summary>
        public NSImage HelpDefault
        {
            get { return NSImage.ImageNamed("ImageHelpDefault"); }
        }

        public NSImage HelpHovered
        {
            get { return NSImage.ImageNamed("ImageHelpHovered"); }
        }

        public NSImage TriangleUp
        {
            get { return NSImage.ImageNamed("ImageTriangleUp"); }
        }

        public NSImage TriangleDown
        {
            get { return NSImage.ImageNamed("ImageTriangleDown"); }
        }

        public NSImage Phone
        {
            get { return NSImage.ImageNamed("ImagePhone"); }
        }

        public NSImage Web
        {
            get { return NSImage.ImageNamed("ImageWeb"); }
        }

        public NSImage Mail
        {
            get { return NSImage.ImageNamed("ImageMail"); }
        }

        public NSImage Facebook
        {
            get { return NSImage.ImageNamed("ImageFacebook"); }
        }

        public NSImage Twitter
        {
            get { return NSImage.ImageNamed("ImageTwitter"); }
        }

        public NSImage Youtube
        {
            get { return NSImage.ImageNamed("ImageYoutube"); }
        }

        public NSImage Linkedin
        {
            get { return NSImage.ImageNamed("ImageLinkedin"); }
        }

        /// <summary>
        /// The asset name here is ImageTopBackground rather than one built from the property name,
        /// so renaming the asset means editing only this string.
        /// </summary>
        public NSImage BackgroundLogo
        {
            get { return NSImage.ImageNamed("ImageTopBackground"); }
        }

        public NSImage MainLogo
        {
            get { return  NSImage.ImageNamed("ImageLogo"); }
        }

        public NSImage DefaultPhoto
        {
            get { return  NSImage.ImageNamed("ImageDefaultPhoto"); }
        }
    }
}
