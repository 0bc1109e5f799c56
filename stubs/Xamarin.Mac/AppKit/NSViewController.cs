// Stand-in for Xamarin.Mac: NSViewController (view loading from its nib or storyboard scene, appearance callbacks,
// presenting sheets and modal windows), NSStoryboard and NSPopover.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSViewController : NSResponder
    {
        private NSView _view;
        private bool _loading;
        private bool _appeared;
        private readonly List<NSViewController> _presented = new List<NSViewController>();
        private NSWindow _presentationWindow;

        public NSViewController() { }
        protected NSViewController(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSViewController(NSCoder coder) { }

        public NSViewController(string nibNameOrNull, NSBundle nibBundleOrNull)
        {
            NibName = nibNameOrNull;
            NibBundle = nibBundleOrNull;
        }

        public string NibName { get; }
        public NSBundle NibBundle { get; }
        internal string StoryboardName { get; set; }
        public NSStoryboard Storyboard => StoryboardName == null ? null : NSStoryboard.FromName(StoryboardName, null);

        public virtual string Title { get; set; }
        public CGSize PreferredContentSize { get; set; }
        public bool ViewLoaded => _view != null;
        internal NSView ViewIfLoaded => _view;

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? (NSResponder)_view?.Superview ?? _view?.HostWindow;
            set => base.NextResponder = value;
        }

        // The view is made on first use: LoadView, then ViewDidLoad.
        public virtual NSView View
        {
            get
            {
                if (_view == null && !_loading)
                {
                    _loading = true;
                    try { LoadView(); }
                    finally { _loading = false; }
                    ViewDidLoad();
                }
                return _view;
            }
            set
            {
                if (_view == value) return;
                if (_view != null && _view.ViewController == this) _view.ViewController = null;
                _view = value;
                if (value != null) value.ViewController = this;
            }
        }

        public virtual void LoadView()
        {
            View = new NSView(NibLoader.DecodedFrame(typeof(NSView)));
            NibLoader.LoadNib(this, _view);
        }

        public virtual void ViewDidLoad() { }
        public virtual void ViewWillAppear() { }
        public virtual void ViewDidAppear() { }
        public virtual void ViewWillDisappear() { }
        public virtual void ViewDidDisappear() { }

        internal void SetAppeared(bool onScreen)
        {
            if (onScreen == _appeared) return;
            if (onScreen)
            {
                ViewWillAppear();
                _appeared = true;
                ViewDidAppear();
            }
            else
            {
                ViewWillDisappear();
                _appeared = false;
                ViewDidDisappear();
            }
        }

        public NSViewController PresentingViewController { get; private set; }
        public NSViewController[] PresentedViewControllers => _presented.ToArray();
        internal NSPopover ShownInPopover { get; set; }

        public void PresentViewControllerAsSheet(NSViewController viewController)
        {
            var host = View.Window ?? throw new InvalidOperationException("A sheet needs a presenting view controller whose view is in a window.");
            var sheet = Present(viewController);
            host.BeginSheet(sheet, null);
        }

        public void PresentViewControllerAsModalWindow(NSViewController viewController)
        {
            var window = Present(viewController);
            // The window is only brought to the front here. AppKit runs it as an application-modal
            // window.
            window.MakeKeyAndOrderFront(this);
        }

        private NSWindow Present(NSViewController viewController)
        {
            var view = viewController.View;
            var size = viewController.PreferredContentSize.IsEmpty ? view.Frame.Size : viewController.PreferredContentSize;
            var window = new NSWindow(new CGRect(CGPoint.Empty, size), NSWindowStyle.Titled, NSBackingStore.Buffered, false)
            {
                Title = viewController.Title ?? string.Empty,
            };
            viewController._presentationWindow = window;
            viewController.PresentingViewController = this;
            _presented.Add(viewController);
            window.ContentViewController = viewController;
            return window;
        }

        public virtual void DismissViewController(NSViewController viewController)
        {
            if (!_presented.Remove(viewController)) return;
            var window = viewController._presentationWindow;
            viewController._presentationWindow = null;
            viewController.PresentingViewController = null;
            window?.Close();
        }

        // The window that showed this controller (sheet or modal window) was closed some other way.
        internal void PresentationWindowClosed(NSWindow window)
        {
            if (_presentationWindow != window) return;
            _presentationWindow = null;
            PresentingViewController?._presented.Remove(this);
            PresentingViewController = null;
        }

        // Dismisses this controller from whatever presented it (a presenting controller or a popover).
        public virtual void DismissController(NSObject sender)
        {
            if (PresentingViewController != null) PresentingViewController.DismissViewController(this);
            else ShownInPopover?.Close();
        }
    }

    public class NSStoryboard : NSObject
    {
        private NSStoryboard(string name) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// The bundle argument is ignored. AppKit looks for the storyboard in that bundle, or in
        /// the main bundle when none is given.
        /// </summary>
        public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil) => new NSStoryboard(name);

        public NSObject InstantiateControllerWithIdentifier(string identifier) => NibLoader.InstantiateController(Name, identifier);
    }

    public class NSPopover : NSResponder
    {
        private static readonly List<NSPopover> Open = new List<NSPopover>();
        private NSWindow _window;

        public NSPopover() { }

        public NSViewController ContentViewController { get; set; }
        /// <summary>
        /// Behavior and Animates are only stored. A transient popover never closes by itself here,
        /// unlike AppKit, which closes it on a click outside.
        /// </summary>
        public NSPopoverBehavior Behavior { get; set; }
        public bool Animates { get; set; } = true;
        public NSObject WeakDelegate { get; set; }
        public NSPopoverDelegate Delegate { get => WeakDelegate as NSPopoverDelegate; set => WeakDelegate = value; }
        public bool Shown => _window != null;
        public NSView PositioningView { get; private set; }

        // The popovers on screen (for runs and tests to look at, as the window list is).
        public static NSPopover[] OpenPopovers
        {
            get { lock (Open) return Open.ToArray(); }
        }

        internal bool Contains(NSView view) => _window != null && view.Window == _window;

        public void Show(CGRect relativeToRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            if (ContentViewController == null) throw new InvalidOperationException("NSPopover needs a contentViewController to show.");
            if (Shown) return;
            PositioningView = positioningView;
            ContentViewController.ShownInPopover = this;
            Delegate?.WillShow(new NSNotification("NSPopoverWillShowNotification", this));
            // The positioning rectangle and preferred edge are ignored: the popover's window is
            // placed at the origin, not beside the positioning view.
            _window = new NSWindow(new CGRect(CGPoint.Empty, ContentViewController.View.Frame.Size), NSWindowStyle.Borderless, NSBackingStore.Buffered, false);
            _window.Quiet = true;
            NSApplication.SharedApplication.RemoveWindow(_window);
            _window.ContentViewController = ContentViewController;
            lock (Open) Open.Add(this);
            ScreenLog.Write("popover", "shown", $"{ContentViewController.GetType().Name} by {positioningView?.GetType().Name}");
            _window.OrderFront(this);
            Delegate?.DidShow(new NSNotification("NSPopoverDidShowNotification", this));
        }

        /// <summary>
        /// This stub closes at once. AppKit first asks the delegate whether the popover should
        /// close, and the delegate can keep it open.
        /// </summary>
        public void PerformClose(NSObject sender) => Close();

        public void Close()
        {
            if (!Shown) return;
            Delegate?.WillClose(new NSNotification("NSPopoverWillCloseNotification", this));
            var window = _window;
            _window = null;
            lock (Open) Open.Remove(this);
            window.ContentViewController = null;
            if (ContentViewController != null) ContentViewController.ShownInPopover = null;
            ScreenLog.Write("popover", "closed", ContentViewController?.GetType().Name);
            Delegate?.DidClose(new NSNotification("NSPopoverDidCloseNotification", this));
        }
    }

    public class NSPopoverDelegate : NSObject
    {
        public virtual void WillShow(NSNotification notification) { }
        public virtual void DidShow(NSNotification notification) { }
        public virtual void WillClose(NSNotification notification) { }
        public virtual void DidClose(NSNotification notification) { }
    }

    public enum NSPopoverBehavior : long
    {
        ApplicationDefined = 0,
        Transient = 1,
        Semitransient = 2,
    }

    public enum NSRectEdge : ulong
    {
        MinXEdge = 0,
        MinYEdge = 1,
        MaxXEdge = 2,
        MaxYEdge = 3,
    }
}
