// Stand-in for MvvmCross's Mac platform: the window controller base of windows the presenter opens (from a storyboard
// or around a new window).
using System;
using AppKit;
using Foundation;

namespace MvvmCross.Platforms.Mac.Views
{
    public class MvxWindowController : NSWindowController
    {
        public MvxWindowController()
        {
        }

        public MvxWindowController(IntPtr handle) : base(handle)
        {
        }

        public MvxWindowController(NSCoder coder) : base(coder)
        {
        }

        public MvxWindowController(NSWindow window) : base(window)
        {
        }
    }
}
