using System;
using Grpc.Core;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using static CyveZo.Ratatosk.Communication.ServiceContracts.NoahlinkServiceProtocol;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Logging;
using System.Threading.Tasks;

namespace CyveZo.Ratatosk.Communication.Noahlink.Contracts
{
    /// <summary>
    /// Client for one NOAHlink service process. The service stays up only while its event stream
    /// is read, so the stream is opened with the client and read until the process ends.
    /// </summary>
    internal sealed class NoahLinkContract : ContractBase
    {
        private NoahlinkServiceProtocolClient _client;

        public NoahLinkContract() : base("NoahLink", "CyveZo.Ratatosk.Communication.Noahlink.Service")
        {
        }

        public void Dispose(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, "Disposing NoahLink process", null);

            try
            {
                _client?.Dispose(CreateDisposeRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken());
            }
            catch (ObjectDisposedException)
            {
                // Intentionally left blank.
            }
            catch (RpcException ex)
            {
                LogContract(LogLevel.Error, $"Could not dispose NoahLink process: {ex.Status.Detail}", null);
            }

            base.Dispose();
        }

        public void Receive(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count)
        {
            LogContract(LogLevel.Trace, "Receive", null);

            ExecuteRequest(() => _client.Receive(CreateReceiveRequest(devicePath, instance, side, address, array, offset, count), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()).Array.CopyTo(array, 0));
        }

        public void ExecuteBatch(string devicePath, int instance, params I2CBatchCommand[] batchData)
        {
            LogContract(LogLevel.Trace, "ExecuteBatch", null);

            ExecuteRequest(() =>
            {
                var batchResponse = _client.ExecuteBatch(CreateBatchRequest(devicePath, instance, batchData), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken());

                ApplyResponsesToInputData(batchData, batchResponse);
            });
        }

        public void Send(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count)
        {
            LogContract(LogLevel.Trace, "Send data to NoahLink process", null);

            ExecuteRequest(() => _client.Send(CreateSendRequest(devicePath, instance, side, address, array, offset, count), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void SetI2CSpeed(string devicePath, int instance, Side side, I2CSpeed speed)
        {
            LogContract(LogLevel.Trace, "SetI2CSpeed", null);

            ExecuteRequest(() => _client.SetI2CSpeed(CreateSetI2CSpeedRequest(instance, devicePath, side, speed), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Close(string devicePath, int instance)
        {
            LogContract(LogLevel.Trace, $"Closing NoahLink process instance {instance}, path: {devicePath}", null);

            if (!IsProcessRunning())
                return;

            ExecuteRequest(() => _client.Close(CreateCloseRequest(devicePath, instance), null, CreateRequestDeadline(), ProcessTokenSource.SafeGetToken()));
        }

        public void Create(string path, int instance)
        {
            if (IsProcessRunning() && _client == null)
                throw new CommunicationException("NoahLink is already in use");

            if (IsProcessRunning())
            {
                LogContract(LogLevel.Trace, "NoahLink process already running", null);
                return;
            }

            LogContract(LogLevel.Info, $"Creating NoahLink process instance {instance}, path: {path}", null);

            try
            {
                SetupChannel(path, instance);
            }
            catch (RpcException rpcException)
            {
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

        protected override void CreateAndStartClient(string path, int instance)
        {
            _client = new NoahlinkServiceProtocolClient(Channel);
            Task.Run(StartEventStream);
            // The process has only just been started, so both calls wait for its port to answer.
            _client.Create(CreateCreateRequest(path, instance), new CallOptions(null, CreateConnectionDeadline(), ProcessTokenSource.SafeGetToken()).WithWaitForReady());
        }

        private async Task StartEventStream()
        {
            var eventStream = _client.RequestNoahlinkEvents(new NoahlinkEventRequest(), new CallOptions(cancellationToken: ProcessTokenSource.SafeGetToken()).WithWaitForReady());

            using (eventStream)
            {
                try
                {
                    while (await eventStream.ResponseStream.MoveNext(ProcessTokenSource.SafeGetToken()).ConfigureAwait(false))
                    {
                        var noahlinkEvent = eventStream.ResponseStream.Current;
                        if (noahlinkEvent.EventCase == NoahlinkEventResponse.EventOneofCase.LoggingEvent)
                            LogContract((LogLevel)noahlinkEvent.LoggingEvent.LogLevel, noahlinkEvent.LoggingEvent.Message, null);
                        else
                            LogContract(LogLevel.Warn, noahlinkEvent.ToString(), null);
                    }
                }
                catch (Exception exception) when (exception is RpcException or OperationCanceledException or ObjectDisposedException)
                {
                    LogContract(LogLevel.Debug, "Event stream closed", null);
                }
            }
        }
    }
}
