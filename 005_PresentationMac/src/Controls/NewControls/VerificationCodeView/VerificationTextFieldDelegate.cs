/*
 * Turns edits and key commands in a VerificationTextField into calls on that field's commands, and
 * moves focus along the key-view chain. Changed classifies the new text by length: blank text
 * clears the field, text of exactly the code length is forwarded as a whole code, and text one
 * character longer is forwarded without its first character. Any other text is cut down to one
 * character, and focus then moves to the next field. _savedValue remembers the single character
 * kept last, so GetLastChangedValue can tell which of two characters was just typed.
 * DoCommandBySelector intercepts Enter and Backspace.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace Presentation.Mac.Controls.NewControls.VerificationCodeView
{
    internal sealed class VerificationTextFieldDelegate : NSTextFieldDelegate
    {
        private const string ENTER_COMMAND = "insertNewline:";
        private const string DELETE_COMMAND = "deleteBackward:";
        
        private readonly int _inputLength;
        /// <summary>
        /// The one character this field currently holds; empty means none.
        /// </summary>
        private string _savedValue = string.Empty;

        public VerificationTextFieldDelegate(int inputLength)
        {
            _inputLength = inputLength;
        }
        public override void EditingEnded(NSNotification notification)
        {
            var verificationTextField = notification.Object as VerificationTextField;

            verificationTextField?.LostFocusCommand?.Execute(verificationTextField);
        }

        public override void Changed(NSNotification notification)
        {
            var verificationTextField = notification.Object as VerificationTextField;

            if (string.IsNullOrWhiteSpace(verificationTextField.StringValue))
            {
                verificationTextField.StringValue = string.Empty;
                verificationTextField.TextFieldChangedCommand?.Execute(null);
                _savedValue = string.Empty;
                return;
            }

            // With an input length of 6, pasting "123456" into an empty field forwards the whole
            // code and leaves the text unchanged.
            if (verificationTextField.StringValue.Length == _inputLength)
            {
                verificationTextField.TextFieldChangedCommand?.Execute(verificationTextField.StringValue);
                return;
            }
            
            // With an input length of 6, the field holding "1" plus a pasted "234567" gives
            // "1234567", so "234567" is sent.
            if (verificationTextField.StringValue.Length == _inputLength + 1)
            {
                verificationTextField.TextFieldChangedCommand?.Execute(verificationTextField.StringValue[1..]);
                return;
            }

            if (verificationTextField.StringValue.Length >= 1)
            {
                // Example: _savedValue "3" plus a typed "5" gives "35", so "5" is kept and null is
                // reported, because a single digit is not a full code.
                _savedValue = GetLastChangedValue(verificationTextField.StringValue);
                verificationTextField.StringValue = _savedValue;

                verificationTextField.TextFieldChangedCommand?.Execute(null);
                SetResponder(verificationTextField.NextKeyView);
                return;
            }

            verificationTextField.StringValue = string.Empty;

            verificationTextField.TextFieldChangedCommand?.Execute(null);
            _savedValue = string.Empty;
        }

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            // A control that is not a VerificationTextField returns false, so AppKit handles the
            // command normally.
            if (!(control is VerificationTextField verificationTextField))
            {
                return false;
            }

            switch (commandSelector.Name)
            {
                case ENTER_COMMAND:
                    verificationTextField.EnterCommand?.Execute(null);
                    return true;

                case DELETE_COMMAND:
                    // Backspace in an already-empty field steps back to the previous field; in
                    // both cases this field is cleared.
                    if (string.IsNullOrWhiteSpace(control.StringValue))
                    {
                        SetResponder(control.PreviousKeyView);
                    }

                    verificationTextField.StringValue = string.Empty;

                    verificationTextField.TextFieldChangedCommand?.Execute(null);
                    _savedValue = string.Empty;
                    return true;
            }

            return false;
        }

        private void SetResponder(NSResponder responder)
        {
            // Focus moves only onto text fields; any other responder, or none, leaves focus where
            // it is.
            if (!(responder is NSTextField))
            {
                return;
            }

            ((NSTextField)responder).Window?.MakeFirstResponder(responder);
        }
        
        private string GetLastChangedValue(string value)
        {
            if (_savedValue == string.Empty)
            {
                // With nothing saved, the last character is taken as the new input.
                _savedValue = value.Select(x => x.ToString()).Last();
                return _savedValue;
            }

            var firstValue = value.Select(x => x.ToString()).First();

            var lastValue = value.Select(x => x.ToString()).Last();

            // With more than two characters, or two identical ones, the last one wins; if the
            // saved character is first, the new one was typed after it.
            if (value.Length > 2 || firstValue == lastValue || (_savedValue == firstValue && _savedValue != lastValue))
            {
                _savedValue = lastValue;
                return lastValue;
            }

            // If the saved character is last, the new one was typed before it; for "72" with "2"
            // saved, "7" is returned.
            if (_savedValue == lastValue && _savedValue != firstValue)
            {
                _savedValue = firstValue;
                return firstValue;
            }

            // Neither character matches the saved one (for example "ab" with "c" saved), so the
            // field ends up empty.
            return string.Empty;
        }
    }
}
