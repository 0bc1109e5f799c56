/*
 * Toggle switch built from a nib: a body view with a knob view inside it, positioned by a
 * horizontal constraint. Checked and unchecked states differ in the body's background colour, the
 * knob's border colour and the constraint constant of +6 or -6. A click toggles IsChecked only
 * while Enabled, and the setter redraws and raises a property change. A mouse enter/exit tracking
 * area is attached while enabled and removed while disabled.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls
{
    [Register("SwitchView")]
    public class SwitchView : FenleLioBaseControl
    {
        private NSTrackingArea _trackingArea;

        private bool _isChecked;

        private bool _enabled;

        private CGColor _inactiveColor => NSColor.FromRgb(0.377f, 0.377f, 0.377f).CGColor;
        private CGColor _activeColor => NSColor.FromRgb(0.545f, 0.773f, 0.247f).CGColor;
        private int _inactivePosition => -6;
        private int _activePosition => 6;

        public SwitchView(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public SwitchView(NSCoder coder) : base(coder)
        {
            
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                SetChecked();

                OnPropertyChanged("IsChecked");
            }
        }

        protected override void Initialize()
        {
            // The tracking area is created once, using the bounds at that moment, before the View
            // check, so SetEnabled always has an area to add or remove after this point.
            if (_trackingArea == null)
            {
                _trackingArea = new NSTrackingArea(this.Bounds, NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveInActiveApp, this, null);

            }

            // View is null until InitializeView has loaded the nib, so styling is skipped until
            // then.
            if (View == null) return;

            if (BodyView != null)
            {
                BodyView.WantsLayer = true;
                BodyView.Layer.CornerRadius = 8;
            }

            if (SwicherView != null)
            {
                SwicherView.WantsLayer = true;

                // Rounded knob with a 2-point border; its border colour carries the state colour
                // set in SetChecked.
                SwicherView.Layer.CornerRadius = 10;
                SwicherView.Layer.BorderWidth = 2;
                SwicherView.Layer.BackgroundColor = NSColor.White.CGColor;
            }

            View.WantsLayer = true;
            View.Layer.BackgroundColor = NSColor.White.CGColor;

            // Applies the current IsChecked value and then the enabled look.
            SetChecked();
            Enabled = true;
        }

        protected override void InitializeView()
        {
            NSBundle.MainBundle.LoadNibNamed("SwitchView", this, out var objects);

            View.Frame = Bounds;
            View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            AddSubview(View);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            base.MouseDown(theEvent);

            if (!Enabled) return;

            // Toggling through the property redraws the switch and raises the IsChecked change.
            IsChecked = !IsChecked;
        }

        private void SetChecked()
        {
            // Needs both views. The constraint outlet is read without a check, so it must be
            // connected whenever these two are.
            if (SwicherView == null || BodyView == null) return;

            var color = IsChecked ? _activeColor : _inactiveColor;
            var position = IsChecked ? _activePosition : _inactivePosition;

            SwicherView.WantsLayer = true;
            BodyView.WantsLayer = true;

            BodyView.Layer.BackgroundColor = color;
            SwicherView.Layer.BorderColor = color;

            // Moves the knob 6 points one way or the other, e.g. checked gives +6.
            HorizontalLayoutConstraint.Constant = position;
        }

        protected override void SetEnabled()
        {
            if (Enabled)
            {
                AddTrackingArea(_trackingArea);
            }
            else
            {
                RemoveTrackingArea(_trackingArea);
            }

            // A disabled switch is drawn at 65% opacity.
            AlphaValue = Enabled ? 1 : 0.65f;
        }

        [Outlet]
        private NSView BodyView { get; set; }

        [Outlet]
        private NSLayoutConstraint HorizontalLayoutConstraint { get; set; }

        [Outlet]
        private NSView SwicherView { get; set; }

        [Outlet]
        private SwitchView View { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (BodyView != null)
            {
                BodyView.Dispose();
                BodyView = null;
            }

            if (SwicherView != null)
            {
                SwicherView.Dispose();
                SwicherView = null;
            }

            if (View != null)
            {
                View.Dispose();
                View = null;
            }

            if (HorizontalLayoutConstraint != null)
            {
                HorizontalLayoutConstraint.Dispose();
                HorizontalLayoutConstraint = null;
            }
        }
    }

}
