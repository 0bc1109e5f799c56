/*
 * Logs the user out after a period of inactivity, using two one-shot timers. A 3-second delay
 * timer starts at construction; when it fires, it raises TimerStarted and starts the timeout
 * timer. If the timeout timer fires, the service closes both timers and logs out. MouseMoved stops
 * the countdown and restarts the delay, while pause and resume compare elapsed wall-clock time
 * with the timeout.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;
using NLog;
using System;
using System.Windows.Input;
using System.Timers;

namespace Presentation.Core.Services
{
    public sealed class TimeoutService : ITimeoutService, IDisposable
    {
        private const int DelaySeconds = 3;

        private readonly IMvxViewModel _viewModelToClose;
        private readonly ILoginManagerService _loginManager;
        private readonly Logger _logger = LogManager.GetLogger(typeof(TimeoutService).FullName);

        private readonly TimeSpan _timeoutDuration;
        private readonly System.Timers.Timer _delayTimer;
        private readonly System.Timers.Timer _timeoutTimer;

        private DateTime _pausedAt;
        private bool _isStarted;
        private bool _isSleepRequested;
        /// <summary>
        /// Volatile because it is set from a timer callback on a thread-pool thread and read in
        /// MouseMoved.
        /// </summary>
        private volatile bool _isClosed;
        public ICommand TimerStarted { get; set; }
        public ICommand TimerStopped { get; set; }

        public TimeoutService(IMvxViewModel viewModelToClose,
                              ILoginManagerService loginManager,
                              TimeSpan timeOutDuration)
        {
            _viewModelToClose = viewModelToClose;
            _loginManager = loginManager;
            _timeoutDuration = timeOutDuration;

            _delayTimer = new System.Timers.Timer(TimeSpan.FromSeconds(DelaySeconds).TotalMilliseconds);
            _delayTimer.AutoReset = false;
            _delayTimer.Elapsed += StartTimeoutCountdown;
            _delayTimer.Start();

            _timeoutTimer = new System.Timers.Timer(_timeoutDuration.TotalMilliseconds);
            _timeoutTimer.AutoReset = false;
            // With a 5-minute timeout, logout happens about 5 minutes 3 seconds after the last
            // MouseMoved.
            _timeoutTimer.Elapsed += LogOut;
        }

        public void MouseMoved()
        {
            // After logout the timers are closed, so later calls are ignored.
            if (_isClosed)
                return;

            if (_isStarted)
            {
                TimerStopped?.Execute(null);
            }

            _isStarted = false;
            _timeoutTimer.Stop();
            _delayTimer.Stop();
            _delayTimer.Start();
        }

        public void StopTimerBeforeSleepAndLogout(bool canLogout = true)
        {
            // Logs out now when allowed; either way, the sleep flag makes the next resume log out.
            if (canLogout)
                LogOut(this, null);
            _isSleepRequested = true;
        }

        public void PauseAndSaveState()
        {
            _isStarted = false;
            _pausedAt = DateTime.UtcNow;
            _timeoutTimer.Stop();
            _delayTimer.Stop();
            TimerStopped?.Execute(null);
        }

        public void ResumeSavedState()
        {
            // With a 5-minute timeout, a resume after 6 minutes, or after a sleep request, logs
            // out. A resume after 2 minutes restarts the delay, and a full countdown follows.
            if (DateTime.UtcNow - _pausedAt >= _timeoutDuration || _isSleepRequested)
            {
                LogOut(this, null);
            }
            else
            {
                _delayTimer.Start();
            }
        }

        private void StartTimeoutCountdown(Object source, ElapsedEventArgs e)
        {
            _isStarted = true;
            TimerStarted?.Execute(null);
            _timeoutTimer.Start();
        }

        private void LogOut(Object source, ElapsedEventArgs e)
        {
            TimerStopped?.Execute(null);
            _isClosed = true;
            _timeoutTimer.Stop();
            _timeoutTimer.Close();
            _delayTimer.Stop();
            _delayTimer.Close();
            // Direct calls pass this and take the before-sleep log-out; timer callbacks pass the
            // timer as source and take the normal log-out.
            if (source is TimeoutService)
            {
                _logger.Info("Logout before sleep");
                _loginManager.LogOutBeforeSleep(_viewModelToClose);
            }
            else
            {
                _logger.Info("Logout timeout");
                _loginManager.LogOut(_viewModelToClose);
            }
        }

        public void Dispose()
        {
            _delayTimer?.Dispose();
            _timeoutTimer?.Dispose();
        }
    }
}
