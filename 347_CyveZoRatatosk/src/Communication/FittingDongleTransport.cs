/*
 * Wraps one fitting dongle for communication. The static Create reads configuration, builds the
 * transport around an NlwUsbDevice and, only for BLE devices, a CPD. Open initializes the USB
 * device, optionally sleeps, then classifies the Airlink type from the device info. Discovery runs
 * through a CpdNodeProcessorProvider that fills the FittingNetworkNodes bag, which is replaced on
 * each DiscoverStart; its fatal errors are tagged with the matching node and re-raised. Dispose
 * releases the provider and CPD once, drains the Airlink read buffer, and disposes the USB device.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.NoahLink;
using CyveZo.Ratatosk.Communication.Cpd;
using CyveZo.Ratatosk.Communication.FittingDongleDriver;
using Nibelung.CPD;
using Nibelung.CPD.Factory;
using Nibelung.CPD.Internal;
using CyveZo.Ratatosk.Communication.Cpd.Helpers;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassNeverInstantiated.Global
    internal class FittingDongleTransport : IDisposable
    {
        #region Public fields
        #region Constants
        /// <summary>
        /// Starting value for both read and write timeouts in ReadSettings, in milliseconds.
        /// </summary>
        public const int DefaultTimeout = 2000;
        public const int MaxTimeout = 20000;
        public const int MinTimeout = 0;
        #endregion // Constants
        #endregion // Public fields
        #region Private and protected fields
        #region Constants
        /// <summary>
        /// USB-Guid for the WinUSB-driver for the FittingDongle
        /// </summary>
        /// <remarks>
        /// <para>
        ///     <c>{366a8df7-c36a-4cfc-883f-26e291b571ad}</c>
        /// </para>
        /// </remarks>
        public static readonly Guid FittingDongleWinUsbGuid = new Guid("{366a8df7-c36a-4cfc-883f-26e291b571ad}");

        /// <summary>
        /// Number of bytes requested per Read when draining the Airlink buffer.
        /// </summary>
        private const int AirlinkFullReadBufferSize = 64;

        private static readonly Logger Logger = LogManager.GetLogger("Communication.LowLevel");
        #endregion // Constants

        #region Fields
        /// <summary>
        /// Static and shared by every transport. ReadSettings sets it as a side effect; it holds
        /// exactly five bytes or null. When the key is absent, the previous value is kept.
        /// </summary>
        internal static byte[] FixedElaboratedAddress = null;

        private bool _disposed;
        private IEnumeratedDeviceEx _enumeratedDevice;
        private CpdLedController _cpdLedController;
        private CpdNodeProcessorProvider _cpdNodeProcessorProvider;
        #endregion // Fields
        #region Properties
        internal event EventHandler<FittingNetworkNodeConnectionLostEventArgs> LostConnection;

        /// <summary>
        /// Set true by Create and cleared on the first disposal, so the provider and CPD are
        /// released only once.
        /// </summary>
        private bool ShouldDispose { get; set; }

        /// <summary>
        /// Milliseconds that Open sleeps after USB initialization; any value not above zero means
        /// no sleep.
        /// </summary>
        private int SleepPeriod { get; set; }
        #endregion // Properties
        #endregion // Private and protected fields
        #region Public properties
        /// <summary>
        /// The AirlinkVersion present for communication
        /// </summary>
        public Airlink AirlinkType { get; private set; }

        /// <summary>
        /// The instance number of the off fitting dongle.
        /// </summary>
        public int Instance { get; set; }

        /// <summary>
        /// The NLW Usb device.
        /// </summary>
        public NlwUsbDevice NlwUsbDevice { get; set; }

        /// <summary>
        /// The CPD
        /// </summary>
        internal ICPDevice CPD { get; private set; }

        /// <summary>
        /// The most recent discover fitting network nodes.
        /// </summary>
        /// <value>The most recent discover fitting network nodes.</value>
        public ConcurrentBag<FittingNetworkNode> FittingNetworkNodes { get; private set; }

        #endregion // Public properties
        #region Private and protected methods
        internal event EventHandler<FatalConnectAndReadErrorEventArgs> OnFatalDetectionError;

        /// <summary>
        /// Private, so instances come only from Create, which sets the device and settings.
        /// </summary>
        private FittingDongleTransport()
        {
            this.FittingNetworkNodes = new ConcurrentBag<FittingNetworkNode>();
        }

        public static FittingDongleTransport Create(string deviceName, IEnumeratedDeviceEx enumeratedDevice)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(FittingDongleTransport)}.{nameof(FittingDongleTransport)}:> deviceName: {deviceName}, enumeratedDevice: {enumeratedDevice}");
            }

            if (enumeratedDevice == null)
            {
                throw new ArgumentNullException(nameof(enumeratedDevice));
            }

            if (enumeratedDevice.DeviceInfo == null)
            {
                // The message carries AvailableReasonText so the log explains why device info is
                // absent.
                var message = @"DeviceInfo is missing: " + enumeratedDevice.AvailableReasonText;
                Logger.Error(message);
                throw new ArgumentException(message);
            }

            // Only sleepPeriod is applied here; the call also refreshes the static
            // FixedElaboratedAddress.
            var timeouts = ReadSettings();

            var transport = new FittingDongleTransport
            {
                NlwUsbDevice = Communication.NlwUsbDevice.CreateDevice(deviceName),
                SleepPeriod = timeouts.sleepPeriod,
                _enumeratedDevice = enumeratedDevice,
                ShouldDispose = true
            };

            // CPD is created only for BLE devices and stays null otherwise. Discovery, LED control
            // and USB initialization then receive that null.
            if (enumeratedDevice.DeviceInfo?.IsBle ?? false)
            {
                transport.CPD = CPDevice.Create(enumeratedDevice, new GNCPDNibelungFactory());
            }

            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(FittingDongleTransport)}.{nameof(FittingDongleTransport)}:< return={transport}");
            }

            return transport;
        }

        public void InitializeUsbDevice()
        {
            if (NlwUsbDevice == null)
            {
                throw new CommunicationException(@"USB device has not been set.");
            }

            // Passes the CPD (possibly null) together with the enumerated device kept by Create.
            NlwUsbDevice.InitializeDevice(CPD, _enumeratedDevice);
        }

        public void Open()
        {
            try
            {
                this.InitializeUsbDevice();

                // For example, with InsertFittingDongleSleep false the period is -1, so no sleep
                // happens.
                if (this.SleepPeriod > 0)
                {
                    Thread.Sleep(this.SleepPeriod);
                }

                // Reads DeviceInfo, which Create has already checked is non-null.
                this.AirlinkType = this.GetAirlinkVersion();
            }
            catch (Exception e)
            {
                Logger.Error(e, "I Exception in Open : {0}", e.Message);
                // Rethrows after logging so callers still see the original exception.
                throw;
            }
        }

        private void FatalConnectAndReadErrorEvent(object sender, FatalConnectAndReadErrorEventArgs args)
        {
            // Takes a snapshot of the concurrent bag. SingleOrDefault yields null when no node
            // matches and throws if two nodes share the BLE address.
            var fittingNetworkNode = FittingNetworkNodes.ToList().SingleOrDefault(x => IsSameAddress(x.Address, args.BleAddress));
            args.Node = fittingNetworkNode;
            OnFatalDetectionError?.Invoke(this, args);
        }

        public Version GetVersion()
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace(nameof(FittingDongleTransport) + @"." + nameof(GetVersion) + @" " + this.ToShortString() + @":>");
            }

            if (_enumeratedDevice == null)
            {
                throw new InvalidOperationException(@"Cannot query fitting dongle firmware version with no EnumeratedDevice defined.");
            }

            if (!_enumeratedDevice.HasDeviceInfo)
            {
                throw new InvalidOperationException(@"Cannot query fitting dongle version. DeviceInfo was not loaded.");
            }

            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(FittingDongleTransport)}.{nameof(GetVersion)} {this.ToShortString()}:< Version={_enumeratedDevice.DeviceInfo.FirmwareVersionNumber}");
            }

            return _enumeratedDevice.DeviceInfo.FirmwareVersionNumber;
        }

        public void DiscoverStart(DiscoverStartOptions discoverStartOptions)
        {
            // The previous provider is unsubscribed, stopped and disposed before replacement, so
            // its events no longer reach this transport.
            if (_cpdNodeProcessorProvider != null)
            {
                _cpdNodeProcessorProvider.OnFatalDetectionError -= FatalConnectAndReadErrorEvent;

                _cpdNodeProcessorProvider.StopScan();
                _cpdNodeProcessorProvider.Dispose();
                _cpdNodeProcessorProvider = null;
            }

            // A fresh bag drops the previous scan's nodes; lists already returned by
            // GetDiscoveredFittingNetworkNodes are separate copies.
            FittingNetworkNodes = new ConcurrentBag<FittingNetworkNode>();
            _cpdNodeProcessorProvider = new CpdNodeProcessorProvider(CPD, FittingNetworkNodes);
            _cpdNodeProcessorProvider.OnFatalDetectionError += FatalConnectAndReadErrorEvent;
            _cpdNodeProcessorProvider.StartScan(discoverStartOptions);
        }

        public void DiscoverStop()
        {
            // Returns without action when no scan has been started or it was already stopped.
            if (_cpdNodeProcessorProvider == null) return;
            {
                _cpdNodeProcessorProvider.OnFatalDetectionError -= FatalConnectAndReadErrorEvent;

                _cpdNodeProcessorProvider.StopScan();
                _cpdNodeProcessorProvider.Dispose();
                _cpdNodeProcessorProvider = null;
            }
        }

        internal List<FittingNetworkNode> GetDiscoveredFittingNetworkNodes()
        {
            // Returns a copy, so callers can enumerate it while the scan keeps adding nodes.
            return FittingNetworkNodes.ToList();
        }

        public void SetLed(Airlink2LedSignal signal, Side side)
        {
            // Created lazily on the first call and bound to the CPD at that moment; Dispose resets
            // it to null.
            if (_cpdLedController == null)
            {
                _cpdLedController = new CpdLedController(CPD);
            }

            _cpdLedController.SetLed(signal, side);
        }

        internal Airlink GetAirlinkVersion()
		{
            var deviceInfo = _enumeratedDevice.DeviceInfo;
            // Requires BLE and firmware strictly above 3.0. For example, 3.1 gives
            // NoahlinkWireless2, while exactly 3.0 falls through to the name checks.
            if (deviceInfo.IsBle && deviceInfo.FirmwareVersionNumber > new Version("3.0"))
            {
                return Airlink.NoahlinkWireless2;
            }

            var picInfo = deviceInfo.PicInfo;
            // Lowercasing makes the name checks case-insensitive.
            var firmwareName = picInfo.FirmwareName.ToLowerInvariant();

            // Checked before "airlink2", so a name such as "Hearing Airlink2" classifies as
            // Airlink1.
            if (firmwareName.Contains(@"hearing airlink"))
                return Airlink.Airlink1;

            if (firmwareName.Contains(@"airlink2"))
            {
                if (picInfo.IsBle)
                {
                    return Airlink.Airlink2Ble;
                }

                return Airlink.Airlink2;
            }
            // Any other firmware name throws; Open logs and rethrows it.
            throw new CommunicationException(@"Firmware not of the right version (was: '" + picInfo.FirmwareName + @"')");
        }

        internal bool Ping(Side side)
        {
            return false;
        }

        internal void RaiseConnectionLost(FittingNetworkNodeConnectionLostEventArgs e)
        {
            LostConnection?.Invoke(this, e);
        }

        /// <summary>
        /// The defaults (2000 ms timeouts, kill on missing beacons, no sleep, no derived frequency)
        /// are returned when the settings section is missing.
        /// </summary>
        private static (int readTimeout, int writeTimeout, bool killConnectionOnMissingFittingBeacons, int sleepPeriod, bool useFrequencyAsDerivedFromInstance) ReadSettings()
        {
            var readTimeout = DefaultTimeout;
            var writeTimeout = DefaultTimeout;
            var killConnectionOnMissingFittingBeacons = true;
            var sleepPeriod = -1;
            var useFrequencyAsDerivedFromInstance = false;

            var settings = RatatoskConfiguration.TryGetSettings("CyveZo.Ratatosk.Communication.FittingDongle");
            if (settings != null)
            {
                killConnectionOnMissingFittingBeacons = settings.Value<bool>("FittingDongleKillConnectionOnMissingFittingBeacons");
                useFrequencyAsDerivedFromInstance = settings.Value<bool>("FittingDongleUseFrequencyAsDerivedFromInstance");
                var insertSleep = settings.Value<bool>("InsertFittingDongleSleep");
                sleepPeriod = settings.Value<int>("FittingDongleSleepPeriod");
                // The configured sleep period counts only when InsertFittingDongleSleep is true.
                if (!insertSleep)
                {
                    sleepPeriod = -1;
                }

                if (settings.ContainsKey("FittingDongleReadTimeOut"))
                {
                    readTimeout = settings.Value<int>("FittingDongleReadTimeOut");
                }

                if (settings.ContainsKey("FittingDongleWriteTimeOut"))
                {
                    writeTimeout = settings.Value<int>("FittingDongleWriteTimeOut");
                }

                if (settings.ContainsKey("FixedElaboratedAddress"))
                {
                    try
                    {
                        // For example, "1.2.3.4.5" gives five bytes. "1.2.3" has length 3 and
                        // becomes null, and a part like "300" makes byte.Parse throw, which the
                        // catch turns into null.
                        FixedElaboratedAddress = settings.Value<string>("FixedElaboratedAddress").Split('.').Select(byte.Parse).ToArray();
                        if (FixedElaboratedAddress.Length != 5)
                        {
                            FixedElaboratedAddress = null;
                        }
                    }
                    catch
                    {
                        FixedElaboratedAddress = null;
                    }
                }
            }

            return (readTimeout, writeTimeout, killConnectionOnMissingFittingBeacons, sleepPeriod, useFrequencyAsDerivedFromInstance);
        }

        /// <summary>
        /// These helpers log through FittingDongle.Logger rather than this class's Logger,
        /// prefixing a level letter to the message.
        /// </summary>
        protected bool IsTraceEnabled => FittingDongle.Logger != null && FittingDongle.Logger.IsTraceEnabled;

        protected bool IsDebugEnabled => FittingDongle.Logger != null && FittingDongle.Logger.IsDebugEnabled;

        protected bool IsInfoEnabled => FittingDongle.Logger != null && FittingDongle.Logger.IsInfoEnabled;

        protected void LogTrace(string message, params object[] args)
        {
            if (!IsTraceEnabled) return;
            FittingDongle.Logger.Trace("I " + message, args);
        }

        protected void LogDebug(string message, params object[] args)
        {
            if (!IsDebugEnabled) return;
            FittingDongle.Logger.Debug("I " + message, args);
        }

        protected void LogInfo(string message, params object[] args)
        {
            if (!IsInfoEnabled) return;
            FittingDongle.Logger.Info("I " + message, args);
        }

        /// <summary>
        /// Errors are logged without a level check; the null-conditional skips logging when no
        /// logger exists.
        /// </summary>
        protected void LogError(string message, params object[] args)
        {
            FittingDongle.Logger?.Error("E " + message, args);
        }

        protected void LogError(Exception ex, string message, params object[] args)
        {
            FittingDongle.Logger?.Error(ex, "E " + message, args);
        }

        protected void LogWarning(Exception ex, string message, params object[] args)
        {
            FittingDongle.Logger?.Warn(ex, "W " + message, args);
        }
        #endregion // Private and protected methods
        #region IDisposable Support

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
            if (Logger?.IsTraceEnabled == true)
            {
                Logger.Trace($"{nameof(FittingDongleTransport)}.{nameof(Dispose)} {this.ToShortString()}:> disposing: {disposing}");
            }

            // The _disposed flag makes later calls do nothing beyond the trace.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Clearing the events detaches all subscribers so they are not kept alive or
                    // called after disposal.
                    LostConnection = null;
                    OnFatalDetectionError = null;
                    if (ShouldDispose)
                    {
                        ShouldDispose = false;
                        _cpdNodeProcessorProvider?.Dispose();
                        try
                        {
                            if (this.CPD != null)
                            {
                                this.CPD.Dispose();
                                // Drains the Airlink read buffer through the CPD's enumerated
                                // device; failures inside are logged there.
                                SafeFlushAirlink(this.CPD);
                                this.CPD = null;
                            }

                            _cpdLedController = null;
                            OnFatalDetectionError = null;
                        }
                        catch (Exception e)
                        {
                            // Failures are logged, not thrown, so disposal still reaches the USB
                            // device.
                            this.LogError("Error occurred during disposing of the factory: " + e.Message);
                        }
                    }

                    try
                    {
                        // Exceptions from the USB dispose are swallowed, and the reference is
                        // cleared regardless.
                        this.NlwUsbDevice?.Dispose();
                    }
                    catch
                    {
                        // ignored
                    }
                    this.NlwUsbDevice = null;
                }

                _disposed = true;
            }
        }
        #endregion

        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "EmptyGeneralCatchClause")]
        private static void SafeFlushAirlink(ICPDevice cpd)
        {
            // An Airlink is found only when the enumerated device is an IEnumeratedDeviceEx that
            // provides IAirLink; otherwise nothing is flushed.
            var airlink = ((cpd.EnumeratedDevice as IEnumeratedDeviceEx)?.GetByType<IAirLink>());
            if (airlink != null)
            {
                TimeSpan? originalTimeout = null;
                var deviceInstance = airlink.Device;
                // Returns what SetReadTimeout returns, which is kept as the timeout to restore. On
                // an exception it returns null, which suppresses the restore.
                TimeSpan? SafeGetSetReadTimeout(TimeSpan timeout)
                {
                    try
                    {
                        return deviceInstance.SetReadTimeout(timeout);
                    }
                    catch (Exception exc)
                    {
                        Logger.Warn(exc, $"W SafeSetReadTimeout({timeout}) threw exception : {exc.Message}");
                        return null;
                    }
                }
                try
                {
                    // Probes with a one-second read. An empty or null result means the buffer is
                    // already empty; the finally block still restores the timeout.
                    originalTimeout = SafeGetSetReadTimeout(TimeSpan.FromSeconds(1));
                    var data = deviceInstance.Read(AirlinkFullReadBufferSize);
                    if (data == null || data.Length == 0)
                        return;
                    // The shorter timeout makes the repeated drain reads end quickly once data
                    // stops.
                    SafeGetSetReadTimeout(TimeSpan.FromMilliseconds(100));
                    FlushResetAirlink(deviceInstance, airlink);
                    airlink.AirLinkReadFlushBuffer();
                    deviceInstance.FlushIncoming();
                    return;
                }
                catch (Exception exc)
                {
                    Logger.Warn(exc, "W Error flushing Airlink Read-buffer: " + exc.Message);
                }
                finally
                {
                    // Restores the timeout only if the first SetReadTimeout succeeded.
                    if (originalTimeout.HasValue)
                    {
                        SafeGetSetReadTimeout(originalTimeout.Value);
                    }
                }
            }
        }

        private static void FlushResetAirlink(IDevice deviceInstance, IAirLink airlinkInstance)
        {
            // Up to 5 reads first; if data keeps coming, the Airlink is rebooted and up to 10
            // further reads are tried.
            if (FlushResetAirLinkWithMaxCounter(deviceInstance, maxIterations: 5))
                return;

            Logger.Warn("W Airlink-Flush, lots of data in the read-buffer. Rebooting Airlink");
            try
            {
                airlinkInstance.Reboot();
            }
            catch (Exception rebootExc)
            {
                Logger.Warn(rebootExc, "W Airlink Reboot threw exception: " + rebootExc.Message);
            }
            if (FlushResetAirLinkWithMaxCounter(deviceInstance, maxIterations: 10))
                return;
            Logger.Error("Airlink-Flush after reboot failed. Airlink is probably in a bad state");
        }

        private static bool FlushResetAirLinkWithMaxCounter(IDevice deviceInstance, int maxIterations)
        {
            // Returns true on the first empty or null read. For example, with maxIterations 5,
            // five non-empty reads in a row return false.
            var restartCounter = 0;
            do
            {
                var data = deviceInstance.Read(AirlinkFullReadBufferSize);
                if (data == null || data.Length == 0)
                    return true;
                restartCounter++;
            } while (restartCounter < maxIterations);
            return false;
        }

        public override string ToString()
        {
            return $@"[{nameof(FittingDongleTransport)}:NlwUsbDevice=[{NlwUsbDevice}],SleepPeriod={SleepPeriod},device={_enumeratedDevice},ShouldDispose={ShouldDispose}]";
        }

        internal string ToShortString()
        {
            // Marks disposed instances so log lines after Dispose are recognizable.
            return _disposed ? $"[{_enumeratedDevice},Disposed]" : $"[{_enumeratedDevice}]";
        }

        internal static bool IsSameAddress(FittingNetworkAddress networkAddress, string address)
        {
            var bleAddress = CPDHelpers.TryGetBleAddress(networkAddress);
            // Uses exact string equality, so addresses that differ only in letter case do not
            // match.
            return address == bleAddress;
        }
    }
}
