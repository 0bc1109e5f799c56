/*
 * Runs a macOS login screen where the user enters a verification code or the last four digits of a
 * phone number, driven by a BaseVerificationCodeViewModel and loaded from the "Login" storyboard.
 * On load, ViewModel.ViewConfig decides the step label, title, description and number of code
 * cells, and which of the send button, timer and contact views stay on screen. The unwanted views
 * are removed, and new constraints stack the remaining ones down to the bottom edge. Bindings then
 * link code entry, errors, busy state and commands to the view model. While the screen is visible,
 * a one-minute timer runs and error changes shift spacing constraints.
 */
using System;

using AppKit;
using Foundation;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Binding;
using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.MvvmCross;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Controls.NewControls.VerificationCodeView;
using Presentation.Mac.Controls.NewControls.TimerView;
using Application.Services;
using MvvmCross;

namespace Presentation.Mac.Views.Login
{
    [MvxFromStoryboard("Login")]
    [Region("LOGIN_REGION")]
    [Register(nameof(EnterVerificationCodeView))]
    public class EnterVerificationCodeView : MvxViewController<BaseVerificationCodeViewModel>
    {
        /// <summary>
        /// SetupViewStep picks one of these from StepViewState; the NoneStep state uses none and
        /// removes the label.
        /// </summary>
        private static readonly string VerifyStepLabel1 = "Step 1 of 2";
        private static readonly string VerifyStepLabel2 = "Step 2 of 2";
        private static readonly string VerifyStepLabel3 = "Step 3 of 3";

        /// <summary>
        /// SetupDescriptionText builds the description from these pieces; the bold phone or email
        /// is placed after whichever prefix is chosen.
        /// </summary>
        private static readonly string DescriptionPhonePlaceholder = "We’ve sent a verification code to your phone at ";
        private static readonly string DescriptionEmailPlaceholder = "We’ve just sent a verification code to ";
        private static readonly string DescriptionValidatePhonePlaceholder1 = "We will send a verification code to ";
        private static readonly string DescriptionValidatePhonePlaceholder2 = "Please enter the last 4 digits of your phone number to confirm your identity";
        private static readonly string DescriptionValidateIdentityPlaceholder1 = "We will send a verification code to ";
        private static readonly string DescriptionValidateIdentityPlaceholder2 = "To verify that this is your phone number, enter the last 4 digits";
        /// <summary>
        /// Used alone when PhoneOrEmail is blank and the flow is not a password reset.
        /// </summary>
        private static readonly string DescriptionAddResetOptionPlaceholder = "Would you like to reset your password in the future? If YES, please provide and validate your phone number";
        /// <summary>
        /// The short text goes into ShortContactLabel for registered admins, and the long one into
        /// ContactLabel otherwise, both only when IsEmail is set.
        /// </summary>
        private static readonly string DescriptionEmailUnavailableShortPlaceholder = "Email is unavailable?";
        private static readonly string DescriptionEmailUnavailablePlaceholder = "Email is unavailable? Contact your Administrator for assistance";
        private static readonly string DescriptionResetPasswordPlaceholder = "Please enter the 6-digit code from your authenticator";

        [Outlet]
        private CustomImageButton BackImageButton { get; set; }

        [Outlet]
        private NSLayoutConstraint ButtonTopConstraint { get; set; }

        [Outlet]
        private NSTextField ContactLabel { get; set; }

        [Outlet]
        private NSBox ContactView { get; set; }

        [Outlet]
        private NSTextField DescriptionLabel { get; set; }

        [Outlet]
        private Controls.FenleLioButton SendCodeButton { get; set; }

        [Outlet]
        private NSTextField ShortContactLabel { get; set; }

        [Outlet]
        private NSTextField StepLabel { get; set; }

        /// <summary>
        /// RestartTimer moves this by -24 and TimerStopped moves it by +24, so each stop/refresh
        /// pair returns it to its storyboard value.
        /// </summary>
        [Outlet]
        private NSLayoutConstraint TimerCenterAlignmentConstraint { get; set; }

