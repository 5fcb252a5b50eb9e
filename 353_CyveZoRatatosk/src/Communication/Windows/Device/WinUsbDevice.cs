// ReSharper disable CommentTypo

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Windows.Exception;
using CyveZo.Ratatosk.Extensions;
using Microsoft.Win32.SafeHandles;
using ErrorCodes = CyveZo.Ratatosk.Communication.Windows.Device.Win32Helpers.Win32ErrorCodes;

namespace CyveZo.Ratatosk.Communication.Windows.Device
{
    /// <summary>
    /// Class for operating with low-level device data transfer
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal sealed class WinUsbDevice : BaseDevice
    {
        #region static methods/data/enums

        /// <summary>
        /// Bit 7 of a USB endpoint address marks the direction, so 0x81 is an inbound pipe and 0x01
        /// or 0x02 is outbound.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static PipeDirection GetPipeDirection(int pipeId) => (pipeId & UsbEndpointDirectionMask) != 0 ? PipeDirection.In : PipeDirection.Out;

        private enum PipeDirection
        {
            In = 0,
            Out = 1,
        }

        #endregion

        #region Data

        private const int UsbEndpointDirectionMask = 0x80;
        private const int FileFlagOverlapped       = 0x40000000;

        private const int PipeTransferTimeout = 3;
        private const int IgnoreShortPackets  = 4;
        private const int AllowPartialReads   = 5;
        private const int RawIo               = 7;

        private readonly string                                        _devicePathName;
        private          CancellationTokenSource? _cancellationTokenSource;
        private          TimeSpan               _readPipeTimeout;
        private          TimeSpan               _writePipeTimeout;
        private          bool                       _disposed;
        private readonly long                       _objectId;

        private TaskCompletionSource<AsyncReadResult>? _currentReadTcs;

        private          SafeFileHandle _deviceHandle;
        private          SafeWinUsbHandle _winUsbHandle;

        /// <summary>
        /// Bulk pipes found, that are inbound
        /// </summary>
        private HashSet<byte>? _inPipesList;

        /// <summary>
        /// Bulk pipes found, that are outbound
        /// </summary>
        private HashSet<byte>? _outPipesList;

        /// <summary>
        /// Default inbound pipe (if more than one inbound pipe was found)
        /// </summary>
        private byte _defaultInPipe;
        
        /// <summary>
        /// Default outbound pipe (if more than one outbound pipe was found)
        /// </summary>
        private byte _defaultOutPipe;

        private static readonly NLog.Logger  Logger      = LogManager.GetCurrentClassLogger();
        private static readonly byte[]       EmptyBuffer = new byte[0];

        #endregion

        #region Properties

        /// <summary>
        /// Inbound communication pipe ID
        /// </summary>
        /// <value>
        /// Device id
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Asserted if setting a USB communication pipe not registered to device
        /// </exception>
        public byte InPipeToUse
        {
            get
            {
                MustBeInitialized();
                return _defaultInPipe;
            }
            set
            {
                MustBeInitialized();
                ValidateInPipe(value);
                _defaultInPipe = value;
            }
        }

        /// <summary>
        /// Outbound communication pipe ID
        /// </summary>
        /// <value>
        /// Device id
        /// </value>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Asserted if setting a USB communication pipe not registered to device
        /// </exception>
        public byte OutPipeToUse
        {
            get
            {
                MustBeInitialized();
                return _defaultOutPipe;
            }
            set
            {
                MustBeInitialized();
                ValidateOutPipe(value);
                _defaultOutPipe = value;
            }
        }

        #endregion

        #region Construction / Disposal

        /// <summary>
        /// Constructor to instantiate access to a device for use with the WinUsb API
        /// </summary>
        /// <param name="devicePathName">
        /// The device path name of the device to create (can be created by DeviceManagement.FindDeviceFromGuid())
        /// </param>
        /// <param name="readPipeTimeout">Read pipe timeout value</param>
        /// <param name="writePipeTimeout">Write pipe timeout value</param>
        /// <exception cref="ArgumentNullException">
        /// devicePath
        /// </exception>
        public WinUsbDevice(string devicePathName, TimeSpan readPipeTimeout, TimeSpan writePipeTimeout)
        {
            if (devicePathName == null)
            {
                throw new ArgumentNullException(nameof(devicePathName));
            }
            
            if (readPipeTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(readPipeTimeout));
            }
            
            if (writePipeTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(writePipeTimeout));
            }

            _objectId = GlobalObjectId.GetObjectId(this);

            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice() : 0x{0:X4}", _objectId);
            UsbDeviceGlobalCounters.LowLevelDevice.Create++;

            _readPipeTimeout    = readPipeTimeout;
            _writePipeTimeout   = writePipeTimeout;

            _devicePathName     = devicePathName;
            _inPipesList        = new HashSet<byte>();
            _outPipesList       = new HashSet<byte>();

