using Foundation;

namespace Presentation.Mac.Views.Shortcut
{
    partial class EnterMfaShortcutView
    {
        [Outlet]
        AppKit.NSLayoutConstraint BottomMfaFieldConstraint { get; set; }

        [Outlet]
        AppKit.NSBox BrandedBox { get; set; }

        [Outlet]
        AppKit.NSTextField DescriptionTextField { get; set; }

        [Outlet]
        AppKit.NSTextField EmailTextField { get; set; }

        [Outlet]
        AppKit.NSView LoaderView { get; set; }

        [Outlet]
        AppKit.NSImageView LogoImageView { get; set; }

        [Outlet]
        Presentation.Mac.Controls.NewControls.TextFields.CustomTextField MfaTextField { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint MfaTrailingToSuperview { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint TimerCenterAlignmentConstraint { get; set; }

        [Outlet]
        AppKit.NSBox TimerControl { get; set; }

        [Outlet]
        AppKit.NSLayoutConstraint TimerControlTopConstraint { get; set; }

        [Outlet]
        Presentation.Mac.Controls.NewControls.TimerView.TimerView TimerView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (BottomMfaFieldConstraint != null)
            {
                BottomMfaFieldConstraint.Dispose();
                BottomMfaFieldConstraint = null;
            }

            if (BrandedBox != null)
            {
                BrandedBox.Dispose();
                BrandedBox = null;
            }

            if (DescriptionTextField != null)
            {
                DescriptionTextField.Dispose();
                DescriptionTextField = null;
            }

            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LoaderView != null)
            {
                LoaderView.Dispose();
                LoaderView = null;
            }

            if (LogoImageView != null)
            {
                LogoImageView.Dispose();
                LogoImageView = null;
            }

            if (MfaTextField != null)
            {
                MfaTextField.Dispose();
                MfaTextField = null;
            }

            if (TimerCenterAlignmentConstraint != null)
            {
                TimerCenterAlignmentConstraint.Dispose();
                TimerCenterAlignmentConstraint = null;
            }

            if (TimerControl != null)
            {
                TimerControl.Dispose();
                TimerControl = null;
            }

            if (TimerControlTopConstraint != null)
            {
                TimerControlTopConstraint.Dispose();
                TimerControlTopConstraint = null;
            }

            if (TimerView != null)
            {
                TimerView.Dispose();
                TimerView = null;
            }

            if (MfaTrailingToSuperview != null)
            {
                MfaTrailingToSuperview.Dispose();
                MfaTrailingToSuperview = null;
            }
        }
    }
}
