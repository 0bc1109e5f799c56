/*
 * Defines the three choices for Windows key combinations, each with a readable Description text.
 */
using System.ComponentModel;

namespace Domain.Rdp
{
    /// <summary>
    /// Where Windows key combinations go.
    /// </summary>
    public enum KeyboardHook
    {
        /// <summary>
        /// Values start at zero, unlike the screen, size and audio enums here, which start at one.
        /// </summary>
        [Description("On this computer")]
        Local = 0,
        [Description("On the remote computer")]
        Remote = 1,
        [Description("Only when using the full screen")]
        FullScreenOnly = 2,
    }
}
