using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using NLog;

namespace CyveZo.Ratatosk.Windows
{
    /// <summary>
    ///     A handler that is able to update the built-in flash memory of a device
    /// </summary>
    [Obsolete("UpdateHandler will be removed without notice. For legacy test only.")]
    [SuppressMessage("ReSharper", "UseObjectOrCollectionInitializer")]
    public class UpdateHandler : IDisposable
    {
        #region Private and internal fields

        private bool disposed;
        protected const byte Acknowledge = 0x01;
        protected const byte ResetApplicationCommand = 0xF2;
        protected const byte GetFirmwareInfoCommand = 0xFF;
        protected const int CommandIndex = 0;
        protected const int AcknowledgeIndex = 1;
        protected const int LengthIndex = 2;
        protected const int DataStartIndex = 3;
        protected const int MajorVersionIndex = 0;
        protected const int MinorVersionIndex = 1;
        protected const int SendToHidDevice = 0;
        protected internal IBootloaderDevice BootloaderDevice;
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the endpoint size used.
        /// </summary>
        /// <value>The size of each endpoint in the device.</value>
        public static int EndpointSize = 64;


        /// <summary>
        ///     Gets or sets the time-out to use when reading the USB pipe
        /// </summary>
        /// <value>The read time-out.</value>
        public int ReadTimeout { get; set; }

        /// <summary>
        ///     Gets or sets the time-out to use when writing to the USB pipe
        /// </summary>
        /// <value>The write time-out.</value>
        public int WriteTimeout { get; set; }

        /// <summary>
        ///     Gets or sets the device GUID and instance to find
        /// </summary>
        /// <value>The device GUID.</value>
        /// <example>
        ///     Use the following snippet to redefine this property in the derived class:
        ///     <code>public Guid DeviceGuid { get { return GuidConstants.CommunicationInterface; } set { /* no op */ } }</code>
        ///     Notice this provides a property that only get the default value, thus effectively make it read-only.
        /// </example>
        public Guid DeviceGuid { get; set; }

        /// <summary>
        ///     Gets or sets the instance number to look for.
        /// </summary>
        /// <value>The instance.</value>
        public int Instance { get; set; }

        /// <summary>
        ///     Gets or sets the USB device the handler is holding
        /// </summary>
        /// <value>The USB device.</value>
        [CLSCompliant(false)]
        public IUsbDevice UsbDevice { get; set; }


        /// <summary>
        ///     Gets or sets the number of bytes in the header before the payload when reading data from the USB device.
        /// </summary>
        /// <remarks>This is mainly a framework support feature since this information is stored elsewhere.</remarks>
        /// <value>The size of the header.</value>
        public int HeaderSize { get; set; }
        #endregion

        /// <summary>
        /// Gets firmware version compiled into the connected device.
        /// </summary>
        /// <returns></returns>
        public virtual Version GetVersion()
        {
            var result = SendMessage(GetFirmwareInfoCommand, null);

            // If the device has not been queried, the least we can tell about its firmware is that it is at least 0.0.
            if (result != null)
                return new Version(result[MajorVersionIndex], result[MinorVersionIndex]);
            return new Version(0, 0);
        }

        /// <summary>
        ///     Sends a control message to the device
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public virtual byte[] SendMessage(byte command, byte[] data)
        {
            return SendMessage(command, data, true);
        }

        /// <summary>
        ///     Sends a control message to the device
        /// </summary>
        /// <param name="command"></param>
        /// <param name="data"></param>
        /// <param name="doAckCheck">Do check for ack byte in response</param>
        /// <returns></returns>
        public virtual byte[] SendMessage(byte command, byte[] data, bool doAckCheck)
        {
            if (data != null && data.Length > EndpointSize - 1)
                throw new ArgumentException("Too many data to send");

            var buffer = new byte[EndpointSize];
            buffer[CommandIndex] = command;
            // On the request, byte 1 holds the payload length. On the reply, byte 1 holds the
            // acknowledge byte.
            buffer[1] = data == null ? (byte)0 : (byte)data.Length;

            data?.CopyTo(buffer, 2);

            UsbDevice.SendViaBulkTransfer(buffer);

            var retval = UsbDevice.ReadViaBulkTransfer(EndpointSize);

            if (doAckCheck)
            {
                if (retval.Data == null)
                    throw new CommunicationException("The device gave an error when responding. No data was returned.");
                if (retval.Data.Length < 1)
                    throw new CommunicationException("The device did not return enough data.");

                if (retval.Data[CommandIndex] != command || retval.Data[AcknowledgeIndex] != Acknowledge)
                    throw new CommunicationException("The device did not accept the command");

                // The reply is laid out as command, acknowledge, length, payload. HeaderSize moves
                // the copy start back so that many header bytes come first: with HeaderSize 0 and
                // a length byte of 2, bytes 3..4 are returned; with HeaderSize 3, bytes 0..4 are
                // returned.
                var length = retval.Data[LengthIndex] + HeaderSize;
                var result = new byte[length];
                Buffer.BlockCopy(retval.Data, DataStartIndex - HeaderSize, result, 0, length);
                return result;
            }

            return null;
        }

