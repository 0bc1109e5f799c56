using AppKit;
using Foundation;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Controls.NewControls.TextFields;

namespace Presentation.Mac.Views.Login
{
    partial class SetupPhoneView
    {
        [Outlet]
        private CustomImageButton BackImageButton { get; set; }

        [Outlet]
        private NSTextField StepLabel { get; set; }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private NSTextField DescriptionLabel { get; set; }

        [Outlet]
        private FenleLioTextField CountryTextField { get; set; }

        [Outlet]
        private CustomTextField PhoneTextField { get; set; }

        [Outlet]
        private FenleLioButton GetCodeButton { get; set; }

        [Outlet]
        private NSButton SkipButton { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null)
            {
                BackImageButton.Dispose();
                BackImageButton = null;
            }

            if (StepLabel != null)
            {
                StepLabel.Dispose();
                StepLabel = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (DescriptionLabel != null)
            {
                DescriptionLabel.Dispose();
                DescriptionLabel = null;
            }

            if (CountryTextField != null)
            {
                CountryTextField.Dispose();
                CountryTextField = null;
            }

            if (PhoneTextField != null)
            {
                PhoneTextField.Dispose();
                PhoneTextField = null;
            }

            if (GetCodeButton != null)
            {
                GetCodeButton.Dispose();
                GetCodeButton = null;
            }

            if (SkipButton != null)
            {
                SkipButton.Dispose();
                SkipButton = null;
            }
        }
    }
}
