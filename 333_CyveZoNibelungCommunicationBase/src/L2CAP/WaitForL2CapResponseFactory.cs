/*
 * Keeps a registry of pending L2CAP response waiters, each mapped to the connection handle it was
 * created for, guarded by one lock. Create builds a waiter with a reference to this factory and
 * registers it. RemoveWaiter unregisters a single waiter. AbortWaiting aborts every waiter of one
 * connection, and Dispose aborts all of them. In both abort paths the waiters are first removed
 * under the lock and then aborted after the lock is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    internal sealed class WaitForL2CapResponseFactory : IWaitForL2CapResponseFactory, IDisposable
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Each key is a waiter object and each value is its connection, which is what AbortWaiting
        /// filters on.
        /// </summary>
        private readonly Dictionary<WaitForL2CapResponse, ConnectionHandle> _waitObjects;
        private readonly object _waitLock;
        private bool _disposed;

        public WaitForL2CapResponseFactory()
        {
            _waitObjects = new Dictionary<WaitForL2CapResponse, ConnectionHandle>();
            _waitLock = new object();
        }

        public WaitForL2CapResponse Create(ConnectionHandle connectionHandle, Enum opcode, AttributeHandle? attributeHandle)
        {
            var wait = new WaitForL2CapResponse(opcode, attributeHandle, this);
            lock (_waitLock)
            {
                _waitObjects[wait] = connectionHandle;
            }
            return wait;
        }

        public void AbortWaiting(ConnectionHandle connectionHandle)
        {
            if (Logger.IsDebugEnabled) Logger.Debug("AbortWaiting : Connection Handle {0}", connectionHandle);
            var waitObjects = new List<WaitForL2CapResponse>();
            lock (_waitLock)
            {
                // The matches are copied into a list first because a Dictionary cannot be modified
                // while it is being enumerated.
                waitObjects.AddRange(_waitObjects.Where(w => w.Value == connectionHandle).Select(w => w.Key).ToList());
                foreach (var o in waitObjects)
                {
                    _waitObjects.Remove(o);
                }
            }
            // Abort is called after the lock is released, so _waitLock is not held during any
            // abort.
            foreach (var waitObject in waitObjects)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Aborting: {0}", waitObject);
                waitObject.Abort();
            }
        }

        public void RemoveWaiter(WaitForL2CapResponse wf)
        {
            if (Logger.IsTraceEnabled) Logger.Trace($"* RemoveWaiter: {wf.Opcode}");
            lock (_waitLock)
            {
                // Removing a waiter that is already gone does nothing, so this is harmless after
                // AbortWaiting or Dispose has removed it.
                _waitObjects.Remove(wf);
            }
        }

        public IEnumerable<string> GetQueueContent()
        {
            // Copies the keys under _waitLock, so a concurrent Create or Remove cannot change
            // the dictionary during the copy.
            List<WaitForL2CapResponse> data;
            lock (_waitLock)
            {
                data = _waitObjects.Keys.ToList();
            }
            // This is an iterator, so the snapshot is taken only when the caller first enumerates
            // the result, not when the method is called.
            foreach (var wf in data)
            {
                yield return wf.Opcode.ToString();
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                // The flag is set first, so later Dispose calls do nothing.
                _disposed = true;
                List<WaitForL2CapResponse> waits;
                lock (_waitLock)
                {
                    waits = _waitObjects.Keys.ToList();
                    _waitObjects.Clear();
                }
                foreach (var wait in waits)
                {
                    try
                    {
                        // An exception from one waiter's Abort is swallowed, so the remaining
                        // waiters are still aborted.
                        wait.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
