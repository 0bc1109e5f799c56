/*
 * Plain view controller with no behaviour of its own. The parameterless constructor loads the
 * "EmptyView" nib from the main bundle.
 */
using System;

using Foundation;
using AppKit;

namespace Presentation.Mac.Controls
{
    [Register("EmptyViewController")]
    public class EmptyViewController : NSViewController
    {
        public EmptyViewController(IntPtr handle):base(handle)
        {
        }

        [Export("initWithCoder:")]
        public EmptyViewController(NSCoder coder):base(coder)
        {
        }

        public EmptyViewController():base("EmptyView", NSBundle.MainBundle)
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
