// Stand-in for MvvmCross's main-thread dispatcher contracts.
using System;
using System.Threading.Tasks;

namespace MvvmCross.Base
{
    public interface IMvxMainThreadDispatcher
    {
        bool IsOnMainThread { get; }
    }

    public interface IMvxMainThreadAsyncDispatcher
    {
        bool IsOnMainThread { get; }

        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);

        // Completes only once the task returned by action has completed.
        Task ExecuteOnMainThreadAsync(Func<Task> action, bool maskExceptions = true);
    }
}
