// Stand-in for MvvmCross's base of view models and commands that hop to the main thread through
// the registered IMvxMainThreadAsyncDispatcher; with none registered the action runs inline.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public abstract class MvxMainThreadDispatchingObject
    {
        protected IMvxMainThreadAsyncDispatcher AsyncDispatcher
        {
            get
            {
                IMvxMainThreadAsyncDispatcher dispatcher = null;
                Mvx.IoCProvider?.TryResolve(out dispatcher);
                return dispatcher;
            }
        }

        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            InvokeOnMainThreadAsync(action, maskExceptions);
        }

        protected Task InvokeOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            var dispatcher = AsyncDispatcher;
            if (dispatcher != null)
                return dispatcher.ExecuteOnMainThreadAsync(action, maskExceptions);

            MvxMainThreadDispatcher.RunMasked(action, maskExceptions);
            return Task.CompletedTask;
        }
    }
}
