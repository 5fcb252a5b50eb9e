using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication
{
    /// <summary>
    /// We  needed some sort of generic type to facilitate subscribers in the absence
    /// of any native generic support for lists of actions.
    /// 
    /// Since a lot of the clients don't care what the underlying class is typed as,
    /// this class becomes an abstract pointer we can use to register subscriptions
    /// to fuse objects without locking us down to any particular subscriber interface.
    /// 
    /// Subscribers will have some prearranged signature -- the cast in a Publish(...) 
    /// conversion will fail if those signatures don't agree.
    /// </summary>
    public abstract class Subscription : IDisposable
    {
        /// <summary>
        /// Non-generic base so the bus can keep channels of any value type in one dictionary.
        /// </summary>
        protected Subscription() { }
        public abstract void Dispose();
    }

    /// <summary>
    /// A typed reference to a list of actions.
    /// 
    /// Used when more than one class wants to register the same event
    /// (e.g. if this TSG handler works with a ReMap control, a ReMap
    /// toolbox button, and ReMap Z-Offset Calculator button as well as
    /// the ReMap chart for graphics updates).
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Subscription<T> : Subscription
    {
        public void AddSubscriber(Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("Cannot subscribe with null callback.");
            }
            if (_ActionList == null)
            {
                throw new InvalidOperationException("Cannot add subscribers after disposal.");
            }
            // Duplicates are allowed; adding the same action twice makes it run twice per publish.
            _ActionList.Add(action);
        }

        public void RemoveSubscriber(Action<T> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("Cannot subscribe with null callback.");
            }
            if (_ActionList == null)
            {
                throw new InvalidOperationException("Cannot remove subscribers after disposal");
            }

            // List.Remove takes out only the first match, so an action added twice needs two
            // removals.
            if (_ActionList.Contains(action))
            {
                _ActionList.Remove(action);
            }
        }

        public int GetSubscriptionCount()
        {
            if (_ActionList != null)
            {
                return _ActionList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Publishes the value typed T to all listeners.
        /// </summary>
        /// <param name="value"></param>
        public void Publish(T value)
        {
            if (_ActionList == null)
            {
                throw new InvalidOperationException("Cannot publish after disposal.");
            }

            // A subscriber that adds or removes subscribers during publish changes the list while
            // it is enumerated, and the enumeration throws.
            foreach (Action<T> subscription in _ActionList)
            {
                if (subscription != null)
                {
                    // Subscribers run in subscription order; an exception stops delivery to the
                    // rest.
                    subscription(value);
                }
            }
        }

        #region IDisposable implementation

        public override void Dispose()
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
            if(_ActionList != null)
            {
                _ActionList.Clear();
            }
            // A null list is the disposed state; add, remove and publish then throw, while the
            // count returns 0.
            _ActionList = null;
        }

        #endregion


        /// <summary>
        /// Can't have dynamic convert to solve the void action parameter typing, since
        /// there is no defined conversion between some delagate void (T) and some delegate void (Doesn't throw!!!).
        /// </summary>
        private List<Action<T>> _ActionList = new List<Action<T>>();
        /// <summary>
        /// Required by Disposable pattern.
        /// </summary>
        private Boolean _IsDisposed;
    }
}
