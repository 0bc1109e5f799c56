// Stand-in for MvvmCross's subscription token: disposing it unsubscribes, and while it is alive it
// keeps the subscribed delegate (and so a lambda's closure) alive.
using System;
using System.Threading;

namespace MvvmCross.Plugin.Messenger
{
    public sealed class MvxSubscriptionToken : IDisposable
    {
        private Action _unsubscribe;
        // Never read: holding it is what keeps the delegate alive.
        private readonly object _deliveryAction;

        public MvxSubscriptionToken(Guid id, Action unsubscribe, object deliveryAction)
        {
            Id = id;
            _unsubscribe = unsubscribe;
            _deliveryAction = deliveryAction;
        }

        public Guid Id { get; }

        public void Dispose()
        {
            Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }
}
