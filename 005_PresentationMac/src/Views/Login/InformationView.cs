/*
 * Shows a login-region information screen with a title, an optional description and a
 * back-to-login action, all driven by an InformationViewModel. ViewDidLoad first applies
 * view-model flags that change the layout once: the button caption, the back-arrow visibility and
 * whether the description is hidden. It then binds Title and Description two ways and points both
 * buttons at the same BackToLoginCommand. Title and Description are plain-string properties whose
 * setters turn text into centered attributed strings on the storyboard labels.
 */
using System;
using AppKit;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Foundation.Register(nameof(InformationView))]
    public class InformationView : MvxViewController<InformationViewModel>
    {
        /// <summary>
        /// Gets or sets view title
        /// </summary>
        public string Title
        {
            // Returns only the text, so the font and alignment applied by the setter are not part
            // of the value read back.
            get => TitleLabel.AttributedStringValue.Value;
            // Each assignment rebuilds the whole attributed string in SemiBold 24, centered,
            // replacing any earlier styling on the label.
            set => TitleLabel.AttributedStringValue = new AttributedStringHelper()
                .Add(value, DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 24))
                .SetAlignment(NSTextAlignment.Center).Build();
        }
        
        /// <summary>
        /// Gets or sets view description
        /// </summary>
        public string Description
        {
            get => DescriptionLabel.AttributedStringValue.Value;
            set
            {
                var builder = new AttributedStringHelper()
                    .Add(value, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                    .SetAlignment(NSTextAlignment.Center);

                // The warning flag is read at the moment Description is assigned, so changing
                // IsWarningDescription later does not recolor text already shown.
                if (ViewModel.IsWarningDescription)
                {
                    builder.SetTextColor(NewColors.Warning);
                }
                
                DescriptionLabel.AttributedStringValue = builder.Build();
            }
        }

        [Foundation.Outlet]
        private CustomImageButton BackImageButton { get; set; }

        [Foundation.Outlet]
        private FenleLioButton BackToLoginButton { get; set; }

        [Foundation.Outlet]
        private NSLayoutConstraint DescriptionBottomConstraint { get; set; }

        [Foundation.Outlet]
        private NSTextField DescriptionLabel { get; set; }

        [Foundation.Outlet]
        private NSLayoutConstraint DescriptionTopConstraint { get; set; }

        [Foundation.Outlet]
        private NSTextField TitleLabel { get; set; }

        public InformationView(IntPtr handle) : base(handle)
        {
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            // The view-model flags are read once here, so later changes to ButtonName, CanGoBack
            // or HideDescription are not picked up by the layout.
            InitializeView();
            InitializeBindings();
            
            // Forces an immediate layout pass so constraints added or deactivated in
            // InitializeView take effect right away.
            View.LayoutSubtreeIfNeeded();
        }
        
        private void InitializeView()
        {
            // A null, empty or whitespace ButtonName keeps the caption set in the storyboard.
            BackToLoginButton.Title = string.IsNullOrWhiteSpace(ViewModel.ButtonName) 
                ? BackToLoginButton.Title
                : ViewModel.ButtonName;
            BackImageButton.Hidden = !ViewModel.CanGoBack;

            if (ViewModel.HideDescription)
            {
                // Both description constraints are switched off before the replacement is added,
                // because a hidden label still takes part in Auto Layout and would keep its space
                // between title and button.
                DescriptionTopConstraint.Active = false;
                DescriptionBottomConstraint.Active = false;
                DescriptionLabel.Hidden = true;
                // Pins the button's top to the title's bottom plus 24 points (multiplier 1), so
                // with the description gone the button sits 24 points below the title.
                View.AddConstraint(NSLayoutConstraint.Create(BackToLoginButton, NSLayoutAttribute.Top,
                    NSLayoutRelation.Equal, TitleLabel, NSLayoutAttribute.Bottom, 1, 24)); 
            }
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(this).For(x => x.Title).To(x => x.Title).TwoWay();
            set.Bind(this).For(x => x.Description).To(x => x.Description).TwoWay();
            // The text button and the image button both run BackToLoginCommand, so either one
            // returns to login.
            set.Bind(BackToLoginButton).For(x => x.Command).To(vm => vm.BackToLoginCommand);
            set.Bind(BackImageButton).For(x => x.ClickCommand).To(vm => vm.BackToLoginCommand);
            set.Apply();
        }

        /// <summary>
        /// Disposes each outlet that is still set and clears it, so running it again does nothing
        /// for outlets already released.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null)
            {
                BackImageButton.Dispose();
                BackImageButton = null;
            }

            if (BackToLoginButton != null)
            {
                BackToLoginButton.Dispose();
                BackToLoginButton = null;
            }

            if (DescriptionLabel != null)
            {
                DescriptionLabel.Dispose();
                DescriptionLabel = null;
            }

            if (TitleLabel != null)
            {
                TitleLabel.Dispose();
                TitleLabel = null;
            }

            if (DescriptionTopConstraint != null)
            {
                DescriptionTopConstraint.Dispose();
                DescriptionTopConstraint = null;
            }

            if (DescriptionBottomConstraint != null)
            {
                DescriptionBottomConstraint.Dispose();
                DescriptionBottomConstraint = null;
            }
        }
    }
}
