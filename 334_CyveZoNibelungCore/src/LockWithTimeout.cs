using System;
using System.Threading;

namespace CyveZo.Nibelung.Core
{
    /// <summary>
    /// Wrapper class for using the 'lock' statement with a timeout.
    /// Throws an exception if the lock could not be taken within the specified timeout.
    /// </summary>
    internal class LockWithTimeout : IDisposable
    {
        private readonly object _lockObj;

        /// <summary>
        /// The lock is held from construction until Dispose, so use this type only in a using
        /// block.
        /// </summary>
        public LockWithTimeout(object lockObj, TimeSpan timeout)
        {
            if (lockObj == null)
            {
                throw new ArgumentNullException(nameof(lockObj));
            }

            // On timeout the constructor throws, so no instance exists and Dispose can never
            // release a lock that was not taken.
            if (!Monitor.TryEnter(lockObj, timeout))
            {
                throw new LockWithTimeoutException("Lock timed out (timeout: {0} ms)", timeout);
            }

            _lockObj = lockObj;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose must run on the thread that entered the lock, and only once; a second call
            // throws SynchronizationLockException.
            if (_lockObj != null)
            {
                Monitor.Exit(_lockObj);
            }
        }

        #endregion
    }
}