        [Outlet]
        private NSBox TimerControl { get; set; }

        /// <summary>
        /// This and ButtonTopConstraint go to 12 while the code view is in an error state and back
        /// to 0 when it leaves it.
        /// </summary>
        [Outlet]
        private NSLayoutConstraint TimerControlTopConstraint { get; set; }

        [Outlet]
        private TimerView TimerView { get; set; }

        [Outlet]
        private NSTextField TitleLabel { get; set; }

        [Outlet]
        private NSLayoutConstraint TitleLabelTopConstraint { get; set; }

        [Outlet]
        private VerificationCodeView VerificationCodeView { get; set; }

        /// <summary>
        /// Set only by AddTopConstraint, which is called only from SetupContactView, so it is
        /// non-null whenever the contact element is shown.
        /// </summary>
        NSLayoutConstraint _topConstraint;
        NSLayoutConstraint _bottomConstraint;

        public EnterVerificationCodeView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Runs on every appearance, so the timer restarts and the commands are reassigned each
        /// time. Subscribing here and unsubscribing in ViewDidDisappear keeps the handler from
        /// being attached more than once across repeated appearances.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();

            TimerView.StartTimer();
            TimerView.RefreshCommand = new MvxCommand(RestartTimer);
            TimerView.TimerStoppedCommand = new MvxCommand(TimerStopped);
            VerificationCodeView.BecomeFirstResponder();
            VerificationCodeView.PropertyChanged += VerificationCodeViewOnPropertyChanged;
        }

