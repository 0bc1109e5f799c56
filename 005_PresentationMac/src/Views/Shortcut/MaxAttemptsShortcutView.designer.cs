using Foundation;

namespace Presentation.Mac.Views.Shortcut
{
    public partial class MaxAttemptsShortcutView
    {
        [Outlet]
        AppKit.NSTextField DescriptionTextField { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (DescriptionTextField != null)
            {
                DescriptionTextField.Dispose();
                DescriptionTextField = null;
            }
        }
    }
}
