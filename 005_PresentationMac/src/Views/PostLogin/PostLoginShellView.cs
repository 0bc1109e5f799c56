/*
 * Runs the post-login shell of the main window. On load it hooks the window's miniaturize event,
 * styles the storyboard views and binds them to PostLoginShellViewModel. It then loads branding on
 * a pool thread, navigates on the main thread and asks the view model to set up regions, while
 * registering five named container views as regions. Branding arrives through an interaction: each
 * request recolours the footer pull-up buttons and either shows the branded logo, tint and contact
 * buttons or restores the defaults. The two domain tabs share one command, and the selection flows
 * both ways through IsMyDomainsSelected, which restyles the tabs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using Presentation.Core.Helpers;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Annotations;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Controls.PullUpButtonControl;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Services;

using NLog;

using Application.Models;

namespace Presentation.Mac.Views.PostLogin
{
    [MvxFromStoryboard("PostLogin")]
    [MvxContentPresentation(WindowIdentifier = "Main")]
    [Register("PostLoginShellView")]
    public partial class PostLoginShellView : ShellViewController<PostLoginShellViewModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// Its only use here is the miniaturize log line.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(typeof(PostLoginShellView).FullName);
        private readonly NSColor _deactivatedTabBackground = NSColor.FromCalibratedRgb(248f, 250f, 251f);
        /// <summary>
        /// One colour serves the main panel's border and both tab borders, so the tab outlines
        /// match the panel.
        /// </summary>
        private readonly CGColor _mainViewBorderColor = NSColor.FromRgb(0.89f, 0.91f, 0.933f).CGColor;
        private readonly CGColor _mainViewShadowColor = NSColor.FromRgba(0.23f, 0.287f, 0.36f, 0.25f).CGColor;

        /// <summary>
        /// Monitor token returned by AppKit; it stays null unless timeout was enabled when the view
        /// appeared, and ViewDidDisappear passes it back to RemoveMonitor.
        /// </summary>
        private NSObject _monitorMouseMoveEvent;
        private bool _hasTabs;
        private bool _isMyDomainsSelected;
        /// <summary>
        /// Backing field kept so the setter can detach its handler from the previous interaction.
        /// </summary>
        private IMvxInteraction<BrandingModel> _interaction;

        /// <summary>
        /// Resolved from the IoC container on every read rather than cached.
        /// </summary>
        private static NSWindow ActiveWindow => Mvx.IoCProvider
            .Resolve<WindowsHolderService>().GetActiveOrLastWindow();

        /// <summary>
        /// Maps a region name to its host view and the controllers presented into it; ViewDidLoad
        /// adds the entries.
        /// </summary>
        public override Dictionary<string, MutableKeyValuePair<NSView, List<MvxViewController>>> Regions { get; protected set; }

        /// <summary>
        /// Bound one-way from HasDomains. The setter shows or hides the tab strip and moves the
        /// content: 108 when hidden, 178 when shown, a 70-point difference for the tab row.
        /// </summary>
        public bool HasTabs
        {
            get => _hasTabs;
            set
            {
                _hasTabs = value;
                TabsView.Hidden = !_hasTabs;
                ContentTopConstraint.Constant = TabsView.Hidden ? 108 : 178;
                
                MainView.WantsLayer = true;
                // The MinXMaxY corner stays square while the tabs are shown; it is rounded only
                // when the tab strip is hidden, giving four rounded corners.
                MainView.Layer.MaskedCorners = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MaxXMaxYCorner;

                if (TabsView.Hidden)
                {
                    MainView.Layer.MaskedCorners |= CACornerMask.MinXMaxYCorner;   
                }
            }
        }

        /// <summary>
        /// Two-way bound. The field is written before the tabs are restyled because
        /// SetTabButtonShadows reads this property; raising PropertyChanged lets the binding push
        /// the value back. Example: true makes MyDomainsButton active and deactivates
        /// CustomerDomainsButton, which gets the inner shadow.
        /// </summary>
        public bool IsMyDomainsSelected
        {
            get => _isMyDomainsSelected;
            set
            {
                _isMyDomainsSelected = value;
                
                SetActiveTab(_isMyDomainsSelected ? MyDomainsButton : CustomerDomainsButton);
                SetDeactivateTab(!_isMyDomainsSelected ? MyDomainsButton : CustomerDomainsButton);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter moves the Requested handler from the old interaction to the new one, so one
        /// interaction is subscribed at a time; a null previous value is skipped.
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

        /// <summary>
        /// Bound one-way from the view model; when true at disappearance, the miniaturize handler
        /// is left attached to the window.
        /// </summary>
        public bool IsAppMiniaturized { get; set; }

        public PostLoginShellView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Hover handlers are attached on each appearance and detached in ViewDidDisappear, so
        /// repeated appearances do not stack them.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            MyDomainsButton.HoverInAction += TabButtonHoverIn;
            MyDomainsButton.HoverOutAction += TabButtonHoverOut;
            CustomerDomainsButton.HoverInAction += TabButtonHoverIn;
            CustomerDomainsButton.HoverOutAction += TabButtonHoverOut;

            // Mouse moves are only watched when the view model has timeout enabled; each one is
            // republished as a MouseMovedMessage.
            if (ViewModel.IsTimeoutEnabled)
            {
                _monitorMouseMoveEvent = NSEvent.AddLocalMonitorForEventsMatchingMask(NSEventMask.MouseMoved, MouseMovedEvent);
            }
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            MyDomainsButton.HoverInAction -= TabButtonHoverIn;
            MyDomainsButton.HoverOutAction -= TabButtonHoverOut;
            CustomerDomainsButton.HoverInAction -= TabButtonHoverIn;
            CustomerDomainsButton.HoverOutAction -= TabButtonHoverOut;

            if (_monitorMouseMoveEvent != null)
            {
                NSEvent.RemoveMonitor(_monitorMouseMoveEvent);
            }

            if (!IsAppMiniaturized)
            {
                WindowWithEventDelegate.WillMiniaturizeRemove(ActiveWindow, AppWillMiniaturize);
            }
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Attached once per load; the matching removal happens in ViewDidDisappear unless the
            // app is miniaturized.
            WindowWithEventDelegate.WillMiniaturizeAdd(ActiveWindow, AppWillMiniaturize);
            // The UI defaults, such as HasTabs false and the white button scheme, are set before
            // bindings are applied, so bound values then replace them.
            InitializeUi();
            InitializeBindings();

            // GetBranding runs on the thread pool. Each ContinueWith has no options, so it runs
            // once the previous task ends, whatever its outcome. InvokeOnMainThread waits for
            // ProcessNavigation, so SetupRegions starts only after navigation has run, on a pool
            // thread.
            Task.Run(ViewModel.GetBranding)
                .ContinueWith(_ => InvokeOnMainThread(ProcessNavigation))
                .ContinueWith(_ => ViewModel.SetupRegions());

            // Prepare Regions - based on .storyboard configuration - target AppKit.NSView and corresponding controllers list
            Regions.TryAdd("MAIN_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(MainContainerView, new List<MvxViewController>()));
            Regions.TryAdd("USER_PROFILE_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(UserProfileContainerView, new List<MvxViewController>()));
            Regions.TryAdd("REFRESH_DATA_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(RefreshDataContainerView, new List<MvxViewController>()));
            Regions.TryAdd("TIMEOUT_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(TimeoutContainerView, new List<MvxViewController>()));
            Regions.TryAdd("MAIN_BOTTOM_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(BottomContainerView, new List<MvxViewController>()));
        }

        /// <summary>
        /// Applies code-only styling to the storyboard views; it runs before bindings exist.
        /// </summary>
        private void InitializeUi()
        {
            // The storyboard gives the background its default image, which a branding colour tints;
            // a view made without one gets it here.
            BackgroundImage.Image ??= DesignHelper.Images.BackgroundLogo;
            // The container uses the same radius and three corners as MainView, so its content is
            // clipped like the panel.
            MainContainerView.WantsLayer = true;
            MainContainerView.Layer.CornerRadius = 8;
            MainContainerView.Layer.MaskedCorners = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MaxXMaxYCorner;

            MainView.Shadow = new NSShadow();
            MainView.WantsLayer = true;
            MainView.Layer.CornerRadius = 8;
            MainView.Layer.BorderWidth = 1;
            MainView.Layer.BorderColor = _mainViewBorderColor;
            MainView.Layer.MaskedCorners = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MaxXMaxYCorner;
            MainView.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;
            MainView.Layer.ShadowColor = _mainViewShadowColor;
            // Offsets the shadow 10 points on each axis, with a radius of 16.
            MainView.Layer.ShadowOffset = new CGSize(10f,-10f);
            MainView.Layer.ShadowRadius = 16;

            TabsView.Shadow = new NSShadow();
            TabsView.WantsLayer = true;
            TabsView.Layer.CornerRadius = 8;
            // Only the two MaxY corners of the tab strip are rounded.
            TabsView.Layer.MaskedCorners = CACornerMask.MinXMaxYCorner | CACornerMask.MaxXMaxYCorner;

            PoweredByLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 12);
            CopyrightLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 12);
            VersionLabel.Font = DesignHelper.Font.IBMPlexSans(FontType.Light, 10);

            // Each pull-up button gets its own popup size and opens below itself.
            ContactButton.ActionViewSize = new CGSize(416, 400);
            ContactButton.ButtonText = "Contact";
            ContactButton.ShouldShowBelow = true;

            SupportButton.ActionViewSize = new CGSize(246, 120);
            SupportButton.ButtonText = "Support";
            SupportButton.ShouldShowBelow = true;

            ConnectWithUsButton.ActionViewSize = new CGSize(180, 160);
            ConnectWithUsButton.ButtonText = "Connect with us";
            ConnectWithUsButton.ShouldShowBelow = true;
            // The white scheme stays until a branding request chooses the inverted one.
            UseDefaultColorSchemeForButtons();

            // Both tabs share TabButtonActivatedCommand; this parameter, true here and false for
            // CustomerDomainsButton, tells the command which tab was clicked.
            MyDomainsButton.CommandParameter = true;
            MyDomainsButton.WantsLayer = true;
            MyDomainsButton.Layer.CornerRadius = 8;
            // Each tab rounds only its own outer corner, so the pair forms one rounded strip.
            MyDomainsButton.Layer.MaskedCorners = CACornerMask.MinXMinYCorner;
            MyDomainsButton.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 16);

            CustomerDomainsButton.CommandParameter = false;
            CustomerDomainsButton.WantsLayer = true;
            CustomerDomainsButton.Layer.CornerRadius = 8;
            CustomerDomainsButton.Layer.MaskedCorners = CACornerMask.MaxXMinYCorner;
            CustomerDomainsButton.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 16);


            // Shadows follow the current IsMyDomainsSelected value. HasTabs false hides the strip
            // until the HasDomains binding says otherwise.
            SetTabButtonShadows();
            HasTabs = false;

            if (!ViewModel.IsTimeoutEnabled)
            {
                // This applies only when timeout is disabled; otherwise the storyboard's trailing
                // constant is kept.
                RefreshDataContainerTrailingConstraint.Constant = 40;
            }
        }
        
        private void InitializeBindings()
        {
            var set = CreateBindingSet();
            set.Bind(this)
                .For(v => v.HasTabs)
                .To(vm => vm.HasDomains);
            set.Bind(this)
                .For(v => v.IsMyDomainsSelected)
                .To(vm => vm.IsMyDomainsSelected)
                .TwoWay();
            // The view model supplies the interaction object; assigning it through the setter
            // subscribes the branding handler.
            set.Bind(this)
                .For(view => view.UpdateUiInteraction)
                .To(vm => vm.ShouldUpdateUiInteraction)
                .OneWay();
            set.Bind(this)
               .For(view => view.IsAppMiniaturized)
               .To(vm => vm.IsAppMiniaturized)
               .OneWay();
            set.Bind(CopyrightLabel)
                .To(vm => vm.Copyright);
            set.Bind(VersionLabel)
                .To(vm => vm.Version);
            set.Bind(PoweredByLabel)
                .To(vm => vm.PoweredBy);
            // Support and Connect share BrandingItemClickCommand; ContactButton gets no click
            // command here.
            set.Bind(SupportButton)
                .To(vm => vm.BrandingItemClickCommand)
                .For(view => view.ItemClickCommand);
            set.Bind(ConnectWithUsButton)
                .To(vm => vm.BrandingItemClickCommand)
                .For(view => view.ItemClickCommand);
            set.Bind(MyDomainsButton)
                .To(vm => vm.TabButtonActivatedCommand)
                .For(view => view.ClickCommand);
            set.Bind(CustomerDomainsButton)
                .To(vm => vm.TabButtonActivatedCommand)
                .For(view => view.ClickCommand);
            set.Apply();
        }

        /// <summary>
        /// Called on the main thread from the load chain in ViewDidLoad.
        /// </summary>
        private void ProcessNavigation()
        {
            ViewModel.NavigateAndUpdateUi();
        }

        #region Event handlers

        /// <summary>
        /// Hovering a tab clears its inner shadow; hovering out recomputes both tabs' shadows from
        /// the selection.
        /// </summary>
        private void TabButtonHoverIn(object sender, EventArgs e)
        {
            if (sender is NSButton tab)
            {
                tab.RemoveInnerShadows();   
            }
        }

        private void TabButtonHoverOut(object sender, EventArgs e)
        {
            if (sender is BaseNsButton)
            {
                SetTabButtonShadows();
            }
        }

        #endregion

        /// <summary>
        /// Draws the border on every edge except Bottom, unlike SetDeactivateTab, and then
        /// recomputes the shadows.
        /// </summary>
        private void SetActiveTab(BaseNsButton button)
        {
            button.SetBorderFor(ViewExtensions.Edge.Left | ViewExtensions.Edge.Top | ViewExtensions.Edge.Right, 2, _mainViewBorderColor);
            button.ContentTintColor = DesignHelper.Colors.DarkText;
            button.Layer.BackgroundColor = DesignHelper.Colors.White.CGColor;
            SetTabButtonShadows();
        }

        /// <summary>
        /// Leaves shadows alone; the paired SetActiveTab call recomputes them.
        /// </summary>
        private void SetDeactivateTab(BaseNsButton button)
        {
            button.SetBorderFor(ViewExtensions.Edge.Left | ViewExtensions.Edge.Top | ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom, 2, _mainViewBorderColor);
            button.ContentTintColor = DesignHelper.Colors.DisabledText;
            button.Layer.BackgroundColor = _deactivatedTabBackground.CGColor;
        }

        /// <summary>
        /// Clears both tabs, then gives only the unselected tab a 16-point inner shadow that fades
        /// to transparent white. Example: with IsMyDomainsSelected false, MyDomainsButton is
        /// shadowed on its Right and Bottom edges.
        /// </summary>
        private void SetTabButtonShadows()
        {
            CustomerDomainsButton.RemoveInnerShadows();
            MyDomainsButton.RemoveInnerShadows();

            if (!IsMyDomainsSelected)
            {
                MyDomainsButton.AddInnerShadow(16,
                    ViewExtensions.Edge.Right | ViewExtensions.Edge.Bottom,
                    DesignHelper.Colors.Shadow,
                    NSColor.White.ColorWithAlphaComponent(0));
            }
            else
            {
                CustomerDomainsButton.AddInnerShadow(16,
                    ViewExtensions.Edge.Left | ViewExtensions.Edge.Bottom,
                    DesignHelper.Colors.Shadow,
                    NSColor.White.ColorWithAlphaComponent(0));
            }
        }

        /// <summary>
        /// The colour scheme is chosen first; a null branding value means the default scheme and
        /// the unbranded path.
        /// </summary>
        private void OnApplyBrandingInteractionRequested(object sender, MvxValueEventArgs<BrandingModel> e)
        {
            ApplyColorScheme(e.Value?.UseInvertedColorScheme ?? false);
            if (e.Value is {IsActive: true})
            {
                PoweredByLabel.Hidden = false;
                CopyrightLabel.Hidden = true;
                VersionLabel.Hidden = true;

                if (e.Value.BackgroundColor != null)
                {
                    NSColor fillColor = NSColor.White;
                    // The hex string from the branding model is parsed through the FromHex
                    // extension, starting from white.
                    fillColor = fillColor.FromHex(e.Value.BackgroundColor);
                    // Tints whichever background image is currently shown.
                    BackgroundImage.Image = BackgroundImage.Image.WithColor(fillColor);
                }
                // Falls back to the main logo when branding has none; a supplied logo is drawn
                // with medium interpolation.
                LogoImage.Image = e.Value.Logo == null
                    ? DesignHelper.Images.MainLogo
                    : e.Value.Logo.GetImage().SetImageInterpolation(NSImageInterpolation.Medium);

                // All three spacing constraints are turned off first, so ButtonsVisibility
                // re-enables only those between visible pairs.
                DisableConstraints();
                ButtonsVisibility(e.Value);
                // The three item lists for the pull-up menus are all built from the same
                // ContactInformation.
                var collectionProcessor = new PullUpCollectionProcessor(e.Value.ContactInformation);
                ContactButton.ActionViewItems = collectionProcessor.GetContactCollection();
                SupportButton.ActionViewItems = collectionProcessor.GetSupportCollection();
                ConnectWithUsButton.ActionViewItems = collectionProcessor.GetConnectWithUsCollection();
            }
            else
            {
                PoweredByLabel.Hidden = true;
                CopyrightLabel.Hidden = false;
                VersionLabel.Hidden = false;
                // Restores the default background and logo, and hides all three pull-up buttons.
                BackgroundImage.Image = DesignHelper.Images.BackgroundLogo;
                LogoImage.Image = DesignHelper.Images.MainLogo;
                ContactButton.Hidden = true;
                SupportButton.Hidden = true;
                ConnectWithUsButton.Hidden = true;
            }
        }
        
        /// <summary>
        /// Inverted scheme: placeholder colour at rest, dark text colour on hover and press.
        /// </summary>
        private void ApplyColorScheme(bool shouldInvertColors)
        {
            if (shouldInvertColors)
            {
                ContactButton.MainColor = DesignHelper.Colors.Placeholder;
                ContactButton.HoverColor = DesignHelper.Colors.DarkText;
                ContactButton.PressedColor = DesignHelper.Colors.DarkText;

                SupportButton.MainColor = DesignHelper.Colors.Placeholder;
                SupportButton.HoverColor = DesignHelper.Colors.DarkText;
                SupportButton.PressedColor = DesignHelper.Colors.DarkText;

                ConnectWithUsButton.MainColor = DesignHelper.Colors.Placeholder;
                ConnectWithUsButton.HoverColor = DesignHelper.Colors.DarkText;
                ConnectWithUsButton.PressedColor = DesignHelper.Colors.DarkText;
            }
            else
            {
                UseDefaultColorSchemeForButtons();
            }
        }
        
        /// <summary>
        /// Default scheme: white at rest, and white at 70% alpha on hover and press.
        /// </summary>
        private void UseDefaultColorSchemeForButtons()
        {
            ContactButton.MainColor = DesignHelper.Colors.White;
            ContactButton.HoverColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);
            ContactButton.PressedColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);

            SupportButton.MainColor = DesignHelper.Colors.White;
            SupportButton.HoverColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);
            SupportButton.PressedColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);

            ConnectWithUsButton.MainColor = DesignHelper.Colors.White;
            ConnectWithUsButton.HoverColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);
            ConnectWithUsButton.PressedColor = DesignHelper.Colors.White.ColorWithAlphaComponent(0.7f);
        }

        /// <summary>
        /// Only unhides buttons and enables constraints. Example: Contact and Connect shown without
        /// Support turns on only SpaceBtwContactAndConnect.
        /// </summary>
        private void ButtonsVisibility(BrandingModel model)
        {
            if (model.ContactInformation.ShouldShowContact)
            {
                ContactButton.Hidden = false;
            }
            if (model.ContactInformation.ShouldShowSupport)
            {
                SupportButton.Hidden = false;
                if (model.ContactInformation.ShouldShowContact)
                {
                    SpaceBtwContactAndSupport.Active = true;
                }
            }
            if (model.ContactInformation.ShouldShowConnect)
            {
                ConnectWithUsButton.Hidden = false;
                if (model.ContactInformation.ShouldShowContact)
                {
                    SpaceBtwContactAndConnect.Active = true;
                }
                if (model.ContactInformation.ShouldShowSupport)
                {
                    SpaceBtwSupportAndConnect.Active = true;
                }
            }
        }

        private void DisableConstraints()
        {
            SpaceBtwContactAndConnect.Active = false;
            SpaceBtwContactAndSupport.Active= false;
            SpaceBtwSupportAndConnect.Active = false;
        }

        /// <summary>
        /// Returning the same event lets AppKit keep dispatching it; the monitor only observes.
        /// </summary>
        private NSEvent MouseMovedEvent(NSEvent theEvent)
        {
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new MouseMovedMessage(theEvent));
            return theEvent;
        }
        
        /// <summary>
        /// Publishes a message carrying this view so subscribers can react before the window
        /// miniaturizes.
        /// </summary>
        private void AppWillMiniaturize(object sender, EventArgs e)
        {
            _logger.Info($"Window {ActiveWindow.GetType().Name} will miniaturize");
            Mvx.IoCProvider.Resolve<IMvxMessenger>().Publish(new AppWillMiniaturizeMessage(this));
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Declared with new, so it hides an inherited member of the same name; OnPropertyChanged
        /// raises this one.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name, for example IsMyDomainsSelected from that
        /// setter.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
