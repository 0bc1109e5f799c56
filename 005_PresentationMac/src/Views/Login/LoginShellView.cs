/*
 * Runs the macOS login shell screen. On load it styles the login box and footer, covers the view
 * with a white placeholder holding a spinner, binds labels, buttons and a branding interaction to
 * LoginShellViewModel, and registers the login container as a region. Once the view model's
 * InitializeTask ends, ProcessNavigation runs on the main thread, awaits NavigateAndUpdateUi and
 * then removes the placeholder. Each branding request from the view model switches the screen
 * between the default look and a branded look with its own colour, logo and pull-up buttons.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Application.Models;
using Foundation;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.ViewModels;
using Presentation.Core.ViewModels;
using Presentation.Core.ViewModels.Login;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Controls.PullUpButtonControl;

namespace Presentation.Mac.Views.Login
{
    /// <summary>
    /// MvvmCross builds this controller from the "Login" storyboard and presents it in a window.
    /// Register exposes the class to the Objective-C runtime as LoginShellView so that the
    /// storyboard can create it.
    /// </summary>
    [MvxFromStoryboard("Login")]
    [MvxWindowPresentation("RootWindow", "Main", Identifier = "Main")]
    [Register("LoginShellView")]
    public class LoginShellView : ShellViewController<LoginShellViewModel>
    {
		/// <summary>
		/// The storyboard fills these outlets when the view loads. Until then they are null, so
		/// every method below that touches them must run from ViewDidLoad or later.
		/// </summary>
		[Outlet]
        NSImageView BackgroundImage { get; set; }

        [Outlet]
        PullUpButton ConnectWithUsButton { get; set; }

		[Outlet]
        PullUpButton ContactButton { get; set; }

		[Outlet]
        NSTextField CopyrightLabel { get; set; }

		[Outlet]
        NSLayoutConstraint HeightConstraint { get; set; }

		[Outlet]
        NSImageView LeftImage { get; set; }

		[Outlet]
        NSView LoginBox { get; set; }

		[Outlet]
        NSView LoginContainerView { get; set; }

		[Outlet]
        NSImageView LogoImage { get; set; }

		[Outlet]
        NSTextField PoweredByLabel { get; set; }

		[Outlet]
        NSImageView RightImage { get; set; }

		[Outlet]
        PullUpButton SupportButton { get; set; }

		[Outlet]
        NSTextField VersionLabel { get; set; }

		[Outlet]
        NSLayoutConstraint WidthConstraint { get; set; }

        /// <summary>
        /// A white cover with a spinner that hides the screen while the first navigation runs.
        /// SetupLoadingPlaceholder creates it and RemovePlaceholder takes it out of the view.
        /// </summary>
        NSView _loadingPlaceholder;

        private IMvxInteraction<BrandingModel> _interaction;

        /// <summary>
        /// The view model's ShouldUpdateUiInteraction sets this property through a one-way binding.
        /// The setter moves the handler from the old interaction to the new one, so a rebinding
        /// does not leave a second subscription that would apply branding twice.
        /// </summary>
        public IMvxInteraction<BrandingModel> UpdateUiInteraction
        {
            get { return _interaction; }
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

        public LoginShellView(nint handle) : base(handle) { }

        /// <summary>
        /// Passes the storyboard's size constraints to the base shell.
        /// </summary>
        protected override NSLayoutConstraint HeightLayoutConstraint => HeightConstraint;
        protected override NSLayoutConstraint WidthLayoutConstraint => WidthConstraint;

        /// <summary>
        /// Maps a region name to its container view and the controllers it hosts. ViewDidLoad adds
        /// the "LOGIN_REGION" entry.
        /// </summary>
        public override Dictionary<string, MutableKeyValuePair<NSView, List<MvxViewController>>> Regions { get; protected set; }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // InitializeUi runs before the wait for the view model begins. It creates
            // _loadingPlaceholder, so RemovePlaceholder never runs while the placeholder is still
            // null.
            InitializeUi();
            InitializeBindings();

            // Waits for the view model's initialization off the main thread; the continuation hops
            // back with InvokeOnMainThread because navigation and view changes must happen on the
            // UI thread. It runs whether Initialize succeeded or faulted, so the spinner is removed
            // either way once navigation finishes.
            Task.Run(async () => await ViewModel.InitializeTask.Task)
                .ContinueWith(_ =>
                {
                    InvokeOnMainThread(ProcessNavigation);
                }, TaskContinuationOptions.LazyCancellation);

            // ViewDidLoad runs on the main thread, so ProcessNavigation, which is queued there,
            // can only start after this method returns. The region is therefore registered before
            // navigation uses it. TryAdd leaves an existing entry under this key unchanged.
            Regions.TryAdd("LOGIN_REGION",
                new MutableKeyValuePair<NSView, List<MvxViewController>>(LoginContainerView,
                    new List<MvxViewController>()));
        }

        void InitializeUi()
        {
            // The storyboard gives the background its default image, which a branding colour tints;
            // a view made without one gets it here.
            BackgroundImage.Image ??= DesignHelper.Images.BackgroundLogo;
            // A view has no layer until WantsLayer is true, so this line must come before the
            // Layer settings below.
            LoginBox.WantsLayer = true;
            LoginBox.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;
            LoginBox.Layer.CornerRadius = 8;
            LoginBox.Layer.BorderWidth = 1;
            LoginBox.Layer.BorderColor = NSColor.FromRgb(0.89f, 0.91f, 0.933f).CGColor;
            LoginBox.Shadow = new NSShadow();
            // The shadow's opacity stays at 1, and the colour's 0.25 alpha makes it faint. The
            // 15-point offset and 35-point radius give a soft shadow under the box.
            LoginBox.Layer.ShadowOpacity = 1f;
            LoginBox.Layer.ShadowColor = NSColor.FromRgba(0.23f, 0.287f, 0.36f, 0.25f).CGColor;
            LoginBox.Layer.ShadowOffset = new CGSize(0, 15);
            LoginBox.Layer.ShadowRadius = 35;

            PoweredByLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 12);
            CopyrightLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 12);
            VersionLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 10);

            SetupLoadingPlaceholder();

            // These are only the starting values. Each branding request later sets whether the
            // buttons are hidden and fills their items.
            ContactButton.ActionViewSize = new CGSize(416, 400);
            ContactButton.ButtonText = "Contact";
            ContactButton.ShouldShowBelow = true;

            SupportButton.ActionViewSize = new CGSize(246, 120);
            SupportButton.ButtonText = "Support";
            SupportButton.ShouldShowBelow = true;

            ConnectWithUsButton.ActionViewSize = new CGSize(180, 160);
            ConnectWithUsButton.ButtonText = "Connect with us";
            ConnectWithUsButton.ShouldShowBelow = true;
        }

        void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(CopyrightLabel)
                .To(vm => vm.Copyright);
            set.Bind(VersionLabel)
                .To(vm => vm.Version);
            set.Bind(PoweredByLabel)
                .To(vm => vm.PoweredBy);
            set.Bind(this)
                .For(view => view.UpdateUiInteraction)
                .To(vm => vm.ShouldUpdateUiInteraction)
                .OneWay();
            // Support and Connect with us share one item command. Contact gets no command binding
            // here.
            set.Bind(SupportButton)
                .To(vm => vm.BrandingItemClickCommand)
                .For(view => view.ItemClickCommand);
            set.Bind(ConnectWithUsButton)
                .To(vm => vm.BrandingItemClickCommand)
                .For(view => view.ItemClickCommand);
            set.Apply();
        }

        void SetupLoadingPlaceholder()
        {
            // The placeholder is 60 points taller than the view's bounds at this point and starts
            // at the origin. For example, a 500×400 view gets a 500×460 cover, with the extra
            // height above the top edge in AppKit's bottom-left coordinates.
            var size = View.Bounds.Size;
            size.Height += 60;
            _loadingPlaceholder = new NSView
                (new CGRect(new CGPoint(0, 0), size));
            _loadingPlaceholder.WantsLayer = true;
            _loadingPlaceholder.Layer.BackgroundColor = NSColor.White.CGColor;

            var activityIndicator = new NSProgressIndicator();
            activityIndicator.Hidden = false;
            activityIndicator.Style = NSProgressIndicatorStyle.Spinning;
            activityIndicator.ControlTint = NSControlTint.BlueControlTint;
            activityIndicator.StartAnimation(null);
            _loadingPlaceholder.AddSubview(activityIndicator);
            activityIndicator.SetSizeAndCenter(16, 16);
            View.AddSubview(_loadingPlaceholder);
        }

        /// <summary>
        /// The method is async void, so InvokeOnMainThread returns at the first await. A navigation
        /// failure is only written to the console, and the finally block removes the placeholder
        /// either way.
        /// </summary>
        async void ProcessNavigation()
        {
            try
            {
                await ViewModel.NavigateAndUpdateUi();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                RemovePlaceholder();
            }
        }

        void RemovePlaceholder()
        {
            _loadingPlaceholder.RemoveFromSuperview();
        }

        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            var brandingModel = e.Value;

            if (brandingModel is null || !brandingModel.IsActive)
            {
                PoweredByLabel.Hidden = true;
                CopyrightLabel.Hidden = false;
                VersionLabel.Hidden = false;
                BackgroundImage.Image = DesignHelper.Images.BackgroundLogo;
                LogoImage.Image = DesignHelper.Images.MainLogo;
                LeftImage.Hidden = false;
                RightImage.Hidden = false;
                ContactButton.Hidden = true;
                SupportButton.Hidden = true;
                ConnectWithUsButton.Hidden = true;
                return;
            }

            // An active model swaps the footer labels and shows all three buttons.
            // ButtonsVisibility below may then take some of them away again.
            PoweredByLabel.Hidden = false;
            CopyrightLabel.Hidden = true;
            VersionLabel.Hidden = true;
            ContactButton.Hidden = false;
            SupportButton.Hidden = false;
            ConnectWithUsButton.Hidden = false;

            // Without a branding colour the side images stay visible and BackgroundImage keeps its
            // current image. With a colour, the side images are hidden and the current image is
            // tinted.
            if (e.Value.BackgroundColor is null)
            {
                LeftImage.Hidden = false;
                RightImage.Hidden = false;
            }
            else
            {
                LeftImage.Hidden = true;
                RightImage.Hidden = true;
                var backgroundColor = NSColor.White;
                // The colour text is parsed by the FromHex extension, with White as the receiver,
                // and its result replaces White.
                backgroundColor = NsColorExtensions.FromHex(backgroundColor, e.Value.BackgroundColor);
                BackgroundImage.Image = BackgroundImage.Image.WithColor(backgroundColor);
            }

            // A missing logo falls back to the default one. A supplied logo is drawn with medium
            // interpolation.
            LogoImage.Image = e.Value.Logo is null
                ? DesignHelper.Images.MainLogo
                : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);

            // Buttons are taken out of the view hierarchy, not just hidden. Once removed, a button
            // does not come back when a later request sets its Hidden property to false.
            ButtonsVisibility(e.Value);

            // Items are built for all three buttons, including any that ButtonsVisibility has just
            // removed.
            var collectionProcessor = new PullUpCollectionProcessor(e.Value.ContactInformation);
            ContactButton.ActionViewItems = collectionProcessor.GetContactCollection();
            SupportButton.ActionViewItems = collectionProcessor.GetSupportCollection();
            ConnectWithUsButton.ActionViewItems = collectionProcessor.GetConnectWithUsCollection();
        }

        private void ButtonsVisibility(BrandingModel model)
        {
            // Each flag on ContactInformation decides on its own whether its button stays in the
            // view.
            if (!model.ContactInformation.ShouldShowContact)
            {
                ContactButton.RemoveFromSuperview();
            }

            if (!model.ContactInformation.ShouldShowSupport)
            {
                SupportButton.RemoveFromSuperview();
            }

            if (!model.ContactInformation.ShouldShowConnect)
            {
                ConnectWithUsButton.RemoveFromSuperview();
            }
        }

        /// <summary>
        /// Each outlet is disposed and set to null, so a second call skips it. After this call the
        /// other methods here would see null outlets.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (BackgroundImage != null)
            {
                BackgroundImage.Dispose();
                BackgroundImage = null;
            }

            if (ConnectWithUsButton != null)
            {
                ConnectWithUsButton.Dispose();
                ConnectWithUsButton = null;
            }

            if (ContactButton != null)
            {
                ContactButton.Dispose();
                ContactButton = null;
            }

            if (CopyrightLabel != null)
            {
                CopyrightLabel.Dispose();
                CopyrightLabel = null;
            }

            if (HeightConstraint != null)
            {
                HeightConstraint.Dispose();
                HeightConstraint = null;
            }

            if (LeftImage != null)
            {
                LeftImage.Dispose();
                LeftImage = null;
            }

            if (LoginBox != null)
            {
                LoginBox.Dispose();
                LoginBox = null;
            }

            if (LoginContainerView != null)
            {
                LoginContainerView.Dispose();
                LoginContainerView = null;
            }

            if (LogoImage != null)
            {
                LogoImage.Dispose();
                LogoImage = null;
            }

            if (PoweredByLabel != null)
            {
                PoweredByLabel.Dispose();
                PoweredByLabel = null;
            }

            if (RightImage != null)
            {
                RightImage.Dispose();
                RightImage = null;
            }

            if (SupportButton != null)
            {
                SupportButton.Dispose();
                SupportButton = null;
            }

            if (VersionLabel != null)
            {
                VersionLabel.Dispose();
                VersionLabel = null;
            }

            if (WidthConstraint != null)
            {
                WidthConstraint.Dispose();
                WidthConstraint = null;
            }
        }
    }
}
