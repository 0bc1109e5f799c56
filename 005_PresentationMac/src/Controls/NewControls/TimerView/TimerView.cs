/*
 * A macOS control that loads its layout from a nib, shows a refresh button beside a seconds label,
 * and runs a countdown when the button is clicked or StartTimer is called. InitializeTimer must
 * run first to set the duration. StartTimer then schedules a one-second repeating timer that
 * lowers the counter and a one-shot timer that calls StopTimer when the duration ends. Four layout
 * constraints are switched to place the button at the leading edge during a countdown, and
 * afterwards at the trailing edge or centre if a Move method was called. Commands tell the owner
 * about clicks, ticks and stops.
 */
using System;
using System.Windows.Input;
using AppKit;
using Foundation;
using Presentation.Mac.Helpers;

namespace Presentation.Mac.Controls.NewControls.TimerView
{
    [Register("TimerView")]
    public class TimerView : NSControl
    {
        /// <summary>
        /// Assigning any command, even null, turns off starting the countdown on click, so the
        /// owner must then call StartTimer itself.
        /// </summary>
        public ICommand RefreshCommand {
            get => _refreshCommand;
            set {
                _refreshCommand = value;
                _shouldUseNativeClickToStart = false;
            }
        }

        public bool IsTimerActivated { get; private set; }
        public ICommand TimerStoppedCommand { get; set; }
        public ICommand TimerTickCommand    { get; set; }

        [Outlet]
        private NSTextField ActivityCounter { get; set; }

        [Outlet]
        private NSButton RefreshButton { get; set; }

        [Outlet]
        private TimerView View { get; set; }
        
        private NSLayoutConstraint _leadingButtonToViewConstraint;
        private NSLayoutConstraint _trailingButtonToLabelConstraint;
        private NSLayoutConstraint _trailingButtonToViewConstraint;
        private NSLayoutConstraint _centerXButtonConstraint;

        /// <summary>
        /// Set by the Move methods and never cleared, so StopTimer reapplies the chosen position
        /// after every countdown; if both are set, both alternative constraints become active.
        /// </summary>
        private bool              _shouldMoveToRight;
        private bool              _shouldMoveToCenter;
        /// <summary>
        /// Whole seconds of the duration, truncated: 90.7 seconds gives 90.
        /// </summary>
        private int               _secondPerInterval;
        private int               _timerCounter;
        private NSTimer           _progressTimer;
        private NSTimer           _stopTimer;
        private TimeSpan          _timerAt;
        private bool              _shouldUseNativeClickToStart = true;
        private ICommand _refreshCommand;

        public TimerView(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Only this constructor loads the nib and builds the constraints; the IntPtr constructor
        /// leaves outlets and constraint fields unset.
        /// </summary>
        [Export("initWithCoder:")]
        public TimerView(NSCoder coder) : base(coder)
        {
            Initialize();
            InitializeView();
            View.LayoutSubtreeIfNeeded();
        }

        private void Initialize()
        {
            // Loading with this control as owner fills the outlets, including View, which is then
            // sized to fill the control and follow its resizing.
            NSBundle.MainBundle.LoadNibNamed("TimerView", this, out _);
            View.Frame             = Bounds;
            View.AutoresizingMask  = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            AddSubview(View);
        }

        private void InitializeView()
        {
            ActivityCounter.Font = DesignHelper.Font.IBMPlexSans(FontType.SemiBold, 14);

            _leadingButtonToViewConstraint = NSLayoutConstraint.Create(RefreshButton, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, RefreshButton.Superview, NSLayoutAttribute.Leading, 1, 0);
            // The label's leading edge sits 4 points after the button's trailing edge.
            _trailingButtonToLabelConstraint = NSLayoutConstraint.Create(ActivityCounter, NSLayoutAttribute.Leading, NSLayoutRelation.Equal, RefreshButton, NSLayoutAttribute.Trailing, 1, 4);
            _trailingButtonToViewConstraint = NSLayoutConstraint.Create(RefreshButton.Superview, NSLayoutAttribute.Trailing, NSLayoutRelation.Equal, RefreshButton, NSLayoutAttribute.Trailing, 1, 0);
            _centerXButtonConstraint = NSLayoutConstraint.Create(RefreshButton, NSLayoutAttribute.CenterX, NSLayoutRelation.Equal, RefreshButton.Superview, NSLayoutAttribute.CenterX, 1, 0);
            View.AddConstraints(new[] { _leadingButtonToViewConstraint, _trailingButtonToLabelConstraint, _trailingButtonToViewConstraint, _centerXButtonConstraint });

            // Only the leading and label-gap constraints start active; the other two describe the
            // alternative right and centre positions.
            _trailingButtonToViewConstraint.Active = false;
            _centerXButtonConstraint.Active        = false;

            RefreshButton.Activated += RefreshButtonOnActivated;
        }

        private void RefreshButtonOnActivated(object sender, EventArgs e)
        {
            // The command runs before the countdown starts, so it still sees IsTimerActivated as
            // false.
            RefreshCommand?.Execute(null);

            if (_shouldUseNativeClickToStart) {
                StartTimer();
            }
        }

        public TimerView InitializeTimer(TimeSpan timerAt)
        {
            _timerAt = timerAt;

            // For 30 seconds the counter starts at 30 and the label reads "(30 sec)".
            _secondPerInterval = (int) timerAt.TotalSeconds;
            _timerCounter      = _secondPerInterval;
            ResetTimer();

            return this;
        }

        public TimerView StartTimer()
        {
            if (_timerAt == TimeSpan.Zero) {
                throw new ArgumentException("Should initialize timer with value");
            }

            // Only the label text is restored here; the counter was reset by InitializeTimer or
            // the last StopTimer.
            ResetTimer();
            _trailingButtonToViewConstraint.Active = false;
            _centerXButtonConstraint.Active        = false;
            _leadingButtonToViewConstraint.Active  = true;
            _trailingButtonToLabelConstraint.Active = true;
            IsTimerActivated                       = true;

            RefreshButton.Enabled = false;

            ActivityCounter.Hidden  = false;
            ActivityCounter.Enabled = false;
            // With 30 seconds the first tick shows "(29 sec)"; the one-shot timer below fires near
            // the point where the counter reaches 0.
            _progressTimer          = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(1), UpdateActivityIndicator);

            _stopTimer = NSTimer.CreateScheduledTimer(_timerAt, e =>
            {
                StopTimer();
            });

            return this;
        }

