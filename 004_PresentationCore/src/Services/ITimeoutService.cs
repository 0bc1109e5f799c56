/*
 * Inactivity timer contract covering mouse movement input, start and stop commands, stopping with
 * optional logout, and pausing and resuming saved state.
 */
using System.Windows.Input;

namespace Presentation.Core.Services
{
    public interface ITimeoutService
    {
        public ICommand TimerStarted { get; set; }
        public ICommand TimerStopped { get; set; }
        void MouseMoved();
        void StopTimerBeforeSleepAndLogout(bool canLogout = true);
        void PauseAndSaveState();
        void ResumeSavedState();
    }
}
