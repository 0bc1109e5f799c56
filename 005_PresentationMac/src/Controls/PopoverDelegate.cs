/*
 * Relays the popover's close notification to subscribers through OnClose, with empty event data.
 */
using System;
using Foundation;
using AppKit;

namespace Presentation.Mac.Controls
{
    public class PopoverDelegate : NSPopoverDelegate
    {
        public event EventHandler OnClose;
        public override void DidClose(NSNotification notification)
        {
            OnClose?.Invoke(this, EventArgs.Empty);
        }
    }
}
