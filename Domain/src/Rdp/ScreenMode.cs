using System.ComponentModel;

namespace Domain.Rdp
{
    public enum ScreenMode
    {
        [Description("Full screen")]
        Fullscreen = 1,
        [Description("Window")]
        Workspace = 2,
        [Description("Full screen on all displays")]
        FullScreenWorkspace = 3,
    }
}
