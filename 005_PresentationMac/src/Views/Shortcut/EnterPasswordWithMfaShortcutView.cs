/*
 * Presents a macOS modal in which the user enters a password and an MFA code for a shortcut
 * sign-in, with the view model driving it through MvvmCross bindings. ViewDidLoad first sets the
 * placeholder and layout from ViewModel.MfaType and then applies the bindings; ViewDidAppear later
 * attaches commands and property-change handlers to the custom text fields and the timer. Focusing
 * the MFA field asks the view model for a code. For types other than GoogleAuthenticator it also
 * starts a 30-second timer and shifts the timer's centre constraint, and that shift is undone when
 * the timer stops. Branding arrives through a bound interaction whose handler recolours the box,
 * logo and email text.
 */
using System;
using System.ComponentModel;
using AppKit;
using Application.Models;
using Common.Enums;
using Foundation;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Combiners;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using NLog;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Controls.NewControls.TimerView;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Views.Shortcut
{
	[MvxFromStoryboard("Modal")]
	[MvxWindowPresentation("ModalWindow", "Modal")]
	[Register("EnterPasswordWithMfaShortcutView")]
	public class EnterPasswordWithMfaShortcutView
		: MvxViewController<EnterPasswordWithMfaShortcutViewModel>,
			IShortcutViewController
	{
		private static readonly string MfaPlaceholder = "Click here to type MFA code or get MFA Push";
		private static readonly string SmsPlaceholder = "Click here to receive and enter MFA code from phone";
		private static readonly string EmailPlaceholder = "Click here to receive and enter MFA code from email";
		private readonly Logger _logger = LogManager.GetLogger(typeof(EnterPasswordWithMfaShortcutView).FullName);

		/// <summary>
		/// Backing field for UpdateUiInteraction, kept so the branding handler can be detached from
		/// the previous interaction when the binding supplies a new one.
		/// </summary>
		private IMvxInteraction<BrandingModel> _interaction;

		public EnterPasswordWithMfaShortcutView(IntPtr handle) : base(handle)
		{
		}

		public IMvxInteraction<BrandingModel> UpdateUiInteraction
		{
			get => _interaction;
			// Unsubscribes from the old interaction before subscribing to the new one, so
			// rebinding never leaves two handlers applying branding.
			set
			{
				if (_interaction != null)
					_interaction.Requested -= OnApplyBrandingInteractionRequested;
				_interaction = value;
				_interaction.Requested += OnApplyBrandingInteractionRequested;
			}
		}

		/// <summary>
		/// Constant false as this controller's answer to the IShortcutViewController contract.
		/// </summary>
		public bool ShouldCloseAfterReopenAnyShortcutWindow => false;

		/// <summary>
		/// Runs after ViewDidLoad has applied the bindings, so the bound password text is already
		/// present when the MFA field's initial Enabled state is computed below.
		/// </summary>
		public override void ViewDidAppear()
		{
			base.ViewDidAppear();

			PasswordTextField.PropertyChanged += PasswordTextFieldChanged;
			PasswordTextField.EnterCommand = new MvxCommand(EnterAction);

			MfaTextField.PropertyChanged += CodeTextFieldChanged;
			MfaTextField.FocusCommand = new MvxCommand(FocusAction);
			// At appearance the MFA field is enabled only if the password has non-whitespace text;
			// later changes come through the IsCodeFieldEnabled binding.
			MfaTextField.Enabled = !string.IsNullOrWhiteSpace(PasswordTextField.Text);

			TimerView.RefreshCommand = new MvxCommand(ResendCodeAction);
			TimerView.TimerStoppedCommand = new MvxCommand(TimerStopped);
		}

		public override void ViewDidLoad()
		{
			base.ViewDidLoad();

			// Placeholder and UI setup read MfaType before the bindings are applied; the final
			// layout pass picks up constraint changes such as a removed timer view.
			SetupPlaceholder();
			InitializeUi();
			InitializeBindings();

			View.LayoutSubtreeIfNeeded();
		}

		private void SetupPlaceholder()
		{
			switch (ViewModel.MfaType)
			{
				case MfaType.GoogleAuthenticator:
					MfaTextField.Placeholder = MfaPlaceholder;
					break;
				case MfaType.Sms:
					MfaTextField.Placeholder = SmsPlaceholder;
					break;
				case MfaType.Email:
					MfaTextField.Placeholder = EmailPlaceholder;
					break;
				// An unknown MfaType gets a generic placeholder and is reported to crash tracking
				// and the log as a NotImplementedException, without throwing.
				default:
					MfaTextField.Placeholder = "Enter Your MFA";
					Crashes.TrackError(new NotImplementedException(nameof(MfaType)));
					_logger.Error(nameof(MfaType));
					break;
			}
		}

		private void InitializeUi()
		{
			PasswordTextField.IsSecureTextField = true;
			MfaTextField.EnableOnlyDigit = true;
			UpdateButton.Enabled = false;

			// Authenticator codes are not sent by the app, so the timer view is dropped and the
			// button's top constraint is set to 12 to close the gap; SMS and email get a 30-second
			// timer instead.
			if (ViewModel.MfaType == MfaType.GoogleAuthenticator)
			{
				UpdateButtonTopConstraint.Constant = 12;
				TimerView.RemoveFromSuperview();
				return;
			}

			TimerView.InitializeTimer(TimeSpan.FromSeconds(30));
		}

		private void InitializeBindings()
		{
			var set = this.CreateBindingSet<EnterPasswordWithMfaShortcutView, EnterPasswordWithMfaShortcutViewModel>();
			// One-way, so the view model's interaction instance flows into the UpdateUiInteraction
			// setter, which subscribes the branding handler.
			set.Bind(this).For(v => v.UpdateUiInteraction).To(vm => vm.ShouldUpdateUiInteraction).OneWay();
			set.Bind(EmailTextField).For(view => view.StringValue)
				.To(vm => vm.Login);
			set.Bind(PasswordTextField).For(view => view.Text)
				.To(vm => vm.Password.Value).TwoWay();
			set.Bind(PasswordTextField).For(view => view.ErrorMessage)
				.To(vm => vm.Password.Error);
			set.Bind(PasswordTextField).For(view => view.IsErrorState)
				.To(vm => vm.Password.HasErrors);
			// The inverse converter disables the password field while IsBusy is true.
			set.Bind(PasswordTextField).For(view => view.Enabled)
				.To(vm => vm.IsBusy)
				.WithConversion<InverseBooleanConverter>();

			set.Bind(MfaTextField).For(view => view.Text)
				.To(vm => vm.Mfa.Value).TwoWay();
			set.Bind(MfaTextField).For(view => view.ErrorMessage)
				.To(vm => vm.Mfa.Error);
			set.Bind(MfaTextField).For(view => view.IsErrorState)
				.To(vm => vm.Mfa.HasErrors);
			set.Bind(MfaTextField).For(view => view.MaxLength)
				.To(vm => vm.MaxMfaCharacters);
			set.Bind(MfaTextField).For(view => view.Enabled)
				.To(vm => vm.IsCodeFieldEnabled);
			set.Bind(MfaTextField).For(view => view.LostFocusCommand)
				.To(vm => vm.MfaLostFocusCommand);
			// Pressing Enter in the MFA field runs the same UpdateCommand as the button.
			set.Bind(MfaTextField).For(view => view.EnterCommand)
				.To(vm => vm.UpdateCommand);
			
			set.Bind(UpdateButton)
				.For(b => b.Command)
				.To(vm => vm.UpdateCommand);
			// The button shows busy only when both IsBusy and IsLoginButtonEnabled are true,
			// because the values are combined with MvxAndValueCombiner.
			set.Bind(UpdateButton)
				.For(b => b.IsBusy)
				.ByCombining(
					new MvxAndValueCombiner(),
					vm => vm.IsBusy,
					vm => vm.IsLoginButtonEnabled);

			set.Apply();
		}

		/// <summary>
		/// The background colour is applied only when supplied, a null Logo falls back to the
		/// built-in main logo, and the email text turns white unless the inverted scheme is
		/// requested.
		/// </summary>
		private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
		{
			if (e.Value.BackgroundColor != null)
				BrandedBox.FillColor = NSColor.White.FromHex(e.Value.BackgroundColor);
			LogoImageView.Image = e.Value.Logo == null
				? DesignHelper.Images.MainLogo
				: e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);
			if (!e.Value.UseInvertedColorScheme)
				EmailTextField.TextColor = NSColor.White;
		}

		/// <summary>
		/// Enter in the password field moves focus to the MFA field.
		/// </summary>
		private void EnterAction()
		{
			MfaTextField.BecomeFirstResponder();
		}

		/// <summary>
		/// Reacts only to IsErrorState changes, adding 12 points below the password field while its
		/// error is shown and 0 otherwise, then relaying out.
		/// </summary>
		private void PasswordTextFieldChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(PasswordTextField.IsErrorState))
				return;
			PasswordBottomConstraint.Constant = PasswordTextField.IsErrorState ? 12 : 0;
			View.LayoutSubtreeIfNeeded();
		}

		private void CodeTextFieldChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(MfaTextField.IsErrorState))
				return;
			// Same pattern for the MFA field: 12 points above the timer while an error is shown, 0
			// otherwise.
			TimerViewTopConstraint.Constant = MfaTextField.IsErrorState ? 12 : 0;
			View.LayoutSubtreeIfNeeded();
		}

		/// <summary>
		/// Example for SMS with a centre constant of 0: the first focus starts the timer, sets the
		/// constant to -24 and requests a code. Later focuses while the timer runs do nothing, so
		/// no second code is requested until the timer stops.
		/// </summary>
		private void FocusAction()
		{
			if (ViewModel.MfaType == MfaType.GoogleAuthenticator)
			{
				ViewModel.RequestMfaCodeCommand?.Execute();
				return;
			}

			if (TimerView.IsTimerActivated)
				return;
			TimerView.StartTimer();
			TimerCenterAlignmentConstraint.Constant -= 24;

			ViewModel.RequestMfaCodeCommand?.Execute();
		}

		/// <summary>
		/// Refresh reuses the focus path, so a resend goes through only when the timer is no longer
		/// active.
		/// </summary>
		private void ResendCodeAction()
		{
			FocusAction();
		}

		/// <summary>
		/// Adds back the 24 subtracted in FocusAction, so each start/stop pair leaves the timer at
		/// its original centre position.
		/// </summary>
		private void TimerStopped()
		{
			TimerCenterAlignmentConstraint.Constant += 24;
		}

		#region Designer

		/// <summary>
		/// Outlets connected from the Modal storyboard; they are null until the view is loaded.
		/// </summary>
		[Outlet]
		private NSBox BrandedBox { get; set; }


		[Outlet]
		private NSTextField EmailTextField { get; set; }


		[Outlet]
		private NSImageView LogoImageView { get; set; }


		[Outlet]
		private CustomTextField MfaTextField { get; set; }


		[Outlet]
		private NSLayoutConstraint PasswordBottomConstraint { get; set; }


		[Outlet]
		private CustomTextField PasswordTextField { get; set; }


		[Outlet]
		private NSLayoutConstraint TimerCenterAlignmentConstraint { get; set; }


		[Outlet]
		private NSBox TimerControl { get; set; }


		[Outlet]
		private TimerView TimerView { get; set; }


		[Outlet]
		private NSLayoutConstraint TimerViewTopConstraint { get; set; }


		[Outlet]
		private FenleLioButton UpdateButton { get; set; }


		[Outlet]
		private NSLayoutConstraint UpdateButtonTopConstraint { get; set; }

		/// <summary>
		/// Disposes each outlet that is set and nulls it, so a repeated call finds nothing left to
		/// release.
		/// </summary>
		private void ReleaseDesignerOutlets()
		{
			if (EmailTextField != null)
			{
				EmailTextField.Dispose();
				EmailTextField = null;
			}


			if (MfaTextField != null)
			{
				MfaTextField.Dispose();
				MfaTextField = null;
			}


			if (PasswordBottomConstraint != null)
			{
				PasswordBottomConstraint.Dispose();
				PasswordBottomConstraint = null;
			}


			if (PasswordTextField != null)
			{
				PasswordTextField.Dispose();
				PasswordTextField = null;
			}


			if (TimerCenterAlignmentConstraint != null)
			{
				TimerCenterAlignmentConstraint.Dispose();
				TimerCenterAlignmentConstraint = null;
			}


			if (TimerControl != null)
			{
				TimerControl.Dispose();
				TimerControl = null;
			}


			if (TimerView != null)
			{
				TimerView.Dispose();
				TimerView = null;
			}


			if (TimerViewTopConstraint != null)
			{
				TimerViewTopConstraint.Dispose();
				TimerViewTopConstraint = null;
			}


			if (UpdateButton != null)
			{
				UpdateButton.Dispose();
				UpdateButton = null;
			}


			if (UpdateButtonTopConstraint != null)
			{
				UpdateButtonTopConstraint.Dispose();
				UpdateButtonTopConstraint = null;
			}

			if (BrandedBox != null)
			{
				BrandedBox.Dispose();
				BrandedBox = null;
			}

			if (LogoImageView != null)
			{
				LogoImageView.Dispose();
				LogoImageView = null;
			}
		}

		#endregion
	}
}
