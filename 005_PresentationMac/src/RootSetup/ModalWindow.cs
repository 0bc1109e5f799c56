/*
 * Window controller for the storyboard named "Modal". It keeps the shared setup from
 * BaseWindowController, then turns off the minimise and zoom buttons and lets the window join the
 * space of a full-screen window.
 */
using System;
using AppKit;
using Foundation;
using MvvmCross.Platforms.Mac.Views;
using NLog;

namespace Presentation.Mac.RootSetup
{
    [MvxFromStoryboard("Modal")]
	[Register ("ModalWindow")]
	public class ModalWindow : BaseWindowController
	{
        protected override Logger Logger { get; set; } = LogManager.GetLogger(typeof(ModalWindow).FullName);

        public ModalWindow(IntPtr handle) : base(handle)
        {
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();
            Window.StandardWindowButton(NSWindowButton.MiniaturizeButton).Enabled = false;
            Window.StandardWindowButton(NSWindowButton.ZoomButton).Enabled = false;
            // FullScreenAuxiliary lets this window appear on the same space as a full-screen
            // window, not only on a normal desktop.
            Window.CollectionBehavior = NSWindowCollectionBehavior.FullScreenAuxiliary;
        }

        private void ReleaseDesignerOutlets()
	    {
        }
    }
}
