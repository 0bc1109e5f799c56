using AppKit;
using Foundation;
using Presentation.Mac.Controls.NewControls.Buttons;

namespace Presentation.Mac.Views.Login
{
    [Register(nameof(SetNewPasswordView))]
    partial class SetNewPasswordView
    {
        [Outlet]
        CustomImageButton BackImageButton { get; set; }
        [Outlet]
        NSTextField TitleLabel { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField NewPasswordTextField { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField ConfirmPasswordTextField { get; set; }
        [Outlet]
        Controls.FenleLioButton SetPasswordButton { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null)
            {
                BackImageButton.Dispose();
                BackImageButton = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (NewPasswordTextField != null)
            {
                NewPasswordTextField.Dispose();
                NewPasswordTextField = null;
            }

            if (ConfirmPasswordTextField != null)
            {
                ConfirmPasswordTextField.Dispose();
                ConfirmPasswordTextField = null;
            }

            if (SetPasswordButton != null)
            {
                SetPasswordButton.Dispose();
                SetPasswordButton = null;
            }
        }
    }
}
