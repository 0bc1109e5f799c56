/*
 * Obsolete text field that raises GotFocus whenever it accepts first-responder status. It declares
 * IFocusable's events and command properties.
 */
using System;
using AppKit;
using Foundation;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.CustomControls
{
    [Obsolete]
    [Register("FocusableTextField")]
    public class FocusableTextField : NSTextField, IFocusable
    {
        public FocusableTextField(IntPtr handle) : base(handle)
        {
        }

        public FocusableTextField()
        {
        }

        public event EventHandler GotFocus;
        public event EventHandler LostFocus;

        public System.Windows.Input.ICommand GotFocusCommand { get; set; }

        public System.Windows.Input.ICommand LostFocusCommand { get; set; }

        /// <summary>
        /// GotFocus is raised only when the base call returns true, and that result is returned
        /// unchanged.
        /// </summary>
        public override bool BecomeFirstResponder()
        {
            var result = base.BecomeFirstResponder();

            if (result)
            {
                GotFocus?.Invoke(this, EventArgs.Empty);
            }

            return result;
        }
    }
}