        /// <summary>
        /// Stops the timer only if it is still running, then removes the handler added in
        /// ViewDidAppear.
        /// </summary>
        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            if (TimerView.IsTimerActivated)
            {
                TimerView.StopTimer();
            }
            VerificationCodeView.PropertyChanged -= VerificationCodeViewOnPropertyChanged;
        }

        /// <summary>
        /// InitializeUi must run before the bindings because it reads ViewConfig and removes views.
        /// Forcing layout afterwards applies the constraints added during setup before the view is
        /// drawn.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUi();
            InitializeBindings();
            View.LayoutSubtreeIfNeeded();
        }

        private void InitializeUi()
        {
            SetupViewStep();

            TitleLabel.StringValue = ViewModel.ViewConfig.Title;

            SetupDescriptionText();

            VerificationCodeView.Title = ViewModel.ViewConfig.IsVerificationCode
                ? "Enter Verification Code"
                : "Enter Last 4 Digits";
            VerificationCodeView.CreateView(ViewModel.ViewConfig.CellCount, 44, 8);

            // Restarting the timer from RestartTimer or ViewDidAppear reuses this one-minute
            // duration.
            TimerView.InitializeTimer(TimeSpan.FromMinutes(1));

            // With no button, timer or contact element, the code view is the lowest element, so it
            // alone gets the bottom constraint. This must happen while it is still in its
            // superview.
            if (!ViewModel.ViewConfig.ShouldShowButton
                && !ViewModel.ViewConfig.ShouldShowTimer
                && !ViewModel.ViewConfig.ShouldShowContact)
            {
                AddBottomConstraint(VerificationCodeView);
            }

            if (!ViewModel.ViewConfig.ShouldShowButton)
            {
                SendCodeButton.RemoveFromSuperview();
            }

            // A shown timer with no contact element below it becomes the lowest view and takes the
            // bottom constraint; when contact is shown, SetupContactView pins the bottom instead.
            if (!ViewModel.ViewConfig.ShouldShowTimer)
            {
                TimerControl.RemoveFromSuperview();
            }
            else if (!ViewModel.ViewConfig.ShouldShowContact)
            {
                AddBottomConstraint(TimerControl);
            }

            // Runs after the removals above, and SetupContactView attaches its element below
            // whichever of these views the config keeps.
            if (ViewModel.ViewConfig.ShouldShowContact)
            {
                SetupContactView();
            }
            else
            {
                ContactLabel.RemoveFromSuperview();
                ContactView.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Any StepViewState without a case here throws ArgumentOutOfRangeException, so a new state
        /// needs its own branch. NoneStep frees the step label's space by setting the title's top
        /// gap to 32.
        /// </summary>
        private void SetupViewStep()
        {
            switch (ViewModel.ViewConfig.StepViewState)
            {
                case EnterVerificationCodeStepViewState.NoneStep:
                    StepLabel.RemoveFromSuperview();
                    TitleLabelTopConstraint.Constant = 32;
                    break;
                case EnterVerificationCodeStepViewState.FirstStep:
                    StepLabel.StringValue = VerifyStepLabel1;
                    break;
                case EnterVerificationCodeStepViewState.SecondStep:
                    StepLabel.StringValue = VerifyStepLabel2;
                    break;
                case EnterVerificationCodeStepViewState.ThirdStep:
                    StepLabel.StringValue = VerifyStepLabel3;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        /// <summary>
        /// Three cases are handled. A blank PhoneOrEmail gives plain text (the authenticator prompt
        /// in the reset flow, else the add-reset-option prompt). IsExtendedDescription gives prefix
        /// + bold contact + ". " + trailing instruction. Otherwise the result is a sent-to prefix
        /// chosen by IsEmail + bold contact. For example, a non-blank phone with
        /// IsExtendedDescription and no reset flow gives "We will send a verification code to "
        /// followed by the number in bold, ". ", and the last-4-digits request.
        /// </summary>
        private void SetupDescriptionText()
        {
            if (string.IsNullOrWhiteSpace(ViewModel.ViewConfig.PhoneOrEmail))
            {
                DescriptionLabel.StringValue = ViewModel.ViewConfig.IsResetPasswordFlow
                    ? DescriptionResetPasswordPlaceholder
                    : DescriptionAddResetOptionPlaceholder;
            }
            else if (ViewModel.ViewConfig.IsExtendedDescription)
            {
                var description1 = ViewModel.ViewConfig.IsResetPasswordFlow
                    ? DescriptionValidateIdentityPlaceholder1
                    : DescriptionValidatePhonePlaceholder1;
                var description2 = ViewModel.ViewConfig.IsResetPasswordFlow
                    ? DescriptionValidateIdentityPlaceholder2
                    : DescriptionValidatePhonePlaceholder2;

                // Contact text is black SemiBold at size 14 between Regular size-14 runs, and the
                // whole string is centered.
                DescriptionLabel.AttributedStringValue = new AttributedStringHelper()
                    .Add(description1, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                    .Add(ViewModel.ViewConfig.PhoneOrEmail + ". ", NSColor.Black,
                         DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 14))
                    .Add(description2, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                    .SetAlignment(NSTextAlignment.Center)
                    .Build();
            }
            else
            {
                DescriptionLabel.AttributedStringValue = new AttributedStringHelper()
                    .Add(ViewModel.ViewConfig.IsEmail
                             ? DescriptionEmailPlaceholder
                             : DescriptionPhonePlaceholder, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                    .Add(ViewModel.ViewConfig.PhoneOrEmail ?? "", NSColor.Black,
                         DesignHelper.Font.CTIBMPlexSans(FontType.SemiBold, 14))
                    .SetAlignment(NSTextAlignment.Center)
                    .Build();
            }
        }

        /// <summary>
        /// The anchor view is chosen with the timer taking precedence over the button. With neither
        /// shown, the code view is used with no margin; otherwise there is a 24-point gap. Because
        /// the three branches cover every combination, topView is never left null. Registered
        /// admins get the boxed ContactView and all others get ContactLabel; the unused one is
        /// removed. For non-email contacts the chosen element keeps its storyboard text.
        /// </summary>
        private void SetupContactView()
        {
            NSView topView = null;
            bool includeMargin = true;

            if (!ViewModel.ViewConfig.ShouldShowTimer && !ViewModel.ViewConfig.ShouldShowButton)
            {
                topView = VerificationCodeView;
                includeMargin = false;
            }
            else if (ViewModel.ViewConfig.ShouldShowTimer)
            {
                topView = TimerControl;
            }
            else if (ViewModel.ViewConfig.ShouldShowButton)
            {
                topView = SendCodeButton;
            }

            // The bottom constraint is added before the other contact element is removed, so the
            // kept element still has its superview when AddBottomConstraint reads it.
            if (ViewModel.ViewConfig.IsRegisteredAdmin)
            {
                AddTopConstraint(topView, ContactView, includeMargin);
                AddBottomConstraint(ContactView);
                ShortContactLabel.StringValue = ViewModel.ViewConfig.IsEmail
                    ? DescriptionEmailUnavailableShortPlaceholder
                    : ShortContactLabel.StringValue;
                ContactLabel.RemoveFromSuperview();
            }
            else
            {
                AddTopConstraint(topView, ContactLabel, includeMargin);
                AddBottomConstraint(ContactLabel);
                ContactLabel.StringValue = ViewModel.ViewConfig.IsEmail
                    ? DescriptionEmailUnavailablePlaceholder
                    : ContactLabel.StringValue;
                ContactView.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Builds bottomView.Top = topView.Bottom × 1 + margin (24 or 0) and installs it on
        /// topView's superview. Both views must therefore sit under that superview. Each call
        /// replaces the stored _topConstraint.
        /// </summary>
        void AddTopConstraint(NSView topView, NSView bottomView, bool includeMargin = true)
        {
            _topConstraint = NSLayoutConstraint.Create(bottomView, NSLayoutAttribute.Top,
                                                       NSLayoutRelation.Equal, topView,
                                                       NSLayoutAttribute.Bottom, 1,
                                                       includeMargin ? 24 : 0);
            topView.Superview.AddConstraint(_topConstraint);
        }

        /// <summary>
        /// Builds superview.Bottom ≥ view.Bottom + 40, leaving at least 40 points below the view.
        /// Superview is read here, so the view must not have been removed yet. Each call replaces
        /// the stored _bottomConstraint.
        /// </summary>
        void AddBottomConstraint(NSView view)
        {
            _bottomConstraint = NSLayoutConstraint.Create(view.Superview, NSLayoutAttribute.Bottom,
                                                          NSLayoutRelation.GreaterThanOrEqual, view,
                                                          NSLayoutAttribute.Bottom, 1, 40);
            view.Superview.AddConstraint(_bottomConstraint);
        }

        /// <summary>
        /// Outlets removed from their superview in InitializeUi are still bound here, because the
        /// outlet properties keep their references.
        /// </summary>
        private void InitializeBindings()
        {
            MvxFluentBindingDescriptionSet<IMvxMacView<BaseVerificationCodeViewModel>, BaseVerificationCodeViewModel>
                bindingSet = CreateBindingSet();

            bindingSet.Bind(BackImageButton).For(view => view.ClickCommand).To(vm => vm.BackCommand);

            // Finishing entry in the code view runs CheckCodeCommand, while EnterCommand is bound
            // separately.
            bindingSet.Bind(VerificationCodeView).For(view => view.EndEditingCommand).To(vm => vm.CheckCodeCommand);

            bindingSet.Bind(VerificationCodeView).For(view => view.EnterCommand).To(vm => vm.EnterCommand);

            // Two-way binding sends typed digits into VerificationCode.Value and shows model-side
            // changes, such as a cleared code, in the cells.
            bindingSet.Bind(VerificationCodeView).For(view => view.Value)
                      .To(vm => vm.VerificationCode.Value).TwoWay();

            bindingSet.Bind(VerificationCodeView).For(view => view.ErrorMessage).To(vm => vm.VerificationCode.Error);

            // The code view and the send button both follow the one IsBusy flag.
            bindingSet.Bind(VerificationCodeView).For(view => view.IsBusy).To(vm => vm.IsBusy);

            bindingSet.Bind(SendCodeButton).For(view => view.Command).To(vm => vm.SendCodeCommand);

            bindingSet.Bind(SendCodeButton).For(view => view.IsBusy).To(vm => vm.IsBusy);

            bindingSet.Apply();
        }

        /// <summary>
        /// Only ErrorMessage changes matter here. An error state adds 12 points under the code view
        /// so the message does not overlap the next element. _topConstraint is adjusted only in the
        /// contact-only layout, because only there is the contact element pinned directly under the
        /// code view.
        /// </summary>
        private void VerificationCodeViewOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(VerificationCodeView.ErrorMessage))
            {
                return;
            }
            TimerControlTopConstraint.Constant = VerificationCodeView.IsErrorState ? 12 : 0;
            ButtonTopConstraint.Constant = VerificationCodeView.IsErrorState ? 12 : 0;
            if (ViewModel.ViewConfig.ShouldShowContact
                && !ViewModel.ViewConfig.ShouldShowButton
                && !ViewModel.ViewConfig.ShouldShowTimer)
            {
                _topConstraint.Constant = VerificationCodeView.IsErrorState ? 12 : 0;
            }
        }

        /// <summary>
        /// Traced from a storyboard value c, the constant is c while the timer runs, c + 24 after
        /// TimerStopped, and c again after this refresh. A new code is then requested, and nothing
        /// runs if ResendCodeCommand is null.
        /// </summary>
        private void RestartTimer()
        {
            TimerCenterAlignmentConstraint.Constant -= 24;
            TimerView.StartTimer();
            ViewModel.ResendCodeCommand?.Execute();
        }

        private void TimerStopped()
        {
            TimerCenterAlignmentConstraint.Constant += 24;
        }

        #region Action
        /// <summary>
        /// Resolves IPlatformService from the MvvmCross IoC container at click time and opens a
        /// fixed contact page.
        /// </summary>
        [Action("ContactUsAction:")]
        void ContactUsAction(NSButton sender)
        {
            Mvx.IoCProvider.Resolve<IPlatformService>().OpenURL(url: "https://www.vendor.example/contact-us");
        }
        #endregion

        /// <summary>
        /// Disposes each outlet and sets it to null; the null checks let this run again without
        /// touching outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BackImageButton != null) {
                BackImageButton.Dispose ();
                BackImageButton = null;
            }

            if (ButtonTopConstraint != null) {
                ButtonTopConstraint.Dispose ();
                ButtonTopConstraint = null;
            }

            if (ContactLabel != null) {
                ContactLabel.Dispose ();
                ContactLabel = null;
            }

            if (ContactView != null) {
                ContactView.Dispose ();
                ContactView = null;
            }

            if (DescriptionLabel != null) {
                DescriptionLabel.Dispose ();
                DescriptionLabel = null;
            }

            if (SendCodeButton != null) {
                SendCodeButton.Dispose ();
                SendCodeButton = null;
            }

            if (ShortContactLabel != null) {
                ShortContactLabel.Dispose ();
                ShortContactLabel = null;
            }

            if (StepLabel != null) {
                StepLabel.Dispose ();
                StepLabel = null;
            }

            if (TimerControl != null) {
                TimerControl.Dispose ();
                TimerControl = null;
            }

            if (TimerControlTopConstraint != null) {
                TimerControlTopConstraint.Dispose ();
                TimerControlTopConstraint = null;
            }

            if (TimerView != null) {
                TimerView.Dispose ();
                TimerView = null;
            }

            if (TitleLabel != null) {
                TitleLabel.Dispose ();
                TitleLabel = null;
            }

            if (TitleLabelTopConstraint != null) {
                TitleLabelTopConstraint.Dispose ();
                TitleLabelTopConstraint = null;
            }

            if (VerificationCodeView != null) {
                VerificationCodeView.Dispose ();
                VerificationCodeView = null;
            }

            if (TimerCenterAlignmentConstraint != null) {
                TimerCenterAlignmentConstraint.Dispose ();
                TimerCenterAlignmentConstraint = null;
            }
        }
    }
}
