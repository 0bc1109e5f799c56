// Stand-in for MvvmCross's task wrapper kept on a view model for its running Initialize().
using System;
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    public sealed class MvxNotifyTask
    {
        private MvxNotifyTask(Task task)
        {
            Task = task;
        }

        public Task Task { get; }

        public static MvxNotifyTask Create(Func<Task> asyncAction)
        {
            return new MvxNotifyTask(asyncAction());
        }
    }
}
