/*
 * Drives the macOS general-settings page: it styles four combo-style text fields, a custom
 * screen-resolution editor and two switches, then binds all of them to SettingsGeneralViewModel
 * through MvvmCross. ViewDidLoad styles the controls first and then creates the bindings.
 * ViewDidAppear and ViewDidDisappear attach and detach hover handlers that draw a border around
 * each combo field. The resolution editor opens from the local link button and closes when the
 * view model raises the interaction bound into CollapseUiInteraction. Opening and closing switch
 * the same set of controls and move the layout constraint between 16 and 80.
 */
using System;
using Application;
using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Settings;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Settings
{
	[Region("SETTINGS_REGION", SkipNavigation = true)]
	[MvxFromStoryboard("Settings")]
	[Register(nameof(SettingsGeneralView))]
	public partial class SettingsGeneralView : MvxViewController<SettingsGeneralViewModel>
	{
		#region Interactions

		/// <summary>
		/// Holds the interaction that is currently subscribed, so the setter can unsubscribe from
		/// it before switching to a new one.
		/// </summary>
		private IMvxInteraction _interaction;

		public IMvxInteraction CollapseUiInteraction
		{
			get => _interaction;
			// Unsubscribing the old instance first means that replacing the interaction does not
			// leave the collapse handler attached to the previous one, where it would keep firing.
			set
			{
				if (_interaction != null)
				{
					_interaction.Requested -= OnCollapseUiInteractionRequested;
				}
				_interaction = value;
				_interaction.Requested += OnCollapseUiInteractionRequested;
			}
		}

		#endregion

		public SettingsGeneralView(IntPtr handle) : base(handle)
		{
		}

		/// <summary>
		/// Hover handlers are attached on every appearance and removed again in ViewDidDisappear.
		/// Each += adds another invocation, so without this pairing, repeated appear and disappear
		/// cycles would stack duplicate border updates.
		/// </summary>
		public override void ViewDidAppear()
		{
			ScreenModeTextField.OnMouseEntered += OnMouseEntered;
			ScreenModeTextField.OnMouseExited += OnMouseExited;
			ScreenResulutionTextField.OnMouseEntered += OnMouseEntered;
			ScreenResulutionTextField.OnMouseExited += OnMouseExited;
			VideoQualityTextField.OnMouseEntered += OnMouseEntered;
			VideoQualityTextField.OnMouseExited += OnMouseExited;
			KeyboardRedirectionTextField.OnMouseEntered += OnMouseEntered;
			KeyboardRedirectionTextField.OnMouseExited += OnMouseExited;

			base.ViewDidAppear();
		}

		public override void ViewDidDisappear()
		{
			ScreenModeTextField.OnMouseEntered -= OnMouseEntered;
			ScreenModeTextField.OnMouseExited -= OnMouseExited;
			ScreenResulutionTextField.OnMouseEntered -= OnMouseEntered;
			ScreenResulutionTextField.OnMouseExited -= OnMouseExited;
			VideoQualityTextField.OnMouseEntered -= OnMouseEntered;
			VideoQualityTextField.OnMouseExited -= OnMouseExited;
			KeyboardRedirectionTextField.OnMouseEntered -= OnMouseEntered;
			KeyboardRedirectionTextField.OnMouseExited -= OnMouseExited;

			base.ViewDidDisappear();
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// InitializeUi runs before InitializeBindings, so control types and styles are already
			// set when the first bound values arrive.
			InitializeUi();
			InitializeBindings();
		}

		private void InitializeUi()
		{
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.White.CGColor;
			// 16 is the collapsed spacing, the same value OnCollapseUiInteractionRequested
			// restores. The expanded editor uses 80.
			CustomResolutionLayoutConstraint.Constant = 16;

			ScreenModeTextField.Type = FenleLioTextFieldType.ComboBox2;
			ScreenModeTextField.BorderColor = NSColor.Clear;
			// Copying the current TextColor makes the inactive text look the same as the normal
			// text.
			ScreenModeTextField.InactiveTextColor = ScreenModeTextField.TextColor;

			ScreenResulutionTextField.Type = FenleLioTextFieldType.ComboBox2;
			ScreenResulutionTextField.BorderColor = NSColor.Clear;
			ScreenResulutionTextField.InactiveTextColor = ScreenResulutionTextField.TextColor;

			VideoQualityTextField.Type = FenleLioTextFieldType.ComboBox2;
			VideoQualityTextField.BorderColor = NSColor.Clear;
			VideoQualityTextField.InactiveTextColor = VideoQualityTextField.TextColor;

			KeyboardRedirectionTextField.Type = FenleLioTextFieldType.ComboBox2;
			KeyboardRedirectionTextField.BorderColor = NSColor.Clear;
			KeyboardRedirectionTextField.InactiveTextColor = KeyboardRedirectionTextField.TextColor;

			DesignHelper.SetLinkButtonStyle(CustomScreenResolutionButton);
			CustomScreenResolutionButton.FontSize = 14;
			CustomScreenResolutionButton.ForegroundColor = DesignHelper.Colors.Primary;
			// This command is assigned here instead of being bound, because it only expands the
			// editor locally and the view model takes no part.
			CustomScreenResolutionButton.Command = new MvxCommand(CustomScreenResolutionButtonOnActivated);

			CustomResulutionHeightTextField.Type = FenleLioTextFieldType.Simple;
			CustomResulutionHeightTextField.OnlyNumbers = true;
			// Both dimension fields accept digits only and are capped at the same AppConstants
			// length.
			CustomResulutionHeightTextField.MaxLenght = AppConstants.SCREEN_RESOLUTION_MAX_LENGTH;
			CustomResulutionWidthTextField.Type = FenleLioTextFieldType.Simple;
			CustomResulutionWidthTextField.OnlyNumbers = true;
			CustomResulutionWidthTextField.MaxLenght = AppConstants.SCREEN_RESOLUTION_MAX_LENGTH;

			DesignHelper.SetLinkButtonStyle(CustomResulutionCancelButton);
			DesignHelper.SetPrimary2ButtonStyle(CustomResulutionApplyButton);
			CustomResulutionApplyButton.BorderColor = DesignHelper.Colors.PrimaryGhost;
			CustomResulutionApplyButton.FontSize = 14;
		}

		private void InitializeBindings()
		{
			// The set collects every binding description; none of them take effect until
			// set.Apply() at the end.
			MvxFluentBindingDescriptionSet<IMvxMacView<SettingsGeneralViewModel>, SettingsGeneralViewModel> set = CreateBindingSet();

			// ScreenModeTextField
			set.Bind(ScreenModeTextField)
				.For(view => view.ComboBoxPopupView)
				.To(vm => vm.ScreenModeOptions)
				.WithConversion<FenleLioComboBoxPopupViewConversion>();
			// Two-way SelectedIndex means a user pick updates the view-model index, and a
			// view-model change moves the selection. The popup contents come from the options list
			// through the conversion above.
			set.Bind(ScreenModeTextField)
				.For(view => view.SelectedIndex)
				.To(viewModel => viewModel.SelectedScreenModeIndex)
				.TwoWay();

			// ScreenResulutionTextField
			set.Bind(ScreenResulutionTextField)
				.For(view => view.ComboBoxPopupView)
				.To(vm => vm.ScreenResolutionOptions)
				.WithConversion<FenleLioComboBoxPopupViewConversion>();
			set.Bind(ScreenResulutionTextField)
				.For(view => view.SelectedIndex)
				.To(viewModel => viewModel.SelectedScreenResolutionIndex)
				.TwoWay();
			// IsScreenResolutionPopupEnabled also drives CustomScreenResolutionButton further
			// down, so the picker and the custom-resolution link are enabled or disabled together.
			set.Bind(ScreenResulutionTextField)
				.For(view => view.Enabled)
				.To(viewModel => viewModel.IsScreenResolutionPopupEnabled)
				.OneWay();

			// VideoQualityTextField
			set.Bind(VideoQualityTextField)
				.For(view => view.ComboBoxPopupView)
				.To(vm => vm.VideoQualityOptions)
				.WithConversion<FenleLioComboBoxPopupViewConversion>();
			set.Bind(VideoQualityTextField)
				.For(view => view.SelectedIndex)
				.To(viewModel => viewModel.SelectedVideoQualityIndex)
				.TwoWay();

			// KeyboardRedirectionTextField
			set.Bind(KeyboardRedirectionTextField)
				.For(view => view.ComboBoxPopupView)
				.To(vm => vm.KeyboardRedirectionOptions)
				.WithConversion<FenleLioComboBoxPopupViewConversion>();
			set.Bind(KeyboardRedirectionTextField)
				.For(view => view.SelectedIndex)
				.To(viewModel => viewModel.SelectedKeyboardRedirectionIndex)
				.TwoWay();

			#region Buttons

			set.Bind(CustomScreenResolutionButton)
				.For(view => view.Enabled)
				.To(viewModel => viewModel.IsScreenResolutionPopupEnabled)
				.OneWay();
			// Apply and Cancel run view-model commands; the editor is collapsed only when the view
			// model then requests CollapseUiInteraction.
			set.Bind(CustomResulutionApplyButton)
				.For(view => view.Command)
				.To(viewModel => viewModel.ApplyCustomResolutionCommand);
			set.Bind(CustomResulutionCancelButton)
				.For(view => view.Command)
				.To(viewModel => viewModel.CancelCustomResolutionCommand);
			#endregion

			#region CustomResolution

			// With no For clause this targets the field's default binding property. Value, IsValid
			// and Error of each dimension drive the text, the validity state and the message
			// shown.
			set.Bind(CustomResulutionHeightTextField)
				.To(viewModel => viewModel.CustomScreenHeight.Value)
				.TwoWay();
			set.Bind(CustomResulutionHeightTextField)
				.For(view => view.IsValid)
				.To(viewModel => viewModel.CustomScreenHeight.IsValid)
				.OneWay();
			set.Bind(CustomResulutionHeightTextField)
				.For(view => view.ValidationMessage)
				.To(viewModel => viewModel.CustomScreenHeight.Error)
				.OneWay();

			set.Bind(CustomResulutionWidthTextField)
				.To(viewModel => viewModel.CustomScreenWidth.Value)
				.TwoWay();
			set.Bind(CustomResulutionWidthTextField)
				.For(view => view.IsValid)
				.To(viewModel => viewModel.CustomScreenWidth.IsValid)
				.OneWay();
			set.Bind(CustomResulutionWidthTextField)
				.For(view => view.ValidationMessage)
				.To(viewModel => viewModel.CustomScreenWidth.Error)
				.OneWay();

			#endregion
			#region Switches

			set.Bind(CacheBitmapSwitch)
				.For(view => view.IsChecked)
				.To(viewModel => viewModel.IsCacheBitmap)
				.TwoWay();

			set.Bind(AutoReconnectSwitch)
				.For(view => view.IsChecked)
				.To(viewModel => viewModel.IsAutoReconnectSwitch)
				.TwoWay();

			#endregion

			// Binds into this view's own property, so each interaction set by the view model goes
			// through the setter above and gets the collapse handler subscribed.
			set.Bind(this)
				.For(view => view.CollapseUiInteraction)
				.To(vm => vm.CollapseUiInteraction)
				.OneWay();

			set.Apply();
		}

		#region Custom ScreenResolution

		/// <summary>
		/// Opens the editor: the picker and the link button are hidden, the width and height inputs
		/// appear, screen mode is locked, and the spacing grows to 80 to make room.
		/// </summary>
		private void CustomScreenResolutionButtonOnActivated()
		{
			ShowCustomResolutionFields(true);
			CustomResolutionLayoutConstraint.Constant = 80;
			ScreenResolutionSettingsLabelView.SubTitle = "You can set the max limit to 8192 x 8192 ";
		}

		/// <summary>
		/// Reverses the expansion and also forces both dimension fields back to valid, so
		/// validation errors from the last edit are not shown once the editor is closed.
		/// </summary>
		private void OnCollapseUiInteractionRequested(object sender, EventArgs e)
		{
			ShowCustomResolutionFields(false);
			CustomResolutionLayoutConstraint.Constant = 16;
			ScreenResolutionSettingsLabelView.SubTitle = "Apply only for Windowed mode";
			CustomResulutionWidthTextField.IsValid = true;
			CustomResulutionHeightTextField.IsValid = true;
		}

		/// <summary>
		/// true means editing, which shows the width and height fields, their lines and the Apply
		/// and Cancel buttons while hiding the picker and the link button. false reverses each of
		/// these, and ScreenModeTextField is enabled only when not editing.
		/// </summary>
		private void ShowCustomResolutionFields(bool state)
		{
			CustomScreenResolutionButton.Hidden = state;
			ScreenResulutionTextField.Hidden = state;

			CustomResulutionWidthTextField.Hidden = !state;
			CustomResulutionHeightTextField.Hidden = !state;
			CustomResulutionCancelButton.Hidden = !state;
			CustomResulutionApplyButton.Hidden = !state;
			CustomResulutionHeightLine.Hidden = !state;
			CustomResulutionWidthLine.Hidden = !state;

			ScreenModeTextField.Enabled = !state;
		}

		#endregion
		#region MouseFocuseEvents

		/// <summary>
		/// Static because it uses only the sender; the same handler serves all four combo fields
		/// and draws a 2-point light-blue border on the field's FocusedView layer.
		/// </summary>
		private static void OnMouseEntered(object sender, EventArgs e)
		{
			// Senders that are not a FenleLioTextField are ignored.
			if (!(sender is FenleLioTextField fenleLioCombobox))
			{
				return;
			}

			fenleLioCombobox.FocusedView.Layer.BorderColor = DesignHelper.Colors.LightBlue.CGColor;
			fenleLioCombobox.FocusedView.Layer.BorderWidth = 2;
		}

		private static void OnMouseExited(object sender, EventArgs e)
		{
			if (!(sender is FenleLioTextField fenleLioCombobox))
			{
				return;
			}

			// The width stays at 2 while the color becomes clear, so the border vanishes without
			// changing the layout width.
			fenleLioCombobox.FocusedView.Layer.BorderColor = NSColor.Clear.CGColor;
			fenleLioCombobox.FocusedView.Layer.BorderWidth = 2;
		}

		#endregion
	}
}
