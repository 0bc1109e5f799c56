/*
 * Checkbox button drawn with layers. The base class's IconLayer holds a 20×20 rounded square,
 * filled and stroked in the state colour when checked. A separate CAShapeLayer shows the
 * "ImageCheck" image inside that square. The visual state (default, pressed, hover or disabled) is
 * kept in _state, and the IsChecked and Color setters redraw using it. Disabled overrides any
 * requested state. Activation toggles IsChecked, and the title is indented 33 points so it clears
 * the box.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Controls;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.CustomControls
{
    [Register("FenleLioCheckBox")]
    public class FenleLioCheckBox : FenleLioBaseButton
    {
        private bool _isChecked;
        private NSColor _color;

        private CGColor _checkBoxColor;
        private CAShapeLayer _checkImage;
        private NSColor _foregroundColor;
        /// <summary>
        /// Last applied visual state, reused when IsChecked or Color changes.
        /// </summary>
        private ControlState _state = ControlState.Default;

        public FenleLioCheckBox(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public FenleLioCheckBox(NSCoder coder) : base(coder)
        {
        }

        [Export("IsChecked")]
        [System.ComponentModel.Browsable(true)]
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                SetState(_state);
                OnPropertyChanged("IsChecked");
            }
        }

        [Export("Color")]
        [System.ComponentModel.Browsable(true)]
        public NSColor Color
        {
            get { return _color; }
            set
            {
                _color = value;
                SetState(_state);

                OnPropertyChanged("Color");
            }
        }

        protected override void Initialize()
        {
            // Written to the field so that no redraw or property notification happens before
            // SetupContent has created the check layer.
            _color = DesignHelper.Colors.Primary;
            TextAlignment = NSTextAlignment.Left;
            LeftPadding = 33;
            BackgroundColor = NSColor.Clear;
            // The default text colour is kept so SetState can restore it after the disabled
            // colour.
            _foregroundColor = ForegroundColor = DesignHelper.Colors.DarkText;
            FontSize = 14;
            Font = DesignHelper.Font.IBMPlexSans(FontType.Regular, FontSize);
            Enabled = true;

            SetupContent();
        }

        protected override void OnActivated()
        {           
            base.OnActivated();
            IsChecked = !IsChecked;
        }

        protected override void SetupContent()
        {
            base.SetupContent();

            _checkImage = new CAShapeLayer();
            // The check layer is added to ContainerLayer and then laid out over IconLayer by
            // UpdatePositionTitleAndImage.
            ContainerLayer.AddSublayer(_checkImage);

            SetState(ControlState.Default);
        }

        protected override void SetEnabled()
        {
            base.SetEnabled();
            SetState(Enabled ? ControlState.Default : ControlState.Disabled);
        }

        private void SetState(ControlState state)
        {
            // Any requested state becomes Disabled while the control is not enabled.
            if (!Enabled)
            {
                state = ControlState.Disabled;
            }

            _state = state;

            // Resets to the default colours before the state-specific overrides below.
            ForegroundColor = _foregroundColor;
            _checkBoxColor = Color.CGColor;

            switch (state)
            {
                case ControlState.Pressed:
                    // Pressed and hover both darken the box colour by blending 10% toward black.
                    _checkBoxColor = Color.BlendedColor(0.1f, NSColor.Black).CGColor;
                    break;
                case ControlState.Hover:
                    _checkBoxColor = Color.BlendedColor(0.1f, NSColor.Black).CGColor;
                    break;
                case ControlState.Disabled:
                    ForegroundColor = DesignHelper.Colors.Inactive;
                    _checkBoxColor = DesignHelper.Colors.Inactive.CGColor;
                    break;
            }

            SetImage();
        }

        protected override void SetImage()
        {
            // Calls made before SetupContent creates the check layer are skipped.
            if (_checkImage == null) return;

            nfloat checkBoxSize = 20;

            var checkBoxRect = new CGRect(0, 0, checkBoxSize, checkBoxSize);

            IconLayer.Path = CGPath.FromRoundedRect(checkBoxRect, 2, 2);
            // Unchecked is drawn as a transparent box with an outline in the inactive colour.
            IconLayer.FillColor = IsChecked ? _checkBoxColor : NSColor.Clear.CGColor;
            IconLayer.StrokeColor = IsChecked ? _checkBoxColor : DesignHelper.Colors.Inactive.CGColor;
            IconLayer.LineWidth = 1.5f;
            IconLayer.Frame = checkBoxRect;

            var checkImageRect = new CGRect(0, 0, 12, 9);
            // Renders the named image into a 12×9 rectangle; the layer shows it only while
            // checked.
            var checkImage = NSImage.ImageNamed("ImageCheck").AsCGImage(ref checkImageRect, null, null);

            _checkImage.Frame = checkImageRect;
            _checkImage.Contents = IsChecked ? checkImage : null;

            UpdatePositionTitleAndImage();
        }

        protected override void UpdatePositionTitleAndImage()
        {
            base.UpdatePositionTitleAndImage();

            if (_checkImage == null) return;

            // Insets the check image within the box, e.g. an icon frame of (0,0,20,20) gives
            // (4,5,12,10).
            _checkImage.Frame = new CGRect(IconLayer.Frame.X + 4, IconLayer.Frame.Y + 5, IconLayer.Frame.Width - 8, IconLayer.Frame.Height - 10);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Pressed is applied before base.MouseDown runs, and Default after it returns.
            SetState(ControlState.Pressed);
            base.MouseDown(theEvent);
            SetState(ControlState.Default);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            base.MouseEntered(theEvent);
            SetState(ControlState.Hover);
        }

        public override void MouseExited(NSEvent theEvent)
        {
            base.MouseExited(theEvent);
            SetState(ControlState.Default);
        }

        private enum ControlState
        {
            Default = 0,
            Pressed = 1,
            Hover = 2,
            Disabled = 3
        }
    }
}
