/*
 * Lets several listeners subscribe to one NSWindow's delegate callbacks for resize, move, close,
 * full screen, key loss and miniaturize. The static Add and Remove helpers find or install a
 * single WindowWithEventDelegate as the window's delegate and attach the handler to its matching
 * event. Each callback override then raises its weak event source with the window as sender, so
 * listeners need no delegate of their own. Handlers are held through WeakEventSource, which does
 * not keep their targets alive, and the matching Remove call detaches one explicitly.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using WeakEvent;

namespace Presentation.Mac.Helpers
{
    public class WindowWithEventDelegate : NSWindowDelegate
    {
        /// <summary>
        /// Reuses the window's delegate when it is already this type; otherwise it creates one and
        /// assigns it, replacing whatever delegate the window had. Calling this twice on one window
        /// therefore yields the same instance, which is what lets separate callers share events.
        /// </summary>
        static WindowWithEventDelegate GetDelegateFromWindow(NSWindow window)
        {
            if (window == null)
                return null;

            var existingDelegate = window.WeakDelegate as WindowWithEventDelegate;
            if (existingDelegate != null)
                return existingDelegate;

            existingDelegate = new WindowWithEventDelegate();
            window.WeakDelegate = existingDelegate;

            return existingDelegate;
        }

        #region From OSX
        /// <summary>
        /// One weak source per supported callback, created with the delegate and never reassigned.
        /// </summary>
        readonly WeakEventSource<EventArgs> _willResize = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _didResize = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _didEndLiveResize = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _didMove = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _willClose = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _willEnterFullScreen = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _didResignKey = new WeakEventSource<EventArgs>();
        readonly WeakEventSource<EventArgs> _willMiniaturize = new WeakEventSource<EventArgs>();

        public event EventHandler<EventArgs> WillResizeEvent
        {
            add { _willResize.Subscribe(value); }
            remove { _willResize.Unsubscribe(value); }
        }

        /// <summary>
        /// Raises the event with the sending window and returns the proposed size unchanged, so
        /// listeners are told of a resize but cannot alter it.
        /// </summary>
        public override CGSize WillResize(NSWindow sender, CGSize toFrameSize)
        {
            _willResize?.Raise(sender, EventArgs.Empty);
            return toFrameSize;
        }

        /// <summary>
        /// A null window is ignored; otherwise the handler joins the window's shared delegate,
        /// which is installed first if absent.
        /// </summary>
        public static void WillResizeAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillResizeEvent += eventHandler;
        }

        /// <summary>
        /// Removing also goes through GetDelegateFromWindow, so on a window without this delegate
        /// it installs one before unsubscribing.
        /// </summary>
        public static void WillResizeRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillResizeEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> DidResizeEvent
        {
            add { _didResize.Subscribe(value); }
            remove { _didResize.Unsubscribe(value); }
        }

        /// <summary>
        /// The sender is the notification's Object, which for window delegate notifications is the
        /// window that posted it.
        /// </summary>
        public override void DidResize(NSNotification notification)
        {
            _didResize?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void DidResizeAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidResizeEvent += eventHandler;
        }

        public static void DidResizeRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidResizeEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> DidEndLiveResizeEvent
        {
            add { _didEndLiveResize.Subscribe(value); }
            remove { _didEndLiveResize.Unsubscribe(value); }
        }

        /// <summary>
        /// Fires once when a live resize by the user ends, whereas DidResize can fire at each step
        /// of the drag.
        /// </summary>
        public override void DidEndLiveResize(NSNotification notification)
        {
            _didEndLiveResize?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void DidEndLiveResizeAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidEndLiveResizeEvent += eventHandler;
        }

        public static void DidEndLiveResizeRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidEndLiveResizeEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> DidMoveEvent
        {
            add { _didMove.Subscribe(value); }
            remove { _didMove.Unsubscribe(value); }
        }

        public override void DidMove(NSNotification notification)
        {
            _didMove?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void DidMoveAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidMoveEvent += eventHandler;
        }

        public static void DidMoveRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidMoveEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> WillCloseEvent
        {
            add { _willClose.Subscribe(value); }
            remove { _willClose.Unsubscribe(value); }
        }

        /// <summary>
        /// Raised as the window is about to close, from the shared delegate, so every listener
        /// registered through WillCloseAdd receives it.
        /// </summary>
        public override void WillClose(NSNotification notification)
        {
            _willClose?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void WillCloseAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillCloseEvent += eventHandler;
        }

        public static void WillCloseRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillCloseEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> WillEnterFullScreenEvent
        {
            add { _willEnterFullScreen.Subscribe(value); }
            remove { _willEnterFullScreen.Unsubscribe(value); }
        }

        public override void WillEnterFullScreen(NSNotification notification)
        {
            _willEnterFullScreen?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void WillEnterFullScreenAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillEnterFullScreenEvent += eventHandler;
        }

        public static void WillEnterFullScreenRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillEnterFullScreenEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> DidResignKeyEvent
        {
            add { _didResignKey.Subscribe(value); }
            remove { _didResignKey.Unsubscribe(value); }
        }

        /// <summary>
        /// Raised when the window stops being the key window, for example when another window takes
        /// focus.
        /// </summary>
        public override void DidResignKey(NSNotification notification)
        {
            _didResignKey?.Raise(notification.Object, EventArgs.Empty);
        }

        public static void DidResignKeyAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidResignKeyEvent += eventHandler;
        }

        public static void DidResignKeyRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).DidResignKeyEvent -= eventHandler;
        }


        public event EventHandler<EventArgs> WillMiniaturizeEvent
        {
            add { _willMiniaturize.Subscribe(value); }
            remove { _willMiniaturize.Unsubscribe(value); }
        }

        /// <summary>
        /// Raised before the window is minimized to the Dock; like the others it passes
        /// EventArgs.Empty, so listeners learn only which window sent it.
        /// </summary>
        public override void WillMiniaturize(NSNotification notification)
        {
            _willMiniaturize?.Raise(notification.Object, EventArgs.Empty);
        }

        /// <summary>
        /// Every Add and Remove pair follows the same pattern: ignore a null window, fetch or
        /// install the shared delegate, then change one event's subscribers.
        /// </summary>
        public static void WillMiniaturizeAdd(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillMiniaturizeEvent += eventHandler;
        }

        public static void WillMiniaturizeRemove(NSWindow window, EventHandler<EventArgs> eventHandler)
        {
            if (window == null)
                return;

            GetDelegateFromWindow(window).WillMiniaturizeEvent -= eventHandler;
        }
        #endregion
    }
}
