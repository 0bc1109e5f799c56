using System.ComponentModel;

namespace Domain.Rdp
{
    /// <summary>
    /// The window size of a session that is not full screen.
    /// </summary>
    public enum Dimension
    {
        [Description("1024 x 768")]
        Size1024x768 = 1,
        [Description("1280 x 1024")]
        Size1280x1024 = 2,
        [Description("1600 x 900")]
        Size1600x900 = 3,
        [Description("1920 x 1080")]
        Size1920x1080 = 4,
        [Description("Custom")]
        Custom = 5,
    }
}
