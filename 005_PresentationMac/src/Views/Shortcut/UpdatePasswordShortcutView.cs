/*
 * Runs the macOS modal for setting a new password from a shortcut, with an MvvmCross view model
 * supplying the email, the two password fields, the submit command and branding. ViewDidLoad
 * styles the fields and applies the bindings. ViewDidAppear wires the fields' focus and Enter
 * commands and builds the requirements popover, which ViewDidDisappear closes. Focusing the
 * password field shows the popover and losing focus hides it. Enter moves from the password field
 * to the confirmation field, and Enter there runs the submit command.
 */
using System;
using System.ComponentModel;
using System.Linq;
using AppKit;
using Application.Models;
using CoreGraphics;
using Foundation;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels.Shortcut;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.TextFields;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Views.Shortcut
{
    [MvxFromStoryboard("Modal")]
    [MvxWindowPresentation("ModalWindow", "Modal")]
    [Register(nameof(UpdatePasswordShortcutView))]
    public class UpdatePasswordShortcutView : MvxViewController<UpdatePasswordShortcutViewModel>, IShortcutViewController

    {
        /// <summary>
        /// Requirements popover built by CreateToast in ViewDidAppear, so it is null until the view
        /// first appears; the focus handlers and ViewDidDisappear depend on that order.
        /// </summary>
        private NSPopover _popover;
        private IMvxInteraction<BrandingModel> _interaction;

        #region Sytem

        /// <summary>
        /// Bound one-way to the view model's ShouldUpdateUiInteraction. The setter detaches the
        /// handler from any previous interaction before attaching it to the new one, so a rebinding
        /// does not deliver the same branding request twice.
        /// </summary>
        public IMvxInteraction<BrandingModel> UpdateUiInteraction
        {
            get => _interaction;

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
        public bool ShouldCloseAfterReopenAnyShortcutWindow => false;

        /// <summary>
        /// Used by the runtime when the controller is instantiated from the Modal storyboard.
        /// </summary>
        public UpdatePasswordShortcutView(nint handle) : base(handle)
        {
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Commands and the PropertyChanged subscription are set up on every appearance; the
            // subscription is paired with the unsubscription in ViewDidDisappear.
            PasswordTextField.FocusCommand = new MvxCommand(OnFocusAction);
            PasswordTextField.LostFocusCommand = new MvxCommand(OnLostFocusAction);
            PasswordTextField.EnterCommand = new MvxCommand(EnterPasswordEnterAction);
            ConfirmPasswordTextField.EnterCommand = new MvxCommand(ConfirmPasswordEnterAction);

            ConfirmPasswordTextField.PropertyChanged += ConfirmPasswordTextFieldOnPropertyChanged;

            CreateToast();
        }

        

        /// <summary>
        /// Closes the popover, whose ApplicationDefined behavior means it is not dismissed
        /// automatically, and removes the PropertyChanged handler added in ViewDidAppear.
        /// </summary>
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();

            _popover.Close();

            ConfirmPasswordTextField.PropertyChanged -= ConfirmPasswordTextFieldOnPropertyChanged;
        }

        void OnFocusAction()
        {
            _popover.Show(PasswordTextField.Bounds, PasswordTextField, NSRectEdge.MaxYEdge);
        }

        void OnLostFocusAction()
        {
            _popover.Close();
        }

        void EnterPasswordEnterAction()
        {
            ConfirmPasswordTextField.BecomeFirstResponder();
        }
        void ConfirmPasswordEnterAction()
        {
            // Runs whatever command InitializeBindings bound to the button, so Enter in the
            // confirmation field acts like clicking the button.
            SetNewPasswordButton.Command.Execute();
        }
        #endregion

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // Styling comes before binding, and the bindings are applied once, when the view
            // loads.
            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            PasswordTextField.IsSecureTextField = true;
            PasswordTextField.ShouldShowEyeButton = true;
            ConfirmPasswordTextField.IsSecureTextField = true;
            ConfirmPasswordTextField.ShouldShowEyeButton = true;
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<UpdatePasswordShortcutView, UpdatePasswordShortcutViewModel>();
            set.Bind(this).For(view => view.UpdateUiInteraction).To(vm => vm.ShouldUpdateUiInteraction).OneWay();

            // Login uses the default binding mode. The password texts are two-way so typed text
            // reaches NewPassword.Value and ConfirmNewPassword.Value, while busy and error flags
            // flow only from the view model to the view.
            set.Bind(EmailTextField).For(view => view.StringValue).To(vm => vm.Login);

            set.Bind(SetNewPasswordButton).For(view => view.Command).To(vm => vm.SetNewPasswordCommand);
            set.Bind(SetNewPasswordButton).For(view => view.IsBusy).To(vm => vm.IsBusy).OneWay();     
            set.Bind(PasswordTextField).For(view => view.Text).To(vm => vm.NewPassword.Value).TwoWay();
            set.Bind(PasswordTextField).For(view => view.IsErrorState).To(vm => vm.NewPassword.HasErrors).OneWay();
            set.Bind(ConfirmPasswordTextField).For(view => view.Text).To(vm => vm.ConfirmNewPassword.Value).TwoWay();
            // Error state follows ConfirmNewPassword.HasErrors, matching the message below, which
            // comes from ConfirmNewPassword.Error.
            set.Bind(ConfirmPasswordTextField).For(view => view.IsErrorState).To(vm => vm.ConfirmNewPassword.HasErrors).OneWay();  
            set.Bind(ConfirmPasswordTextField).For(view => view.ErrorMessage).To(vm => vm.ConfirmNewPassword.Error);

            set.Apply();
        }

        #region Interaction from VM

        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            // A null background color keeps the box's storyboard fill, and a null logo falls back
            // to the main application logo.
            if (e.Value.BackgroundColor != null)
            {
                BrandedBox.FillColor = NSColor.White.FromHex(e.Value.BackgroundColor);
            }

            LogoImageView.Image = e.Value.Logo == null
                ? DesignHelper.Images.MainLogo
                : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);

            // Only the non-inverted scheme forces white email text; with the inverted scheme the
            // storyboard text color stays.
            if (!e.Value.UseInvertedColorScheme)
            {
                EmailTextField.TextColor = NSColor.White;
            }
        }
        #endregion
        private void ConfirmPasswordTextFieldOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ConfirmPasswordTextField.IsErrorState))
            {
                // Example: when ConfirmNewPassword gains errors, IsErrorState becomes true and the
                // button's top constraint is set to 12 points; clearing the errors sets it back to
                // 0.
                SetNewPasswordTopConstraint.Constant = ConfirmPasswordTextField.IsErrorState ? 12 : 0;
            }
        }

        private void CreateToast()
        {
            NSView popoverContent = new NSView();
            // The 296 by 156 point content view is given a layer before its white background is
            // set, since AppKit creates the backing layer only once WantsLayer is true.
            popoverContent.Frame = new CGRect(0, 0, 296, 156);
            popoverContent.WantsLayer = true;
            popoverContent.Layer.BackgroundColor = NSColor.White.CGColor;

            EmptyViewController popoverViewController = new EmptyViewController();
            popoverViewController.View = popoverContent;


            var label = new NSTextField();
            label.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            label.Bordered = false;
            label.Editable = false;
            label.AttributedStringValue = GetFormattedText();

            popoverContent.AddSubview(label);
            // The label is 256 points wide inside the 296-point content, leaving 40 points around
            // the centered label.
            label.SetSizeAndCenter(256, null, 6);

            _popover = new NSPopover();
            // With ApplicationDefined behavior AppKit does not close the popover on its own, so
            // OnLostFocusAction and ViewDidDisappear close it.
            _popover.Behavior = NSPopoverBehavior.ApplicationDefined;
            _popover.Animates = true;
            _popover.ContentViewController = popoverViewController;
        }

        private static NSAttributedString GetFormattedText()
        {
            var bulletedTexts = new string[]
            {
                "at least 10 characters",
                "both lower and uppercase letters",
                "numbers and special characters",
                "not repeating any previously used password",
            };

            var bulletedList = (NSMutableAttributedString)new AttributedStringHelper()
                .CreateBulletList(bulletedTexts, DesignHelper.Font.IBMPlexSans(FontType.Regular, 12))
                .SetTextColor(NewColors.Secondary)
                .SetLineHeight(1.5f)
                .Build();

            // The heading is cast to mutable so the bullet list can be appended after it. This
            // gives a 14-point semibold dark heading followed by 12-point regular
            // secondary-colored bullets, all at 1.5 line height.
            NSMutableAttributedString attributedText = (NSMutableAttributedString)new AttributedStringHelper()
                .Add("We recommend:\n", DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 14))
                .SetTextColor(NewColors.Dark)
                .SetLineHeight(1.5f)
                .Build();

            attributedText.Append(bulletedList);

            return attributedText;
        }

        [Outlet]
        private NSBox BrandedBox { get; set; }

        [Outlet]
        private CustomTextField ConfirmPasswordTextField { get; set; }

        [Outlet]
        private NSTextField EmailTextField { get; set; }

        [Outlet]
        private NSImageView LogoImageView { get; set; }

        [Outlet]
        private CustomTextField PasswordTextField { get; set; }

        [Outlet]
        private FenleLioButton SetNewPasswordButton { get; set; }

        [Outlet]
        private NSLayoutConstraint SetNewPasswordTopConstraint { get; set; }

        /// <summary>
        /// Disposes each outlet that is set and then nulls it, so a repeated call skips outlets
        /// that were already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ConfirmPasswordTextField != null)
            {
                ConfirmPasswordTextField.Dispose();
                ConfirmPasswordTextField = null;
            }

            if (EmailTextField != null)
            {
                EmailTextField.Dispose();
                EmailTextField = null;
            }

            if (LogoImageView != null)
            {
                LogoImageView.Dispose();
                LogoImageView = null;
            }

            if (PasswordTextField != null)
            {
                PasswordTextField.Dispose();
                PasswordTextField = null;
            }

            if (SetNewPasswordButton != null)
            {
                SetNewPasswordButton.Dispose();
                SetNewPasswordButton = null;
            }

            if (SetNewPasswordTopConstraint != null)
            {
                SetNewPasswordTopConstraint.Dispose();
                SetNewPasswordTopConstraint = null;
            }

            if (BrandedBox != null)
            {
                BrandedBox.Dispose();
                BrandedBox = null;
            }
        }
    }
}
