using System.ComponentModel;

namespace Domain.Rdp
{
    /// <summary>
    /// How a session is shown; the screen resolution applies only to a window.
    /// </summary>
    public enum ScreenMode
    {
        [Description("Full screen")]
        Fullscreen = 1,
        [Description("Window")]
        Window = 2,
        [Description("Fit to workspace")]
        Workspace = 3,
        [Description("Full screen on all displays")]
        FullScreenWorkspace = 4,
    }
}
