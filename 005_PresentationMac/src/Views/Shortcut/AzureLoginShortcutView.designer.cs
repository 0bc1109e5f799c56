using Foundation;

namespace Presentation.Mac.Views.Shortcut
{
    public partial class AzureLoginShortcutView
    {
        [Outlet]
        Presentation.Mac.Controls.FenleLioButton AzureLoginButton { get; set; }

        [Outlet]
        AppKit.NSBox BrandedBox { get; set; }

        [Outlet]
        AppKit.NSTextField DescriptionTextField { get; set; }

        [Outlet]
        AppKit.NSTextField EmailTextField { get; set; }

        [Outlet]
        AppKit.NSImageView LogoImageView { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (AzureLoginButton != null)
            {
                AzureLoginButton.Dispose();
                AzureLoginButton = null;
            }

            if (BrandedBox != null)
            {
                BrandedBox.Dispose();
                BrandedBox = null;
            }

            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LogoImageView != null)
            {
                LogoImageView.Dispose();
                LogoImageView = null;
            }

            if (DescriptionTextField != null)
            {
                DescriptionTextField.Dispose();
                DescriptionTextField = null;
            }
        }
    }
}
