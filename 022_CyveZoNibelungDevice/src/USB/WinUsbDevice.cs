/*
 * Drives one WinUSB device through its device path. The path is opened with CreateFile in
 * overlapped mode, bound to the thread pool, and turned into a WinUSB handle. The endpoints of
 * interface setting 0 are then scanned to collect bulk in and out pipes, and pipe and power
 * policies are applied to them. Initialize must run before any I/O, because every public I/O
 * member goes through MustBeInitialized. Synchronous reads and writes call WinUsb_ReadPipe or
 * WinUsb_WritePipe with no overlapped structure and rely on the pipe timeout policy. Async reads
 * pack an Overlapped whose completion callback settles the single TaskCompletionSource held in
 * _currentReadTcs. Close and Dispose share CloseDown, which cancels pending work and then closes
 * the WinUSB handle before the file handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;
using NLog;
using NLog.Config;
using NLog.Targets;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;

namespace CyveZo.Nibelung.Device.USB
{
    /// <inheritdoc />
    [ExcludeFromCodeCoverage]
    public sealed class WinUsbDevice : BaseDevice
    {
        #region Inner classes, enums etc

        /// <summary>
        /// Derived from the high bit of an endpoint address in GetPipeDirection; only bulk pipes
        /// are sorted into the in and out sets by it.
        /// </summary>
        private enum PipeDirection
        {
            In,
            Out
        }

        #endregion

        #region Constants

        /// <summary>
        /// Win32 error codes compared against Marshal.GetLastWin32Error results and overlapped
        /// completion codes; timeout, abort and pending each select their own branch in the read
        /// paths.
        /// </summary>
        private const int ErrorSuccess = 0;
        private const int ErrorFileNotFound = 2;
        private const int ErrorBadCommand = 22;
        private const int ErrorGenFailure = 31;
        private const int ErrorSemTimeout = 121;
        private const int ErrorOperationAborted = 995;
        private const int ErrorIoPending = 997;

        /// <summary>
        /// Policy type identifiers passed as policyType to WinUsb_SetPipePolicy; SetupPipePolicy
        /// applies all four to every endpoint during Initialize.
        /// </summary>
        private const int PipePolicyPipeTransferTimeout = 3;
        private const int PipePolicyIgnoreShortPackets = 4;
        private const int PipePolicyAllowPartialReads = 5;
        private const int PipePolicyRawIo = 7;

        /// <summary>
        /// OR'd into the CreateFile attributes so the handle accepts overlapped I/O, which the
        /// async read path and ThreadPool.BindHandle rely on.
        /// </summary>
        private const FileAttributes FileFlagOverlapped = (FileAttributes) 0x40000000;

        #endregion Constants

        #region Private member fields

        private readonly string _devicePathName;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Recreated on each Initialize because CloseDown disposes and nulls it; its token is
        /// passed to Task.Run in WriteAsync.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Kept as TimeSpan and converted to whole milliseconds only when written as a pipe
        /// transfer timeout policy.
        /// </summary>
        private TimeSpan _readPipeTimeout;
        private TimeSpan _writePipeTimeout;
        /// <summary>
        /// Set once by Dispose and never cleared; Initialize then throws, while Close just returns.
        /// </summary>
        private bool _disposed;
        private readonly long _objectId;

        /// <summary>
        /// Shared zero-length array returned for timeouts and aborted reads, so a result of length
        /// 0 means no data rather than a fresh buffer.
        /// </summary>
        private static readonly byte[] EmptyBuffer = new byte[0];
        /// <summary>
        /// Non-null while an async read is in flight; ReadAsync uses it to refuse a second read,
        /// and the completion callback settles the task through it.
        /// </summary>
        private TaskCompletionSource<AsyncReadResult> _currentReadTcs;

        /// <summary>
        /// File handle from CreateFile; the WinUSB handle below is created from it and must be
        /// closed before it.
        /// </summary>
        private SafeFileHandle _deviceHandle;
        private SafeWinUsbHandle _winUsbHandle;

        /// <summary>
        /// Bulk endpoint addresses found by InitializeWinUsb; ValidateInPipe, ValidateOutPipe and
        /// ValidatePipe accept only members of these sets.
        /// </summary>
        private HashSet<byte> _inPipesList;
        private HashSet<byte> _outPipesList;

        /// <summary>
        /// Defaults picked from the pipe sets at Initialize and used by Read, Write, FlushIncoming
        /// and the timeout setters.
        /// </summary>
        private byte _defaultInPipe;
        private byte _defaultOutPipe;

        #endregion Private member fields

        /// <inheritdoc />
        public WinUsbDevice(string devicePathName, TimeSpan readPipeTimeout, TimeSpan writePipeTimeout)
        {
            // A null path is rejected at once, while a path that cannot be opened only fails later
            // in Initialize.
            if (devicePathName == null)
            {
                throw new ArgumentNullException(nameof(devicePathName));
            }

            // Negative timeouts are rejected here, but zero is accepted and passed on as a zero
            // transfer timeout policy.
            if (readPipeTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(readPipeTimeout));
            }

            if (writePipeTimeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(writePipeTimeout));
            }

            // Id included in every lifetime log line so the constructor, Initialize, Close and
            // Dispose entries of one instance can be matched.
            _objectId = GlobalObjectId.GetObjectId(this);
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice() : 0x{0:X4}", _objectId);

            // Counted here and balanced by LowLevelDevice.Close in Dispose.
            NibelungGlobalCounters.LowLevelDevice.Create++;
            _readPipeTimeout = readPipeTimeout;
            _writePipeTimeout = writePipeTimeout;
            _devicePathName = devicePathName;
            _inPipesList = new HashSet<byte>();
            _outPipesList = new HashSet<byte>();

            // Timeouts are logged in hours, minutes, seconds and milliseconds, so 1.5 seconds
            // appears as "0h 0m 1s 500ms".
            StringBuilder sb = new StringBuilder()
                .AppendFormat(" devicePathName   : {0}\r\n", devicePathName)
                .AppendFormat(" readPipeTimeout  : ({0:h'h 'm'm 's's 'fff'ms'})\r\n", readPipeTimeout)
                .AppendFormat(" writePipeTimeout : ({0:h'h 'm'm 's's 'fff'ms'})\r\n", writePipeTimeout);

            Logger.Debug("{0} Instantiated:\r\n{1}", GetType().Name, sb);
        }

        #region Properties

        /// <inheritdoc />
        public override string DevicePath => _devicePathName;

        /// <summary>
        /// Gets or sets the default "In" pipe to use
        /// </summary>
        public byte InPipeToUse
        {
            // The pipe sets are empty before Initialize, so reading a default before then is
            // refused rather than returning 0.
            get
            {
                MustBeInitialized();
                return _defaultInPipe;
            }
            // Only a bulk in pipe found during Initialize can become the default; changing it does
            // not reapply the read timeout to the new pipe.
            set
            {
                MustBeInitialized();
                ValidateInPipe(value);
                _defaultInPipe = value;
            }
        }

        /// <summary>
        /// Gets or sets the default "Out"  pipe to use
        /// </summary>
        public byte OutPipeToUse
        {
            get
            {
                MustBeInitialized();
                return _defaultOutPipe;
            }
            // Same rule as InPipeToUse, checked against the bulk out set; the write timeout stays
            // on whatever pipe it was last applied to.
            set
            {
                MustBeInitialized();
                ValidateOutPipe(value);
                _defaultOutPipe = value;
            }
        }

        #endregion Properties

        #region Methods / Functions

        /// <inheritdoc />
        public override IDevice Initialize()
        {
            // Order matters: disposed check, then the early return for an already-initialized
            // device, then opening the file handle, then WinUSB setup.
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice Initialize() : 0x{0:X4}", _objectId);

            // Checked before IsInitialized so a disposed object can never be reopened, even though
            // CloseDown has cleared IsInitialized.
            if (_disposed)
            {
                Logger.Error("Initialize: Device has already been disposed");
                throw new ObjectDisposedException("Device has already been disposed");
            }

            // A second call returns this instance without reopening anything, so repeated
            // Initialize calls are harmless.
            if (IsInitialized)
            {
                Logger.Debug("Initialize: WinUsbDevice has already been initialized. Returning same instance");
                return this;
            }

            NibelungGlobalCounters.DeviceInitialize++;

            // A fresh source is needed because CloseDown disposes the previous one, which would
            // make WriteAsync fail after a re-initialize.
            _cancellationTokenSource = new CancellationTokenSource();

            // If opening fails here the exception leaves IsInitialized false, so no cleanup runs
            // through CloseDown.
            InitializeDevice();
            // Set before WinUSB setup because CloseDown returns immediately on uninitialized
            // devices; without this the opened file handle would not be released when
            // InitializeWinUsb throws.
            IsInitialized = true;

            try
            {
                InitializeWinUsb();
            }
            catch
            {
                // Closes whatever handles were created and clears IsInitialized, so the caller may
                // retry Initialize after the rethrown exception.
                CloseDown(false);
                throw;
            }

            // Guarded so the joined pipe lists are only built when debug logging is on; pipes 0x81
            // and 0x82 print as "[0x81, 0x82]".
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug(
                    "{0} initialized and ready (in-pipes: [0x{1}] - default: 0x{2:X}, out-pipes: [0x{3}] - default: 0x{4:X})",
                    GetType().Name,
                    string.Join(", 0x",
                        _inPipesList.Select(i => i.ToString("X"))),
                    _defaultInPipe,
                    string.Join(", 0x",
                        _outPipesList.Select(i => i.ToString("X"))),
                    _defaultOutPipe);
            }

            // Returns this instance, the same as the already-initialized path.
            return this;
        }

        /// <inheritdoc />
        public override void Close()
        {
            // Unlike Dispose, Close leaves _disposed false, so the device can be initialized again
            // after closing.
            ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice.Close() : 0x{0:X4}", _objectId);

            if (_disposed)
            {
                Logger.Debug("Close: Already disposed");
                return;
            }

            // CloseDown does nothing when the device was never initialized, so Close on a fresh
            // instance is a no-op.
            CloseDown(false);
        }

        /// <inheritdoc />
        public override void FlushIncoming()
        {
            // Flush the default in pipe
            if (!NativeMethods.WinUsb_FlushPipe(_winUsbHandle, _defaultInPipe))
            {
                // Only the default in pipe is flushed; other in pipes keep any data already
                // received.
                throw new WinUsbException("WinUsb_FlushPipe, pipe {0} failed: {1}",
                    _defaultInPipe,
                    Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <inheritdoc />
        public override byte[] Read(int bytesToRead)
        {
            // Zero is accepted and passed on to the native read.
            if (bytesToRead < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }
            MustBeInitialized();

            // Returns exactly bytesToRead bytes, or EmptyBuffer on timeout or abort; any other
            // shortfall or failure throws.
            return ReadPipeInternal(_defaultInPipe, bytesToRead);
        }

        /// <inheritdoc />
        public override async Task<AsyncReadResult> ReadAsync(int bytesToRead)
        {
            // The ReadAsync path checks only initialization here; disposal is checked again inside
            // the worker just before the native call.
            MustBeInitialized();

            // One overlapped read at a time, because the completion callback finds its task only
            // through the single _currentReadTcs slot.
            if (_currentReadTcs != null)
            {
                throw new InvalidOperationException("Async read operation already in process");
            }

            // Do the actual "ReadFile", being careful to resume pending reads that are in progress
            return await ReadPipeAsyncWorker(_defaultInPipe, bytesToRead)
                .ContinueWith(
                    task =>
                    {
                        // Runs whatever the outcome, freeing the slot for the next read; Unwrap
                        // then passes on the original task's result, fault or cancellation
                        // unchanged.
                        _currentReadTcs = null;
                        return task;
                    })
                .Unwrap()
                .ConfigureAwait(false);
        }

        /// <inheritdoc />
        public override void ResetReadBuffer()
        {
            // This class keeps no read buffer of its own, so only the initialization precondition
            // is enforced here.
            MustBeInitialized();
        }

        /// <inheritdoc />
        public override void Write(params byte[] data)
        {
            // An empty array is allowed and leads to a zero-length write.
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            MustBeInitialized();

            // The whole array goes to the default out pipe; a partial write throws rather than
            // returning a count.
            WritePipeInternal(_defaultOutPipe, data, data.Length);
        }

        /// <inheritdoc />
        public override async Task WriteAsync(params byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            MustBeInitialized();

            // The blocking native write runs on the thread pool; the token only stops a task that
            // has not yet started, and the lambda reads _defaultOutPipe when it runs rather than
            // at call time.
            await Task.Run(() => { WritePipeInternal(_defaultOutPipe, data, data.Length); }, 
                    _cancellationTokenSource.Token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// [Low-level API]Sets one of four of WinUsb's pipe policies.
        /// </summary>
        public void SetPipePolicy(byte pipeId, int policyType, byte value)
        {
            // Accepts any pipe in either bulk set; non-bulk endpoints get policies during
            // Initialize but cannot be targeted here.
            MustBeInitialized();
            ValidatePipe(pipeId);

            // This overload sends a one-byte value, for on/off style policies.
            SetPipePolicyInternal(pipeId, policyType, value);
        }

        /// <inheritdoc cref="SetPipePolicy(byte,int,byte)"/>
        public void SetPipePolicy(byte pipeId, int policyType, int value)
        {
            MustBeInitialized();
            ValidatePipe(pipeId);

            // This overload sends a four-byte value, which is what the transfer timeout policy
            // uses.
            SetPipePolicyInternal(pipeId, policyType, value);
        }

        /// <summary>
        /// Writes from the specified pipe
        /// </summary>
        public void WritePipe(byte pipeId, byte[] buffer, int length)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }
            // Only the upper bound is checked; length 10 with an 8-byte buffer throws before the
            // device is touched.
            if (length > buffer.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }
            MustBeInitialized();
            // The pipe must be a bulk out pipe found during Initialize.
            ValidateOutPipe(pipeId);

            WritePipeInternal(pipeId, buffer, length);
        }

        /// <summary>
        /// Reads from the specified pipe
        /// </summary>
        public byte[] ReadPipe(byte pipeId, int bytesToRead)
        {
            if (bytesToRead < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(bytesToRead));
            }
            MustBeInitialized();
            // The pipe must be a bulk in pipe found during Initialize.
            ValidateInPipe(pipeId);

            return ReadPipeInternal(pipeId, bytesToRead);
        }

        /// <inheritdoc />
        public override TimeSpan SetWriteTimeout(TimeSpan timeout)
        {
            // Returns the value in force before the call; passing a TimeSpan of -1 tick only
            // queries, since GenericSetTimeout returns the current value unchanged.
            TimeSpan previousTimeout = _writePipeTimeout;
            // GenericSetTimeout goes through the public SetPipePolicy when the value changes, so
            // before Initialize a changed timeout throws and the field keeps its old value.
            _writePipeTimeout = GenericSetTimeout(timeout, _writePipeTimeout, "SetWriteTimeout", _defaultOutPipe);
            return previousTimeout;
        }

        /// <inheritdoc />
        public override TimeSpan SetReadTimeout(TimeSpan timeout)
        {
            // Same contract as SetWriteTimeout, applied to the default in pipe only.
            TimeSpan previousTimeout = _readPipeTimeout;
            _readPipeTimeout = GenericSetTimeout(timeout, _readPipeTimeout, "SetReadTimeout", _defaultInPipe);
            return previousTimeout;
        }

        /// <summary>
        /// Native write operation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WritePipeInternal(byte pipeId, byte[] buffer, int length)
        {
            // Written by reference by the native call and compared against length afterwards.
            int bytesWritten = 0;

            // WinUsb_WritePipe is blocking, with a timeout which has been specified via SetWriteTimeout
            if (!NativeMethods.WinUsb_WritePipe(_winUsbHandle, pipeId, buffer, length, ref bytesWritten,
                IntPtr.Zero))
            {
                // GetCustomErrorMessage reads the last Win32 error itself, so it must run directly
                // after the failed native call with no other Win32 call in between.
                string msg = $"WinUsb_WritePipe(pipeId: {pipeId}) Write operation failed: {GetCustomErrorMessage()}";

                Logger.Error(msg);
                throw new WinUsbException(msg);
            }

            // A short write is an error: writing 64 bytes and getting 32 throws here.
            if (bytesWritten != length)
            {
                string msg =
                    $"WinUsb_WritePipe(pipeId: {pipeId}) write data mismatch. Size: {length}, Actually written: {bytesWritten}";

                Logger.Error(msg);
                throw new WinUsbException(msg);
            }
        }

        /// <summary>
        /// Native read operation. 
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private byte[] ReadPipeInternal(byte pipeId, int bytesToRead)
        {
            // A new buffer per call, so results are never shared between reads except for
            // EmptyBuffer.
            byte[] buffer = new byte[bytesToRead];
            int bytesRead = 0;

            // WinUsb_ReadPipe will block and time out, depending on the blocking/timeout properties setup on the object.
            if (!NativeMethods.WinUsb_ReadPipe(_winUsbHandle, pipeId, buffer, bytesToRead, ref bytesRead,
                    IntPtr.Zero))
            {
                // Captured immediately, before logging or formatting can overwrite the thread's
                // last error.
                int errorCode = Marshal.GetLastWin32Error();

                string msg = $"WinUsb_ReadPipe(pipeId: {pipeId}) Read operation failed: {GetCustomErrorMessage(errorCode)} ({errorCode})";
                // An aborted transfer is reported as no data instead of an exception.
                if (errorCode == ErrorOperationAborted)
                {
                    Logger.Debug("USB I/O Read operation aborted");
                    Logger.Trace(msg);
                    return EmptyBuffer;
                }

                // A timeout also yields EmptyBuffer, so callers see Length 0 rather than an
                // exception when the device sends nothing in time.
                if (errorCode == ErrorSemTimeout)
                {
                    Logger.Trace(msg);

                    // Empty buffer is returned
                    return EmptyBuffer;
                }

                // Depending on the underlying driver and device state, err 22 or 31 will be returned when the device is db-cycled...
                if (errorCode == ErrorBadCommand || errorCode == ErrorGenFailure)
                {
                    // Both branches end in the same throw; the two codes are only logged at a
                    // lower level.
                    Logger.Trace(msg);
                }
                else
                {
                    Logger.Error(msg);
                }

                throw new WinUsbException(msg);
            }

            // Any shortfall throws, for example a read that ends after 10 of 64 requested bytes,
            // so this path never returns a partial buffer.
            if (bytesRead != bytesToRead)
            {
                string msg =
                    $"WinUsb_ReadPipe(pipeId: {pipeId}) read data mismatch. Bytes requested: {bytesToRead}, Actually read: {bytesRead}";

                Logger.Error(msg);
                throw new WinUsbException(msg);
            }

            return buffer;
        }

        /// <summary>
        /// Called from Initialize after the file handle is open; every failure throws and
        /// Initialize then runs CloseDown.
        /// </summary>
        private void InitializeWinUsb()
        {
            // Clear the current collections
            _inPipesList.Clear();
            // Cleared first so that if setup fails part way the validators reject every pipe
            // instead of accepting pipes from an earlier session.
            _outPipesList.Clear();

            // Initialize the USB device
            IntPtr winUsbHandlePtr = IntPtr.Zero;
            // On failure the raw pointer is never wrapped, and CloseDown finds _winUsbHandle null
            // or left from before.
            if (!NativeMethods.WinUsb_Initialize(_deviceHandle, ref winUsbHandlePtr))
            {
                string errorMsg = Win32Helpers.GetLastWin32ErrorMessage();
                throw new WinUsbException(
                    "WinUsb_Initialize error for DevicePath '" + _devicePathName + "': " + errorMsg);
            }

            // Wrapped so the native WinUSB handle is released through SafeHandle when CloseDown
            // closes it.
            _winUsbHandle = new SafeWinUsbHandle(winUsbHandlePtr);

            NativeMethods.USB_INTERFACE_DESCRIPTOR ifaceDescriptor = new NativeMethods.USB_INTERFACE_DESCRIPTOR();
            // Alternate setting 0 is queried, and its bNumEndpoints drives the loop below.
            if (!NativeMethods.WinUsb_QueryInterfaceSettings(_winUsbHandle, 0, ref ifaceDescriptor))
            {
                throw new WinUsbException("WinUsb_QueryInterfaceSettings error for DevicePath '" + _devicePathName +
                                          "': " + Win32Helpers.GetLastWin32ErrorMessage());
            }

            // Local sets are filled first and assigned to the fields only after both directions
            // are confirmed non-empty.
            HashSet<byte> inPipes = new HashSet<byte>();
            HashSet<byte> outPipes = new HashSet<byte>();

            for (int idx = 0; idx < ifaceDescriptor.bNumEndpoints; ++idx)
            {
                NativeMethods.WINUSB_PIPE_INFORMATION pipeInfo = new NativeMethods.WINUSB_PIPE_INFORMATION();
                // Endpoint index idx, from 0 to bNumEndpoints - 1, in alternate setting 0.
                if (!NativeMethods.WinUsb_QueryPipe(_winUsbHandle, 0, (byte) idx, ref pipeInfo))
                {
                    throw new WinUsbException(
                        $"WinUsb_QueryPipe, pipe {idx} failed for DevicePath '{_devicePathName}': {Win32Helpers.GetLastWin32ErrorMessage()}");
                }

                PipeDirection pipeDirection = GetPipeDirection(pipeInfo.PipeId);
                // Only bulk endpoints become usable pipes; interrupt or isochronous endpoints are
                // skipped here but still get policies below.
                if (pipeInfo.PipeType == NativeMethods.USBD_PIPE_TYPE.UsbdPipeTypeBulk)
                {
                    if (pipeDirection == PipeDirection.In)
                    {
                        inPipes.Add(pipeInfo.PipeId);
                    }
                    else
                    {
                        outPipes.Add(pipeInfo.PipeId);
                    }
                }

                // Policies are applied to every endpoint regardless of type, using the read or
                // write timeout according to direction.
                SetupPipePolicy(pipeInfo.PipeId, pipeDirection);
            }

            // A device must expose at least one bulk pipe in each direction or Initialize fails.
            if (!inPipes.Any())
            {
                throw new WinUsbException("No ingoing pipes defined");
            }

            if (!outPipes.Any())
            {
                throw new WinUsbException("No outgoing pipes defined");
            }

            _inPipesList = inPipes;
            _outPipesList = outPipes;

            // With one bulk pipe per direction this is that pipe; with several, the choice follows
            // HashSet enumeration order, not necessarily the lowest address.
            _defaultInPipe = _inPipesList.First();
            _defaultOutPipe = _outPipesList.First();

            // Runs last because it needs the WinUSB handle; a failure here also aborts Initialize.
            SetPowerPolicyEnabled();
        }

        private void SetupPipePolicy(byte pipeId, PipeDirection pipeDirection)
        {
            // Turned off, so a short packet ends the transfer.
            SetPipePolicyInternal(pipeId, PipePolicyIgnoreShortPackets, (byte) 0);

            // Set timeout policy
            int timeout = pipeDirection == PipeDirection.In
                ? (ushort) _readPipeTimeout.TotalMilliseconds
                : (ushort) _writePipeTimeout.TotalMilliseconds;

            // The int overload is used so the timeout is sent as a four-byte value.
            SetPipePolicyInternal(pipeId, PipePolicyPipeTransferTimeout, timeout);

            // Partial reads are allowed and raw I/O is disabled, so requests are not required to
            // match the endpoint packet size.
            SetPipePolicyInternal(pipeId, PipePolicyAllowPartialReads, (byte) 1);
            SetPipePolicyInternal(pipeId, PipePolicyRawIo, (byte) 0);
        }

        private TimeSpan GenericSetTimeout(TimeSpan timeout, TimeSpan currentTimeout, string name, byte pipe)
        {
            // A TimeSpan of exactly -1 tick is the query marker: the current timeout is returned
            // and no policy is touched.
            if (timeout.Ticks == -1)
            {
                // Get timeout
                Logger.Debug("{0} : Read Current Timeout: {1}", name, currentTimeout.TimeoutToString());
                return currentTimeout;
            }

            // Any other negative value, such as -1 millisecond, is rejected.
            if (timeout.TotalMilliseconds < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(timeout));
            }

            Logger.Debug($"{name} : New timeout: " +
                         timeout.TimeoutToString() +
                         ". Old timeout: " +
                         currentTimeout.TimeoutToString());

            // This operation is quite expensive
            if (timeout != currentTimeout)
            {
                SetPipePolicy(pipe, PipePolicyPipeTransferTimeout,
                    (int) timeout.TotalMilliseconds);
            }
            else if (Logger.IsDebugEnabled)
            {
                Logger.Debug($"{name} : Ignoring already-set value of " + timeout.TimeoutToString());
            }

            // The caller stores this value; if SetPipePolicy threw above, nothing is stored.
            return timeout;
        }

        /// <summary>
        /// Called once from InitializeWinUsb; a failing power policy call throws and makes
        /// Initialize fail.
        /// </summary>
        private void SetPowerPolicyEnabled()
        {
            // Enable the adapter to remain in SUSPEND state for a infinite period of time
            // This improves performance, since it will avoid resource-intense reenumerations of the device.
            SetPowerPolicy(NativeMethods.PowerPolicyType.SUSPEND_DELAY, uint.MaxValue);
        }

        /// <summary>
        /// Native call to WinUsb_SetPipePolicy.
        /// </summary>
        private void SetPipePolicyInternal(byte pipeId, int policyType, byte value)
        {
            // The value is passed by reference with a size of one byte, matching one-byte
            // policies.
            if (!NativeMethods.WinUsb_SetPipePolicy(_winUsbHandle, pipeId, policyType, sizeof(byte), ref value))
            {
                throw new WinUsbException("WinUsb_SetPipePolicy failed: {0}", Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <summary>
        /// Native call to WinUsb_SetPipePolicy.
        /// </summary>
        private void SetPipePolicyInternal(byte pipeId, int policyType, int value)
        {
            // The four-byte form uses the separate WinUsb_SetPipePolicy1 entry, which takes an int
            // by reference.
            if (!NativeMethods.WinUsb_SetPipePolicy1(_winUsbHandle, pipeId, policyType, sizeof(int), ref value))
            {
                throw new WinUsbException("WinUsb_SetPipePolicy failed: {0}", Win32Helpers.GetLastWin32ErrorMessage());
            }
        }

        /// <summary>
        /// Guard at the start of every public I/O member after argument checks.
        /// </summary>
        private void MustBeInitialized()
        {
            // Because CloseDown clears IsInitialized, a disposed device that had been initialized
            // fails this first check and gets InvalidOperationException.
            if (!IsInitialized)
            {
                // Frame 3, counted from GetCallingMethod, skips this guard and the member that
                // called it, so the message names the code that called that member.
                throw new InvalidOperationException("Initialized has not been called (caller: " + GetCallingMethod(3) +
                                                    ")");
            }

            if (_disposed)
            {
                throw new ObjectDisposedException("WinUsbDevice has been disposed (caller: " + GetCallingMethod(3) +
                                                  ")");
            }
        }

        /// <summary>
        /// Opens the device path for shared read/write in overlapped mode and binds it to the
        /// thread pool; both must succeed before WinUSB setup.
        /// </summary>
        private void InitializeDevice()
        {
            // Native call
            SafeFileHandle fileDescriptor = NativeMethods.CreateFile(
                _devicePathName,
                FileAccess.ReadWrite,
                FileShare.ReadWrite,
                IntPtr.Zero,
                FileMode.Open,
                FileAttributes.Normal | FileFlagOverlapped, // Enable asynch
                IntPtr.Zero);

            // Read immediately after CreateFile, before any other call can change the last error.
            int lastError = Marshal.GetLastWin32Error();

            _deviceHandle = fileDescriptor;
            // The invalid handle is stored before the checks, so _deviceHandle is set even when
            // this method throws.
            if (_deviceHandle.IsInvalid)
            {
                // A missing path becomes FileNotFoundException; every other error becomes an
                // IOException carrying the Win32 code.
                if (lastError == ErrorFileNotFound)
                {
                    throw new FileNotFoundException($"Device path not found: {_devicePathName}");
                }

                string err = Win32Helpers.GetMessage(lastError);

                throw new IOException($"Device path could not be opened: {_devicePathName}, Error: {err}", lastError);
            }

            // Binding sends completions of overlapped reads to thread pool threads, where the
            // callback packed in CreateNativeOverlappedForRead runs.
            if (!ThreadPool.BindHandle(_deviceHandle))
            {
                throw new InvalidOperationException("Unable to bind device handle to ThreadPool");
            }
        }

        /// <summary>
        /// The slot is filled before the native call so a completion, even a fast one, can always
        /// find its task.
        /// </summary>
        private unsafe Task<AsyncReadResult> ReadPipeAsyncWorker(byte pipeId, int bytesToRead)
        {
            // Create TCS for the operation in progress
            _currentReadTcs = new TaskCompletionSource<AsyncReadResult>(TaskCreationOptions.RunContinuationsAsynchronously);

            // WinUsb_ReadPipe is a combination of WriteFile and ReadFile. When pOverlappedMemory is NULL, "ReadPipe" will block and time out, depending on the blocking/timeout properties setup on the object.
            // However our useage pattern is to use the other way, with pOverlappedMemory combined with delegate handling - which means "ReadPipe" will be asynchrounous, with the same timeout properties etc.
            byte[] buffer = new byte[bytesToRead];
            // Packing pins the buffer, so it stays fixed while the device writes into it until the
            // overlapped structure is freed.
            NativeOverlapped* nativeOverlapped = CreateNativeOverlappedForRead(buffer);

            if (_disposed)
            {
                throw new ObjectDisposedException("WinUsbDevice has been disposed");
            }

            // Do the actual API call
            bool completedSynchronously = NativeMethods.WinUsb_ReadPipe(_winUsbHandle, pipeId, buffer, bytesToRead, IntPtr.Zero, nativeOverlapped);

            // Handle possible synch completion and errors
            return HandleAsyncReadResponse(completedSynchronously, nativeOverlapped, buffer);
        }

        /// <summary>
        /// Completes the read task for the three outcomes of an overlapped WinUsb_ReadPipe call:
        /// synchronous success, queued (pending) or immediate failure. Success and the pending case
        /// leave the overlapped structure alive for the completion callback to free.
        /// </summary>
        private unsafe Task<AsyncReadResult> HandleAsyncReadResponse(bool completedSynchronously, NativeOverlapped* nativeOverlapped, byte[] buffer)
        {
            // If we don't have a TCS anymore - the operation has been cancelled etc.
            TaskCompletionSource<AsyncReadResult> tcs = _currentReadTcs;
            // An empty slot means the read was already cleared, so an empty result is returned
            // instead of the task.
            if (tcs == null)
            {
                // Return an empty buffer
                return Task.FromResult<AsyncReadResult>(new AsyncReadResult(EmptyBuffer));
            }

            // Synchronous success still queues a completion to the bound thread pool, so the
            // callback settles the task and frees the structure.
            if (completedSynchronously)
            {
                // The handle is bound to the thread pool, so a completion packet is still queued.
                // The Pack callback settles the task and frees the overlapped structure.
                return tcs.Task;
            }

            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms741580(v=vs.85).aspx#general_remarks
            // Note: When using an alertable I/O function other than ReadFileEx and WriteFileEx (such as WaitForSingleObjectEx and WaitForMultipleObjectsEx) you can have a variety of errors. 
            // If you pass the LPOVERLAPPED structure to another function before the system has reset the structure to indicate that the I/O has been completed, you may receive a variety of errors.
            // This is known as asynchronous structure modification.

            // Note2: When this occurs, check the GetLastError value after this function returns. If the value is ERROR_IO_PENDING, the operation has been successfully queued and will complete later.
            int errorCode = Marshal.GetLastWin32Error();

            // Operation has been queued an will complete at a later time.
            if (errorCode == ErrorIoPending)
            {
                // Pending: the callback will settle the task and free the structure later.
                return tcs.Task;
            }

            // Free the nativeOverlapped structured
            Overlapped.Unpack(nativeOverlapped);
            // Freed here because an immediately failed call queues no completion, so the callback
            // will never run to free it.
            Overlapped.Free(nativeOverlapped);

            // If the token has been cancelled, return the (now) cancelled task
            if (tcs.Task.IsCanceled)
            {
                // If CancelPendingOperations ran in the meantime, the cancelled task is returned
                // as is.
                return tcs.Task;
            }

            // If we are out of device entries, this isn't really an IO error, it just means the device has reset and our read was just too many
            if (errorCode == ErrorSemTimeout)
            {
                // A timeout settles the task with an empty result, as in the synchronous path.
                AsyncReadResult result = new AsyncReadResult(EmptyBuffer);
                tcs.TrySetResult(result);

                return tcs.Task;
            }

            // else - we have an exception
            tcs.TrySetException(
                new WinUsbException("Exception in asynchronous read response", new Win32Exception(errorCode)));

            // Any other code faults the task, with the Win32 error as the inner exception.
            return tcs.Task;
        }

        /// <summary>
        /// Packs a fresh Overlapped with a completion callback, passing the read buffer as the
        /// pinned user data.
        /// </summary>
        private unsafe NativeOverlapped* CreateNativeOverlappedForRead(byte[] buffer)
        {
            // Construct the SafeNativeOverlapped to use with this call.
            Overlapped overlapped = new Overlapped();

            // ReSharper disable CoVariantArrayConversion
            return overlapped.Pack(
                (code, bytes, overlap) =>
                {
                    // The finally below frees the structure on every callback path, including the
                    // early return when no task is waiting.
                    try
                    {
                        // Retrieve the AsyncReadResult if we haven't already been disposed when we get here
                        TaskCompletionSource<AsyncReadResult> tcs = _currentReadTcs;
                        // No task to settle, for example after cancellation cleared the slot; the
                        // structure is still freed.
                        if (tcs == null)
                        {
                            return;
                        }

                        // The completion code decides the outcome: success reads the byte count,
                        // timeout gives empty data, abort cancels, anything else faults.
                        switch (code)
                        {
                            case ErrorSuccess:
                            {
                                // WinUsb_GetOverlappedResult fills in the byte count; on failure
                                // it faults the task, which the next check detects.
                                int bytesRead = GetOverlappedReadBytes(overlap, tcs);
                                if (tcs.Task.IsFaulted)
                                {
                                    return;
                                }

                                // Set the read reult
                                AsyncReadResult result = new AsyncReadResult(buffer, bytesRead);
                                // The result keeps the full buffer plus the count read, so a
                                // 64-byte request that got 10 bytes has a 64-byte buffer with
                                // count 10.
                                tcs.TrySetResult(result);
                                break;
                            }
                            case ErrorSemTimeout:
                            {
                                // Out of device entries, this isn't really an IO error, it just means the device has reset and our read was to big
                                AsyncReadResult result = new AsyncReadResult(EmptyBuffer);
                                // Same empty result as the synchronous timeout paths.
                                tcs.TrySetResult(result);
                                break;
                            }
                            case ErrorOperationAborted:
                            {
                                // An aborted transfer cancels the task, unlike the synchronous
                                // path, which returns EmptyBuffer.
                                tcs.TrySetCanceled();
                                break;
                            }
                            default:
                            {
                                tcs.TrySetException(
                                    new WinUsbException("Exception in overlapped IO setup", new Win32Exception((int) code)));
                                break;
                            }
                        }
                    }
                    finally
                    {
                        // Release failures are only logged, because an exception thrown from the
                        // completion callback would have no caller to catch it.
                        try
                        {
                            Overlapped.Unpack(overlap);
                            Overlapped.Free(overlap);
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Exception releasing Overlapped structure");
                        }
                    }
                }, buffer);
        }

        /// <summary>
        /// Asks for the result without waiting, since the callback only runs after the operation
        /// has finished.
        /// </summary>
        private unsafe int GetOverlappedReadBytes(NativeOverlapped* nativeOverlapped,
            TaskCompletionSource<AsyncReadResult> tcs)
        {
            if (!NativeMethods.WinUsb_GetOverlappedResult(_winUsbHandle, nativeOverlapped,
                out int bytesRead, false))
            {
                string err = Win32Helpers.GetLastWin32ErrorMessage();
                tcs.TrySetException(new WinUsbException("WinUsb_GetOverlappedResult(failed: {0})", err));
            }

            // Returned even on failure; the caller checks tcs.Task.IsFaulted before using it.
            return bytesRead;
        }

        /// <summary>
        /// Called from CloseDown before the handles are closed.
        /// </summary>
        private void CancelPendingOperations()
        {
            // Only the task is cancelled; a later completion calling TrySet* on it has no effect,
            // and the callback still frees the overlapped structure.
            _currentReadTcs?.TrySetCanceled();
        }

        /// <summary>
        /// The policy value is passed through unmanaged memory as a four-byte value.
        /// </summary>
        private void SetPowerPolicy(NativeMethods.PowerPolicyType policyType, uint delay)
        {
            IntPtr pValue = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(uint)));

            try
            {
                // The uint is written as an int with the same bits, so uint.MaxValue is stored as
                // -1.
                Marshal.WriteInt32(pValue, 0, (int) delay);

                if (!NativeMethods.WinUsb_SetPowerPolicy(_winUsbHandle, policyType, 4, pValue))
                {
                    string err = Win32Helpers.GetLastWin32ErrorMessage();
                    throw new WinUsbException($"WinUsb_SetPowerPolicy({policyType}, {delay}) failed: {err}");
                }
            }
            finally
            {
                // Freed in finally so the allocation is released even when the native call fails.
                Marshal.FreeHGlobal(pValue);
            }
        }

        /// <summary>
        /// Bit 7 of the endpoint address gives the direction: 0x81 is In and 0x02 is Out.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static PipeDirection GetPipeDirection(int pipeId)
        {
            // MSB of pipe is used to determine if a pipe is an "IN" or an "OUT" pipe
            // Specified by the endpoint descriptors, regardless of it being for full-speed, hi-speed etc
            return ((pipeId & 0x80) != 0) ? PipeDirection.In : PipeDirection.Out;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateInPipe(byte pipeId)
        {
            // The set holds only bulk in pipes, so a non-bulk in endpoint is rejected too.
            if (!_inPipesList.Contains(pipeId))
            {
                throw new WinUsbException($"Pipe '{pipeId:X}' is not ingoing");
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateOutPipe(byte pipeId)
        {
            if (!_outPipesList.Contains(pipeId))
            {
                throw new WinUsbException($"Pipe '{pipeId:X}' is not outgoing");
            }
        }

        /// <summary>
        /// Accepts a pipe from either bulk set; the error shows the pipe in decimal, so 0x81
        /// appears as 129.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidatePipe(byte pipeId)
        {
            if (_inPipesList.Contains(pipeId))
            {
                return;
            }

            if (_outPipesList.Contains(pipeId))
            {
                return;
            }

            throw new WinUsbException($"Invalid pipe '{pipeId}'");
        }

        /// <summary>
        /// Reads the last error itself, so it must run straight after the failed native call; a
        /// timeout gets a fixed text.
        /// </summary>
        private static string GetCustomErrorMessage()
        {
            try
            {
                int lastError = Marshal.GetLastWin32Error();

                if (lastError == ErrorSemTimeout)
                {
                    return "USB stack operation timed out";
                }

                return Win32Helpers.GetLastWin32ErrorMessage(lastError);
            }
            catch (Exception)
            {
                // Formatting failures never replace the original error; the message just gets
                // "<unknown>".
                return "<unknown>";
            }
        }

        /// <summary>
        /// Uses a code captured by the caller, so logging done before this call cannot change the
        /// text.
        /// </summary>
        private static string GetCustomErrorMessage(int errorCode)
        {
            try
            {
                if (errorCode == ErrorSemTimeout)
                {
                    return "USB stack operation timed out";
                }

                return Win32Helpers.GetLastWin32ErrorMessage(errorCode);
            }
            catch (Exception)
            {
                return "<unknown>";
            }
        }

        /// <summary>
        /// Function which pulls out the currently calling method name+type for the "frameCount"
        /// </summary>
        /// <param name="frameCount">Amount of frames to go back in the current stack trace</param>
        /// <returns>The calling function name+type. If anything fails, "unknown" is returned.</returns>
        private static string GetCallingMethod(int frameCount = 2)
        {
            // Any reflection failure yields "<unknown>" rather than hiding the exception being
            // built.
            try
            {
                var frame = new StackFrame(frameCount);

                var method = frame.GetMethod();
                // Null when the requested frame is beyond the depth of the stack.
                if (method == null)
                {
                    return "<unknown>";
                }

                // Type-qualified when possible, for example "Namespace.Type.Read".
                return method.DeclaringType == null ? method.Name : $"{method.DeclaringType.FullName}.{method.Name}";
            }
            catch (Exception)
            {
                return "<unknown>";
            }
        }

        #endregion

        #region Overrides

        /// <inheritdoc />
        public override string ToString()
        {
            // Disposed is checked first, because a disposed device is also uninitialized.
            if (_disposed)
            {
                return "WinUsbDevice : Disposed!";
            }

            if (!IsInitialized)
            {
                return "WinUsbDevice : Not initialized yet";
            }

            // Path plus the base class flags, shown only for an initialized device.
            return $"{_devicePathName} - Rebooted: {WasRebooted}, Attached: {IsAttached}";
        }

        #endregion

        // New-model dispose pattern
        // -------------------------------------------------------------------------------------------------
        private void CloseDown(bool disposing)
        {
            // Shared by Close (disposing false) and Dispose (disposing true); the flag only
            // affects logging.
            Logger.Debug("CloseDown(disposing: {0})", disposing);

            // Device mustn't have been initialized
            if (!IsInitialized)
            {
                // Nothing was opened, or it was already closed, so repeated Close or Dispose calls
                // end here.
                return;
            }

            // Cancelled first so WriteAsync tasks that have not started yet do not start on
            // handles about to close.
            if (_cancellationTokenSource != null)
            {
                try
                {
                    _cancellationTokenSource.SafeCancel();
                    _cancellationTokenSource.Dispose();
                    // Nulled only if cancel and dispose succeed; Initialize replaces it either
                    // way.
                    _cancellationTokenSource = null;
                }
                catch (Exception excep)
                {
                    Logger.Error(excep, "Error canceling asynch reader: " + excep.Message);
                }
            }

            try
            {
                // The in-flight async read task is cancelled before the handles it uses are
                // closed.
                CancelPendingOperations();
            }
            catch (Exception excep)
            {
                Logger.Error(excep, "Error canceling pending operations");
            }

            // Do Close/Dispose
            if (_winUsbHandle != null)
            {
                // Captured before closing, so failures on a handle that was already invalid log as
                // warnings instead of errors.
                bool aborted = _winUsbHandle.IsInvalid;
                try
                {
                    // The WinUSB handle is closed before the file handle it was created from.
                    _winUsbHandle.Close();
                    _winUsbHandle.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Log(aborted ? LogLevel.Warn : LogLevel.Error, ex, "Error closing USB handle");
                }
                // Cleared even if closing threw, so the handle is not closed twice later.
                _winUsbHandle = null;
            }
            else
            {
                Logger.Debug("CloseDown: No USB handle");
            }

            // Do Close/Dispose
            if (_deviceHandle != null)
            {
                // Same handling for the file handle opened by InitializeDevice.
                bool aborted = _deviceHandle.IsInvalid;
                try
                {
                    _deviceHandle.Close();
                    _deviceHandle.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Log(aborted ? LogLevel.Warn : LogLevel.Error, ex, "Error closing Device handle");
                }
                _deviceHandle = null;
            }
            else
            {
                Logger.Debug("CloseDown: No Device handle");
            }

            // Cleared last; after a plain Close, Initialize can open the device again.
            IsInitialized = false;
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Only the disposing path does work; a call with disposing false only logs.
            Logger.Debug("Dispose(disposing: {0})", disposing);

            if (disposing)
            {
                if (!_disposed)
                {
                    // Set before CloseDown so later Initialize and Close calls see the object as
                    // disposed even if cleanup fails.
                    _disposed = true;

                    ApiLoggingHelpers.LogLifetimeApiCall(Logger, "WinUsbDevice Dispose() : 0x{0:X4}", _objectId);
                    // Pairs with LowLevelDevice.Create in the constructor; it is counted once per
                    // instance because of the flag above.
                    NibelungGlobalCounters.LowLevelDevice.Close++;

                    // Releases cancellation, the pending read and both handles in the same order
                    // as Close.
                    CloseDown(true);
                }
                else
                {
                    Logger.Debug("Dispose: Already disposed");
                }
            }
        }
    }
}
