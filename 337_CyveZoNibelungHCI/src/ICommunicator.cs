using System;
using System.Threading.Tasks;
using Nibelung.CPD;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Manager;

namespace CyveZo.Nibelung.HCI
{
    /// <summary>
    /// Sends commands and ACL data to the device, and owns the reader that collects its events.
    /// Disposing it stops the reader.
    /// </summary>
    public interface ICommunicator : IDisposable
    {
        /// <summary>
        /// Get/set an event interceptor.
        /// The value of interceptor set in another connection communicator.
        /// </summary>
        IEventInterceptor EventInterceptor { get; set; }

        /// <summary>
        /// The underlying HID device.
        /// </summary>
        IDevice Device { get; }

        /// <summary>
        /// Number of commands the controller can accept right now. ResetFreeCommandBuffers restores
        /// it.
        /// </summary>
        int FreeCommandBuffers { get; }

        IHciEvents HciEvents { get; }

        /// <summary>
        /// Indicate if the reader is running or not
        /// </summary>
        bool IsReaderRunning { get; }

        void ResetFreeCommandBuffers();
        void SetL2CapReceiver(IL2CapReceiver l2CapReceiver);
        void SetSupportedCommands(ISupportedCommands supportedCommands);

        /// <summary>
        /// This overload carries no connection handle, so the response is not tied to a connection.
        /// </summary>
        SendResult<T> SendCommand<T>(CommandOpcode opcode,
                                     byte[] data,
                                     TimeSpan? timeout = null)
            where T : CommandResponseBase;

        /// <summary>
        /// Commands sent with this method triggers waiting for command events and complete messages.
        /// </summary>
        SendResult<T> SendCommand<T>(CommandOpcode opcode,
                                     byte[] data,
                                     int connectionHandleValue,
                                     TimeSpan? timeout = null,
                                     string extraInfo = null,
                                     CustomAfterSendHandler customAfterSendHandler = null)
            where T : CommandResponseBase;

        /// <summary>
        /// When the HCI-Layer/Communicator is issuing commands on behalf of another entity
        /// and the command status and complete events aren't ending up with the
        /// originating entity it is necessary to prepare a secondary response for the command.
        /// 
        /// This allows the secondary entity to be notified when the complete event
        /// is received.
        /// In this way the secondary entity can potentially act on child/consequtive events and
        /// eventually close the command when the secondary entity is done processing.
        /// </summary>
        PendingCommand PrepareSecondaryResponse(CommandOpcode commandOpcode,
                                                int connectionHandleValue);

        /// <summary>
        /// Setting ownsEvent to true hands the acknowledgement event over to the communicator. A
        /// customPduSize of -1 is the default argument.
        /// </summary>
        void SendData(ConnectionHandle connectionHandle,
                      byte[] data,
                      IL2CapEvent signalSendAckIl2CapEvent,
                      bool ownsEvent,
                      int customPduSize = -1);

        Task SendDataAsync(ConnectionHandle connectionHandle,
                           byte[] data,
                           IL2CapEvent signalSendAckIl2CapEvent,
                           bool ownsEvent,
                           int customPduSize = -1);

        /// <summary>
        /// Fails every pending command for the handle with the given HCI error code.
        /// </summary>
        void CancelAllCommandsForConnection(int connectionHandleValue,
                                            byte hciErrorCode);

        /// <summary>
        /// Start reading HID data. 
        /// Note: The reader is automatically started by the communicator.
        /// </summary>
        bool StartReader();

        /// <summary>
        /// Stop reading HID data.
        /// Note: The reader is automatically stopped by the communicator
        /// when the communicator is disposed
        /// </summary>
        bool StopReader();
    }
}
