/*
 * Lets the user pick one of the view model's available password-reset methods from a vertical
 * stack of custom radio buttons built in code. ViewDidLoad creates one button per entry in
 * AvailableResetMethods, pins them between the description label and the continue button, and then
 * binds the back and continue buttons and the selection command. Each button view's Identifier
 * holds its index. The click handler parses that index to mark the entry in the
 * RadioButtonController and to execute ButtonStateChanged with its MfaType. ViewDidAppear resets
 * the visuals and selects the first option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppKit;
using Common.Enums;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Login.ResetPassword;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register("PasswordOptionsView")]
    public class PasswordOptionsView: MvxViewController<PasswordOptionsViewModel>
    {
        #region FIELDS
            /// <summary>
            /// These two strings replace the storyboard title and description only when exactly one
            /// reset method is available; otherwise the storyboard text stays.
            /// </summary>
            private static readonly string TitleForOneOption = "Proceed with Reset Method";
            private static readonly string DescriptionForOneOption = "Proceed with an option below for reset validation";
            
            private static readonly string AppViewText = "Use Authenticator";
            /// <summary>
            /// The {0} placeholder receives the masked phone number or email supplied by the view
            /// model.
            /// </summary>
            private static readonly string TextViewText = "Send SMS to {0}";
            private static readonly string EmailViewText = "Send email to {0}";
        #endregion

        #region REFERENCED OUTLETS

        [Outlet]
        private CustomImageButton BackImageButton { get; set; }

        [Outlet] 
        private FenleLioButton ContinueButton { get; set; }
        
        [Outlet]
        private NSTextField DescriptionLabel { get; set; }
        
        [Outlet]
        private NSTextField TitleLabel { get; set; }
        
        /// <summary>
        /// The binding set fills this with SelectOptionCommand, and the view executes it with the
        /// selected MfaType on every selection change, including the initial one in ViewDidAppear.
        /// </summary>
        public ICommand ButtonStateChanged { get; set; }

        #endregion

        #region PRIVATE PROPERTIES

            /// <summary>
            /// This controller is built after all buttons exist, so its model indexes match both
            /// AvailableResetMethods and _radioButtons.
            /// </summary>
            private RadioButtonController _radioButtonController;
            
            private readonly List<NSClickGestureRecognizer> _radioButtonsGestureHolder = new List<NSClickGestureRecognizer>();
            /// <summary>
            /// A button's position in this list equals the index stored in its view Identifier,
            /// which SetSelectedViewState relies on.
            /// </summary>
            private readonly List<CustomRadioButton> _radioButtons = new List<CustomRadioButton>();

        #endregion

        public PasswordOptionsView(nint handle) : base(handle)
        {
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            
            // The visuals are cleared first, then index 0 is marked in the controller and reported
            // to the view model, and finally the first button is activated. First() throws on an
            // empty list.
            SetDefaultViewsState();
            
            ChangeButtonState(0);
            _radioButtons.First().SetActivatedState();
        }

        #region UIViewController METHODS
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            
            // The buttons are built before the bindings are applied, and both run before
            // ViewDidAppear uses _radioButtonController and ButtonStateChanged.
            InitRadioButtons();
            InitializeBindings();

            // This forces a layout pass so the constraints added in code take effect before the
            // view is shown.
            View.LayoutSubtreeIfNeeded();
        }

        #endregion
        
        #region PRIVATE METHODS

        private void InitRadioButtons()
        {
            var radioButtonModels = new List<RadioButtonModel>();

            // With three methods, button 0 sits 24 below DescriptionLabel, buttons 1 and 2 sit 12
            // below their predecessor, and ContinueButton sits 24 below button 2. Each button is
            // 436x56 and inset 32 on both sides. With one method, the first-button and last-button
            // branches both apply to the same button.
            for (var i = 0; i < ViewModel.AvailableResetMethods.Count; i++)
            {
                // Init Radio Buttons
                var customRadioButton = new CustomRadioButton();
                // Turning this off keeps autoresizing constraints from conflicting with the
                // explicit ones added below.
                customRadioButton.View.TranslatesAutoresizingMaskIntoConstraints = false;

                // The view is added before the constraints are created, because they reference its
                // Superview.
                View.AddSubview(customRadioButton.View);
                ConfigureRadioButton(ViewModel.AvailableResetMethods[i], customRadioButton);

                // Add Gesture for Checking Methods
                var recognizer = new NSClickGestureRecognizer(ViewClickAction);
                customRadioButton.View.AddGestureRecognizer(recognizer);
                // The loop index is stored as a string and parsed back by ViewClickAction and
                // SetSelectedViewState.
                customRadioButton.View.Identifier = i.ToString();

                View.AddConstraints(new[]
                {
                    NSLayoutConstraint.Create(customRadioButton.View, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 436),
                    NSLayoutConstraint.Create(customRadioButton.View, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 56),
                    NSLayoutConstraint.Create(customRadioButton.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, customRadioButton.View.Superview, NSLayoutAttribute.Leading, 1, 32),
                    NSLayoutConstraint.Create(customRadioButton.View.Superview, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, customRadioButton.View, NSLayoutAttribute.Trailing, 1, 32)
                });

                // if it is 1st Radio Button to display add constraint from
                if (i == 0)
                {
                    View.AddConstraint(NSLayoutConstraint.Create(customRadioButton.View, NSLayoutAttribute.Top,
                        NSLayoutRelation.Equal, DescriptionLabel,
                        NSLayoutAttribute.Bottom, 1, 24));
                }
                else
                {
                    // The previous button is already in _radioButtons, because each one is
                    // appended at the end of its iteration.
                    View.AddConstraint(NSLayoutConstraint.Create(customRadioButton.View, NSLayoutAttribute.Top,
                        NSLayoutRelation.Equal, _radioButtons[i - 1].View,
                        NSLayoutAttribute.Bottom, 1, 12));
                }

                // if it is the last Radio Button to display add constraint from
                if (i == ViewModel.AvailableResetMethods.Count - 1)
                {
                    View.AddConstraint(NSLayoutConstraint.Create(ContinueButton, NSLayoutAttribute.Top,
                        NSLayoutRelation.Equal, customRadioButton.View,
                        NSLayoutAttribute.Bottom, 1, 24));
                }

                // Each underlying radio control is paired with its reset method in the same order,
                // so controller index i maps to method i.
                radioButtonModels.Add(new RadioButtonModel(customRadioButton.RadioButton, ViewModel.AvailableResetMethods[i]));
                _radioButtons.Add(customRadioButton);
                _radioButtonsGestureHolder.Add(recognizer);
            }
            
            _radioButtonController = new RadioButtonController(radioButtonModels);

            // When there are several options, the label is reassigned its own storyboard value,
            // which leaves it unchanged.
            TitleLabel.StringValue = radioButtonModels.Count == 1 ? TitleForOneOption : TitleLabel.StringValue;
            DescriptionLabel.StringValue = radioButtonModels.Count == 1 ? DescriptionForOneOption : DescriptionLabel.StringValue;
        }
        
        private void ConfigureRadioButton(MfaType type, CustomRadioButton rButton)
        {
            // An MfaType without a case throws, which aborts InitRadioButtons inside ViewDidLoad.
            switch (type)
            {
                case MfaType.IsApp:
                    rButton.Image = NewImages.Shield;
                    rButton.Text = AppViewText;

                    break;
                    
                case MfaType.IsPhoneNumber:
                    rButton.Image = NewImages.Phone;
                    rButton.Text = string.Format(TextViewText, ViewModel.PhoneMask);

                    break;
                    
                case MfaType.IsEmail:
                    rButton.Image = NewImages.Mail;
                    rButton.Text = string.Format(EmailViewText, ViewModel.EmailMask);

                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void InitializeBindings()
        {
            var set = this.CreateBindingSet<PasswordOptionsView, PasswordOptionsViewModel>();
            
            set.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.BackCommand);
            // This binding pushes the view model's command into the view property rather than the
            // other way round.
            set.Bind(this).For(view => view.ButtonStateChanged).To(vm => vm.SelectOptionCommand);
            set.Bind(ContinueButton).For(view => view.Command).To(vm => vm.NextCommand);

            // The continue button's busy state mirrors IsBusy while NextCommand runs.
            set.Bind(ContinueButton).For(v => v.IsBusy).To(vm => vm.IsBusy);
            
            set.Apply();
        }
        
        #region BUTTON STATE CHANGED
        
        private void ViewClickAction(NSClickGestureRecognizer obj)
        {
            int tag;
            // A view whose Identifier is not numeric is ignored, and the selection stays
            // unchanged.
            if (!int.TryParse(obj.View.Identifier, out tag))
                return;
            
            // The controller and the view model are updated first; then every button is reset, and
            // only the clicked one is activated.
            ChangeButtonState(tag);
            SetDefaultViewsState();

            SetSelectedViewState(obj.View);
        }

        private void ChangeButtonState(int tag)
        {
            _radioButtonController.SetState(tag, RadioButtonState.Enabled);
            // GetEnabled returns the model just enabled, and its ButtonType is sent to the view
            // model. The null-conditional skips the call if the binding has not set the command.
            ButtonStateChanged?.Execute(_radioButtonController.GetEnabled().ButtonType);
        }

        private void SetDefaultViewsState()
        {
            foreach (var radioButton in _radioButtons)
            {
                radioButton.SetDefaultState();
            }
        }
        
        private void SetSelectedViewState(NSView view)
        {
            int tag;
            if (!int.TryParse(view.Identifier, out tag))
                return;

            // The tag is always a loop index from InitRadioButtons, so it falls within
            // _radioButtons.
            _radioButtons[tag].SetActivatedState();
        }
        
        #endregion

        #endregion

        /// <summary>
        /// Each outlet is disposed and nulled, and the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null)
            {
                BackImageButton.Dispose();
                BackImageButton = null;
            }

            if (ContinueButton != null)
            {
                ContinueButton.Dispose();
                ContinueButton = null;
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
        }
    }
}
