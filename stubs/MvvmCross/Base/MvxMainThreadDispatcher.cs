// Stand-in for MvvmCross's main-thread dispatcher: posts work to the SynchronizationContext it was
// given (the UI thread's), or runs it inline when it has none or is already on that context.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Logging;

namespace MvvmCross.Base
{
    public class MvxMainThreadDispatcher : IMvxMainThreadAsyncDispatcher, IMvxMainThreadDispatcher
    {
        private readonly SynchronizationContext _mainContext;

        public MvxMainThreadDispatcher(SynchronizationContext mainContext = null)
        {
            _mainContext = mainContext;
        }

        public virtual bool IsOnMainThread => _mainContext == null || SynchronizationContext.Current == _mainContext;

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            return ExecuteOnMainThreadAsync(() =>
            {
                action();
                return Task.CompletedTask;
            }, maskExceptions);
        }

        public Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true)
        {
            if (IsOnMainThread)
                return RunAsync(action, maskExceptions);

            var completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    await RunAsync(action, maskExceptions);
                    completion.SetResult(null);
                }
                catch (Exception e)
                {
                    completion.SetException(e);
                }
            });
            return completion.Task;
        }

        // Runs on the main thread; a platform with its own run loop may override it.
        protected virtual void Post(Action action)
        {
            _mainContext.Post(_ => action(), null);
        }

        private static async Task RunAsync(Func<Task> action, bool maskExceptions)
        {
            try
            {
                await action();
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxLog.Error(e, "Exception masked on the main thread");
            }
        }

        internal static void RunMasked(Action action, bool maskExceptions)
        {
            try
            {
                action();
            }
            catch (Exception e) when (maskExceptions)
            {
                MvxLog.Error(e, "Exception masked on the main thread");
            }
        }
    }
}
