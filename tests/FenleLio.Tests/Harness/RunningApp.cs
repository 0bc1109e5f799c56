using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Application.Context;
using MvvmCross.Platforms.Mac.Core;
using Presentation.Mac;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Helpers.MvvmCross;

namespace FenleLio.Tests.Harness
{
    /// <summary>
    /// The program, started in this process the way its Main starts it (AppDelegate, Setup, App,
    /// AppStart) against its own server stand-in, with its stored settings in a new folder.
    /// Windows, views and their view models are looked up on the program's main thread.
    /// </summary>
    public sealed class RunningApp : IDisposable
    {
        private RunningApp(ServerStandIn server, string home)
        {
            Server = server;
            Home = home;
        }

        public ServerStandIn Server { get; }

        public string Home { get; }

        public static Task<RunningApp> StartAsync(params string[] documents) => StartAsync(false, documents);

        /// <summary>
        /// With a kept server state, the server can be restarted and answers as before.
        /// </summary>
        public static async Task<RunningApp> StartAsync(bool keepServerState, params string[] documents)
        {
            var home = Directory.CreateTempSubdirectory("fenlelio-").FullName;
            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("FENLELIO_SECURE_STORAGE", Path.Combine(home, "securestorage.json"));
            var server = new ServerStandIn(keepServerState ? Path.Combine(home, "server-state.json") : null);
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"),
                $"{{ \"BaseUrl\": \"{server.BaseUrl}\", \"Environment\": \"Other\", \"AzureAd\": {{ \"ClientId\": \"5b1c3f7e-2d4a-4c8e-9f61-0a7d2e9b4c13\", \"RedirectUri\": \"http://localhost\", \"Authority\": \"{server.AzureAdAuthority}\" }} }}");
            var app = new RunningApp(server, home);
            await app.LaunchAsync(documents);
            return app;
        }

        /// <summary>
        /// The program quits and is started again, with the same server and stored settings (e.g.
        /// with a shortcut file it made).
        /// </summary>
        public async Task RestartAsync(params string[] documents)
        {
            Quit();
            await LaunchAsync(documents);
        }

        private async Task LaunchAsync(string[] documents)
        {
            // What one run of the program keeps in static fields starts anew, as in a new process.
            ApplicationContext.Instance.Flush();
            ApplicationContext.Instance.ConnectingRemoteResource = null;
            typeof(Presentation.Mac.Services.ShortcutServices.ShortcutHandler).GetField("_pathToRunningFile", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.SetValue(null, null);
            await MvxApplicationDelegate.StartOnNewThread<AppDelegate>(documents);
        }

        /// <summary>
        /// Runs the function on the program's main thread and returns its result.
        /// </summary>
        public static T OnMain<T>(Func<T> function)
        {
            var result = default(T);
            NSApplication.SharedApplication.InvokeOnMainThread(() => result = function());
            return result;
        }

        /// <summary>
        /// The view controller of that type that is on screen: a window's content, a sheet, or the
        /// view in a shell's region; waits until one is.
        /// </summary>
        public T WaitForView<T>(Func<T, bool> condition = null) where T : NSViewController
        {
            return WaitFor(() => ShownControllers().OfType<T>().FirstOrDefault(view => condition?.Invoke(view) ?? true), typeof(T).Name);
        }

        public T WaitFor<T>(Func<T> find, string what) where T : class
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < deadline)
            {
                var found = OnMain(find);
                if (found != null)
                    return found;
                Thread.Sleep(50);
            }
            throw new TimeoutException($"Waited for {what}; on screen: {string.Join(", ", OnMain(() => ShownControllers().Select(c => c.GetType().Name).ToList()))}");
        }

        public void WaitUntil(Func<bool> condition, string what)
        {
            WaitFor(() => condition() ? new object() : null, what);
        }

        /// <summary>
        /// A view's outlet (as its designer file declares it, usually private), read on the main
        /// thread.
        /// </summary>
        public static T Outlet<T>(object owner, string name) where T : class
        {
            var property = owner.GetType().GetProperty(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return OnMain(() => (T)property!.GetValue(owner));
        }

        /// <summary>
        /// The user clicks into the view's text field (by outlet name) and types the text.
        /// </summary>
        public static void Type(object view, string outlet, string text)
        {
            var field = Outlet<NSView>(view, outlet);
            if (field is CustomTextField customTextField)
            {
                UserInput.Click(customTextField);
                field = OnMain(() => customTextField.TextField);
            }
            if (field is FenleLioTextField fenleLioTextField)
                field = OnMain(() => fenleLioTextField.TextField);
            UserInput.TypeText((NSTextField)field, text);
        }

        /// <summary>
        /// The user clicks the view's control (by outlet name).
        /// </summary>
        public static void Click(object view, string outlet)
        {
            UserInput.Click(Outlet<NSView>(view, outlet));
        }

        /// <summary>
        /// Waits until a shown text (a label, a field, a toast or a dialog) reads the message.
        /// </summary>
        public void WaitForText(string message)
        {
            WaitUntil(() => ShownViews<NSTextField>().Any(field => field.StringValue == message), $"the text '{message}'");
        }

        public static IEnumerable<NSViewController> ShownControllers()
        {
            return NSApplication.SharedApplication.Windows.Where(window => window.IsVisible)
                .Select(window => window.ContentViewController)
                .Concat(NSPopover.OpenPopovers.Select(popover => popover.ContentViewController))
                .SelectMany(Walk);
        }

        /// <summary>
        /// Every view of that type inside the shown windows, e.g. a dialog or a toast.
        /// </summary>
        public static IEnumerable<T> ShownViews<T>() where T : NSView
        {
            return NSApplication.SharedApplication.Windows.Where(window => window.IsVisible)
                .SelectMany(window => Descendants(window.ContentView)).OfType<T>();
        }

        private static IEnumerable<NSView> Descendants(NSView view)
        {
            if (view == null)
                yield break;
            yield return view;
            foreach (var descendant in view.Subviews.SelectMany(Descendants))
                yield return descendant;
        }

        private static IEnumerable<NSViewController> Walk(NSViewController controller)
        {
            if (controller == null)
                yield break;
            yield return controller;
            foreach (var presented in controller.PresentedViewControllers.SelectMany(Walk))
                yield return presented;
            if (controller is ShellViewController shell)
                foreach (var region in shell.Regions.Values.Where(region => region.Value.Count > 0))
                    foreach (var shown in Walk(region.Value.Last()))
                        yield return shown;
        }

        private static void Quit()
        {
            OnMain(() =>
            {
                foreach (var popover in NSPopover.OpenPopovers)
                    popover.Close();
                foreach (var window in NSApplication.SharedApplication.Windows)
                    window.Close();
                NSApplication.SharedApplication.Terminate(null);
                return true;
            });
        }

        public void Dispose()
        {
            Quit();
            Server.Dispose();
            Directory.Delete(Home, true);
        }
    }
}
