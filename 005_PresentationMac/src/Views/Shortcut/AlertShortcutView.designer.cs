using Foundation;

namespace Presentation.Mac.Views.Shortcut
{
    public partial class AlertShortcutView
    {
        [Outlet]
        AppKit.NSTextField DescriptionTextField { get; set; }

        [Outlet]
        AppKit.NSTextField TitleTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (TitleTextField != null)
            {
                TitleTextField.Dispose();
                TitleTextField = null;
            }

            if (DescriptionTextField != null)
            {
                DescriptionTextField.Dispose();
                DescriptionTextField = null;
            }
        }
    }
}
