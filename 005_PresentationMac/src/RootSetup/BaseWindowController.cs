/*
 * Base controller for the app's windows, used by the storyboard-loaded RootWindow and ModalWindow
 * subclasses. When the window loads, WindowDidLoad centers it, brings it to the front, sets the
 * title, background and delegate, and registers for the app-wide notification that fires when a
 * window becomes key. KeyWindowChanged turns that notification into the WindowFocusChanged event.
 * Dispose unregisters the observer. Subclasses must supply a Logger, because WindowDidLoad writes
 * to it.
 */
using System;
using AppKit;
using Foundation;
using MvvmCross.Logging;
using MvvmCross.Platforms.Mac.Views;
using NLog;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.RootSetup
{
    public abstract class BaseWindowController : MvxWindowController
    {
        private NSObject _keyWindowObserver;

        /// <summary>
        /// Subclasses initialise this with their own named logger, so the "Initialized" entry shows
        /// which window type loaded.
        /// </summary>
        protected abstract Logger Logger { get; set; }

        /// <summary>
        /// The sender is always this controller. The argument is the controller whose window just
        /// became key, which can be another controller.
        /// </summary>
        public event EventHandler<BaseWindowController> WindowFocusChanged;

        public BaseWindowController(IntPtr handle)
            : base(handle)
        {
        }

        public override void WindowDidLoad()
        {
            // The MvvmCross base runs first so that Window is set up before it is styled here.
            // Subclasses call this method before applying their own settings.
            base.WindowDidLoad();
            Window.Center();
            Window.MakeKeyAndOrderFront(this);
            Window.Title = "FenleLio Mac Connector";
            Window.BackgroundColor = DesignHelper.Colors.White;
            Window.WeakDelegate = new WindowWithEventDelegate();
            // No sender object is given, so every loaded controller is told when any window
            // becomes key. The token is kept so Dispose can remove it.
            _keyWindowObserver = NSNotificationCenter.DefaultCenter.AddObserver(
                NSWindow.DidBecomeKeyNotification,
                KeyWindowChanged);
            Logger.Info("Initialized");
        }

        private void KeyWindowChanged(NSNotification notification)
        {
            // Only windows whose controller derives from this class raise the event. Panels and
            // windows with other controllers are ignored.
            if (notification.Object is NSWindow { WindowController: BaseWindowController windowController })
            {
                WindowFocusChanged?.Invoke(this, windowController);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The null check makes a second Dispose, or a Dispose before WindowDidLoad, skip the
            // unregister step. Removing the observer stops the notification center from calling
            // KeyWindowChanged on this controller once it is gone.
            if (disposing && _keyWindowObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_keyWindowObserver);
                _keyWindowObserver.Dispose();
                _keyWindowObserver = null;
            }

            base.Dispose(disposing);
        }
    }
}
