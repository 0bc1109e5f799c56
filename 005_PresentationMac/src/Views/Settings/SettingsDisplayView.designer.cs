namespace Presentation.Mac.Views.Settings
{
    [Foundation.Register ("SettingsDisplayView")]
    partial class SettingsDisplayView
    {
        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView AllowDesktopCompositionSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView AllowFontSmoothingSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisableCursorSettingSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisableFullWindowDragSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisableMenuAndWindowAnimationSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisableThemesSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisableWallpaperSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DisplayConnectionBarSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView DynamicSessionResolutionSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView EnableDirectXRenderingSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView PinConnectionBarWhenInFullScreenModeSwitchView { get; set; }

        [global::Foundation.Outlet]
        Presentation.Mac.Controls.SwitchView ScaleLocalWindowContentSwitchView { get; set; }

        [global::Foundation.Outlet]
        AppKit.NSView SettingsView { get; set; }

        void ReleaseDesignerOutlets ()
        {
            if (SettingsView != null) {
                SettingsView.Dispose ();
                SettingsView = null;
            }

            if (DynamicSessionResolutionSwitchView != null) {
                DynamicSessionResolutionSwitchView.Dispose ();
                DynamicSessionResolutionSwitchView = null;
            }

            if (AllowFontSmoothingSwitchView != null) {
                AllowFontSmoothingSwitchView.Dispose ();
                AllowFontSmoothingSwitchView = null;
            }

            if (DisableWallpaperSwitchView != null) {
                DisableWallpaperSwitchView.Dispose ();
                DisableWallpaperSwitchView = null;
            }

            if (DisableMenuAndWindowAnimationSwitchView != null) {
                DisableMenuAndWindowAnimationSwitchView.Dispose ();
                DisableMenuAndWindowAnimationSwitchView = null;
            }

            if (DisableThemesSwitchView != null) {
                DisableThemesSwitchView.Dispose ();
                DisableThemesSwitchView = null;
            }

            if (DisableFullWindowDragSwitchView != null) {
                DisableFullWindowDragSwitchView.Dispose ();
                DisableFullWindowDragSwitchView = null;
            }

            if (DisplayConnectionBarSwitchView != null) {
                DisplayConnectionBarSwitchView.Dispose ();
                DisplayConnectionBarSwitchView = null;
            }

            if (PinConnectionBarWhenInFullScreenModeSwitchView != null) {
                PinConnectionBarWhenInFullScreenModeSwitchView.Dispose ();
                PinConnectionBarWhenInFullScreenModeSwitchView = null;
            }

            if (AllowDesktopCompositionSwitchView != null) {
                AllowDesktopCompositionSwitchView.Dispose ();
                AllowDesktopCompositionSwitchView = null;
            }

            if (ScaleLocalWindowContentSwitchView != null) {
                ScaleLocalWindowContentSwitchView.Dispose ();
                ScaleLocalWindowContentSwitchView = null;
            }

            if (DisableCursorSettingSwitchView != null) {
                DisableCursorSettingSwitchView.Dispose ();
                DisableCursorSettingSwitchView = null;
            }

            if (EnableDirectXRenderingSwitchView != null) {
                EnableDirectXRenderingSwitchView.Dispose ();
                EnableDirectXRenderingSwitchView = null;
            }
        }
    }
}
