using System.ComponentModel;

namespace Domain.Rdp
{
    /// <summary>
    /// Where the remote session's sound plays.
    /// </summary>
    public enum SharedAudio
    {
        [Description("Play on this computer")]
        PlayOnThisComputer = 1,
        [Description("Play on the remote computer")]
        PlayOnRemoteComputer = 2,
        [Description("Do not play")]
        DoNotPlay = 3,
    }
}
