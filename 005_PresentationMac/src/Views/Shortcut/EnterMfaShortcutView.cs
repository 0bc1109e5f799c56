/*
 * Drives the modal that asks for an MFA code before a shortcut opens. ViewDidLoad uses
 * ViewModel.MfaType to choose the placeholder and description, sets up the code field and the
 * resend timer, and binds busy state, branding, login and the code field to the view model. After
 * the view appears, focusing the field or pressing refresh starts a 30-second timer and asks the
 * view model to send a code. IsBusyState, fed by the IsBusy binding, adds or removes a rotating
 * loader layer. Property changes on the code field move layout constraints for the disabled and
 * error states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Application;
using Application.Models;
using AppKit;
using Common.Enums;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using NLog;
using ObjCRuntime;
using Presentation.Core.ViewModels;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Controls.NewControls.TimerView;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.Extensions;
using Logger = NLog.Logger;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register("EnterMfaShortcutView")]
    public partial class EnterMfaShortcutView : MvxViewController<EnterMfaShortcutViewModel>, INotifyPropertyChanged, IShortcutViewController
    {
        #region Dependencies

        private readonly Logger _logger = LogManager.GetLogger(typeof(EnterMfaShortcutView).FullName);

        #endregion

        #region Variables

        private static readonly string MfaPlaceholder = "Click here to type MFA code";
        private static readonly string SmsPlaceholder = "Click here to receive and enter MFA code from phone";
        private static readonly string EmailPlaceholder = "Click here to receive and enter MFA code from email";

        private static readonly string DescriptionAuth = "Your company requires you to use MFA code to open Shortcut. " +
                                                         "Please enter the 6-digit code from your authenticator";

        private static readonly string DescriptionPhone = "Your company requires you to use MFA code to open Shortcut. " +
                                                          "Please enter the 6-digit code from your phone";

        private static readonly string DescriptionEmail = "Your company requires you to use MFA code to open Shortcut. " +
                                                          "Please enter the 6-digit code from your email";

        private CAShapeLayer _loaderLayer;
        private CABasicAnimation _loaderAnimation;
        private bool _isBusyState;

        /// <summary>
        /// Hides the inherited member. The setter detaches the handler from the previous
        /// interaction before attaching it to the new one, so only the current interaction applies
        /// branding.
        /// </summary>
        private new IMvxInteraction<BrandingModel> _interaction;
        public new IMvxInteraction<BrandingModel> UpdateUiInteraction
        {
            get => _interaction;
            set
            {
                if (_interaction != null)
                    _interaction.Requested -= OnApplyBrandingInteractionRequested;

                _interaction = value;
                _interaction.Requested += OnApplyBrandingInteractionRequested;
            }
        }

        public bool IsBusyState
        {
            get => _isBusyState;
            // The loader is shown or hidden on every set, even when the value is unchanged.
            // SetField raises PropertyChanged only when the value actually changes.
            set
            {
                if (value)
                    ShowLoader();
                else
                    HideLoader();

                SetField(ref _isBusyState, value);
            }
        }

        #endregion

        public bool ShouldCloseAfterReopenAnyShortcutWindow => false;
        private const string DESCRIPTION = "Your company requires you to use MFA code to open Shortcut. Please enter the 6-digit code from your ";

        #region Constructors

        public EnterMfaShortcutView(IntPtr handle) : base(handle)
        {
        }

        #endregion

        #region Lifecycle

        /// <summary>
        /// Commands are reassigned on each appearance. The PropertyChanged subscription made here
        /// is removed in ViewDidDisappear, so showing the view again does not attach the handler
        /// twice.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            
            MfaTextField.PropertyChanged += CodeTextFieldChanged;

            MfaTextField.FocusCommand = new MvxCommand(FocusAction);
            TimerView.RefreshCommand = new MvxCommand(ResendCodeAction);
            TimerView.TimerStoppedCommand = new MvxCommand(TimerStopped);
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            MfaTextField.PropertyChanged -= CodeTextFieldChanged;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Placeholder and UI setup read ViewModel.MfaType before the bindings are applied.
            // InitializeUi may remove TimerView, so it must run before anything uses the timer.
            SetupPlaceholder();
            InitializeUi();
            InitializeBindings();

            View.LayoutSubtreeIfNeeded();
        }

        #endregion

        #region Private Methods

        private void SetupPlaceholder()
        {
            switch (ViewModel.MfaType)
            {
                case MfaType.GoogleAuthenticator:
                    MfaTextField.Placeholder = MfaPlaceholder;
                    DescriptionTextField.StringValue = DescriptionAuth;
                    break;
                case MfaType.Sms:
                    MfaTextField.Placeholder = SmsPlaceholder;
                    DescriptionTextField.StringValue = DescriptionPhone;
                    break;
                case MfaType.Email:
                    MfaTextField.Placeholder = EmailPlaceholder;
                    DescriptionTextField.StringValue = DescriptionEmail;
                    break;
                // An unknown MfaType gets a generic placeholder and keeps the storyboard
                // description. The case is reported to App Center Crashes and to the log.
                default:
                    MfaTextField.Placeholder = "Enter Your MFA";

                    Crashes.TrackError(new NotImplementedException(nameof(ViewModel.MfaType)));
                    _logger.Error(nameof(ViewModel.MfaType));

                    break;
            }
        }

        private void InitializeUi()
        {
            MfaTextField.MaxLength = AppConstants.MfaLength;
            MfaTextField.EnableOnlyDigit = true;

            // Authenticator codes are never sent by the app, so the timer is removed. The bottom
            // constraint is set to 12 to close the gap it leaves.
            if (ViewModel.MfaType == MfaType.GoogleAuthenticator)
            {
                BottomMfaFieldConstraint.Constant = 12;
                TimerView.RemoveFromSuperview();
            }
            else
            {
                // Other MFA types use a 30-second resend timer.
                TimerView.InitializeTimer(TimeSpan.FromSeconds(30));
            }
        }

        private void InitializeBindings()
        {
            var bindingSet = CreateBindingSet();

            bindingSet.Bind(this).For(view => view.IsBusyState).To(vm => vm.IsBusy);

            bindingSet.Bind(this).For(view => view.UpdateUiInteraction).To(vm => vm.ShouldUpdateUiInteraction).OneWay();

            bindingSet.Bind(EmailTextField).For(view => view.StringValue).To(vm => vm.Login);

            bindingSet.Bind(MfaTextField).For(view => view.Text).To(vm => vm.Mfa.Value).TwoWay();
            bindingSet.Bind(MfaTextField).For(view => view.ErrorMessage).To(vm => vm.Mfa.Error);
            bindingSet.Bind(MfaTextField).For(view => view.IsErrorState).To(vm => vm.Mfa.HasErrors);
            // The field is disabled while the view model is busy. Each toggle of Enabled reaches
            // CodeTextFieldChanged, which adjusts the trailing constraint.
            bindingSet.Bind(MfaTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();

            bindingSet.Apply();
        }

        /// <summary>
        /// BackgroundColor is applied only when present. A missing logo falls back to the main
        /// logo. Email text turns white unless the inverted colour scheme is requested.
        /// </summary>
        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            if (e.Value.BackgroundColor != null)
                BrandedBox.FillColor = NSColor.White.FromHex(e.Value.BackgroundColor);
            LogoImageView.Image = e.Value.Logo == null ? DesignHelper.Images.MainLogo : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);
            if (!e.Value.UseInvertedColorScheme)
                EmailTextField.TextColor = NSColor.White;
        }

        private void CodeTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MfaTextField.Enabled):
                    // A disabled field gets a trailing gap of 48 points instead of 32, which is 16
                    // points more room on its right.
                    MfaTrailingToSuperview.Constant = MfaTextField.Enabled ? 32 : 48;
                    MfaTextField.LayoutSubtreeIfNeeded();
                    break;
                case nameof(MfaTextField.IsErrorState):
                    // While the field shows an error, the timer control sits 12 points lower. It
                    // returns to 0 once the error clears.
                    TimerControlTopConstraint.Constant = MfaTextField.IsErrorState ? 12 : 0;
                    View.LayoutSubtreeIfNeeded();
                    break;
            }
        }

        #region Methods implementation

        /// <summary>
        /// Focusing the field sends a code at most once per timer cycle. Nothing happens for
        /// authenticator codes, whose TimerView was removed in InitializeUi, or while the timer is
        /// still running.
        /// </summary>
        private void FocusAction()
        {
            if (ViewModel.MfaType == MfaType.GoogleAuthenticator)
                return;

            if (TimerView.IsTimerActivated)
                return;

            ResendCodeAction();
        }

        private void ResendCodeAction()
        {
            TimerView.StartTimer();
            // Starting the timer shifts the centre constraint left by 24, and TimerStopped adds 24
            // back. Each start must be matched by one stop for the constraint to return to its
            // value, for example 0 → -24 → 0.
            TimerCenterAlignmentConstraint.Constant -= 24;
            // If RequestMfaCodeCommand is null, no request is made, but the timer has already
            // started.
            ViewModel.RequestMfaCodeCommand?.Execute();
        }

        private void TimerStopped()
        {
            TimerCenterAlignmentConstraint.Constant += 24;
        }

        #endregion

        #region LoaderData

        private void CreateLayerAndAnimation()
        {
            // The layer and animation are built on first use and reused on every later ShowLoader
            // call.
            if (_loaderLayer != null && _loaderAnimation != null)
                return;

            _loaderLayer = new CAShapeLayer();
            // The frame is a square whose side equals LoaderView's width, so the loading image is
            // drawn square.
            var loadingFrame = new CGRect(0, 0, LoaderView.Frame.Width, LoaderView.Frame.Width);
            var loadingContents = NewImages.Loading.AsCGImage(ref loadingFrame, null, null);

            _loaderLayer.Frame = loadingFrame;
            _loaderLayer.Contents = loadingContents;

            _loaderAnimation = CABasicAnimation.FromKeyPath("transform.rotation.z");
            _loaderAnimation.SetFrom(NSNumber.FromFloat(0.0f));
            // The animation rotates from 0 to -2π, one full turn every 1.0 second, and repeats
            // without end until it is removed.
            _loaderAnimation.SetTo(NSNumber.FromDouble(-2 * Math.PI));
            _loaderAnimation.Duration = 1.0;
            _loaderAnimation.RepeatCount = float.PositiveInfinity;
        }

        #endregion

        private void ShowLoader()
        {
            CreateLayerAndAnimation();
            LoaderView.Layer.AddSublayer(_loaderLayer);
            // The animation key is the string "LoaderView". HideLoader removes the animation by
            // the same key.
            _loaderLayer.AddAnimation(_loaderAnimation, nameof(LoaderView));
        }

        private void HideLoader()
        {
            // The null-conditional calls make hiding before any ShowLoader a no-op.
            _loaderLayer?.RemoveAnimation(nameof(LoaderView));
            _loaderLayer?.RemoveFromSuperLayer();
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// SetField returns false and raises nothing when the new value equals the stored one under
        /// the default comparer. Otherwise it stores the value and notifies using the caller's
        /// property name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion
    }
}
