/*
 * A macOS view controller, created from the "Login" storyboard, shows a QR code for authenticator
 * setup and a field for entering the verification code. On load it first sets up the controls and
 * then binds them to ScanQrCodeViewModel. When the view appears, keyboard focus moves to the code
 * field. ReleaseDesignerOutlets disposes the storyboard-connected controls.
 */
using System;
using Application;
using CoreGraphics;
using Presentation.Core.ViewModels.Login.SetupMfa;
using MvvmCross.Platforms.Mac.Views;
using Foundation;

namespace Presentation.Mac.Views.Login
{
    using AppKit;
    using Helpers;
    using Helpers.MvvmCross;
    using MvvmCross.Binding.BindingContext;
    using Helpers.Converters;
    using Core.ViewModels;
    using Controls.NewControls.Buttons;

    /// <summary>
    /// Register exposes the class to the Objective-C runtime under its own name, so the storyboard
    /// can find and instantiate it.
    /// </summary>
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(ScanQrCodeView))]
    public class ScanQrCodeView : MvxViewController<ScanQrCodeViewModel>
    {
        #region Constructor
        /// <summary>
        /// The handle constructor is the one used when the native controller is created from the
        /// storyboard, so it only passes the handle on to the base class.
        /// </summary>
        public ScanQrCodeView(IntPtr handle) : base(handle)
        {
        }
        #endregion Constructor

        #region Outlets

        [Outlet]
        private NSProgressIndicator ActivityIndicator { get; set; }

        [Outlet]
        private CustomImageButton BackButton { get; set; }

        [Outlet]
        private Controls.NewControls.VerificationCodeView.VerificationCodeView CodeView { get; set; }

        [Outlet]
        private NSTextField DescriptionLabel { get; set; }

        [Outlet]
        private NSImageView QrCodeImageView { get; set; }

        [Outlet]
        private NSLayoutConstraint ScanQrCodeTopToViewConstraint { get; set; }

        [Outlet]
        private NSTextField StepLabel { get; set; }

        #endregion Outlets

        #region Override / Lifecycle

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Focus is set here rather than in ViewDidLoad because a view can only become first
            // responder once it is inside a window.
            CodeView.BecomeFirstResponder();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            InitializeUi();
            InitializeBindings();
        }

        #endregion Override / Lifecycle

        #region UI Initialization

        private void InitializeUi()
        {
            // The description is built from three runs at 14pt: regular text, then a bold black
            // run for the app name, then regular text again.
            DescriptionLabel.AttributedStringValue = new AttributedStringHelper().Add("Download the free ", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14f))
                                                                 .Add("FenleLio Authenticator App ", NSColor.Black, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 14f))
                                                                 .Add("or your preferred authenticator app, then scan this QR code to set up your account", DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14f))
                                                                 .Build();

            ActivityIndicator.ControlTint = NSControlTint.Blue;
            ActivityIndicator.Indeterminate = true;
            ActivityIndicator.UsesThreadedAnimation = true;
            // The spinner is indeterminate and starts right away; nothing in this view stops it.
            ActivityIndicator.StartAnimation(null);

            CodeView.Title = "Enter Verification Code";
            // The number of code cells comes from AppConstants.MfaLength, so the field matches the
            // expected code length.
            CodeView.CreateView(AppConstants.MfaLength, 44, 8);

            // In phone setup the step label is removed from the view, and the QR section's top
            // constraint is set to 32 to close the gap it leaves.
            if (ViewModel.IsPhoneSetup)
            {
                StepLabel.RemoveFromSuperview();
                ScanQrCodeTopToViewConstraint.Constant =  32;
            }
        }

        #endregion UI Initialization

        #region Bindings

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<ScanQrCodeView, ScanQrCodeViewModel>();
            set.Bind(BackButton).For(x => x.ClickCommand).To(vm => vm.BackCommand);

            // QrCode
            set.Bind(QrCodeImageView)
               .For(view => view.Image)
               .To(vm => vm.QrCodeImage)
               .WithConversion<ByteToImageConverter>();

            // Code field
            set.Bind(CodeView).For(v => v.EndEditingCommand).To(vm => vm.EndEditingCommand);
            // This binding is two-way, so typed digits flow into MfaCode.Value. The error message
            // and busy state flow only from the view model to the view.
            set.Bind(CodeView).For(v => v.Value).To(vm => vm.MfaCode.Value).TwoWay();
            set.Bind(CodeView).For(v => v.ErrorMessage).To(vm => vm.MfaCode.Error);
            set.Bind(CodeView).For(v => v.IsBusy).To(vm => vm.IsBusy);

            // None of the bindings declared above take effect until Apply is called.
            set.Apply();
        }

        #endregion Bindings

        #region Designer

        /// <summary>
        /// Each non-null outlet is disposed and then set to null, so calling this a second time
        /// does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ActivityIndicator != null)
            {
                ActivityIndicator.Dispose();
                ActivityIndicator = null;
            }

            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (CodeView != null)
            {
                CodeView.Dispose();
                CodeView = null;
            }

            if (DescriptionLabel != null)
            {
                DescriptionLabel.Dispose();
                DescriptionLabel = null;
            }

            if (QrCodeImageView != null)
            {
                QrCodeImageView.Dispose();
                QrCodeImageView = null;
            }

            if (ScanQrCodeTopToViewConstraint != null)
            {
                ScanQrCodeTopToViewConstraint.Dispose();
                ScanQrCodeTopToViewConstraint = null;
            }

            if (StepLabel != null)
            {
                StepLabel.Dispose();
                StepLabel = null;
            }
        }

        #endregion Designer
    }
}
