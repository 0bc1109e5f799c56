// Stand-in for the WeakEvent package's WeakEventSource<TEventArgs>: handlers are held through a weak
// reference to their target, so a subscriber that is gone is dropped; static handlers are held strongly.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace WeakEvent
{
    /// <summary>
    /// Subscribe stores each delegate of a multicast handler as its own entry, and Unsubscribe
    /// removes only the latest matching entry for each delegate. Raise drops entries whose target
    /// was collected and rebuilds delegates for the rest under the lock, then calls them after
    /// releasing it, in subscription order.
    /// </summary>
    public class WeakEventSource<TEventArgs>
    {
        private readonly object _gate = new object();
        private readonly List<Entry> _entries = new List<Entry>();

        public void Subscribe(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
                return;
            lock (_gate)
            {
                foreach (EventHandler<TEventArgs> single in handler.GetInvocationList())
                    _entries.Add(new Entry(single));
            }
        }

        public void Unsubscribe(EventHandler<TEventArgs> handler)
        {
            if (handler == null)
                return;
            lock (_gate)
            {
                foreach (EventHandler<TEventArgs> single in handler.GetInvocationList())
                {
                    var index = _entries.FindLastIndex(e => e.Matches(single));
                    if (index >= 0)
                        _entries.RemoveAt(index);
                }
            }
        }

        public void Raise(object sender, TEventArgs args)
        {
            var live = new List<EventHandler<TEventArgs>>();
            lock (_gate)
            {
                _entries.RemoveAll(e => !e.IsAlive);
                foreach (var entry in _entries)
                {
                    var handler = entry.CreateHandler();
                    if (handler != null)
                        live.Add(handler);
                }
            }
            foreach (var handler in live)
                handler(sender, args);
        }

        private sealed class Entry
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;
            private readonly EventHandler<TEventArgs> _staticHandler;

            public Entry(EventHandler<TEventArgs> handler)
            {
                _method = handler.Method;
                if (handler.Target == null)
                    _staticHandler = handler;
                else
                    _target = new WeakReference(handler.Target);
            }

            public bool IsAlive => _staticHandler != null || _target.IsAlive;

            public bool Matches(EventHandler<TEventArgs> handler)
            {
                if (_staticHandler != null)
                    return handler.Target == null && handler.Method == _method;
                return handler.Method == _method && ReferenceEquals(_target.Target, handler.Target);
            }

            public EventHandler<TEventArgs> CreateHandler()
            {
                if (_staticHandler != null)
                    return _staticHandler;
                var target = _target.Target;
                return target == null
                    ? null
                    : (EventHandler<TEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TEventArgs>), target, _method);
            }
        }
    }
}
