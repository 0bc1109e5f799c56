using Foundation;

namespace Presentation.Mac.Views.Settings.ApplySettings
{
    partial class ApplySettingsView
    {
        [Outlet]
        AppKit.NSTextField ApplyToMyselfSettingsLabelView { get; set; }

        [Outlet]
        Presentation.Mac.Controls.SwitchView ApplyToMyselfSwitchView { get; set; }

        [Outlet]
        AppKit.NSTextField ApplyToSelectedDomainsSettingsLabelView { get; set; }

        [Outlet]
        Presentation.Mac.Controls.SwitchView ApplyToSelectedDomainsSwitchView { get; set; }

        [Outlet]
        Presentation.Mac.Controls.FenleLioButton CancelButton { get; set; }

        [Outlet]
        Presentation.Mac.Controls.FenleLioButton ConfirmButton { get; set; }

        [Outlet]
        Presentation.Mac.Controls.FenleLioTextField SelectDomainTextField { get; set; }

        [Outlet]
        AppKit.NSTextField TitleLabel { get; set; }

        partial void CancelAction (AppKit.NSButton sender);

        void ReleaseDesignerOutlets ()
        {
            if (ApplyToMyselfSettingsLabelView != null) {
                ApplyToMyselfSettingsLabelView.Dispose ();
                ApplyToMyselfSettingsLabelView = null;
            }

            if (ApplyToMyselfSwitchView != null) {
                ApplyToMyselfSwitchView.Dispose ();
                ApplyToMyselfSwitchView = null;
            }

            if (ApplyToSelectedDomainsSettingsLabelView != null) {
                ApplyToSelectedDomainsSettingsLabelView.Dispose ();
                ApplyToSelectedDomainsSettingsLabelView = null;
            }

            if (ApplyToSelectedDomainsSwitchView != null) {
                ApplyToSelectedDomainsSwitchView.Dispose ();
                ApplyToSelectedDomainsSwitchView = null;
            }

            if (CancelButton != null) {
                CancelButton.Dispose ();
                CancelButton = null;
            }

            if (ConfirmButton != null) {
                ConfirmButton.Dispose ();
                ConfirmButton = null;
            }

            if (SelectDomainTextField != null) {
                SelectDomainTextField.Dispose ();
                SelectDomainTextField = null;
            }

            if (TitleLabel != null) {
                TitleLabel.Dispose ();
                TitleLabel = null;
            }
        }
    }
}
