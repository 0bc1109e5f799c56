/*
 * Drives the macOS login screen loaded from the "Login" storyboard and bound to LoginViewModel
 * through MvvmCross. ViewDidLoad picks the code field's placeholder from the view model's MfaType,
 * removes optional controls and swaps their layout constraints so the remaining ones stay centred,
 * then binds fields, error states and commands. While the view is visible, handlers watch the
 * error state of the password and code fields to push layout down, and route Enter and focus
 * events to moving focus or requesting an MFA code. Event handlers are attached in ViewDidAppear
 * and detached in ViewDidDisappear, so they are paired per appearance.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Common.Enums;
using Foundation;
using Microsoft.AppCenter.Crashes;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Combiners;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Platforms.Mac.WeakSubscription;
using NLog;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Helpers.MvvmCross;
using ObjCRuntime;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(LoginView))]
    public class LoginView : MvxViewController<LoginViewModel>
    {
        /// <summary>
        /// Placeholder texts for the code field; SetupPlaceholder picks one of these three by
        /// MfaType.
        /// </summary>
        private static readonly string MfaPlaceholder = "Click here to type MFA code or get MFA Push";
        private static readonly string SmsPlaceholder = "Click here to receive and enter MFA code from phone";
        private static readonly string EmailPlaceholder = "Click here to receive and enter MFA code from email";
        /// <summary>
        /// Named after the full type name; used only when SetupPlaceholder meets an MfaType it has
        /// no case for.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(typeof(LoginView).FullName);

        #region Outlets

        [Outlet]
        private Controls.NewControls.Buttons.CustomImageButton ChangeUserButton { get; set; }

        [Outlet]
        private Controls.NewControls.TextFields.CustomTextField CodeTextField { get; set; }

        [Outlet]
        private Controls.NewControls.TextFields.CustomTextField EmailTextField { get; set; }

        [Outlet]
        private NSLayoutConstraint LoginBottomToViewConstraint { get; set; }

        [Outlet]
        private Controls.FenleLioButton LoginButton { get; set; }

        [Outlet]
        private NSLayoutConstraint LoginButtonTopConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint PasswordBottomConstraint { get; set; }

        [Outlet]
        private Controls.NewControls.TextFields.CustomTextField PasswordTextField { get; set; }

        [Outlet]
        private Controls.NewControls.Buttons.CustomCheckBox RememberMeCheckBox { get; set; }

        [Outlet]
        private NSLayoutConstraint RememberMeTopConstraint { get; set; }

        [Outlet]
        private NSButton ResetMfaButton { get; set; }

        [Outlet]
        private NSLayoutConstraint ResetMfaTrailingConstraint { get; set; }

        [Outlet]
        private NSButton ResetPasswordButton { get; set; }

        [Outlet]
        private NSLayoutConstraint ResetPasswordLeadingConstraint { get; set; }

        [Outlet]
        private Controls.NewControls.TimerView.TimerView TimerView { get; set; }

        [Outlet]
        private NSLayoutConstraint TimerViewTopConstraint { get; set; }

        [Outlet]
        private NSLayoutConstraint TimerViewTrailingConstraint { get; set; }

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ChangeUserButton != null)
            {
                ChangeUserButton.Dispose();
                ChangeUserButton = null;
            }

            if (CodeTextField != null)
            {
                CodeTextField.Dispose();
                CodeTextField = null;
            }

            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LoginBottomToViewConstraint != null)
            {
                LoginBottomToViewConstraint.Dispose();
                LoginBottomToViewConstraint = null;
            }

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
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

            if (RememberMeCheckBox != null)
            {
                RememberMeCheckBox.Dispose();
                RememberMeCheckBox = null;
            }

            if (RememberMeTopConstraint != null)
            {
                RememberMeTopConstraint.Dispose();
                RememberMeTopConstraint = null;
            }

            if (ResetMfaButton != null)
            {
                ResetMfaButton.Dispose();
                ResetMfaButton = null;
            }

            if (ResetMfaTrailingConstraint != null)
            {
                ResetMfaTrailingConstraint.Dispose();
                ResetMfaTrailingConstraint = null;
            }

            if (ResetPasswordButton != null)
            {
                ResetPasswordButton.Dispose();
                ResetPasswordButton = null;
            }

            if (ResetPasswordLeadingConstraint != null)
            {
                ResetPasswordLeadingConstraint.Dispose();
                ResetPasswordLeadingConstraint = null;
            }

            if (TimerView != null)
            {
                TimerView.Dispose();
                TimerView = null;
            }

            if (LoginButtonTopConstraint != null)
            {
                LoginButtonTopConstraint.Dispose();
                LoginButtonTopConstraint = null;
            }

            if (TimerViewTrailingConstraint != null)
            {
                TimerViewTrailingConstraint.Dispose();
                TimerViewTrailingConstraint = null;
            }

            if (TimerViewTopConstraint != null)
            {
                TimerViewTopConstraint.Dispose();
                TimerViewTopConstraint = null;
            }
        }

        #endregion

        /// <summary>
        /// Handle constructor used when the controller is created from the storyboard.
        /// </summary>
        public LoginView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Runs on every appearance, so subscriptions here are matched by the removals in
        /// ViewDidDisappear to keep handlers from stacking; the command properties are simply
        /// replaced each time.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            PasswordTextField.PropertyChanged += PasswordTextFieldChanged;
            // Enter in the password field only moves focus to the code field; Enter in the code
            // field is bound to LoginCommand in InitializeBindings.
            PasswordTextField.EnterCommand = new MvxCommand(EnterAction);

            CodeTextField.PropertyChanged += CodeTextFieldChanged;
            // Focusing the code field is what triggers an MFA code request, see FocusAction.
            CodeTextField.FocusCommand = new MvxCommand(FocusAction);

            // The timer's refresh button goes through the same request path as focusing the code
            // field.
            TimerView.RefreshCommand = new MvxCommand(ResendCodeAction);

            // ViewDidLoad has already applied the bindings, so this overrides the value bound from
            // IsCodeFieldEnabled until the view model next reports a change to it.
            CodeTextField.Enabled = !string.IsNullOrWhiteSpace(PasswordTextField.Text);

            PasswordTextField.BecomeFirstResponder();
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            PasswordTextField.PropertyChanged -= PasswordTextFieldChanged;
            CodeTextField.PropertyChanged -= CodeTextFieldChanged;
        }

        /// <summary>
        /// Order matters: the placeholder and UI setup read view model flags and remove views, and
        /// the bindings then target only the controls that remain; the final layout pass applies
        /// the constraint edits at once.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            SetupPlaceholder();

            InitializeUi();
            InitializeBindings();

            View.LayoutSubtreeIfNeeded();
        }

        private void SetupPlaceholder()
        {
            // Example: MfaType.Sms gives the phone text, Email the email text, Mfa the push text.
            switch (ViewModel.MfaType)
            {
                case MfaType.Sms:
                    CodeTextField.Placeholder = SmsPlaceholder;
                    break;
                case MfaType.Email:
                    CodeTextField.Placeholder = EmailPlaceholder;
                    break;
                case MfaType.Mfa:
                    CodeTextField.Placeholder = MfaPlaceholder;
                    break;
                // Any other MfaType value gets a generic placeholder and is reported to App Center
                // and the log, but the screen still loads.
                default:
                    CodeTextField.Placeholder = "Enter Your MFA";
                    Crashes.TrackError(new NotImplementedException(nameof(ViewModel.MfaType)));
                    _logger.Error(nameof(ViewModel.MfaType));
                    break;
            }
        }

        #region UI Intitialization

        /// <summary>
        /// The email field only shows the bound Login value, the password is masked, and the code
        /// field accepts digits only.
        /// </summary>
        private void InitializeUi()
        {
            EmailTextField.Enabled = false;
            PasswordTextField.IsSecureTextField = true;
            CodeTextField.EnableOnlyDigit = true;
            LoginButton.Enabled = false;

            ConfigureRememberMeAndResendCode();
            ConfigureResetMfaAndPassword();
        }


        /// <summary>
        /// Four cases by MfaType and NeedsRememberMe: Mfa without remember-me removes both checkbox
        /// and timer and pulls the login button up to 12; Mfa with remember-me removes the timer
        /// and keeps the checkbox; other types with remember-me keep both with the timer button on
        /// the right; other types without remember-me remove the checkbox and centre the timer.
        /// </summary>
        private void ConfigureRememberMeAndResendCode()
        {
            if (ViewModel.MfaType == MfaType.Mfa && !ViewModel.NeedsRememberMe)
            {
                TimerView.RemoveFromSuperview();
                RememberMeCheckBox.RemoveFromSuperview();
                // With nothing between the code field and the login button, only 12 points of
                // spacing are left; CodeTextFieldChanged leaves this value alone in this case.
                LoginButtonTopConstraint.Constant = 12;
                return;

            }

            if (ViewModel.MfaType == MfaType.Mfa)
            {
                TimerView.RemoveFromSuperview();
            }

            if (ViewModel.NeedsRememberMe)
            {
                // 30-second countdown before the code can be requested again; FocusAction ignores
                // focus while it runs.
                TimerView.InitializeTimer(TimeSpan.FromSeconds(30)).MoveButtonToRight();
                return;
            }

            RememberMeCheckBox.RemoveFromSuperview();
            TimerView.InitializeTimer(TimeSpan.FromSeconds(30)).MoveButtonToCenter();

            // The trailing constraint is removed first so it does not conflict with the centre-X
            // constraint added next.
            TimerView.Superview.RemoveConstraint(TimerViewTrailingConstraint);

            //needs when remove checkbox from view. if not - timerView x align to center. if remove leading margin from checkbox - cross
            TimerView.Superview.AddConstraint(NSLayoutConstraint.Create(TimerView,
                                                                        NSLayoutAttribute.CenterX,
                                                                        NSLayoutRelation.Equal,
                                                                        TimerView.Superview,
                                                                        NSLayoutAttribute.CenterX,
                                                                        1f,
                                                                        0f));
        }

        /// <summary>
        /// If at least one reset button is shown, the other is removed and the survivor is centred;
        /// if neither is shown, both are removed and the login area is pulled down.
        /// </summary>
        private void ConfigureResetMfaAndPassword()
        {
            if (ViewModel.NeedsShowForgotPasswordButton || ViewModel.IsResetMfaAvailable)
            {
                // Only the reset password button stays, so its leading constraint is swapped for a
                // centre-X one.
                if (!ViewModel.IsResetMfaAvailable)
                {
                    ResetMfaButton.RemoveFromSuperview();

                    ResetPasswordButton.Superview.RemoveConstraint(ResetPasswordLeadingConstraint);

                    //needs when remove resetMfa button from view. if not - resetPass button x align to leading. remove leading margin from button - cross
                    ResetPasswordButton.Superview.AddConstraint(NSLayoutConstraint.Create(ResetPasswordButton,
                                                                                          NSLayoutAttribute.CenterX,
                                                                                          NSLayoutRelation.Equal,
                                                                                          ResetPasswordButton.Superview,
                                                                                          NSLayoutAttribute.CenterX,
                                                                                          1f,
                                                                                          0f));
                }

                // Only the reset MFA button stays, so its trailing constraint is swapped for a
                // centre-X one.
                if (!ViewModel.NeedsShowForgotPasswordButton)
                {
                    ResetPasswordButton.RemoveFromSuperview();

                    ResetMfaButton.Superview.RemoveConstraint(ResetMfaTrailingConstraint);

                    //needs when remove resetPass button from view. if not - resetMFA button x align to trailing. remove trailing margin from button - cross
                    ResetMfaButton.Superview.AddConstraint(NSLayoutConstraint.Create(ResetMfaButton,
                                                                                     NSLayoutAttribute.CenterX,
                                                                                     NSLayoutRelation.Equal,
                                                                                     ResetMfaButton.Superview,
                                                                                     NSLayoutAttribute.CenterX,
                                                                                     1f,
                                                                                     0f));
                }
                // Skips the removal of both buttons below.
                return;
            }

            ResetPasswordButton.RemoveFromSuperview();
            ResetMfaButton.RemoveFromSuperview();
            // Subtracts from the storyboard value rather than setting it, so the 32 points are
            // given up only once per call.
            LoginBottomToViewConstraint.Constant -= 32;
        }

        #endregion

        #region Bindings

        /// <summary>
        /// One binding set for all controls; nothing is live until Apply at the end.
        /// </summary>
        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<LoginView, LoginViewModel>();

            //Clicks
            set.Bind(ChangeUserButton).For(v => v.ClickCommand).To(vm => vm.ChangeUserCommand);

            //Texts
            set.Bind(EmailTextField).For(v => v.Text).To(vm => vm.Login);
            // Password and Mfa are objects carrying Value, Error and HasErrors; the text is bound
            // two-way to Value.
            set.Bind(PasswordTextField).For(v => v.Text).To(vm => vm.Password.Value).TwoWay();
            set.Bind(CodeTextField).For(v => v.Text).To(vm => vm.Mfa.Value).TwoWay();
            set.Bind(RememberMeCheckBox).For(v => v.IsChecked).To(vm => vm.RememberMe).TwoWay();

            //ErrorMessage
            set.Bind(PasswordTextField).For(v => v.ErrorMessage).To(vm => vm.Password.Error);
            // IsErrorState changes raise PropertyChanged on the field, which
            // PasswordTextFieldChanged and CodeTextFieldChanged use to move the layout.
            set.Bind(PasswordTextField).For(v => v.IsErrorState).To(vm => vm.Password.HasErrors);
            set.Bind(CodeTextField).For(v => v.ErrorMessage).To(vm => vm.Mfa.Error);
            set.Bind(CodeTextField).For(v => v.IsErrorState).To(vm => vm.Mfa.HasErrors);

            // The password field is disabled while the view model is busy, via the inverse
            // converter.
            set.Bind(PasswordTextField).For(v => v.Enabled).To(vm => vm.IsBusy).WithConversion<Helpers.Converters.InverseBooleanConverter>();

            //MFA remember me
            set.Bind(CodeTextField).For(v => v.MaxLength).To(vm => vm.MaxMfaCharacters);
            // After this binding, the code field's enabled state comes from the view model, apart
            // from the override in ViewDidAppear.
            set.Bind(CodeTextField).For(v => v.Enabled).To(vm => vm.IsCodeFieldEnabled);

            set.Bind(CodeTextField).For(v => v.LostFocusCommand).To(vm => vm.MfaLostFocusCommand);
            // Enter in the code field submits the login.
            set.Bind(CodeTextField).For(v => v.EnterCommand).To(vm => vm.LoginCommand);

            //Commands
            set.Bind(LoginButton).For(v => v.Command).To(vm => vm.LoginCommand);


            // The MvxAndValueCombiner sets IsBusy on the button only when both IsBusy and
            // IsLoginButtonEnabled are true.
            set.Bind(LoginButton).For(v => v.IsBusy).ByCombining(new MvxAndValueCombiner(),
                                              vm => vm.IsBusy,
                                              vm => vm.IsLoginButtonEnabled);

            // Bound without For, so the button's default binding target is used.
            set.Bind(ResetMfaButton).To(vm => vm.ResetMfaCommand);
            set.Bind(ResetPasswordButton).To(vm => vm.ResetPasswordCommand);


            set.Apply();
        }

        private void EnterAction()
        {
            CodeTextField.BecomeFirstResponder();
        }

        /// <summary>
        /// Reacts only to IsErrorState; 12 points make room for the error message under the
        /// password field, and 0 removes it.
        /// </summary>
        private void PasswordTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PasswordTextField.IsErrorState))
                return;

            PasswordBottomConstraint.Constant = PasswordTextField.IsErrorState ? 12 : 0;
            View.LayoutSubtreeIfNeeded();
        }

        /// <summary>
        /// When the code field shows an error, the checkbox and timer move down 12 points to leave
        /// space for the message.
        /// </summary>
        private void CodeTextFieldChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(CodeTextField.IsErrorState))
                return;

            RememberMeTopConstraint.Constant = CodeTextField.IsErrorState ? 12 : 0;
            TimerViewTopConstraint.Constant = CodeTextField.IsErrorState ? 12 : 0;

            // This is the reverse of the first case in ConfigureRememberMeAndResendCode, so the
            // fixed 12-point spacing set there for Mfa without remember-me is kept.
            if (ViewModel.MfaType != MfaType.Mfa || ViewModel.NeedsRememberMe)
                LoginButtonTopConstraint.Constant = CodeTextField.IsErrorState ? 60 : 48;

            View.LayoutSubtreeIfNeeded();
        }

        /// <summary>
        /// For push MFA every focus requests a code; for SMS and email the first focus starts the
        /// 30-second timer and requests a code, and later focus does nothing while the timer runs.
        /// </summary>
        private void FocusAction()
        {
            if (ViewModel.MfaType == MfaType.Mfa)
            {
                // The null-conditional call skips the request if the view model has no command.
                ViewModel.RequestMfaCodeCommand?.Execute();
                return;
            }

            if (TimerView.IsTimerActivated)
                return;

            // The timer starts before the request, so a second focus arriving during the request
            // already sees the timer running.
            TimerView.StartTimer();
            ViewModel.RequestMfaCodeCommand?.Execute();
        }
        
        /// <summary>
        /// A resend from the timer goes through the same checks as focusing the code field.
        /// </summary>
        private void ResendCodeAction()
        {
            FocusAction();
        }

        #endregion
    }
}
