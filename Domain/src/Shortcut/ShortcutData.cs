using System;

namespace Domain.Shortcut
{
    /// <summary>
    /// What a desktop shortcut file holds: who made it, on which device, and what it opens.
    /// AppName is empty for a machine's desktop.
    /// </summary>
    public class ShortcutData
    {
        public string Username { get; set; }

        public string DeviceId { get; set; }

        public Guid RemoteMachineId { get; set; }

        public string AppName { get; set; }
    }
}
