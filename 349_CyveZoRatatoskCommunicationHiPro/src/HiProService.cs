/*
 * Exposes HiPro I2C drivers as a gRPC service and streams their log output to a client. A client
 * first calls Create with a device identifier, which registers a driver in a shared list. Later
 * calls find that driver through RequireHiPro and forward to it: Open, Lock, Send, Receive,
 * ExecuteBatch, SetI2CSpeed, Unlock and Close. The Dispose call disposes one driver and removes it
 * from the list. RequestLoggingEvents drains a queue fed by the logger, and when that stream ends
 * it disposes every driver and raises ServiceStateChanged with Stopped.
 */
using System.Collections.Concurrent;
using Grpc.Core;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using Google.Protobuf;
using CyveZo.XPlatform.Logging;
using CyveZo.Ratatosk.Communication.HiPro;
using HiProProtocol = CyveZo.Ratatosk.Communication.ServiceContracts.HiProServiceProtocol;
using BatchRequest = CyveZo.Ratatosk.Communication.ServiceContracts.BatchRequest;

namespace CyveZo.Ratatosk.Communication.HiPro.Service;

internal sealed class HiProService : HiProProtocol.HiProServiceProtocolBase, IDisposable
{
    /// <summary>
    /// Shared by every RPC. Create keeps it free of two drivers that match the same identifier
    /// under the rules of FindExistingHiPro.
    /// </summary>
    private readonly List<HiProDriver> _hiPros = [];
    private readonly ILogger _logger;

    /// <summary>
    /// Filled by the logger callback and drained only by RequestLoggingEvents. It has no bound, so
    /// TryAdd in the callback does not wait for a reader.
    /// </summary>
    private readonly BlockingCollection<(string Sender, LogLevel Level, string Message)> _logQueue = new();
    public event EventHandler<ServiceStateChangedEventArgs> ServiceStateChanged;

    public HiProService(LogLevel logLevel)
    {
        // The same logger is handed to every HiProDriver, so driver messages also land in the
        // queue.
        _logger = new RedirectLogger("Communication.LowLevel", logLevel, tuple => { _logQueue.TryAdd(tuple); });
    }

