// Stand-in for MvvmCross's async commands built from a Func<Task> (or Func<T, Task>).
using System;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// Unlike MvvmCross, no constructor here takes a Func&lt;CancellationToken, Task&gt;, so
        /// Cancel cannot reach the running work.
        /// </summary>
        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public Task ExecuteAsync(object parameter = null) => ExecuteAsync(parameter, false);

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute();

        protected override Task ExecuteAsyncImpl(object parameter) => _execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public Task ExecuteAsync(T parameter) => ExecuteAsync(parameter, false);

        public void Execute(T parameter) => Execute((object)parameter);

        public bool CanExecute(T parameter) => CanExecute((object)parameter);

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute(ToParameter<T>(parameter));

        protected override Task ExecuteAsyncImpl(object parameter) => _execute(ToParameter<T>(parameter));
    }
}
