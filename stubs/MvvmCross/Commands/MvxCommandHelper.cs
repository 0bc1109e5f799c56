// Stand-in for MvvmCross's CanExecuteChanged holders: the strong one keeps handlers alive, the
// weak default lets a handler's target be collected.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public interface IMvxCommandHelper
    {
        event EventHandler CanExecuteChanged;

        void RaiseCanExecuteChanged(object sender);
    }

    public class MvxStrongCommandHelper : IMvxCommandHelper
    {
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged(object sender)
        {
            CanExecuteChanged?.Invoke(sender, EventArgs.Empty);
        }
    }

    public class MvxWeakCommandHelper : IMvxCommandHelper
    {
        private readonly List<MvxWeakDelegate<EventHandler>> _handlers = new List<MvxWeakDelegate<EventHandler>>();

        public event EventHandler CanExecuteChanged
        {
            add
            {
                lock (_handlers)
                    _handlers.Add(new MvxWeakDelegate<EventHandler>(value));
            }
            remove
            {
                lock (_handlers)
                    _handlers.RemoveAll(h => h.Matches(value));
            }
        }

        public void RaiseCanExecuteChanged(object sender)
        {
            List<EventHandler> live;
            lock (_handlers)
            {
                _handlers.RemoveAll(h => !h.IsAlive);
                live = _handlers.Select(h => h.TryGetDelegate()).Where(h => h != null).ToList();
            }

            foreach (var handler in live)
                handler(sender, EventArgs.Empty);
        }
    }
}