    public override async Task RequestLoggingEvents(LoggingEventRequest request,
        IServerStreamWriter<LoggingEventResponse> responseStream, ServerCallContext context)
    {
        try
        {
            // Running is raised when a client subscribes to logs, not when the service is
            // constructed.
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Running));
            _logger.Info("Reading from log queue");
            // GetConsumingEnumerable blocks until a message arrives. When the client cancels, it
            // throws OperationCanceledException, which the first catch swallows.
            foreach (var (_, logLevel, content) in _logQueue.GetConsumingEnumerable(context.CancellationToken))
                await responseStream.WriteAsync(new LoggingEventResponse
                {
                    LogLevel = (int)logLevel,
                    Message = content
                }).ConfigureAwait(false);
        }
        catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
        {
        }
        catch (Exception e)
        {
            Console.WriteLine($"Error writing to stream: {e.WalkInner()}");
            _logger.Error($"Error writing to stream: {e.WalkInner()}");
        }
        finally
        {
            // Runs however the stream ends, so disposing every driver is tied to the lifetime of
            // the logging stream. The list is not cleared.
            Dispose();
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Stopped));
        }
    }

    public override Task<CreateResponse> Create(CreateRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var existingHiPro = FindExistingHiPro(request.DeviceIdentifier);
            // A duplicate is reported as Success false rather than as an error.
            if (existingHiPro != null) return Task.FromResult(new CreateResponse { Success = false });

            var hiPro = new HiProDriver(request.DeviceIdentifier.DevicePath, request.DeviceIdentifier.Instance, _logger);
            _hiPros.Add(hiPro);
            return Task.FromResult(new CreateResponse { Success = true });
        });
    }

    public override Task<OpenResponse> Open(OpenRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Open();
            return Task.FromResult(new OpenResponse());
        });
    }

    /// <summary>
    /// Does not use HandleRequest. A missing device becomes a NotFound RpcException, and any other
    /// failure returns Success false.
    /// </summary>
    public override Task<DisposeResponse> Dispose(DisposeRequest request, ServerCallContext context)
    {
        try
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Dispose();
            _hiPros.Remove(hiPro);
            _logger.Info("Service closed");
            // Stopped is raised here for each disposed device, not only when the logging stream
            // ends.
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Stopped));
            return Task.FromResult(new DisposeResponse { Success = true });
        }
        catch (CommunicationDeviceNotFoundException)
        {
            throw new RpcException(new Status(StatusCode.NotFound, "No HiPro found"));
        }
        catch
        {
            return Task.FromResult(new DisposeResponse { Success = false });
        }
    }

    public override Task<BatchResponse> ExecuteBatch(BatchRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            // Builds the receive buffers before the command mapping, which takes them as an
            // argument. After Execute, these same arrays are copied into the response in request
            // order, one entry per receive item.
            var dataToReceive = request.BatchData.Where(it => it.ReceiveRequestData != null)
                .Select(it => it.ReceiveRequestData.Array.ToByteArray()).ToArray();

            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Execute(new I2CCommunicationDeviceBatch(request.MapToI2CCommands(dataToReceive).ToArray()));

            var batchResponse = new BatchResponse();
            // ByteString.CopyFrom copies each array, so the response does not share the driver's
            // buffers.
            batchResponse.Responses.Add(dataToReceive.Select(ByteString.CopyFrom));

            return Task.FromResult(batchResponse);
        });
    }

    public override Task<EchoResponse> Echo(EchoRequest request, ServerCallContext context)
    {
        // Needs no device and no HandleRequest; the message is returned unchanged.
        return Task.FromResult(new EchoResponse { Message = request.Message });
    }

    public override Task<CloseResponse> Close(CloseRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Close();
            return Task.FromResult(new CloseResponse());
        });
    }

    public override Task<LockResponse> Lock(LockRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Lock();
            return Task.FromResult(new LockResponse());
        });
    }

    public override Task<ReceiveResponse> Receive(ReceiveRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            // Copies the client's array into a new buffer. The receive command gets this buffer
            // with Offset and Count, and the whole buffer is returned afterwards.
            var bytesToReceive = request.ReceiveData.Array.ToArray();
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Execute(new I2CCommunicationDeviceBatch(
                new I2CReceiveCommand(
                    (Side)request.ReceiveData.Side,
                    null,
                    (byte)request.ReceiveData.Address,
                    bytesToReceive,
                    request.ReceiveData.Offset,
                    request.ReceiveData.Count)));

            // Returns the full buffer, not just the Count bytes starting at Offset.
            return Task.FromResult(new ReceiveResponse { Array = ByteString.CopyFrom(bytesToReceive) });
        });
    }

    public override Task<SendResponse> Send(SendRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.Execute(new I2CCommunicationDeviceBatch(
                new I2CSendCommand(
                    (Side)request.SendData.Side,
                    null,
                    (byte)request.SendData.Address,
                    request.SendData.Array.ToByteArray(),
                    request.SendData.Offset,
                    request.SendData.Count)));

            return Task.FromResult(new SendResponse());
        });
    }

    public override Task<UnlockResponse> Unlock(UnlockRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            hiPro.UnLock();
            return Task.FromResult(new UnlockResponse());
        });
    }

    public override Task<SetI2CSpeedResponse> SetI2CSpeed(SetI2CSpeedRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var hiPro = RequireHiPro(request.DeviceIdentifier);
            // The side and speed numbers from the request are cast straight to the driver's enums.
            hiPro.SetI2CSpeedCore((Side)request.Side, (I2CSpeed)request.Speed);
            return Task.FromResult(new SetI2CSpeedResponse());
        });
    }

    private HiProDriver FindExistingHiPro(DeviceIdentifier deviceIdentifier)
    {
        // A DevicePath of "0" switches the match to Instance. For example, path "0" with instance
        // 2 selects the first driver whose Instance is 2, while any other path matches on
        // DevicePath alone.
        return deviceIdentifier.DevicePath != "0"
            ? _hiPros.FirstOrDefault(hipro => hipro.DevicePath == deviceIdentifier.DevicePath)
            : _hiPros.FirstOrDefault(hipro => hipro.Instance == deviceIdentifier.Instance);
    }
    
    private HiProDriver RequireHiPro(DeviceIdentifier identifier)
    {
        // Throws CommunicationDeviceNotFoundException when nothing matches. The Dispose RPC turns
        // this into a NotFound status.
        return FindExistingHiPro(identifier) ?? throw new CommunicationDeviceNotFoundException($"No HiPro found with identifier {identifier}");
    }

    public void Dispose()
    {
        // Disposes the drivers but leaves them in the list, so later lookups can still find them.
        foreach (var hipro in _hiPros) hipro.Dispose();
    }
}
