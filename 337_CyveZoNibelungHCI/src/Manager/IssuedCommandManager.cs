/*
 * Routes HCI command responses to the code waiting for them, keeping one PendingCommandQueue per
 * opcode in a dictionary guarded by _commandLock. PrepareCommand creates the queue for an opcode
 * on first use and returns a PendingCommand from it. FindAndSignalCommand only looks up queues
 * that already exist, so a response for an opcode that was never prepared is dropped and logged.
 * CancelAllCommandsForConnection fails every waiter on one connection handle with a status error.
 * Dispose disposes every queue, after which all public methods throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;

namespace CyveZo.Nibelung.HCI.Manager
{
    public sealed class IssuedCommandManager : IIssuedCommandManager, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        private readonly NibelungOptions _options;
        private readonly INibelungState _nibelungState;
        /// <summary>
        /// Queues are never removed once created; the map only shrinks when Dispose clears it.
        /// </summary>
        private readonly Dictionary<CommandOpcode, PendingCommandQueue> _issuedCommands;
        private readonly object _commandLock;
        private bool _disposed;

        public IssuedCommandManager(NibelungOptions options, INibelungState nibelungState)
        {
            _issuedCommands = new Dictionary<CommandOpcode, PendingCommandQueue>();
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _nibelungState = nibelungState ?? throw new ArgumentNullException(nameof(nibelungState));
            _commandLock = new object();

            Logger.Debug("IssuedCommandManager started");
        }
        public void FindAndSignalCommand(CommandOpcode opcode, CommandResponseBase response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            CheckNotDisposed();

            // The lookup runs under _commandLock, so a response cannot race with PrepareCommand
            // creating the queue for the same opcode.
            PendingCommandQueue issuedCommand;
            lock (_commandLock)
            {
                // EnsureIssuedCommandExist returns false in both of its missing-queue branches, so
                // an absent queue always yields null here and the response is dropped.
                issuedCommand = EnsureIssuedCommandExist(opcode) ? _issuedCommands[opcode] : null;
            }
            if (issuedCommand != null)
            {
                issuedCommand.SignalCommandResponse(response);
            }
            else
            {
                // The state check keeps late responses that arrive during shutdown from logging
                // warnings.
                if( !_nibelungState.ClosingDown)
                    Logger.Warn("Signaling non-existing waiting command : {0}", opcode);
            }

        }

        public PendingCommand PrepareCommand(CommandOpcode opcode, int connectionHandleValue)
        {
            CheckNotDisposed();

            PendingCommandQueue issuedCommand;
            lock (_commandLock)
            {
                if (!_issuedCommands.TryGetValue(opcode, out issuedCommand))
                {
                    issuedCommand = new PendingCommandQueue(opcode, _options);
                    _issuedCommands[opcode] = issuedCommand;
                }
            }
            // CreatePendingCommand runs outside _commandLock because the queue has its own lock
            // for its pending commands.
            return issuedCommand.CreatePendingCommand(connectionHandleValue);
        }
        public void CancelAllCommandsForConnection(int connectionHandleValue, byte hciErrorCode)
        {
            CheckNotDisposed();

            List<KeyValuePair<CommandOpcode, PendingCommandQueue>> issuedCommands;
            lock (_commandLock)
            {
                // Copies the map under the lock so the cancel loop can run without holding
                // _commandLock while PrepareCommand adds queues.
                issuedCommands = new List<KeyValuePair<CommandOpcode, PendingCommandQueue>>(_issuedCommands);
            }
            foreach (var issuedCommand in issuedCommands)
            {
                // The factory runs only in queues that hold a pending command for this handle, so
                // queues for other connections build no error response.
                issuedCommand.Value.CancelPendingCommand(connectionHandleValue, () =>
                    new CommandStatusErrorResponse(issuedCommand.Key, hciErrorCode));
            }
        }

        private bool EnsureIssuedCommandExist(CommandOpcode opcode)
        {
            if (!_issuedCommands.ContainsKey(opcode))
            {
                // Opcodes that allow unsolicited responses skip the error log, but the caller
                // still logs a warning unless the state reports closing down.
                if (opcode.AllowResponseWithoutRequest)
                {
                    return false;
                }
                Logger.Error("Issued command for '{0}' does not exist!", opcode);
                return false;
            }
            return true;
        }


        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Issued Command has been disposed");
            }
        }
        
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                
                try
                {
                    foreach (var v in _issuedCommands.Values)
                    {
                        v.Dispose();
                    }
                    _issuedCommands.Clear();
                }
                catch (Exception)
                {
                    // Ignored
                }
            }
        }
    }
}
