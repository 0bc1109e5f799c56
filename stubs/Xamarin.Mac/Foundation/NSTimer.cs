// Stand-in for Xamarin.Mac: NSTimer scheduled on the main run loop (the stand-in main loop runs the callbacks).
using System;
using System.Threading;

namespace Foundation
{
    public class NSTimer : NSObject
    {
        private readonly Action<NSTimer> _action;
        private readonly bool _repeats;
        private Timer _timer;

        private NSTimer(TimeSpan interval, bool repeats, Action<NSTimer> action)
        {
            // Foundation gives 0 here for a non-repeating timer; this stub keeps the interval.
            TimeInterval = interval.TotalSeconds;
            _repeats = repeats;
            _action = action;
        }

        public static NSTimer CreateScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(when, false, action);
        public static NSTimer CreateScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(TimeSpan.FromSeconds(seconds), false, action);
        public static NSTimer CreateRepeatingScheduledTimer(TimeSpan when, Action<NSTimer> action) => Schedule(when, true, action);
        public static NSTimer CreateRepeatingScheduledTimer(double seconds, Action<NSTimer> action) => Schedule(TimeSpan.FromSeconds(seconds), true, action);

        private static NSTimer Schedule(TimeSpan interval, bool repeats, Action<NSTimer> action)
        {
            var timer = new NSTimer(interval, repeats, action);
            // Foundation lifts intervals of zero or less to 0.1 ms; here a negative one other than
            // -1 ms makes Timer throw, and a zero repeating period fires only once.
            var period = repeats ? interval : Timeout.InfiniteTimeSpan;
            timer._timer = new Timer(_ => AppKit.MainLoop.Post(timer.Fire), null, interval, period);
            return timer;
        }

        public double TimeInterval { get; }
        public bool IsValid => _timer != null;

        public void Fire()
        {
            if (_timer == null) return;
            if (!_repeats) Invalidate();
            _action?.Invoke(this);
        }

        public void Invalidate()
        {
            _timer?.Dispose();
            _timer = null;
        }

        protected override void Dispose(bool disposing)
        {
            Invalidate();
            base.Dispose(disposing);
        }
    }
}