            var sb = new StringBuilder().AppendFormat (" devicePathName   : {0}\r\n", devicePathName)
                                        .AppendFormat (" readPipeTimeout  : ({0:h'h 'm'm 's's 'fff'ms'})\r\n", readPipeTimeout)
                                        .AppendFormat (" writePipeTimeout : ({0:h'h 'm'm 's's 'fff'ms'})\r\n", writePipeTimeout);

            Logger.Debug("{0} Instantiated:\r\n{1}", GetType().Name, sb);
        }

        #endregion
        
        #region Public methods

        /// <inheritdoc cref="IDevice.Initialize()"/>
        /// <exception cref="ObjectDisposedException">
        /// asserted if already disposed
        /// </exception>
        public override IDevice Initialize()
        {
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice Initialize() : 0x{0:X4}", _objectId);

            if (_disposed)
            {
                Logger.Error("Initialize: Device has already been disposed");
                throw new ObjectDisposedException("Device has already been disposed");
            }

            if (IsInitialized)
            {
                Logger.Debug("Initialize: WinUsbDevice has already been initialized. Returning same instance");
                return this;
            }

            UsbDeviceGlobalCounters.DeviceInitialize++;

            _cancellationTokenSource = new CancellationTokenSource();

            // Basic initialization
            InitializeDevice();

            // IsInitialized is set before InitializeWinUsb, so a failure there still leaves
            // CloseDown able to release the device handle, since CloseDown returns early when not
            // initialized.
            IsInitialized = true;
            
            // USB initial packet exchange
            try
            {
                InitializeWinUsb();
            }
            catch
            {
                CloseDown(false);
                throw;
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("{0} initialized and ready (in-pipes: [0x{1}] - default: 0x{2:X}, out-pipes: [0x{3}] - default: 0x{4:X})",
                                        GetType().Name, 
                                        string.Join(", 0x", _inPipesList.Select(i => i.ToString("X"))),
                                        _defaultInPipe,
                                        string.Join(", 0x", _outPipesList.Select(i => i.ToString("X"))),
                                        _defaultOutPipe);
            }

            return this;
        }

        /// <inheritdoc cref="IDevice.Close"/>
        public override void Close()
        {
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice.Close() : 0x{0:X4}", _objectId);

            if (!_disposed)
            {
                CloseDown(false);
            }
            else
            {
                Logger.Debug("Close: Already disposed");
            }
        }

        /// <inheritdoc cref="IDevice.FlushIncoming"/>
        /// <exception cref="WinUsbException">Asserted on Windows API problems</exception>
        public override void FlushIncoming()
        {
            // Unlike the other public calls, this does not check initialization first.
            if (!NativeMethods.WinUsb_FlushPipe(_winUsbHandle, _defaultInPipe))
            {
                throw new WinUsbException("WinUsb_FlushPipe, pipe {0} failed: {1}", _defaultInPipe, Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <inheritdoc cref="IDevice.Read(int)"/>
        /// <param name="bytesToRead">Bytes to read</param>
        /// <exception cref="ArgumentOutOfRangeException">If number of bytes to read is zero or less</exception>
        public override byte[] Read(int bytesToRead)
        {
            if (bytesToRead < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            MustBeInitialized();
            return ReadPipeInternal(_defaultInPipe, bytesToRead);
        }

        /// <inheritdoc cref="IDevice.ReadAsync(int)"/>
        /// <exception cref="ArgumentOutOfRangeException">If number of bytes to read is zero or less</exception>
        /// <exception cref="InvalidOperationException">If another async read operation is in process</exception>
        public override Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            MustBeInitialized();

            // Only one overlapped read may be outstanding, because the callback always reports
            // into the single _currentReadTcs field.
            if (_currentReadTcs != null)
            {
                throw new InvalidOperationException("Async read operation already in process");
            }              

            // The continuation clears _currentReadTcs whatever the outcome, so another ReadAsync
            // is allowed once this one has completed, faulted or been cancelled. Unwrap hands the
            // caller the inner read task itself.
            return ReadPipeAsyncWorker(_defaultInPipe, bytesToRead).ContinueWith(task =>
                    {
                        _currentReadTcs = null;
                        return task;
                    }).Unwrap();
        }

        /// <inheritdoc cref="IDevice.ResetReadBuffer"/>
        public override void ResetReadBuffer()
        {
            // This only checks state. WinUSB keeps no read buffer of its own here to clear.
            MustBeInitialized();
        }

        /// <inheritdoc cref="IDevice.Write(byte[])"/>
        public override void Write(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();
            WritePipeInternal(_defaultOutPipe, data, data.Length);
        }

        /// <inheritdoc cref="IDevice.WriteAsync(byte[])"/>
        public override Task WriteAsync(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            MustBeInitialized();
            
            // The token only stops the write from starting after cancellation. It cannot interrupt
            // a write that has already reached the blocking native call.
            return Task.Run(() => WritePipeInternal(_defaultOutPipe, data, data.Length), _cancellationTokenSource.Token);
        }

        /// <inheritdoc cref="BaseDevice.DevicePath"/>
        public override string DevicePath => _devicePathName;

        /// <summary>
        /// Sets the specified pipe policy.
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="policyType">The type of pipe policy that will be set.</param>
        /// <param name="value">The value of the pipe policy that will be set.</param>
        public void SetPipePolicy(byte pipeId, int policyType, byte value)
        {
            MustBeInitialized();
            ValidatePipe(pipeId);
            SetPipePolicyInternal(pipeId, policyType, value);
        }
        
        /// <summary>
        /// Sets the specified pipe policy.
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="policyType">The type of pipe policy that will be set.</param>
        /// <param name="value">The value of the pipe policy that will be set.</param>
        public void SetPipePolicy(byte pipeId, int policyType, int value)
        {
            MustBeInitialized();
            ValidatePipe(pipeId);
            SetPipePolicyInternal(pipeId, policyType, value);
        }

        /// <summary>
        /// Writes bytes from the buffer to the specified pipe. (Blocking).
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="buffer">The buffer containing the data to send.</param>
        /// <param name="length">The length of the data to send.</param>
        public void WritePipe(byte pipeId, byte[] buffer, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // A negative length is not rejected here and is passed on to the native call.
            if (length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            
            MustBeInitialized();
            ValidateOutPipe(pipeId);
            WritePipeInternal(pipeId, buffer, length);
        }

        /// <summary>
        /// Reads from the WinUSB device. (Blocking).
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="bytesToRead">The bytes to read.</param>
        public byte[] ReadPipe(byte pipeId, int bytesToRead)
        {
            if (bytesToRead < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }

            MustBeInitialized();
            ValidateInPipe(pipeId);
            return ReadPipeInternal(pipeId, bytesToRead);
        }

        /// <inheritdoc cref="IRawDevice.SetWriteTimeout"/>
        public override TimeSpan SetWriteTimeout(TimeSpan timeout)
        {
            var prev = _writePipeTimeout;
            _writePipeTimeout = GenericSetTimeout(timeout, _writePipeTimeout, "SetWriteTimeout", _defaultOutPipe);
            return prev;
        }

        /// <inheritdoc cref="IRawDevice.SetReadTimeout"/>
        public override TimeSpan SetReadTimeout(TimeSpan timeout)
        {
            var prev = _readPipeTimeout;
            _readPipeTimeout = GenericSetTimeout(timeout, _readPipeTimeout, "SetReadTimeout", _defaultInPipe);
            return prev;
        }

        #endregion

        #region Private methods
        
        /// <inheritdoc cref="BaseDevice.Dispose(bool)"/>
        protected override void Dispose(bool disposing)
        {
            Logger.Debug("Dispose(disposing: {0})", disposing);

            if (disposing)
            {
                // _disposed is set before CloseDown, so public calls fail fast while teardown
                // runs.
                if (!_disposed)
                {
                    _disposed = true;
                    
                    ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice Dispose() : 0x{0:X4}", _objectId);
                    UsbDeviceGlobalCounters.LowLevelDevice.Close++;
                    
                    CloseDown(true);                    
                }
                else
                {
                    Logger.Debug("Dispose: Already disposed");
                }
            }
        }

        /// <summary>
        /// Writes a pipe from a buffer. (Blocking).
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="buffer">The buffer containing data to send.</param>
        /// <param name="length">The size of the buffer.</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WritePipeInternal(byte pipeId, byte[] buffer, int length)
        {
            // The handle is copied to a local so that a concurrent CloseDown setting the field to
            // null cannot change it mid-call. With no handle the write is silently skipped.
            var localHandle = _winUsbHandle;
            if (localHandle == null)
            {
                return;
            }
            
            var bytesToWrite = length;
            var bytesWritten = 0;

            if (!NativeMethods.WinUsb_WritePipe(localHandle, pipeId, buffer, bytesToWrite, ref bytesWritten, IntPtr.Zero))
            {
                var baseMsg = $"WinUsb_WritePipe(pipeId: {pipeId}) Write operation failed: {GetCustomErrorMessage()}";

                Logger.Error(baseMsg);

                throw new WinUsbException(baseMsg);
            }

            // A partial write is an error even though the native call reported success.
            if (bytesWritten != bytesToWrite)
            {
                var baseMsg = $"WinUsb_WritePipe(pipeId: {pipeId}) write data mismatch. Size: {bytesToWrite}, Actually written: {bytesWritten}";

                Logger.Error(baseMsg);

                throw new WinUsbException(baseMsg);
            }
        }

        /// <summary>
        /// Reads from a pipe from Windows USB stack (blocking).
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="bytesToRead">Bytes to read</param>
        /// <returns>A buffer containing read data</returns>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] ReadPipeInternal(byte pipeId, int bytesToRead)
        {
            // With no handle, the read returns an empty array rather than throwing.
            var localHandle = _winUsbHandle;
            if (localHandle == null)
            {
                return EmptyBuffer;
            }

            var ideaDataBuffer = new byte[bytesToRead];
            var bytesRead = 0;

            if (!NativeMethods.WinUsb_ReadPipe(localHandle, pipeId, ideaDataBuffer, bytesToRead, ref bytesRead, IntPtr.Zero))
            {
                // Get the error in case LastWin32Error gets overwritten
                var lastError = Marshal.GetLastWin32Error();

                var baseMsg = $"WinUsb_ReadPipe(pipeId: {pipeId}) Read operation failed: {GetCustomErrorMessage(lastError)} ({lastError})";

                // An aborted or timed-out blocking read returns an empty array instead of
                // throwing, so callers must treat length 0 as no data.
                if (lastError == ErrorCodes.ERROR_OPERATION_ABORTED)
                {
                    // This happens for instance when firmware crashes while reading
                    Logger.Debug("USB I/O Read operation aborted");
                    Logger.Trace(baseMsg);

                    // Empty buffer, no devices attached any more
                    return EmptyBuffer;
                }

                if (lastError == ErrorCodes.ERROR_SEM_TIMEOUT)
                {
                    Logger.Trace(baseMsg);

                    // Empty buffer, no devices attached any more
                    return EmptyBuffer;
                }

                // This happens when remote side reboots while being in "mid-transmission" 
                // In the "old" days, where the Waku did not reboot DAP during reboot, GONG transferal failed with this error
                if (lastError == 22 /* ERROR_BAD_COMMAND */ ||
                    lastError == ErrorCodes.ERROR_GEN_FAILURE)
                {
                    Logger.Trace(baseMsg);
                }
                else
                {
                    Logger.Error(baseMsg);
                }
                
                throw new WinUsbException(baseMsg);
            }

            // With partial reads allowed, a short transfer is still treated as an error on this
            // blocking path.
            if (bytesRead != bytesToRead)
            {
                var baseMsg = $"WinUsb_ReadPipe(pipeId: {pipeId}) read data mismatch. Bytes requested: {bytesToRead}, Actually read: {bytesRead}";

                Logger.Error(baseMsg);

                throw new WinUsbException(baseMsg);
            }

            return ideaDataBuffer;
        }

        /// <summary>
        /// Performs various initialization towards USB driver
        /// </summary>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        private void InitializeWinUsb()
        {
            // Re-initializing after CloseDown starts again from empty pipe sets.
            _inPipesList!.Clear();
            _outPipesList!.Clear();

            var ptrWinUsbHandle = IntPtr.Zero;
            if (!NativeMethods.WinUsb_Initialize(_deviceHandle, ref ptrWinUsbHandle))
            {
                var error = Win32Helpers.GetLastWin32ErrorMessage();
                throw new WinUsbException("WinUsb_Initialize error for DevicePath '" + _devicePathName + "': " + error);
            }

            _winUsbHandle = new SafeWinUsbHandle(ptrWinUsbHandle);

            // Query for the default interface
            var usbInterfaceDescriptor = new NativeMethods.USB_INTERFACE_DESCRIPTOR();

            if (!NativeMethods.WinUsb_QueryInterfaceSettings(_winUsbHandle, 0, ref usbInterfaceDescriptor))
            {
                throw new WinUsbException("WinUsb_QueryInterfaceSettings error for DevicePath '" + _devicePathName + "': " + Win32Helpers.GetLastWin32ErrorMessage());
            }

            var inPipes  = new HashSet<byte>();
            var outPipes = new HashSet<byte>();

            for (var pipeIdx = 0; pipeIdx < usbInterfaceDescriptor.bNumEndpoints; pipeIdx++)
            {
                var pipe = new NativeMethods.WINUSB_PIPE_INFORMATION();

                if (!NativeMethods.WinUsb_QueryPipe(_winUsbHandle, 0, (byte)pipeIdx, ref pipe))
                {
                    throw new WinUsbException($"WinUsb_QueryPipe, pipe {pipeIdx} failed for DevicePath '{_devicePathName}': {Win32Helpers.GetLastWin32ErrorMessage()}");
                }

                var pipeDirection = GetPipeDirection(pipe.PipeId);

                if (pipe.PipeType == NativeMethods.USBD_PIPE_TYPE.UsbdPipeTypeBulk)
                {
                    if (pipeDirection == PipeDirection.In)
                    {
                        inPipes.Add(pipe.PipeId);
                    }
                    else
                    {
                        outPipes.Add(pipe.PipeId);
                    }
                }

                // Policies are applied to every endpoint, including non-bulk ones that are never
                // added to the in or out sets.
                SetupPipePolicy(pipe.PipeId, pipeDirection);
            }

            if (!inPipes.Any())
            {
                throw new WinUsbException("No ingoing pipes defined");
            }

            if (!outPipes.Any())
            {
                throw new WinUsbException("No outgoing pipes defined");
            }

            _inPipesList  = inPipes;
            _outPipesList = outPipes;

            // When there are several bulk pipes in one direction, the default is whichever the
            // HashSet enumerates first, not necessarily the lowest ID. Use InPipeToUse or
            // OutPipeToUse to choose one explicitly.
            _defaultInPipe  = _inPipesList.First();
            _defaultOutPipe = _outPipesList.First();

            // Power policy is set last, after pipe discovery has succeeded, so a device with no
            // bulk pipes fails before its suspend delay is changed.
            SetPowerPolicyEnabled();
        }

        /// <summary>
        /// Sets the pipe policy(s)
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="pipeDirection">The pipe direction</param>
        private void SetupPipePolicy(byte pipeId, PipeDirection pipeDirection)
        {
            // Short packets are not ignored
            SetPipePolicyInternal(pipeId, IgnoreShortPackets, (byte)0);

            // Setup transferal timeout at USB level
            var timeout = pipeDirection == PipeDirection.In ? (ushort)_readPipeTimeout.TotalMilliseconds : (ushort)_writePipeTimeout.TotalMilliseconds;
            // The ushort argument widens to int here, so this goes through the 4-byte policy
            // overload.
            SetPipePolicyInternal(pipeId, PipeTransferTimeout, timeout);

            // Allow partial reads
            SetPipePolicyInternal(pipeId, AllowPartialReads, (byte)1);

            // Raw IO disabled
            SetPipePolicyInternal(pipeId, RawIo, (byte)0);
        }

        /// <summary>
        /// Just goes through as expected
        /// </summary>
        /// <param name="timeout">New timeout</param>
        /// <param name="currentTimeout">Current timeout</param>
        /// <param name="name">Method name to use in logging</param>
        /// <param name="pipe">Pipe number</param>
        /// <returns>New timeout... if not input TimeSpan.MinusOne</returns>
        private TimeSpan GenericSetTimeout(TimeSpan timeout, TimeSpan currentTimeout, string name, byte pipe)
        {
            // A TimeSpan of exactly -1 tick only queries the current value and leaves the pipe
            // policy untouched.
            if (timeout.Ticks == -1)
            {
                Logger.Debug("{0} : Read Current Timeout: {1}", name, currentTimeout.TimeoutToString());
                return currentTimeout;
            }

            if (timeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout));
            }

            Logger.Debug($"{name} : New timeout: " + timeout.TimeoutToString() + ". Old timeout: " + currentTimeout.TimeoutToString());

            if (timeout != currentTimeout)
            {
                // Only the default pipe for that direction is updated. Other pipes keep the
                // timeout they were given at initialization.
                SetPipePolicy(pipe, PipeTransferTimeout, (int)timeout.TotalMilliseconds);
            }
            else if (Logger.IsDebugEnabled)
            {
                // Already set
                Logger.Debug($"{name} : Ignoring already-set value of " + timeout.TimeoutToString());
            }

            // The stored value is replaced even when unchanged. If SetPipePolicy throws, nothing
            // is stored.
            return timeout;
        }

        /// <summary>
        /// Sets power policy for a WinUSB interface setting to keep device in "power on state" indefinitely 
        /// </summary>
        private void SetPowerPolicyEnabled()
        {
            // UInt32.MaxValue is written as an int bit pattern and passed as the suspend delay.
            SetPowerPolicy(NativeMethods.PowerPolicyType.SUSPEND_DELAY, UInt32.MaxValue);
        }


        /// <summary>
        /// Sets the specified pipe policy.
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="policyType">The type of pipe policy that will be set.</param>
        /// <param name="value">The value of the pipe policy that will be set.</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        private void SetPipePolicyInternal(byte pipeId, int policyType, byte value)
        {
            // The size argument of 1 matches the single-byte policy value.
            if (!NativeMethods.WinUsb_SetPipePolicy(_winUsbHandle, pipeId, policyType, 1, ref value))
            {
                throw new WinUsbException("WinUsb_SetPipePolicy failed: {0}", Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <summary>
        /// Sets the specified pipe policy.
        /// </summary>
        /// <param name="pipeId">The pipe id.</param>
        /// <param name="policyType">The type of pipe policy that will be set.</param>
        /// <param name="value">The value of the pipe policy that will be set.</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        private void SetPipePolicyInternal(byte pipeId, int policyType, int value)
        {
            // The size argument of 4 matches the 32-bit policy value, and this goes through the
            // separate WinUsb_SetPipePolicy1 entry point.
            if (!NativeMethods.WinUsb_SetPipePolicy1(_winUsbHandle, pipeId, policyType, 4, ref value))
            {
                throw new WinUsbException("WinUsb_SetPipePolicy failed: {0}", Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <summary>
        /// Asserts all is ready and primed for USB communication
        /// </summary>
        /// <exception cref="InvalidOperationException">Asserted if Initialize hasn't been called yet</exception>
        /// <exception cref="ObjectDisposedException">Asserted if object is already disposed</exception>
        private void MustBeInitialized()
        {
            if (!IsInitialized)
            {
                // Frame 3 skips this method and the public member that called it, so the log names
                // the external caller.
                throw new InvalidOperationException($"Initialized has not been called (caller: {GetCallingMethod(3)})");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException($"WinUsbDevice has been disposed (caller: {GetCallingMethod(3)})");
            }
        }

        /// <summary>
        /// Setup Device handle etc. Only for this stuff
        /// </summary>
        private void InitializeDevice()
        {
            // The handle is opened overlapped (FileFlagOverlapped) so that WinUsb_ReadPipe can be
            // given a NativeOverlapped in ReadPipeAsyncWorker. The blocking calls pass IntPtr.Zero
            // instead.
            _deviceHandle = NativeMethods.CreateFile(_devicePathName, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, FileAttributes.Normal | (FileAttributes)FileFlagOverlapped, IntPtr.Zero);
            // The error is captured straight away, before any other call can overwrite the last
            // Win32 error.
            var err = Marshal.GetLastWin32Error();

            // handle all cases of operation failures
            if (_deviceHandle.IsInvalid)
            {
                if (err == ErrorCodes.FILE_NOT_FOUND)
                {
                    throw new FileNotFoundException("Device path not found: " + _devicePathName);
                }

                var msg = Win32Helpers.GetMessage(err);
                throw new IOException("Device path could not be opened: " + _devicePathName + ", Error: " + msg, err);
            }

            // Binding the handle to the thread pool is what routes overlapped completions to the
            // Pack callback in CreateNativeOverlappedForRead.
            if (!ThreadPool.BindHandle(_deviceHandle))
            {
                throw new InvalidOperationException("Unable to bind device handle to ThreadPool");
            }
        }

        /// <summary>
        /// Read data async
        /// </summary>
        /// <param name="pipeId">Pipe ID</param>
        /// <param name="bytesToRead">Number of bytes to read</param>
        private unsafe Task<AsyncReadResult> ReadPipeAsyncWorker(byte pipeId, int bytesToRead)
        {
            // The completion source has to exist before the read is issued, because the overlapped
            // callback and HandleAsyncReadResponse both read it from the field rather than taking
            // it as a parameter.
            _currentReadTcs = new TaskCompletionSource<AsyncReadResult>(TaskCreationOptions.RunContinuationsAsynchronously);     
        
            var buffer = new byte[bytesToRead];

            // The buffer is pinned by Pack, so the driver can write into it until the overlapped
            // structure is freed.
            var pOverlapped = CreateNativeOverlappedForRead(buffer);

            if (_disposed)
            {
                throw new ObjectDisposedException("WinUsbDevice has been disposed");
            }

            // A true result means the read finished before the call returned. On false, the last
            // Win32 error tells a pending read (ERROR_IO_PENDING) apart from a real failure.
            var completedSynchronously = NativeMethods.WinUsb_ReadPipe(_winUsbHandle, pipeId, buffer, bytesToRead, IntPtr.Zero, pOverlapped);

            return HandleAsyncReadResponse(completedSynchronously, pOverlapped, buffer);
        }

        private unsafe Task<AsyncReadResult> HandleAsyncReadResponse(bool completedSynchronously, NativeOverlapped* nativeOverlapped, byte[] buffer)
        {
            // locally cache tcs instance to prevent possible error if set to null during operation
            var tcs = _currentReadTcs;

            // disposed
            if (tcs == null)
            {
                var emptyResult = new AsyncReadResult(EmptyBuffer);
                return Task.FromResult(emptyResult);
            }

            if (completedSynchronously)
            {
                // The handle is bound to the thread pool, so a completion packet is still queued.
                // The Pack callback settles the task and frees the overlapped structure.
                return tcs.Task;
            }
            
            //  We reach this path if the operation is pending, or if there is an error
            //  OR the operation get canceled
            var lastError = Marshal.GetLastWin32Error();
            // The read is still in flight. The bound thread pool runs the Pack callback when it
            // completes, and that callback both settles and frees the overlapped structure.
            if (lastError == ErrorCodes.ERROR_IO_PENDING)
            {
                // Let the callback fulfill the task
                return tcs.Task;
            }

            // The read failed at once, so no callback will run and the structure must be released
            // here.
            Overlapped.Unpack(nativeOverlapped);
            Overlapped.Free(nativeOverlapped);

            // If the operation completed synchronously with failure or the operation or it was
            // canceled by the contiuation, the callback will not have been called
            if (tcs.Task.IsCanceled)
            {
                return tcs.Task;
            }

            // this indicates some kind of hardware error, but may be temporary
            if (lastError == ErrorCodes.ERROR_SEM_TIMEOUT)
            {
                var result = new AsyncReadResult(EmptyBuffer);
                tcs.TrySetResult(result);
                return tcs.Task;
            }

            tcs.TrySetException(new WinUsbException("Exception in asynchronous read response", new Win32Exception(lastError)));
            return tcs.Task;
        }

        private unsafe NativeOverlapped* CreateNativeOverlappedForRead(byte[] buffer)
        {
            var overlapped = new Overlapped();

            return overlapped.Pack((errorCode, numberOfBytes, overlap) =>
            {
                try
                {
                    var tcs = _currentReadTcs;

                    if (tcs == null)
                    {
                        return;
                    }

                    // Each branch settles the task exactly once, and the finally block always
                    // releases the overlapped structure whichever branch ran.
                    switch (errorCode)
                    {
                        // No error, that means that numberOfBytes has been read INTO overlapped.Buffer 
                        case ErrorCodes.ERROR_SUCCESS:
                            var bytesRead = GetOverlappedReadBytes(overlap, tcs);
                            
                            // exception has happened in GetOverlappedReadBytes
                            if (tcs.Task.IsFaulted)
                            {
                                return;
                            }
                                
                            var result = new AsyncReadResult(buffer, bytesRead);
                            tcs.TrySetResult(result);
                            break;
                        
                        // ERROR_SEM_TIME_OUT comes from the PipeTransferTimeout pipe policy, not
                        // from a fault in the device.
                        case ErrorCodes.ERROR_SEM_TIMEOUT:
                            // the USB read timed out; perform a normal ReadAsync operation to continue listening 
                            // for data from the device
                            tcs.TrySetResult(new AsyncReadResult(EmptyBuffer));
                            break;

                        // This covers reads aborted when the handles are closed in CloseDown, and
                        // it surfaces as a cancelled task.
                        case ErrorCodes.ERROR_OPERATION_ABORTED:
                            // Operation canceled, TaskCompletionSource marked as canceled.  This
                            // callback is also invoked if an operation does not complete
                            tcs.TrySetCanceled();
                            break;

                        default:
                            // Any other error, store exception on TaskCompletionSource
                            tcs.TrySetException(new WinUsbException("Exception in overlapped IO setup", new Win32Exception((int) errorCode)));
                            break;
                    }
                }
                finally
                {
                    // Cleanup code
                    try
                    {
                        Overlapped.Unpack(overlap);
                        Overlapped.Free(overlap);
                    }
                    catch (System.Exception e)
                    {
                        Logger.Error(e, "Exception releasing Overlapped structure");
                    }
                }
            }, buffer);
        }

        /// <summary>
        /// The wait flag is false because the operation has already completed on both calling
        /// paths. On failure the exception goes onto tcs and bytesRead is still returned, so
        /// callers have to check tcs.Task.IsFaulted.
        /// </summary>
        private unsafe int GetOverlappedReadBytes(NativeOverlapped* nativeOverlapped, TaskCompletionSource<AsyncReadResult> tcs)
        {
            // Retrieve the number of actual bytes read
            if (!NativeMethods.WinUsb_GetOverlappedResult(_winUsbHandle, nativeOverlapped, out var bytesRead, false))
            {
                var lastError = Win32Helpers.GetLastWin32ErrorMessage();
                tcs.TrySetException(new WinUsbException("WinUsb_GetOverlappedResult(failed: {0})", lastError));
            }

            return bytesRead;
        }

        private void CancelPendingOperations()
        {
            _currentReadTcs?.TrySetCanceled();
        }

        /// <summary>
        /// Sets device power policies
        /// </summary>
        /// <param name="policyType"></param>
        /// <param name="delay"></param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        private void SetPowerPolicy(NativeMethods.PowerPolicyType policyType, uint delay)
        {
            var buffer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt32)));

            try
            {
                Marshal.WriteInt32(buffer, 0, (int)delay);

                if (!NativeMethods.WinUsb_SetPowerPolicy(_winUsbHandle, policyType, 4, buffer)) // 4 bytes for a uint
                {
                    var error = Win32Helpers.GetLastWin32ErrorMessage();
                    throw new WinUsbException($"WinUsb_SetPowerPolicy({policyType}, {delay}) failed: {error}");
                }
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Asserts pipe id is inbound pipe
        /// </summary>
        /// <param name="pipeId">Pipe ID</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateInPipe(byte pipeId)
        {
            if (!_inPipesList!.Contains(pipeId))
            {
                throw new WinUsbException($"Pipe '{pipeId:X}' is not ingoing");
            }
        }

        /// <summary>
        /// Asserts pipe id is outbound pipe
        /// </summary>
        /// <param name="pipeId">Pipe ID</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateOutPipe(byte pipeId)
        {
            if (!_outPipesList!.Contains(pipeId))
            {
                throw new WinUsbException($"Pipe '{pipeId:X}' is not outgoing");
            }
        }

        /// <summary>
        /// Asserts a pipe id is either inbound or outbount
        /// </summary>
        /// <param name="pipeId">Pipe ID</param>
        /// <exception cref="WinUsbException">If a Windows API error occur</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidatePipe(byte pipeId)
        {
            if (_inPipesList!.Contains(pipeId))
            {
                return;
            }
                                
            if (_outPipesList!.Contains(pipeId))
            {
                return;
            }

            throw new WinUsbException($"Invalid pipe '{pipeId}'");
        }

        /// <summary>
        /// Generates custom error message
        /// </summary>
        /// <returns></returns>
        private static string GetCustomErrorMessage()
        {
            // This reads the last Win32 error, so it must be called before any other native call
            // on the thread.
            try
            {
                var err = Marshal.GetLastWin32Error();
                if (err == ErrorCodes.ERROR_SEM_TIMEOUT)
                {
                    return "USB stack operation timed out";
                }

                return Win32Helpers.GetLastWin32ErrorMessage(err);
            }
            catch (System.Exception)
            {
                return "<unknown>";
            }
        }

        /// <summary>
        /// Generates custom error message
        /// </summary>
        /// <returns></returns>
        private static string GetCustomErrorMessage(int errorCode)
        {
            try
            {
                if (errorCode == ErrorCodes.ERROR_SEM_TIMEOUT)
                {
                    return "USB stack operation timed out";
                }

                return Win32Helpers.GetLastWin32ErrorMessage(errorCode);
            }
            catch (System.Exception)
            {
                return "<unknown>";
            }
        }

        /// <summary>
        /// Find the calling method as debug help
        /// </summary>
        /// <returns></returns>
        private static string GetCallingMethod(int frameCount = 2)
        {
            try
            {
                MethodBase? callingMethod = new StackFrame(frameCount).GetMethod();

                return callingMethod == null 
                            ? "<unknown>" 
                            : callingMethod.DeclaringType == null ? callingMethod.Name :  $"{callingMethod.DeclaringType.FullName}.{callingMethod.Name}";
            }
            catch (System.Exception)
            {
                return "<unknown>";
            }
        }

        /// <inheritdoc cref="object.ToString"/>
        public override string ToString()
        {
            if (_disposed)
            {
                return "WinUsbDevice : Disposed!";
            }
            
            if (!IsInitialized)
            {
                return "WinUsbDevice : Not initialized yet";
            }

            return $"{_devicePathName} - Rebooted: {WasRebooted}, Attached: {IsAttached}";
        }

        /// <summary>
        /// Closes down all USB resources
        /// </summary>
        /// <param name="disposing">
        /// $true if disposing explicit, $false if called from finalizer because a missing GC. 
        /// You should only clean up internal reference when explicit
        /// </param>
        private void CloseDown(bool disposing)
        {
            Logger.Debug("CloseDown(disposing: {0})", disposing);

            if (!IsInitialized)
            {
                return;
            }

            if (_cancellationTokenSource != null)
            {
                try
                {
                    // The token source is cancelled before the handles close, so queued WriteAsync
                    // work that has not started is dropped.
                    _cancellationTokenSource.SafeCancel(false);
                    _cancellationTokenSource.Dispose();
                    _cancellationTokenSource = null;
                }
                catch (System.Exception e)
                {
                    Logger.Error(e, "Error canceling asynch reader: " + e.Message);
                }
            }

            try
            {
                // Pending read tasks are cancelled before the WinUSB handle is closed, so awaiting
                // callers are released even if the abort callback finds nothing to settle.
                CancelPendingOperations();
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Error canceling pending operations");
            }

            // The WinUSB handle is released before the device handle it was created from.
            if (_winUsbHandle != null)
            {
                var invalid = _winUsbHandle.IsInvalid;

                try
                {
                    _winUsbHandle.Close();
                    _winUsbHandle.Dispose();
                }
                catch (System.Exception e)
                {
                    // A failure while closing a handle that was already invalid is logged only as
                    // a warning.
                    Logger.Log(invalid ? LogLevel.Warn : LogLevel.Error, e, "Error closing USB handle");
                }
                
                _winUsbHandle = null!;
            }
            else
            {
                Logger.Debug("CloseDown: No USB handle");
            }

            
            if (_deviceHandle != null)
            {
                var invalid = _deviceHandle.IsInvalid;

                try
                {
                    _deviceHandle.Close();
                    _deviceHandle.Dispose();
                }
                catch (System.Exception e)
                {
                    Logger.Log(invalid ? LogLevel.Warn : LogLevel.Error, e, "Error closing Device handle");
                }
                
                _deviceHandle = null!;
            }
            else
            {
                Logger.Debug("CloseDown: No Device handle");
            }
            
            // Clearing the flag lets Initialize open the device again after Close, as long as it
            // has not been disposed.
            IsInitialized = false;
        }

        #endregion
    }
}
