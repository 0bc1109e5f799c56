/*
 * Acts as a nib-backed view controller for a selectable option tile with an image, a text label, a
 * radio button and an optional info button that shows a popover on hover. ViewDidLoad installs a
 * mouse tracking area owned by the controller, wires the info button's hover events, and applies
 * the default look. CreateInfoWithMessage must be called before hovering the info button does
 * anything. SetActivatedState and SetDefaultState switch the border, image tint and text color.
 * Mouse enter and exit change the look on hover and return it to default unless the tile is
 * activated.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Helpers;
using Presentation.Mac.Helpers.Extensions;

namespace Presentation.Mac.Controls.NewControls.Buttons
{
    [Register(nameof(CustomRadioButton))]
    public sealed partial class CustomRadioButton : AppKit.NSViewController
    {
        private NSPopover _popover;
        private PopoverDelegate _popoverDelegate;
        
        /// <summary>
        /// Tracks which state was last applied, so MouseExited leaves an activated tile's look in
        /// place.
        /// </summary>
        private bool _isActivated;
        private bool _isInfoButtonVisible;
        /// <summary>
        /// Set when the popover is shown and cleared only through the delegate's OnClose event, so
        /// it guards against showing the popover twice.
        /// </summary>
        private bool _isPopoverVisible;

        private NSImage _image;
        public NSImage Image
        {
            get => _image;
            set
            {
                _image = value;
                // Writes straight to the outlet, so setting the image before the view loads needs
                // ImageView to be connected already.
                ImageView.Image = _image;
            }
        }

        public string Text
        {
            get => TextField.StringValue;
            set => TextField.StringValue = value;
        }
        
        public NSButton RadioButton => MyRadioButton;

        public CustomRadioButton(IntPtr handle) : base(handle)
        {
        }
        
        [Export("initWithCoder:")]
        public CustomRadioButton(NSCoder coder) : base (coder)
        {
        }
        
        /// <summary>
        /// Loads the view from the nib named after this class in the main bundle.
        /// </summary>
        public CustomRadioButton() : base(nameof(CustomRadioButton), NSBundle.MainBundle)
        {
        }
        
        public sealed override void ViewDidLoad()
        {
            base.ViewDidLoad();
            Initialize();
            InitializeUi();
        }

        private void Initialize()
        {
            // The area has no InVisibleRect option, so it covers the view bounds as they are at
            // load time. Events go to this controller's MouseEntered and MouseExited, and only
            // while the window is key.
            var trackingArea = new NSTrackingArea(View.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInKeyWindow, this, null);
            View.AddTrackingArea(trackingArea);
            
            InfoButton.HoverInAction += InfoButtonOnHoverInAction;
            InfoButton.HoverOutAction += InfoButtonOnHoverOutAction;
        }

        private void InitializeUi()
        {
            // Kept off until CreateInfoWithMessage turns it on together with showing the info
            // button.
            InfoButtonTrailingConstraint.Active = false;
            
            View.WantsLayer = true;
            View.Layer.CornerRadius = 4f;
            
            InfoButton.HoverImage = NewImages.InfoFilled.WithColor(NewColors.Primary);
            
            SetDefaultState();
        }
        
        private void InfoButtonOnHoverInAction(object sender, EventArgs e)
        {
            // Shows the popover only when an info message exists, the info button is visible and
            // the popover is not already open. It is anchored below the button's bounds.
            if (_isPopoverVisible || _popover == null || !_isInfoButtonVisible)
            {
                return;
            }
            
            _popover.Show(InfoButton.Bounds, InfoButton, NSRectEdge.MinYEdge);
            _isPopoverVisible = true;
        }

        private void InfoButtonOnHoverOutAction(object sender, EventArgs e)
        {
            if (!_isPopoverVisible || _popover == null || !_isInfoButtonVisible)
            {
                return;
            }
            
            // The visibility flag is not cleared here; that waits for the delegate's close event.
            _popover.Close();
        }

        /// <summary>
        /// Each call builds a new 258 by 68 message view and a new transient popover, and these
        /// replace the earlier ones.
        /// </summary>
        public void CreateInfoWithMessage(string text)
        {
            _isInfoButtonVisible = true;
            InfoButton.Hidden = false;
            InfoButtonTrailingConstraint.Active = true;
            
            var messageView = new NSView();
            messageView.Frame = new CGRect(0, 0, 258, 68);
            messageView.WantsLayer = true;
            messageView.Layer.BackgroundColor = NSColor.White.CGColor;
            
            var textField = new NSTextField();
            textField.LineBreakMode = NSLineBreakMode.ByWordWrapping;
            // The message is word-wrapped to at most two lines.
            textField.MaximumNumberOfLines = 2;
            textField.StringValue = text;
            textField.Bordered = false;
            textField.Editable = false;
            textField.Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, 12);
            messageView.AddSubview(textField);
            
            // The 226 by 46 text area leaves 32 points of width and 22 of height in the 258 by 68
            // view.
            textField.SetSizeAndCenter(226, 46);
            
            // NSPopover takes its content from a view controller, so the plain view is wrapped in
            // one.
            var viewController = new EmptyViewController
            {
                View = messageView
            };
            
            _popoverDelegate = new PopoverDelegate();
            _popoverDelegate.OnClose += PopoverDelegateOnCloseAction;
            
            _popover = new NSPopover
            {
                ContentViewController = viewController,
                Behavior = NSPopoverBehavior.Transient,
                Animates = true,
                Delegate = _popoverDelegate
            };
        }

        private void PopoverDelegateOnCloseAction(object sender, EventArgs e)
        {
            _isPopoverVisible = false;
        }

        public void SetActivatedState()
        {
            _isActivated = true;
            View.Layer.BorderWidth = 2;
            View.Layer.BorderColor = NewColors.FocusedTextFieldBorder.CGColor;
            // Tints a copy of the current Image; the unmodified image is restored by
            // SetDefaultState.
            ImageView.Image = Image.WithColor(NewColors.Primary);
            TextField.TextColor = NewColors.Primary;
            InfoButton.HoverColor = InfoButton.MainColor = NewColors.Primary;
        }

        public void SetDefaultState()
        {
            _isActivated = false;
            View.Layer.BorderWidth = 1;
            View.Layer.BorderColor = NewColors.DefaultTextFieldBorder.CGColor;
            ImageView.Image = Image;
            TextField.TextColor = NewColors.Secondary;
            InfoButton.HoverColor = NewColors.Primary;
            InfoButton.MainColor = NewColors.Secondary;
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // The hover colors are applied whatever the activated state is.
            View.Layer.BorderColor = NewColors.HoveredTextFieldBorder.CGColor;
            View.Layer.BackgroundColor = NewColors.DisabledTextFieldBackground.CGColor;
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            View.Layer.BackgroundColor = NSColor.White.CGColor;
            // An activated tile keeps its activated look apart from the background. An inactive
            // one is fully reset to the default state.
            if (_isActivated)
            {
                return;
            }
            
            SetDefaultState();
        }
        
        /// <summary>
        /// The popover delegate handler is detached only when a message was set up, because
        /// _popoverDelegate is null until then.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                InfoButton.HoverInAction -= InfoButtonOnHoverInAction;
                InfoButton.HoverOutAction -= InfoButtonOnHoverOutAction;
                if (_popoverDelegate != null)
                {
                    _popoverDelegate.OnClose -= PopoverDelegateOnCloseAction;
                }
            }

            base.Dispose(disposing);
        }
    }
}
