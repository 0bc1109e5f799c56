/*
 * Window controller for the "Main" storyboard. It applies the shared base setup and then makes the
 * title bar transparent, so the window's white background shows through it.
 */
using System;
using Foundation;
using MvvmCross.Platforms.Mac.Views;
using NLog;

namespace Presentation.Mac.RootSetup
{
    [MvxFromStoryboard("Main")]
    [Register ("RootWindow")]
	public class RootWindow : BaseWindowController
	{
        protected override Logger Logger { get; set; } = LogManager.GetLogger(typeof(RootWindow).FullName);

        public RootWindow(IntPtr handle) : base(handle)
        {
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            Window.TitlebarAppearsTransparent = true;
        }

        private void ReleaseDesignerOutlets()
	    {
        }
	}
}
