/*
 * Runs the HCI reader loop on a worker thread, repeatedly asking the package reader to read and
 * process one package from the device. The constructor wires the package reader to this class: it
 * reads bytes through ReadFromDevice, resets the device read buffer at the start of each package,
 * and passes decoded L2CAP data, HCI events and LE meta events back to be forwarded to the public
 * delegates. Cancellation closes the device so a blocking read ends. The close-down countdown
 * event is added to on start and signalled on exit so shutdown code can wait for the loop to end.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Manager.PackageReader;


namespace CyveZo.Nibelung.HCI.Manager
{
    internal sealed class ReaderThread : WorkerThreadBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static readonly byte[] EmptyResult = new byte[0];

        private readonly IDeviceIoWrapper _deviceIoWrapper;
        private readonly IDevice _device;
        private readonly CountdownEvent _closeDownEvent;
        private readonly IPerfCounterHelper _perfCounterHelper;
        private readonly IBlePackageReader _blePackageReader;
        /// <summary>
        /// Counts forwarded L2CAP packets; it is incremented with Interlocked because it is exposed
        /// to other threads through HciDataPacketSequenceNr.
        /// </summary>
        private long _hciDataPacketSequenceNr;
        private CancellationToken _cancellationToken;
        private bool _disposed;

        public delegate void ProcessL2CAPDataDelegate(ConnectionHandle connectionHandle, byte[] data, AclPacketBoundaryFlags pbFlags, IncomingPacketInfo packetInfo, byte[] headerData);
        public ProcessL2CAPDataDelegate L2CAPDataReceived { get; set; }

        public delegate void ProcessHCIEventDelegate(HciEvent eventCode, byte[] eventData, IncomingPacketInfo packetInfo, byte[] headerData);
        public ProcessHCILeMetaEventDelegate HciLeMetaEventReceived { get; set; }

        public delegate void ProcessHCILeMetaEventDelegate(HciLeMetaEvent subEventCode, byte[] eventData, IncomingPacketInfo packetInfo, byte[] headerData);
        public ProcessHCIEventDelegate HciEventReceived { get; set; }

        public long HciDataPacketSequenceNr => _hciDataPacketSequenceNr;

        public ReaderThread(IDevice device, CountdownEvent closeDownEvent, 
            IPerfCounterHelper perfCounterHelper, IDeviceIoWrapper deviceIoWrapper, IBlePackageReader blePackageReader)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _closeDownEvent = closeDownEvent ?? throw new ArgumentNullException(nameof(closeDownEvent));
            _perfCounterHelper = perfCounterHelper ?? throw new ArgumentNullException(nameof(perfCounterHelper));
            _deviceIoWrapper = deviceIoWrapper ?? throw new ArgumentNullException(nameof(deviceIoWrapper));
            _blePackageReader = blePackageReader ?? throw new ArgumentNullException(nameof(blePackageReader));

            // The package reader pulls bytes through this callback, so all device I/O, retries and
            // cancellation handling live in ReadFromDevice.
            _blePackageReader.ReadFromDeviceCallback = ReadFromDevice;
            // Clears the device read buffer before each new package so bytes from an earlier read
            // are not carried into it.
            _blePackageReader.BeginNewPackageRead = () =>
            {
                _device.ResetReadBuffer();
            };
            _blePackageReader.ProcessL2CapData = ProcessL2CapData;
            _blePackageReader.ProcessHciEvent = ProcessHciEvent;
            _blePackageReader.ProcessHciLeMetaEvent = ProcessHciLeMetaEvent;
        }

        protected override void WorkerMethod(CancellationToken cancellationToken, bool restartedFromException)
        {
            Thread.CurrentThread.Name = "HCI Reader Thread";

            if (GlobalThreadSettings.ReaderThreadPriority != ThreadPriority.Normal)
            {
                Thread.CurrentThread.Priority = GlobalThreadSettings.ReaderThreadPriority;
            }
            Logger.Debug("Reader Thread priority: {0}", Thread.CurrentThread.Priority);

            _cancellationToken = cancellationToken;
            // Closing the device from the cancellation callback unblocks a read that would
            // otherwise keep the loop from seeing the cancelled token.
            _cancellationToken.Register(CancelReaderThreadCallback);   // Make sure that the thread is finished

            // Paired with SafeSignal in the finally block, so each run of this method adds one
            // count and signals it once.
            _closeDownEvent.SafeAddCount();

            if (!_device.IsInitialized)
            {
                Logger.Debug("Device not initialized. Reinitializing ...");
                // A failed initialization is only logged and the read loop still starts.
                RestartReader();
            }

            Logger.Debug("ReaderThread running");

            try
            {
                // Any exception other than cancellation ends the loop after being logged; the
                // finally block still signals the close-down event.
                while (!cancellationToken.IsCancellationRequested)
                {
                    ReadAndProcessReceivedData();
                }

                Logger.Debug("ReaderThread: Cancellation signalled. Exiting!");
            }
            catch (OperationCanceledException)
            {
                Logger.Debug("ReaderThread: Cancellation signalled (ex). Exiting!");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Exception in ReaderThread ({0})", ex.Message);
            }
            finally
            {
                Logger.Debug("Shutdown ReaderThread");
                _closeDownEvent.SafeSignal();
            }
        }

        private void CancelReaderThreadCallback()
        {
            if (!_disposed)
            {
                Logger.Debug("CancelReaderThreadCallback()");
                try
                {
                    Logger.Debug("Closing underlying device (to shutdown reader thread)");
                    // Skipped after Dispose so the callback does not touch a device after the
                    // reader has been disposed.
                    _device.Close();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error canceling reader thread");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                // Clearing the delegates stops any further forwarding of data to subscribers once
                // disposed.
                L2CAPDataReceived = null;
                HciLeMetaEventReceived = null;
                HciEventReceived = null;
            }
            base.Dispose(disposing);
        }
        private void ReadAndProcessReceivedData()
        {
            _blePackageReader.ReadAndProcessData();
        }
        private void ProcessHciLeMetaEvent(HciLeMetaEvent subEventCode, 
            byte[] eventData, byte[] headerData, IncomingPacketInfo packetInfo)
        {
            // The package reader passes the header before the packet info, and the public delegate
            // takes them the other way round, so the arguments are swapped here.
            HciLeMetaEventReceived?.Invoke(subEventCode, eventData, packetInfo, headerData);
            _perfCounterHelper.Hci_IncrEventsReceived();
        }
        private void ProcessHciEvent(HciEvent eventCode, byte[] eventData,
            byte[] headerData, IncomingPacketInfo packetInfo)
        {
            HciEventReceived?.Invoke(eventCode, eventData, packetInfo, headerData);
            _perfCounterHelper.Hci_IncrEventsReceived();
        }
        private void ProcessL2CapData(ConnectionHandle connectionHandle, byte[] data, AclPacketBoundaryFlags pbFlags, 
            byte[] headerData, IncomingPacketInfo packetInfo)
        {
            L2CAPDataReceived?.Invoke(connectionHandle, data, pbFlags, packetInfo, headerData);
            // Only L2CAP data advances the sequence number; HCI and LE meta events do not.
            Interlocked.Increment(ref _hciDataPacketSequenceNr);
            _perfCounterHelper.Att_IncrPacketsReceived();
        }
        private void RestartReader()
        {
            try
            {
                Logger.Debug("Reinitializing underlying device");
                _device.Initialize();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error restarting reader");
            }
        }
        private byte[] ReadFromDevice(int bytesToRead)
        {
            // A zero-byte request returns the shared empty array without touching the device.
            if (bytesToRead == 0)
                return EmptyResult;

            while (!_cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var datas = _deviceIoWrapper.Read(_device, bytesToRead);
                    // A null read is passed on as null to the package reader, which ends the
                    // current read.
                    if (datas == null)
                    {
                        // Empty record
                        return null;
                    }
                    if (datas.Length == 0)
                    {
                        // An empty read is retried without delay until data arrives or
                        // cancellation is requested.
                        continue;
                    }
                    if (datas.Length != bytesToRead)
                    {
                        // A short or long read is treated as an error, because the package reader
                        // expects exactly the number of bytes it asked for.
                        throw new HciException("Error reading USB data. Expected {0} bytes but got {1}", bytesToRead, datas.Length);
                    }
                    return datas;
                }
                catch (DeviceTimeoutException)
                {
                    continue;
                }
                catch (AggregateException ex)
                {
                    bool ignore = false;
                    bool retry = false;
                    // The predicate returns true for every inner exception, so Handle never throws
                    // here; it only sets the two flags.
                    ex.Handle(e =>
                    {
                        if (e is DeviceTimeoutException)
                        {
                            retry = true;
                            ignore = true;
                        }
                        else if (e is OperationCanceledException)
                        {
                            ignore = true;
                        }
                        else if (e is ObjectDisposedException)
                        {
                            ignore = true;
                        }
                        return true;
                    });

                    // One recognized inner exception is enough: any timeout retries, and
                    // cancellation or disposal returns null, even if other inner exceptions are
                    // present.
                    if (ignore)
                    {
                        if (retry) continue;
                        return null;
                    }

                    Logger.Error(ex, "ReadFromDevice: Unhandled aggregate exception ({0})", ex.Flatten().Message);
                    // Rethrows the flattened exception while keeping its original stack trace.
                    ExceptionDispatchInfo.Capture(ex.Flatten()).Throw();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "ReadFromDevice: Unhandled exception ({0})", ex.Message);
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
            }
                
            // Reached only when cancellation is requested, so the package reader gets null and the
            // outer loop sees the cancelled token.
            return null;
        }
    }
}
