/*
 * Keeps the PendingCommand objects of one opcode, keyed by connection handle, with -1 for commands
 * that are not tied to a connection. Callers preparing a command and incoming responses both go
 * through FindCreatePendingCommand, so whichever comes first creates the entry and the other finds
 * it; a response that arrives early is buffered until someone waits. Cancelling a handle marks its
 * current entry disconnected and replaces it with a fresh one. All map access is guarded by
 * _pendingLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal sealed class PendingCommandQueue : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly CommandOpcode _opcode;
        private readonly NibelungOptions _options;
        private readonly bool _connectionSpecific;
        /// <summary>
        /// Holds at most one PendingCommand per handle; repeated calls for the same handle return
        /// the same instance.
        /// </summary>
        private readonly Dictionary<int, PendingCommand> _pendingCommands;
        private readonly object _pendingLock;
        private bool _disposed;

        public PendingCommandQueue(CommandOpcode opcode, NibelungOptions options)
        {
            _opcode = opcode ?? throw new ArgumentNullException(nameof(opcode));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _connectionSpecific = opcode.ConnectionSpecific;
            _pendingCommands = new Dictionary<int, PendingCommand>();
            _pendingLock = new object();
        }

        public PendingCommand CreatePendingCommand(int connectionHandleValue)
        {
            // Commands that are not connection-specific may only use -1; any other handle throws.
            if (!_connectionSpecific && connectionHandleValue != -1)
            {
                throw new InvalidOperationException("Command is not connection specific");
            }
            CheckNotDisposed();
            return FindCreatePendingCommand(connectionHandleValue);
        }
        public void CancelPendingCommand(int connectionHandleValue, Func<CommandResponseBase> createResponse)
        {
            CheckNotDisposed();

            lock (_pendingLock)
            {
                var issuedCommand = FindPendingCommand(connectionHandleValue);

                if (issuedCommand != null)
                {
                    Logger.Debug($"Cancelling pending command: {issuedCommand.Opcode} with connectionHandelValue: {issuedCommand.ConnectionHandleValue}");

                    // The factory runs only when an entry exists for the handle; a null result
                    // throws while the lock is still held.
                    var errorResult = createResponse();

                    if (errorResult == null)
                    {
                        throw new InvalidOperationException($"CancelPendingCommand create-response method returned null");
                    }

                    issuedCommand.MarkAsDisconnected(errorResult);
                    // The old instance keeps the error response for its waiters, and later
                    // preparations and responses for this handle go to the new instance.
                    issuedCommand = new PendingCommand(_opcode, _options, connectionHandleValue);
                    _pendingCommands[connectionHandleValue] = issuedCommand;
                }
            }
        }
        public void SignalCommandResponse(CommandResponseBase response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            CheckNotDisposed();

            int connectionHandleValue = response.ConnectionHandleValue;

            if (Logger.IsDebugEnabled)
            {
                var connectionHandle = connectionHandleValue == -1
                    ? String.Empty
                    : $", Connection Handle: {connectionHandleValue}";
                Logger.Debug("SignalCommandResponse: Command: {0}{1}, Response Type: {2}", response.Command, connectionHandle, response.GetType().Name);
            }

            // The response's own handle selects the entry, so a response with no matching entry
            // creates one and stays buffered there.
            FindCreatePendingCommand(connectionHandleValue).AddResponse(response);
        }
        private PendingCommand FindCreatePendingCommand(int connectionHandleValue)
        {
            PendingCommand pendingCommand;

            lock (_pendingLock)
            {
                pendingCommand = FindPendingCommand(connectionHandleValue);
                if (pendingCommand == null)
                {
                    pendingCommand = new PendingCommand(_opcode, _options, connectionHandleValue);
                    _pendingCommands[connectionHandleValue] = pendingCommand;
                }
            }
            return pendingCommand;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private PendingCommand FindPendingCommand(int connectionHandleValue)
        {
            PendingCommand pendingCommand;
            // This lock is often taken while _pendingLock is already held by the caller; C# locks
            // are reentrant, so the nested acquire succeeds.
            lock (_pendingLock)
            {
                _pendingCommands.TryGetValue(connectionHandleValue, out pendingCommand);
            }
            return pendingCommand;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Command Queue has been disposed");
            }
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                List<PendingCommand> values;
                lock (_pendingLock)
                {
                    try
                    {
                        // Copies the entries under the lock and disposes them outside it, so
                        // PendingCommand.Dispose runs without holding _pendingLock.
                        values = _pendingCommands.Values.ToList();
                    }
                    catch (Exception)
                    {
                        values = new List<PendingCommand>();
                    }
                    _pendingCommands.Clear();
                }

                foreach (var v in values)
                {
                    v.Dispose();
                }
            }
        }
    }
}
