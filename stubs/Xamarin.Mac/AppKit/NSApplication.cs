// Stand-in for Xamarin.Mac: NSApplication and its delegate. Main runs the main loop on the calling thread: the
// delegate's launch callbacks, documents named on the command line (OpenFiles / OpenUrls), then the main-thread
// queue, until Terminate.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Foundation;

namespace AppKit
{
    /// <summary>
    /// Holds one shared application whose window list is locked for reading from any thread; Main
    /// posts the launch sequence and then blocks in the main loop, and closing the last visible
    /// window may post Terminate.
    /// </summary>
    public class NSApplication : NSResponder
    {
        private static NSApplication _shared;
        private readonly List<NSWindow> _windows = new List<NSWindow>();
        private INSApplicationDelegate _delegate;

        private NSApplication() { }

        public static NSApplication SharedApplication => _shared ??= new NSApplication();

        public static bool CheckForIllegalCrossThreadCalls { get; set; } = true;

        public INSApplicationDelegate Delegate
        {
            get => _delegate;
            set => _delegate = value;
        }

        public NSWindow KeyWindow { get; internal set; }
        public NSWindow MainWindow => KeyWindow?.SheetParent ?? KeyWindow;

        public NSWindow[] Windows
        {
            get { lock (_windows) return _windows.ToArray(); }
        }

        internal void AddWindow(NSWindow window)
        {
            lock (_windows) if (!_windows.Contains(window)) _windows.Add(window);
        }

        internal void RemoveWindow(NSWindow window)
        {
            lock (_windows) _windows.Remove(window);
        }

        public static void Init() => MainLoop.MakeCurrentThreadMain();

        public static void EnsureUIThread()
        {
            if (CheckForIllegalCrossThreadCalls && MainLoop.HasMainThread && !MainLoop.IsMainThread)
                throw new AppKitThreadAccessException();
        }

        public static void Main(string[] args)
        {
            if (!MainLoop.IsMainThread) MainLoop.MakeCurrentThreadMain();
            var app = SharedApplication;
            app._delegate ??= CreateAppDelegate();
            MainLoop.Post(() => app.FinishLaunching(args ?? Array.Empty<string>()));
            MainLoop.Run(() => false);
        }

        // The principal class's delegate, as Info.plist / the main storyboard would name it: the class registered as
        // "AppDelegate", else the one NSApplicationDelegate subclass of the program.
        private static INSApplicationDelegate CreateAppDelegate()
        {
            var type = NibLoader.FindType("AppDelegate");
            if (type == null || !typeof(INSApplicationDelegate).IsAssignableFrom(type))
                type = Assembly.GetEntryAssembly()?.GetTypes()
                    .FirstOrDefault(t => typeof(NSApplicationDelegate).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters);
            return type == null ? null : (INSApplicationDelegate)NibLoader.Create(type);
        }

        private void FinishLaunching(string[] args)
        {
            var d = _delegate as NSApplicationDelegate;
            d?.WillFinishLaunching(new NSNotification("NSApplicationWillFinishLaunchingNotification", this));
            var documents = args.Where(a => !a.StartsWith("-")).ToList();
            var files = documents.Where(a => !a.Contains("://") || a.StartsWith("file://")).Select(a => a.StartsWith("file://") ? new Uri(a).LocalPath : Path.GetFullPath(a)).ToArray();
            var urls = documents.Where(a => a.Contains("://") && !a.StartsWith("file://")).Select(a => new NSUrl(a)).ToArray();
            if (files.Length > 0) OpenFiles(files);
            if (urls.Length > 0) d?.OpenUrls(this, urls);
            d?.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", this));
        }

        // Documents opened with the application (from the command line, or a Finder double-click via UserInput).
        internal void OpenFiles(string[] paths) => (_delegate as NSApplicationDelegate)?.OpenFiles(this, paths);

        public void Terminate(NSObject sender)
        {
            var d = _delegate as NSApplicationDelegate;
            // A Later reply returns here just as Cancel does, and a granted terminate only stops
            // the main loop so Main returns; in AppKit, Later waits for the delegate's reply and a
            // granted terminate exits the process without returning.
            if (d != null && d.ApplicationShouldTerminate(this) != NSApplicationTerminateReply.Now) return;
            d?.WillTerminate(new NSNotification("NSApplicationWillTerminateNotification", this));
            Console.Out.WriteLine("[app] terminated");
            MainLoop.Stop();
        }

        internal void WindowClosed()
        {
            if (Windows.Any(w => w.IsVisible)) return;
            if ((_delegate as NSApplicationDelegate)?.ApplicationShouldTerminateAfterLastWindowClosed(this) == true)
                MainLoop.Post(() => Terminate(this));
        }
    }

    public class AppKitThreadAccessException : Exception
    {
        public AppKitThreadAccessException() : base("AppKit Consistency error: you are calling a method that can only be invoked from the UI thread.") { }
    }

    public interface INSApplicationDelegate { }

    public class NSApplicationDelegate : NSObject, INSApplicationDelegate
    {
        public NSApplicationDelegate() { }
        protected NSApplicationDelegate(IntPtr handle) : base(handle) { }

        public virtual void WillFinishLaunching(NSNotification notification) { }
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual bool OpenFile(NSApplication sender, string filename) => false;

        // AppKit hands each file to OpenFile when OpenFiles isn't implemented.
        public virtual void OpenFiles(NSApplication sender, string[] filenames)
        {
            foreach (var f in filenames) OpenFile(sender, f);
        }

        public virtual void OpenUrls(NSApplication application, NSUrl[] urls) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
        public virtual bool ApplicationShouldTerminateAfterLastWindowClosed(NSApplication sender) => false;
        public virtual void WillTerminate(NSNotification notification) { }
    }

    public enum NSApplicationTerminateReply : ulong
    {
        Cancel = 0,
        Now = 1,
        Later = 2,
    }
}
