/*
 * Shows the signed-in user's round profile button and, when it is clicked, a popover menu holding
 * the title, user name, sign-out and settings commands. Bindings from UserProfileViewModel feed
 * the photo, the personal-user flag and the inverted-colour flag into properties whose setters
 * restyle the button or pass values on to the shared menu controller. Hover, mouse-down and click
 * handlers are attached when the view appears and detached when it disappears. While the popover
 * is open, the view listens to the active window's resize, full-screen and resign-key events and
 * closes the popover on any of them. The delegate's close callback then removes those listeners
 * and clears the visible flag.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.PostLogin;
using Presentation.Mac.Controls;
using Presentation.Mac.Controls.NewControls.Buttons;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Services;
using System;

namespace Presentation.Mac.Views.PostLogin
{
    [MvxFromStoryboard("PostLogin")]
    [Region("USER_PROFILE_REGION", SkipNavigation = true)]
    [Register("UserProfileView")]
    public class UserProfileView : MvxViewController<UserProfileViewModel>
    {
        /// <summary>
        /// Translucent grey fill with 0.2 alpha, used while the pointer is over the button.
        /// </summary>
        private readonly CGColor _backgroundColor = NSColor.FromRgba(141, 141, 141, 0.2f).CGColor;
        /// <summary>
        /// Created once in the constructor and reused as the content of every new popover. Bindings
        /// write to it directly, so its values are set even before any popover exists.
        /// </summary>
        private readonly UserProfileMenuView _userMenuView;
        /// <summary>
        /// Lets the click handler keep the hover styling instead of falling back to the resting
        /// design.
        /// </summary>
        private bool _isHovered;
        
        private NSPopover _popover;
        private PopoverDelegate _popoverDelegate;
        /// <summary>
        /// Set when the popover is shown and cleared only in OnClose. ClosePopoverWhenIsVisible
        /// reads it to decide whether a click opens or closes the menu.
        /// </summary>
        private bool _isPopoverVisible;

        private bool _hideSettings;
        private byte[] _userProfilePhoto;

        private bool _shouldUseInvertedColors;

        public bool HideSettings
        {
            get => _hideSettings;
            set
            {
                _hideSettings = value;
                // Forwarded so the menu controller sees the same value that the popover height
                // calculation uses.
                _userMenuView.HideSettings = _hideSettings;
            }
        }
        
        public byte[] UserProfilePhoto
        {
            get => _userProfilePhoto;
            set
            {
                _userProfilePhoto = value;
                // A null photo leaves the button's current image in place.
                if (_userProfilePhoto != null)
                {
                    UserMenuButton.Image = _userProfilePhoto.GetImage();
                }
            }
        }

        public bool ShouldUseInvertedColors
        {
            get => _shouldUseInvertedColors;
            set
            { 
                _shouldUseInvertedColors = value;
                // Restyles right away. Hover state is not considered here.
                if(value)
                    UserMenuButtonInvertedDesign();
                else
                    UserMenuButtonDefaultDesign();
            }
        }
        
        #region Initialize

        public UserProfileView(IntPtr handle) : base(handle)
        {
            // Taken from the same "PostLogin" storyboard by identifier. The `as` cast yields null
            // if that controller has another type.
            _userMenuView =
                NSStoryboard.FromName("PostLogin", null).InstantiateControllerWithIdentifier("UserProfileMenuView") as UserProfileMenuView;
        }

        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            // Attached here and removed in ViewDidDisappear, so repeated appearances don't stack
            // handlers. ClickCommand is simply replaced each time.
            UserMenuButton.HoverInAction += HoverIn;
            UserMenuButton.HoverOutAction += HoverOut;
            UserMenuButton.MouseDownAction += MouseDown;
            UserMenuButton.ClickCommand = new MvxCommand(UserMenuButtonOnActivated);
        }

        public override void ViewDidDisappear()
        {
            base.ViewDidDisappear();
            UserMenuButton.HoverInAction -= HoverIn;
            UserMenuButton.HoverOutAction -= HoverOut;
            UserMenuButton.MouseDownAction -= MouseDown;

            // With no delegate, no popover was ever opened, so there is nothing to close or
            // detach.
            if(_popoverDelegate == null)
            {
                return;
            }
            // Calling OnClose directly removes the window listeners and clears the flag now,
            // before the delegate's handler is detached below.
            if (ClosePopoverWhenIsVisible())
            {
                OnClose(this, EventArgs.Empty);
            }
            _popoverDelegate.OnClose -= OnClose;
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            UserMenuButton.WantsLayer = true;
            // Half the height rounds a square button into a circle; for example, a height of 32
            // gives a radius of 16.
            UserMenuButton.Layer.CornerRadius = UserMenuButton.Frame.Height / 2;
            UserMenuButton.Layer.BorderColor = DesignHelper.Colors.White.CGColor;
            UserMenuButton.Layer.BorderWidth = 1;
        }

        #endregion

        #region Bindings

        private void InitializeBindings()
        {
            // Runs from ViewDidLoad after the outlets are connected, because the bound setters
            // touch UserMenuButton.
            var set = this.CreateBindingSet<UserProfileView, UserProfileViewModel>();
            set.Bind(this).For(view => view.UserProfilePhoto).To(vm => vm.Photo);
            // Settings are hidden exactly when the user is a personal user.
            set.Bind(this).For(view => view.HideSettings).To(viewModel => viewModel.IsPersonalUser);
            set.Bind(this).For(t => t.ShouldUseInvertedColors).To(v => v.ShouldUseInvertedColors);
            set.Bind(_userMenuView).For(view => view.Title).To(vm => vm.Title);
            set.Bind(_userMenuView).For(view => view.UserName).To(vm => vm.UserName);
            set.Bind(_userMenuView).For(view => view.SingOutCommand).To(vm => vm.SingOutCommand);
            set.Bind(_userMenuView).For(view => view.SettingsCommand).To(vm => vm.SettingsCommand);
            set.Apply();
        }

        #endregion

        #region Events

        void HoverIn(object sender, EventArgs e)
        {
            _isHovered = true;
            // The hover border is drawn at width 2 instead of 1. In inverted mode it uses the
            // placeholder colour instead of white.
            UserMenuButton.Layer.BorderColor = ShouldUseInvertedColors ? DesignHelper.Colors.Placeholder.CGColor : DesignHelper.Colors.White.CGColor;
            UserMenuButton.Layer.BorderWidth = 2;
            UserMenuButton.Layer.BackgroundColor = _backgroundColor;
        }

        void HoverOut(object sender, EventArgs e)
        {
            _isHovered = false;
            if(ShouldUseInvertedColors)
                UserMenuButtonInvertedDesign();
            else
                UserMenuButtonDefaultDesign();
        }

        void MouseDown(object sender, EventArgs e)
        {
            // The pressed state keeps the thick border but clears the background, which sets it
            // apart from the hover fill.
            UserMenuButton.Layer.BorderColor = ShouldUseInvertedColors ? DesignHelper.Colors.Placeholder.CGColor : NSColor.White.CGColor;
            UserMenuButton.Layer.BorderWidth = 2;
            UserMenuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
        }

        private void UserMenuButtonInvertedDesign()
        {
            UserMenuButton.Layer.BorderColor = DesignHelper.Colors.Placeholder.CGColor;
            UserMenuButton.Layer.BorderWidth = 1;
            UserMenuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
            // Only the stock default photo is tinted; a user's own photo is left untouched.
            if (UserMenuButton.Image != null && UserMenuButton.Image.Equals(DesignHelper.Images.DefaultPhoto))
                UserMenuButton.Image = DesignHelper.Images.DefaultPhoto.WithColor(DesignHelper.Colors.Placeholder);
        }
        
        private void UserMenuButtonDefaultDesign()
        {
            UserMenuButton.Layer.BorderColor = DesignHelper.Colors.White.CGColor;
            UserMenuButton.Layer.BorderWidth = 1;
            UserMenuButton.Layer.BackgroundColor = NSColor.Clear.CGColor;
            if (UserMenuButton.Image != null && UserMenuButton.Image.Equals(DesignHelper.Images.DefaultPhoto))
                UserMenuButton.Image = DesignHelper.Images.DefaultPhoto.WithColor(DesignHelper.Colors.White);
        }

        private void InitializePopover()
        {
            // The listeners attach to whichever window the service reports as active or last used.
            var mainWindow = Mvx.IoCProvider.Resolve<WindowsHolderService>().GetActiveOrLastWindow();
            // Removing the handlers first keeps them from being registered twice on the same
            // window.
            UnsubscribeEvents();
            WindowWithEventDelegate.WillResizeAdd(mainWindow, WillResize);
            WindowWithEventDelegate.WillEnterFullScreenAdd(mainWindow, MainWindowOnWillEnterFullScreen);
            WindowWithEventDelegate.DidResignKeyAdd(mainWindow, MainWindowOnDidResignKey);
    
            _popover = new NSPopover();
            _popoverDelegate = new PopoverDelegate();
            _popoverDelegate.OnClose += OnClose;
            _popover.Delegate = _popoverDelegate;
            // With Semitransient behaviour, AppKit may close the popover on its own. The
            // delegate's close event then resets the state through OnClose.
            _popover.Behavior = NSPopoverBehavior.Semitransient;
            _popover.ContentViewController = _userMenuView;
            _userMenuView.Popover = _popover;
            _userMenuView.HideSettings = HideSettings;
            // The width is fixed at 272. The height is 141 without settings and 181 with them, so
            // the settings entry accounts for 40 points.
            _popover.ContentViewController.View.Frame = new CGRect(0, 0, 272, HideSettings ? 141 : 181);
            // Anchored to the bounds of the superview, on its MinY edge.
            _popover.Show(View.Superview.Bounds, View.Superview, NSRectEdge.MinYEdge);
            _isPopoverVisible = true;
        }

        private void UserMenuButtonOnActivated()
        {
            // Acts as a toggle. If the popover is visible, the click closes it; otherwise a new
            // popover and delegate are built.
            if (!ClosePopoverWhenIsVisible())
            {
                InitializePopover();
            }
            
            // The pointer is still over the button after the click, so the hover look is restored
            // and the resting design is skipped.
            if (_isHovered)
            {
                UserMenuButton.Layer.BorderWidth = 2;
                UserMenuButton.Layer.BackgroundColor = _backgroundColor;
                UserMenuButton.Layer.BorderColor = ShouldUseInvertedColors ? DesignHelper.Colors.DarkText.CGColor : DesignHelper.Colors.White.CGColor;   
                return;
            }
            
            if(ShouldUseInvertedColors)
                UserMenuButtonInvertedDesign();
            else
                UserMenuButtonDefaultDesign();
        }

        private bool ClosePopoverWhenIsVisible()
        {
            if (!_isPopoverVisible)
            {
                return false;
            }
            
            // The flag stays true here; it is reset when OnClose runs.
            _popover.Close();

            return true;
        }

        private void OnClose(object sender, EventArgs args)
        {
            // Reached either from the delegate's close event or directly from ViewDidDisappear.
            UnsubscribeEvents();
            _isPopoverVisible = false;
        }

        #endregion

        private void UnsubscribeEvents()
        {
            // Uses the same lookup as InitializePopover, so the removals target whatever window
            // the service returns at this moment.
            var mainWindow = Mvx.IoCProvider.Resolve<WindowsHolderService>().GetActiveOrLastWindow();
            WindowWithEventDelegate.WillResizeRemove(mainWindow, WillResize);
            WindowWithEventDelegate.WillEnterFullScreenRemove(mainWindow, MainWindowOnWillEnterFullScreen);
            WindowWithEventDelegate.DidResignKeyRemove(mainWindow, MainWindowOnDidResignKey);
        }

        private void WillResize(object sender, EventArgs eventArgs) => ClosePopoverWhenIsVisible();

        /// <summary>
        /// Losing key status reuses the full-screen handler. All three window events end by closing
        /// the popover if it is visible.
        /// </summary>
        private void MainWindowOnDidResignKey(object sender, EventArgs e) => MainWindowOnWillEnterFullScreen(sender, e);

        private void MainWindowOnWillEnterFullScreen(object sender, EventArgs e) => ClosePopoverWhenIsVisible();

        [Outlet]
        private BaseNsButton UserMenuButton { get; set; }

        /// <summary>
        /// Disposes the button outlet and sets it to null. The null check means a second call does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (UserMenuButton != null)
            {
                UserMenuButton.Dispose();
                UserMenuButton = null;
            }
        }
    }
}
