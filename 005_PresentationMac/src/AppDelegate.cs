using System.Linq;
using AppKit;
using Foundation;
using MvvmCross.Platforms.Mac.Core;
using Presentation.Core;

namespace Presentation.Mac
{
    /// <summary>
    /// Starts the app through its Setup and keeps the shortcut file that the app was opened with.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : MvxApplicationDelegate<Setup, App>
    {
        private const string ShortcutExtension = ".tgrdp";

        /// <summary>
        /// The .tgrdp file the app was asked to open, or null.
        /// </summary>
        public string OpenedFilename { get; private set; }

        public override bool OpenFile(NSApplication sender, string filename)
        {
            if (!filename.EndsWith(ShortcutExtension, System.StringComparison.OrdinalIgnoreCase))
                return false;

            OpenedFilename = filename;
            return true;
        }

        public override void OpenFiles(NSApplication sender, string[] filenames)
        {
            var shortcut = filenames.LastOrDefault(filename => filename.EndsWith(ShortcutExtension, System.StringComparison.OrdinalIgnoreCase));
            if (shortcut != null)
                OpenFile(sender, shortcut);
        }
    }
}
