using System;
using Foundation;
using MvvmCross.Binding.BindingContext;
using Presentation.Core.ViewModels.Login;

namespace Presentation.Mac.Views.Login
{
    [MvvmCross.Platforms.Mac.Views.MvxFromStoryboard("Modal")]
	[MvvmCross.Platforms.Mac.Presenters.Attributes.MvxWindowPresentation("ModalWindow", "Modal", Width = 480)]
	[Register ("ModalLoginView")]
	public class ModalLoginView : MvvmCross.Platforms.Mac.Views.MvxViewController<ModalLoginViewModel>
    {
        public ModalLoginView (nint handle) : base (handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeBindings();
        }

        private void InitializeBindings()
        {
        	var set = this.CreateBindingSet<ModalLoginView, ModalLoginViewModel>();
			set.Bind(EmailTextField).For(view => view.Text).To(vm => vm.Login.Value).Mode(MvvmCross.Binding.MvxBindingMode.TwoWay);
            set.Bind(EmailTextField).For(view => view.ErrorMessage).To(vm => vm.Login.Error);
            set.Bind(EmailTextField).For(view => view.IsErrorState).To(vm => vm.Login.HasErrors);
			set.Bind(EmailTextField).For(view => view.Enabled).To(vm => vm.IsBusy).WithConversion<Helpers.Converters.InverseBooleanConverter>();
			set.Bind(EmailTextField).For(view => view.EnterCommand).To(vm => vm.LoginCommand);
            set.Bind(LoginButton).For(v => v.Command).To(vm => vm.LoginCommand);
			set.Bind(LoginButton).For(v => v.IsBusy).To(vm => vm.IsBusy);

			set.Apply();
        }

        [Outlet]
        private Controls.NewControls.TextFields.CustomTextField EmailTextField { get; set; }

        [Outlet]
        private Controls.FenleLioButton LoginButton { get; set; }

        [Outlet]
        private AppKit.NSTextField TitleLabel { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }
        }
    }
}
