using System;
using AppKit;
using CoreText;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Helpers
{
    /// <summary>
    /// The app's palette, fonts and images, and the shared styles of buttons and text fields. The
    /// colours here are fixed values, unlike NewColors, which come from the asset catalog.
    /// </summary>
    public static class DesignHelper
    {
        public static Images Images { get; } = new Images();

        public static class Colors
        {
            public static NSColor White => FromRgb(255, 255, 255);
            public static NSColor DarkText => FromRgb(27, 39, 51);
            public static NSColor DisabledText => FromRgb(176, 184, 192);
            public static NSColor Placeholder => FromRgb(87, 112, 135);
            public static NSColor Inactive => FromRgb(138, 153, 168);
            public static NSColor Grey => FromRgb(169, 173, 179);

            public static NSColor Primary => FromRgb(0, 102, 204);
            public static NSColor PrimaryHover => FromRgb(0, 82, 163);
            public static NSColor PrimaryPressed => FromRgb(0, 61, 122);
            public static NSColor PrimaryGhost => FromRgba(0, 102, 204, 0.12f);
            public static NSColor LightBlue => FromRgb(128, 179, 230);
            public static NSColor Link => FromRgb(0, 102, 204);

            public static NSColor Error => FromRgb(214, 48, 49);
            public static NSColor ErrorToast => FromRgb(214, 48, 49);
            public static NSColor SuccessToast => FromRgb(139, 197, 63);
            public static NSColor WarningToast => FromRgb(242, 153, 0);

            public static NSColor HoveredBackgroundColor => FromRgba(227, 232, 238, 0.5f);
            public static NSColor Shadow => FromRgba(59, 73, 92, 0.25f);

            // Components are given as 0-255 values and scaled to the 0-1 range AppKit expects.
            private static NSColor FromRgb(int red, int green, int blue) => FromRgba(red, green, blue, 1f);

            private static NSColor FromRgba(int red, int green, int blue, float alpha) =>
                NSColor.FromRgba(red / 255f, green / 255f, blue / 255f, alpha);
        }

        public static class Font
        {
            /// <summary>
            /// Falls back to the system font of the same size when the bundled face is missing, as
            /// NSFont.FromFontName then gives null.
            /// </summary>
            public static NSFont IBMPlexSans(FontType type, nfloat size) =>
                NSFont.FromFontName(FontName(type), size) ?? NSFont.SystemFontOfSize(size);

            public static CTFont CTIBMPlexSans(FontType type, nfloat size) => new CTFont(FontName(type), size);

            // PostScript names of the bundled faces; the regular face has no suffix.
            private static string FontName(FontType type) => type switch
            {
                FontType.Light => "IBMPlexSans-Light",
                FontType.Medium => "IBMPlexSans-Medium",
                FontType.SemiBold => "IBMPlexSans-SemiBold",
                FontType.Bold => "IBMPlexSans-Bold",
                _ => "IBMPlexSans"
            };
        }

        /// <summary>
        /// Filled blue button with white text.
        /// </summary>
        public static void SetPrimaryButtonStyle(this FenleLioButton button)
        {
            SetColors(button, Colors.White, Colors.Primary, Colors.Primary);
            button.HoveredBackgroundColor = button.HoveredBorderColor = Colors.PrimaryHover;
            button.PressedBackgroundColor = button.PressedBorderColor = Colors.PrimaryPressed;
            button.HoveredForegroundColor = button.PressedForegroundColor = Colors.White;
            button.DisabledBackgroundColor = button.DisabledBorderColor = Colors.Grey;
            button.DisabledForegroundColor = Colors.White;
            button.BorderWidth = 1;
            button.BorderCorner = 4;
        }

        /// <summary>
        /// Outlined variant of the primary style: blue text and border on a light fill that darkens
        /// when hovered.
        /// </summary>
        public static void SetPrimary2ButtonStyle(this FenleLioButton button)
        {
            SetOutlinedStyle(button, Colors.PrimaryGhost, NSColor.Clear);
        }

        /// <summary>
        /// White button with a blue border and text, for the less important of two actions.
        /// </summary>
        public static void SetSecondaryButtonStyle(this FenleLioButton button)
        {
            SetOutlinedStyle(button, Colors.White, Colors.White);
        }

        /// <summary>
        /// Blue text and border on the given fill, a light fill when hovered or pressed.
        /// </summary>
        private static void SetOutlinedStyle(FenleLioButton button, NSColor background, NSColor disabledBackground)
        {
            SetColors(button, Colors.Primary, background, Colors.Primary);
            button.HoveredBackgroundColor = Colors.PrimaryGhost;
            button.HoveredForegroundColor = button.HoveredBorderColor = Colors.PrimaryHover;
            button.PressedBackgroundColor = Colors.PrimaryGhost;
            button.PressedForegroundColor = button.PressedBorderColor = Colors.PrimaryPressed;
            button.DisabledBackgroundColor = disabledBackground;
            button.DisabledForegroundColor = button.DisabledBorderColor = Colors.DisabledText;
            button.BorderWidth = 1;
            button.BorderCorner = 4;
        }

        /// <summary>
        /// Text-only button in the link colour, with no fill or border in any state.
        /// </summary>
        public static void SetLinkButtonStyle(this FenleLioButton button)
        {
            SetColors(button, Colors.Link, NSColor.Clear, NSColor.Clear);
            button.HoveredBackgroundColor = button.PressedBackgroundColor = button.DisabledBackgroundColor = NSColor.Clear;
            button.HoveredBorderColor = button.PressedBorderColor = button.DisabledBorderColor = NSColor.Clear;
            button.HoveredForegroundColor = Colors.PrimaryHover;
            button.PressedForegroundColor = Colors.PrimaryPressed;
            button.DisabledForegroundColor = Colors.DisabledText;
            button.BorderWidth = 0;
        }

        /// <summary>
        /// Dark text on no fill that turns blue when hovered, as used by the paginator's page
        /// buttons.
        /// </summary>
        public static void SetTransparentButtonStyle(this FenleLioButton button)
        {
            SetColors(button, Colors.DarkText, NSColor.Clear, NSColor.Clear);
            button.HoveredBackgroundColor = button.PressedBackgroundColor = button.DisabledBackgroundColor = NSColor.Clear;
            button.HoveredBorderColor = button.PressedBorderColor = button.DisabledBorderColor = NSColor.Clear;
            button.HoveredForegroundColor = Colors.Primary;
            button.PressedForegroundColor = Colors.PrimaryPressed;
            button.DisabledForegroundColor = Colors.Inactive;
            button.BorderWidth = 0;
        }

        /// <summary>
        /// White field with a thin grey border that turns light blue while focused. A null field is
        /// ignored, because views without a search field still call this.
        /// </summary>
        public static void SetBorderedTextField(FenleLioTextField textField)
        {
            if (textField == null)
                return;

            textField.BackgroundColor = Colors.White;
            textField.FocusedBackgroundColor = Colors.White;
            textField.BorderColor = Colors.Grey;
            textField.FocusedBorderColor = Colors.LightBlue;
            textField.BorderWidth = 1;
            textField.FocusedBorderWidth = 1;
            textField.BorderRadius = 4;
            textField.TextColor = Colors.DarkText;
            textField.InactiveTextColor = Colors.DarkText;
        }

        private static void SetColors(FenleLioButton button, NSColor foreground, NSColor background, NSColor border)
        {
            button.ForegroundColor = foreground;
            button.BackgroundColor = background;
            button.BorderColor = border;
        }
    }
}
