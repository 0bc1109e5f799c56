using Foundation;

namespace Presentation.Mac.Views.Settings.ApplySettings
{
    partial class ApplySettingsForTechAdminView
    {
        [Outlet]
        Presentation.Mac.Controls.FenleLioButton CancelButton { get; set; }

        [Outlet]
        Presentation.Mac.Controls.FenleLioButton ConfirmButton { get; set; }

        [Outlet]
        Presentation.Mac.Controls.FenleLioTextField SelectDomainTextField { get; set; }

        partial void CancelAction (AppKit.NSButton sender);

        void ReleaseDesignerOutlets ()
        {
            if (SelectDomainTextField != null) {
                SelectDomainTextField.Dispose ();
                SelectDomainTextField = null;
            }

            if (CancelButton != null) {
                CancelButton.Dispose ();
                CancelButton = null;
            }

            if (ConfirmButton != null) {
                ConfirmButton.Dispose ();
                ConfirmButton = null;
            }
        }
    }
}
