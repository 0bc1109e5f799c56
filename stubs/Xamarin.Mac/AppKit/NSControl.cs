// Stand-in for Xamarin.Mac: NSControl, cells, NSButton and NSImageView. A click (UserInput.Click) reaches a control as
// mouse-down / mouse-up; a control with a cell (a button) then raises Activated and sends its Action to its Target
// (or up the responder chain when Target is null). Disabled controls ignore clicks.
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    /// <summary>
    /// The Cell setter points the cell back at its control; clicks reach PerformClick from
    /// MouseDown, and SendAction both raises Activated and dispatches the Action selector through
    /// ObjCDispatch.
    /// </summary>
    public class NSControl : NSView
    {
        private NSCell _cell;
        private string _stringValue = string.Empty;
        private NSAttributedString _attributedStringValue;

        public NSControl() { }
        public NSControl(CGRect frameRect) : base(frameRect) { }
        protected NSControl(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSControl(NSCoder coder) : base(coder) { }

        public event EventHandler Activated;

        public virtual bool Enabled { get; set; } = true;
        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public NSLineBreakMode LineBreakMode { get; set; }
        public bool UsesSingleLineMode { get; set; }
        public NSFormatter Formatter { get; set; }
        public NSObject Target { get; set; }
        public Selector Action { get; set; }
        public bool Highlighted { get; set; }

        public virtual string StringValue
        {
            get => _stringValue;
            set
            {
                _stringValue = value ?? string.Empty;
                _attributedStringValue = null;
            }
        }

        public virtual NSAttributedString AttributedStringValue
        {
            get => _attributedStringValue ?? new NSAttributedString(_stringValue);
            set
            {
                _stringValue = value?.Value ?? string.Empty;
                _attributedStringValue = value;
            }
        }

        public NSCell SelectedCell => Cell;

        public virtual NSCell Cell
        {
            get => _cell;
            set
            {
                _cell = value;
                if (value != null) value.ControlView = this;
            }
        }

        public virtual CGSize SizeThatFits(CGSize size)
        {
            var text = NSStringDrawing.Measure(StringValue, Font?.PointSize ?? NSFont.SystemFontSize);
            return new CGSize(text.Width + 4, text.Height + 4);
        }

        // A control with a cell tracks the click and sends its action on mouse-up, as AppKit's cell tracking does.
        public override void MouseDown(NSEvent theEvent)
        {
            if (Cell == null)
            {
                base.MouseDown(theEvent);
                return;
            }
            if (Enabled) PerformClick(this);
        }

        public override void MouseUp(NSEvent theEvent)
        {
            if (Cell == null) base.MouseUp(theEvent);
        }

        public virtual void PerformClick(NSObject sender)
        {
            if (!Enabled) return;
            SendAction(Action, Target);
        }

        public bool SendAction(Selector theAction, NSObject theTarget)
        {
            // Activated fires on every send alongside any Action, and with no Action the result is
            // whether anyone subscribed; in Xamarin.Mac, subscribing to Activated takes over
            // Target and Action.
            Activated?.Invoke(this, EventArgs.Empty);
            if (theAction == null) return Activated != null;
            return ObjCDispatch.SendAction(theAction.Name, theTarget, this);
        }
    }

    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(string aString) { Title = aString; }
        protected NSCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSCell(NSCoder coder) { }

        public NSView ControlView { get; set; }
        public virtual string Title { get; set; } = string.Empty;
        public virtual string StringValue { get => Title; set => Title = value; }
        public virtual NSAttributedString AttributedStringValue { get => new NSAttributedString(Title); set => Title = value?.Value ?? string.Empty; }
        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(NSFont.SystemFontSize);
        public virtual NSImage Image { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Highlighted { get; set; }
        public NSTextAlignment Alignment { get; set; }
        public NSCellStateValue State { get; set; }
        public bool TruncatesLastVisibleLine { get; set; }
        public bool Wraps { get; set; }
        public NSLineBreakMode LineBreakMode { get; set; }

        // The size the cell's content needs inside the given bounds (text measured from the font's point size).
        public virtual CGSize CellSizeForBounds(CGRect bounds)
        {
            // Only the text is measured; an image or bezel adds nothing here, unlike AppKit's
            // button cells.
            var text = NSStringDrawing.Measure(StringValue, Font?.PointSize ?? NSFont.SystemFontSize);
            var width = bounds.Width > 0 && text.Width > bounds.Width ? bounds.Width : text.Width;
            return new CGSize(width, text.Height);
        }

        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) => DrawInteriorWithFrame(cellFrame, inView);
        /// <summary>
        /// Draws nothing in this stub; AppKit's cell draws its content here.
        /// </summary>
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void Highlight(bool flag, CGRect withFrame, NSView inView) => Highlighted = flag;
    }

    public class NSActionCell : NSCell
    {
        public NSActionCell() { }
        public NSActionCell(string aString) : base(aString) { }
        protected NSActionCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSActionCell(NSCoder coder) : base(coder) { }
    }

    public class NSButtonCell : NSActionCell
    {
        public NSButtonCell() { }
        protected NSButtonCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSButtonCell(NSCoder coder) : base(coder) { }

        public virtual CGRect DrawTitle(NSAttributedString title, CGRect frame, NSView controlView) => frame;
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(string aString) : base(aString) { }
        protected NSTextFieldCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTextFieldCell(NSCoder coder) : base(coder) { }

        public virtual NSColor TextColor { get; set; } = NSColor.ControlText;
        public virtual NSColor BackgroundColor { get; set; }
        public bool DrawsBackground { get; set; }
        public string PlaceholderString { get; set; }
        public NSAttributedString PlaceholderAttributedString { get; set; }
    }

    public class NSTableHeaderCell : NSTextFieldCell
    {
        public NSTableHeaderCell() { }
        public NSTableHeaderCell(string aString) : base(aString) { }
        protected NSTableHeaderCell(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTableHeaderCell(NSCoder coder) : base(coder) { }

        public virtual void DrawSortIndicator(CGRect cellFrame, NSView controlView, bool ascending, nint priority) { }

        // The indicator sits at the trailing end of the header, vertically centred (9 points square).
        public CGRect GetSortIndicatorRect(CGRect theRect)
            => new CGRect(theRect.X + theRect.Width - 14, theRect.Y + (theRect.Height - 9) / 2, 9, 9);
    }

    public class NSButton : NSControl
    {
        private NSButtonType _type = NSButtonType.MomentaryPushIn;

        public NSButton() { Cell = new NSButtonCell(); }
        public NSButton(CGRect frameRect) : base(frameRect) { Cell = new NSButtonCell(); }
        protected NSButton(IntPtr handle) : base(handle) { Cell = new NSButtonCell(); }

        [Export("initWithCoder:")]
        public NSButton(NSCoder coder) : base(coder) { Cell = new NSButtonCell(); Image = NSImage.NibPlaceholder(); }

        public new NSButtonCell Cell
        {
            get => base.Cell as NSButtonCell;
            set => base.Cell = value;
        }

        /// <summary>
        /// Title and State are stored on the button itself, so the cell's Title and State don't
        /// follow them, whereas in AppKit the button forwards both to its cell.
        /// </summary>
        public string Title { get; set; } = string.Empty;
        public virtual NSImage Image { get; set; }
        public NSImage AlternateImage { get; set; }
        public NSCellImagePosition ImagePosition { get; set; }
        public NSImageScale ImageScaling { get; set; }
        public NSCellStateValue State { get; set; }
        public bool Bordered { get; set; } = true;
        public NSColor ContentTintColor { get; set; }
        public NSBezelStyle BezelStyle { get; set; }

        public void SetButtonType(NSButtonType aType) => _type = aType;

        // Check boxes and radio buttons change state before they send their action.
        public override void PerformClick(NSObject sender)
        {
            if (!Enabled) return;
            switch (_type)
            {
                case NSButtonType.Switch:
                case NSButtonType.PushOnPushOff:
                case NSButtonType.Toggle:
                case NSButtonType.OnOff:
                    State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
                    break;
                case NSButtonType.Radio:
                    // Other radio buttons with the same superview and action stay on; AppKit turns
                    // them off.
                    State = NSCellStateValue.On;
                    break;
            }
            base.PerformClick(sender);
        }
    }

    public class NSImageView : NSControl
    {
        public NSImageView() { }
        public NSImageView(CGRect frameRect) : base(frameRect) { }
        protected NSImageView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSImageView(NSCoder coder) : base(coder) { Image = NSImage.NibPlaceholder(); }

        public NSImage Image { get; set; }
        public NSImageScale ImageScaling { get; set; }
        public NSImageAlignment ImageAlignment { get; set; }
        public NSColor ContentTintColor { get; set; }
        public bool Editable { get; set; }
    }

    public enum NSButtonType : ulong
    {
        MomentaryLightButton = 0,
        PushOnPushOff = 1,
        Toggle = 2,
        Switch = 3,
        Radio = 4,
        MomentaryChange = 5,
        OnOff = 6,
        MomentaryPushIn = 7,
    }

    public enum NSBezelStyle : ulong
    {
        Rounded = 1,
        RegularSquare = 2,
        SmallSquare = 10,
        Inline = 15,
    }

    public enum NSCellStateValue : long
    {
        Mixed = -1,
        Off = 0,
        On = 1,
    }

    public enum NSCellImagePosition : ulong
    {
        NoImage = 0,
        ImageOnly = 1,
        ImageLeft = 2,
        ImageRight = 3,
        ImageBelow = 4,
        ImageAbove = 5,
        ImageOverlaps = 6,
        ImageLeading = 7,
        ImageTrailing = 8,
    }

    public enum NSImageScale : ulong
    {
        ProportionallyDown = 0,
        AxesIndependently = 1,
        None = 2,
        ProportionallyUpOrDown = 3,
    }

    public enum NSImageAlignment : ulong
    {
        Center = 0,
        Top = 1,
        TopLeft = 2,
        TopRight = 3,
        Left = 4,
        Bottom = 5,
        BottomLeft = 6,
        BottomRight = 7,
        Right = 8,
        // Used by the Mac layer's buttons for an image placed after the title.
        ImageRight = 9,
    }

    public enum NSControlTint : ulong
    {
        Default = 0,
        Blue = 1,
        Graphite = 6,
        Clear = 7,
        BlueControlTint = Blue,
    }

    public enum NSTextAlignment : ulong
    {
        Left = 0,
        Right = 2,
        Center = 1,
        Justified = 3,
        Natural = 4,
    }

    public enum NSLineBreakMode : ulong
    {
        ByWordWrapping = 0,
        CharWrapping = 1,
        Clipping = 2,
        TruncatingHead = 3,
        TruncatingTail = 4,
        TruncatingMiddle = 5,
    }

    [Flags]
    public enum NSLineBreakStrategy : ulong
    {
        None = 0,
        PushOut = 1,
        HangulWordPriority = 2,
        Standard = 0xffff,
    }
}
