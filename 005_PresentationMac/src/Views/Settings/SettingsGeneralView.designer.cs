using AppKit;
using Foundation;
using Presentation.Mac.Controls;

namespace Presentation.Mac.Views.Settings
{
	partial class SettingsGeneralView
	{
		[Outlet]
		NSBox CustomResulutionWidthLine { get; set; }

		[Outlet]
		SwitchView AutoReconnectSwitch { get; set; }

		[Outlet]
		SettingsLabelView CacheBitmapLabel { get; set; }

		[Outlet]
		SwitchView CacheBitmapSwitch { get; set; }

		[Outlet]
		NSLayoutConstraint CustomResolutionLayoutConstraint { get; set; }

		[Outlet]
		FenleLioButton CustomResulutionApplyButton { get; set; }

		[Outlet]
		FenleLioButton CustomResulutionCancelButton { get; set; }

		[Outlet]
		NSBox CustomResulutionHeightLine { get; set; }

		[Outlet]
		FenleLioTextField CustomResulutionHeightTextField { get; set; }

		[Outlet]
		FenleLioTextField CustomResulutionWidthTextField { get; set; }

		[Outlet]
		FenleLioButton CustomScreenResolutionButton { get; set; }

		[Outlet]
		FenleLioTextField KeyboardRedirectionTextField { get; set; }

		[Outlet]
		FenleLioTextField ScreenModeTextField { get; set; }

		[Outlet]
		SettingsLabelView ScreenResolutionSettingsLabelView { get; set; }

		[Outlet]
		FenleLioTextField ScreenResulutionTextField { get; set; }

		[Outlet]
		FenleLioTextField VideoQualityTextField { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (CustomResulutionHeightLine != null)
			{
				CustomResulutionHeightLine.Dispose();
				CustomResulutionHeightLine = null;
			}

			if (CustomResulutionWidthLine != null)
			{
				CustomResulutionWidthLine.Dispose();
				CustomResulutionWidthLine = null;
			}

			if (AutoReconnectSwitch != null)
			{
				AutoReconnectSwitch.Dispose();
				AutoReconnectSwitch = null;
			}

			if (CacheBitmapLabel != null)
			{
				CacheBitmapLabel.Dispose();
				CacheBitmapLabel = null;
			}

			if (CacheBitmapSwitch != null)
			{
				CacheBitmapSwitch.Dispose();
				CacheBitmapSwitch = null;
			}

			if (CustomResolutionLayoutConstraint != null)
			{
				CustomResolutionLayoutConstraint.Dispose();
				CustomResolutionLayoutConstraint = null;
			}

			if (CustomResulutionApplyButton != null)
			{
				CustomResulutionApplyButton.Dispose();
				CustomResulutionApplyButton = null;
			}

			if (CustomResulutionCancelButton != null)
			{
				CustomResulutionCancelButton.Dispose();
				CustomResulutionCancelButton = null;
			}

			if (CustomResulutionHeightTextField != null)
			{
				CustomResulutionHeightTextField.Dispose();
				CustomResulutionHeightTextField = null;
			}

			if (CustomResulutionWidthTextField != null)
			{
				CustomResulutionWidthTextField.Dispose();
				CustomResulutionWidthTextField = null;
			}

			if (CustomScreenResolutionButton != null)
			{
				CustomScreenResolutionButton.Dispose();
				CustomScreenResolutionButton = null;
			}

			if (KeyboardRedirectionTextField != null)
			{
				KeyboardRedirectionTextField.Dispose();
				KeyboardRedirectionTextField = null;
			}

			if (ScreenModeTextField != null)
			{
				ScreenModeTextField.Dispose();
				ScreenModeTextField = null;
			}

			if (ScreenResolutionSettingsLabelView != null)
			{
				ScreenResolutionSettingsLabelView.Dispose();
				ScreenResolutionSettingsLabelView = null;
			}

			if (ScreenResulutionTextField != null)
			{
				ScreenResulutionTextField.Dispose();
				ScreenResulutionTextField = null;
			}

			if (VideoQualityTextField != null)
			{
				VideoQualityTextField.Dispose();
				VideoQualityTextField = null;
			}
		}
	}
}
