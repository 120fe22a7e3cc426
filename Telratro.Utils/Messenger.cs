using System;
using System.Collections.Generic;
using System.Linq;

namespace Telratro.Utils
{
    /// <summary>
    /// Application-wide message bus. A message is delivered synchronously, on the posting thread,
    /// to every handler subscribed to the message's runtime type or to one of its base types, so
    /// the poster can read back what the handlers set on it.
    /// </summary>
    public class Messenger
    {
        private static readonly Messenger _default = new Messenger();

        private readonly List<Subscription> _subscriptions = new List<Subscription>();
        private readonly object _syncLock = new object();

        /// <summary>
        /// The shared instance.
        /// </summary>
        public static Messenger Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Registers <paramref name="handler"/> for messages of type <typeparamref name="T"/> and
        /// of every type derived from it.
        /// </summary>
        public void Subscribe<T>(Action<object, T> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException(nameof(handler));
            }

            lock (_syncLock)
            {
                _subscriptions.Add(new Subscription(typeof(T), handler, (sender, message) => handler(sender, (T)message)));
            }
        }

        /// <summary>
        /// Removes a handler given to <see cref="Subscribe{T}"/> for the same type; a handler that
        /// is not subscribed is ignored.
        /// </summary>
        public void Unsubscribe<T>(Action<object, T> handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_syncLock)
            {
                var index = _subscriptions.FindIndex(s => s.MessageType == typeof(T) && s.Handler.Equals(handler));
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Delivers <paramref name="message"/> to the matching handlers, in subscription order. A
        /// handler's exception propagates to the poster and stops the delivery.
        /// </summary>
        public void Post<T>(object sender, T message)
        {
            var messageType = message == null ? typeof(T) : message.GetType();
            Subscription[] targets;
            lock (_syncLock)
            {
                targets = _subscriptions.Where(s => s.MessageType.IsAssignableFrom(messageType)).ToArray();
            }

            foreach (var subscription in targets)
            {
                subscription.Invoke(sender, message);
            }
        }

        private class Subscription
        {
            public Subscription(Type messageType, Delegate handler, Action<object, object> invoke)
            {
                MessageType = messageType;
                Handler = handler;
                Invoke = invoke;
            }

            public Type MessageType { get; }
            public Delegate Handler { get; }
            public Action<object, object> Invoke { get; }
        }
    }
}
