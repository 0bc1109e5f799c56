/*
 * Named colours for text field borders and backgrounds and for general states. Each one is
 * resolved through NSColor.FromName from the app's assets on every access, and nothing is cached.
 */
using AppKit;

namespace Presentation.Mac.Helpers
{
    public static class NewColors
    {
        /// <summary>
        /// The five text field colours cover default, disabled, focused and hovered borders plus a
        /// disabled background; the caller decides which one applies.
        /// </summary>
        public static NSColor DefaultTextFieldBorder => NSColor.FromName("BorderDefault");
        public static NSColor DisabledTextFieldBorder => NSColor.FromName("BorderDisabled");
        public static NSColor FocusedTextFieldBorder => NSColor.FromName("BorderFocused");
        public static NSColor HoveredTextFieldBorder => NSColor.FromName("BorderHovered");
        public static NSColor DisabledTextFieldBackground => NSColor.FromName("BackgroundDisabled");

        public static NSColor Error => NSColor.FromName("Error");
        public static NSColor Primary => NSColor.FromName("Primary");
        public static NSColor Secondary => NSColor.FromName("Secondary");
        public static NSColor Inactive => NSColor.FromName("Inactive");
        public static NSColor Disabled => NSColor.FromName("Disabled");
        public static NSColor Warning => NSColor.FromName("Warning");
        public static NSColor Dark => NSColor.FromName("Dark");
    }
}
