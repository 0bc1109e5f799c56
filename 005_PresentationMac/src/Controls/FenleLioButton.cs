/*
 * Button that recolours its container, title and icon layers to match one visual state (default,
 * pressed, hover, busy, disabled) and can show a spinning loading icon while busy. Mouse
 * overrides, the SetEnabled hook and the IsBusy setter all lead into SetState. SetState lets Busy,
 * then Disabled, override the requested state and does nothing when the state is unchanged.
 * Per-state colours come from the optional colour properties and otherwise fall back to blends of
 * BackgroundColor or ForegroundColor. Busy mode saves the current image and mask flag and puts
 * them back when busy ends.
 */
using System;
using System.ComponentModel;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace Presentation.Mac.Controls
{
    [Register("FenleLioButton")]
    public class FenleLioButton : FenleLioBaseButton
    {
        #region Spinner Animation

        /// <summary>
        /// Key under which the rotation animation is added to IconLayer, so the same animation can
        /// be removed when busy ends.
        /// </summary>
        private const string SPINNER_ANIMATION_KEY = "SPINNER_ANIMATION_KEY";

        #endregion

        #region Enums

        /// <summary>
        /// Visual states that pick the colour set; None is the default value of _state, so the
        /// first SetState call from SetupContent never matches the stored state and always applies
        /// colours.
        /// </summary>
        private enum ControlState
        {
            None,
            Default,
            Pressed,
            Hover,
            Busy,
            Disabled,
        }

        #endregion

        #region Properties

        /// <summary>
        /// Optional per-state colour overrides; when one is null, SetState blends BackgroundColor
        /// toward black (pressed, hover) or toward white (disabled), and the hovered foreground
        /// falls back to the current ForegroundColor.
        /// </summary>
        public AppKit.NSColor HoveredBackgroundColor { get; set; }
        public AppKit.NSColor HoveredForegroundColor { get; set; }
        public AppKit.NSColor PressedBackgroundColor { get; set; }
        public AppKit.NSColor PressedForegroundColor { get; set; }
        public AppKit.NSColor DisabledBackgroundColor { get; set; }
        public AppKit.NSColor DisabledForegroundColor { get; set; }

        public AppKit.NSColor HoveredBorderColor { get; set; }
        public AppKit.NSColor PressedBorderColor { get; set; }
        public AppKit.NSColor DisabledBorderColor { get; set; }

        #endregion

        #region Fields

        private bool _isBusy;
        /// <summary>
        /// Image and ImageWithMask saved when busy starts and restored when it ends.
        /// </summary>
        private NSImage _originalImage;
        private bool _imageWithMask;

        private ControlState _state;
        /// <summary>
        /// Stored copy returned by the Hidden getter below.
        /// </summary>
        private bool _hidden;

        #endregion

        #region Events

        /// <summary>
        /// Raised after the state has been set to Hover or Default respectively.
        /// </summary>
        public EventHandler HoverIn;
        public EventHandler HoverOut;

        #endregion

        #region Constructor

        public FenleLioButton(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public FenleLioButton(NSCoder coder) : base(coder)
        {
        }

        /// <summary>
        /// Hides the base Hidden so that setting it also raises a property change notification; the
        /// getter returns the stored copy, not the base value.
        /// </summary>
        public new bool Hidden
        {
            get => _hidden;
            set
            {
                base.Hidden = value;
                _hidden = value;
                this.OnPropertyChanged("Hidden");
            }
        }

        #endregion

        #region Layout

        protected override void SetupContent()
        {
            base.SetupContent();
            // Applies the default colours once the layers exist; SetState returns early while
            // ContainerLayer or TitleLayer is null.
            SetState(ControlState.Default);
        }

        #endregion

        #region Styling

        /// <summary>
        /// Changes the layout depending on if the Busy is active.
        /// </summary>
        [Export("IsBusy"), Browsable(true)]
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // The guard does more than save work: setting true twice would otherwise run
                // OnIsBusyChanged again and save the loading image as the image to restore.
                if (_isBusy == value)
                    return;

                _isBusy = value;

                // Busy handler
                OnIsBusyChanged();

                // fire

                this.OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Entering busy swaps the icon for the masked "ImageLoading" image and spins IconLayer one
        /// full turn (0 to 2π radians) every 2 seconds, repeating indefinitely; leaving busy
        /// restores the saved mask flag and image and removes the spin by its key.
        /// </summary>
        private void OnIsBusyChanged()
        {
            // start or stop
            if (IsBusy)
            {
                _imageWithMask = ImageWithMask;
                _originalImage = Image;
                ImageWithMask = true;
                Image = NSImage.ImageNamed("ImageLoading");

                var animation = CABasicAnimation.FromKeyPath("transform.rotation.z");
                animation.SetFrom(NSNumber.FromFloat(0));
                animation.SetTo(NSNumber.FromDouble(2 * Math.PI));
                animation.Duration = 2d;
                animation.RepeatCount = float.PositiveInfinity;

                IconLayer.AddAnimation(animation, SPINNER_ANIMATION_KEY);
            }
            else
            {
                ImageWithMask = _imageWithMask;
                IconLayer.RemoveAnimation(SPINNER_ANIMATION_KEY);
                Image = _originalImage;
            }

            // disable/enable
            Enabled = !IsBusy;

            // state change
            SetState(IsBusy ? ControlState.Busy : ControlState.Default);
        }

        /// <summary>
        /// Any change to Enabled maps to Default or Disabled; SetState still forces Busy while
        /// IsBusy is true.
        /// </summary>
        protected override void SetEnabled()
        {
            base.SetEnabled();

            // state change
            SetState(Enabled ? ControlState.Default : ControlState.Disabled);
        }

        /// <summary>
        /// When the icon is drawn as a mask, the icon layer's fill is the foreground colour, so it
        /// has to follow foreground changes.
        /// </summary>
        protected override void SetForegroundColor()
        {
            base.SetForegroundColor();

            // update mask
            if (ImageWithMask)
                IconLayer.BackgroundColor = ForegroundColor.CGColor;
        }

        private void SetState(ControlState state)
        {
            // Calls made before these layers exist are ignored and also leave _state unchanged.
            if (ContainerLayer == null || TitleLayer == null)
                return;

            // busy takes priority
            if (IsBusy)
                state = ControlState.Busy;
            else if (!Enabled)
                state = ControlState.Disabled;

            // A matching state means its colours are already applied, so repeated hover or enabled
            // events do no work.
            if (_state == state)
                return;
            _state = state;
            
            // Start from the base colours; Default keeps them as they are, and Busy keeps the base
            // border.
            CGColor background = BackgroundColor.CGColor;
            CGColor foreground = ForegroundColor.CGColor;
            CGColor border = BorderColor.CGColor;

            // figure out new colours
            switch (state)
            {
                case ControlState.Pressed:
                    // Example: with no PressedBackgroundColor the fill becomes BackgroundColor
                    // blended 20% toward black; the pressed foreground fallback is BackgroundColor
                    // blended 50% toward black.
                    background = PressedBackgroundColor?.CGColor ?? BackgroundColor.BlendedColor(0.2f, NSColor.Black).CGColor;
                    foreground = PressedForegroundColor?.CGColor ?? BackgroundColor.BlendedColor(0.5f, NSColor.Black).CGColor;
                    border = PressedBorderColor?.CGColor ?? BackgroundColor.BlendedColor(0.2f, NSColor.Black).CGColor;
                    break;
                case ControlState.Hover:
                    background = (HoveredBackgroundColor?.CGColor ?? BackgroundColor.BlendedColor(0.1f, NSColor.Black).CGColor);
                    foreground = HoveredForegroundColor?.CGColor ?? foreground;
                    border = HoveredBorderColor?.CGColor ?? BackgroundColor.BlendedColor(0.1f, NSColor.Black).CGColor;
                    break;
                case ControlState.Busy:
                    // Busy has no override properties: both colours are lightened 20% toward white
                    // and the border stays BorderColor.
                    background = BackgroundColor.BlendedColor(0.2f, NSColor.White).CGColor;
                    foreground = ForegroundColor.BlendedColor(0.2f, NSColor.White).CGColor;
                    break;
                case ControlState.Disabled:
                    // Disabled fallbacks derive all three colours from BackgroundColor: 20% toward
                    // white for the fill, 90% for text and border.
                    background = (DisabledBackgroundColor?.CGColor ?? BackgroundColor.BlendedColor(0.2f, NSColor.White).CGColor);
                    foreground = (DisabledForegroundColor?.CGColor ?? BackgroundColor.BlendedColor(0.9f, NSColor.White).CGColor);
                    border = (DisabledBorderColor?.CGColor ?? BackgroundColor.BlendedColor(0.9f, NSColor.White).CGColor);
                    break;
            }

            // apply new colours
            ContainerLayer.BackgroundColor = background;
            ContainerLayer.BorderColor = border;
            // Title text and the right icon's fill share the foreground colour; the left icon does
            // so only when it is drawn as a mask.
            TitleLayer.ForegroundColor = RightIconLayer.BackgroundColor = foreground;
            if (ImageWithMask)
                IconLayer.BackgroundColor = foreground;
        }

        #endregion

        #region Events

        /// <summary>
        /// Pressed colours show for the length of the base MouseDown call; afterwards the requested
        /// Default is replaced by Busy or Disabled if either applies.
        /// </summary>
        public override void MouseDown(NSEvent theEvent)
        {
            SetState(ControlState.Pressed);
            base.MouseDown(theEvent);
            SetState(ControlState.Default);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            // Hover colours are applied after the base handler runs, then HoverIn subscribers are
            // notified.
            SetState(ControlState.Hover);
            HoverIn?.Invoke(this, EventArgs.Empty);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            // Leaving the button returns to Default (or Busy/Disabled), then HoverOut fires.
            SetState(ControlState.Default);
            HoverOut?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
