// Stand-in for Prism.Events (Prism is not served here): only what the program calls. Handlers run
// on the publishing thread, in the order they subscribed. Subscribers are held weakly, so an
// object nobody else holds stops receiving events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>
    /// Hands out one instance of each event type.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase found))
                {
                    found = new TEventType();
                    _events.Add(typeof(TEventType), found);
                }
                return (TEventType)found;
            }
        }
    }

    /// <summary>
    /// A list of subscriptions, each a weak reference to the handler's target and its method. The
    /// same handler may be subscribed more than once; each unsubscribe removes one entry.
    /// </summary>
    public abstract class EventBase
    {
        private readonly List<(WeakReference Target, MethodInfo Method, Delegate Strong)> _subscriptions = new List<(WeakReference, MethodInfo, Delegate)>();

        protected void InternalSubscribe(Delegate handler)
        {
            lock (_subscriptions)
            {
                _subscriptions.Add(handler.Target == null
                    ? (null, handler.Method, handler)
                    : (new WeakReference(handler.Target), handler.Method, null));
            }
        }

        protected void InternalUnsubscribe(Delegate handler)
        {
            lock (_subscriptions)
            {
                int index = IndexOf(handler);
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        protected bool InternalContains(Delegate handler)
        {
            lock (_subscriptions)
            {
                return IndexOf(handler) >= 0;
            }
        }

        private int IndexOf(Delegate handler) => _subscriptions.FindIndex(s => s.Method == handler.Method &&
            (s.Strong != null ? s.Strong.Target == handler.Target : ReferenceEquals(s.Target.Target, handler.Target)));

        /// <summary>
        /// Calls every live subscriber with the arguments. It works on a copy, so handlers may
        /// subscribe and unsubscribe while it runs; collected subscribers are dropped.
        /// </summary>
        protected void InternalPublish(params object[] arguments)
        {
            List<(object Target, MethodInfo Method)> live;
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => s.Strong == null && !s.Target.IsAlive);
                live = _subscriptions.Select(s => (s.Strong != null ? s.Strong.Target : s.Target.Target, s.Method))
                                     .Where(s => s.Item1 != null || s.Method.IsStatic).ToList();
            }
            foreach (var (target, method) in live)
            {
                try
                {
                    method.Invoke(target, arguments);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action) => InternalSubscribe(action);

        public void Unsubscribe(Action action) => InternalUnsubscribe(action);

        public void Publish() => InternalPublish();
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => InternalSubscribe(action);

        public void Unsubscribe(Action<TPayload> action) => InternalUnsubscribe(action);

        public bool Contains(Action<TPayload> action) => InternalContains(action);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}
