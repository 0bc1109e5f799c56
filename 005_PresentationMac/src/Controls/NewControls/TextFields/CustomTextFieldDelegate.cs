/*
 * Routes AppKit text field events to the field's own commands: each text change sends the field's
 * current string to its text-changed command, the end of editing calls the lost-focus callback,
 * and Enter runs the field's Enter command if that command can execute.
 */
using System;
using Foundation;
using AppKit;
using Presentation.Mac.Helpers;
using ObjCRuntime;

namespace Presentation.Mac.Controls.NewControls.TextFields
{
    class CustomTextFieldDelegate : NSTextFieldDelegate
    {
        private readonly Action _lostFocus;

        private const string ENTER_COMMAND = "insertNewline:";

        public CustomTextFieldDelegate(Action lostFocus)
        {
            _lostFocus = lostFocus;
        }

        public override void Changed(NSNotification notification)
        {
            if (notification.Object is ITextChanged textField)
            {
                // If the object isn't an NSTextField, the command receives null.
                textField.TextChangedCommand?.Execute((notification.Object as NSTextField)?.StringValue);
            }
        }

        public override void EditingEnded(NSNotification notification)
        {
            _lostFocus();
        }

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            if (control is IKeyboardEvent enterPressedTextField && commandSelector.Name == ENTER_COMMAND)
            {
                if (enterPressedTextField.EnterButtonCommand?.CanExecute(null) ?? false)
                {
                    enterPressedTextField.EnterButtonCommand?.Execute(commandSelector);
                    // Returning true marks the newline as handled, so AppKit skips its default
                    // Enter behaviour; returning false leaves Enter to the text view.
                    return true;
                }
            }

            return false;
        }
    }
}
