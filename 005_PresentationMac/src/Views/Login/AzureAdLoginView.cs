/*
 * A macOS view controller loaded from the "Login" storyboard shows the sign-in email read-only,
 * with a back button and a styled sign-in button, all wired to AzureAdLoginViewModel through
 * MvvmCross bindings. ViewDidLoad styles the outlets first and then binds them. The email text
 * comes from the view model's Login, the back button runs ChangeUserCommand, and the sign-in
 * button runs LoginCommand and follows IsBusy.
 */
using System;
using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(AzureAdLoginView))]
    public class AzureAdLoginView : MvxViewController<AzureAdLoginViewModel>
    {
        /// <summary>
        /// Handle constructor that the native runtime uses when it creates the controller from the
        /// storyboard.
        /// </summary>
        public AzureAdLoginView(IntPtr handle) : base(handle)
        {
        }

        [Outlet]
        private CustomImageButton BackImageButton { get; set; }

        [Outlet]
        private CustomTextField EmailTextField { get; set; }

        [Outlet]
        private FenleLioButton LoginButton { get; set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Both steps dereference the outlets, so they run only after base.ViewDidLoad, once
            // the storyboard has connected them.
            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            // Disabled so the user cannot edit the bound Login value.
            EmailTextField.Enabled = false;

            LoginButton.Alignment = NSTextAlignment.Center;
            LoginButton.ImageWithMask = false;
            // The chained assignment sets both width and height to 24.
            LoginButton.ImageWidth = LoginButton.ImageHeight = 24;
            LoginButton.Image = DesignHelper.Images.Microsoft;
            LoginButton.BorderCorner = 0;
            LoginButton.BorderWidth = 1;
            LoginButton.BorderColor = NSColor.FromRgba(0.616f, 0.647f, 0.686f, 1f);
            LoginButton.BackgroundColor = NSColor.Clear;
            LoginButton.ForegroundColor = DesignHelper.Colors.DarkText;
            // A single colour is shared by the pressed and disabled backgrounds and borders, and
            // the hovered border below reuses the same values.
            LoginButton.PressedBackgroundColor = LoginButton.PressedBorderColor = LoginButton.DisabledBorderColor =
                LoginButton.DisabledBackgroundColor = NSColor.FromRgba(0.267f, 0.475f, 0.698f, 1f);
            LoginButton.PressedForegroundColor = DesignHelper.Colors.White;
            LoginButton.HoveredBackgroundColor = NSColor.Clear;
            LoginButton.HoveredBorderColor = NSColor.FromRgba(0.267f, 0.475f, 0.698f, 1f);
        }

        private void InitializeBindings()
        {
            var setBinding = CreateBindingSet();

            setBinding.Bind(EmailTextField)
                .For(view => view.Text)
                .To(vm => vm.Login);

            setBinding.Bind(BackImageButton)
                .For(view => view.ClickCommand)
                .To(vm => vm.ChangeUserCommand);

            setBinding.Bind(LoginButton)
                .For(view => view.Command)
                .To(vm => vm.LoginCommand);

            setBinding.Bind(LoginButton)
                .For(view => view.IsBusy)
                .To(vm => vm.IsBusy);

            // None of the bindings above take effect until Apply is called.
            setBinding.Apply();
        }

        /// <summary>
        /// Disposes each connected outlet and nulls its reference, so the null checks make a second
        /// call do nothing.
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

            if (LoginButton != null)
            {
                LoginButton.Dispose();
                LoginButton = null;
            }
        }
    }
}
