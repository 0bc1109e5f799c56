// Stand-in for MvvmCross's async command base. Unless concurrent runs are allowed, a running command
// reports CanExecute false and a second Execute is ignored; CanExecuteChanged is raised when a run
// starts and when it ends.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly object _syncRoot = new object();
        private readonly bool _allowConcurrentExecutions;
        private CancellationTokenSource _cancellation;
        private int _runningCount;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool IsRunning
        {
            get
            {
                lock (_syncRoot)
                    return _runningCount > 0;
            }
        }

        protected CancellationToken CancelToken
        {
            get
            {
                lock (_syncRoot)
                    return _cancellation?.Token ?? CancellationToken.None;
            }
        }

        public void Cancel()
        {
            lock (_syncRoot)
                _cancellation?.Cancel();
        }

        public bool CanExecute(object parameter)
        {
            if (!_allowConcurrentExecutions && IsRunning)
                return false;

            return CanExecuteImpl(parameter);
        }

        public bool CanExecute() => CanExecute(null);

        // ICommand entry point: a cancelled run is swallowed, any other failure is rethrown.
        public async void Execute(object parameter)
        {
            await ExecuteAsync(parameter, true);
        }

        public void Execute() => Execute(null);

        protected abstract bool CanExecuteImpl(object parameter);

        protected abstract Task ExecuteAsyncImpl(object parameter);

        protected async Task ExecuteAsync(object parameter, bool hideCanceledException)
        {
            if (!CanExecuteImpl(parameter))
                return;

            lock (_syncRoot)
            {
                if (_runningCount > 0 && !_allowConcurrentExecutions)
                    return;

                if (_runningCount == 0)
                    _cancellation = new CancellationTokenSource();
                _runningCount++;
            }

            try
            {
                if (!_allowConcurrentExecutions)
                    RaiseCanExecuteChanged();

                await ExecuteAsyncImpl(parameter);
            }
            catch (OperationCanceledException) when (hideCanceledException)
            {
            }
            finally
            {
                lock (_syncRoot)
                {
                    _runningCount--;
                    if (_runningCount == 0)
                    {
                        _cancellation.Dispose();
                        _cancellation = null;
                    }
                }

                if (!_allowConcurrentExecutions)
                    RaiseCanExecuteChanged();
            }
        }
    }
}