        public virtual byte[] SendExtended(byte command, byte[] argument, bool shouldWaitForAnswer)
        {
            var dataLength = argument?.Length ?? 0;
            // The payload starts after the command and length bytes, so it can hold EndpointSize -
            // 2 bytes, which is 62 with the default of 64.
            if (dataLength > EndpointSize - 2)
                throw new ArgumentException("Data buffer cannot contain that many data");

            var buffer = new byte[EndpointSize];
            buffer[0] = command;
            buffer[1] = (byte)dataLength;

            if (dataLength != 0)
                Buffer.BlockCopy(argument, 0, buffer, 2, dataLength);

            try
            {
                UsbDevice.SendViaBulkTransfer(buffer);
            }
            catch (Exception ex)
            {
                throw new CommunicationException("Could not write command buffer to USB device", ex);
            }

            // Fire-and-forget mode returns null without reading, so the reply, if any, stays
            // unread.
            if (!shouldWaitForAnswer)
                return null;

            var result = UsbDevice.ReadViaBulkTransfer(EndpointSize);

            // A reply shorter than a full endpoint packet is rejected before any byte of it is
            // read.
            if (result.Length < EndpointSize)
                throw new CommunicationException("Could not read answer from USB device (null buffer)");

            if (result.Data[0] != command)
                throw new CommunicationException("USB device did not loop back the command id");

            if (result.Data[1] != Acknowledge)
                throw new CommunicationException("USB device returned error-code: " +
                                              result.Data[1].ToString(CultureInfo.InvariantCulture));

            // The reply payload length comes from byte 2, and the payload is copied from byte 3
            // on; the header bytes are not returned.
            var responseArgument = new byte[result.Data[2]];

            Buffer.BlockCopy(result.Data, 3, responseArgument, 0, result.Data[2]);
            return responseArgument;
        }
        /// <summary>
        ///     Initializes the communications mechanisms in the represented device
        /// </summary>
        /// <param name="inPipeTimeout">The read pipe timeout.</param>
        /// <param name="outPipeTimeout">The write pipe timeout.</param>
        public virtual void InitializeUsbDevice(int inPipeTimeout, int outPipeTimeout)
        {
            if (UsbDevice == null)
                throw new CommunicationException("USB device has not been set.");

            UsbDevice.InitializeDevice(ReadTimeout, WriteTimeout);
        }

        /// <summary>
        /// Opens this instance.
        /// </summary>
        public virtual void Open()
        {
            InitializeUsbDevice(ReadTimeout, WriteTimeout);
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Each release is guarded on its own so that a failure closing the bootloader still
            // lets the USB device be disposed.
            try
            {
                BootloaderDevice?.Close();
            }
            catch
            {
                // Do nothing.
            }
            // The fields are cleared even when closing fails, so a second Close does nothing.
            BootloaderDevice = null;

            try
            {
                UsbDevice?.Dispose();
            }
            catch
            {
                // Do nothing.
            }
            UsbDevice = null;

        }

        #region Bootloader preamble and postamble functions
        /// <summary>
        /// Sends the Reset-To-Bootloader command.
        /// </summary>
        private void ToBootLoaderPreamble()
        {
            // Only the command byte is set; the rest of the packet stays zero.
            var buffer = new byte[EndpointSize];
            buffer[0] = ResetApplicationCommand;
            try
            {
                UsbDevice.SendViaBulkTransfer(buffer);
                // The device leaves normal mode after this command, so its handle is released and
                // cleared. Until it is reopened, UsbDevice is null.
                UsbDevice.Dispose();
                UsbDevice = null;
            }
            catch (Exception ex)
            {
                // A failure in the send or in the dispose is reported as a CommunicationException.
                throw new CommunicationException("Failed to send reset to bootloader", ex);
            }
        }


