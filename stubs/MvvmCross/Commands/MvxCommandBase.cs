// Stand-in for MvvmCross's command base: takes its IMvxCommandHelper from the container (the weak
// helper when none is registered) and raises CanExecuteChanged on the main thread.
using System;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public abstract class MvxCommandBase : MvxMainThreadDispatchingObject
    {
        private readonly IMvxCommandHelper _commandHelper;

        protected MvxCommandBase()
        {
            IMvxCommandHelper helper = null;
            if (Mvx.IoCProvider?.TryResolve(out helper) != true)
                helper = new MvxWeakCommandHelper();
            _commandHelper = helper;
        }

        public event EventHandler CanExecuteChanged
        {
            add => _commandHelper.CanExecuteChanged += value;
            remove => _commandHelper.CanExecuteChanged -= value;
        }

        public void RaiseCanExecuteChanged()
        {
            InvokeOnMainThread(() => _commandHelper.RaiseCanExecuteChanged(this));
        }

        // A null parameter becomes default(T), so value-type commands accept ICommand.Execute(null).
        protected static T ToParameter<T>(object parameter)
        {
            return parameter == null ? default : (T)parameter;
        }
    }
}
