/*
 * Combo box that takes part in focus handling through IFocusable and raises GotFocus when it
 * becomes first responder.
 */
using System;
using System.Windows.Input;
using AppKit;
using Foundation;
using Presentation.Mac.Helpers;
using WeakEvent;

namespace Presentation.Mac.Controls
{
    [Register("FocusableComboBox")]
    public class FocusableComboBox : NSComboBox, IFocusable
    {
        public FocusableComboBox(IntPtr handle) : base(handle)
        {
        }

        public FocusableComboBox()
        {
        }

        public event EventHandler GotFocus;
        public event EventHandler LostFocus;

        public ICommand GotFocusCommand { get; set; }
        public ICommand LostFocusCommand { get; set; }

        /// <summary>
        /// GotFocus fires only when the base accepts first responder status; the base result is
        /// returned unchanged.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            var response = base.BecomeFirstResponder();
            if (response)
                GotFocus?.Invoke(this, EventArgs.Empty);

            return response;
        }
    }
}
