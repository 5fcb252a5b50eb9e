using System;
using System.Runtime.CompilerServices;

namespace CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication
{
    /// <summary>
    /// The listener is itself a weak reference to the observed object; a derived class keeping its
    /// own strong reference means Target does not by itself decide the object's lifetime.
    /// </summary>
    public abstract class BaseListener : WeakReference, IDisposable
    {
        /// <summary>
        /// Since we are attaching to Windows framework standard event infrastructure, we need
        /// to be able to track when the object is properly cleaned and disposed -- so that
        /// we can enforce deregistering the event handler calls during cleanup.
        /// </summary>
        protected Boolean IsDisposed
        {
            get
            {
                return _IsDisposed;
            }
            set
            {
                _IsDisposed = value;
            }
        }

        /// <summary>
        /// Reference to the subscriber bus.  Internally created by the listener
        /// so any potential subscribers must be able to get at this.
        /// </summary>
        public EventBus Bus
        {
            get
            {
                return _Bus;
            }
            protected set 
            {
                _Bus = value;
            }
        }

        #region Conversion function strategy defaults.

        /// <summary>
        /// Null or unparsable input gives false; only text that Boolean.TryParse accepts, such as
        /// "True", gives true.
        /// </summary>
        public static Boolean DefaultBoolStrategy(Object target)
        {
            Boolean b = false;
            if (target != null)
            {
                // TryParse leaves b as false on failure, so the result ignores its return value.
                Boolean.TryParse(target.ToString(), out b);
            }
            return b;
        }
        /// <summary>
        /// Null or unparsable input gives 0.0; parsing uses the current culture, so "1,5" and "1.5"
        /// may parse differently between locales.
        /// </summary>
        public static Double DefaultDoubleStragety(Object target)
        {
            Double d = 0.0;
            if (target != null)
            {
                Double.TryParse(target.ToString(), out d);
            }
            return d;
        }
        /// <summary>
        /// A null input stays null rather than becoming an empty string.
        /// </summary>
        public static String DefaultStringStrategy(Object target)
        {
            if (target != null)
            {
                return target.ToString();
            }
            return null;
        }

        #endregion

        #region Disposal pattern impl.

        /// <summary>
        /// Since WeakReference isn't disposable we need to be able to clean
        /// things up after weak references are no longer valid target.
        /// Dispose is standard Windows API for cleanup.
        /// </summary>
        public virtual void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(Boolean disposing)
        {
            // Guarding by the flag lets derived ReleaseManagedResources implementations assume
            // they run only once.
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
        protected abstract void ReleaseManagedResources();

        #endregion
        

        /// <summary>
        /// The observed object becomes the weak reference target.
        /// </summary>
        protected BaseListener(object reference) : base(reference) { }

        /// <summary>
        /// Backing store for property: IsDisposed.
        /// </summary>
        private Boolean _IsDisposed;

        /// <summary>
        /// Back storefor property: Bus.
        /// </summary>
        private EventBus _Bus;

    }
}