        public TimerView StopTimer()
        {
            // Relies on StartTimer having created the repeating timer. Restoring the counter makes
            // the next countdown begin from the full interval.
            _progressTimer.Invalidate();
            _timerCounter = _secondPerInterval;

            // UI changes and the stopped command run on the main thread.
            InvokeOnMainThread(() =>
            {
                if (_shouldMoveToCenter) {
                    MoveButtonToCenter();
                }

                if (_shouldMoveToRight) {
                    MoveButtonToRight();
                }

                IsTimerActivated = false;

                RefreshButton.Enabled = true;

                ActivityCounter.Hidden  = true;
                ActivityCounter.Enabled = true;
                TimerStoppedCommand?.Execute(null);
            });

            return this;
        }

        public void MoveButtonToRight()
        {
            // The leading and label-gap constraints are turned off first so they don't compete
            // with the trailing pin; the next StartTimer turns them back on.
            _shouldMoveToRight = true;
            _leadingButtonToViewConstraint.Active = false;
            _trailingButtonToLabelConstraint.Active = false;
            _trailingButtonToViewConstraint.Active        = true;
        }

        public void MoveButtonToCenter()
        {
            _shouldMoveToCenter = true;
            _leadingButtonToViewConstraint.Active = false;
            _trailingButtonToLabelConstraint.Active = false;
            _centerXButtonConstraint.Active               = true;
        }

        private void ResetTimer()
        {
            ActivityCounter.StringValue = $"({_secondPerInterval} sec)";
        }

        private void UpdateActivityIndicator(NSTimer timer)
        {
            // The decrement happens in the timer callback, while the label update and tick command
            // are sent to the main thread.
            _timerCounter--;

            InvokeOnMainThread(() => {
                ActivityCounter.StringValue = $"({_timerCounter} sec)";
                TimerTickCommand?.Execute(null);
            });
        }
        
        protected override void Dispose(bool disposing)
        {
            // Unhooks the click handler and ends both timers so neither calls back into a disposed
            // control.
            if (disposing) {
                RefreshButton.Activated -= RefreshButtonOnActivated;
                _stopTimer?.Invalidate();
                _stopTimer = null;
                _progressTimer?.Dispose();
                _progressTimer = null;
            }

            base.Dispose(disposing);
        }    

        /// <summary>
        /// Disposes each outlet that is set and clears its reference, so a repeated call does
        /// nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (ActivityCounter != null) {
                ActivityCounter.Dispose();
                ActivityCounter = null;
            }

            if (RefreshButton != null) {
                RefreshButton.Dispose();
                RefreshButton = null;
            }

            if (View != null) {
                View.Dispose();
                View = null;
            }
        }
    }
}
