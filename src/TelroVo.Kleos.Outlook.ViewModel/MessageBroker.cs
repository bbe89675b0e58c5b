/*
 * Acts as an in-process publish/subscribe hub. Handlers are kept in lists keyed by the pair of an
 * event tag type and a payload type, and all access is guarded by one lock. Publish copies the
 * matching handlers under the lock and calls them after releasing it. A handler may therefore
 * subscribe or unsubscribe during a publish without changing the list being walked, and without
 * running under the lock. Subscribe returns a disposable that removes that one handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// Delivers each published value, on the publishing thread, to the handlers subscribed to the
    /// same pair of event type and payload type.
    /// </summary>
    public class MessageBroker : IMessageBroker
    {
        /// <summary>
        /// The event type is only a tag. Two events with the same payload type are separate
        /// channels, as are two payload types under one tag.
        /// </summary>
        private readonly Dictionary<Tuple<Type, Type>, List<Delegate>> _subscriptions = new Dictionary<Tuple<Type, Type>, List<Delegate>>();
        private readonly object _lock = new object();

        public void Publish<T, Y>(Y value)
        {
            Action<Y>[] handlers;
            lock (_lock)
            {
                if (!_subscriptions.TryGetValue(Key<T, Y>(), out var list))
                {
                    return;
                }
                // The cast holds because Subscribe<T, Y> only ever stores Action<Y> under the key
                // for that pair.
                handlers = list.Cast<Action<Y>>().ToArray();
            }

            // Handlers run in subscription order; an exception from one skips the rest and reaches
            // the publisher.
            foreach (var handler in handlers)
            {
                handler(value);
            }
        }

        public IDisposable Subscribe<T, Y>(Action<Y> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (_lock)
            {
                var key = Key<T, Y>();
                if (!_subscriptions.TryGetValue(key, out var list))
                {
                    list = new List<Delegate>();
                    _subscriptions[key] = list;
                }
                // Duplicates are not checked, so an action subscribed twice is called twice per
                // publish.
                list.Add(action);
            }
            return new Subscription(() => UnSubscribe<T, Y>(action));
        }

        public void UnSubscribe<T, Y>(Action<Y> action)
        {
            lock (_lock)
            {
                var key = Key<T, Y>();
                if (_subscriptions.TryGetValue(key, out var list))
                {
                    // Delegate equality is used and only one occurrence is removed. Removing an
                    // action that was never added does nothing.
                    list.Remove(action);
                    if (list.Count == 0)
                    {
                        // Empty lists are dropped, so Publish returns at once for keys with no
                        // handlers.
                        _subscriptions.Remove(key);
                    }
                }
            }
        }

        private static Tuple<Type, Type> Key<T, Y>()
        {
            return Tuple.Create(typeof(T), typeof(Y));
        }

        private sealed class Subscription : IDisposable
        {
            private Action _unsubscribe;

            public Subscription(Action unsubscribe)
            {
                _unsubscribe = unsubscribe;
            }

            public void Dispose()
            {
                // Clearing the action makes Dispose idempotent: a second call removes nothing.
                _unsubscribe?.Invoke();
                _unsubscribe = null;
            }
        }
    }
}
