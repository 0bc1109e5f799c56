/*
 * Shows a countdown to the inactivity timeout and ties it to a TimeoutService. A one-second
 * System.Timers.Timer lowers the displayed hh:mm:ss value, and the service starts and stops that
 * timer through its TimerStarted and TimerStopped commands and receives mouse-move and sleep
 * notifications. Minimizing is treated as a pause: ViewDisappeared saves the service's state and
 * keeps its subscriptions, and the next ViewAppeared resumes the service instead of building a new
 * timer.
 */
using System;
using Application;
using Application.Context;
using Application.Models;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using Presentation.Core.Helpers;
using Presentation.Core.Services;
using Presentation.Core.Services.Branding;
using System.Threading.Tasks;
using System.Timers;
using Microsoft.Extensions.Logging;
using Presentation.Core.Mvvm;

namespace Presentation.Core.ViewModels.PostLogin
{
    public class TimeoutViewModel : BaseViewModel, IRegion
    {
        private readonly IBrandingDataProvider _brandingDataProvider;
        private readonly ILoginManagerService _loginManagerService;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// Both durations are read from ApplicationContext when the view model is built, so
        /// UserInfo must already be set, and later timeout changes are not picked up.
        /// </summary>
        private readonly TimeSpan _timeElapsedDefault = ProcessTimeoutDuration();

        private TimeoutService _timeoutController;
        private Timer _uiTimer;

        private MvxSubscriptionToken _mouseMoveMessageToken;
        private MvxSubscriptionToken _sleepMessageToken;
        private MvxSubscriptionToken _miniaturizeMessageToken;

        private TimeSpan _timerCounter = ProcessTimeoutDuration();

        private bool _isAppMiniaturized;
        private bool _shouldUseInvertedColors;
        private string _timeElapsed;

        public TimeoutViewModel(IViewModelContext viewModelContext,
            IBrandingDataProvider brandingDataProvider,
            ILoginManagerService loginManagerService,
            IMvxMessenger messenger) : base(viewModelContext)
        {
            _brandingDataProvider = brandingDataProvider;
            _loginManagerService = loginManagerService;
            _messenger = messenger;
        }

        public bool ShouldUseInvertedColors
        {
            get { return _shouldUseInvertedColors; }
            set { SetProperty(ref _shouldUseInvertedColors, value); }
        }

        public string TimeElapsed
        {
            get { return _timeElapsed; }
            set { SetProperty(ref _timeElapsed, value); }
        }

        public void TimerStartedAction()
        {
            _uiTimer?.Start();
        }

        /// <summary>
        /// Stopping resets the countdown to the full duration and shows it, for example 00:30:00
        /// for a 30-minute timeout.
        /// </summary>
        public void TimerStoppedAction()
        {
            _uiTimer?.Stop();
            _timerCounter = _timeElapsedDefault;
            TimeElapsed = _timerCounter.ToString(@"hh\:mm\:ss");
        }

        private void SleepAction(SleepMessage message)
        {
            // The flag passed is true unless the app has been minimized.
            _timeoutController.StopTimerBeforeSleepAndLogout(!_isAppMiniaturized);
        }

        /// <summary>
        /// Raised on a thread-pool thread once per second; starting from 00:30:00, the first tick
        /// shows 00:29:59.
        /// </summary>
        private void TimerOnElapsed(object sender, ElapsedEventArgs e)
        {
            _timerCounter -= TimeSpan.FromSeconds(1.0);
            TimeElapsed = _timerCounter.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// Converts the user's timeout minutes to a TimeSpan, so 30 gives 00:30:00; when the
        /// duration equals MAX_TIMEOUT_DURATION, one second is taken off.
        /// </summary>
        private static TimeSpan ProcessTimeoutDuration()
        {
            return ApplicationContext.Instance.UserInfo.TimeoutDuration == AppConstants.MAX_TIMEOUT_DURATION ?
                TimeSpan.FromMinutes((double)ApplicationContext.Instance.UserInfo.TimeoutDuration) - TimeSpan.FromSeconds(1) :
                TimeSpan.FromMinutes((double)ApplicationContext.Instance.UserInfo.TimeoutDuration);
        }

        public override async Task Initialize()
        {
            var branding = await _brandingDataProvider.GetBranding();
            if (branding.IsActive && branding.UseInvertedColorScheme)
            {
                ShouldUseInvertedColors = true;
            }

            TimeElapsed = _timeElapsedDefault.ToString(@"hh\:mm\:ss");
        }

        private void InitializeTimer()
        {
            // The interval is 1000 ms; the timer starts only when the service invokes
            // TimerStarted.
            _uiTimer = new Timer(TimeSpan.FromSeconds(1.0).TotalMilliseconds);
            _uiTimer.Elapsed += TimerOnElapsed;
            _timeoutController = new TimeoutService(this, _loginManagerService, _timeElapsedDefault);
            _timeoutController.TimerStarted = new MvxCommand(TimerStartedAction);
            _timeoutController.TimerStopped = new MvxCommand(TimerStoppedAction);
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            _mouseMoveMessageToken = _messenger.Subscribe<MouseMovedMessage>(e =>
            {
                _timeoutController.MouseMoved();
            });

            // The first appearance builds the timer and service and subscribes to sleep and
            // miniaturize; later appearances resume the saved state.
            if (_timeoutController == null)
            {
                InitializeTimer();
                _sleepMessageToken = _messenger.Subscribe<SleepMessage>(SleepAction);
                _miniaturizeMessageToken = _messenger.Subscribe<AppWillMiniaturizeMessage>(e =>
                {
                    _isAppMiniaturized = true;
                });
                return;
            }

            // Cleared before resuming, so a later sleep is reported with the app visible.
            _isAppMiniaturized = false;
            Log.LogInformation("Window was deminiaturize");

            _timeoutController.ResumeSavedState();
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            // The mouse-move subscription is made on every appearance, so it is removed on every
            // disappearance, minimized or not.
            _messenger.Unsubscribe<MouseMovedMessage>(_mouseMoveMessageToken);
            if (_isAppMiniaturized)
            {
                _timeoutController.PauseAndSaveState();
                //Window was miniaturize.
                return;
            }

            // Full teardown: the handler is detached before the timer is closed, then the service
            // is disposed and the remaining subscriptions are dropped.
            _uiTimer.Stop();
            _uiTimer.Elapsed -= TimerOnElapsed;
            _uiTimer.Close();

            _timeoutController.Dispose();
            _messenger.Unsubscribe<SleepMessage>(_sleepMessageToken);
            _messenger.Unsubscribe<AppWillMiniaturizeMessage>(_miniaturizeMessageToken);
        }
    }
}
