using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.Login.NewPassword;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using System;

namespace Presentation.Mac.Views.Login
{
    /// <summary>
    /// Asks for a new password when the current one has expired; the old one comes from the
    /// sign-in that failed.
    /// </summary>
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboardAttribute("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(UpdatePasswordView))]
    public class UpdatePasswordView : MvvmCross.Platforms.Mac.Views.MvxViewController<UpdatePasswordViewModel>
    {
        public UpdatePasswordView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            NewPasswordTextField.IsSecureTextField = true;
            ConfirmPasswordTextField.IsSecureTextField = true;
            InitializeBindings();

            View.LayoutSubtreeIfNeeded();
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            NewPasswordTextField.BecomeFirstResponder();
        }

        void InitializeBindings()
        {
            var set = this.CreateBindingSet<UpdatePasswordView, UpdatePasswordViewModel>();

            set.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.BackCommand);

            set.Bind(NewPasswordTextField).For(view => view.Text).To(vm => vm.NewPassword.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(NewPasswordTextField).For(view => view.IsErrorState).To(vm => vm.NewPassword.HasErrors);
            set.Bind(NewPasswordTextField).For(view => view.ErrorMessage).To(vm => vm.NewPassword.Error);
            set.Bind(NewPasswordTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();

            set.Bind(ConfirmPasswordTextField).For(view => view.Text).To(vm => vm.ConfirmNewPassword.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(ConfirmPasswordTextField).For(view => view.IsErrorState).To(vm => vm.ConfirmNewPassword.HasErrors);
            set.Bind(ConfirmPasswordTextField).For(view => view.ErrorMessage).To(vm => vm.ConfirmNewPassword.Error);
            set.Bind(ConfirmPasswordTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<InverseBooleanConverter>();
            set.Bind(ConfirmPasswordTextField).For(view => view.EnterCommand).To(vm => vm.SetNewPasswordCommand);

            set.Bind(UpdateButton).For(view => view.Command).To(vm => vm.SetNewPasswordCommand);
            set.Bind(UpdateButton).For(view => view.IsBusy).To(vm => vm.IsBusy);

            set.Apply();
        }

        [Outlet]
        CustomImageButton BackImageButton { get; set; }
        [Outlet]
        NSTextField TitleLabel { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField NewPasswordTextField { get; set; }
        [Outlet]
        Controls.NewControls.TextFields.CustomTextField ConfirmPasswordTextField { get; set; }
        [Outlet]
        Controls.FenleLioButton UpdateButton { get; set; }
    }
}
