// Stand-in for MvvmCross's Mac application delegate. WillFinishLaunching creates the setup and runs it (so the
// container is ready for documents opened at launch); DidFinishLaunching starts the app start (IMvxAppStart.Start)
// with the hint from GetAppStartHint. StartOnNewThread runs a whole program inside a test: NSApplication.Main with a new
// delegate on a thread of its own (the main thread), completing once launching has finished.
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Mac.Core
{
    public abstract class MvxApplicationDelegate : NSApplicationDelegate
    {
        private readonly TaskCompletionSource<bool> _launched = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        protected MvxApplicationDelegate()
        {
        }

        protected MvxApplicationDelegate(IntPtr handle) : base(handle)
        {
        }

        public MvxMacSetup Setup { get; private set; }

        // Completes when DidFinishLaunching has run (faults when launching threw).
        public Task Launched => _launched.Task;

        public override void WillFinishLaunching(NSNotification notification)
        {
            try
            {
                EnsureSetup();
            }
            catch (Exception e)
            {
                _launched.TrySetException(e);
                throw;
            }
        }

        public override void DidFinishLaunching(NSNotification notification)
        {
            try
            {
                EnsureSetup();
                RunAppStart(notification);
                _launched.TrySetResult(true);
            }
            catch (Exception e)
            {
                _launched.TrySetException(e);
                throw;
            }
        }

        protected abstract MvxMacSetup CreateSetup();

        protected virtual void RunAppStart(object hint = null)
        {
            if (Mvx.IoCProvider.TryResolve(out IMvxAppStart appStart))
                appStart.Start(GetAppStartHint(hint));
        }

        protected virtual object GetAppStartHint(object hint = null) => null;

        private void EnsureSetup()
        {
            if (Setup != null)
                return;

            Setup = CreateSetup();
            Setup.PlatformInitialize(this);
            Setup.InitializePrimary();
            Setup.InitializeSecondary();
        }

        // For tests: the program as NSApplication.Main(args) runs it (args name documents to open), on a new thread
        // that becomes the main thread. Stop it with NSApplication.SharedApplication.Terminate.
        public static Task<TDelegate> StartOnNewThread<TDelegate>(params string[] args)
            where TDelegate : MvxApplicationDelegate, new()
        {
            var started = new TaskCompletionSource<TDelegate>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    NSApplication.Init();
                    var appDelegate = new TDelegate();
                    NSApplication.SharedApplication.Delegate = appDelegate;
                    appDelegate.Launched.ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                            started.TrySetException(t.Exception!.InnerExceptions);
                        else
                            started.TrySetResult(appDelegate);
                    }, TaskScheduler.Default);
                    NSApplication.Main(args);
                }
                catch (Exception e)
                {
                    started.TrySetException(e);
                }
            })
            {
                IsBackground = true,
                Name = "main"
            };
            thread.Start();
            return started.Task;
        }
    }

    public abstract class MvxApplicationDelegate<TMvxMacSetup, TApplication> : MvxApplicationDelegate
        where TMvxMacSetup : MvxMacSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxApplicationDelegate()
        {
        }

        protected MvxApplicationDelegate(IntPtr handle) : base(handle)
        {
        }

        protected override MvxMacSetup CreateSetup() => new TMvxMacSetup();
    }
}
