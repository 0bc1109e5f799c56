/*
 * A macOS login screen, loaded from the "Login" storyboard, where the email field is shown but
 * disabled and only the password is entered. On load it first trims the layout using three
 * view-model flags, then binds the controls to the view model's commands, busy state and password
 * validation. While the view is visible it watches the password field's error state and moves the
 * remember-me row and login button to make room for the error message. The storyboard outlets are
 * disposed and cleared in ReleaseDesignerOutlets.
 */
using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using System;

namespace Presentation.Mac.Views.Login
{
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboardAttribute("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(LoginWithoutMfaView))]
    public class LoginWithoutMfaView : MvvmCross.Platforms.Mac.Views.MvxViewController<LoginWithoutMfaViewModel>
    {
        /// <summary>
        /// Handle constructor used when the managed wrapper is created for a native controller that
        /// the storyboard instantiated.
        /// </summary>
        public LoginWithoutMfaView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Layout trimming runs before the bindings are applied, and both read ViewModel, so
            // the view model must already be assigned here.
            InitializeUi();
            InitializeBindings();

            // Forces a layout pass so the constraint constants changed in InitializeUi take effect
            // right away.
            View.LayoutSubtreeIfNeeded();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Subscribing here and unsubscribing in ViewDidDisappear keeps exactly one handler
            // attached while the view is on screen, even if it appears more than once.
            PasswordTextField.PropertyChanged += PasswordTextFieldChanged;
            PasswordTextField.BecomeFirstResponder();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            PasswordTextField.PropertyChanged -= PasswordTextFieldChanged;
        }

        #region UI setup and bindings

        void InitializeUi()
        {
            EmailTextField.Enabled = false;
            PasswordTextField.IsSecureTextField = true;
            // Only the button's title changes; the same LoginCommand stays bound to it in either
            // case.
            if (ViewModel.NeedsSetupMfa)
            {
                LoginButton.Title = "Set Up Multi-Factor Authentication";
            }
            if (!ViewModel.NeedsShowResetPassword)
            {
                ResetPasswordButton.Hidden = true;
                // Removing the button also drops the constraints that referenced it, so the login
                // button's bottom spacing is set to 32 to close the gap.
                ResetPasswordButton.RemoveFromSuperview();
                LoginBottomConstraint.Constant = 32;
            }
            if (!ViewModel.NeedsRememberMe)
            {
                RememberMeView.RemoveFromSuperview();
                // With the remember-me row gone, the login button sits 12 points below the field
                // above it.
                LoginButtonTopConstraint.Constant = 12;
            }
        }

        void InitializeBindings()
        {
            var set = this.CreateBindingSet<LoginWithoutMfaView, LoginWithoutMfaViewModel>();

            set.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.ChangeUserCommand);

            set.Bind(LoginButton).For(view => view.Command).To(vm => vm.LoginCommand);
            set.Bind(LoginButton).For(view => view.IsBusy).To(vm => vm.IsBusy);

            set.Bind(EmailTextField).For(view => view.Text).To(vm => vm.Login);
            // TwoWay sends typed text to Password.Value, and the validation result comes back
            // through HasErrors and Error below.
            set.Bind(PasswordTextField).For(view => view.Text).To(vm => vm.Password.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(PasswordTextField).For(view => view.IsErrorState).To(vm => vm.Password.HasErrors);
            set.Bind(PasswordTextField).For(view => view.ErrorMessage).To(vm => vm.Password.Error);
            // The inverse converter disables the field while IsBusy is true, so the password can't
            // be edited during a login attempt.
            set.Bind(PasswordTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();
            // Pressing Enter in the password field runs the same LoginCommand as the login button.
            set.Bind(PasswordTextField).For(view => view.EnterCommand).To(vm => vm.LoginCommand);

            set.Bind(RememberMeView).For(view => view.IsChecked).To(vm => vm.RememberMe).TwoWay();
            set.Bind(ResetPasswordButton).To(vm => vm.ResetPasswordCommand);

            // None of the bindings above take effect until Apply is called.
            set.Apply();
        }

        [Outlet]
        CustomImageButton BackImageButton { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField EmailTextField { get; set; }
        [Outlet]
        NSLayoutConstraint LoginBottomConstraint { get; set; }
        [Outlet]
        NSLayoutConstraint LoginButtonTopConstraint { get; set; }
        [Outlet]
        Controls.FenleLioButton LoginButton { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField PasswordTextField { get; set; }
        [Outlet]
        NSButton ResetPasswordButton { get; set; }
        [Outlet]
        NSTextField TitleLabel { get; set; }
        [Outlet]
        NSLayoutConstraint RememberMeTopConstraint { get; set; }
        [Outlet]
        CustomCheckBox RememberMeView { get; set; }

        /// <summary>
        /// Each outlet is disposed and set to null, and the null checks make a repeated call do
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null)
            {
                BackImageButton.Dispose();
                BackImageButton = null;
            }

            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LoginBottomConstraint != null)
            {
                LoginBottomConstraint.Dispose();
                LoginBottomConstraint = null;
            }

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
            }

            if (PasswordTextField != null)
            {
                PasswordTextField.Dispose();
                PasswordTextField = null;
            }

            if (ResetPasswordButton != null)
            {
                ResetPasswordButton.Dispose();
                ResetPasswordButton = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (RememberMeTopConstraint != null)
            {
                RememberMeTopConstraint.Dispose();
                RememberMeTopConstraint = null;
            }

            if (RememberMeView != null)
            {
                RememberMeView.Dispose();
                RememberMeView = null;
            }

            if (LoginButtonTopConstraint != null)
            {
                LoginButtonTopConstraint.Dispose();
                LoginButtonTopConstraint = null;
            }
        }

        #endregion

        private void PasswordTextFieldChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only on IsErrorState changes, and only when the remember-me row was kept;
            // otherwise it would overwrite the 12-point spacing InitializeUi set for the removed
            // row.
            if (e.PropertyName != nameof(PasswordTextField.IsErrorState) || !ViewModel.NeedsRememberMe) return;

            // Showing an error moves the remember-me row from 0 to 12 and the login button from 48
            // to 60, so both shift 12 points down; clearing the error moves them back.
            RememberMeTopConstraint.Constant = PasswordTextField.IsErrorState ? 12 : 0;
            LoginButtonTopConstraint.Constant = PasswordTextField.IsErrorState ? 60 : 48;
            View.LayoutSubtreeIfNeeded();
        }
    }
}
