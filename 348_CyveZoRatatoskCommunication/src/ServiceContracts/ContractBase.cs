using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Google.Protobuf;
using Grpc.Core;
using CyveZo.Ratatosk.Extensions;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.ServiceContracts
{
    /// <summary>
    /// Client side of one programmer service process: starts the service program beside this
    /// assembly on a free localhost port, opens the gRPC channel to it and builds the requests
    /// of the device contract.
    /// </summary>
    public abstract class ContractBase : IDisposable
    {
        private const string SettingsName = "CyveZo.Ratatosk.Communication.ServiceContracts";

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Communication.LowLevel");

        private readonly string _name;
        private readonly string _serviceAssemblyName;
        private Process _process;

        protected ContractBase(string name, string serviceAssemblyName)
        {
            _name = name;
            _serviceAssemblyName = serviceAssemblyName;
        }

        protected Grpc.Core.Channel Channel { get; private set; }

        protected CancellationTokenSource ProcessTokenSource { get; private set; }

        protected abstract void CreateAndStartClient(string path, int instance);

        protected bool IsProcessRunning() => _process is { HasExited: false };

        /// <summary>
        /// Starts the service process with its port and log level, and lets the subclass connect
        /// its client through the new channel.
        /// </summary>
        protected void SetupChannel(string path, int instance)
        {
            var address = RatatoskConfiguration.TryGetSetting(SettingsName, "ServiceAddress", "127.0.0.1");
            var port = FreePort();
            var directory = AppContext.BaseDirectory;
            var exe = Path.Combine(directory, _serviceAssemblyName + ".exe");
            var arguments = $"{port} {(int)LogLevel.Trace}";
            var start = File.Exists(exe)
                ? new ProcessStartInfo(exe, arguments)
                : new ProcessStartInfo("dotnet", $"\"{Path.Combine(directory, _serviceAssemblyName + ".dll")}\" {arguments}");
            start.UseShellExecute = false;
            start.CreateNoWindow = true;

            ProcessTokenSource = new CancellationTokenSource();
            _process = Process.Start(start);
            _process.EnableRaisingEvents = true;
            _process.Exited += (_, _) => ProcessTokenSource.SafeCancel();
            LogContract(LogLevel.Debug, $"Started {_name} service on {address}:{port}", null);

            Channel = new Grpc.Core.Channel(address, port, ChannelCredentials.Insecure);
            CreateAndStartClient(path, instance);
        }

        protected DateTime CreateRequestDeadline() =>
            DateTime.UtcNow.AddSeconds(RatatoskConfiguration.TryGetSetting(SettingsName, "RequestTimeout", 10));

        protected DateTime CreateConnectionDeadline() =>
            DateTime.UtcNow.AddSeconds(RatatoskConfiguration.TryGetSetting(SettingsName, "ConnectTimeout", 10));

        /// <summary>
        /// Runs one call; a failed call reaches the caller as a CommunicationException.
        /// </summary>
        protected void ExecuteRequest(Action request)
        {
            try
            {
                request();
            }
            catch (RpcException exception)
            {
                LogContract(LogLevel.Error, $"{_name} request failed: {exception.Status.Detail}", exception);
                throw new CommunicationException(exception.Status.Detail ?? "", exception);
            }
        }

        protected void LogContract(LogLevel level, string message, Exception exception)
        {
            Logger.Log(NLog.LogLevel.FromOrdinal((int)level), exception, $"{_name}: {message}");
        }

        /// <summary>
        /// Writes the service's log lines into this process's log until the stream ends.
        /// </summary>
        protected async Task ReadLogStream(AsyncServerStreamingCall<LoggingEventResponse> logStream)
        {
            try
            {
                while (await logStream.ResponseStream.MoveNext(ProcessTokenSource.SafeGetToken()).ConfigureAwait(false))
                {
                    var logEvent = logStream.ResponseStream.Current;
                    LogContract((LogLevel)logEvent.LogLevel, logEvent.Message, null);
                }
            }
            catch (Exception exception) when (exception is RpcException or OperationCanceledException or ObjectDisposedException)
            {
                LogContract(LogLevel.Debug, "Log stream closed", null);
            }
        }

        /// <summary>
        /// Copies the received data of a batch back into its receive commands, in order.
        /// </summary>
        protected static void ApplyResponsesToInputData(I2CBatchCommand[] batchData, BatchResponse batchResponse)
        {
            var receiveCommands = batchData.OfType<I2CReceiveCommand>().ToArray();
            for (var i = 0; i < receiveCommands.Length && i < batchResponse.Responses.Count; i++)
            {
                batchResponse.Responses[i].CopyTo(receiveCommands[i].Array, 0);
            }
        }

        protected static DeviceIdentifier CreateDeviceIdentifier(string devicePath, int instance) =>
            new DeviceIdentifier { DevicePath = devicePath ?? "", Instance = instance };

        protected static CreateRequest CreateCreateRequest(string devicePath, int instance) =>
            new CreateRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static DisposeRequest CreateDisposeRequest(string devicePath, int instance) =>
            new DisposeRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static OpenRequest CreateOpenRequest(string devicePath, int instance) =>
            new OpenRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static CloseRequest CreateCloseRequest(string devicePath, int instance) =>
            new CloseRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static LockRequest CreateLockRequest(string devicePath, int instance) =>
            new LockRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static UnlockRequest CreateUnlockRequest(string devicePath, int instance) =>
            new UnlockRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };

        protected static SetI2CSpeedRequest CreateSetI2CSpeedRequest(int instance, string devicePath, Side side, I2CSpeed speed) =>
            new SetI2CSpeedRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance), Side = (int)side, Speed = (int)speed };

        protected static SendRequest CreateSendRequest(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count) =>
            new SendRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance), SendData = CreateI2CData(side, address, array, offset, count) };

        protected static ReceiveRequest CreateReceiveRequest(string devicePath, int instance, Side side, byte address, byte[] array, int offset, int count) =>
            new ReceiveRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance), ReceiveData = CreateI2CData(side, address, array, offset, count) };

        protected static BatchRequest CreateBatchRequest(string devicePath, int instance, I2CBatchCommand[] batchData)
        {
            var request = new BatchRequest { DeviceIdentifier = CreateDeviceIdentifier(devicePath, instance) };
            foreach (var command in batchData)
            {
                switch (command)
                {
                    case I2CReceiveCommand receive:
                        request.BatchData.Add(new BatchData { ReceiveRequestData = CreateI2CData(receive.Side, receive.Address, receive.Array, receive.Offset, receive.Count) });
                        break;
                    case I2CSendCommand send:
                        request.BatchData.Add(new BatchData { SendRequestData = CreateI2CData(send.Side, send.Address, send.Array, send.Offset, send.Count) });
                        break;
                    case SetI2CSpeedCommand speed:
                        request.BatchData.Add(new BatchData { SetSpeedRequestData = new SpeedData { Side = (int)speed.Side, Speed = (int)speed.Speed } });
                        break;
                }
            }

            return request;
        }

        private static I2CData CreateI2CData(Side side, byte address, byte[] array, int offset, int count) =>
            new I2CData { Side = (int)side, Address = address, Array = ByteString.CopyFrom(array), Offset = offset, Count = count };

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Closes the channel and ends the service process if it still runs.
        /// </summary>
        public virtual void Dispose()
        {
            ProcessTokenSource.SafeCancel();
            Channel?.ShutdownAsync().Wait();
            if (IsProcessRunning() && !_process.WaitForExit(5000))
            {
                _process.Kill();
            }
        }
    }
}
