/*
 * Shows a modal prompt for re-entering a password. It binds the email label, a secure password
 * field and an update button to the view model, and applies branding that the view model pushes
 * through an interaction. ViewDidLoad styles the controls and then applies the bindings. The
 * interaction binding assigns UpdateUiInteraction, and that setter hooks up the branding handler.
 * ViewDidAppear makes Enter in the password field run the same update command as the button.
 */
using System;
using AppKit;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Application.Models;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.Extensions;


namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    public partial class EnterPasswordShortcutView : MvxViewController<EnterPasswordShortcutViewModel>, IShortcutViewController
    {
        private IMvxInteraction<BrandingModel> _interaction;
        public IMvxInteraction<BrandingModel> UpdateUiInteraction
        {
            get => _interaction;
            set
            {
                // Detaches the handler from the previous interaction so that rebinding does not
                // leave a stale subscription or fire the handler twice.
                if (_interaction != null)
                {
                    _interaction.Requested -= OnApplyBrandingInteractionRequested;
                }

                _interaction = value;
                _interaction.Requested += OnApplyBrandingInteractionRequested;
            }
        }

        public bool ShouldCloseAfterReopenAnyShortcutWindow
        {
            // This window is never closed when another shortcut window is reopened.
            get { return false; }
        }

        public EnterPasswordShortcutView (nint handle) : base (handle)
		{
		}

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Reassigned on every appearance. The null-conditional call means Enter does nothing
            // while the view model has no update command.
            PasswordTextField.EnterCommand = new MvxCommand(() => ViewModel.UpdatePasswordCommand?.Execute());
        }
        
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            EmailTextField.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 13);

            PasswordTextField.IsSecureTextField = true;

            // The button starts disabled before InitializeBindings attaches the update command.
            UpdateButton.Enabled = false;
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<EnterPasswordShortcutView, EnterPasswordShortcutViewModel>();

            set.Bind(this)
                .For(v => v.UpdateUiInteraction)
                .To(vm => vm.ShouldUpdateUiInteraction)
                .OneWay();

            set.Bind(EmailTextField)
                .For(v => v.StringValue)
                .To(vm => vm.Login);

            set.Bind(PasswordTextField)
                .For(v => v.Text)
                .To(vm => vm.Password.Value)
                .TwoWay();

            // The field is disabled while IsBusy is true, because the converter flips the flag.
            set.Bind(PasswordTextField)
                .For(v => v.Enabled)
                .To(vm => vm.IsBusy)
                .WithConversion(new InverseBooleanConverter());

            // The error display follows the validation state of Password, and its message comes
            // from Password.Error.
            set.Bind(PasswordTextField)
                .For(v => v.IsErrorState)
                .To(vm => vm.Password.HasErrors);

            set.Bind(PasswordTextField)
                .For(v => v.ErrorMessage)
                .To(vm => vm.Password.Error);

            set.Bind(UpdateButton)
                .For(v => v.Command)
                .To(vm => vm.UpdatePasswordCommand);

            set.Bind(UpdateButton)
                .For(v => v.IsBusy)
                .To(vm => vm.IsBusy);

            set.Apply();
		}

        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            // Without a background color, the box keeps its existing fill.
            if (e.Value.BackgroundColor != null)
            {
                this.BrandedBox.FillColor = NSColor.White
                    .FromHex(e.Value.BackgroundColor);
            }

            // A branding model with no logo falls back to the main logo.
            LogoImageView.Image = (e.Value.Logo == null)
                ? DesignHelper.Images.MainLogo
                : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);

            // Only the non-inverted scheme turns the email text white; the inverted scheme leaves
            // its current color.
            if (!e.Value.UseInvertedColorScheme)
            {
                EmailTextField.TextColor = NSColor.White;
            }
        }
    }
}
