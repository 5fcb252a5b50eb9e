using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling.Handlers
{
    /// <summary>
    /// Pairs outgoing signalling requests with their replies, keyed by connection, identifier and
    /// opcode. Each waiter is removed as soon as it is signalled or disposed.
    /// </summary>
    internal sealed class L2CapSignallingResponseQueue : IL2CapSignallingResponseQueue
    {
        private readonly Dictionary<int, L2CapSignallingWaiterBase> _waiterList;
        private readonly object _waiterLock;

        public L2CapSignallingResponseQueue()
        {
            _waiterList = new Dictionary<int, L2CapSignallingWaiterBase>();
            _waiterLock = new object();
        }

        public L2CapSignallingWaiter<T> GetWaiterForCommand<T>(ConnectionHandle connectionHandle, byte identifier, L2CapSignallingOpcode opcode) where T : L2CapSignallingResponseBase
        {
            var key = EncodeKey(connectionHandle, identifier, opcode);

            var waiter = new L2CapSignallingWaiter<T>();
            waiter.Removed = () => RemoveWaiter(key, waiter);

            // Lock and Add our listener to the queue.
            lock (_waiterLock)
            {
                // The indexer is used so that registering the same key twice replaces the older
                // waiter. The older waiter then never receives a signal and simply times out.
                _waiterList[key] = waiter;
            }

            return waiter;
        }

        public bool FindSignalCommand(ConnectionHandle connectionHandle, byte identifier, L2CapSignallingOpcode opcode, L2CapSignallingResponseBase response)
        {
            var key = EncodeKey(connectionHandle, identifier, opcode);

            L2CapSignallingWaiterBase waiter;

            // Find the waiting instance
            lock (_waiterLock)
            {
                if (!_waiterList.TryGetValue(key, out waiter))
                    return false;
                _waiterList.Remove(key);
            }

            // The waiter is signalled outside the lock so that waking the caller cannot block
            // other lookups.
            waiter.Signal(response);

            return true;
        }

        /// <summary>
        /// Takes out the entry under the key only while it still holds this waiter, so a newer
        /// waiter registered under the same key stays.
        /// </summary>
        private void RemoveWaiter(int key, L2CapSignallingWaiterBase waiter)
        {
            lock (_waiterLock)
            {
                if (_waiterList.TryGetValue(key, out var current) && current == waiter)
                    _waiterList.Remove(key);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int EncodeKey(ConnectionHandle connectionHandle, byte identifier, L2CapSignallingOpcode opcode)
        {
            // Handle in bits 16 and up, identifier in bits 8–15, opcode in bits 0–7. For example,
            // handle 0x0040, identifier 3 and opcode 0x07 give 0x00400307.
            var encoded = (connectionHandle.Value << 16) | (identifier << 8) | (byte)opcode;
            return encoded;
        }

        public void Dispose()
        {
            List<L2CapSignallingWaiterBase> copyList;

            lock (_waiterLock)
            {
                // The list is copied and cleared under the lock, and waiters are disposed outside
                // it. Disposal does not signal them, so blocked callers wait until their timeout.
                copyList = _waiterList.Values.ToList();
                _waiterList.Clear();
            }

            foreach (var waiter in copyList)
            {
                waiter.Dispose();
            }
        }
    }
}
