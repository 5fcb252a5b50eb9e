/*
 * Exposes the driver as gRPC calls and keeps a list of NoahLinkDriver instances that are found by
 * device path or instance. Create builds a driver and subscribes to its battery, power-off,
 * channel-error and sys-error events. Those events and the logger's messages all go into one
 * blocking queue. RequestNoahlinkEvents streams that queue to a client, wrapping each message in
 * its response field. When that stream ends, it disposes every held driver and raises Stopped. The
 * other calls find their driver through RequireNoahlink and mostly run inside
 * ServiceRequestHelpers.HandleRequest.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Google.Protobuf;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.ServiceContracts;
using CyveZo.XPlatform.Logging;
using Grpc.Core;
using HI_I2C2Lib;
using NOAHlinkDRVLib;

namespace CyveZo.Ratatosk.Communication.Noahlink.Service;

internal sealed class NoahlinkService : NoahlinkServiceProtocol.NoahlinkServiceProtocolBase, IDisposable
{
    /// <summary>
    /// Raised with Running when an event stream opens and with Stopped when a stream ends or a
    /// device is disposed. Program exits once it sees Stopped.
    /// </summary>
    public EventHandler<ServiceStateChangedEventArgs>? ServiceStateChanged;

    private readonly List<NoahLinkDriver> _noahlinks = [];
    private readonly ILogger _logger;
    /// <summary>
    /// Shared by the logger and every driver's event handlers. Each item is taken by only one
    /// consumer, so with two open event streams a message reaches only one of them.
    /// </summary>
    private readonly BlockingCollection<IMessage> _eventQueue = [
    ];

    public NoahlinkService(LogLevel logLevel)
    {
        // Every log line is also queued as a LoggingEventResponse with its level as an int, so
        // clients receive driver logs over the event stream.
        _logger = new RedirectLogger("Communication.LowLevel", logLevel, tuple =>
            _ = _eventQueue.TryAdd(new LoggingEventResponse()
            {
                LogLevel = (int)tuple.LogLevel,
                Message = tuple.Message
            }));
    }

    public override async Task RequestNoahlinkEvents(NoahlinkEventRequest request, IServerStreamWriter<NoahlinkEventResponse> responseStream, ServerCallContext context)
    {
        try
        {
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Running));
            _logger.Info("Reading from log queue");
            // Blocks until a message arrives. Cancelling the call makes this throw
            // OperationCanceledException, which the first catch ignores.
            foreach (var message in _eventQueue.GetConsumingEnumerable(context.CancellationToken))
            {
                var response = new NoahlinkEventResponse();
                // A message of any other type leaves the response with no field set, and that
                // empty response is still written.
                switch (message)
                {
                    case LoggingEventResponse messageData:
                        response.LoggingEvent = messageData;
                        break;
                    case BatteryStatusEventResponse statusEventResponse:
                        response.BatteryStatusEvent = statusEventResponse;
                        break;
                    case PowerOffEventResponse offEventResponse:
                        response.PowerOffEvent = offEventResponse;
                        break;
                    case ChannelErrorEventResponse errorEventResponse:
                        response.ChannelErrorEvent = errorEventResponse;
                        break;
                    case SysErrorEventResponse sysErrorEventResponse:
                        response.SysErrorEvent = sysErrorEventResponse;
                        break;
                }

                await responseStream.WriteAsync(response).ConfigureAwait(false);
            }
        }
        catch (Exception exception) when (exception is OperationCanceledException or ObjectDisposedException)
        {
            // ignored
        }
        catch (Exception exception)
        {
            Console.WriteLine("Error writing to stream: " + exception.WalkInner());
            _logger.Error("Error writing to stream: " + exception.WalkInner());
        }
        finally
        {
            Console.WriteLine($"RequestNoahlinkEvents stream closed");
            _logger.Info($"RequestNoahlinkEvents stream closed");
            // Runs however the stream ends, including cancellation, so losing the event stream
            // releases every driver.
            Dispose();
            //STATE: STOPPED
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Stopped));
        }
    }

    public override Task<CreateResponse> Create(CreateRequest request, ServerCallContext context)
    {
        // Return early if the noahlink is already created, since a noahlink can only be created once
        var noahlink = FindExistingNoahlink(request.DeviceIdentifier);
        // The duplicate check runs outside HandleRequest, so a second Create for the same
        // identifier returns Success = false instead of an error.
        if (noahlink is not null)
        {
            return Task.FromResult(new CreateResponse
            {
                Success = false
            });
        }

        return ServiceRequestHelpers.HandleRequest(() =>
        {
            noahlink = CreateNoahLinkDriver(request);
            _noahlinks.Add(noahlink);
            return Task.FromResult(new CreateResponse
            {
                Success = true
            });
        });
    }

    private NoahLinkDriver CreateNoahLinkDriver(CreateRequest request)
    {
        // The driver receives the service's redirecting logger, so anything it logs ends up in the
        // event queue.
        var noahlink = new NoahLinkDriver(request.DeviceIdentifier.DevicePath, request.DeviceIdentifier.Instance, _logger);
        // Each driver event becomes a queued response. The TryAdd result is discarded.
        noahlink.BatteryStatusEvent += (_, args) =>
        {
            _ = _eventQueue.TryAdd(new BatteryStatusEventResponse
            {
                Message = args.Message,
                BatteryLow = args.BatteryLow,
                ReminderMinutes = args.ReminderMinutes,
                ShowMessageBox = args.ShowMessageBox
            });
        };
        noahlink.PowerOffEvent += (_, args) =>
        {
            _ = _eventQueue.TryAdd(new PowerOffEventResponse
            {
                PowerOffSource = args.PowerOffSource
            });
        };
        noahlink.ChannelErrorEvent += (_, args) =>
        {
            _ = _eventQueue.TryAdd(new ChannelErrorEventResponse
            {
                Message = args.Message,
                Hresult = args.Hresult
            });
        };
        noahlink.SysErrorEvent += (_, args) =>
        {
            _ = _eventQueue.TryAdd(new SysErrorEventResponse
            {
                EventString = args.EventString,
                Location = args.Location,
                Reason = args.Reason
            });
        };
        return noahlink;
    }


    public override Task<OpenResponse> Open(OpenRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            noahlink.Open();
            return Task.FromResult(new OpenResponse());
        });
    }

    /// <summary>
    /// Handles its own exceptions instead of using HandleRequest. An unknown device becomes a gRPC
    /// NotFound, and any other failure returns Success = false.
    /// </summary>
    public override Task<DisposeResponse> Dispose(DisposeRequest request, ServerCallContext context)
    {
        try
        {
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            noahlink.Dispose();
            // Removing the driver lets a later Create with the same identifier build a new one.
            _noahlinks.Remove(noahlink);
            _logger.Info("Service closed");
            // Raising Stopped here also ends Program's wait loop, so disposing one device shuts
            // the server down.
            ServiceStateChanged?.Invoke(this, new ServiceStateChangedEventArgs(ServiceState.Stopped));
            return Task.FromResult(new DisposeResponse { Success = true });
        }
        catch (CommunicationDeviceNotFoundException)
        {
            throw new RpcException(new Status(StatusCode.NotFound, "No Noahlink found"));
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
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            // Only batch entries with ReceiveRequestData contribute a buffer. Each buffer is a
            // copy of the request bytes.
            var buffers = request.BatchData
            .Where(it => it.ReceiveRequestData is not null)
            .Select(it => it.ReceiveRequestData!.Array.ToByteArray())
            .ToArray();

            // The same buffer arrays are handed to the mapper and later returned, so whatever the
            // batch writes into them is what the client receives.
            var batchCommands = I2CRequestMapper.MapToI2CCommands(request, buffers);

            noahlink.Execute(new I2CCommunicationDeviceBatch(batchCommands.ToArray()));

            var response = new BatchResponse();
            // There is one response per entry that had ReceiveRequestData, in request order, not
            // one per batch entry.
            response.Responses.Add(buffers.Select(ByteString.CopyFrom));
            return Task.FromResult(response);
        });
    }

    public override Task<EchoResponse> Echo(EchoRequest request, ServerCallContext context)
    {
        return Task.FromResult(new EchoResponse
        {
            Message = request.Message
        });
    }

    public override Task<CloseResponse> Close(CloseRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            noahlink.Close();
            return Task.FromResult(new CloseResponse());
        });
    }

    public override Task<ReceiveResponse> Receive(ReceiveRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            // data is a copy of the request bytes. The same array is passed to ReceiveCore and
            // then returned, so the reply carries whatever ReceiveCore left in it.
            var data = request.ReceiveData.Array.ToArray();
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            // Side and Address are cast from the protobuf integers without range checks.
            noahlink.ReceiveCore((Side)request.ReceiveData.Side, (byte)request.ReceiveData.Address, data, request.ReceiveData.Offset, request.ReceiveData.Count);

            var response = new ReceiveResponse
            {
                Array = ByteString.CopyFrom(data)
            };
            return Task.FromResult(response);
        });
    }

    public override Task<SendResponse> Send(SendRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            noahlink.SendCore((Side)request.SendData.Side, (byte)request.SendData.Address, request.SendData.Array.ToByteArray(),
                request.SendData.Offset, request.SendData.Count);

            return Task.FromResult(new SendResponse());
        });
    }

    public override Task<SetI2CSpeedResponse> SetI2CSpeed(SetI2CSpeedRequest request, ServerCallContext context)
    {
        return ServiceRequestHelpers.HandleRequest(() =>
        {
            var noahlink = RequireNoahlink(request.DeviceIdentifier);
            noahlink.SetI2CSpeedCore((Side)request.Side, (I2CSpeed)request.Speed);
            return Task.FromResult(new SetI2CSpeedResponse());
        });
    }

    private NoahLinkDriver? FindExistingNoahlink(DeviceIdentifier deviceIdentifier)
    {
        // A DevicePath of "0" switches the lookup to Instance. Any other path matches on path
        // alone, ignoring Instance. Example: path "0" with instance 2 finds the driver whose
        // Instance is 2.
        if (deviceIdentifier.DevicePath != "0")
        {
            return _noahlinks.FirstOrDefault(noahlink => noahlink.DevicePath == deviceIdentifier.DevicePath);
        }

        return _noahlinks.FirstOrDefault(noahlink => noahlink.Instance == deviceIdentifier.Instance);
    }

    /// <summary>
    /// The exception it throws is what Dispose turns into a NotFound status.
    /// </summary>
    private NoahLinkDriver RequireNoahlink(DeviceIdentifier identifier) => FindExistingNoahlink(identifier) ?? throw new CommunicationDeviceNotFoundException($"No Noahlink found with identifier {identifier}");
    /// <summary>
    /// Called from the event stream's finally block and by the using declaration in Program. It
    /// disposes the drivers but does not clear the list.
    /// </summary>
    public void Dispose()
    {
        foreach (var noahlink in _noahlinks)
        {
            noahlink.Dispose();
        }
    }
}
