using System.Collections.Generic;
using System.Linq;

namespace Domain.Rdp
{
    /// <summary>
    /// The drives a session can share, by the key that RdpConfiguration.SharedDrives lists
    /// (comma separated; "*" for all): the drives plugged in later, then A: to Z:.
    /// </summary>
    public static class Drive
    {
        public const string PlugInLater = "DynamicDrives";

        public static IReadOnlyDictionary<string, string> All { get; } =
            new[] { new KeyValuePair<string, string>(PlugInLater, "Drives that I plug in later") }
                .Concat(Enumerable.Range('A', 26).Select(letter => new KeyValuePair<string, string>($"{(char)letter}:", $"{(char)letter}:")))
                .ToDictionary(pair => pair.Key, pair => pair.Value);
    }
}
