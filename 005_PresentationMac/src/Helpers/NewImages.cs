/*
 * Static shortcuts to named images for controls, contact rows and status marks, each loaded with
 * NSImage.ImageNamed every time it is read. These names carry no prefix, unlike the instance
 * properties in Images, so Info, Phone, Mail and the triangles here load different assets from
 * their namesakes there.
 */
using AppKit;

namespace Presentation.Mac.Helpers
{
    public static class NewImages
    {
        public static NSImage Close => NSImage.ImageNamed("Close");
        public static NSImage OpenEye => NSImage.ImageNamed("OpenEye");
        public static NSImage CloseEye => NSImage.ImageNamed("CloseEye");

        /// <summary>
        /// On and Off images come in pairs for check boxes and radio buttons; the caller picks one
        /// per state, because nothing here tracks it.
        /// </summary>
        public static NSImage CheckBoxOn => NSImage.ImageNamed("CheckBoxOn");
        public static NSImage CheckBoxOff => NSImage.ImageNamed("CheckBoxOff");

        public static NSImage RadioOn => NSImage.ImageNamed("RadioOn");
        public static NSImage RadioOff => NSImage.ImageNamed("RadioOff");

        public static NSImage Phone => NSImage.ImageNamed("Phone");
        public static NSImage QrCode => NSImage.ImageNamed("QrCode");
        public static NSImage Mail => NSImage.ImageNamed("Mail");

        public static NSImage Info => NSImage.ImageNamed("Info");
        public static NSImage InfoFilled => NSImage.ImageNamed("InfoFilled");

        public static NSImage SecureConnect => NSImage.ImageNamed("SecureConnect");

        public static NSImage TriangleDown => NSImage.ImageNamed("TriangleDown");
        public static NSImage TriangleUp => NSImage.ImageNamed("TriangleUp");

        public static NSImage PlaceholderForCountry => NSImage.ImageNamed("PlaceholderForCountry");
        public static NSImage Loading => NSImage.ImageNamed("Loading");
        public static NSImage Shield => NSImage.ImageNamed("Shield");

        public static NSImage ShortcutMenu => NSImage.ImageNamed("ShortcutMenu");

        public static NSImage Error => NSImage.ImageNamed("Error");
    }
}
