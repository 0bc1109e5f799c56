// Stand-in for MvvmCross's weak delegate holder (used by the messenger and the weak command
// helper): keeps the delegate's target weakly and its method, so the subscriber can be collected.
using System;
using System.Reflection;

namespace MvvmCross.Base
{
    internal sealed class MvxWeakDelegate<TDelegate> where TDelegate : Delegate
    {
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly TDelegate _staticDelegate;

        public MvxWeakDelegate(TDelegate action)
        {
            if (action.Target == null)
                _staticDelegate = action;
            else
                _target = new WeakReference(action.Target);
            _method = action.Method;
        }

        public bool IsAlive => _staticDelegate != null || _target.IsAlive;

        // Null once the target has been collected.
        public TDelegate TryGetDelegate()
        {
            if (_staticDelegate != null)
                return _staticDelegate;

            var target = _target.Target;
            return target == null ? null : (TDelegate)Delegate.CreateDelegate(typeof(TDelegate), target, _method);
        }

        public bool Matches(TDelegate action)
        {
            return action.Method == _method && ReferenceEquals(action.Target, _staticDelegate?.Target ?? _target?.Target);
        }
    }
}
