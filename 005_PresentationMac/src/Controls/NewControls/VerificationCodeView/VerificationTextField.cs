/*
 * A single-character input box for one slot of a verification code. The constructor gives each
 * field its own delegate, which needs the code length and raises the changed, Enter and lost-focus
 * commands. This class raises only GotFocusCommand, from BecomeFirstResponder. The owner assigns
 * all four commands after construction, and an unset command is skipped.
 */
using System;
using System.Windows.Input;
using AppKit;
using Foundation;
using MvvmCross.Commands;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls.NewControls.VerificationCodeView
{
    internal sealed class VerificationTextField : NSTextField
    {
        public ICommand EnterCommand { get; set; }

        public IMvxCommand<string> TextFieldChangedCommand { get; set; }

        public IMvxCommand<VerificationTextField> GotFocusCommand { get; set; }

        public IMvxCommand<VerificationTextField> LostFocusCommand { get; set; }

        public VerificationTextField(int inputLength)
        {
            // Each field gets its own delegate instance, because the delegate keeps per-field
            // state in _savedValue.
            Delegate = new VerificationTextFieldDelegate(inputLength);
            FocusRingType = NSFocusRingType.None;
            Editable = true;
            Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 16);
            Alignment = NSTextAlignment.Center;
            StringValue = string.Empty;
            Bordered = false;
            Formatter = new NSNumberFormatter();
        }

        public override bool BecomeFirstResponder()
        {
            var isFirstResponder = base.BecomeFirstResponder();

            // Only report focus when AppKit actually accepted the first-responder change.
            if (isFirstResponder)
            {
                GotFocusCommand?.Execute(this);
            }

            return isFirstResponder;
        }
    }
}