        private readonly object enumerateDevicesLock = new object();

        /// <summary>
        /// Opens the communication with the UsbDevice after jumping to bootloader
        /// </summary>
        private void ToBootLoaderPostamble()
        {
            // The lock object belongs to this instance, so it only keeps calls on the same handler
            // from enumerating at the same time.
            lock (enumerateDevicesLock)
            {
                string devicePath;
                var cycle = 0;
                // Polls at most 20 times with a 500 ms pause after each pass, including the one
                // that finds the device, so this takes between about 0.5 s and 10 s.
                do
                {
                    Channel.IncludeCorruptedDevices = true;
                    Channel.RefreshAvailableDevices();
                    devicePath =
                        Channel.AvailableDevices.Keys.FirstOrDefault(c => c == "Bootloader:0");
                    cycle++;
                    Thread.Sleep(500);
                } while (string.IsNullOrEmpty(devicePath) && cycle < 20);

                if (string.IsNullOrEmpty(devicePath))
                    throw new CommunicationException("Failed to find a bootloader device.");

                // Releases a normal-mode handle that is still open, for when this runs without the
                // preamble before it.
                if (UsbDevice != null)
                {
                    UsbDevice.Dispose();
                    UsbDevice = null;
                }
                // The "as" cast leaves BootloaderDevice null if the created device is not an
                // IBootloaderDevice; NormalPreamble then throws InvalidOperationException.
                BootloaderDevice = Channel.AvailableDevices[devicePath].CreateDevice() as IBootloaderDevice;
            }
        }
        #endregion

        #region Reset operation
        /// <summary>
        /// Sends a reset in Bootloader mode
        /// </summary>
        public void NormalPreamble()
        {
            if (BootloaderDevice == null)
                throw new InvalidOperationException("Not in bootloader mode.");
            BootloaderDevice.Reset();
            BootloaderDevice.Close();
        }

        /// <summary>
        /// Opens communication with the UsbDevice in normal operating mode
        /// </summary>
        public string NormalPostamble()
        {
            var cycle = 0;
            // Waits 500 ms before each search, so the first lookup happens after half a second,
            // and gives up after 20 tries, about 10 s.
            do
            {
                cycle++;
                Thread.Sleep(500);

                var devicePath = UsbDevice.FindUsb(Instance, DeviceGuid);
                if (!string.IsNullOrEmpty(devicePath))
                {
                    // The type name is fully qualified because a plain UsbDevice here resolves to
                    // the property, not the type.
                    UsbDevice = Ratatosk.Windows.UsbDevice.CreateDevice(devicePath);
                    InitializeUsbDevice(ReadTimeout, WriteTimeout);
                    return devicePath;
                }
                // if not goto start to try again
            } while (cycle < 20);

            throw new CommunicationException("Failed to reopen communication device");
        }

        /// <summary>
        /// Does the configured reset operation
        /// </summary>
        /// <param name="reset">The requested ResetType.</param>
        public void PerformResetOperation(ResetOperation reset)
        {
            // ToBootLoader and Normal run the matching pair in order. Any value not listed leaves
            // the device as it is.
            switch (reset)
            {
                case ResetOperation.ToBootLoaderPreamble:
                    ToBootLoaderPreamble();
                    break;
                case ResetOperation.ToBootLoaderPostamble:
                    ToBootLoaderPostamble();
                    break;
                case ResetOperation.NormalPreamble:
                    NormalPreamble();
                    break;
                case ResetOperation.NormalPostamble:
                    NormalPostamble();
                    break;
                case ResetOperation.ToBootLoader:
                    ToBootLoaderPreamble();
                    ToBootLoaderPostamble();
                    break;
                case ResetOperation.Normal:
                    NormalPreamble();
                    NormalPostamble();
                    break;
            }
        }
        #endregion


        public int InitializeFirmwareUpdate(int address, byte[] updateStream)
        {
            // Needs bootloader mode (BootloaderDevice set by FromBootloader). The queue count is
            // read right after the image is queued.
            BootloaderDevice.InitializeWriteImage(address, updateStream);
            return BootloaderDevice.QueueCount;
        }

        public bool IsFirmwareUpdateDone()
        {
            return BootloaderDevice.IsFirmwareUpdateDone();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first one.
            if (disposed) return;

            // Close runs only on an explicit Dispose, not from the disposing == false path.
            if (disposing)
            {
                Close();
            }
            disposed = true;
        }
    }

}
