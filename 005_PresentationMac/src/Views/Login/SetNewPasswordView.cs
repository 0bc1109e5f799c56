/*
 * Storyboard view controller with two secure password fields, a back button and a submit button.
 * All are bound in ViewDidLoad to the view model. Each password field follows a field object's
 * Value, HasErrors and Error, and is disabled while the view model is busy. Focus goes to the
 * first field once the view is on screen.
 */
using System;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.Login.NewPassword;
using Presentation.Core.ViewModels.Parameters;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    /// <summary>
    /// Asks for the new password: in the reset flow once the user's identity is confirmed, and
    /// when the current password has expired (both view models share their base).
    /// </summary>
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboardAttribute("Login")]
    [Region("LOGIN_REGION")]
    public partial class SetNewPasswordView : MvvmCross.Platforms.Mac.Views.MvxViewController<BaseNewPasswordViewModel<UpdatePasswordNavParam>>
    {
        public SetNewPasswordView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Both fields are switched to secure entry before the bindings are applied.
            NewPasswordTextField.IsSecureTextField = true;
            ConfirmPasswordTextField.IsSecureTextField = true;
            InitializeBindings();

            // Forces layout now, so the fields are sized before the view is shown.
            View.LayoutSubtreeIfNeeded();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Done in ViewDidAppear rather than ViewDidLoad, because the field needs to be in a
            // window to take first responder.
            NewPasswordTextField.BecomeFirstResponder();
        }

        void InitializeBindings()
        {
            var set = this.CreateBindingSet<SetNewPasswordView, BaseNewPasswordViewModel<UpdatePasswordNavParam>>();

            set.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.BackCommand);

            // TwoWay keeps the typed text and the view model's value in step in both directions.
            set.Bind(NewPasswordTextField).For(view => view.Text).To(vm => vm.NewPassword.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(NewPasswordTextField).For(view => view.IsErrorState).To(vm => vm.NewPassword.HasErrors);
            set.Bind(NewPasswordTextField).For(view => view.ErrorMessage).To(vm => vm.NewPassword.Error);
            // InverseBooleanConverter turns IsBusy true into Enabled false, locking input during a
            // request.
            set.Bind(NewPasswordTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();

            set.Bind(ConfirmPasswordTextField).For(view => view.Text).To(vm => vm.ConfirmNewPassword.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(ConfirmPasswordTextField).For(view => view.IsErrorState).To(vm => vm.ConfirmNewPassword.HasErrors);
            set.Bind(ConfirmPasswordTextField).For(view => view.ErrorMessage).To(vm => vm.ConfirmNewPassword.Error);
            set.Bind(ConfirmPasswordTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();
            // Pressing Enter in the confirm field runs the same command as the Set Password
            // button.
            set.Bind(ConfirmPasswordTextField).For(view => view.EnterCommand).To(vm => vm.SetNewPasswordCommand);

            set.Bind(SetPasswordButton).For(view => view.Command).To(vm => vm.SetNewPasswordCommand);
            set.Bind(SetPasswordButton).For(view => view.IsBusy).To(vm => vm.IsBusy);

            // No binding takes effect until Apply runs.
            set.Apply();
        }
    }
}
