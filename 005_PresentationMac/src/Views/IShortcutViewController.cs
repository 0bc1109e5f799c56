namespace Presentation.Mac.Views
{
    /// <summary>
    /// A window opened while a shortcut file is processed. CustomViewPresenter lets several of these
    /// exist beside the main window, and closes one that asks for it when another opens.
    /// </summary>
    public interface IShortcutViewController
    {
        bool ShouldCloseAfterReopenAnyShortcutWindow { get; }
    }
}
