/*
 * Wraps one communication device and one side as a channel that first identifies the connected
 * platform and then sends every boot, memory, register, hash, connection and GATT call to a
 * strategy chosen for that platform. Detection is lazy: the first strategy lookup runs
 * DetectPlatform, which tries the device's detect-platform strategies in order and then builds a
 * StrategySet through SetPlatform. Most device operations wait on a named mutex derived from the
 * device, so both sides of one device are serialized. Static state shared by all channels holds
 * the cached device list, which Rescan or RefreshAvailableDevices replaces, and the critical locks
 * that block ordinary writes until they are released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.ResourceManaging;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.XPlatform.Logging;
using NLog;
using System.Security.Permissions;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Instances come from the static CreateChannel overloads or the internal constructor. Each one
    /// registers with CommunicationDeviceCache, and Dispose only marks it disposed when that cache
    /// agrees to remove it.
    /// </summary>
    public sealed class Channel : IDisposable
    {
        /// <summary>
        /// Shared by every channel and by the static members; the LogTrace and LogError helpers
        /// prefix their messages with "I " and "E ".
        /// </summary>
        internal static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");
        /// <summary>
        /// Fixed at construction; Dispose unsubscribes from this device's progress events.
        /// </summary>
        private readonly CommunicationDevice device;
        /// <summary>
        /// Every strategy call passes this side, and incoming progress events are filtered by it.
        /// </summary>
        private readonly Side side;
        /// <summary>
        /// Raised only for device progress events whose side matches this channel.
        /// </summary>
        public event EventHandler<ChannelProgressEvent> ChannelProgressEventHandler;
        /// <summary>
        /// Built once in the constructor for this device; InnerDetectPlatform walks it in stored
        /// order, so earlier strategies take precedence.
        /// </summary>
        private readonly ReadOnlyCollection<DetectPlatformStrategy> detectPlatformStrategies;

        /// <summary>
        /// Null until detection succeeds or the setter assigns a value. SetPlatform changes it
        /// together with strategySet; DetectPlatform(true) also clears it before detecting again.
        /// </summary>
        private Platform platform;
        /// <summary>
        /// Rebuilt by SetPlatform whenever the platform changes, and null while no platform is set;
        /// GetStrategySet triggers detection while it is null.
        /// </summary>
        private StrategySet strategySet;
        /// <summary>
        /// Process-wide device list. It stays null until AvailableDevices is first read, and Rescan
        /// and RefreshAvailableDevices do nothing while it is null.
        /// </summary>
        private static ReadOnlyDictionary<string, CommunicationDeviceId> _devices;
        /// <summary>
        /// Maps a channel id to the token handed out by SetCriticalLock. The key is a ChannelId, so
        /// every Channel instance with an equal id sees the same lock. While an entry exists,
        /// SomeoneHasLocked makes ordinary writes, Boot and ExecuteFromAddress throw.
        /// </summary>
        private static readonly ConcurrentDictionary<ChannelId, int> CriticalLocks = new ConcurrentDictionary<ChannelId, int>();

        /// <summary>
        /// This property is used by the <see cref="ResourceManager.WaitOnMutex"/> method.
        /// If set to true, the <see cref="MonoMutex"/> will be used instead of the standard, inter-process safe,
        /// <see cref="System.Threading.Mutex"/>.
        /// This property is useful for test purposes and should not be set to true in a production application.
        /// </summary>
        public static bool DontUseCommonMutex { get; set; }

        /// <summary>
        /// Read by the first AvailableDevices load and by RefreshAvailableDevices. Rescan always
        /// detects with false, and changing the flag does not alter a list that is already cached.
        /// </summary>
        public static bool IncludeCorruptedDevices { get; set; }

        /// <summary>
        /// Steps run in a fixed order: open the device, derive the id, copy the protocol, create
        /// the detection strategies, subscribe to progress events, and finally register with the
        /// cache.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        internal Channel(CommunicationDevice device, Side side)
        {
            // A null device is rejected before anything is opened or registered.
            this.device = device ?? throw new ArgumentNullException("device");
            this.side = side;
            // The device is opened before the id is built, so IsConformant, CommunicationDeviceId
            // and CurrentProtocol are read from an opened device.
            device.Open();
            // Conformant devices are identified by their device id, others only by their name. The
            // resulting ChannelId is the key for critical locks and appears in every trace line.
            ChannelId = device.IsConformant ?
                new ChannelId(device.CommunicationDeviceId, side) : new ChannelId(device.Name, side);
            // A copy of the device's protocol taken at construction; WriteFullFlashPage checks the
            // device's live value, not this copy.
            this.CurrentProtocol = device.CurrentProtocol;
            this.detectPlatformStrategies = CommunicationReflector.Instance.CreateDetectPlatformStrategies(this.device);
            // Dispose removes this subscription, but only when the cache releases the channel.
            device.CommunicationDeviceEventHandler += device_CommunicationDeviceEventsHandler;
            // Registration comes last, after the channel is fully set up; Dispose pairs it with
            // RemoveChannelFromCache.
            CommunicationDeviceCache.RegisterChannelToDevice(this);
        }

        private void device_CommunicationDeviceEventsHandler(object sender, CommunicationDeviceProgressEvent e)
        {
            // The device reports progress for every side. Only events for this side are forwarded.
            if (e.Side == this.side)
            {
                // Each event is wrapped again with this channel's id, so subscribers to several
                // channels can tell them apart.
                ChannelProgressEventHandler?.Invoke(this, new ChannelProgressEvent(e.Percentage, this.ChannelId, e.WhatAmIDoing));
            }
        }

        #region Methods

        /// <summary>
        /// Set only in Dispose, under the shared dispose lock, and never reset. Most operations
        /// check it through Validator.ValidateNotDisposed.
        /// </summary>
        internal bool Disposed { get; private set; }

        public CommunicationDevice Device
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// The getter detects lazily and either returns a non-null platform or lets
        /// InnerDetectPlatform throw UnknownPlatformException. The setter goes through SetPlatform:
        /// assigning an equal platform changes nothing, while assigning null also clears the
        /// strategy set and forces detection on the next strategy lookup.
        /// </summary>
        public Platform Platform
        {
            get
            {
                // The disposed check runs before detection, so a disposed channel throws here
                // instead of reaching the device.
                Validator.ValidateNotDisposed(Disposed);

                if (platform == null)
                {
                    InnerDetectPlatform();
                }

                return platform;
            }
            set
            {
                // The platform and its strategy set are swapped while holding the device mutex
                // that operations hold while they use the strategy set.
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    Validator.ValidateNotDisposed(Disposed);
                    SetPlatform(value);
                }
            }
        }
        /// <summary>
        /// Raised from SetPlatform after platform and strategySet are both updated; its argument
        /// carries the new platform, which may be null.
        /// </summary>
        public event EventHandler<PlatformChangedEventArgs> PlatformChanged;

        /// <summary>
        /// Detects devices once and caches the result. Later reads return the same dictionary until
        /// Rescan or RefreshAvailableDevices replaces it.
        /// </summary>
        public static ReadOnlyDictionary<string, CommunicationDeviceId> AvailableDevices
        {
            get
            {
                try
                {
                    // If detection throws, _devices stays null, so the next read tries again after
                    // the error is logged.
                    if (_devices == null)
                    {
                        _devices = new ReadOnlyDictionary<string, CommunicationDeviceId>(
                            CommunicationReflector.Instance.DetectDevices(IncludeCorruptedDevices));
                    }

                    return _devices;
                }
                catch (Exception ex)
                {
                    // Logs and rethrows so callers still see the original exception.
                    LogError(ex, "AvailableDevices error: {0}", ex.Message);
                    throw;
                }
            }
        }

        /// <summary>
        /// Compares a fresh scan with the cached list and publishes the differences. Example:
        /// cached values {A, B} and new values {B, C} raise Arrival for C, then Removal for A
        /// (which is also dropped from the device cache), and the cache becomes {B, C}. Except
        /// compares the ids with their default equality.
        /// </summary>
        public static void Rescan()
        {
            // We can only rer-scan, if the device has already been scanned once.
            if (_devices == null)
            {
                return;
            }

            // If detection or an event handler throws, the cached list is left as it was and the
            // exception is logged and rethrown, so events already published may be raised again by
            // the next Rescan.
            try
            {
                // Always detects with corrupted devices excluded, whatever IncludeCorruptedDevices
                // says.
                var newDeviceViews = CommunicationReflector.Instance.DetectDevices(false);

                // If the device was arrived then publish arrival
                foreach (var newDevice in newDeviceViews.Values.Except(_devices.Values))
                {
                    // Arrivals are all published before any removal.
                    CommunicationDevice.OnCommunicationDeviceScanEvent(nameof(Channel),
                            new CommunicationDeviceScanEvent(newDevice, CommunicationDeviceScanResult.Arrival));

                }
                // If the device was removed then publish removal also
                // Find the devices, which where "removed" then create new CommunicationDeviceScanEventArgs
                foreach (var removedDevice in _devices.Values.Except(newDeviceViews.Values))
                {
                    CommunicationDevice.OnCommunicationDeviceScanEvent(nameof(Channel),
                        new CommunicationDeviceScanEvent(removedDevice, CommunicationDeviceScanResult.Removal));
                    // Removed ids are evicted from the device cache right after their removal
                    // event.
                    CommunicationDeviceCache.RemoveCommunicationDeviceIdFromCache(removedDevice);
                }

                // The scan result is copied into a new Dictionary before it is wrapped, so the
                // cached view does not share the dictionary returned by DetectDevices.
                _devices = new ReadOnlyDictionary<string, CommunicationDeviceId>(new Dictionary<string, CommunicationDeviceId>(newDeviceViews));
            }
            catch (Exception ex)
            {
                LogError(ex, "Rescan error: {0}", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Unlike Rescan, this closes every cached device and evicts it from the device cache, then
        /// detects again from scratch with IncludeCorruptedDevices. It publishes no arrival or
        /// removal events.
        /// </summary>
        public static void RefreshAvailableDevices()
        {
            // Devices has not been detected yet. There is nothing to refresh...
            if (_devices == null)
            {
                return;
            }

            // Only a failure in the final detection reaches the outer catch; in that case _devices
            // keeps the previous list.
            try
            {
                // We cannot use the .ForEach() extension method here,
                // because .ForEach() does not support catching exceptions
                foreach (var communicationDeviceId in AvailableDevices.Values)
                {
                    try
                    {
                        // Each device is created and closed on its own. A failure is swallowed so
                        // the remaining devices are still closed and evicted.
                        communicationDeviceId.CreateDevice().Close();
                    }
                    catch
                    {
                        // Intentionally left blank
                        // Just try to close as many devices as possible,
                        // so other applications can later detect the devices.
                    }

                    try
                    {
                        // Eviction failures are ignored as well, so one bad entry cannot stop the
                        // loop.
                        CommunicationDeviceCache.RemoveCommunicationDeviceIdFromCache(communicationDeviceId);
                    }
                    catch
                    {
                        // Intentionally left blank
                    }
                }

                // The new list replaces the old one only after every cached device has been
                // handled.
                _devices = new ReadOnlyDictionary<string, CommunicationDeviceId>(
                    CommunicationReflector.Instance.DetectDevices(IncludeCorruptedDevices));
            }
            catch (Exception ex)
            {
                LogError(ex, "RefreshAvailableDevices error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Creates a channel to be used for communication with a RE platform
        /// </summary>
        /// <param name="channelId">
        /// {<see cref="ChannelId"/>} The id of the channel to be created.
        /// </param>
        /// <returns>
        /// The created channel or null, if no communication device was found.
        /// The created channel should be disposed after use
        /// </returns> 
        public static Channel CreateChannel(ChannelId channelId)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1}:> channelId: {2}", nameof(Channel), nameof(CreateChannel), channelId));
            }

            try
            {
                // The reflector builds the channel; this method only adds the entry and exit
                // traces and logs any failure before rethrowing it.
                var result = CommunicationReflector.Instance.CreateChannel(channelId);
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1}:< Channel={2}", nameof(Channel), nameof(CreateChannel), result));
                }
                return result;
            }
            catch (Exception ex)
            {
                LogError(ex, "CreateChannel error: {0}", ex.Message);
                throw;
            }

        }

        /// <summary>
        /// Conformant devices go through the id-based path, so the reflector decides how the
        /// channel is built. Non-conformant devices, which only have a name, get a channel built
        /// directly on the given device object.
        /// </summary>
        public static Channel CreateChannel(CommunicationDevice device, Side side)
        {
            try
            {
                // The constructor on the non-conformant branch opens the device and registers the
                // channel with the cache.
                return device.IsConformant ?
                    CreateChannel(new ChannelId(device.CommunicationDeviceId, side)) :
                    new Channel(device, side);
            }
            catch (Exception ex)
            {
                LogError(ex, "CreateChannel error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Only builds a name-based ChannelId; lookup, tracing and error logging happen in
        /// CreateChannel(ChannelId).
        /// </summary>
        public static Channel CreateChannel(string deviceName, Side side)
        {
            return CreateChannel(new ChannelId(deviceName, side));
        }

        /// <summary>
        /// Only builds an id-based ChannelId and delegates to CreateChannel(ChannelId).
        /// </summary>
        public static Channel CreateChannel(CommunicationDeviceId deviceId, Side side)
        {
            return CreateChannel(new ChannelId(deviceId, side));
        }

        #region Linux specific methods

        /// <summary>
        /// Attempts to set an exlusive lock on the Device.
        /// All write-operations will fail with try exception 'Channel has been locked'
        /// until the method is called again with setLock parameter set to 'false'
        /// </summary>
        /// <param name="channelId">{<see cref="ChannelId"/>} The channel Id of the the device to lock on or unlock</param>
        /// <param name="setLock">{<see cref="Boolean"/>} On true the device will be locked. On false the device will be unlocked</param>
        /// <returns>{<see cref="int"/>} fittingId generated on locking, null on release lock.</returns>
        public static int? SetCriticalLock(ChannelId channelId, bool setLock)
        {
            // Locking returns the token that WriteCritical must present. Unlocking takes no token
            // and always returns null, even when there was no lock.
            if (setLock)
            {
                return SetCriticalLock(channelId);
            }

            ReleaseCriticalLock(channelId);
            return null;
        }

        /// <summary>
        /// Throws CommunicationException when the id is already locked, so a second caller cannot
        /// take over the lock or learn the existing token.
        /// </summary>
        internal static int SetCriticalLock(ChannelId channelId)
        {
            try
            {
                // Random.Next returns a non-negative int below int.MaxValue. WriteCritical only
                // compares the token by value.
                var token = new Random().Next();
                // TryAdd is atomic on the concurrent dictionary, so of two threads locking the
                // same id, one succeeds and the other gets the exception.
                if (!CriticalLocks.TryAdd(channelId, token))
                {
                    throw new CommunicationException("A critical lock was already acquired.");
                }
                return token;
            }
            catch (Exception ex)
            {
                LogError(ex, "SetCriticalLock error: " + ex.Message);
                throw;
            }
        }
        
        /// <summary>
        /// Removal needs only the ChannelId, not the token. A missing lock only produces a warning.
        /// </summary>
        internal static void ReleaseCriticalLock(ChannelId channelId)
        {
            // Returns silently when an entry was actually removed.
            if (CriticalLocks.TryRemove(channelId, out _))
                return;

            Logger.Warn("Tried to release lock, but there was no lock to release");
        }
        #endregion

        /// <summary>
        /// Sends a ping to the device.
        /// </summary>
        /// <returns>true if the device was ping.</returns>
        [Obsolete]
        public bool Ping()
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(Ping) + " " + ToShortString() + ":>");
            }

            // Wireless devices report success without any device traffic.
            if (device.IsWireless)
                return true;

            // Goes straight to the device, without the device mutex or a disposed check.
            var result = device.Ping();

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ping={3}", nameof(Channel), nameof(Ping), ToShortString(), result));
            }

            return result;
        }

        /// <summary>
        /// Boots the device to the requested
        /// </summary>
        /// <param name="bootType"></param>
        /// <exception cref="UnknownPlatformException">Thrown if the platform could not be identified.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Boot(BootType bootType)
        {
            // The flow is: critical-lock check, device mutex, disposed check, strategy lookup,
            // before-boot notification, the boot itself, recording or clearing boot state, and
            // then the after-boot notification.
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> bootType: {3}", nameof(Channel), nameof(Boot), ToShortString(), bootType));
            }

            // The critical lock is checked before the mutex and before any platform detection, so
            // a locked channel fails fast without touching the device. This exception is thrown
            // outside the try, so it is not logged here.
            if (SomeoneHasLocked())
            {
                throw new CommunicationException("Channel has been locked");
            }

            if (Logger.IsInfoEnabled)
            {
                Logger.Info(string.Format(@"I Boot({0})", bootType));
            }

            try
            {
                // Everything from the strategy lookup to the after-boot notification runs under
                // the device mutex.
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    Validator.ValidateNotDisposed(Disposed);

                    // Getting the strategy set may run a full platform detection first, which can
                    // throw UnknownPlatformException.
                    var bootStrategy = GetStrategySet().GetStrategy<BootStrategy>();
                    var bootFailed = false;

                    // Reading Platform may itself run detection if the platform is still null.
                    if (Platform == null)
                    {
                        throw new UnknownPlatformException(side, Resources.UnknownPlatform);
                    }

                    // Subscribers to the platform's boot hooks get the before-notification even if
                    // the boot then fails.
                    Platform.RaiseBeforeBoot(bootType);
                    try
                    {
                        bootStrategy.Boot(side, bootType);
                        // Boot state is recorded per device id and side only after the strategy
                        // returns normally.
                        BootStateInformation.SetBootState(BootStateInformation.GetIdentifier(Device.CommunicationDeviceId, Side), bootType);
                    }
                    catch
                    {
                        // On failure the recorded state is cleared rather than left as it was.
                        // bootFailed is set before the finally block runs, and the original
                        // exception keeps propagating.
                        BootStateInformation.Clear(BootStateInformation.GetIdentifier(Device.CommunicationDeviceId, Side));
                        bootFailed = true;
                        throw;
                    }
                    finally
                    {
                        // We need to save the DockedMode state. Therefor the PostBoot is not invoked here. 
                        if (bootType != BootType.DspRunningNotInHostModeAsync)
                        {
                            // Every other boot type always gets the after-notification, with
                            // bootFailed true when the boot threw.
                            Platform.RaiseAfterBoot(bootType, bootFailed, side);
                        }

                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace(string.Format("{0}.{1} {2}:< ({3}ms) bootFailed: {4}", nameof(Channel), nameof(Boot), ToShortString(), timer.ElapsedMilliseconds, bootFailed));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Everything after the lock check, including UnknownPlatformException, is logged
                // once here and rethrown.
                LogError(ex, "Boot error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Comes from the platform's boot strategy without taking the device mutex; reading it can
        /// trigger platform detection.
        /// </summary>
        public IReadOnlyCollection<BootType> SupportedBootTypes
        {
            get { return GetStrategySet().GetStrategy<BootStrategy>().SupportedBootTypes; }
        }

        /// <summary>
        /// Checks that the specified communication device is operational, by trying to read /write to the NVRAM.
        /// If this is successfull the connection is alive
        /// </summary>
        /// <returns>true either if bootmode is undetermined and the part on the specified side has a connection or if the bootmode is AP</returns>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public bool CheckConnection()
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(CheckConnection) + " " + ToShortString() + ":>");
            }

            // Disposal is checked before the mutex wait, so a disposed channel throws without
            // blocking.
            Validator.ValidateNotDisposed(Disposed);

            try
            {
                // Hmm, ugly. We need cross process blocking (for SCCPlugins). No other way.
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // The result is whatever the platform's connection strategy reports for this
                    // side.
                    var result = GetStrategySet().GetStrategy<ConnectionStrategy>().CheckConnection(side);

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) connected={4}", nameof(Channel), nameof(CheckConnection), ToShortString(), timer.ElapsedMilliseconds, result));
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CheckConnection error: {0}", ex.Message);
                throw;                
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public DetectedMode GetDeviceMode()
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(GetDeviceMode) + " " + ToShortString() + ":>");
            }

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // Mode detection belongs to the boot strategy, the same strategy Boot uses.
                    var deviceMode = GetStrategySet().GetStrategy<BootStrategy>().DetectDeviceMode(side);

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("{0}.{1} {2}:< deviceMode={3}", nameof(Channel), nameof(GetDeviceMode), ToShortString(), deviceMode));
                    }

                    return deviceMode;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "GetDeviceMode error: " + ex.Message);
                throw;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public bool CheckHash(string memorySpace)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(CheckHash) + " " + ToShortString() + ":> memorySpace: " + memorySpace);
            }

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // The hash strategy is looked up by memory space name in the strategy set and
                    // then asked for this side.
                    var result = GetStrategySet().GetCheckHashStrategy(memorySpace).CheckHash(side);

                    if (Logger.IsTraceEnabled)
                    {
                        Logger.Trace(string.Format("{0}.{1} {2}:< goodHash={3}", nameof(Channel), nameof(CheckHash), ToShortString(), result));
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "CheckHash error: {0}", ex.Message);
                throw;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void ExecuteFromAddress(int address)
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}: Address: {3}", nameof(Channel), nameof(ExecuteFromAddress), ToShortString(), address));
            }

            // Negative addresses are rejected before the lock and disposal checks; address 0 is
            // allowed.
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), address, Resources.NonNegativeNumberRequired);
            }

            // Starting execution is blocked while a critical lock exists, just like writes.
            if (SomeoneHasLocked())
            {
                throw new CommunicationException("Channel has been locked.");
            }

            Validator.ValidateNotDisposed(Disposed);
            
            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    GetStrategySet().GetStrategy<ExecuteFromAddressStrategy>().ExecuteFromAddress(Side, address);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "ExecuteFromAddress error: {0}", ex.Message);
                throw;
            }
        }

        #region Read methods

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] byte[] array)
        {
            // The whole-array overloads write no trace and pass count = array.Length. An empty
            // array fails the count check in ReadMemorySpace, and a null array fails as soon as
            // Length is read.
            ReadMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] byte[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                // The entry trace prints the buffer's contents before the read overwrites them.
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Read), ToShortString(), memorySpace, address, array.ToHexStringSafe(), offset, count));
            }

            // The array is filled in place; offset and count pick the slice. For example, offset 2
            // and count 4 fill elements 2 to 5.
            ReadMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Read), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] short[] array)
        {
            // Same pattern as the byte overload: no tracing, and the whole array is read.
            ReadMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] short[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Read), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            ReadMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Read), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] int[] array)
        {
            // Whole-array 32-bit read; the element type selects MemorySpaceStrategy<int>.
            ReadMemorySpace(memorySpace, address, array, 0, array.Length); 
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] int[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Read), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            ReadMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Read), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] long[] array)
        {
            // Whole-array 64-bit read; the element type selects MemorySpaceStrategy<long>.
            ReadMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Read(string memorySpace, int address, [In, Out] long[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Read), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            ReadMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Read), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Common path for all array reads: argument checks, disposal check, then the typed memory
        /// strategy under the device mutex. Critical locks do not block reads.
        /// </summary>
        private void ReadMemorySpace<T>(string memorySpace, int address, [In, Out] T[] array, int offset, int count) where T : struct
        {
            // count must be at least 1 and offset at least 0. Each ArgumentException carries the
            // parameter name as its message.
            if (count <= 0)
            {
                throw new ArgumentException(nameof(count));
            }

            if (offset < 0)
            {
                throw new ArgumentException(nameof(offset));
            }

            // Checking the slice against the array length is left to Validator.ValidateArray.
            Validator.ValidateSpaceAndAddress(memorySpace, nameof(memorySpace), address);
            Validator.ValidateArray(array, offset, count);

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // The strategy is looked up by memory space name and typed by element, so an
                    // int[] read asks for MemorySpaceStrategy<int>.
                    GetStrategySet().GetMemorySpaceStrategy<MemorySpaceStrategy<T>>(memorySpace).Read(Side, address, array, offset, count);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Read error: {0}", ex.Message);
                throw;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public byte Read8(string registerSpace, int address)
        {
            // Unlike the wider overloads, the exit trace is written in a finally block, so it
            // appears even when the read throws, and the value read is not logged.
            var timer = Stopwatch.StartNew();
            try
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}", nameof(Channel), nameof(Read8), ToShortString(), registerSpace, address));
                }

                var value = ReadRegisterSpace<byte>(registerSpace, address);

                return value;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Read8), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public short Read16(string registerSpace, int address)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}", nameof(Channel), nameof(Read16), ToShortString(), registerSpace, address));
            }

            // On an exception no exit trace is written; the error is logged inside
            // ReadRegisterSpace.
            var value = ReadRegisterSpace<short>(registerSpace, address);
            
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) value={4}", nameof(Channel), nameof(Read16), ToShortString(), timer.ElapsedMilliseconds, value));
            }

            return value;
        }  

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public int Read32(string registerSpace, int address)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}", nameof(Channel), nameof(Read32), ToShortString(), registerSpace, address));
            }

            var value = ReadRegisterSpace<int>(registerSpace, address);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) value={4}", nameof(Channel), nameof(Read32), ToShortString(), timer.ElapsedMilliseconds, value));
            }

            return value;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public long Read64(string registerSpace, int address)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}", nameof(Channel), nameof(Read64),ToShortString(), registerSpace, address));
            }

            var value = ReadRegisterSpace<long>(registerSpace, address);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) value={4}", nameof(Channel), nameof(Read64), ToShortString(), timer.ElapsedMilliseconds, value));
            }

            return value;
        }

        /// <summary>
        /// Single-value counterpart of ReadMemorySpace. It validates the space and address, checks
        /// disposal, then reads through RegisterSpaceStrategy&lt;T&gt; under the device mutex.
        /// Critical locks do not apply to reads.
        /// </summary>
        private T ReadRegisterSpace<T>(string registerSpace, int address) where T : struct
        {
            Validator.ValidateSpaceAndAddress(registerSpace, nameof(registerSpace), address);

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // The return happens inside the using block, so the mutex is released after
                    // the value is read.
                    return GetStrategySet().GetRegisterSpaceStrategy<RegisterSpaceStrategy<T>>(registerSpace).Read(side,address);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Read error: {0}", ex.Message);
                throw;
            }
        }
        
        #endregion

        #region Write methods

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, byte[] array)
        {
            // No tracing; count is the full array length, so empty arrays are rejected.
            WriteMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, byte[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}", 
                    nameof(Channel), nameof(Write), ToShortString(), memorySpace, address, array.ToHexStringSafe(), offset, count));
            }

            // The entry trace logs the data about to be written, in hex.
            WriteMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, short[] array)
        {
            WriteMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, short[] array, int offset, int count)
        {
            // This overload checks count and offset itself and then writes through
            // InnerWrite16Bit, the path it shares with WriteCritical. The lock and disposal checks
            // end up the same as in WriteMemorySpace.
            if (count <= 0)
            {
                throw new ArgumentException(nameof(count));
            }

            if (offset < 0)
            {
                throw new ArgumentException(nameof(offset));
            }

            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Write), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            Validator.ValidateSpaceAndAddress(memorySpace, nameof(memorySpace), address);
            Validator.ValidateArray(array, offset, count);

            // Any critical lock on this id blocks this plain write; only WriteCritical with the
            // matching token may write while the lock is held.
            if (SomeoneHasLocked())
            {
                throw new CommunicationException("Channel has been locked for writing");
            }

            // InnerWrite16Bit performs the disposal check and the mutex wait.
            InnerWrite16Bit(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Writes a whole 16-bit array, but only while a critical lock is held for this channel's
        /// id and only with the token SetCriticalLock returned. Example: if SetCriticalLock
        /// returned 7051, passing 7051 writes, any other value throws "Illegal token", and with no
        /// lock the call throws "Lock has not been acquired."
        /// </summary>
        public void WriteCritical(string memorySpace, int address, short[] array, int token)
        {
            // Rejected explicitly because array.Length is used below.
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, token: {6}",
                    nameof(Channel), nameof(WriteCritical), ToShortString(), memorySpace, address, array.ToArrayString(), token));
            }

            try
            {
                Validator.ValidateSpaceAndAddress(memorySpace, nameof(memorySpace), address);
                Validator.ValidateArray(array, 0, array.Length);
                
                // Both lock checks run after argument validation, so a bad space or address is
                // reported before a missing lock.
                if (!CriticalLocks.ContainsKey(ChannelId))
                {
                    throw new CommunicationException("Lock has not been acquired.");
                }

                // The token is compared by value with the one stored for this ChannelId.
                if (CriticalLocks[ChannelId] != token)
                {
                    throw new CommunicationException("Illegal token");
                }

                // Skips SomeoneHasLocked, which would otherwise reject the write because the
                // caller's own lock is present.
                InnerWrite16Bit(memorySpace, address, array, 0, array.Length);
            }
            finally
            {
                // The exit trace sits in finally, so it is logged even when the lock or token
                // check throws.
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteCritical), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, int[] array)
        {
            WriteMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, int[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Write), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            WriteMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, long[] array)
        {
            WriteMemorySpace(memorySpace, address, array, 0, array.Length);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string memorySpace, int address, long[] array, int offset, int count)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> memorySpace: {3}, address: {4}, array: {5}, offset: {6}, count: {7}",
                    nameof(Channel), nameof(Write), ToShortString(), memorySpace, address, array.ToArrayString(), offset, count));
            }

            WriteMemorySpace(memorySpace, address, array, offset, count);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }       
         
        /// <summary>
        /// Shared by every array write except the short offset overload. The order is: count and
        /// offset checks, space and array validation, critical-lock check, disposal check, then the
        /// typed memory strategy under the device mutex. Argument errors therefore show up before
        /// lock errors.
        /// </summary>
        private void WriteMemorySpace<T>(string memorySpace, int address, T[] array, int offset, int count) where T : struct
        {
            if (count <= 0)
            {
                throw new ArgumentException(nameof(count));
            }

            if (offset < 0)
            {
                throw new ArgumentException(nameof(offset));
            }

            Validator.ValidateSpaceAndAddress(memorySpace, nameof(memorySpace), address);
            Validator.ValidateArray(array,offset,count);

            // Blocked whenever any caller holds a critical lock for an equal ChannelId.
            if (SomeoneHasLocked())
            {
                throw new CommunicationException("Channel has been locked for writing");
            }

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    // The element type picks the strategy, for example MemorySpaceStrategy<long>
                    // for a long[] write.
                    GetStrategySet().GetMemorySpaceStrategy<MemorySpaceStrategy<T>>(memorySpace).Write(Side, address, array, offset, count);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Write error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Register writes take one value instead of an array. The value's static type (byte,
        /// short, int or long) picks RegisterSpaceStrategy&lt;T&gt;, so an unsuffixed literal such
        /// as 5 resolves to the int overload.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string registerSpace, int address, byte value)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}, value: {5}",
                    nameof(Channel), nameof(Write), ToShortString(), registerSpace, address, value));
            }

            WriteRegisterSpace(registerSpace, address, value);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string registerSpace, int address, short value)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}, value: {5}",
                    nameof(Channel), nameof(Write), ToShortString(), registerSpace, address, value));
            }

            WriteRegisterSpace(registerSpace, address, value);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string registerSpace, int address, int value)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}, value: {5}",
                    nameof(Channel), nameof(Write), ToShortString(), registerSpace, address, value));
            }

            WriteRegisterSpace(registerSpace, address, value);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public void Write(string registerSpace, int address, long value)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> registerSpace: {3}, address: {4}, value: {5}",
                    nameof(Channel), nameof(Write), ToShortString(), registerSpace, address, value));
            }

            WriteRegisterSpace(registerSpace, address, value);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(Write), ToShortString(), timer.ElapsedMilliseconds));
            }
        } 

        /// <summary>
        /// Same rules as WriteMemorySpace, applied to one value: the space and address are
        /// validated, critical locks block the write, disposal is checked, and the typed register
        /// strategy writes under the device mutex.
        /// </summary>
        private void WriteRegisterSpace<T>(string registerSpace, int address, T value) where T : struct
        {
            Validator.ValidateSpaceAndAddress(registerSpace, nameof(registerSpace), address);

            // The lock check comes after validation and before the disposal check.
            if (SomeoneHasLocked())
            {
                throw new CommunicationException("Channel is locked for writing");
            }

            Validator.ValidateNotDisposed(Disposed);

            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    GetStrategySet().GetRegisterSpaceStrategy<RegisterSpaceStrategy<T>>(registerSpace).Write(side,address, value);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Write error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Writes one whole flash page into the "Nvram" memory space through the paged 8-bit
        /// strategy. Callers need an even address, an even byte count and an I2C or Ble device.
        /// </summary>
        public void WriteFullFlashPage(int address, byte[] data)
        {
            // The negative check runs first, so the odd test below only sees values of 0 or more,
            // where address % 2 is 0 or 1.
            if (address < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(address), address, Resources.NonNegativeNumberRequired);
            }

            // For example, 0x20 passes and 0x21 is rejected.
            if (address % 2 == 1)
            {
                throw new ArgumentException("Address must be even.");
            }

            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // For example, 16 bytes pass and 15 bytes are rejected.
            if (data.Length % 2 == 1)
            {
                throw new ArgumentException("Can only write an even number of bytes.");
            }

            // This method only supports I2C and BLE.
            if (!this.device.CurrentProtocol.HasFlag(Protocols.I2C) && !this.device.CurrentProtocol.HasFlag(Protocols.Ble))
            {
                // Reached only when neither flag is set; a device reporting several protocols
                // passes as long as I2C or Ble is among them. The check reads the device's live
                // protocol.
                throw new NotSupportedException("This operation is only supported for I2C and BLE based communication devices.");
            }

            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> address: {3}, data: {4}", nameof(Channel), nameof(WriteFullFlashPage),ToShortString(),address, data.ToHexStringSafe()));
            }

            try
            {
                try
                {
                    // Any failure in this block, whether from the mutex wait, the strategy lookup
                    // or the page write itself, is turned into NotSupportedException.
                    using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                    {
                        GetStrategySet().GetMemorySpaceStrategy<PagedMemorySpace8Strategy>("Nvram")
                            .WriteFullPage(side, address, data);
                    }
                }
                catch (Exception)
                {
                    // The new exception has no inner exception, so the original cause appears only
                    // in logs written elsewhere.
                    throw new NotSupportedException("The platform does not support this operation. Use the normal Nvram write method instead.");
                }
            }
            catch (Exception ex)
            {
                // The outer catch logs the converted exception once before rethrowing it.
                LogError(ex, "WriteFullFlashPage error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteFullFlashPage), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        #endregion

        /// <summary>
        /// the platform is created for the specified Channel
        /// </summary>
        /// <returns>the <see cref="Platform"/></returns>
        public Platform DetectPlatform()
        {
            // The default is a full detection, which always rebuilds the strategy set and raises
            // PlatformChanged.
            return DetectPlatform(true);
        }

        /// <summary>
        /// the platform is created for the specified Channel
        /// </summary>
        /// <param name="full">Is to use full detect</param>
        /// <returns>the <see cref="Platform"/></returns>
        public Platform DetectPlatform(bool full)
        {
            // Both modes run every detection strategy again; full only decides whether the old
            // platform is forgotten first. With full false, finding the same platform leaves the
            // strategy set as it is and raises no event. With full true, the platform is null when
            // SetPlatform runs, so the result always counts as a change.
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> full: {3}", nameof(Channel), nameof(DetectPlatform), ToShortString(), full));
            }
            
            try
            {
                // The only time we actually want to throw away any cached results, is if we
                // manually wants to run full detection.
                if (full)
                {
                    // Clearing the platform makes SetPlatform's equality test fail even for an
                    // identical result.
                    platform = null;
                }

                InnerDetectPlatform();

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) platform={4}", nameof(Channel), nameof(DetectPlatform), ToShortString(), timer.ElapsedMilliseconds, platform));
                }

                return platform;
            }
            catch (Exception ex)
            {
                LogError(ex, "DetectPlatform error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Assigned once in the constructor.
        /// </summary>
        public ChannelId ChannelId { get; private set; }

        public Side Side
        {
            get
            {
                return side;
            }
        }

        /// <summary>
        /// Copied from the device at construction; internal code may update it later.
        /// </summary>
        public Protocols CurrentProtocol { get; internal set; }

        /// <summary>
        /// Removal from CommunicationDeviceCache decides whether this call really disposes. When
        /// removal returns false, the channel stays subscribed and usable, and only a trace is
        /// written.
        /// </summary>
        public void Dispose()
        {
            // The lock object is static, so Dispose calls on all channels run one at a time, and a
            // repeated Dispose after a successful one does nothing.
            lock (_disposelock)
            {
                if (this.Disposed == false)
                {
                    // Unsubscribing and setting Disposed happen only after the cache has let go of
                    // the channel.
                    if (CommunicationDeviceCache.RemoveChannelFromCache(this))
                    {
                        device.CommunicationDeviceEventHandler -= device_CommunicationDeviceEventsHandler;
                        this.Disposed = true;

                        if (Logger.IsTraceEnabled)
                        {
                            Logger.Trace("[Channel] Channel disposed (" + ToShortString() + ")");
                        }
                    }
                    else if (Logger.IsTraceEnabled)
                    {
                        // The reference count shown comes from the cache after the failed removal.
                        Logger.Trace($"[Channel] Skipping Dispose on {this} as it is referenced by multiple instances (count={CommunicationDeviceCache.ReferenceCountFromChannel(this)})");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same value as IsDirectMemoryAccessGranted.
        /// </summary>
        public bool CanUseDirectMemoryAccess
        {
            get
            {
                return IsDirectMemoryAccessGranted;
            }
        }

        /// <summary>
        /// Asks the device for this side each time it is read; nothing is cached.
        /// </summary>
        public bool IsDirectMemoryAccessGranted
        {
            get { return Device.IsDirectMemoryAccessGranted(this.Side); }
        }

        #endregion

        #region Private helper methods

        /// <summary>
        /// Static, and therefore shared by Dispose on every channel.
        /// </summary>
        private static readonly object _disposelock = new object();

        /// <summary>
        /// True whenever any caller holds a critical lock for an equal ChannelId, the calling
        /// code's own lock included. Read paths never check it.
        /// </summary>
        private bool SomeoneHasLocked()
        {
            return CriticalLocks.ContainsKey(ChannelId);
        }

        /// <summary>
        /// Performs no argument or lock checks, so callers must validate and settle locking first.
        /// It checks disposal and writes through MemorySpaceStrategy&lt;short&gt; under the device
        /// mutex.
        /// </summary>
        private void InnerWrite16Bit(string memorySpace, int address, short[] array, int offset, int count)
        {
            Validator.ValidateNotDisposed(Disposed);
            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    GetStrategySet().GetMemorySpaceStrategy<MemorySpaceStrategy<short>>(memorySpace).Write(Side, address, array, offset, count);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "Write error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Runs the detection strategies under the device mutex and installs the first platform a
        /// strategy settles on. It throws UnknownPlatformException when none does, attaching the
        /// last strategy failure when there was one.
        /// </summary>
        private void InnerDetectPlatform()
        {
            // Holds the most recent strategy failure so it can become the inner exception below.
            Exception exThrow = null;
            try
            {
                using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(Device)))
                {
                    Platform detectedPlatform = null;
                    
                    // Strategies run in the order CreateDetectPlatformStrategies returned them.
                    foreach (var detectionStrategy in detectPlatformStrategies)
                    {
                        try
                        {
                            LogTrace(@"Detection using {0} on side: {1}", detectionStrategy.GetType(), Side);
                            var result = detectionStrategy.DetectPlatform(side);
                            
                            // A strategy ends the search by returning ContinueDetection false. Its
                            // Platform is taken as it is, and a null there leads to
                            // UnknownPlatformException below.
                            if (!result.ContinueDetection)
                            {
                                detectedPlatform = result.Platform;
                                break;
                            }
                        }
                        catch (Exception exDetection)
                        {
                            // A throwing strategy does not end the search: later strategies still
                            // run, and a later failure replaces this one as the remembered
                            // exception.
                            exThrow = exDetection;
                            LogTrace(exDetection, @"Detection using {0} threw error:{1} on side: {2}",
                                detectionStrategy.GetType(), exDetection.WalkInner(),Side);
                        }
                    }

                    // Example: strategy A throws, B asks to continue, and C stops with platform P,
                    // so P is installed and A's error is dropped. Without C, A's exception becomes
                    // the inner exception.
                    if (detectedPlatform == null)
                    {
                        if (exThrow != null)
                            throw new UnknownPlatformException(side, Resources.UnknownPlatform , exThrow);
                        throw new UnknownPlatformException(side, Resources.UnknownPlatform );
                    }

                    // SetPlatform runs before the device mutex is released.
                    SetPlatform(detectedPlatform);
                }
            }
            catch (Exception ex)
            {
                LogError(ex, @"DetectPlatform error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Every strategy-based operation comes through here. When no set exists it runs a full
        /// DetectPlatform, which either fills strategySet through SetPlatform or throws.
        /// </summary>
        private StrategySet GetStrategySet()
        {
            if (strategySet == null)
            {
                DetectPlatform();
            }
            return strategySet;
        }

        private void OnPlatformChanged(PlatformChangedEventArgs e)
        {
            PlatformChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Uses the static Equals, so null replacing null is no change and any non-null value
        /// replacing null is a change. On a change, the platform and its strategy set are replaced
        /// together and PlatformChanged fires; otherwise nothing happens.
        /// </summary>
        private void SetPlatform(Platform newPlatform)
        {
            try
            {
                // An equal platform keeps the existing strategy set and raises no event.
                if (!Equals(platform, newPlatform))
                {
                    platform = newPlatform;
                    // A null platform leaves no strategy set, which forces detection on the next
                    // GetStrategySet call.
                    strategySet = newPlatform != null ? CommunicationReflector.Instance.CreateStrategySet(device, newPlatform) : null;

                    OnPlatformChanged(new PlatformChangedEventArgs(platform));
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "SetPlatform error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// This and the network helpers below call the platform strategy directly for this side,
        /// without the device mutex that memory and register operations take.
        /// </summary>
        internal Pair<FittingNetworkNode, IProductIdentifier> DetectFittingNetworkNode(bool preserveStateDuringWiredDetection)
        {
            return GetStrategySet().GetStrategy<FittingNodeDetectionStrategy>().GetDetectedNode(Side, preserveStateDuringWiredDetection);
        }
        
        internal HiCommandingServiceStrategy GetHiCommandingServiceStrategy()
        {
            return GetStrategySet().GetStrategy<HiCommandingServiceStrategy>();
        }

        /// <summary>
        /// False when the platform's strategy set has no HiCommandingService strategy; reading it
        /// can trigger detection.
        /// </summary>
        internal bool SupportsHiCommandingService
        {
            get { return GetStrategySet().HiCommandingServiceStrategy != null; }
        }
        
        internal void ConnectOtherAddress(FittingNetworkAddress otherAddress)
        {
            GetStrategySet().GetStrategy<ConnectNetworkStrategy>().SetOtherNetworkAddress(Side, otherAddress);
        }

        internal bool PollNetworkStatus()
        {
            return GetStrategySet().GetStrategy<ConnectNetworkStrategy>().PollNetworkStatus(Side);
        }

        /// <summary>
        /// The message is passed to NLog as a format string with args; the "I " prefix marks
        /// informational entries.
        /// </summary>
        private static void LogTrace(string message, params object[] args)
        {
            Logger?.Trace("I " + message, args);
        }
        
        private static void LogTrace(Exception ex, string message, params object[] args)
        {
            Logger?.Trace(ex, "I " + message, args);
        }

        /// <summary>
        /// The "E " prefix marks error entries; the exception object is passed along so NLog can
        /// render it.
        /// </summary>
        private static void LogError(Exception ex, string message, params object[] args)
        {
            Logger?.Error(ex, "E " + message, args);
        }
        #endregion

        #region Bluetooth / GATT

        /// <summary>
        /// GATT calls go straight to the platform's GattCharacteristicStrategy for this side.
        /// Unlike the memory and register methods, they do not wait on the device mutex or check
        /// for disposal, and the strategy lookup may trigger detection.
        /// </summary>
        public void WriteGatt(string gattCharacteristic, byte[] values)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(WriteGatt) + " " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic + @", values: " + values.ToHexStringSafe());
            }

            try
            {
                this.GetStrategySet().GetStrategy<GattCharacteristicStrategy>().Write(Side, gattCharacteristic, values);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGatt error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGatt), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Write to the characteristic without waiting for any response 
        /// </summary>
        /// <param name="gattCharacteristic"></param>
        /// <param name="values"></param>
        public void WriteGattWithoutResponse(string gattCharacteristic, byte[] values)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(WriteGatt) + " " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic + @", values: " + values.ToHexStringSafe());
            }

            try
            {
                // Same flow as WriteGatt, but through WriteWithoutResponse; the trace lines reuse
                // the WriteGatt name.
                this.GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteWithoutResponse(Side, gattCharacteristic, values);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGattWithoutResponse error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGatt), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// With a 3 second timeout
        /// </summary>
        /// <param name="gattCharacteristic"></param>
        /// <param name="values"></param>
        /// <param name="expectedValues"></param>
        public void WriteGattAndAwait(string gattCharacteristic, byte[] values, byte[] expectedValues)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + '.' + nameof(WriteGattAndAwait) + " " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic + @", values: " + values.ToHexStringSafe() + @", expectedValues: " + expectedValues.ToHexStringSafe());
            }

            // Delegates with a fixed timeout of 3000 ms; the overload logs any failure.
            WriteGattAndAwait(gattCharacteristic, values, expectedValues, 3000);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGattAndAwait), ToShortString(), timer.ElapsedMilliseconds));
            }
        }

        /// <summary>
        /// Fixed four-byte command that outgoing values are compared against, so one specific
        /// failing write can be recognized.
        /// </summary>
        private static readonly byte[] _specialP6StopProgramCode = { 0x03, 0x00, 0x00, 0x00 };
        public void WriteGattAndAwait(string gattCharacteristic, byte[] values, byte[] expectedValues, int timeOut)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"{nameof(Channel)}.{nameof(WriteGattAndAwait)} {ToShortString()}:> gattCharacteristic: {gattCharacteristic}, values: {values.ToHexStringSafe()}, expectedValues: {expectedValues.ToHexStringSafe()}, timeOut: {timeOut}");
            }

            try
            {
                this.GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteAndAwaitResult(Side, gattCharacteristic, values, expectedValues, timeOut);
            }
            catch (Exception ex)
            {
                // Only when the failure wraps an UnexpectedNotificationException and the written
                // bytes equal that command, byte for byte, is it rethrown as
                // StopProgramFailedException, and that path skips LogError. Any other failure is
                // logged and rethrown unchanged.
                if (ex.InnerException is UnexpectedNotificationException && values.SequenceEqual(_specialP6StopProgramCode))
                {
                    throw new StopProgramFailedException(ex, "StopProgrammedFailed: {0}", ex.InnerException.Message);
                }
                LogError(ex, "WriteGattAndAwait error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGattAndAwait), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Passes notifyCharacteristic to the strategy alongside the written characteristic; the
        /// stop-program mapping of the other overload does not apply here.
        /// </summary>
        public void WriteGattAndAwait(string gattCharacteristic, byte[] values, string notifyCharacteristic, byte[] expectedValues, int timeOut)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"{nameof(Channel)}.{nameof(WriteGattAndAwait)} {ToShortString()}:> gattCharacteristic: {gattCharacteristic}, values: {values.ToHexStringSafe()}, notifyCharacteristic: {notifyCharacteristic}, expectedValues: {expectedValues.ToHexStringSafe()}, timeOut: {timeOut}");
            }

            try
            {
                this.GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteAndAwaitResult(Side, gattCharacteristic, values, notifyCharacteristic, expectedValues, timeOut);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGattAndAwait error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"{nameof(Channel)}.{nameof(WriteGattAndAwait)} {ToShortString()}:> ({timer.ElapsedMilliseconds} ms)");
                }
            }
        }
        
        /// <summary>
        /// Reads through the array-returning overload and copies the result into the caller's
        /// buffer from index 0. Example: a 4-byte result in a 10-byte buffer fills bytes 0 to 3 and
        /// leaves the rest unchanged.
        /// </summary>
        public void ReadGatt(string gattCharacteristic, byte[] values)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(@"Channel.ReadGatt " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic + @", values: " + values.ToHexStringSafe());
            }

            if (values == null)
            {
                throw new ArgumentNullException(nameof(values));
            }

            try
            {
                var result = ReadGatt(gattCharacteristic);
                // A buffer shorter than the result makes Buffer.BlockCopy throw ArgumentException,
                // which is logged and rethrown below.
                Buffer.BlockCopy(result, 0, values, 0, result.Length);

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) data={4}", nameof(Channel), nameof(ReadGatt), ToShortString(), timer.ElapsedMilliseconds, result.ToHexStringSafe()));
                }
            }
            catch (Exception ex)
            {
                LogError(ex, "ReadGatt error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns the strategy's bytes for this side; the exit trace logs them in hex.
        /// </summary>
        public byte[] ReadGatt(string gattCharacteristic)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(@"Channel.ReadGatt " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic);
            }

            try
            {
                var result = GetStrategySet().GetStrategy<GattCharacteristicStrategy>().Read(Side, gattCharacteristic);

                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms) values={4}", nameof(Channel), nameof(ReadGatt), ToShortString(), timer.ElapsedMilliseconds, result.ToHexStringSafe()));
                }

                return result;
            }
            catch (Exception ex)
            {
                LogError(ex, "ReadGatt error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Hands the callback to the strategy for this side and characteristic;
        /// UnsubscribeNotification takes the same pair to remove it.
        /// </summary>
        public void SubscribeNotification(string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(@"Channel.SubscribeNotification " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic);
            }

            try
            {
                GetStrategySet().GetStrategy<GattCharacteristicStrategy>().SubscribeNotification(Side, gattCharacteristic, callback);
            }
            catch (Exception ex)
            {
                LogError(ex, "SubscribeNotification error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(SubscribeNotification), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Mirror of SubscribeNotification, with the same logging and rethrow pattern.
        /// </summary>
        public void UnsubscribeNotification(string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback)
        {
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(@"Channel.UnsubscribeNotification " + ToShortString() + @":> gattCharacteristic: " + gattCharacteristic);
            }

            try
            {
                GetStrategySet().GetStrategy<GattCharacteristicStrategy>().UnsubscribeNotification(Side, gattCharacteristic, callback);
            }
            catch (Exception ex)
            {
                LogError(ex, "UnsubscribeNotification error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(UnsubscribeNotification), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Waits for the notification by default.
        /// </summary>
        public void WriteGattLargeBuffer(short command, byte[] data)
        {
            WriteGattLargeBuffer(command, data, true);
        }

        public void WriteGattLargeBuffer(short command, byte[] data, bool waitForNotification)
        {
            // Large-buffer writes need a concrete Left or Right side; any other Side value is
            // rejected before the data is examined.
            if (Side != Side.Left && Side != Side.Right)
            {
                throw new ArgumentException(@"Must be a specific side.");
            }

            // Null and empty data are rejected with the same message.
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException(@"data is null or empty", nameof(data));
            }
            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> command={3}, data={4}, waitForNotification={5}", nameof(Channel), nameof(WriteGattLargeBuffer),ToShortString(), command, data.ToHexStringSafe(), waitForNotification));
            }

            try
            {
                GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteLargeBuffer(Side, command, data, waitForNotification);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGattLargeBuffer error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGattLargeBuffer), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Same checks as the byte overload; the short[] type selects the strategy's matching
        /// WriteLargeBuffer overload.
        /// </summary>
        public void WriteGattLargeBuffer(short command, short[] data, bool waitForNotification)
        {
            if (Side != Side.Left && Side != Side.Right)
            {
                throw new ArgumentException(@"Must be a specific side.");
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException(@"data is null or empty", nameof(data));
            }

            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> command={3}, data={4}, waitForNotification={5}", nameof(Channel), nameof(WriteGattLargeBuffer), ToShortString(), command, data.ToHexStringSafe(), waitForNotification));
            }


            try
            {
                GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteLargeBuffer(Side, command, data, waitForNotification);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGattLargeBuffer error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGattLargeBuffer), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        /// <summary>
        /// Same checks as the byte overload; the int[] type selects the strategy's matching
        /// WriteLargeBuffer overload.
        /// </summary>
        public void WriteGattLargeBuffer(short command, int[] data, bool waitForNotification)
        {
            if (Side != Side.Left && Side != Side.Right)
            {
                throw new ArgumentException(@"Must be a specific side.");
            }

            if (data == null || data.Length == 0)
            {
                throw new ArgumentException(@"data is null or empty", nameof(data));
            }

            Stopwatch timer = Stopwatch.StartNew();
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(string.Format("{0}.{1} {2}:> command={3}, data={4}, waitForNotification={5}", nameof(Channel), nameof(WriteGattLargeBuffer), ToShortString(), command, data.ToHexStringSafe(), waitForNotification));
            }


            try
            {
                GetStrategySet().GetStrategy<GattCharacteristicStrategy>().WriteLargeBuffer(Side, command, data, waitForNotification);
            }
            catch (Exception ex)
            {
                LogError(ex, "WriteGattLargeBuffer error: {0}", ex.Message);
                throw;
            }
            finally
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace(string.Format("{0}.{1} {2}:< ({3} ms)", nameof(Channel), nameof(WriteGattLargeBuffer), ToShortString(), timer.ElapsedMilliseconds));
                }
            }
        }

        public int GetMaxGattPacketDataLength()
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(GetMaxGattPacketDataLength) + " " + ToShortString());
            }

            // The side check runs after the entry trace, so a rejected call is still traced.
            if (Side != Side.Left && Side != Side.Right)
            {
                throw new ArgumentException(@"Must be a specific side.");
            }

            try
            {
                return GetStrategySet().GetStrategy<GattCharacteristicStrategy>().GetMaxPacketDataLength(Side);
            }
            catch (Exception ex)
            {
                LogError(ex, "GetMaxGattPacketDataLength error: {0}", ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Asks the GATT strategy for this side's authentication token. Unlike
        /// GetMaxGattPacketDataLength, it has no side check.
        /// </summary>
        public BleAuthenticationToken GetToken()
        {
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace(nameof(Channel) + "." + nameof(GetToken) + " " + ToShortString());
            }

            try
            {
                return GetStrategySet().GetStrategy<GattCharacteristicStrategy>().GetAuthenticationToken(Side);
            }
            catch (Exception ex)
            {
                LogError(ex, "GetToken error: {0}", ex.Message);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// Falls back to the default object text when there is no id; otherwise shows the id and
        /// the disposed flag.
        /// </summary>
        public override string ToString()
        {
            if (this.ChannelId == null)
            {
                return base.ToString();
            }

            return $"[Channel={this.ChannelId}, Disposed={Disposed}]";
        }

        /// <summary>
        /// Short tag used in every trace line; disposed channels are marked so late calls can be
        /// spotted in logs.
        /// </summary>
        internal string ToShortString()
        {
            if (Disposed)
                return $"[{ChannelId.Name},Disposed]";
            return $"[{ChannelId.Name}]";
        }
    }
}
