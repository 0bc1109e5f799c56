#pragma warning disable CS1591

using Foundation;

namespace Presentation.Mac.Views.Shortcut
{
	[Register ("EnterPasswordShortcutView")]
	partial class EnterPasswordShortcutView
	{
		[Outlet]
		AppKit.NSBox BrandedBox { get; set; }

		[Outlet]
		AppKit.NSTextField EmailTextField { get; set; }

		[Outlet]
		AppKit.NSImageView LogoImageView { get; set; }

		[Outlet]
		Presentation.Mac.Controls.NewControls.TextFields.CustomTextField PasswordTextField { get; set; }

		[Outlet]
		Presentation.Mac.Controls.FenleLioButton UpdateButton { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (BrandedBox != null) {
				BrandedBox.Dispose ();
				BrandedBox = null;
			}

			if (PasswordTextField != null) {
				PasswordTextField.Dispose ();
				PasswordTextField = null;
			}

			if (UpdateButton != null) {
				UpdateButton.Dispose ();
				UpdateButton = null;
			}

			if (LogoImageView != null) {
				LogoImageView.Dispose ();
				LogoImageView = null;
			}

			if (EmailTextField != null) {
				EmailTextField.Dispose ();
				EmailTextField = null;
			}
		}
	}
}
