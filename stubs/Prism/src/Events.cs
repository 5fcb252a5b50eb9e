// Stand-in for Prism (Prism.Core): Prism.Events, the event aggregator and its publish/subscribe events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    /// <summary>On which thread a subscriber is called.</summary>
    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread
    }

    /// <summary>Names one subscription, so it can be removed.</summary>
    public class SubscriptionToken : IEquatable<SubscriptionToken>, IDisposable
    {
        private readonly Guid _token = Guid.NewGuid();
        private Action<SubscriptionToken> _unsubscribeAction;

        public SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribeAction = unsubscribeAction;
        }

        public bool Equals(SubscriptionToken other) => other != null && _token.Equals(other._token);

        public override bool Equals(object obj) => Equals(obj as SubscriptionToken);

        public override int GetHashCode() => _token.GetHashCode();

        public virtual void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
        }
    }

    public interface IDelegateReference
    {
        Delegate Target { get; }
    }

    /// <summary>Holds a delegate strongly, or weakly so that its target can still be collected.</summary>
    public class DelegateReference : IDelegateReference
    {
        private readonly Delegate _delegate;
        private readonly WeakReference _weakTarget;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate @delegate, bool keepReferenceAlive)
        {
            if (@delegate == null)
                throw new ArgumentNullException(nameof(@delegate));
            if (keepReferenceAlive || @delegate.Target == null)
            {
                _delegate = @delegate;
            }
            else
            {
                _weakTarget = new WeakReference(@delegate.Target);
                _method = @delegate.GetMethodInfo();
                _delegateType = @delegate.GetType();
            }
        }

        /// <summary>The delegate, or null once a weakly held target has been collected.</summary>
        public Delegate Target
        {
            get
            {
                if (_delegate != null)
                    return _delegate;
                var target = _weakTarget.Target;
                return target == null ? null : _method.CreateDelegate(_delegateType, target);
            }
        }

        public bool TargetEquals(Delegate @delegate)
        {
            if (_delegate != null)
                return _delegate == @delegate;
            if (@delegate == null)
                return !_method.IsStatic && !_weakTarget.IsAlive;
            return _weakTarget.Target == @delegate.Target && Equals(_method, @delegate.GetMethodInfo());
        }
    }

    public interface IEventSubscription
    {
        SubscriptionToken SubscriptionToken { get; set; }

        /// <summary>The action that delivers a publication, or null when the subscriber is gone.</summary>
        Action<object[]> GetExecutionStrategy();
    }

    /// <summary>A subscriber called on the publisher's thread, if its filter lets the payload through.</summary>
    public class EventSubscription : IEventSubscription
    {
        private readonly IDelegateReference _actionReference;
        private readonly IDelegateReference _filterReference;

        public EventSubscription(IDelegateReference actionReference, IDelegateReference filterReference = null)
        {
            _actionReference = actionReference;
            _filterReference = filterReference;
        }

        public SubscriptionToken SubscriptionToken { get; set; }

        public Delegate Action => _actionReference.Target;

        public Action<object[]> GetExecutionStrategy()
        {
            var action = _actionReference.Target;
            if (action == null)
                return null;
            Delegate filter = null;
            if (_filterReference != null)
            {
                filter = _filterReference.Target;
                if (filter == null)
                    return null;
            }
            return arguments =>
            {
                if (filter != null && !(bool)filter.DynamicInvoke(arguments))
                    return;
                InvokeAction(action, arguments);
            };
        }

        public virtual void InvokeAction(Delegate action, object[] arguments) => action.DynamicInvoke(arguments);
    }

    /// <summary>A subscriber called through a synchronization context (the UI thread).</summary>
    public class DispatcherEventSubscription : EventSubscription
    {
        private readonly SynchronizationContext _context;

        public DispatcherEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference, SynchronizationContext context)
            : base(actionReference, filterReference)
        {
            _context = context;
        }

        public override void InvokeAction(Delegate action, object[] arguments)
        {
            if (_context == null || _context == SynchronizationContext.Current)
                action.DynamicInvoke(arguments);
            else
                _context.Post(_ => action.DynamicInvoke(arguments), null);
        }
    }

    /// <summary>A subscriber called on a thread-pool thread.</summary>
    public class BackgroundEventSubscription : EventSubscription
    {
        public BackgroundEventSubscription(IDelegateReference actionReference, IDelegateReference filterReference)
            : base(actionReference, filterReference)
        {
        }

        public override void InvokeAction(Delegate action, object[] arguments) => Task.Run(() => action.DynamicInvoke(arguments));
    }

    /// <summary>Base of the events: keeps the subscriptions and delivers publications to them.</summary>
    public abstract class EventBase
    {
        private readonly List<IEventSubscription> _subscriptions = new List<IEventSubscription>();

        /// <summary>The context of the UI thread, used by ThreadOption.UIThread subscribers.</summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        protected ICollection<IEventSubscription> Subscriptions => _subscriptions;

        private protected IEventSubscription CreateSubscription(IDelegateReference actionReference, IDelegateReference filterReference, ThreadOption threadOption)
        {
            switch (threadOption)
            {
                case ThreadOption.UIThread:
                    if (SynchronizationContext == null)
                        throw new InvalidOperationException("To use the UIThread option, the event aggregator must be made on the UI thread.");
                    return new DispatcherEventSubscription(actionReference, filterReference, SynchronizationContext);
                case ThreadOption.BackgroundThread:
                    return new BackgroundEventSubscription(actionReference, filterReference);
                default:
                    return new EventSubscription(actionReference, filterReference);
            }
        }

        protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            if (eventSubscription == null)
                throw new ArgumentNullException(nameof(eventSubscription));
            eventSubscription.SubscriptionToken = new SubscriptionToken(Unsubscribe);
            lock (_subscriptions)
                _subscriptions.Add(eventSubscription);
            return eventSubscription.SubscriptionToken;
        }

        protected virtual void InternalPublish(params object[] arguments)
        {
            foreach (var execute in PruneAndReturnStrategies())
                execute(arguments);
        }

        public virtual void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                var subscription = _subscriptions.FirstOrDefault(s => s.SubscriptionToken.Equals(token));
                if (subscription != null)
                    _subscriptions.Remove(subscription);
            }
        }

        public virtual bool Contains(SubscriptionToken token)
        {
            lock (_subscriptions)
                return _subscriptions.Any(s => s.SubscriptionToken.Equals(token));
        }

        /// <summary>Drops the subscriptions whose subscriber has been collected.</summary>
        public void Prune() => PruneAndReturnStrategies();

        private List<Action<object[]>> PruneAndReturnStrategies()
        {
            var strategies = new List<Action<object[]>>();
            lock (_subscriptions)
            {
                for (var i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var strategy = _subscriptions[i].GetExecutionStrategy();
                    if (strategy == null)
                        _subscriptions.RemoveAt(i);
                    else
                        strategies.Insert(0, strategy);
                }
            }
            return strategies;
        }
    }

    /// <summary>An event with no payload.</summary>
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public virtual SubscriptionToken Subscribe(Action action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            var actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            return InternalSubscribe(CreateSubscription(actionReference, null, threadOption));
        }

        public virtual void Publish() => InternalPublish();

        public virtual void Unsubscribe(Action subscriber)
        {
            lock (Subscriptions)
            {
                var subscription = Subscriptions.OfType<EventSubscription>().FirstOrDefault(s => s.Action == (Delegate)subscriber);
                if (subscription != null)
                    Subscriptions.Remove(subscription);
            }
        }

        public virtual bool Contains(Action subscriber)
        {
            lock (Subscriptions)
                return Subscriptions.OfType<EventSubscription>().Any(s => s.Action == (Delegate)subscriber);
        }
    }

    /// <summary>An event whose publications carry a payload of type TPayload.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread);

        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) =>
            Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive) =>
            Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            var actionReference = new DelegateReference(action, keepSubscriberReferenceAlive);
            var filterReference = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive);
            return InternalSubscribe(CreateSubscription(actionReference, filterReference, threadOption));
        }

        public virtual void Publish(TPayload payload) => InternalPublish(payload);

        public virtual void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
            {
                var subscription = Subscriptions.OfType<EventSubscription>().FirstOrDefault(s => s.Action == (Delegate)subscriber);
                if (subscription != null)
                    Subscriptions.Remove(subscription);
            }
        }

        public virtual bool Contains(Action<TPayload> subscriber)
        {
            lock (Subscriptions)
                return Subscriptions.OfType<EventSubscription>().Any(s => s.Action == (Delegate)subscriber);
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Holds one instance of each event type, made on first request.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
