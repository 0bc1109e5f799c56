// Stand-in for Xamarin.Mac: container and indicator views (NSBox, NSScrollView, NSClipView, NSProgressIndicator).
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSBox : NSView
    {
        public NSBox() { }
        public NSBox(CGRect frameRect) : base(frameRect) { }
        protected NSBox(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSBox(NSCoder coder) : base(coder) { }

        public NSBoxType BoxType { get; set; }
        public NSTitlePosition TitlePosition { get; set; } = NSTitlePosition.AtTop;
        public NSBorderType BorderType { get; set; } = NSBorderType.LineBorder;
        /// <summary>
        /// An NSBox made in code starts with an empty title in this stub, where AppKit gives it the
        /// title "Title".
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public NSColor BorderColor { get; set; }
        public nfloat BorderWidth { get; set; } = 1;
        public nfloat CornerRadius { get; set; }
        public NSColor FillColor { get; set; }
    }

    public class NSScrollView : NSView
    {
        /// <summary>
        /// In all four constructors the clip view is added as made and is never resized to fill the
        /// scroll view, which AppKit's tiling does.
        /// </summary>
        public NSScrollView() { AddSubview(ContentView); }
        public NSScrollView(CGRect frameRect) : base(frameRect) { AddSubview(ContentView); }
        protected NSScrollView(IntPtr handle) : base(handle) { AddSubview(ContentView); }

        [Export("initWithCoder:")]
        public NSScrollView(NSCoder coder) : base(coder) { AddSubview(ContentView); }

        public NSClipView ContentView { get; } = new NSClipView();

        public NSView DocumentView
        {
            get => ContentView.DocumentView;
            set => ContentView.DocumentView = value;
        }

        public NSBorderType BorderType { get; set; }
        public bool HasVerticalScroller { get; set; }
        public bool DrawsBackground { get; set; } = true;
        public NSColor BackgroundColor { get; set; }
        public bool AutomaticallyAdjustsContentInsets { get; set; } = true;
        public NSEdgeInsets ContentInsets { get; set; }
    }

    public class NSClipView : NSView
    {
        private NSView _documentView;

        public NSView DocumentView
        {
            get => _documentView;
            set
            {
                _documentView?.RemoveFromSuperview();
                _documentView = value;
                if (value != null) AddSubview(value);
            }
        }

        public bool AutomaticallyAdjustsContentInsets { get; set; } = true;
        public NSEdgeInsets ContentInsets { get; set; }

        public void ScrollToPoint(CGPoint newOrigin) => Bounds = new CGRect(newOrigin, Bounds.Size);
    }

    public class NSProgressIndicator : NSView
    {
        public NSProgressIndicator() { }
        public NSProgressIndicator(CGRect frameRect) : base(frameRect) { }
        protected NSProgressIndicator(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSProgressIndicator(NSCoder coder) : base(coder) { }

        public NSProgressIndicatorStyle Style { get; set; }
        public bool Indeterminate { get; set; } = true;
        public double DoubleValue { get; set; }
        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 100;
        public NSControlTint ControlTint { get; set; }
        public bool UsesThreadedAnimation { get; set; }
        public bool Animating { get; private set; }

        public void StartAnimation(NSObject sender) => Animating = true;
    }

    public struct NSEdgeInsets
    {
        public nfloat Top;
        public nfloat Left;
        public nfloat Bottom;
        public nfloat Right;

        public NSEdgeInsets(nfloat top, nfloat left, nfloat bottom, nfloat right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }
    }

    public enum NSBoxType : ulong
    {
        NSBoxPrimary = 0,
        NSBoxSeparator = 2,
        NSBoxCustom = 4,
    }

    public enum NSTitlePosition : ulong
    {
        NSNoTitle = 0,
        AboveTop = 1,
        AtTop = 2,
        BelowTop = 3,
        AboveBottom = 4,
        AtBottom = 5,
        BelowBottom = 6,
    }

    public enum NSBorderType : ulong
    {
        NoBorder = 0,
        LineBorder = 1,
        BezelBorder = 2,
        GrooveBorder = 3,
    }

    public enum NSProgressIndicatorStyle : ulong
    {
        Bar = 0,
        Spinning = 1,
    }
}
