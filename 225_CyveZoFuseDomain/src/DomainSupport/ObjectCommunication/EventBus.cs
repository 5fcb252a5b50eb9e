using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Policy;

namespace CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication
{
    public class EventBus : IDisposable
    {
        public EventBus()
        {
            
        }

        /// <summary>
        /// Creates a generic event (i.e. Publish-Subscribe method) channel -- depending on
        /// the type of T this channel will have the same signature as a particular callback
        /// being subscribed.
        /// 
        /// This allows multiple implementors of such a callback to all be invoked when some
        /// client publishes to the subscription to the appropriate id.  Clients subscribe
        /// by supplying an Action whose parameters list contains only a single parameter
        /// of type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        public void CreateSubscription<T>(String id)
        {
            // An empty id is rejected too, though the exception type names only null.
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(
                    "Subscription ID cannot be null or empty");
            }

            // We know _Subscriptions will not be null since ReleaseManagedResources is only ever
            // called once per object lifetime since the Dispose is only ever set after ReleaseManagedResources()
            // is called.
            if (_Subscriptions != null && !_Subscriptions.ContainsKey(id))
            {
                // Subscriptions are stored untyped, so one bus can hold channels of different
                // value types under different ids.
                _Subscriptions[id] = new Subscription<T>();
            }
        }

        /// <summary>
        /// Tears down an existing subscription.  All the subscribers must have already unsubscribed.
        /// </summary>
        /// <param name="id"></param>
        public void DestroySubscription(String id)
        {
            if (String.IsNullOrEmpty(id))
            {
                // Empty or unknown ids are ignored, so destroying twice does not throw.
                return; 
            }

            if (_Subscriptions != null && _Subscriptions.ContainsKey(id))
            {
                // Disposing the subscription drops its subscribers before the channel is removed.
                _Subscriptions[id].Dispose();
                _Subscriptions.Remove(id);
            }
        }

        /// <summary>
        /// Total number of all subscriptions of all signatures on the event bus.
        /// </summary>
        /// <returns></returns>
        public int GetTotalSubscriptionCount()
        {
            if (_Subscriptions == null)
            {
                return 0; // Empty subscription list if _Subscriptions is null.
            }
            // This counts channels, not subscribers; GetCount gives the number of subscribers on
            // one channel.
            return _Subscriptions.Count();
        }

        /// <summary>
        /// Subscribes an action (of signature T) to the subscription corresponding to id.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="id"></param>
        public void Subscribe<T>(Action<T> action, String id)
        {
            // An unknown id or a disposed bus silently drops the subscription; channels must be
            // created first.
            if (_Subscriptions == null || String.IsNullOrEmpty(id) || !_Subscriptions.ContainsKey(id))
            {
                return;
            }

            // Since not all subscriptions are to the same signature, we may try to create an illegally
            // typed subscription.
            if (_Subscriptions[id] is Subscription<T> typedSubscription)
            {
                typedSubscription.AddSubscriber(action);
            }
        }


        /// <summary>
        /// Removes the subscriber from the publish-subscribe queue corresponding to the action of signature T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="id"></param>
        public void Unsubscribe<T>(Action<T> action, String id)
        {
            if (_Subscriptions == null || String.IsNullOrEmpty(id) || !_Subscriptions.ContainsKey(id))
            {
                return;
            }

            // Since not all subscriptions are to the same signature, we may try to access an illegally
            // typed subscription.
            if (_Subscriptions[id] is Subscription<T> typedSubscription)
            {
                typedSubscription.RemoveSubscriber(action);
            }
        }

        /// <summary>
        /// Generic publish method to subscription corresponding to id of a value typed T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="id"></param>
        public void Publish<T>(T value, String id)
        {
            if (_Subscriptions == null || String.IsNullOrEmpty(id) || !_Subscriptions.ContainsKey(id))
            {
                return;
            }

            // Safe cast the subscription to ensure type matching subscribers list.
            if (_Subscriptions[id] is Subscription<T> typedSubscription)
            {
                typedSubscription.Publish(value);
            }
        }

        /// <summary>
        /// Gets the total number of a subscription identified by id which has value type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public int GetCount<T>(String id)
        {
            if (_Subscriptions == null || String.IsNullOrEmpty(id) || !_Subscriptions.ContainsKey(id))
            {
                return 0;
            }

            // Safe cast the subscription to ensure type matching subscribers list.
            if (_Subscriptions[id] is Subscription<T> typedSubscription)
            {
                return typedSubscription.GetSubscriptionCount();
            }
            return 0;
        }

        #region IDisposable implementation

        /// <summary>
        /// Trivially required IDisposable support method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(Boolean disposing)
        {
            if (_IsDisposed)
            {
                return;
            }
            if (disposing)
            {
                ReleaseManagedResources();
            }
            _IsDisposed = true;
        }

        private void ReleaseManagedResources()
        {
            if(_Subscriptions == null)
            {
                return;
            }

            // Dispose members on purpose.
            foreach (Subscription subscriptionValue  in _Subscriptions.Values)
            {
                if (subscriptionValue != null)
                {
                    subscriptionValue.Dispose();
                }
            }

            // Just to be sure...
            _Subscriptions.Clear();
            // Setting the map to null is the disposed state the other methods check; after this
            // every call is a no-op or returns 0.
            _Subscriptions = null;
        }

        #endregion

        /// <summary>
        /// Since an overall EventBus will contain subscriptions of different types, the data
        /// backing store needs to be a dictionary of the abstract type Subscription (rather
        /// than being parameterized on T).
        /// 
        /// Clients subscribe to these abstract Subscription instances based on ID, but then
        /// register an Action whose prototype needs to be of the same signature as the subscription
        /// type that was used when the channel was created.  If the registered subscription type doesn't 
        /// line up with the registered action, the subscription is skipped and the event won't be delivered.
        /// </summary>
        private Dictionary<String, Subscription> _Subscriptions = new Dictionary<String, Subscription>();
        /// <summary>
        /// required for Disposable pattern.
        /// </summary>
        private Boolean _IsDisposed;
    }
}
