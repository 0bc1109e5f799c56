/*
 * Passes an NSTextField's delegate callbacks to the FenleLioTextField that owns it. Text changes
 * and the end of editing call that field's handlers, and Return runs its OnEnterCommand when the
 * command can run.
 */
using System;
using AppKit;
using Application.Helpers;
using Foundation;
using Presentation.Mac.Helpers;
using ObjCRuntime;

namespace Presentation.Mac.Controls
{
    internal class FenleLioTextFieldDelegate : NSTextFieldDelegate
    {
        private const string _enterCommand = "insertNewline:";

        private readonly FenleLioTextField _textField;

        public FenleLioTextFieldDelegate(FenleLioTextField textField)
        {
            _textField = textField;
        }

        public override void Changed(NSNotification notification)
        {
            _textField.TextFieldChanged(_textField, EventArgs.Empty);
        }

        public override void EditingEnded(NSNotification notification)
        {
            _textField?.InnerTextFieldOnLostFocus(_textField, EventArgs.Empty);
        }

        /// <summary>
        /// Returning true marks Return as handled, so the field skips its default handling; other
        /// commands, or a missing or disabled command, return false and leave AppKit's default in
        /// place.
        /// </summary>
        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            if (commandSelector.Name == _enterCommand)
            {
                if (_textField?.OnEnterCommand?.CanExecute() == true)
                {
                    _textField.OnEnterCommand.Execute();
                    return true;
                }
            }

            return false;
        }
    }
}
