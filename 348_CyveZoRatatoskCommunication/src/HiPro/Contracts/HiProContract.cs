/*
 * Client-side gRPC contract that forwards HiPro device operations to a separate service process.
 * Create starts the service through the ContractBase channel setup; CreateAndStartClient then
 * builds the client, starts a background logging stream and sends the initial Create request.
 * Every other operation logs at trace level and runs one RPC through ExecuteRequest, using the
 * request deadline and the process cancellation token. Each request carries the device path and
 * instance number, so one service process can address several devices. Dispose sends a final
 * request to the service and then always releases the base resources, even if that request fails.
 */
using System;
using Grpc.Core;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using static CyveZo.Ratatosk.Communication.ServiceContracts.HiProServiceProtocol;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Logging;
using System.Threading.Tasks;
using System.Threading;

namespace CyveZo.Ratatosk.Communication.HiPro.Contracts
{
    /// <summary>
    /// _client stays null until the channel setup has run, so Create is expected to be called
    /// before the other operations.
    /// </summary>
    internal sealed class HiProContract : ContractBase
    {
        private HiProServiceProtocolClient _client;

        public HiProContract() : base("Hipro", "CyveZo.Ratatosk.Communication.HiPro.Service")
        {
        }

        public void Dispose(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, "Disposing HiPro process", null);

            try
            {
                // Skipped when no client was ever created. An ObjectDisposedException is ignored
                // and an RpcException is only logged, so base.Dispose below still runs.
                _client?.Dispose(CreateDisposeRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken());
            }
            catch (ObjectDisposedException)
            {
                // Intentionally left blank.
            }
            catch (RpcException ex)
            {
                LogContract(LogLevel.Error, $"Could not dispose HiPro process: {ex.Status.Detail}", null);
            }

            base.Dispose();
        }

        public void Receive(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count)
        {
            LogContract(LogLevel.Trace, "Receive", null);

            // The response bytes are copied to the start of array, index 0, whatever offset was
            // passed in.
            ExecuteRequest(() => _client.Receive(CreateReceiveRequest(devicePath, instance, side, address, array, offset, count), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()).Array.CopyTo(array, 0));
        }

        public void ExecuteBatch(string devicePath, int instance, params I2CBatchCommand[] batchData)
        {
            LogContract(LogLevel.Trace, "ExecuteBatch", null);

            ExecuteRequest(() =>
            {
                var batchResponse = _client.ExecuteBatch(CreateBatchRequest(devicePath, instance, batchData), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken());

                // The batch response is written back into the caller's batchData commands, so
                // results are returned through the input array rather than a return value.
                ApplyResponsesToInputData(batchData, batchResponse);
            });
        }

        public void Send(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count)
        {
            LogContract(LogLevel.Trace, "Send data to HiPro process", null);

            ExecuteRequest(() => _client.Send(CreateSendRequest(devicePath, instance, side, address, array, offset, count), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void SetI2CSpeed(string devicePath, int instance, Side side, I2CSpeed speed)
        {
            LogContract(LogLevel.Trace, "SetI2CSpeed", null);

            ExecuteRequest(() => _client.SetI2CSpeed(CreateSetI2CSpeedRequest(instance, devicePath, side, speed), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Lock(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, "Lock", null);

            ExecuteRequest(() => _client.Lock(CreateLockRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Unlock(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, "Unlock", null);

            ExecuteRequest(() => _client.Unlock(CreateUnlockRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Close(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, $"Closing HiPro process instance {instance}, path: {devicePath}", null);

            // Does nothing when the service process is no longer running, so closing after the
            // process has exited does not raise an error.
            if(!IsProcessRunning())
                return;

            ExecuteRequest(() => _client.Close(CreateCloseRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Create(string path, int instance)
        {
            // A running process with no client of this contract is treated as belonging to another
            // user and rejected. A running process that already has a client makes Create a no-op.
            if (IsProcessRunning() && _client == null)
                throw new CommunicationException("HiPro is already in use");

            if (IsProcessRunning())
            {
                LogContract(LogLevel.Trace, "HiPro process already running", null);
                return;
            }

            LogContract(LogLevel.Info, $"Creating HiPro process instance {instance}, path: {path}", null);

            try
            {
                InitializeRemoteService(path, instance);
            }
            catch (RpcException rpcException)
            {
                // Both failure paths are logged and rethrown as CommunicationException. An
                // RpcException contributes its status detail as the message, and any other
                // exception contributes its own message.
                LogContract(LogLevel.Error, $"Could not initialize remote service: {rpcException.Status.Detail}", rpcException);
                throw new CommunicationException(rpcException.Status.Detail ?? "", rpcException);
            }
            catch (Exception exception)
            {
                LogContract(LogLevel.Error, $"Could not initialize remote service: {exception.Message}", null);
                throw new CommunicationException(exception.Message ?? "", exception);
            }
        }

        public void Open(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, "Open", null);

            ExecuteRequest(() => _client.Open(CreateOpenRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        private void InitializeRemoteService(string path, int instance)
        {
            SetupChannel(path, instance);
        }

        protected override void CreateAndStartClient(string path, int instance)
        {
            _client = new HiProServiceProtocolClient(Channel);
            // The log stream is started before the Create call, so log events raised while the
            // service is being created can already be received.
            Task.Run(StartLogStream);
            _client.Create(CreateCreateRequest(path, instance), null, CreateConnectionDeadline(), ProcessTokenSource.SafeGetToken());
        }

        private async Task StartLogStream()
        {
            // The stream has no deadline and ends only when the server closes it or the process
            // token is cancelled; the using block disposes it once reading finishes.
            var logStream = _client.RequestLoggingEvents(new LoggingEventRequest(),null, null, ProcessTokenSource.SafeGetToken());

            using (logStream)
                await ReadLogStream(logStream).ConfigureAwait(false);
        }
    }
}
