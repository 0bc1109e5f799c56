// Stand-in for Xamarin.Mac: NSWindow, its delegate and NSWindowController. A window that is shown, hidden or closed,
// or whose content controller changes while shown, writes one line to the log (Console.Out): that is "the screen".
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSWindow : NSResponder
    {
        private NSView _contentView;
        private NSViewController _contentViewController;
        private readonly Dictionary<NSWindowButton, NSButton> _buttons = new Dictionary<NSWindowButton, NSButton>();
        private readonly List<NSWindow> _sheets = new List<NSWindow>();
        private Action<nint> _sheetHandler;
        private bool _closed;
        private bool _shown;
        private bool _changingFirstResponder;

        public NSWindow() : this(new CGRect(0, 0, 480, 360), NSWindowStyle.Titled | NSWindowStyle.Closable, NSBackingStore.Buffered, false) { }

        public NSWindow(CGRect contentRect, NSWindowStyle aStyle, NSBackingStore bufferingType, bool deferCreation)
        {
            // The frame is set to the content rectangle itself in this stub; AppKit adds the title
            // bar to it, so a titled window's frame is taller than its content.
            Frame = contentRect;
            StyleMask = aStyle;
            ContentView = new NSView(new CGRect(CGPoint.Empty, contentRect.Size));
            NSApplication.SharedApplication.AddWindow(this);
        }

        protected NSWindow(IntPtr handle) : base(handle)
        {
            ContentView = new NSView();
            NSApplication.SharedApplication.AddWindow(this);
        }

        public static NSString DidBecomeKeyNotification { get; } = new NSString("NSWindowDidBecomeKeyNotification");
        public static NSString DidResignKeyNotification { get; } = new NSString("NSWindowDidResignKeyNotification");
        public static NSString WillCloseNotification { get; } = new NSString("NSWindowWillCloseNotification");

        public string Title { get; set; } = string.Empty;
        public string Identifier { get; set; }
        public NSColor BackgroundColor { get; set; }
        public CGRect Frame { get; set; }
        public NSWindowStyle StyleMask { get; set; }
        public NSWindowCollectionBehavior CollectionBehavior { get; set; }
        public bool TitlebarAppearsTransparent { get; set; }
        /// <summary>
        /// Always 1 in this stub, where AppKit reports the scale of the window's display, such as 2
        /// on a Retina screen.
        /// </summary>
        public nfloat BackingScaleFactor => 1;
        public NSWindowController WindowController { get; internal set; }
        public NSObject WeakDelegate { get; set; }

        public NSWindowDelegate Delegate
        {
            get => WeakDelegate as NSWindowDelegate;
            set => WeakDelegate = value;
        }

        public bool IsVisible { get; private set; }
        internal bool Quiet { get; set; }
        public bool IsKeyWindow => NSApplication.SharedApplication.KeyWindow == this;
        public bool IsMiniaturized { get; private set; }
        /// <summary>
        /// Starts null in this stub; in AppKit a window with no other first responder has itself as
        /// first responder.
        /// </summary>
        public NSResponder FirstResponder { get; private set; }

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? WindowController;
            set => base.NextResponder = value;
        }

        public NSWindow SheetParent { get; private set; }
        public NSWindow[] Sheets => _sheets.ToArray();

        public NSView ContentView
        {
            get => _contentView;
            set
            {
                if (_contentView == value) return;
                var old = _contentView;
                if (old != null)
                {
                    old.HostWindow = null;
                    ViewAppearance.Update(old);
                }
                value?.RemoveFromSuperview();
                _contentView = value;
                if (value != null)
                {
                    value.HostWindow = this;
                    ViewAppearance.Update(value);
                }
            }
        }

        public NSViewController ContentViewController
        {
            get => _contentViewController;
            set
            {
                if (_contentViewController == value) return;
                _contentViewController = value;
                ContentView = value?.View;
                if (IsVisible) ScreenLog.Write("content", this);
            }
        }

        /// <summary>
        /// Both overloads only store the rectangle: display and animate are ignored, and no resize
        /// or move call reaches the delegate, unlike AppKit, which sends windowDidResize: and
        /// windowDidMove: when the frame changes.
        /// </summary>
        public void SetFrame(CGRect frameRect, bool display) => Frame = frameRect;
        public void SetFrame(CGRect frameRect, bool display, bool animate) => Frame = frameRect;

        public void Center()
        {
            var screen = NSScreen.MainScreen.Frame;
            // Centers exactly on the fixed screen frame in this stub; AppKit puts the window
            // somewhat above center vertically.
            Frame = new CGRect((screen.Width - Frame.Width) / 2, (screen.Height - Frame.Height) / 2, Frame.Width, Frame.Height);
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            MakeKeyWindow();
        }

        public void OrderFront(NSObject sender)
        {
            if (IsVisible) return;
            if (_closed && !Quiet) NSApplication.SharedApplication.AddWindow(this);
            _closed = false;
            _shown = true;
            IsVisible = true;
            IsMiniaturized = false;
            ScreenLog.Write("shown", this);
            if (ContentView != null) ViewAppearance.Update(ContentView);
        }

        public void MakeKeyWindow()
        {
            var app = NSApplication.SharedApplication;
            if (app.KeyWindow == this) return;
            app.KeyWindow?.ResignKey();
            app.KeyWindow = this;
            NSNotificationCenter.DefaultCenter.PostNotificationName(DidBecomeKeyNotification, this);
            Delegate?.DidBecomeKey(new NSNotification(DidBecomeKeyNotification, this));
        }

        private void ResignKey()
        {
            if (NSApplication.SharedApplication.KeyWindow == this) NSApplication.SharedApplication.KeyWindow = null;
            var n = new NSNotification(DidResignKeyNotification, this);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            Delegate?.DidResignKey(n);
        }

        public void OrderOut(NSObject sender)
        {
            if (!IsVisible) return;
            if (IsKeyWindow) ResignKey();
            IsVisible = false;
            ScreenLog.Write("hidden", this);
            if (ContentView != null) ViewAppearance.Update(ContentView);
        }

        // The user's click on the close button: the delegate may refuse.
        public void PerformClose(NSObject sender)
        {
            // The stub does not check that the style has a close button; AppKit plays the alert
            // sound and leaves a window without one open.
            if (Delegate != null && !Delegate.WindowShouldClose(this)) return;
            Close();
        }

        public virtual void Close()
        {
            if (_closed) return;
            foreach (var sheet in _sheets.ToArray()) sheet.Close();
            MakeFirstResponder(null);
            var n = new NSNotification(WillCloseNotification, this);
            Delegate?.WillClose(n);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
            var wasVisible = IsVisible;
            if (IsKeyWindow) ResignKey();
            IsVisible = false;
            _closed = true;
            if (ContentView != null) ViewAppearance.Update(ContentView);
            if (_shown) ScreenLog.Write("closed", this);
            SheetParent?.DetachSheet(this, (nint)(long)NSModalResponse.Stop);
            ContentViewController?.PresentationWindowClosed(this);
            NSApplication.SharedApplication.RemoveWindow(this);
            if (wasVisible) NSApplication.SharedApplication.WindowClosed();
        }

        // A miniaturized window is off the screen (its views disappear) until it is deminiaturized.
        public void Miniaturize(NSObject sender)
        {
            if (!IsVisible) return;
            Delegate?.WillMiniaturize(new NSNotification("NSWindowWillMiniaturizeNotification", this));
            if (IsKeyWindow) ResignKey();
            IsMiniaturized = true;
            IsVisible = false;
            ScreenLog.Write("miniaturized", this);
            if (ContentView != null) ViewAppearance.Update(ContentView);
        }

        public void Deminiaturize(NSObject sender)
        {
            if (!IsMiniaturized || _closed) return;
            IsMiniaturized = false;
            IsVisible = true;
            ScreenLog.Write("deminiaturized", this);
            if (ContentView != null) ViewAppearance.Update(ContentView);
            MakeKeyWindow();
        }

        public NSButton StandardWindowButton(NSWindowButton button)
        {
            // Any button is made on demand in this stub, whatever the style mask; AppKit returns
            // null for a button the window's style lacks, such as on a borderless window.
            if (!_buttons.TryGetValue(button, out var b))
                _buttons[button] = b = new NSButton();
            return b;
        }

        public bool MakeFirstResponder(NSResponder responder)
        {
            if (FirstResponder == responder) return true;
            if (FirstResponder != null && !FirstResponder.ResignFirstResponder()) return false;
            FirstResponder = null;
            // Passing null leaves no first responder in this stub; AppKit makes the window itself
            // the first responder.
            if (responder == null) return true;
            _changingFirstResponder = true;
            try
            {
                if (!responder.BecomeFirstResponder()) return false;
            }
            finally
            {
                _changingFirstResponder = false;
            }
            FirstResponder = responder;
            return true;
        }

        // A responder that took focus by itself (code calling BecomeFirstResponder directly).
        internal void NoteFirstResponder(NSResponder responder)
        {
            if (_changingFirstResponder || FirstResponder == responder) return;
            var previous = FirstResponder;
            FirstResponder = responder;
            previous?.ResignFirstResponder();
        }

        public void BeginSheet(NSWindow sheetWindow, Action<nint> completionHandler)
        {
            sheetWindow.SheetParent = this;
            sheetWindow._sheetHandler = completionHandler;
            _sheets.Add(sheetWindow);
            sheetWindow.OrderFront(this);
            sheetWindow.MakeKeyWindow();
        }

        public void EndSheet(NSWindow sheetWindow) => EndSheet(sheetWindow, (nint)(long)NSModalResponse.Stop);

        public void EndSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (!_sheets.Contains(sheetWindow)) return;
            sheetWindow.OrderOut(this);
            DetachSheet(sheetWindow, returnCode);
        }

        private void DetachSheet(NSWindow sheetWindow, nint returnCode)
        {
            if (!_sheets.Remove(sheetWindow)) return;
            sheetWindow.SheetParent = null;
            var handler = sheetWindow._sheetHandler;
            sheetWindow._sheetHandler = null;
            handler?.Invoke(returnCode);
            if (IsVisible) MakeKeyWindow();
        }

        internal string Describe()
        {
            var name = !string.IsNullOrEmpty(Title) ? Title : Identifier ?? "untitled";
            var controllers = new[] { WindowController?.GetType().Name, ContentViewController?.GetType().Name }.Where(c => c != null);
            var parent = SheetParent != null ? " as sheet of " + SheetParent.Describe() : string.Empty;
            return $"{name} ({string.Join(", ", controllers)}){parent}";
        }
    }

    internal static class ScreenLog
    {
        public static void Write(string what, NSWindow window)
        {
            if (!window.Quiet) Console.Out.WriteLine($"[window] {what}: {window.Describe()}");
        }

        public static void Write(string kind, string what, string description) => Console.Out.WriteLine($"[{kind}] {what}: {description}");
    }

    public class NSScreen : NSObject
    {
        public static NSScreen MainScreen { get; } = new NSScreen();
        /// <summary>
        /// A fixed 1920 by 1080 frame in this stub, where AppKit gives the frame of the actual
        /// display.
        /// </summary>
        public CGRect Frame { get; } = new CGRect(0, 0, 1920, 1080);
        public nfloat BackingScaleFactor => 1;
    }

    public interface INSWindowDelegate { }

    public class NSWindowDelegate : NSObject, INSWindowDelegate
    {
        [Export("windowShouldClose:")] public virtual bool WindowShouldClose(NSObject sender) => true;
        [Export("windowWillResize:toSize:")] public virtual CGSize WillResize(NSWindow sender, CGSize toFrameSize) => toFrameSize;
        [Export("windowDidResize:")] public virtual void DidResize(NSNotification notification) { }
        [Export("windowDidEndLiveResize:")] public virtual void DidEndLiveResize(NSNotification notification) { }
        [Export("windowDidMove:")] public virtual void DidMove(NSNotification notification) { }
        [Export("windowWillClose:")] public virtual void WillClose(NSNotification notification) { }
        [Export("windowWillEnterFullScreen:")] public virtual void WillEnterFullScreen(NSNotification notification) { }
        [Export("windowDidBecomeKey:")] public virtual void DidBecomeKey(NSNotification notification) { }
        [Export("windowDidResignKey:")] public virtual void DidResignKey(NSNotification notification) { }
        [Export("windowWillMiniaturize:")] public virtual void WillMiniaturize(NSNotification notification) { }
    }

    public class NSWindowController : NSResponder
    {
        private NSWindow _window;
        private bool _loading;

        public NSWindowController() { }
        protected NSWindowController(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSWindowController(NSCoder coder) { }

        public NSWindowController(NSWindow window) { Window = window; }

        internal string StoryboardName { get; set; }


        // A storyboard window controller makes its window when first asked for it.
        public NSWindow Window
        {
            get
            {
                if (_window == null && StoryboardName != null && !_loading)
                {
                    _loading = true;
                    WindowWillLoad();
                    LoadWindow();
                    _loading = false;
                    WindowDidLoad();
                }
                return _window;
            }
            set
            {
                if (_window != null && _window.WindowController == this) _window.WindowController = null;
                _window = value;
                if (value != null) value.WindowController = this;
            }
        }

        public NSViewController ContentViewController
        {
            get => Window?.ContentViewController;
            set
            {
                if (Window != null) Window.ContentViewController = value;
            }
        }

        public virtual void WindowWillLoad() { }

        public virtual void LoadWindow()
        {
            // Makes a default titled, closable window in this stub, whatever the nib describes,
            // where AppKit loads the window from the controller's nib.
            Window = new NSWindow();
            NibLoader.LoadNib(this, Window.ContentView);
        }

        public virtual void WindowDidLoad() { }

        public virtual void ShowWindow(NSObject sender) => Window?.MakeKeyAndOrderFront(sender);

        public virtual void Close() => Window?.Close();
    }

    [Flags]
    public enum NSWindowStyle : ulong
    {
        Borderless = 0,
        Titled = 1,
        Closable = 2,
        Miniaturizable = 4,
        Resizable = 8,
        FullSizeContentView = 1 << 15,
    }

    public enum NSBackingStore : ulong
    {
        Retained = 0,
        Nonretained = 1,
        Buffered = 2,
    }

    public enum NSWindowButton : ulong
    {
        CloseButton,
        MiniaturizeButton,
        ZoomButton,
    }

    [Flags]
    public enum NSWindowCollectionBehavior : ulong
    {
        Default = 0,
        FullScreenPrimary = 1 << 7,
        FullScreenAuxiliary = 1 << 8,
    }

    public enum NSModalResponse : long
    {
        OK = 1,
        Cancel = 0,
        Stop = -1000,
        Abort = -1001,
        Continue = -1002,
    }
}
