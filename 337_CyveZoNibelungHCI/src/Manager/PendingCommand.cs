/*
 * Holds the responses received for one opcode and connection handle, and lets a caller block until
 * a matching response arrives. Responses go into a blocking buffer through AddResponse, and
 * WaitForResponse takes from it. Items that do not match the expected type or handle go back into
 * the buffer until the timeout runs out. Two ways to end a wait exist: MarkAsDisconnected cancels
 * the token so waiters get the stored error response, and CancelPending enqueues a null marker
 * that makes the waiter throw HciCommandCanceledException.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI.Exceptions;

namespace CyveZo.Nibelung.HCI.Manager
{
    public sealed class PendingCommand : IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly NibelungOptions _options;
        /// <summary>
        /// Uses the BlockingCollection default, a FIFO queue; a null entry is the cancel marker
        /// from CancelPending, not a response.
        /// </summary>
        private readonly BlockingCollection<CommandResponseBase> _receivedBuffer;
        private readonly CancellationTokenSource _cancelSource;
        private bool _disposed;
        /// <summary>
        /// Doubles as the cancelled flag: non-null means MarkAsDisconnected ran, and
        /// CheckNotCancelled and ToString test it.
        /// </summary>
        private CommandResponseBase _cancelResponse;

        public CommandOpcode Opcode { get; }

        public int ConnectionHandleValue { get; }
        /// <summary>
        /// -1 is the value used for commands that are not tied to a connection.
        /// </summary>
        public bool HasConnectionHandle => ConnectionHandleValue != -1;

        public PendingCommand(CommandOpcode opcode, NibelungOptions options, int connectionHandleValue)
        {
            Opcode = opcode ?? throw new ArgumentNullException(nameof(opcode));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            ConnectionHandleValue = connectionHandleValue;
            _cancelSource = new CancellationTokenSource();
            _receivedBuffer = new BlockingCollection<CommandResponseBase>();
        }

        public void MarkAsDisconnected(CommandResponseBase errorResponse)
        {
            // Only the first error response is kept; later disconnect calls are logged and
            // ignored.
            if (_cancelResponse != null)
            {
                Logger.Warn($"MarkAsDisconnected: Pending command already marked as disconnected (opcode: {Opcode})");
                return;
            }

            Logger.Debug($"MarkAsDisconnected: Cancelling all commands (opcode: {Opcode})");

            _cancelResponse = errorResponse;
            // Cancelling the token makes a blocked TryTake in TakeFromBuffer throw
            // OperationCanceledException, which returns _cancelResponse to the waiter.
            _cancelSource.SafeCancel();
        }
        public void AddResponse(CommandResponseBase response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            // After a disconnect, new responses are silently dropped. This check runs before the
            // disposed check, so a cancelled and disposed command does not throw here.
            if (!CheckNotCancelled(false))
            {
                Logger.Debug("AddResponse is canncelled as the pendingCommand is cancelled");
                return;
            }

            CheckNotDisposed();

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("AddResponse: Connection Handle {0}, Response Type: {1}", ConnectionHandleValue,
                    response.GetType().Name);
            }
            _receivedBuffer.SafeAdd(response);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            var conectHandnle = HasConnectionHandle ? $", ConnectionHandle: {ConnectionHandleValue}" : String.Empty;
            var cancelText = _cancelResponse == null ? String.Empty : " - CANCELED!";
            return $"Opcode: {Opcode}{conectHandnle}, Count: {_receivedBuffer.Count}{cancelText}";
        }

        public void CancelPending()
        {
            Logger.Debug($"PendingCommand({Opcode}): Canceled by user");
            // The null marker is picked up by TakeFromBuffer and turned into
            // HciCommandCanceledException.
            _receivedBuffer.SafeAdd(null);
        }

        /// <summary>
        /// Waits for the response of type T with the given handle (-1: none), for the timeout or,
        /// without one, the command complete timeout the options give this opcode. Null on
        /// timeout or when another type answered.
        /// </summary>
        public T WaitForResponse<T>(int connectionHandleValue, TimeSpan? timeout = null) where T : CommandResponseBase
        {
            // The "as T" cast also turns a failed response, the disconnect response or the in-loop
            // timeout error into null when they are not of type T.
            return TakeFromBuffer<T>(connectionHandleValue, timeout ?? _options.GetHciCommandCompletedTimeout(Opcode)) as T;
        }

        private CommandResponseBase TakeFromBuffer<T>(int connectionHandleValue, TimeSpan timeout) where T : CommandResponseBase
        {
            try
            {
                if (Logger.IsDebugEnabled)
                {
                    var typeText = typeof(T).Name.Replace("Response", "");
                    var timeoutMs = timeout.ToString("s's 'fff'ms'");
                    Logger.Debug("Command {0} waiting for event : {1} with timeout {2}", Opcode, typeText, timeoutMs);
                }

                var startTime = DateTime.Now;

                while (true)
                {
                    CommandResponseBase result;

                    try
                    {
                        // Each TryTake waits the full timeout rather than the time left, so the
                        // overall limit is only enforced by the elapsed check after a mismatched
                        // item is put back.
                        if (!_receivedBuffer.TryTake(out result, (int)timeout.TotalMilliseconds, _cancelSource.Token))
                        {
                            Logger.Warn($"Timeout getting response from PendingCommand ({Opcode}, Connection Handle: {connectionHandleValue})");
                            return null;
                        }
                    }
                    catch (ArgumentNullException)
                    {
                        return null;
                    }
                    catch (OperationCanceledException)
                    {
                        Logger.Debug($"Pending commands for {Opcode} (Connection Handle: {ConnectionHandleValue}) was all canceled (disconnect)");
                        // Can be null only if the token was cancelled without MarkAsDisconnected;
                        // the token is not cancelled elsewhere in this class.
                        return _cancelResponse;
                    }

                    if (result == null)
                    {
                        Logger.Debug($"HCI command canceled: {Opcode}");
                        throw new HciCommandCanceledException(Opcode, "HCI command canceled");
                    }

                    // A failed response ends the wait whatever its type or handle, so errors are
                    // never requeued.
                    if (!result.IsSuccess)
                    {
                        return result;
                    }

                    if (result is T && result.ConnectionHandleValue == connectionHandleValue)
                    {
                        return result;
                    }

                    // Response is not expected at this time. Put it back in the queue.
                    Logger.Debug("Response not expexcted at this time. Putting it back in the queue (Opcode: {0}. Expected: {1}, was: {2})", Opcode, typeof(T).Name, result.GetType().Name);
                    // Requeued items go to the back. With a 2 s timeout and one mismatched item at
                    // 0.5 s, the loop retakes it about every 10 ms until 2 s have elapsed, then
                    // returns a CommandErrorResponse.
                    _receivedBuffer.Add(result); // Put record back in queue

                    var timeSpentWaiting = DateTime.Now - startTime;
                    if (timeSpentWaiting.TotalMilliseconds >= timeout.TotalMilliseconds)
                    {
                        Logger.Debug($"Timeout in TakeFromBuffer: {Opcode}");
                        return new CommandErrorResponse(Opcode, "Timeout in TakeFromBuffer");
                    }

                    // The sleep stops a tight spin when the requeued item is the only thing in the
                    // buffer and would be taken straight back.
                    if (_receivedBuffer.Count == 1)
                    {
                        Thread.Sleep(10);  // Wait 10ms if record is the only one in queue.
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                // Disposing the buffer or token while a wait is in progress ends the wait with
                // null instead of an exception.
                return null;   // Thread is has been stopped/dispose
            }
            catch (InvalidOperationException) 
            {
                return null;  // Channel is closed
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TimeSpan GetCommandTimeout(bool waitForCommandStatusEvent)
        {
            return !waitForCommandStatusEvent 
                ? _options.GetHciCommandCompletedTimeout(Opcode) 
                : _options.GetHciCommandStatusTimeout(Opcode);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void CheckNotDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Pending-Command has been disposed");
            }
        }

        private bool CheckNotCancelled(bool throwOnError)
        {
            if (_cancelResponse == null)
            {
                return true;
            }
            if (throwOnError)
            {
                var msg = $"Pending command is already canceled ({Opcode})";
                Logger.Error(msg);
                throw new InvalidOperationException(msg);
            }
            return false;
        }


        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    _receivedBuffer.Dispose();
                    _cancelSource.Dispose();
                }
                catch (Exception)
                {
                    // Ignored
                }
            }
        }
    }
}
