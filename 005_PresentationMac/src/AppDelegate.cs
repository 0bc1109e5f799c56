using System.Linq;
using AppKit;
using Foundation;
using MvvmCross;
using MvvmCross.Platforms.Mac.Core;
using MvvmCross.Plugin.Messenger;
using Presentation.Core;
using Presentation.Core.Helpers;

namespace Presentation.Mac
{
    /// <summary>
    /// Starts the app through its Setup and keeps the shortcut file that the app was opened with;
    /// tells the view models when the system goes to sleep.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : MvxApplicationDelegate<Setup, App>
    {
        private const string ShortcutExtension = ".tgrdp";

        /// <summary>
        /// The .tgrdp file the app was asked to open, or null.
        /// </summary>
        public string OpenedFilename { get; private set; }

        private NSObject _willSleepObserver;

        public override void DidFinishLaunching(NSNotification notification)
        {
            base.DidFinishLaunching(notification);
            // The post-login shell and the time-out region sign the user out on a SleepMessage.
            _willSleepObserver = NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(NSWorkspace.WillSleepNotification,
                _ => Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new SleepMessage(this)));
        }

        public override void WillTerminate(NSNotification notification)
        {
            NSWorkspace.SharedWorkspace.NotificationCenter.RemoveObserver(_willSleepObserver);
        }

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
