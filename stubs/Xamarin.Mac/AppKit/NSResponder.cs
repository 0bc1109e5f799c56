// Stand-in for Xamarin.Mac: NSResponder, NSEvent, tracking areas and click gesture recognizers. Events are made by
// UserInput (the stand-in's entry for a person's input) and delivered the way AppKit delivers them.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public class NSResponder : NSObject
    {
        public NSResponder() { }
        protected NSResponder(IntPtr handle) : base(handle) { }

        public virtual NSResponder NextResponder { get; set; }
        public virtual NSMenu Menu { get; set; }

        public virtual bool AcceptsFirstResponder() => false;
        public virtual bool BecomeFirstResponder() => true;
        public virtual bool ResignFirstResponder() => true;

        // Unhandled mouse and key events go up the responder chain, as in AppKit.
        public virtual void MouseDown(NSEvent theEvent) => NextResponder?.MouseDown(theEvent);
        public virtual void MouseUp(NSEvent theEvent) => NextResponder?.MouseUp(theEvent);
        public virtual void MouseMoved(NSEvent theEvent) => NextResponder?.MouseMoved(theEvent);
        /// <summary>
        /// These two end here in this stub, while AppKit's NSResponder passes them on to the next
        /// responder.
        /// </summary>
        public virtual void MouseEntered(NSEvent theEvent) { }
        public virtual void MouseExited(NSEvent theEvent) { }
        public virtual void ScrollWheel(NSEvent theEvent) => NextResponder?.ScrollWheel(theEvent);
        public virtual void KeyDown(NSEvent theEvent) => NextResponder?.KeyDown(theEvent);
    }

    public class NSEvent : NSObject
    {
        private static readonly List<(NSEventMask mask, Func<NSEvent, NSEvent> handler, NSObject token)> Monitors =
            new List<(NSEventMask, Func<NSEvent, NSEvent>, NSObject)>();

        internal NSEvent(NSEventType type, CGPoint locationInWindow, NSWindow window, nint clickCount = 0, NSTrackingArea trackingArea = null)
        {
            Type = type;
            LocationInWindow = locationInWindow;
            Window = window;
            ClickCount = clickCount;
            TrackingArea = trackingArea;
            Timestamp = Environment.TickCount64 / 1000.0;
        }

        public NSEventType Type { get; }
        public CGPoint LocationInWindow { get; }
        public NSWindow Window { get; }
        public nint ClickCount { get; }
        public NSTrackingArea TrackingArea { get; }
        public double Timestamp { get; }

        public static NSObject AddLocalMonitorForEventsMatchingMask(NSEventMask mask, Func<NSEvent, NSEvent> handler)
        {
            var token = new NSObject();
            lock (Monitors) Monitors.Add((mask, handler, token));
            return token;
        }

        public static void RemoveMonitor(NSObject eventMonitor)
        {
            lock (Monitors) Monitors.RemoveAll(m => ReferenceEquals(m.token, eventMonitor));
        }

        // Local monitors see an event before it is dispatched; one may swallow it by returning null.
        internal static NSEvent RunMonitors(NSEvent e)
        {
            (NSEventMask mask, Func<NSEvent, NSEvent> handler, NSObject token)[] monitors;
            lock (Monitors) monitors = Monitors.ToArray();
            foreach (var m in monitors)
            {
                if (((ulong)m.mask & (1UL << (int)e.Type)) == 0) continue;
                e = m.handler(e);
                if (e == null) return null;
            }
            return e;
        }
    }

    public class NSTrackingArea : NSObject
    {
        public NSTrackingArea(CGRect rect, NSTrackingAreaOptions options, NSObject owner, NSDictionary userInfo)
        {
            Rect = rect;
            Options = options;
            Owner = owner;
            UserInfo = userInfo;
        }

        public CGRect Rect { get; }
        public NSTrackingAreaOptions Options { get; }
        public NSObject Owner { get; }
        public NSDictionary UserInfo { get; }
    }

    public class NSGestureRecognizer : NSObject
    {
        private readonly Action _action;

        public NSGestureRecognizer() { }
        protected NSGestureRecognizer(Action action) { _action = action; }

        public NSView View { get; internal set; }
        public bool Enabled { get; set; } = true;
        public NSGestureRecognizerState State { get; internal set; }

        internal void Recognize()
        {
            State = NSGestureRecognizerState.Recognized;
            _action?.Invoke();
            State = NSGestureRecognizerState.Possible;
        }
    }

    public class NSClickGestureRecognizer : NSGestureRecognizer
    {
        public NSClickGestureRecognizer() { }
        public NSClickGestureRecognizer(Action action) : base(action) { }
        public NSClickGestureRecognizer(Action<NSClickGestureRecognizer> action) : this() => _typed = action;

        private readonly Action<NSClickGestureRecognizer> _typed;


        internal void Click()
        {
            if (_typed == null) Recognize();
            else
            {
                State = NSGestureRecognizerState.Recognized;
                _typed(this);
                State = NSGestureRecognizerState.Possible;
            }
        }
    }

    public enum NSGestureRecognizerState
    {
        Possible,
        Began,
        Changed,
        Ended,
        Cancelled,
        Failed,
        Recognized = Ended,
    }

    public enum NSEventType : ulong
    {
        LeftMouseDown = 1,
        LeftMouseUp = 2,
        MouseMoved = 5,
        MouseEntered = 8,
        MouseExited = 9,
        KeyDown = 10,
        ScrollWheel = 22,
    }

    [Flags]
    public enum NSEventMask : ulong
    {
        LeftMouseDown = 1 << 1,
        LeftMouseUp = 1 << 2,
        MouseMoved = 1 << 5,
        MouseEntered = 1 << 8,
        MouseExited = 1 << 9,
        KeyDown = 1 << 10,
        ScrollWheel = 1 << 22,
        AnyEvent = ulong.MaxValue,
    }

    [Flags]
    public enum NSTrackingAreaOptions : ulong
    {
        MouseEnteredAndExited = 0x01,
        MouseMoved = 0x02,
        CursorUpdate = 0x04,
        ActiveWhenFirstResponder = 0x10,
        ActiveInKeyWindow = 0x20,
        ActiveInActiveApp = 0x40,
        ActiveAlways = 0x80,
        AssumeInside = 0x100,
        InVisibleRect = 0x200,
        EnabledDuringMouseDrag = 0x400,
    }
}
