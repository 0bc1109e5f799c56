// Stand-in for Xamarin.Mac: text fields and the field editor. Typing (UserInput.TypeText) makes the field first
// responder, sets its text character by character and reports each change to the delegate (Changed) and the Changed
// event, as AppKit does; editing ends when focus leaves the field (EditingEnded).
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSTextField : NSControl
    {
        private bool _editing;
        private bool _changedSinceBegin;
        private NSTextFieldCell _cell;

        public NSTextField() { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }
        protected NSTextField(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSTextField(NSCoder coder) : base(coder) { }

        public event EventHandler Changed;
        public event EventHandler EditingBegan;
        public event EventHandler EditingEnded;

        public new NSTextFieldCell Cell
        {
            get => _cell ??= new NSTextFieldCell { ControlView = this };
            set
            {
                _cell = value;
                base.Cell = value;
            }
        }

        public string PlaceholderString { get; set; }
        public NSAttributedString PlaceholderAttributedString { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSColor TextColor { get; set; } = NSColor.ControlText;
        public bool Bordered { get; set; } = true;
        public NSTextFieldBezelStyle BezelStyle { get; set; }
        public bool DrawsBackground { get; set; }
        public bool Editable { get; set; } = true;
        public bool Selectable { get; set; } = true;
        public NSLineBreakStrategy LineBreakStrategy { get; set; }
        public nint MaximumNumberOfLines { get; set; }
        public bool AllowsEditingTextAttributes { get; set; }
        public bool AllowsExpansionToolTips { get; set; }
        public NSObject WeakDelegate { get; set; }

        /// <summary>
        /// The editing callbacks in this class reach only a delegate derived from
        /// NSTextFieldDelegate. An object that only implements INSTextFieldDelegate with exported
        /// methods gets no callbacks here, whereas AppKit calls any delegate that answers the
        /// selectors.
        /// </summary>
        public INSTextFieldDelegate Delegate
        {
            get => WeakDelegate as INSTextFieldDelegate;
            set => WeakDelegate = value as NSObject;
        }

        // The field editor while the field is being edited, else null.
        public NSText CurrentEditor { get; private set; }

        public override bool AcceptsFirstResponder() => Enabled && (Editable || Selectable);

        public override bool BecomeFirstResponder()
        {
            if (!AcceptsFirstResponder()) return false;
            Window?.NoteFirstResponder(this);
            CurrentEditor ??= new NSTextView { FieldOwner = this };
            _editing = true;
            _changedSinceBegin = false;
            return true;
        }

        public override bool ResignFirstResponder()
        {
            if (_editing) EndEditing();
            return true;
        }

        private void EndEditing()
        {
            _editing = false;
            CurrentEditor = null;
            if (Formatter != null && Formatter.GetObjectValue(out var obj, StringValue, out _))
                StringValue = Formatter.StringFor(obj) ?? string.Empty;
            var n = new NSNotification("NSControlTextDidEndEditingNotification", this);
            (WeakDelegate as NSTextFieldDelegate)?.EditingEnded(n);
            EditingEnded?.Invoke(this, EventArgs.Empty);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
        }

        // The text changed by the user (typing, pasting, deleting) while the field was being edited.
        internal void UserChangedText(string text)
        {
            if (!_changedSinceBegin)
            {
                _changedSinceBegin = true;
                var began = new NSNotification("NSControlTextDidBeginEditingNotification", this);
                (WeakDelegate as NSTextFieldDelegate)?.EditingBegan(began);
                EditingBegan?.Invoke(this, EventArgs.Empty);
            }
            StringValue = text;
            if (CurrentEditor != null) CurrentEditor.SelectedRange = new NSRange(text.Length, 0);
            var n = new NSNotification("NSControlTextDidChangeNotification", this);
            (WeakDelegate as NSTextFieldDelegate)?.Changed(n);
            Changed?.Invoke(this, EventArgs.Empty);
            NSNotificationCenter.DefaultCenter.PostNotification(n);
        }

        // A key command in the field editor ("insertNewline:", "insertTab:", "deleteBackward:", "cancelOperation:"):
        // the delegate may handle it, otherwise the field does what AppKit's field editor does.
        internal void DoCommand(string selector)
        {
            var d = WeakDelegate as NSTextFieldDelegate;
            if (d != null && d.DoCommandBySelector(this, CurrentEditor as NSTextView, new Selector(selector))) return;
            switch (selector)
            {
                case "insertNewline:":
                    if (_editing) EndEditing();
                    PerformClick(this);
                    if (Window?.FirstResponder == this)
                    {
                        _editing = true;
                        _changedSinceBegin = false;
                        CurrentEditor = new NSTextView { FieldOwner = this };
                    }
                    break;
                case "insertTab:":
                    if (NextKeyView != null) Window?.MakeFirstResponder(NextKeyView);
                    else Window?.MakeFirstResponder(null);
                    break;
                case "deleteBackward:":
                    if (StringValue.Length > 0) UserChangedText(StringValue.Substring(0, StringValue.Length - 1));
                    break;
            }
        }

        // Enter in a text field sends its action (Activated) whether or not it has a cell.
        public override void PerformClick(NSObject sender)
        {
            if (Enabled) SendAction(Action, Target);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (Window != null && Window.FirstResponder != this) Window.MakeFirstResponder(this);
        }
    }

    public class NSSecureTextField : NSTextField
    {
        public NSSecureTextField() { }
        public NSSecureTextField(CGRect frameRect) : base(frameRect) { }
        protected NSSecureTextField(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSSecureTextField(NSCoder coder) : base(coder) { }
    }

    public interface INSComboBoxDataSource { }

    public class NSComboBox : NSTextField
    {
        public NSComboBox() { }
        public NSComboBox(CGRect frameRect) : base(frameRect) { }
        protected NSComboBox(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public NSComboBox(NSCoder coder) : base(coder) { }

        public bool UsesDataSource { get; set; }
        public INSComboBoxDataSource DataSource { get; set; }
        public bool Completes { get; set; }
        public bool ButtonBordered { get; set; } = true;
        public nint SelectedIndex { get; private set; } = -1;


        public void SelectItem(nint itemIndex) => SelectedIndex = itemIndex;

        public void DeselectItem(nint itemIndex)
        {
            if (SelectedIndex == itemIndex) SelectedIndex = -1;
        }
    }

    public interface INSTextFieldDelegate { }

    public class NSTextFieldDelegate : NSObject, INSTextFieldDelegate
    {
        [Export("controlTextDidBeginEditing:")] public virtual void EditingBegan(NSNotification notification) { }
        [Export("controlTextDidChange:")] public virtual void Changed(NSNotification notification) { }
        [Export("controlTextDidEndEditing:")] public virtual void EditingEnded(NSNotification notification) { }
        [Export("control:textView:doCommandBySelector:")] public virtual bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector) => false;
    }

    // The field editor's text state (selection and visible range).
    public class NSText : NSView
    {
        public NSRange SelectedRange { get; set; }
        public NSRange VisibleRange { get; private set; }
        public virtual string Value { get; set; } = string.Empty;

        /// <summary>
        /// This records exactly the given range as visible and scrolls nothing. In AppKit the
        /// visible range after scrolling can be wider than the requested range.
        /// </summary>
        public void ScrollRangeToVisible(NSRange range) => VisibleRange = range;
    }

    public interface INSTextViewDelegate { }

    public class NSTextView : NSText
    {
        internal NSTextField FieldOwner { get; set; }

        public override string Value
        {
            get => FieldOwner?.StringValue ?? base.Value;
            set
            {
                if (FieldOwner != null) FieldOwner.StringValue = value;
                else base.Value = value;
            }
        }

        public NSObject WeakDelegate { get; set; }
    }

    public enum NSTextFieldBezelStyle : ulong
    {
        Square = 0,
        Rounded = 1,
    }
}
