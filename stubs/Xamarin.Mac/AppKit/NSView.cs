// Stand-in for Xamarin.Mac: NSView. A real view tree (superview, subviews, window), frames and layers that keep what is
// set, constraints that are kept (no solver: frames change only when code sets them). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSView : NSResponder
    {
        private readonly List<NSView> _subviews = new List<NSView>();
        private readonly List<NSLayoutConstraint> _constraints = new List<NSLayoutConstraint>();
        private readonly List<NSTrackingArea> _trackingAreas = new List<NSTrackingArea>();
        private readonly List<NSGestureRecognizer> _gestureRecognizers = new List<NSGestureRecognizer>();
        private CGRect _frame;
        private CGRect _bounds;
        private CALayer _layer;
        private bool _hidden;

        public NSView() { }
        public NSView(CGRect frameRect) { Frame = frameRect; }
        protected NSView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSView(NSCoder coder) { Frame = NibLoader.DecodedFrame(GetType()); }

        internal NSWindow HostWindow;
        internal NSViewController ViewController;

        public virtual CGRect Frame
        {
            get => _frame;
            set
            {
                _frame = value;
                _bounds = new CGRect(_bounds.Location, value.Size);
                if (_layer != null) _layer.Frame = new CGRect(_layer.Frame.Location, value.Size);
                if (PostsFrameChangedNotifications)
                    NSNotificationCenter.DefaultCenter.PostNotificationName(FrameChangedNotification, this);
                if (PostsBoundsChangedNotifications)
                    NSNotificationCenter.DefaultCenter.PostNotificationName(BoundsChangedNotification, this);
            }
        }

        public virtual CGRect Bounds
        {
            get => _bounds;
            // Setting Bounds only stores the rectangle in this stub. AppKit also posts the
            // bounds-changed notification when PostsBoundsChangedNotifications is set.
            set => _bounds = value;
        }

        public NSView Superview { get; private set; }
        public NSView[] Subviews => _subviews.ToArray();
        public NSWindow Window => HostWindow ?? Superview?.Window;

        public override NSResponder NextResponder
        {
            get => base.NextResponder ?? (NSResponder)ViewController ?? (NSResponder)Superview ?? HostWindow;
            set => base.NextResponder = value;
        }

        public virtual bool Hidden
        {
            get => _hidden;
            set
            {
                if (_hidden == value) return;
                _hidden = value;
                ViewAppearance.Update(this);
            }
        }

        public bool HiddenOrHasHiddenAncestor => Hidden || (Superview?.HiddenOrHasHiddenAncestor ?? false);

        public virtual bool WantsLayer { get; set; }

        // Views here are layer-backed as on current macOS: the layer exists once asked for.
        public virtual CALayer Layer
        {
            get => _layer ??= MakeBackingLayer();
            set => _layer = value;
        }

        public virtual CALayer MakeBackingLayer() => new CALayer { Frame = new CGRect(CGPoint.Empty, Frame.Size) };

        public NSShadow Shadow { get; set; }
        public nfloat AlphaValue { get; set; } = 1;
        public string ToolTip { get; set; }
        public string Identifier { get; set; }
        public virtual nint Tag { get; set; }
        public NSViewResizingMask AutoresizingMask { get; set; }
        public virtual bool AutoresizesSubviews { get; set; } = true;
        public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
        public NSLayoutConstraint[] Constraints => _constraints.ToArray();
        /// <summary>
        /// This stub returns the current frame size. AppKit computes the smallest size that
        /// satisfies the view's constraints.
        /// </summary>
        public virtual CGSize FittingSize => Frame.Size;
        public bool PostsBoundsChangedNotifications { get; set; }
        public bool PostsFrameChangedNotifications { get; set; }
        public NSView NextKeyView { get; set; }
        public NSView PreviousKeyView => Window?.ContentView?.AllViews().FirstOrDefault(v => v.NextKeyView == this);
        public NSFocusRingType FocusRingType { get; set; }
        public bool NeedsLayout { get; set; }
        public NSTrackingArea[] TrackingAreas() => _trackingAreas.ToArray();
        public NSGestureRecognizer[] GestureRecognizers => _gestureRecognizers.ToArray();

        public NSScrollView EnclosingScrollView
        {
            get
            {
                for (var v = Superview; v != null; v = v.Superview)
                    if (v is NSScrollView s) return s;
                return null;
            }
        }

        public const string FrameChangedNotification = "NSViewFrameDidChangeNotification";
        public const string BoundsChangedNotification = "NSViewBoundsDidChangeNotification";

        public virtual void AddSubview(NSView aView)
        {
            if (aView == null || aView == this) return;
            aView.RemoveFromSuperviewCore();
            _subviews.Add(aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            ViewAppearance.Update(aView);
        }

        public void AddSubview(NSView aView, NSWindowOrderingMode place, NSView otherView)
        {
            if (aView == null) return;
            aView.RemoveFromSuperviewCore();
            var index = otherView == null ? -1 : _subviews.IndexOf(otherView);
            if (index < 0) index = place == NSWindowOrderingMode.Below ? 0 : _subviews.Count;
            else if (place != NSWindowOrderingMode.Below) index++;
            _subviews.Insert(index, aView);
            aView.Superview = this;
            aView.ViewDidMoveToSuperview();
            ViewAppearance.Update(aView);
        }

        public virtual void RemoveFromSuperview()
        {
            if (Superview == null) return;
            RemoveFromSuperviewCore();
            ViewDidMoveToSuperview();
            ViewAppearance.Update(this);
        }

        private void RemoveFromSuperviewCore()
        {
            if (Superview == null) return;
            if (Window?.FirstResponder is NSView first && (first == this || first.IsDescendantOf(this)))
                Window.MakeFirstResponder(null);
            Superview._subviews.Remove(this);
            Superview = null;
        }

        public bool IsDescendantOf(NSView view)
        {
            for (var v = this; v != null; v = v.Superview)
                if (v == view) return true;
            return false;
        }

        internal IEnumerable<NSView> AllViews()
        {
            yield return this;
            foreach (var s in _subviews.ToArray())
                foreach (var v in s.AllViews())
                    yield return v;
        }

        public virtual void ViewDidMoveToSuperview() { }

        public void AddConstraint(NSLayoutConstraint constraint)
        {
            if (constraint == null || _constraints.Contains(constraint)) return;
            _constraints.Add(constraint);
            constraint.Owner = this;
        }

        public void AddConstraints(params NSLayoutConstraint[] constraints)
        {
            foreach (var c in constraints) AddConstraint(c);
        }

        public void RemoveConstraint(NSLayoutConstraint constraint)
        {
            if (constraint != null && _constraints.Remove(constraint)) constraint.Owner = null;
        }

        public void RemoveConstraints(params NSLayoutConstraint[] constraints)
        {
            foreach (var c in constraints) RemoveConstraint(c);
        }

        // Layout runs when code asks for it; there is no display cycle that would run it otherwise.
        public virtual void Layout() { }

        public void LayoutSubtreeIfNeeded()
        {
            // Every view in the subtree gets Layout here, whether or not it needs layout, and only
            // this view's NeedsLayout is cleared. AppKit lays out only the views that need it.
            foreach (var v in AllViews().ToList()) v.Layout();
            NeedsLayout = false;
        }

        public virtual void UpdateConstraints() { }

        public void UpdateConstraintsForSubtreeIfNeeded()
        {
            foreach (var v in AllViews().ToList()) v.UpdateConstraints();
        }

        public virtual void DrawRect(CGRect dirtyRect) { }
        public virtual void ViewWillDraw() { }
        public virtual void DidChangeBackingProperties() { }
        /// <summary>
        /// This stub returns without calling ViewWillDraw or DrawRect. AppKit draws the view and
        /// its subviews at once.
        /// </summary>
        public void Display() { }

        public void AddTrackingArea(NSTrackingArea trackingArea)
        {
            if (trackingArea != null && !_trackingAreas.Contains(trackingArea)) _trackingAreas.Add(trackingArea);
        }

        public void RemoveTrackingArea(NSTrackingArea trackingArea) => _trackingAreas.Remove(trackingArea);

        public void AddGestureRecognizer(NSGestureRecognizer gestureRecognizer)
        {
            if (gestureRecognizer == null) return;
            gestureRecognizer.View = this;
            _gestureRecognizers.Add(gestureRecognizer);
        }

        // The view's origin in its window's coordinates (frames are taken as flipped: origin at the top left).
        internal CGPoint OriginInWindow()
        {
            nfloat x = 0, y = 0;
            for (var v = this; v != null; v = v.Superview)
            {
                x += v.Frame.X;
                y += v.Frame.Y;
            }
            return new CGPoint(x, y);
        }

        public CGPoint ConvertPointFromView(CGPoint aPoint, NSView aView)
        {
            var from = aView?.OriginInWindow() ?? CGPoint.Empty;
            var to = OriginInWindow();
            return new CGPoint(aPoint.X + from.X - to.X, aPoint.Y + from.Y - to.Y);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }

    // Tells view controllers when their view comes onto the screen or leaves it (ViewWillAppear ... ViewDidDisappear).
    internal static class ViewAppearance
    {
        public static void Update(NSView subtreeRoot)
        {
            foreach (var view in subtreeRoot.AllViews().ToList())
            {
                var onScreen = view.Window?.IsVisible == true && !view.HiddenOrHasHiddenAncestor;
                if (onScreen && view is NSTableView table) table.EnsureLoaded();
                if (onScreen && view is NSCollectionView collection) collection.EnsureLoaded();
                var vc = view.ViewController;
                if (vc != null && vc.ViewIfLoaded == view) vc.SetAppeared(onScreen);
            }
        }
    }

    public class NSLayoutConstraint : NSObject
    {
        private bool _active;

        public NSLayoutConstraint() { }
        protected NSLayoutConstraint(IntPtr handle) : base(handle) { }

        public NSObject FirstItem { get; private set; }
        public NSLayoutAttribute FirstAttribute { get; private set; }
        public NSLayoutRelation Relation { get; private set; }
        public NSObject SecondItem { get; private set; }
        public NSLayoutAttribute SecondAttribute { get; private set; }
        public nfloat Multiplier { get; private set; } = 1;
        public nfloat Constant { get; set; }
        internal NSView Owner { get; set; }

        // Active means installed in a view (the closest common ancestor of its items, simplified to the first item's superview).
        public bool Active
        {
            get => Owner != null || _active;
            set
            {
                _active = value;
                if (value && Owner == null) (((FirstItem as NSView)?.Superview) ?? FirstItem as NSView)?.AddConstraint(this);
                if (!value) Owner?.RemoveConstraint(this);
            }
        }

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation,
            NSObject view2, NSLayoutAttribute attribute2, nfloat multiplier, nfloat constant)
            => new NSLayoutConstraint
            {
                FirstItem = view1, FirstAttribute = attribute1, Relation = relation,
                SecondItem = view2, SecondAttribute = attribute2, Multiplier = multiplier, Constant = constant,
            };

        public static NSLayoutConstraint Create(NSObject view1, NSLayoutAttribute attribute1, NSLayoutRelation relation,
            nfloat multiplier, nfloat constant)
            => Create(view1, attribute1, relation, null, NSLayoutAttribute.NoAttribute, multiplier, constant);

        // The visual format language, in the forms "H:|-m-[name]-m-|" (either edge optional, margins optional).
        public static NSLayoutConstraint[] FromVisualFormat(string format, NSLayoutFormatOptions formatOptions, NSDictionary metrics, NSDictionary views)
        {
            // The metrics and option arguments are ignored, so a named metric such as -pad- fails
            // to parse here. AppKit looks such names up in metrics.
            var m = System.Text.RegularExpressions.Regex.Match(format.Replace(" ", string.Empty),
                @"^(?:(H|V):)?(\|(?:-(\d+)-)?)?\[(\w+)\]((?:-(\d+)-)?\|)?$");
            if (!m.Success)
                throw new ArgumentException("Unable to parse constraint format: " + format);
            var view = views?[m.Groups[4].Value] as NSView
                       ?? throw new ArgumentException($"{m.Groups[4].Value} is not a key in the views dictionary.");
            var vertical = m.Groups[1].Value == "V";
            var result = new List<NSLayoutConstraint>();
            if (m.Groups[2].Success)
                result.Add(Create(view, vertical ? NSLayoutAttribute.Top : NSLayoutAttribute.Leading, NSLayoutRelation.Equal, view.Superview,
                    vertical ? NSLayoutAttribute.Top : NSLayoutAttribute.Leading, 1, m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0));
            if (m.Groups[5].Success)
                result.Add(Create(view.Superview, vertical ? NSLayoutAttribute.Bottom : NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, view,
                    vertical ? NSLayoutAttribute.Bottom : NSLayoutAttribute.Trailing, 1, m.Groups[6].Success ? int.Parse(m.Groups[6].Value) : 0));
            return result.ToArray();
        }
    }

    public enum NSLayoutAttribute : long
    {
        NoAttribute = 0,
        Left = 1,
        Right,
        Top,
        Bottom,
        Leading,
        Trailing,
        Width,
        Height,
        CenterX,
        CenterY,
        LastBaseline,
        FirstBaseline,
    }

    public enum NSLayoutRelation : long
    {
        LessThanOrEqual = -1,
        Equal = 0,
        GreaterThanOrEqual = 1,
    }

    [Flags]
    public enum NSLayoutFormatOptions : ulong
    {
        None = 0,
    }

    [Flags]
    public enum NSViewResizingMask : ulong
    {
        NotSizable = 0,
        MinXMargin = 1,
        WidthSizable = 2,
        MaxXMargin = 4,
        MinYMargin = 8,
        HeightSizable = 16,
        MaxYMargin = 32,
    }

    public enum NSWindowOrderingMode : long
    {
        Below = -1,
        Out = 0,
        Above = 1,
    }

    public enum NSFocusRingType : ulong
    {
        Default = 0,
        None = 1,
        Exterior = 2,
    }
}
