/*
 * A macOS control that loads its content from a nib, shows a text label beside a triangle image,
 * and recolors both as the mouse enters, leaves, presses and releases. A release while the pointer
 * is still inside opens a transient popover holding a PullUpButtonActionViewController built from
 * ActionViewItems and ActionViewSize, and the text of any clicked item is passed to
 * ItemClickCommand. When PopoverDelegate reports the close, the triangle points down again and
 * that opening's objects are unhooked and disposed. _isMouseHovered and _isActionViewOpened are
 * shared by the mouse handlers and the close handler to choose the color and the triangle
 * direction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AppKit;
using Foundation;
using Presentation.Mac.Controls.PullUpButtonControl.Models;
using CoreGraphics;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;
using MvvmCross.Base;

namespace Presentation.Mac.Controls.PullUpButtonControl {
    /// <summary>
    /// Registers the class with the Objective-C runtime under this name so nibs can refer to it.
    /// </summary>
    [Register("PullUpButton")]
    public class PullUpButton : NSControl, INotifyPropertyChanged {

        /// <summary>
        /// The three color states start from the design palette; InitializeUi paints the main
        /// color.
        /// </summary>
        private NSColor _mainColor = DesignHelper.Colors.Primary;
        private NSColor _hoverColor = DesignHelper.Colors.PrimaryHover;
        private NSColor _pressedColor = DesignHelper.Colors.PrimaryPressed;
        private List<IPullUpButtonCollectionItemModel> _actionViewItems = new List<IPullUpButtonCollectionItemModel>();
        /// <summary>
        /// Set by MouseEntered and MouseExited; MouseUp opens the popover only while this is true.
        /// </summary>
        private bool _isMouseHovered;
        /// <summary>
        /// True from Click until OnActionViewClose; while it is true, hover repaints draw the
        /// triangle pointing up.
        /// </summary>
        private bool _isActionViewOpened;
        private bool _shouldShowBelow;
        private CGSize _actionViewSize;
        private ICommand _itemClickCommand;
        /// <summary>
        /// Holds the latest opening's controller so OnActionViewClose can unhook and dispose it.
        /// </summary>
        private PullUpButtonActionViewController _actionViewController;

        public string ButtonText {
            get => TextView.StringValue;
            set => TextView.StringValue = value;
        }
        /// <summary>
        /// Read in Click: true passes MinYEdge to NSPopover.Show, false passes MaxYEdge.
        /// </summary>
        public bool ShouldShowBelow {
            get => _shouldShowBelow;
            set => SetField(ref _shouldShowBelow, value);
        }
        /// <summary>
        /// Passed to a new action view controller on each opening, so a change shows at the next
        /// opening.
        /// </summary>
        public CGSize ActionViewSize {
            get => _actionViewSize;
            set => SetField(ref _actionViewSize, value);
        }
        public NSColor MainColor {
            get => _mainColor;
            set {
                // The text and triangle are repainted even when SetField finds the color
                // unchanged.
                SetField(ref _mainColor, value);
                TextView.TextColor = value;
                ImageView.Image = _isActionViewOpened ? DesignHelper.Images.TriangleUp.WithColor(value) : DesignHelper.Images.TriangleDown.WithColor(value);
            }
        }
        public NSColor HoverColor {
            get => _hoverColor;
            set => SetField(ref _hoverColor, value);
        }
        public NSColor PressedColor {
            get => _pressedColor;
            set => SetField(ref _pressedColor, value);
        }
        public List<IPullUpButtonCollectionItemModel> ActionViewItems {
            get => _actionViewItems;
            set => SetField(ref _actionViewItems, value);
        }
        public ICommand ItemClickCommand {
            get => _itemClickCommand;
            set => SetField(ref _itemClickCommand, value);
        }

        /// <summary>
        /// Skips the nib load, so View stays null unless set elsewhere, and InitializeUi then
        /// returns early.
        /// </summary>
        public PullUpButton(IntPtr handle) : base(handle) {
            InitializeUi();
        }

        [Export("initWithCoder:")]
        public PullUpButton(NSCoder coder) : base(coder) {
            // The nib must be loaded first so the outlets exist before InitializeUi paints them.
            InitializeView();
            InitializeUi();
        }

        private void InitializeView() {
            // Loading with this object as owner fills the [Outlet] properties, View among them.
            NSBundle.MainBundle.LoadNibNamed("PullUpButton", this, out _);
            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            // Covers the bounds as they are at this point, and only while the window is key; it
            // drives MouseEntered and MouseExited.
            var trackingArea = new NSTrackingArea(Bounds, (NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow), this, null);
            AddTrackingArea(trackingArea);
            AddSubview(View);
        }
        private void InitializeUi() {
            // Without the nib the outlets are null and the lines below would throw.
            if (View == null) {
                return;
            }
            TextView.TextColor = MainColor;
            ImageView.Image = DesignHelper.Images.TriangleDown.WithColor(MainColor);
        }

        public override void MouseEntered(NSEvent theEvent) {
            base.MouseEntered(theEvent);
            _isMouseHovered = true;

            TextView.TextColor = HoverColor;
            ImageView.Image = _isActionViewOpened ? DesignHelper.Images.TriangleUp.WithColor(HoverColor) : DesignHelper.Images.TriangleDown.WithColor(HoverColor);
        }

        public override void MouseExited(NSEvent theEvent) {
            base.MouseExited(theEvent);
            _isMouseHovered = false;

            TextView.TextColor = MainColor;
            ImageView.Image = _isActionViewOpened ? DesignHelper.Images.TriangleUp.WithColor(MainColor) : DesignHelper.Images.TriangleDown.WithColor(MainColor);
        }

        public override void MouseDown(NSEvent theEvent) {
            base.MouseDown(theEvent);
            if (View == null) {
                return;
            }

            TextView.TextColor = PressedColor;
            // The triangle points down in the pressed color whatever the open state.
            ImageView.Image = DesignHelper.Images.TriangleDown.WithColor(PressedColor);
        }

        public override void MouseUp(NSEvent theEvent) {
            base.MouseUp(theEvent);
            if (View == null) {
                return;
            }

            // Any release first turns the triangle up in the main color; a release outside the
            // control stops here and opens nothing.
            ImageView.Image = DesignHelper.Images.TriangleUp.WithColor(MainColor);
            if (!_isMouseHovered) {
                return;
            }
            ImageView.Image = DesignHelper.Images.TriangleUp.WithColor(HoverColor);
            TextView.TextColor = HoverColor;
            Click();
        }

        private void Click() {
            _isActionViewOpened = true;

            // Each opening builds a new controller, popover and delegate.
            _actionViewController = new PullUpButtonActionViewController(ActionViewItems, ActionViewSize);
            _actionViewController.OnItemClick += PullUpButtonOnItemClick;

            var popover = new NSPopover();
            var popoverDelegate = new PopoverDelegate();

            popoverDelegate.OnClose += OnActionViewClose;
            popover.ContentViewController = _actionViewController;

            // The view is made layer-backed so its layer can take the white background.
            popover.ContentViewController.View.WantsLayer = true;
            popover.ContentViewController.View.Layer.BackgroundColor = NSColor.White.CGColor;
            // Transient lets a click outside close the popover, which reaches OnActionViewClose
            // through the delegate.
            popover.Behavior = NSPopoverBehavior.Transient;
            popover.Animates = true;
            popover.Delegate = popoverDelegate;

            // Set through key-value coding with a boxed true.
            popover.SetValueForKey(NSObject.FromObject(true), new NSString("shouldHideAnchor"));
            popover.Show(View.Bounds, View, ShouldShowBelow ? NSRectEdge.MinYEdge : NSRectEdge.MaxYEdge);
        }

        private void PullUpButtonOnItemClick(object sender, string text) {
            // With no command assigned, item clicks are ignored; the item text is the command
            // parameter.
            ItemClickCommand?.Execute(text);
        }

        /// <summary>
        /// Both handlers are detached and the controller and delegate disposed, so that each
        /// opening's objects can be released. This relies on _actionViewController still being the
        /// controller of the popover that closed.
        /// </summary>
        private void OnActionViewClose(object sender, EventArgs e) {
            // The color depends on whether the pointer is still over the control.
            ImageView.Image = DesignHelper.Images.TriangleDown.WithColor(_isMouseHovered ? HoverColor : MainColor);
            _actionViewController.DismissController(_actionViewController);
            _isActionViewOpened = false;
            _actionViewController.OnItemClick -= PullUpButtonOnItemClick;
            ((PopoverDelegate)sender).OnClose -= OnActionViewClose;
            // Disposal comes after both unsubscriptions, which still use these objects.
            _actionViewController.Dispose();
            sender.DisposeIfDisposable();
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A value that EqualityComparer&lt;T&gt;.Default finds equal returns false and raises
        /// nothing; otherwise, setting ShouldShowBelow from false to true stores true and raises
        /// PropertyChanged with "ShouldShowBelow" filled in by CallerMemberName.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null) {
            if (EqualityComparer<T>.Default.Equals(field, value)) {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        [Outlet]
        private NSLayoutConstraint ImageHeight { get; set; }

        [Outlet]
        private NSImageView ImageView { get; set; }

        [Outlet]
        private NSLayoutConstraint ImageWidth { get; set; }

        [Outlet]
        private NSTextField TextView { get; set; }

        /// <summary>
        /// Root view from the nib: InitializeView sizes it and adds it as a subview, and Click
        /// anchors the popover to it.
        /// </summary>
        [Outlet]
        private PullUpButton View { get; set; }

        /// <summary>
        /// Disposes and clears each outlet; once View is null, InitializeUi, MouseDown and MouseUp
        /// return early.
        /// </summary>
        private void ReleaseDesignerOutlets() {
            if (ImageHeight != null) {
                ImageHeight.Dispose();
                ImageHeight = null;
            }
            if (ImageView != null) {
                ImageView.Dispose();
                ImageView = null;
            }
            if (ImageWidth != null) {
                ImageWidth.Dispose();
                ImageWidth = null;
            }
            if (TextView != null) {
                TextView.Dispose();
                TextView = null;
            }
            if (View != null) {
                View.Dispose();
                View = null;
            }
        }
    }
}
