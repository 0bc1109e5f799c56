/*
 * Hosts the settings sheet: a column of four tab buttons, a content region where tab views are
 * presented, a domain picker and the save controls. ViewDidLoad styles the layers and tabs, covers
 * the region container with a loading spinner, registers "SETTINGS_REGION" and binds everything to
 * SettingsShellViewModel. Tab highlighting comes either from a button click or from the view
 * model's ActiveTab, and both paths go through ButtonOnActivated, which recolours the buttons and
 * moves the indicator constraint. Save As opens a popover whose content is a SettingSaveMenuView
 * created once in the constructor. Its Save and Save As events run the bound async commands, with
 * handlers attached in ViewDidAppear and detached in ViewDidDisappear.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using MvvmCross.Commands;
using MvvmCross.Platforms.Mac.Presenters.Attributes;
using MvvmCross.Platforms.Mac.Views;
using Presentation.Core.ViewModels.Settings;
using Presentation.Mac.Controls;
using Presentation.Mac.CustomControls;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Converters;
using Presentation.Mac.Helpers.MvvmCross;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Views.Settings
{
    /// <summary>
    /// Registered under this name for the native runtime, shown as a sheet on the window identified
    /// as "Main" and loaded from the "Settings" storyboard.
    /// </summary>
    [Register("SettingsShellView")]
    [MvxSheetPresentation(WindowIdentifier = "Main")]
    [MvxFromStoryboard("Settings")]
    public class SettingsShellView : ShellViewController<SettingsShellViewModel>
    {
        /// <summary>
        /// Created once in the constructor and reused as the content of every Save As popover. The
        /// handlers on it are tied to the appear/disappear cycle.
        /// </summary>
        private readonly SettingSaveMenuView _settingSaveMenuView;
        /// <summary>
        /// Last highlighted tab. It is null until the first activation, so that first activation
        /// has nothing to deactivate.
        /// </summary>
        private NSButton _prevSelectedButton;
        /// <summary>
        /// Order matters: a button's index in this list sets the indicator's offset in
        /// SetActiveTab. The constructor's empty list is replaced in InitializeTabs.
        /// </summary>
        private List<NSButton> _tabs;
        private Type _activeTab;
        private bool _canUseSaveAsCommand;
        private bool _isDomainsFieldVisible;

        /// <summary>
        /// Bound to the view model's ActiveTab. The setter matches the type against four settings
        /// view models and highlights the matching button. Any other type, including null, is
        /// stored without changing the highlight.
        /// </summary>
        public Type ActiveTab
        {
            get => _activeTab;
            set
            {
                _activeTab = value;

                // ButtonOnActivated is called directly rather than raising Activated, so only the
                // highlight changes and the button's bound Show command is not run again.
                if (_activeTab == typeof(SettingsGeneralViewModel))
                    ButtonOnActivated(GeneralButton, EventArgs.Empty);

                if (_activeTab == typeof(SettingsDeviceRedirectionViewModel))
                    ButtonOnActivated(DeviceRedirectionButton, EventArgs.Empty);

                if (_activeTab == typeof(SettingsAudioAndVideoViewModel))
                    ButtonOnActivated(AudioAndVideoButton, EventArgs.Empty);

                if (_activeTab == typeof(SettingsDisplayViewModel))
                    ButtonOnActivated(DisplayButton, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Exactly one of the two save buttons is visible: Save As when the flag is true, plain
        /// Save otherwise.
        /// </summary>
        public bool CanUseSaveAsCommand
        {
            get => _canUseSaveAsCommand;
            set
            {
                _canUseSaveAsCommand = value;
                SaveAsButton.Hidden = !_canUseSaveAsCommand;
                SaveButton.Hidden = _canUseSaveAsCommand;
            }
        }

        /// <summary>
        /// Driven by the view model's IsUserAdmin binding, so the domain picker appears only for
        /// admins.
        /// </summary>
        public bool IsDomainsFieldVisible
        {
            get => _isDomainsFieldVisible;
            set
            {
                _isDomainsFieldVisible = value;
                DomainsTextField.Hidden = !_isDomainsFieldVisible;
            }
        }

        /// <summary>
        /// Filled by binding from the view model and run by the popover menu's Save and Save As
        /// events.
        /// </summary>
        public IMvxAsyncCommand SaveSettingCommand { get; set; }
        public IMvxAsyncCommand SaveAsSettingCommand { get; set; }

        /// <summary>
        /// Maps a region name to its container view and the controllers presented into it.
        /// InitializeUi adds the settings region with TryAdd, so an existing entry under that name
        /// is kept.
        /// </summary>
        public override Dictionary<string, MutableKeyValuePair<NSView, List<MvxViewController>>> Regions { get; protected set; }

        /// <summary>
        /// Called by the native runtime before outlets are connected, so it only prepares the save
        /// menu controller. The `as` cast leaves the field null if the storyboard entry is a
        /// different controller type.
        /// </summary>
        public SettingsShellView(IntPtr handle) : base(handle)
        {
            var settingsStoryboard = NSStoryboard.FromName("Settings", null);
            _tabs = new List<NSButton>();

            _settingSaveMenuView = settingsStoryboard.InstantiateControllerWithIdentifier("SettingSaveMenuView") as SettingSaveMenuView;
        }

        /// <summary>
        /// Subscriptions made here are removed in ViewDidDisappear, so repeated appearances do not
        /// stack handlers.
        /// </summary>
        public override void ViewDidAppear()
        {
            _settingSaveMenuView.OnSaveButton += SettingSaveMenuViewOnOnSaveButton;
            _settingSaveMenuView.OnSaveAsButton += SettingSaveMenuViewOnOnSaveAsButton;
            DomainsTextField.OnMouseEntered += OnMouseEntered;
            DomainsTextField.OnMouseExited += OnMouseExited;

            SaveAsButton.Command = new MvxCommand(SaveAsActivated);
            // This runs after the bindings applied in ViewDidLoad. It overrides the value from the
            // WasChanged binding until that binding next updates it.
            SaveAsButton.Enabled = false;

            base.ViewDidAppear();
        }

        public override void ViewDidDisappear()
        {
            _settingSaveMenuView.OnSaveButton -= SettingSaveMenuViewOnOnSaveButton;
            _settingSaveMenuView.OnSaveAsButton -= SettingSaveMenuViewOnOnSaveAsButton;
            DomainsTextField.OnMouseEntered -= OnMouseEntered;
            DomainsTextField.OnMouseExited -= OnMouseExited;

            base.ViewDidDisappear();
        }

        /// <summary>
        /// UI setup runs before bindings because applying the ActiveTab binding can call
        /// ButtonOnActivated, which needs the populated _tabs list and the styled indicator.
        /// </summary>
        public override void ViewDidLoad()
        {
            base.ViewDidLoad();

            InitializeUi();
            InitializeBindings();
        }

        private void InitializeUi()
        {
            // The layer must be enabled before View.Layer is touched; the following lines assume
            // it exists.
            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            View.Layer.CornerRadius = 8;
            View.Layer.BorderWidth = 1;
            View.Layer.BorderColor = NSColor.FromRgb(0.89f, 0.91f, 0.933f).CGColor;

            TabIndicatorView.WantsLayer = true;
            TabIndicatorView.Shadow = new NSShadow();
            TabIndicatorView.Layer.ShadowOpacity = 1;
            TabIndicatorView.Layer.ShadowColor = NSColor.FromRgba(0.23f, 0.287f, 0.36f, 0.25f).CGColor;
            TabIndicatorView.Layer.ShadowOffset = new CGSize(10, 0);
            TabIndicatorView.Layer.ShadowRadius = 10;
            TabIndicatorView.Layer.BackgroundColor = NSColor.White.CGColor;
            // The storyboard's indicator line, the only subview of TabIndicatorView; made here when
            // the view was loaded without it.
            if (TabIndicatorView.Subviews.Length == 0)
                TabIndicatorView.AddSubview(new NSView(TabIndicatorView.Bounds));
            // The indicator's first subview is the coloured line that marks the selected tab.
            TabIndicatorView.Subviews[0].WantsLayer = true;
            TabIndicatorView.Subviews[0].Layer.BackgroundColor = DesignHelper.Colors.Primary.CGColor;

            DomainsTextField.Type = FenleLioTextFieldType.ComboBox2;
            DomainsTextField.BorderColor = NSColor.Clear;
            // Makes the field pill-shaped: a height of 32 with a border width of 1 gives 32 / 2 -
            // 2 = 14.
            DomainsTextField.BorderRadius = (int)(DomainsTextField.Frame.Height / 2) - (2 * DomainsTextField.BorderWidth);
            // Using the same colour for the inactive state keeps the text from changing colour
            // when the field loses focus.
            DomainsTextField.InactiveTextColor = DomainsTextField.TextColor;
            DomainsTextField.LineBreakMode = NSLineBreakMode.TruncatingTail;

            ResetToDefaultButton.SetSecondaryButtonStyle();

            SaveAsButton.Image = DesignHelper.Images.TriangleArrowDown;
            SaveAsButton.ImageAlignment = NSImageAlignment.ImageRight;

            SaveAsButton.SetPrimaryButtonStyle();
            SaveButton.SetPrimaryButtonStyle();

            InitializeTabs();
            SetupLoadingPlaceholder();

            // The container view starts with an empty controller list; presented tab views are
            // tracked in it.
            Regions.TryAdd("SETTINGS_REGION", new MutableKeyValuePair<NSView, List<MvxViewController>>(SettingsContainerView, new List<MvxViewController>()));
        }

        private void InitializeTabs()
        {
            // Replaces the constructor's empty list. Index order (General 0, Display 1,
            // DeviceRedirection 2, AudioAndVideo 3) fixes where the indicator lands for each tab.
            _tabs = new List<NSButton>
            {
                GeneralButton,
                DisplayButton,
                DeviceRedirectionButton,
                AudioAndVideoButton
            };

            foreach (var tab in _tabs)
            {
                tab.Bordered = false;
                tab.Font = DesignHelper.Font.IBMPlexSans(FontType.Medium, 16);
                // Clicks update the highlight here, while the bindings on the same buttons run the
                // view model's Show commands.
                tab.Activated += ButtonOnActivated;
                tab.Alignment = NSTextAlignment.Left;
                // Every tab starts in the inactive colour; the highlight comes later from a click
                // or from ActiveTab.
                SetDeactivateTab(tab);
            }
        }

        /// <summary>
        /// Covers the region container with a white view 60 points taller than it, holding a 16x16
        /// spinner centred within it. The cover is added as the container's last subview at load
        /// time.
        /// </summary>
        private void SetupLoadingPlaceholder()
        {
            var size = SettingsContainerView.Bounds.Size;
            size.Height += 60;
            var loading = new NSView(new CGRect(new CGPoint(0, 0), size));
            loading.WantsLayer = true;
            loading.Layer.BackgroundColor = NSColor.White.CGColor;

            var loadingView = new NSProgressIndicator();
            loadingView.Hidden = false;
            loadingView.Style = NSProgressIndicatorStyle.Spinning;
            loadingView.ControlTint = NSControlTint.Blue;
            loadingView.StartAnimation(null);

            loading.AddSubview(loadingView);

            loadingView.SetSizeAndCenter(16, 16);

            SettingsContainerView.AddSubview(loading);
        }

        private void InitializeBindings()
        {
            var set = CreateBindingSet();

            // The domain list reaches the field one way, converted into the popup view it shows.
            set.Bind(DomainsTextField)
                .For(nameof(DomainsTextField.ComboBoxPopupView))
                .To(vm => vm.DomainsOptions)
                .OneWay()
                .WithConversion<FenleLioComboBoxWthSearchPopupViewConversion>();

            // Two-way, so picking a domain writes SelectedDomainIndex back and view model changes
            // move the selection.
            set.Bind(DomainsTextField)
                .For(v => v.SelectedIndex)
                .To(vm => vm.SelectedDomainIndex)
                .TwoWay();

            set.Bind(ResetToDefaultButton)
                .For(v => v.Command)
                .To(vm => vm.ResetSettingCommand);

            set.Bind(CloseButton)
                .To(vm => vm.CloseCommand);

            set.Bind(GeneralButton)
                .To(vm => vm.ShowGeneralSettingCommand);

            set.Bind(DisplayButton)
                .To(vm => vm.ShowDisplaySettingCommand);

            set.Bind(DeviceRedirectionButton)
                .To(vm => vm.ShowDeviceRedirectionSettingCommand);

            set.Bind(AudioAndVideoButton)
                .To(vm => vm.ShowAudioAndVideoSettingCommand);

            // These bindings target this view's own properties, so the setters above react to view
            // model changes.
            set.Bind(this)
                .For(v => v.CanUseSaveAsCommand)
                .To(vm => vm.CanUseSaveAsCommand);

            set.Bind(this)
                .For(v => v.IsDomainsFieldVisible)
                .To(vm => vm.IsUserAdmin);

            set.Bind(this)
                .For(v => v.SaveSettingCommand)
                .To(vm => vm.SaveSettingCommand);

            set.Bind(this)
                .For(v => v.SaveAsSettingCommand)
                .To(vm => vm.SaveAsSettingCommand);

            set.Bind(this)
                .For(v => v.ActiveTab)
                .To(vm => vm.ActiveTab);

            // Save As is clickable only while the view model reports that something changed.
            set.Bind(SaveAsButton)
                .For(v => v.Enabled)
                .To(vm => vm.WasChanged)
                .OneWay();

            set.Bind(SaveButton)
                .For(v => v.Command)
                .To(vm => vm.SaveSettingCommand);

            // None of the bindings above take effect until this call.
            set.Apply();
        }

        /// <summary>
        /// Runs the bound Save As command when the popover menu's Save As entry is chosen.
        /// </summary>
        private async void SettingSaveMenuViewOnOnSaveAsButton(object sender, EventArgs e)
        {
            await SaveAsSettingCommand?.ExecuteAsync();
        }

        /// <summary>
        /// Runs the bound Save command when the popover menu's Save entry is chosen.
        /// </summary>
        private async void SettingSaveMenuViewOnOnSaveButton(object sender, EventArgs e)
        {
            await SaveSettingCommand?.ExecuteAsync();
        }

        /// <summary>
        /// Hover highlight for the domain field: draws a light blue 2-point border on its focused
        /// view. Senders that are not FenleLioTextField are ignored.
        /// </summary>
        private static void OnMouseEntered(object sender, EventArgs e)
        {
            if (!(sender is FenleLioTextField view))
                return;

            view.FocusedView.Layer.BorderColor = DesignHelper.Colors.LightBlue.CGColor;
            view.FocusedView.Layer.BorderWidth = 2;
        }

        private static void OnMouseExited(object sender, EventArgs e)
        {
            if (!(sender is FenleLioTextField view))
                return;

            // The width stays at 2, so leaving hides the border by making it transparent rather
            // than removing it.
            view.FocusedView.Layer.BorderColor = NSColor.Clear.CGColor;
            view.FocusedView.Layer.BorderWidth = 2;
        }

        /// <summary>
        /// Builds a new popover on each click but reuses the same menu controller. The arrow points
        /// up while the menu is open and returns to down when the delegate reports the close.
        /// </summary>
        private void SaveAsActivated()
        {
            var popover = new NSPopover();

            PopoverDelegate popoverDelegate = new PopoverDelegate();
            EventHandler onClose = null;
            // The handler removes itself on first close, so the delegate holds no reference to it
            // afterwards.
            onClose = (innerSender, args) =>
            {
                popoverDelegate.OnClose -= onClose;
                SaveAsButton.ImageAlignment = NSImageAlignment.ImageRight;
                SaveAsButton.Image = DesignHelper.Images.TriangleArrowDown;
            };
            popoverDelegate.OnClose += onClose;

            popover.Delegate = popoverDelegate;
            // Semitransient: the popover closes when the user interacts with the window holding
            // the Save As button.
            popover.Behavior = NSPopoverBehavior.Semitransient;
            popover.ContentViewController = _settingSaveMenuView;

            // The menu view is given the current popover, replacing any from an earlier click.
            _settingSaveMenuView.Popover = popover;

            // The menu is as wide as the Save As button and 96 points tall.
            popover.ContentViewController.View.Frame = new CGRect(0, 0, SaveAsButton.Frame.Width, 96);

            popover.Show(SaveAsButton.Bounds, SaveAsButton, NSRectEdge.MinYEdge);

            SaveAsButton.ImageAlignment = NSImageAlignment.ImageRight;
            SaveAsButton.Image = DesignHelper.Images.TriangleArrowUp;
        }

        /// <summary>
        /// Shared by tab clicks and the ActiveTab setter. It deactivates the previous tab, then
        /// activates the sender. Reactivating the same button deactivates it and then activates it
        /// again, so it stays highlighted.
        /// </summary>
        private void ButtonOnActivated(object sender, EventArgs e)
        {
            if (!(sender is NSButton senderButton))
                return;

            if (_prevSelectedButton != null)
                SetDeactivateTab(_prevSelectedButton);

            _prevSelectedButton = senderButton;
            SetActiveTab(senderButton);
        }

        private void SetActiveTab(NSButton button)
        {
            button.ContentTintColor = DesignHelper.Colors.Primary;
            // Offset = index * 40 + 11: for example, Display at index 1 gives 51 and AudioAndVideo
            // at index 3 gives 131.
            TabIndicatorViewConstraint.Constant = _tabs.IndexOf(button) * 40 + 11;
        }

        private static void SetDeactivateTab(NSButton button)
        {
            // Inactive tabs take the placeholder colour; only the active tab uses the primary
            // colour.
            button.ContentTintColor = DesignHelper.Colors.Placeholder;
        }

        /// <summary>
        /// Outlets are connected by name from the storyboard after construction and are available
        /// from ViewDidLoad on.
        /// </summary>
        [Outlet]
        private NSButton AudioAndVideoButton { get; set; }

        [Outlet]
        private NSButton CloseButton { get; set; }

        [Outlet]
        private NSButton DeviceRedirectionButton { get; set; }

        [Outlet]
        private NSButton DisplayButton { get; set; }

        [Outlet]
        private FenleLioTextField DomainsTextField { get; set; }

        [Outlet]
        private NSButton GeneralButton { get; set; }

        [Outlet]
        private FenleLioButton ResetToDefaultButton { get; set; }

        [Outlet]
        private FenleLioButton SaveAsButton { get; set; }

        [Outlet]
        private FenleLioButton SaveButton { get; set; }

        [Outlet]
        private NSView SettingsContainerView { get; set; }

        [Outlet]
        private NSView TabIndicatorView { get; set; }

        [Outlet]
        private NSLayoutConstraint TabIndicatorViewConstraint { get; set; }

        /// <summary>
        /// Disposes each outlet that is still set and clears its property, so a second call skips
        /// those already released. After it runs, any member that touches an outlet finds null.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (AudioAndVideoButton != null)
            {
                AudioAndVideoButton.Dispose();
                AudioAndVideoButton = null;
            }

            if (CloseButton != null)
            {
                CloseButton.Dispose();
                CloseButton = null;
            }

            if (DeviceRedirectionButton != null)
            {
                DeviceRedirectionButton.Dispose();
                DeviceRedirectionButton = null;
            }

            if (DisplayButton != null)
            {
                DisplayButton.Dispose();
                DisplayButton = null;
            }

            if (DomainsTextField != null)
            {
                DomainsTextField.Dispose();
                DomainsTextField = null;
            }

            if (GeneralButton != null)
            {
                GeneralButton.Dispose();
                GeneralButton = null;
            }

            if (ResetToDefaultButton != null)
            {
                ResetToDefaultButton.Dispose();
                ResetToDefaultButton = null;
            }

            if (SaveAsButton != null)
            {
                SaveAsButton.Dispose();
                SaveAsButton = null;
            }

            if (SaveButton != null)
            {
                SaveButton.Dispose();
                SaveButton = null;
            }

            if (SettingsContainerView != null)
            {
                SettingsContainerView.Dispose();
                SettingsContainerView = null;
            }

            if (TabIndicatorView != null)
            {
                TabIndicatorView.Dispose();
                TabIndicatorView = null;
            }

            if (TabIndicatorViewConstraint != null)
            {
                TabIndicatorViewConstraint.Dispose();
                TabIndicatorViewConstraint = null;
            }
        }
    }
}
