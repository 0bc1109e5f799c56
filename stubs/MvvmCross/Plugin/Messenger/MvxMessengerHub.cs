// Stand-in for MvvmCross's messenger hub: synchronous delivery on the publishing thread to every
// live subscription of the message's type. A weak subscription holds its delegate's target weakly
// and ends when the target is collected (or the token is disposed).
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions =
            new Dictionary<Type, Dictionary<Guid, Subscription>>();

        /// <summary>
        /// The tag argument goes unused in this stub, while MvvmCross stores it with the
        /// subscription so it can be queried later.
        /// </summary>
        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            var id = Guid.NewGuid();
            var subscription = new Subscription<TMessage>(deliveryAction, reference);
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var ofType))
                    _subscriptions[typeof(TMessage)] = ofType = new Dictionary<Guid, Subscription>();
                ofType[id] = subscription;
            }

            return new MvxSubscriptionToken(id, () => Unsubscribe(typeof(TMessage), id), deliveryAction);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken subscriptionToken) where TMessage : MvxMessage
        {
            if (subscriptionToken == null)
                throw new ArgumentNullException(nameof(subscriptionToken));

            Unsubscribe(typeof(TMessage), subscriptionToken.Id);
        }

        public void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            List<Subscription> targets;
            lock (_subscriptions)
            {
                if (!_subscriptions.TryGetValue(message.GetType(), out var ofType))
                    return;

                foreach (var dead in ofType.Where(s => !s.Value.IsAlive).Select(s => s.Key).ToList())
                    ofType.Remove(dead);
                targets = ofType.Values.ToList();
            }

            foreach (var subscription in targets)
                subscription.Deliver(message);
        }

        private void Unsubscribe(Type messageType, Guid id)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(messageType, out var ofType))
                    ofType.Remove(id);
            }
        }

        private abstract class Subscription
        {
            public abstract bool IsAlive { get; }

            public abstract void Deliver(object message);
        }

        private sealed class Subscription<TMessage> : Subscription
        {
            private readonly Action<TMessage> _strong;
            private readonly MvxWeakDelegate<Action<TMessage>> _weak;

            public Subscription(Action<TMessage> deliveryAction, MvxReference reference)
            {
                if (reference == MvxReference.Strong)
                    _strong = deliveryAction;
                else
                    _weak = new MvxWeakDelegate<Action<TMessage>>(deliveryAction);
            }

            public override bool IsAlive => _strong != null || _weak.IsAlive;

            public override void Deliver(object message)
            {
                var action = _strong ?? _weak.TryGetDelegate();
                action?.Invoke((TMessage)message);
            }
        }
    }
}
