/*
 * Keeps a first-in-first-out list of waiters expecting a response, per response opcode and per
 * connection handle. The constructor creates an inner dictionary for every value of the enum T, so
 * a lookup by a defined opcode always finds one. Callers register with AddResponseWait, then take
 * the oldest waiter for one opcode with FindRemoveWaitResponse, or for any opcode with
 * FindRemoveWaitResponseAny. GetClearForConnectionHandle and RemoveConnection drain one connection
 * across all opcodes. Each inner dictionary is locked while its lists are read or changed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    /// <summary>
    /// T must be an enum, because the constructor calls GetEnumValues on it, and that throws for
    /// any other struct.
    /// </summary>
    internal class L2CapResponseQueue<T>
        where T : struct
    {
        private readonly ConcurrentDictionary< T, ConcurrentDictionary<ConnectionHandle, List<WaitForL2CapResponse>>> _waitForResponse;

        public L2CapResponseQueue()
        {
            _waitForResponse = new ConcurrentDictionary< T, ConcurrentDictionary<ConnectionHandle, List<WaitForL2CapResponse>>>();
            foreach (var opcode in typeof(T).GetEnumValues().Cast<T>())
            {
                var concurrentDictionary = new ConcurrentDictionary<ConnectionHandle, List<WaitForL2CapResponse>>();
                _waitForResponse[opcode] = concurrentDictionary;
            }
        }

        public void AddResponseWait(T responseOpcode, ConnectionHandle connectionHandle, WaitForL2CapResponse wfr)
        {
            // An opcode outside the enum's defined values has no dictionary and throws here,
            // whereas FindRemoveWaitResponse returns null in the same case.
            if (!_waitForResponse.TryGetValue(responseOpcode, out var queue))
            {
                throw new InvalidOperationException("Unknown opcode: " + responseOpcode);
            }

            // The lock makes get-or-create of the list and the Add a single step, since List
            // itself is not thread-safe.
            lock (queue)
            {
                if (!queue.TryGetValue(connectionHandle, out var responses))
                {
                    // Capacity 100 only presizes the list; it is not a limit.
                    responses = new List<WaitForL2CapResponse>(100);
                    queue[connectionHandle] = responses;
                }

                responses.Add(wfr);
            }
        }

        public WaitForL2CapResponse FindRemoveWaitResponse(T opcode, ConnectionHandle connectionHandle)
        {
            if (!_waitForResponse.TryGetValue(opcode, out var queue))
            {
                return null;
            }

            lock (queue)
            {
                if (!queue.TryGetValue(connectionHandle, out var responses))
                {
                    return null;
                }

                if (responses.Count == 0)
                {
                    return null;
                }

                // Index 0 means first registered, first served: if waiters A then B are added for
                // the same opcode and handle, A is returned first.
                var result = responses[0];
                responses.RemoveAt(0);
                return result;
            }
        }

        /// <summary>
        /// Opcodes are visited in the outer dictionary's enumeration order. When several opcodes
        /// have waiters for this handle, which one is returned depends on that order, not on
        /// registration time.
        /// </summary>
        public WaitForL2CapResponse FindRemoveWaitResponseAny(ConnectionHandle connectionHandle)
        {
            foreach (var queueKeyValue in _waitForResponse)
            {
                var queue = queueKeyValue.Value;
                lock (queue)
                {
                    lock (queueKeyValue.Value)
                    {
                        if (queue.TryGetValue(connectionHandle, out var responses) && responses.Count > 0)
                        {
                            var result = responses[0];
                            responses.RemoveAt(0);
                            return result;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Collects the waiters from every opcode's list for this handle and empties those lists
        /// but leaves them in place; an unknown handle yields an empty list.
        /// </summary>
        public List<WaitForL2CapResponse> GetClearForConnectionHandle(ConnectionHandle connectionHandle)
        {
            var result = new List<WaitForL2CapResponse>(100);
            foreach (var dict in _waitForResponse.Values)
            {
                lock (dict)
                {
                    if (dict.TryGetValue(connectionHandle, out var wfrl))
                    {
                        lock (dict)
                        {
                            // AddRange copies the references before Clear, so the returned list
                            // still holds the waiters.
                            result.AddRange(wfrl);
                            wfrl.Clear();
                        }
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Unlike GetClearForConnectionHandle, this removes the handle's entries themselves and
        /// returns nothing, so any waiters still listed are dropped without being handed back.
        /// </summary>
        public void RemoveConnection(ConnectionHandle connectionHandle)
        {
            foreach (var dict in _waitForResponse.Values)
            {
                lock (dict)
                {
                    if (dict.TryRemove(connectionHandle, out var wfrl))
                    {
                        lock (dict)
                        {
                            wfrl.Clear();
                        }
                    }
                }
            }
        }
    }
}
