/*
 * Drives a device's BLE service through its characteristics. Initialize discovers the service and
 * reads the protocol info, which says which characteristics are encrypted. After that the client
 * can upload a certificate, boot images, read and write memory spaces, and query info kinds.
 * Outgoing commands are split into MTU-sized chunks, encrypted where needed, and written to the
 * operation or certificate characteristic. Replies arrive as notifications: LolaCallback decrypts
 * and parses them into a shared queue, and the read and write paths take start and continuation
 * packets from that queue. Every public operation needs a successful Initialize first, and read,
 * write and boot also need an uploaded certificate unless the device already grants access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.XPlatform.Ble.Contracts;
using CyveZo.XPlatform.Ble.Contracts.Events;
using CyveZo.XPlatform.Logging;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    // The LolaServiceClient class is not thread safe: it may kill the process if operations are done concurrently.
    [System.CLSCompliant(false)]
    class LolaServiceClient : ILolaServiceClient, IDisposable
    {
        #region IDispose implementation
        /// <summary>
        /// Acts only when disposing is true and only once. It detaches both notification handlers,
        /// disables notifications only if the device is still connected, and disposes the queue.
        /// Any exception in that block is swallowed, yet _disposed is still set, so a later call
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                try
                {
                    // Drops every progress subscriber, so events raised after this reach no one.
                    OnLolaProgress = null;
                    // If the device it not connected, the accesses below will hang.
                    var isConnected = _device.State == DeviceState.Connected;

                    // NOTE: the below characteristics may have never been accessed, this is completely valid (for example if the X-Connect application insert itself on the connection and read
                    // the LoLA infos).
                    if (_lolaCertificate != null)
                    {
                        // Detaching the handler before disabling notifications means a
                        // notification arriving meanwhile no longer reaches LolaCallback or the
                        // queue disposed below.
                        _lolaCertificate.NotificationReceived -= _lolaEnableCertificateNotificationReceived;
                        _lolaEnableCertificateNotificationReceived = null;
                        _isLolaCertificateNotificationsEnabled = false;
                        if (isConnected)
                        {
                            try
                            {
                                // Blocks until the disable completes; a failure is only logged, so
                                // the operation characteristic below is still cleaned up.
                                _lolaCertificate.DisableNotifications().Wait();
                            }
                            catch (Exception e)
                            {
                                _logger.Warn(e, "Error disabling notifications on LoLA Certificate characteristic");
                            }
                        }
                    }
                    // Same cleanup as for the certificate characteristic, but for the operation
                    // characteristic; the field stays null if Initialize never reached it.
                    if (_lolaOperation != null)
                    {
                        _lolaOperation.NotificationReceived -= _lolaOperationNotificationReceived;
                        _lolaOperationNotificationReceived = null;
                        _isLolaOperationsNotificationsEnabled = false;
                        if (isConnected)
                        {
                            try
                            {
                                _lolaOperation.DisableNotifications().Wait();
                            }
                            catch (Exception e)
                            {
                                _logger.Warn(e, "Error disabling notifications on LoLA Operation characteristic");
                            }
                        }
                    }

                    // Disposed last, after both handlers are detached, so no handler adds to it
                    // afterwards.
                    _notificationQueue.Dispose();
                }
                catch (Exception)
                {
                    // Init might have failed, and so requesting some of the object will fail.
                }

                // Set even when the cleanup above threw, so disposal is never attempted twice.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Standard dispose pattern: tells the runtime this instance needs no finalization.
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Constants

        /// <summary>
        /// ATT protocol bounds: 23 bytes is the BLE default ATT MTU and 512 the largest attribute
        /// value; both bound MaxPacketSize and GetMaxChunkSize.
        /// </summary>
        private static class AttConsts
        {
            public static readonly int MinMTUSize = 23;

            // We accept the maximum MTU size in the protocol to give some room without a code update.
            public static readonly int MaxMTUSize = 512;
        }

        /// <summary>
        /// Initialize rejects a device reporting a protocol version below 1.0; for example 0.9
        /// throws, while 1.0 or 1.3 pass.
        /// </summary>
        private static readonly Version CompatibleLolaVersion = new Version(1, 0);
        /// <summary>
        /// Returned by Read for a zero-length request, so every such caller gets this same shared
        /// instance.
        /// </summary>
        private static readonly byte[] EmptyDataBuffer = new byte[0];

        // These values are chosen based on the specification.
        private static readonly TimeSpan WriteRequestNotificationTimeout = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Per-attempt wait for the start-packet response to a Write data command in
        /// ExecuteCommand.
        /// </summary>
        private static readonly TimeSpan WriteNotificationTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Applied to each start and continuation packet separately, so a long read has no overall
        /// limit, only a 10-second gap limit between packets.
        /// </summary>
        private static readonly TimeSpan ReadNotificationTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Wait for the start packet answering an uploaded certificate.
        /// </summary>
        private static readonly TimeSpan WriteCertificateTimeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// ATT write header (1-byte opcode plus 2-byte handle), subtracted from the MTU to get
        /// usable payload.
        /// </summary>
        private const int AttHeaderSize = 3;
        /// <summary>
        /// Threshold for the continuation loop in ReadWaitGetContinuationPackets, compared against
        /// its iteration counter while the buffer is still empty.
        /// </summary>
        private const int MaxReadIterationsWithoutData = 250;

        /// <summary>
        /// Cap shared by ReadSendCommand and ExecuteCommand; both throw once this many attempts
        /// ended in retry or silence.
        /// </summary>
        private const int MaxProtocolRetries = 5;
        /// <summary>
        /// Seconds to wait for EnableNotifications on either characteristic before giving up.
        /// </summary>
        private const int EnableNotificationsTimeoutSecs = 10;
        #endregion

        #region Fields

        private readonly IBleDevice _device;
        private readonly IConnectionEncryptor _connectionEncryptor;

        /// <summary>
        /// Three states: null means Initialize has not completed, false means the service was not
        /// found, true means success. Initialize only does work while this is null, so a false
        /// result is cached, while an exception mid-Initialize leaves it null and a new call starts
        /// over.
        /// </summary>
        private bool? _initialized;
        private bool _disposed;
        private readonly LolaExceptionHelper _lolaExceptionHelper;
        /// <summary>
        /// -1 means no explicit limit; GetMaxChunkSize then falls back to MaxMTUSize minus the ATT
        /// header.
        /// </summary>
        private int _maxPacketSize;

        // Lola info
        private LolaProtocolInfo _lolaProtocolInfo;
        private LolaInfo _lolaInfo;
        private byte[] _deviceId;
        /// <summary>
        /// Reset at the start of every UploadCertificate and set only once the device answered
        /// without an error status.
        /// </summary>
        private bool _validCertificateUploaded;

        // Encryption information
        private bool _isLolaInfoEncrypted;
        private bool _isCertificateEncrypted;
        /// <summary>
        /// These three flags come from the protocol info read in Initialize and pick whether
        /// payloads pass through the connection encryptor.
        /// </summary>
        private bool _isOperationEncrypted;

        // Notification stuffs
        private bool _isLolaOperationsNotificationsEnabled;
        private bool _isLolaCertificateNotificationsEnabled;
        /// <summary>
        /// Kept in fields so the exact delegate instances added with += can later be removed with
        /// -=.
        /// </summary>
        private EventHandler<NotificationReceivedEventArgs> _lolaOperationNotificationReceived;
        private EventHandler<NotificationReceivedEventArgs> _lolaEnableCertificateNotificationReceived;

        private IBleService _lolaService;
        private IBleCharacteristic _lolaOperation;
        private IBleCharacteristic _lolaCertificate;

        /// <summary>
        /// The notification handlers add to this queue, and the read, write and certificate paths
        /// clear it and take packets from it.
        /// </summary>
        private readonly INotificationQueue _notificationQueue;
        private readonly ILogger _logger;
        #endregion

        #region Properties

        /// <summary>
        /// Throws via MustBeInitialized unless Initialize succeeded.
        /// </summary>
        public Version LolaServiceVersion
        {
            get
            {
                MustBeInitialized(InitializedLevel.ProtocolInfoLoaded);
                return _lolaProtocolInfo.LolaVersion;
            }
        }

        public bool IsInitialized => _initialized == true;

        public bool IsCertificateUploaded => _validCertificateUploaded;

        /// <summary>
        /// Accepts -1 (no limit) or 23 to 509, the upper bound being MaxMTUSize 512 minus the
        /// 3-byte header; for example 510 throws, while 509 is stored and later capped again by the
        /// device MTU.
        /// </summary>
        public int MaxPacketSize
        {
            get => _maxPacketSize;
            set
            {
                if (value != -1)
                {
                    if (value < AttConsts.MinMTUSize || value > AttConsts.MaxMTUSize - AttHeaderSize)
                        throw new ArgumentOutOfRangeException(nameof(value), "Must be in the range 23-509");
                }

                string valStr = (value == -1) ? "<default>" : value.ToString();
                _logger.Debug("MaxPacketLength: Set to " + valStr);

                _maxPacketSize = value;
            }
        }

        /// <summary>
        /// True only after a successful Initialize, and then only if the loaded info reports an
        /// access level other than NoAccess or a certificate upload succeeded. Read and Write use
        /// this to decide whether they demand an uploaded certificate.
        /// </summary>
        public bool IsLolaReadWriteEnabled
        {
            get
            {
                if (_initialized == true)
                {
                    // The level doesn't matter, we check the enablement state directly.
                    // This flags tells if the device is in a mode where read/write are unlocked (but in Software Protected this flag is only temporary)
                    if (_lolaInfo != null && _lolaInfo.SecurityAccessLevelFlags != LolaInfo.LolaSecurityAccessLevelFlags.NoAccess)
                        return true;

                    // If the level is not None, it means that we've read it from a commissioned device.
                    if (_validCertificateUploaded)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same checks as IsLolaReadWriteEnabled; Boot uses it to decide whether an uploaded
        /// certificate is required.
        /// </summary>
        public bool IsLolaBootEnabled
        {
            get
            {
                if (_initialized == true)
                {
                    // The level doesn't matter, we check the enablement state directly.
                    // This flags tells if the device is in a mode where read/write are unlocked (but in Software Protected this flag is only temporary)
                    if (_lolaInfo != null && _lolaInfo.SecurityAccessLevelFlags != LolaInfo.LolaSecurityAccessLevelFlags.NoAccess)
                        return true;

                    // If the level is not None, it means that we've read it from a commissioned device.
                    if (_validCertificateUploaded)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false when Initialize found no service; before Initialize the info field is
        /// still null, so the result is false then as well.
        /// </summary>
        public bool IsLolaInfoLoaded
        {
            get
            {
                if (_initialized == false)
                    return false;

                return _lolaInfo != null;
            }
        }

        public LolaProtocolInfo LolaProtocolInfo
        {
            get
            {
                MustBeInitialized(InitializedLevel.ProtocolInfoLoaded);
                return _lolaProtocolInfo;
            }
        }

        public LolaInfo LolaInfo
        {
            get
            {
                MustBeInitialized(InitializedLevel.InfoLoaded);
                return _lolaInfo;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised synchronously by NotifyProgress on the thread running the operation, and only for
        /// commands whose progress type matches.
        /// </summary>
        public event EventHandler<LolaProgressEventArgs> OnLolaProgress;
        #endregion

        #region Operations

        /// <summary>
        /// No BLE traffic happens here. The two handlers read the encryption flags when a
        /// notification arrives, not now, so they use the values Initialize sets later.
        /// </summary>
        public LolaServiceClient(IBleDevice device, IConnectionEncryptor connectionEncryptor, ILogger logger)
        {
            _device = device ?? throw new ArgumentNullException(nameof(device));
            _connectionEncryptor = connectionEncryptor ?? throw new ArgumentNullException(nameof(connectionEncryptor));

            _lolaOperationNotificationReceived = (_, e) => LolaCallback(e, decryptFlag: _isOperationEncrypted);
            _lolaEnableCertificateNotificationReceived = (_, e) => LolaCallback(e, decryptFlag: _isCertificateEncrypted);
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _maxPacketSize = -1;
            _notificationQueue = new NotificationQueue(_logger);
            _lolaExceptionHelper = new LolaExceptionHelper(_logger);
        }

        /// <summary>
        /// Discovers the service and its characteristics and reads the protocol info, blocking on
        /// each task. It then derives the encryption flags, reads the info if it is not encrypted,
        /// and enables operation notifications if the device already grants access. Returns false
        /// when the service is absent; a version or characteristic failure throws through the
        /// helper and leaves _initialized null.
        /// </summary>
        public bool Initialize()
        {
            _logger.Debug("Initialize()");
            if (!_initialized.HasValue)
            {
                // Discover LoLA service
                _lolaService = _device.DiscoverServices(new[] { LolaCharacteristics.LolaServiceUuid }).Result.FirstOrDefault();
                if (_lolaService == null)
                {
                    _initialized = false;
                }
                else
                {
                    // Discover all characteristics on LoLA service
                    _lolaService.DiscoverCharacteristics(Array.Empty<Uuid>()).Wait();

                    // Read protocol info (BEP0)
                    _lolaProtocolInfo = ReadParseInfo(LolaCharacteristics.LolaProtocolInfoUuid, false, "Protocol Info", LolaProtocolInfo.Parse);
                    DumpLolaProtocolInfo(_lolaProtocolInfo);
                    if (_lolaProtocolInfo.LolaVersion < CompatibleLolaVersion)
                    {
                        _lolaExceptionHelper.LogThrowVersionException($"Incompatible LoLA Service version {_lolaProtocolInfo.LolaVersion}. Expects {CompatibleLolaVersion} or higher");
                    }

                    // LoLa Operation is always present
                    _lolaOperation = GetCharacteristic(_lolaService, LolaCharacteristics.LolaOperationUuid, "LolaOperationUuid");

                    // Initialize encryption status
                    _isLolaInfoEncrypted = GetIsEncrypted(LolaProtocolInfo.LolaLcds.LolaInfo);
                    _isCertificateEncrypted = GetIsEncrypted(LolaProtocolInfo.LolaLcds.LolaCertificate);
                    _isOperationEncrypted = GetIsEncrypted(LolaProtocolInfo.LolaLcds.LolaOperation);
                    _logger.Debug($"LoLA Info Encrypted       : {_isLolaInfoEncrypted}");
                    _logger.Debug($"LoLA Certificate Encrypted: {_isCertificateEncrypted}");
                    _logger.Debug($"LoLA Operation Encrypted  : {_isOperationEncrypted}");

                    // If the information about the device is not encrypted, we try to load it now, it may be needed.
                    if (!_isLolaInfoEncrypted)
                    {
                        // Read SAL value (BEP1)
                        _lolaInfo = ReadParseInfo(LolaCharacteristics.LolaInfoUuid, _isLolaInfoEncrypted, "Info", LolaInfo.Parse);
                        DumpLolaInfo(_lolaInfo);
                    }

                    // With access already granted, notifications are enabled now, so Read and
                    // Write can run without a certificate upload.
                    if (_lolaInfo != null && _lolaInfo.SecurityAccessLevelFlags != LolaInfo.LolaSecurityAccessLevelFlags.NoAccess)
                    {
                        // If we are already on a lola device, start/enable notifications
                        EnableOperationsNotification();
                    }
                    _initialized = true;
                }
            }

            // On later calls this returns the cached result without touching the device.
            return _initialized.Value;
        }

        /// <summary>
        /// The first successful read is cached; the ID is read raw, without passing through
        /// DecryptIfNeeded.
        /// </summary>
        public byte[] GetDeviceId()
        {
            _logger.Debug("GetDeviceId()");
            MustBeInitialized(InitializedLevel.ProtocolInfoLoaded);
            return _deviceId ?? (_deviceId = ReadDeviceId(_lolaService));
        }

        /// <summary>
        /// Clears the queue, sends the certificate in chunks, and waits for the device's start
        /// packet. An error status throws a certificate exception; otherwise the info is loaded if
        /// still missing and operation notifications are enabled. A timeout from the queue is
        /// rethrown through the helper with its own message.
        /// </summary>
        public void UploadCertificate(byte[] certificate)
        {
            if (certificate == null) { throw new ArgumentNullException(nameof(certificate)); }

            _logger.Debug("UploadCertificate()");
            MustBeInitialized(InitializedLevel.ProtocolInfoLoaded);
            _validCertificateUploaded = false;

            // Clearing before sending keeps an earlier start packet from being taken as the answer
            // to this certificate.
            _notificationQueue.Clear();
            SendCertificate(certificate);

            try
            {
                // Handle certificate response
                var result = _notificationQueue.GetStartPacket(WriteCertificateTimeout, false);
                ValidatePacketNoRetry(result, "Read-start");
                if (result.IsError)
                {
                    _lolaExceptionHelper.LogThrowCertificateException($"Certificate upload error: {result.StatusCode}");
                }

                // Set before the info read and notification enabling, so the flag stays true even
                // if those later steps throw.
                _validCertificateUploaded = true;

                // Read the LoLA Info characteristic if it has not been loaded yet.
                if (_lolaInfo == null)
                {
                    // Covers the case where Initialize skipped the info because it was encrypted.
                    _lolaInfo = ReadParseInfo(LolaCharacteristics.LolaInfoUuid, _isLolaInfoEncrypted, "Info", LolaInfo.Parse);
                    DumpLolaInfo(_lolaInfo);
                }

                // Enable the notification accordingly
                EnableOperationsNotification();
            }
            catch (CyveZo.Ratatosk.LolaTimeoutException ex)
            {
                _lolaExceptionHelper.LogThrowTimeoutException(ex, "Timeout writing LoLA certificate");
            }
        }

        /// <summary>
        /// Each enum argument must be a defined value, so combined or out-of-range values throw
        /// ArgumentException before any I/O. A certificate must already be uploaded unless
        /// IsLolaBootEnabled is true.
        /// </summary>
        public void Boot(BootDspOsImage dspOsImage, BootRadioImage radioImage, BootDspAppImage dspAppImage, BootOsFlags osFlags)
        {
            if (!Enum.IsDefined(typeof(BootDspOsImage), dspOsImage)) { throw new ArgumentException($"dspOsImage value '{dspOsImage}' is invalid"); }
            if (!Enum.IsDefined(typeof(BootRadioImage), radioImage)) { throw new ArgumentException($"radioImage value '{radioImage}' is invalid"); }
            if (!Enum.IsDefined(typeof(BootDspAppImage), dspAppImage)) { throw new ArgumentException($"dspAppImage value '{dspAppImage}' is invalid"); }
            if (!Enum.IsDefined(typeof(BootOsFlags), osFlags)) { throw new ArgumentException($"osFlags value '{osFlags}' is invalid"); }

            _logger.Debug($"Boot(dspOsImage: {dspOsImage}, radioImage: {radioImage}, dspAppImage: {dspAppImage}, osFlags: {osFlags})");
            MustBeInitialized(IsLolaBootEnabled ? InitializedLevel.ProtocolInfoLoaded : InitializedLevel.CertificateUploaded);

            // The value of osFlags is in little endian order, this is also how we want it send down the wire.
            byte[] command = new[]
                {
                    (byte)0x44,
                    (byte)dspOsImage,
                    (byte)radioImage,
                    (byte)dspAppImage
                }
                .Concat(BitConverter.GetBytes((ushort)osFlags))
                .ToArray();
            // Six bytes: opcode 0x44, the three image bytes, then osFlags from BitConverter in
            // host order. For example osFlags 0x0102 goes out as 0x02 0x01 on a little-endian
            // host. Only the write acknowledgement is awaited, not any notification.
            WriteLolaCharacteristics(_lolaOperation, command);
        }

        /// <summary>
        /// Validates the arguments and the gate, sends a read command with retries, then collects a
        /// start packet and continuation packets until the announced byte count is reached. Zero
        /// length returns EmptyDataBuffer without I/O, but only after the initialization gate.
        /// </summary>
        public byte[] Read(SpaceMarker space, int address, int length)
        {
            if (!Enum.IsDefined(typeof(SpaceMarker), space)) { throw new ArgumentException($"space value '{space}' is invalid"); }
            if (address < 0) { throw new ArgumentOutOfRangeException(nameof(address), "Invalid address"); }
            if (length < 0) { throw new ArgumentOutOfRangeException(nameof(length), "Invalid length"); }

            _logger.Debug($"Read({space}, address: {address}, length: {length})");

            // NVRAM works in even byte counts; for example length 3 throws, while 4 passes.
            if (space == SpaceMarker.Nvram && length % 2 != 0) { throw new ArgumentException("Length must be even for nvram", nameof(length)); }
            MustBeInitialized(IsLolaReadWriteEnabled ? InitializedLevel.ProtocolInfoLoaded : InitializedLevel.CertificateUploaded);

            if (length == 0) { return EmptyDataBuffer; }

            // Goes through the LolaInfo property, so this throws when the info has never been
            // loaded, and throws LolaOperationException when the space has no memory info.
            MemoryInfo memoryInfo = GetMemoryInfo(space);

            // Clear the notifications collected so far
            _notificationQueue.Clear();

            // Send read command
            var command = new CommandRead(memoryInfo, address, length);   // Read is the only command with request/response on the server.
            _logger.Debug(command.ToString());
            NotifyProgress(command, LolaProgressType.Read, 0, "Reading");
            // ReadSendCommand rewrites the whole command while the device answers with a
            // protocol-retry status.
            ReadSendCommand(command);

            // Read Response, Start packet
            var buffer = new List<byte>();
            // The start packet must announce exactly length bytes, or the read throws; the
            // continuation loop then fills the buffer up to that announced count.
            int actualReceiveLength = ReadWaitGetStartPacket(command, length, buffer);

            // Read Response, Continuation packets
            ReadWaitGetContinuationPackets(command, actualReceiveLength, buffer);

            return buffer.ToArray();
        }

        /// <summary>
        /// NVRAM writes first send a write-permission request with a 2-second response wait, then
        /// the data command with a 10-second wait. ExecuteCommand retries each up to
        /// MaxProtocolRetries times. Empty data returns after the gate without sending anything.
        /// </summary>
        public void Write(SpaceMarker space, int address, byte[] data)
        {
            if (!Enum.IsDefined(typeof(SpaceMarker), space)) { throw new ArgumentException($"space value '{space}' is invalid"); }
            if (data == null) { throw new ArgumentNullException(nameof(data)); }
            if (address < 0) { throw new ArgumentOutOfRangeException(nameof(address), "Invalid address"); }

            _logger.Debug($"Write({space}, address: {address}, length: {data.Length})");
            if (space == SpaceMarker.Nvram && data.Length % 2 != 0) { throw new ArgumentException("Length of data must be even for nvram", nameof(data)); }
            MustBeInitialized(IsLolaReadWriteEnabled ? InitializedLevel.ProtocolInfoLoaded : InitializedLevel.CertificateUploaded);

            if (data.Length == 0) { return; }

            MemoryInfo memoryInfo = GetMemoryInfo(space);

            // Clear the notifications collected so far
            _notificationQueue.Clear();

            // NVRAM needs special handling
            if (space == SpaceMarker.Nvram)
            {
                // At this point we should get a Write Permission Request notification
                //  (this notification has the Lola Status Busy (0x1) if no solution permission or some other status if a solution permission exists)
                // Response on write permission request should be:
                //  * code 0x800 with status ok (0x0)
                //  * timeout                       (will happen if timeout is null)
                //  * other status that ok          (will happen if timeout is null)
                ExecuteCommand(new CommandWriteRequest(memoryInfo), WriteRequestNotificationTimeout);
            }

            // Write command and data
            ExecuteCommand(new CommandWrite(memoryInfo, address, data), WriteNotificationTimeout);
        }

        /// <summary>
        /// Sends opcode 0x45 followed by the kind byte. It then reads a start packet and
        /// continuation packets exactly as Read does, but with a null command, so no progress
        /// events are raised and no expected length is checked.
        /// </summary>
        public byte[] ReadLolaInfo(LolaInfoKind kind)
        {
            _logger.Debug($"ReadLolaInfo({kind})");

            // This is a discovery operation, so we only need to be initialized to the protocol info level.
            MustBeInitialized(InitializedLevel.ProtocolInfoLoaded);

            // We need Notification before continue, in case of write protection we will get fail in the read.
            EnableOperationsNotification();

            // Send this to Lola
            byte[] command = new byte[] { 0x45, (byte)kind };
            // A single write with no retry loop; a retry-type answer shows up as a null start
            // packet and throws.
            WriteLolaCharacteristics(_lolaOperation, command);

            var buffer = new List<byte>();
            int actualReceiveLength = ReadWaitGetStartPacket(null, null, buffer);
            ReadWaitGetContinuationPackets(null, actualReceiveLength, buffer);

            var result = buffer.ToArray();
            // The guard skips building the hex string when trace logging is off.
            if (_logger.IsTraceEnabled)
            {
                _logger.Trace($"ReadLolaInfo({kind}) Result: {result.ToHexString()}");
            }
            return result;
        }

        /// <summary>
        /// Rewrites the command while WriteChunksCheckForError reports a retry request. Traced:
        /// attempts 1 to 4 returning true log warnings 1/5 to 4/5, and a fifth true raises the
        /// counter to 5 and throws. So at most five writes happen.
        /// </summary>
        private void ReadSendCommand(Command command)
        {
            int protocolRetries = 0;
            while (WriteChunksCheckForError(command))
            {
                // There should only by one cycle here in normal operation. This is to to prevent dead lock on implementation/protocol errors.
                protocolRetries++;

                if (protocolRetries >= MaxProtocolRetries)
                {
                    NotifyProgress(command, LolaProgressType.Read, 0, "Error");
                    _lolaExceptionHelper.LogThrowOperationException($"Failing Read operation after {MaxProtocolRetries} retries");
                }
                _logger.Warn($"Write: Retrying Write Operation {protocolRetries} / {MaxProtocolRetries}");
            }
        }

        /// <summary>
        /// Waits up to 10 seconds for a start packet and appends its payload. When length is given,
        /// it throws if the announced total differs. Returns the announced total so the caller
        /// knows how many bytes to collect.
        /// </summary>
        private int ReadWaitGetStartPacket(Command command, int? length, List<byte> buffer)
        {
            var startPacket = _notificationQueue.GetStartPacket(ReadNotificationTimeout, true);
            ValidatePacketNoRetry(startPacket, "Read-start");
            var startContent = startPacket.ParseStartPacket();

            AddPayloadDataToBuffer(buffer, startContent.Payload);

            if (length != null && startContent.ActualReceiveLength != length)
            {
                NotifyProgressError(command, LolaProgressType.Read, "Reading");
                _lolaExceptionHelper.LogThrowOperationException($"Read: Expected {length} bytes but Start packet indicate that {startContent.ActualReceiveLength} bytes will be send");
            }

            return startContent.ActualReceiveLength;
        }

        /// <summary>
        /// Pulls continuation packets, each within 10 seconds, until the buffer holds at least the
        /// announced length. If a last packet overshoots, its extra bytes stay in the buffer and
        /// are returned. Progress starts at 1 and only rises, and ends with a final 100.
        /// </summary>
        private void ReadWaitGetContinuationPackets(Command command, int actualReceiveLength, List<byte> buffer)
        {
            int progress = 1;
            int iterationsWithoutData = 0;

            NotifyProgress(command, LolaProgressType.Read, progress, "Reading");
            while (buffer.Count < actualReceiveLength)
            {
                // Integer percentage of bytes received, with one byte mapped to 1; for example 50
                // of 200 bytes gives 25, and 150 of 200 gives 75.
                int newProgress = buffer.Count == 1 ? 1 : (buffer.Count * 100 / actualReceiveLength);
                if (newProgress > progress)
                {
                    progress = newProgress;
                    NotifyProgress(command, LolaProgressType.Read, progress, "Reading");
                }

                _logger.Debug($"Read: Continuation loop. Received {buffer.Count} out of {actualReceiveLength} bytes");
                Notification continuationPacket = _notificationQueue.GetContinuationPacket(ReadNotificationTimeout);
                ValidatePacketNoRetry(continuationPacket, "Read-continuation");

                byte[] payload = continuationPacket.GetPayloadForContinuationPacket();
                AddPayloadDataToBuffer(buffer, payload);
                // The counter rises on every pass whether or not data came, so this throws only
                // when the buffer is still empty after about 250 packets.
                if (buffer.Count == 0 && iterationsWithoutData >= MaxReadIterationsWithoutData)
                {
                    _lolaExceptionHelper.LogThrowOperationException($"Read: Received {MaxReadIterationsWithoutData}+ consecutive empty packages");
                }

                iterationsWithoutData++;
            }

            if (progress != 100) { NotifyProgress(command, LolaProgressType.Read, 100, "Reading"); }
        }

        /// <summary>
        /// The first packet carries a 4-byte header (0x40 0x00 plus a 2-byte length), later ones 2
        /// bytes (0x80 0x00). Trace with maxChunkSize 20 and a 40-byte certificate: 16 bytes, then
        /// 18, then 6, so three writes. An empty certificate sends nothing.
        /// </summary>
        private void SendCertificate(byte[] certificate)
        {
            int maxChunkSize = GetMaxChunkSize(_isCertificateEncrypted);
            // Looks up the certificate characteristic and enables its notifications on first use
            // only.
            IBleCharacteristic characteristic = GetEnableCertificateCharacteristic();

            int offset = 0;
            while (offset < certificate.Length)
            {
                // Keeps header plus data within the chunk size, for example 20 − 4 = 16 for the
                // first packet.
                int pageSize = maxChunkSize - (offset == 0 ? 4 : 2);
                byte[] chunk = certificate.Skip(offset).Take(pageSize).ToArray();

                byte[] packetData;
                if (offset == 0)
                {
                    // Lola Certificate Request format
                    // 0x40 0x00 <length> <packet-data>
                    packetData = new byte[] { 0x40, 0x00 }
                        .Concat(BitConverter.GetBytes((ushort)certificate.Length))
                        .Concat(chunk)
                        .ToArray();
                }
                else
                {
                    // Lola Certificate Continuation format
                    // 0x80 0x00 <packet-data>
                    packetData = new byte[] { 0x80, 0x00 }
                        .Concat(chunk)
                        .ToArray();
                }

                // Uses the certificate encryption flag, because the target is not the operation
                // characteristic.
                WriteLolaCharacteristics(characteristic, packetData);
                offset += chunk.Length;
            }
        }

        /// <summary>
        /// Returns at once once notifications are enabled. On timeout or any other failure it
        /// resets the flag, detaches the handler and throws through the helper, so a later call
        /// tries again from the start.
        /// </summary>
        private void EnableOperationsNotification()
        {
            if (_isLolaOperationsNotificationsEnabled)
            {
                return;     // Nothing to do.
            }

            try
            {
                // Subscribing before enabling ensures the first notifications after enabling are
                // not missed.
                _lolaOperation.NotificationReceived += _lolaOperationNotificationReceived;
                // Wait with a TimeSpan returns false on timeout instead of throwing; that case is
                // turned into a TimeoutException for the cleanup below.
                if (!_lolaOperation.EnableNotifications().Wait(TimeSpan.FromSeconds(EnableNotificationsTimeoutSecs)))
                {
                    throw new TimeoutException("Timeout attempting to enable notifications on LoLA Operation characteristic.");
                }

                _isLolaOperationsNotificationsEnabled = true;

            }
            catch (Exception e)
            {
                // Something unexpected happened, and we cleanup.
                _isLolaOperationsNotificationsEnabled = false;
                if (_lolaOperation != null)
                {
                    _lolaOperation.NotificationReceived -= _lolaOperationNotificationReceived;
                }

                _lolaExceptionHelper.LogThrowLolaException(e, "Unable to enable LoLA Operations notifications");
            }
        }

        /// <summary>
        /// A null packet from the queue counts as an unexpected retry response and throws through
        /// the helper.
        /// </summary>
        private void ValidatePacketNoRetry(Notification packet, string packetName)
        {
            if (packet == null)
            {
                _lolaExceptionHelper.LogThrowLolaException("Read: Unexpected retry-response (" + packetName + "-packet)");
            }
        }

        /// <summary>
        /// Caches the characteristic after the first lookup and subscribes LolaCallback using the
        /// certificate encryption flag. A subscription whose enable fails is removed again before
        /// the exception is rethrown through the helper.
        /// </summary>
        private IBleCharacteristic GetEnableCertificateCharacteristic()
        {
            if (_lolaCertificate == null)
            {
                try
                {
                    // Throws through GetCharacteristic if the device has no certificate
                    // characteristic.
                    _lolaCertificate = GetCharacteristic(_lolaService, LolaCharacteristics.LolaCertificateUuid, "LolaCertificateUuid");

                    if (!_isLolaCertificateNotificationsEnabled)
                    {
                        try
                        {
                            _lolaCertificate.NotificationReceived += _lolaEnableCertificateNotificationReceived;
                            if (!_lolaCertificate.EnableNotifications().Wait(TimeSpan.FromSeconds(EnableNotificationsTimeoutSecs)))
                            {
                                throw new TimeoutException("Timeout attempting to enable notifications on LoLA Operation characteristic.");
                            }

                            _isLolaCertificateNotificationsEnabled = true;
                        }
                        catch
                        {
                            _lolaCertificate.NotificationReceived -= _lolaEnableCertificateNotificationReceived;
                            throw;
                        }
                    }
                }
                catch (Exception e)
                {
                    _lolaExceptionHelper.LogThrowLolaException(e, "Unable to get LoLA Certificate Characteristics");
                }
            }

            return _lolaCertificate;
        }

        // This read with parser function is also used after uploading the certificate
        private T ReadParseInfo<T>(Uuid uuid, bool encryptFlag, string name, Func<byte[], T> parser)
        {
            // Reads the characteristic and parses it. If parsing fails after a successful read,
            // the info exception includes the raw bytes in hex and their count, which shows what
            // the parser rejected.
            byte[] result = null;
            try
            {
                result = ReadLolaCharacteristics(_lolaService, uuid, encryptFlag, name);
                return parser(result);
            }
            catch (Exception ex)
            {
                if (result == null)
                {
                    _lolaExceptionHelper.LogThrowInfoException(ex, "Unable to read and parse " + name);
                }
                if (result == null)
                {
                    _lolaExceptionHelper.LogThrowInfoException(ex, "Unable to read and parse " + name + " : no data");
                }
                else
                {
                    _lolaExceptionHelper.LogThrowInfoException(ex, $"Unable to read and parse {name} :\r\n{result.ToHexString()}\r\n({result.Length} bytes)");
                }
                return default(T);
            }
        }

        /// <summary>
        /// Looks up the characteristic, reads it with a blocking wait and decrypts if asked. Any
        /// failure, including a missing characteristic, is rethrown through the helper.
        /// </summary>
        private byte[] ReadLolaCharacteristics(IBleService lolaService, Uuid characteristicUuid, bool decryptFlag, string name)
        {
            try
            {
                IBleCharacteristic characteristic = GetCharacteristic(lolaService, characteristicUuid, name);
                // The characteristic's own UUID is passed to the encryptor, so the decryption is
                // tied to that characteristic.
                return DecryptIfNeeded(characteristic.Uuid, characteristic.Read().Result, decryptFlag);
            }
            catch (Exception e)
            {
                _lolaExceptionHelper.LogThrowLolaException(e, "Unable to read and parse LoLA Info");
                return null; // Required by the compiler; LogThrowLolaException is expected to throw.
            }
        }

        /// <summary>
        /// Empty payloads are logged and skipped, leaving the buffer count unchanged for the
        /// caller's loop.
        /// </summary>
        private void AddPayloadDataToBuffer(List<byte> buffer, byte[] payload)
        {
            if (payload.Length == 0)
            {
                _logger.Debug("Data packet with empty data received");
                return;
            }

            buffer.AddRange(payload);
        }

        /// <summary>
        /// Splits the command into chunks sized by GetMaxChunkSize and writes them one after
        /// another. After each write it checks the queue for an error notification. Returns true
        /// when the device asks for a protocol retry, false when every chunk went out, and throws
        /// for any other error status.
        /// </summary>
        private bool WriteChunksCheckForError(Command command)
        {
            int maxChunkSize = GetMaxChunkSize(_isOperationEncrypted);

            int packetSequence = 0;

            int writeSize = 0;

            NotifyProgress(command, LolaProgressType.Write, 0, "Writing");
            int newProgress = 0;

            foreach (var chunk in command.GetChunks(maxChunkSize))
            {
                // The zero-length guard avoids dividing by zero. Progress counts payload bytes
                // only; for example after 750 of 1000 bytes it reports 75.
                newProgress = command.Length == 0 ? 0 : (writeSize * 100 / command.Length);
                NotifyProgress(command, LolaProgressType.Write, newProgress, "Writing");

                // The command is told its sequence number before each chunk goes out, so the first
                // chunk is 0.
                command.BeforeWriteChunk(packetSequence);
                WriteLolaCharacteristics(_lolaOperation, chunk.Data);

                // Check for error notification
                var errorNotification = _notificationQueue.GetAnyErrorReceived();
                if (errorNotification != null)
                {
                    NotifyProgressError(command, LolaProgressType.Write, "Retry");

                    // One of the types of retry messages received from lola. The caller should retry the operation as directed.
                    if (errorNotification.StatusCode.IsProtocolRetry())
                    {
                        // Abandons the remaining chunks; the caller sends the whole command again.
                        return true;
                    }

                    _lolaExceptionHelper.LogThrowOperationException(errorNotification.StatusCode, "Error received during Write: " + CyveZo.Ratatosk.FittingDongleDriver.LolaService.LolaStatusCodeMapper.MapErrorCodeToStringEx(errorNotification.StatusCode));
                }

                packetSequence++;
                // Subtracts the chunk header so progress counts command payload bytes only.
                writeSize += chunk.Data.Length - chunk.HeaderSize;
            }

            if (newProgress != 100) { NotifyProgress(command, LolaProgressType.Write, 100, "Writing"); }

            return false;
        }

        /// <summary>
        /// Up to MaxProtocolRetries attempts. An attempt is retried when the device requests a
        /// retry or when no start packet arrives within the timeout. Any non-null start packet ends
        /// the command successfully, because its status is not checked here. After the last failed
        /// attempt it throws.
        /// </summary>
        private void ExecuteCommand(Command command, TimeSpan timeout)
        {
            _logger.Debug($"Executing the command: {command} with timeout: {timeout}");
            var retryCount = 0;
            while (retryCount < MaxProtocolRetries)
            {
                if (retryCount > 0)
                {
                    _logger.Warn($"Retrying the command: {command},  {retryCount} / {MaxProtocolRetries}");
                }

                if (WriteChunksCheckForError(command))
                {
                    // Error notification received, retrying
                    retryCount++;
                    continue;
                }

                // A null result here means no response within the timeout, which counts as a
                // failed attempt.
                var responseNotification = _notificationQueue.GetStartPacket(timeout, true);
                if (responseNotification == null)
                {
                    // No response received, retrying
                    retryCount++;
                    continue;
                }

                return;
            }

            _lolaExceptionHelper.LogThrowLolaException($"Failed to execute the command: {command}, after {MaxProtocolRetries} retries");
        }

        /// <summary>
        /// Uses the LolaInfo property, so a missing info throws there before the null check here.
        /// </summary>
        private MemoryInfo GetMemoryInfo(SpaceMarker space)
        {
            var memoryInfo = LolaInfo.GetMemoryInfo(space);
            if (memoryInfo == null) { throw new LolaOperationException($"Memory info for '{space}' not available"); }
            return memoryInfo;
        }

        /// <summary>
        /// Raises the event only for a non-null command whose progress type equals the requested
        /// one, so calls passing a null command raise nothing.
        /// </summary>
        private void NotifyProgress(Command command, LolaProgressType progressType, int percentage, string message)
        {
            if (command?.LolaProgress == progressType)
            {
                if (_logger.IsTraceEnabled) _logger.Trace($"NotifyProgress: {command.Name} - {progressType} - {percentage}% : {message}");
                OnLolaProgress?.Invoke(this, new LolaProgressEventArgs(progressType, percentage, message));
            }
        }

        private void NotifyProgressError(Command command, LolaProgressType progressType, string message)
        {
            NotifyProgress(command, progressType, 0, message);
        }

        /// <summary>
        /// Levels checked by MustBeInitialized; a successful Initialize alone meets
        /// ProtocolInfoLoaded.
        /// </summary>
        private enum InitializedLevel
        {
            ProtocolInfoLoaded,
            CertificateUploaded,
            InfoLoaded,
        }

        /// <summary>
        /// Throws unless Initialize returned true. It then also demands loaded info for InfoLoaded,
        /// or a successful certificate upload for CertificateUploaded.
        /// </summary>
        private void MustBeInitialized(InitializedLevel level)
        {
            if (!_initialized.HasValue || _initialized == false)
            {
                _lolaExceptionHelper.LogThrowLolaException("LOLA Service client must be initialized before use");
            }

            switch (level)
            {
                case InitializedLevel.ProtocolInfoLoaded:
                    break;

                case InitializedLevel.InfoLoaded:
                    if (_lolaInfo == null)
                    {
                        _lolaExceptionHelper.LogThrowLolaException("LOLA Service client must be initialized and Lola-Info before use");
                    }
                    break;

                case InitializedLevel.CertificateUploaded:
                    if (!_validCertificateUploaded)
                    {
                        _lolaExceptionHelper.LogThrowLolaException("LOLA Certificate must be uploaded first");
                    }
                    break;
            }
        }


        // This function differentiates if we write to Lola Certificate or Lola operation and encrypt based on that
        private void WriteLolaCharacteristics(IBleCharacteristic characteristic, byte[] chunk)
        {
            // The encryption flag is chosen by equality with the operation characteristic; any
            // other characteristic uses the certificate flag. The write is a write-with-response
            // and is waited on until it completes.
            var isOperationEncrypted = characteristic.Equals(_lolaOperation) ? _isOperationEncrypted : _isCertificateEncrypted;
            characteristic.Write(EncryptIfNeeded(characteristic.Uuid, chunk, isOperationEncrypted), writeWithoutResponse: false).Wait();
        }


        /// <summary>
        /// Without encryption the same array is returned unchanged; with it, the encryptor's output
        /// replaces it.
        /// </summary>
        private byte[] EncryptIfNeeded(Uuid uuid, byte[] data, bool shouldEncrypt)
        {
            if (!shouldEncrypt)
            {
                return data;
            }

            return _connectionEncryptor.Encrypt(uuid, data);
        }

        private byte[] DecryptIfNeeded(Uuid uuid, byte[] data, bool shouldDecrypt)
        {
            if (!shouldDecrypt)
            {
                return data;
            }

            return _connectionEncryptor.Decrypt(uuid, data);
        }

        /// <summary>
        /// Takes the smaller of the configured or default limit and the device MTU minus 3, rounds
        /// it down to even, and subtracts the encryption header when encrypted. Example: no limit
        /// set and MTU 185 gives min(509, 182) = 182; MTU 100 gives 97, rounded down to 96.
        /// </summary>
        private int GetMaxChunkSize(bool isOperationEncrypted)
        {
            int payloadSize = Math.Min(
                (MaxPacketSize != -1) ? MaxPacketSize : (AttConsts.MaxMTUSize - AttHeaderSize),
                _device.MtuSize - AttHeaderSize);

            // The chunk size is rounded down to an even number of bytes.
            int maxChunkSize = payloadSize & ~1;
            // The encryptor's header shares the chunk, so the data part shrinks by its size.
            if (isOperationEncrypted)
            {
                maxChunkSize -= _connectionEncryptor.EncryptionHeaderSize;
            }

            return maxChunkSize;
        }

        /// <summary>
        /// Runs for every notification from either characteristic. A notification that fails to
        /// decrypt or parse is logged and never queued, so a waiting reader sees only its timeout.
        /// </summary>
        private void LolaCallback(NotificationReceivedEventArgs e, bool decryptFlag)
        {
            try
            {
                byte[] bytes = e.Data.ToArray();
                if (_logger.IsDebugEnabled)
                {
                    _logger.Debug($"LOLA-Notification received ({bytes.Length}): {bytes.ToHexString()}");
                }

                // The decryption flag was bound when the handler was created: the operation flag
                // for the operation characteristic, the certificate flag for the certificate one.
                var characteristicValue = DecryptIfNeeded(e.Characteristic.Uuid, bytes, decryptFlag);
                Notification notification = Notification.Parse(_logger, characteristicValue);
                _logger.Debug($"LOLA-Notification: {notification}");
                _notificationQueue.Add(notification);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Exception in Notification handler : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the first characteristic with a matching UUID from the discovered list, or
        /// throws through the helper when none matches.
        /// </summary>
        private IBleCharacteristic GetCharacteristic(IBleService service, Uuid uuid, string name)
        {
            IBleCharacteristic characteristic = service.Characteristics.FirstOrDefault(c => c.Uuid == uuid);
            if (characteristic == null)
            {
                _lolaExceptionHelper.LogThrowLolaException(name + " Characteristic not found");
            }

            return characteristic;
        }

        /// <summary>
        /// Builds the text only when debug logging is on, with one tab-indented key: value line per
        /// display property.
        /// </summary>
        private void DumpLolaProtocolInfo(LolaProtocolInfo lolaProtocolInfo)
        {
            if (_logger.IsDebugEnabled)
            {
                var text = string.Join(
                    Environment.NewLine + "\t",
                    lolaProtocolInfo.GetDisplayProperties()
                        .Select(p => p.Key + ": " + p.Value));

                _logger.Debug("LoLA Protocol Info:" + Environment.NewLine + "\t" + text);
            }
        }

        /// <summary>
        /// Also logs one line per memory type, so the memory layout used by GetMemoryInfo is
        /// visible in debug logs.
        /// </summary>
        private void DumpLolaInfo(LolaInfo lolaInfo)
        {
            if (_logger.IsDebugEnabled)
            {
                var text = string.Join(
                    Environment.NewLine + "\t",
                    lolaInfo.GetDisplayProperties()
                        .Select(p => p.Key + ": " + p.Value));

                _logger.Debug("LoLA Info:" + Environment.NewLine + "\t" + text);

                var memoryInfo = new System.Text.StringBuilder();
                foreach(var memoryType in lolaInfo.MemoryTypeInfo)
                {
                    memoryInfo.AppendLine("\t" + memoryType);
                }
                _logger.Debug($"LoLA Memory Info:{Environment.NewLine}{memoryInfo}");
            }
        }

        /// <summary>
        /// A missing entry means not encrypted; only the encrypted global and encrypted special
        /// stream kinds count as encrypted.
        /// </summary>
        private bool GetIsEncrypted(LolaProtocolInfo.LolaLcds lcd)
        {
            var lolaLcd = _lolaProtocolInfo.GetLolaLcd(lcd);
            if (lolaLcd == null)
            {
                return false;
            }

            return lolaLcd == LolaProtocolInfo.LoLaCharacteristicDetails.EncryptedGlobalStream
                 || lolaLcd == LolaProtocolInfo.LoLaCharacteristicDetails.EncryptedSpecialStream;
        }

        /// <summary>
        /// Reads with a blocking wait and never decrypts. Any failure, including a missing
        /// characteristic, is rethrown through the helper as a device ID error.
        /// </summary>
        private byte[] ReadDeviceId(IBleService lolaService)
        {
            _logger.Debug("ReadDeviceId()");
            try
            {
                var characteristic = GetCharacteristic(lolaService, LolaCharacteristics.LolaDeviceIdUuid, "LolaDeviceIdUuid");
                var values = characteristic.Read().Result;

                _logger.Debug($"ReadDeviceId: Device Id read: {values.ToHexString()}");

                return values;
            }
            catch (Exception e)
            {
                _lolaExceptionHelper.LogThrowLolaException(e, "Error reading Device ID");
                return null; // Required by the compiler; LogThrowLolaException is expected to throw.
            }
        }
        #endregion
    }
}
