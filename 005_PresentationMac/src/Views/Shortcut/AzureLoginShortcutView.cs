/*
 * Shows a modal Azure AD sign-in prompt. On load it fills in fixed description text and styles the
 * login button, then binds the email field, the button's command and busy state, and a branding
 * interaction to the view model. When the view model raises that interaction, the handler may
 * recolour the branded box, swaps the logo and may turn the email text white. The description
 * wording is chosen once from an application-wide flag.
 */
using AppKit;
using Application.Context;
using Application.Models;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using System;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register("AzureLoginShortcutView")]
    public partial class AzureLoginShortcutView : MvxViewController<AzureLoginShortcutViewModel>, IShortcutViewController
    {
        private IMvxInteraction<BrandingModel> _interaction;

        public IMvxInteraction<BrandingModel> UpdateUiInteraction
        {
            get => _interaction;
            // Detaches the handler from the previous interaction before attaching it to the new
            // one, so rebinding never leaves the branding handler subscribed twice.
            set
            {
                if (_interaction != null)
                {
                    _interaction.Requested -= OnApplyBrandingInteractionRequested;
                }

                _interaction = value;
                _interaction.Requested += OnApplyBrandingInteractionRequested;
            }
        }
        /// <summary>
        /// Static and read-only, so the flag is read once when the class is initialized and a later
        /// change to IsAzureAdStaySignedInEnabled does not alter the text.
        /// </summary>
        private static readonly string DescriptionText = ApplicationContext.Instance.IsAzureAdStaySignedInEnabled ? 
            "For security reasons, this shortcut has expired.\nPlease enter your credentials to update it" : 
            "For security reasons, please enter your credentials to open\nShortcut";

        public AzureLoginShortcutView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            InitializeUi();
            
            InitializeBindings();
        }

        private void InitializeUi()
        {
            DescriptionTextField.StringValue = DescriptionText;
            DescriptionTextField.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 16);

            AzureLoginButton.Alignment = NSTextAlignment.Center;
            AzureLoginButton.ImageWithMask = false;
            AzureLoginButton.ImageWidth = AzureLoginButton.ImageHeight = 24;
            AzureLoginButton.Image = DesignHelper.Images.Microsoft;
            AzureLoginButton.BorderCorner = 0;
            AzureLoginButton.BorderWidth = 1;
            AzureLoginButton.BorderColor = NSColor.FromRgba(0.616f, 0.647f, 0.686f, 1f);
            AzureLoginButton.BackgroundColor = NSColor.Clear;
            AzureLoginButton.ForegroundColor = DesignHelper.Colors.DarkText;
            // Disabled and pressed states share one blue fill and border, with white text when
            // pressed; hovering keeps the clear fill but takes the same blue border.
            AzureLoginButton.DisabledBorderColor = AzureLoginButton.DisabledBackgroundColor = AzureLoginButton.PressedBorderColor = AzureLoginButton.PressedBackgroundColor =
                NSColor.FromRgba(0.267f, 0.475f, 0.698f, 1f);
            AzureLoginButton.PressedForegroundColor = DesignHelper.Colors.White;
            AzureLoginButton.HoveredBackgroundColor = NSColor.Clear;
            AzureLoginButton.HoveredBorderColor = NSColor.FromRgba(0.267f, 0.475f, 0.698f, 1f);
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();

            // The view only receives the interaction object from the view model; assigning it
            // through the property setter is what attaches the branding handler.
            set.Bind(this).For(v => v.UpdateUiInteraction).To(vm => vm.ShouldUpdateUiInteraction).OneWay();
            
            set.Bind(EmailTextField).For(v => v.StringValue).To(vm => vm.Login);
            set.Bind(AzureLoginButton).For(v => v.Command).To(vm => vm.AzureLoginCommand);
            set.Bind(AzureLoginButton).For(v => v.IsBusy).To(vm => vm.IsBusy);

            set.Apply();
        }

        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            // A null BackgroundColor leaves the box's current fill; otherwise the hex string is
            // converted through FromHex.
            if (e.Value.BackgroundColor != null)
            {
                BrandedBox.FillColor = NSColor.White.FromHex(e.Value.BackgroundColor);
            }

            // Without a supplied logo the bundled main logo is shown; a supplied logo is drawn
            // with medium interpolation.
            LogoImageView.Image = e.Value.Logo == null
                ? DesignHelper.Images.MainLogo
                : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);

            // The email text becomes white only when the inverted scheme is off; otherwise its
            // colour is left unchanged.
            if (!e.Value.UseInvertedColorScheme)
            {
                EmailTextField.TextColor = NSColor.White;
            }
        }

        /// <summary>
        /// Answers false to IShortcutViewController, as the loading view does.
        /// </summary>
        public bool ShouldCloseAfterReopenAnyShortcutWindow => false;
    }
}
