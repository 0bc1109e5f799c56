namespace Presentation.Mac.Views.Shortcut
{
    public partial class LoadingShortcutView
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
