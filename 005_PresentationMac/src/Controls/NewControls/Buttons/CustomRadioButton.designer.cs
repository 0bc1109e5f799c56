// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;

namespace Presentation.Mac.Controls.NewControls.Buttons
{
	partial class CustomRadioButton
	{
		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSImageView ImageView { get; set; }


		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		Presentation.Mac.Controls.NewControls.Buttons.CustomImageButton InfoButton { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSLayoutConstraint InfoButtonTrailingConstraint { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton MyRadioButton { get; set; }

		[Outlet]
		[GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField TextField { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ImageView != null) {
				ImageView.Dispose ();
				ImageView = null;
			}

			if (InfoButton != null) {
				InfoButton.Dispose ();
				InfoButton = null;
			}

			if (InfoButtonTrailingConstraint != null) {
				InfoButtonTrailingConstraint.Dispose ();
				InfoButtonTrailingConstraint = null;
			}

			if (MyRadioButton != null) {
				MyRadioButton.Dispose ();
				MyRadioButton = null;
			}

			if (TextField != null) {
				TextField.Dispose ();
				TextField = null;
			}
		}
	}
}
