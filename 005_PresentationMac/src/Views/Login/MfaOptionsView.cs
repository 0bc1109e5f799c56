/*
 * Lets the user pick a multi-factor sign-in method from rows built at runtime, one per entry in
 * the view model's AvailableResetMethods, and passes the choice back through SelectOptionCommand.
 * ViewDidLoad creates the rows, stacks them with layout constraints between the description label
 * and the Next button, and registers them with a RadioButtonController. Each row's position in the
 * list is written into its view Identifier. A click gesture parses that Identifier to update the
 * controller, notify the view model and restyle the rows. ViewDidAppear resets the selection to
 * the first row every time the view appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using AppKit;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Login.SetupMfa;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Helpers.MvvmCross;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Foundation.Register(nameof(MfaOptionsView))]
    public class MfaOptionsView : MvxViewController<MfaOptionsViewModel>
    {
        private static readonly string AppViewText = "Authentication app";
        private static readonly string AppViewInfo = "Approve sign-in with a push notification or 6-digit code from your mobile phone";
        private static readonly string TextViewText = "Text message";
        private static readonly string TextViewInfo = "Approve sign-in with a 6-digit code from your mobile phone";
        private static readonly string EmailViewText = "Email";
        private static readonly string EmailViewInfo = "Approve sign-in with a 6-digit code sent to your email";

        /// <summary>
        /// Holds the RadioButtonModel list in the same order as _radioButtons, so one row index
        /// selects the matching method in both.
        /// </summary>
        private RadioButtonController _radioButtonController;

        /// <summary>
        /// Bound to SelectOptionCommand in InitializeBindings and executed with the selected
        /// MfaType whenever the selection changes.
        /// </summary>
        public ICommand ButtonStateChanged { get; set; }

        /// <summary>
        /// Each click recognizer sits at the same index as its row in _radioButtons.
        /// </summary>
        private readonly List<NSClickGestureRecognizer> _radioButtonsGestureHolder = new List<NSClickGestureRecognizer>();
        private readonly List<CustomRadioButton> _radioButtons = new List<CustomRadioButton>();

        [Foundation.Outlet]
        private CustomImageButton BackButton { get; set; }

        [Foundation.Outlet]
        private NSTextField DescriptionLabel { get; set; }

        [Foundation.Outlet]
        private FenleLioButton NextButton { get; set; }

        [Foundation.Outlet]
        private NSBox SecureBoxView { get; set; }

        [Foundation.Outlet]
        private NSImageView SecureImage { get; set; }

        public MfaOptionsView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Called when the view appears
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            // Clears every row's highlight first, so returning to this view always starts from the
            // top option rather than the last click.
            SetDefaultViewsState();

            //According to the view - from top
            ChangeButtonState(0);
            // First() throws when AvailableResetMethods was empty, so at least one method is
            // required. Index 0 passed above and this row are the same entry.
            _radioButtons.First().SetActivatedState();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitRadioButtons();
            InitializeUi();
            InitializeBindings();

            View.LayoutSubtreeIfNeeded();
        }

        private void InitRadioButtons()
        {
            var buttonsModels = new List<RadioButtonModel>();

            for (var i = 0; i < ViewModel.AvailableResetMethods.Count; i++)
            {
                var radioButton = new CustomRadioButton();
                // Autoresizing masks are turned off because the row is placed entirely by the
                // constraints added below: 436 by 56 points, inset 32 points from both sides of
                // the view.
                radioButton.View.TranslatesAutoresizingMaskIntoConstraints = false;
                // Inserted beneath SecureBoxView in the z-order, since the first row is positioned
                // to run under that box's bottom edge.
                View.AddSubview(radioButton.View, NSWindowOrderingMode.Below, SecureBoxView);

                // Throws for Undefined or any unlisted type before the row gets a gesture or
                // constraints, which stops the rest of the loop.
                ConfigureRadioButton(ViewModel.AvailableResetMethods[i], radioButton);

                // The same handler serves every row and tells rows apart by the index string
                // stored in Identifier.
                var gesture = new NSClickGestureRecognizer(ViewClickAction);
                radioButton.View.AddGestureRecognizer(gesture);

                //Identifier helps find specific view on tap
                radioButton.View.Identifier = i.ToString();

                //Set constraints
                View.AddConstraints(
                    //Width and height (equal on each, const)
                    NSLayoutConstraint.Create(radioButton.View, NSLayoutAttribute.Width, NSLayoutRelation.Equal, 1, 436),
                    NSLayoutConstraint.Create(radioButton.View, NSLayoutAttribute.Height, NSLayoutRelation.Equal, 1, 56),
                    //Leading and trailing
                    NSLayoutConstraint.Create(radioButton.View, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, radioButton.View.Superview,
                        NSLayoutAttribute.Leading, 1, 32),
                    NSLayoutConstraint.Create(radioButton.View.Superview, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, radioButton.View,
                        NSLayoutAttribute.Trailing, 1, 32));

                //Label Top or Button view
                if (i == 0)
                {
                    // For the first row only, the secure box's leading edge is 16 points right of
                    // the row's, and the row's top sits 8 points above the box's bottom, so the
                    // box overlaps the row's top edge.
                    View.AddConstraints(
                        NSLayoutConstraint.Create(SecureBoxView, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, radioButton.View,
                            NSLayoutAttribute.Leading, 1, 16),
                        NSLayoutConstraint.Create(radioButton.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                            SecureBoxView, NSLayoutAttribute.Bottom, 1, -8)
                    );
                    // Also pins the first row 38 points below the description label. With three
                    // methods, the rows start 38, 106 and 174 points below the label, using the
                    // 56-point height and 12-point gaps.
                    View.AddConstraint(NSLayoutConstraint
                        .Create(radioButton.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, DescriptionLabel,
                            NSLayoutAttribute.Bottom, 1, 38));
                }
                else
                {
                    // Reads the previous row from _radioButtons, which works because each row is
                    // appended only at the end of its own iteration.
                    View.AddConstraint(NSLayoutConstraint
                        .Create(radioButton.View, NSLayoutAttribute.Top, NSLayoutRelation.Equal, _radioButtons[i - 1].View,
                            NSLayoutAttribute.Bottom, 1, 12));
                }

                //Button bottom
                if (i == ViewModel.AvailableResetMethods.Count - 1)
                {
                    // Only the last row anchors NextButton, 24 points below it. In the three-row
                    // example, the button's top lands 254 points below the description label.
                    View.AddConstraint(NSLayoutConstraint.Create(NextButton, NSLayoutAttribute.Top, NSLayoutRelation.Equal,
                        radioButton.View, NSLayoutAttribute.Bottom, 1, 24));
                }

                // Pairs the row's radio control with its method at index i, the same index given
                // to the view's Identifier.
                buttonsModels.Add(new RadioButtonModel(radioButton.RadioButton, ViewModel.AvailableResetMethods[i]));
                _radioButtons.Add(radioButton);
                _radioButtonsGestureHolder.Add(gesture);
            }

            // Created after the loop so it receives the full, ordered list.
            _radioButtonController = new RadioButtonController(buttonsModels);
        }

        private void ConfigureRadioButton(Common.Enums.MfaType type, CustomRadioButton rButton)
        {
            switch (type)
            {
                case Common.Enums.MfaType.AuthApp:
                    rButton.Image = NewImages.QrCode;
                    rButton.Text = AppViewText;
                    rButton.CreateInfoWithMessage(AppViewInfo);
                    break;
                case Common.Enums.MfaType.Sms:
                    rButton.Image = NewImages.Phone;
                    rButton.Text = TextViewText;
                    rButton.CreateInfoWithMessage(TextViewInfo);
                    break;
                case Common.Enums.MfaType.Email:
                    rButton.Image = NewImages.Mail;
                    rButton.Text = EmailViewText;
                    rButton.CreateInfoWithMessage(EmailViewInfo);
                    break;
                case Common.Enums.MfaType.Undefined:
                default:
                    // Undefined has no row content, so it is rejected the same way as any value
                    // not listed.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void InitializeUi()
        {
            SecureImage.Image = NewImages.SecureConnect.WithColor(NSColor.White);
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(BackButton).For(x => x.ClickCommand).To(x => x.BackCommand);
            // Binds the view's own ButtonStateChanged property to SelectOptionCommand, which is
            // the only path by which a selection reaches the view model.
            set.Bind(this).For(x => x.ButtonStateChanged).To(x => x.SelectOptionCommand);
            set.Bind(NextButton).For(x => x.Command).To(x => x.NextCommand);
            // NextButton's busy display follows the view model's IsBusy.
            set.Bind(NextButton).For(x => x.IsBusy).To(x => x.IsBusy);
            set.Apply();
        }

        private void ViewClickAction(NSClickGestureRecognizer obj)
        {
            //Special tag to find view on click event
            if (!int.TryParse(obj.View.Identifier, out var tag))
            {
                // A view without a numeric Identifier is ignored and no state changes.
                return;
            }

            // The view model is notified before the rows are restyled. Resetting all rows and then
            // activating one leaves only the clicked row highlighted.
            ChangeButtonState(tag);
            SetDefaultViewsState();
            SetSelectedViewState(obj.View);
        }

        private void ChangeButtonState(int tag)
        {
            // Marks the row at this index as enabled in the controller, then sends that row's
            // MfaType to ButtonStateChanged. Nothing is sent while the command is not bound.
            _radioButtonController.SetState(tag, RadioButtonState.Enabled);
            ButtonStateChanged?.Execute(_radioButtonController.GetEnabled().ButtonType);
        }

        private void SetDefaultViewsState()
        {
            foreach (var view in _radioButtons)
            {
                view.SetDefaultState();
            }
        }

        private void SetSelectedViewState(NSView view)
        {
            // Parses the Identifier again, and a view whose Identifier is not a number is left
            // unchanged.
            if (!int.TryParse(view.Identifier, out var index)) return;
            _radioButtons[index].SetActivatedState();
        }

        /// <summary>
        /// Disposes and clears each outlet that is still set. The rows and gestures built in code
        /// are not touched here.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (BackButton != null)
            {
                BackButton.Dispose();
                BackButton = null;
            }

            if (NextButton != null)
            {
                NextButton.Dispose();
                NextButton = null;
            }

            if (SecureImage != null)
            {
                SecureImage.Dispose();
                SecureImage = null;
            }

            if (SecureBoxView != null)
            {
                SecureBoxView.Dispose();
                SecureBoxView = null;
            }

            if (DescriptionLabel != null)
            {
                DescriptionLabel.Dispose();
                DescriptionLabel = null;
            }
        }
    }
}
