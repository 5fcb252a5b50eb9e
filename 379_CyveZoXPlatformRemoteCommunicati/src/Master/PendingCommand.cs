/*
 * Lets one caller await the response to a sent command with a timeout, while another thread
 * supplies the response. A single completion source decides the outcome: true when a response
 * arrives first, false on timeout or disposal. Later attempts to complete it are ignored.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    internal sealed class PendingCommand : IDisposable
    {
        private readonly TaskCompletionSource<bool> _commandCompletion;
        private bool _disposed;

        public Guid Id { get; }

        public CommandBase Command { get; }

        public ResponseBase Response { get; private set; }

        public PendingCommand(Guid id, CommandBase command)
        {
            Id = id;
            Command = command;
            // Continuations run asynchronously, so completing the source from SetSignalResponse
            // does not run the waiter's code on the caller's thread.
            _commandCompletion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public async Task<bool> Wait(TimeSpan timeout)
        {
            using (var cts = new CancellationTokenSource())
            using (cts.Token.Register(CancelWaitAction))
            {
                // Example: with a 5-second timeout and no response, CancelWaitAction fires and
                // Wait returns false. After that, further Wait calls return false at once, because
                // the source stays complete.
                cts.CancelAfter(timeout);
                return await _commandCompletion.Task.ConfigureAwait(false);
            }
        }

        public void SetSignalResponse(ResponseBase response)
        {
            if (!_disposed)
            {
                // Response is stored even if the wait already timed out, but the result then stays
                // false.
                Response = response;
                _ = _commandCompletion.TrySetResult(true);
            }
        }

        internal void CancelWaitAction()
        {
            _ = _commandCompletion.TrySetResult(false);
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                // Releases a pending waiter with false, and makes later SetSignalResponse calls
                // ignore their response.
                _ = _commandCompletion.TrySetResult(false);
            }
        }
    }
}
