/*
 * Wraps one enumerated link device, identified by its device path, behind an
 * initialize-then-dispose lifecycle. CreateDevice only records the path. InitializeDevice then
 * opens the underlying IDevice in one of two ways: through a BLE-capable CPD, whose timeouts and
 * connection policy it tunes around Initialize, or directly over USB. Dispose closes whatever
 * device InitializeDevice stored. The BLE connection timeout is chosen from debugger state, NLog
 * levels and configuration, then checked against a valid range, and a diagnostic string describes
 * the device for logging.
 */
using System;
using System.Linq;
using System.Text;
using Nibelung.CPD;
using Nibelung.CPD.Internal;
using CyveZo.Nibelung;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Ratatosk.Communication.Cpd;

namespace CyveZo.Ratatosk.Communication
{
    using System.Diagnostics;

    public sealed class NlwUsbDevice
    {
        #region --- Constants ---

        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Ratatosk.Communication");

        /// <summary>
        /// Minimum connection interval in milliseconds, passed as the third argument of
        /// SetConnectionPolicy on the BLE path.
        /// </summary>
        private const ushort MinConnectionIntervalConnectionPolicyMs = 10;

        /// <summary>
        /// Fallback BLE connection timeout in ms, used when no setting exists or the chosen value
        /// falls outside 1000–10000.
        /// </summary>
        private const int ConnectionTimeoutDefaultValue = 4000;
        /// <summary>
        /// Longer timeout in ms, used when a debugger is attached or Trace/Debug logging is on; it
        /// lies inside the accepted range, so it survives the range check.
        /// </summary>
        private const int ConnectionTimeoutDefaultValueWithLoggingOrDebugger = 8000;

        /// <summary>
        /// Read from configuration on every access, falling back to 4000 ms; InitializeDevice
        /// passes it as both timeout arguments of the LE scan-enable HCI command.
        /// </summary>
        private static int ConnectAndReadStartStopScanTimeoutMs
        {
            get
            {
                return RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication",
                    "ConnectAndReadStartStopScanTimeoutMs", 
                    ConnectionTimeoutDefaultValue);
            }
        }

        #endregion

        #region --- State fields ---

        /// <summary>
        /// Set by InitializeDevice and null until then, which Dispose tolerates.
        /// </summary>
        private IDevice _device;
        /// <summary>
        /// When true, Dispose also disposes _device after closing it; InitializeDevice sets it
        /// false.
        /// </summary>
        private bool _ownDeviceObject;
        private bool _disposed;

        public string DeviceName { get; private set; }  // Unique device name (Device path name).


        #endregion

        #region --- Public NlwUsbDevice methods ---

        /// <summary>
        /// Only validates and records the path; no device is opened until InitializeDevice is
        /// called. A null or empty path throws ArgumentNullException.
        /// </summary>
        public static NlwUsbDevice CreateDevice(string devicePathName)
        {
            if (Logger.IsTraceEnabled) { Logger.Trace("NlwUsbDevice.CreateDevice:> devicePathName: " + devicePathName); }

            if (string.IsNullOrEmpty(devicePathName))
            {
                throw new ArgumentNullException("devicePathName", "Not a valid devicePathName");
            }

            var device = new NlwUsbDevice
                             {
                                 DeviceName = devicePathName,
                             };

            if (Logger.IsTraceEnabled) { Logger.Trace(string.Format("{0}.{1}:< device={2}", "NlwUsbDevice", "CreateDevice", device)); }

            return device;
        }

        /// <summary>
        /// Initializes device 
        /// </summary>
        /// <param name="cpd">An ICpd object created from the a Factory-call. Should at least be possible to cast to INibelungAbstractFactory.</param>
        /// <param name="enumeratedDevice">EnumeratedDevice</param>
        [CLSCompliant(false)]
        public void InitializeDevice(ICPDevice cpd, IEnumeratedDeviceEx enumeratedDevice)
        {
            if (Logger.IsTraceEnabled) { Logger.Trace(string.Format("{0}.{1} {2}: cpd: {3}, enumeratedDevice: {4}", "NlwUsbDevice", "InitializeDevice", ToShortString(), cpd, enumeratedDevice)); }
            // The device summary is logged at Info level only when a CPD is supplied.
            if (cpd != null && Logger.IsInfoEnabled)
            {
                Logger.Info("==== Initializing NLW: ====" + Environment.NewLine + GetAirlinkDeviceInfo(enumeratedDevice));
            }

            IDevice device;
            // The BLE path needs both a CPD and device info flagged as BLE; a missing CPD or a
            // non-BLE device falls through to the direct USB path.
            if (cpd != null && enumeratedDevice.DeviceInfo != null && enumeratedDevice.DeviceInfo.IsBle)
            {
                // Override default CPD settings
                var timeout = GetDefaultConnectionTimeoutSetting();
                cpd.ConnectionTimeout = timeout;
                Logger.Info($"BLE Connection Timeout set to: {timeout}");

                // Override the default timeout value for Connect and ReadNcdInfo
                cpd.SetHciCommandTimeout(HciCommandType.LeSetScanEnable, TimeSpan.FromMilliseconds(ConnectAndReadStartStopScanTimeoutMs), TimeSpan.FromMilliseconds(ConnectAndReadStartStopScanTimeoutMs));
                // The timeout overrides are applied before Initialize and the connection policy
                // after it. The device then comes from the CPD's Nibelung factory, which throws
                // InvalidOperationException if the CPD lacks the vendor extension.
                cpd.Initialize();

                cpd.SetConnectionPolicy(2, 3, MinConnectionIntervalConnectionPolicyMs);
                device = GetNibelungFactory(cpd).Device;
                
            }
            else
            {
                // Opening device here. This creates a IDeviceWrapper.
                device = enumeratedDevice.GetUsbDevice();
                device.Initialize();
            }

            _device = device;
            _ownDeviceObject = false; // Not my property
        }

        public void Dispose()
        {
            if (Logger.IsTraceEnabled) { Logger.Trace("NlwUsbDevice.Dispose " + ToShortString()); }
            // Repeated calls only log; with no initialized device the object is still marked
            // disposed.
            if (!_disposed)
            {
                if (_device != null)
                {
                    _device.Close();
                    if (_ownDeviceObject) // Only dispose objects that I have squired.
                    {
                        _device.Dispose();
                    }
                }
                _disposed = true;
            }
        }

        #endregion

        #region --- private (static) methods ---

        /// <summary>
        /// Gets the default connection timeout setting. Note that the defined value in setting must be between the values 1000 milliseconds and 10000 milliseconds
        /// If the defined value is not valid then it is ignored and default value used instead.
        /// </summary>
        /// <returns>Connection timeout</returns>
        static TimeSpan GetDefaultConnectionTimeoutSetting()
        {
            int defaultConnectionTimeout;
            // Precedence is debugger, then Trace/Debug logging, then the configured value. For
            // example, with a debugger attached the result is 8000 ms even if the setting says
            // 3000.
            if (Debugger.IsAttached)
            {
                defaultConnectionTimeout = ConnectionTimeoutDefaultValueWithLoggingOrDebugger;
                Logger.Info("Bumping up BLE Default-Connection-Timeout: Running under a Debugger");
            }
            else if (IsRunningWithTraceOrDebugLogging())
            {
                defaultConnectionTimeout = ConnectionTimeoutDefaultValueWithLoggingOrDebugger;
                Logger.Info("Bumping up BLE Default-Connection-Timeout: Running with extensive logging");
            }
            else
            {
                defaultConnectionTimeout = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Communication",
                    "DefaultConnectionTimeout", 
                    ConnectionTimeoutDefaultValue);
            }

            // Bounds are inclusive: a result of 500 or 12000 logs a warning and becomes 4000 ms,
            // while 1000 and 10000 are kept.
            if (defaultConnectionTimeout < 1000 || defaultConnectionTimeout > 10000)
            {
                Logger.Warn($"Invalid Settings value for 'DefaultConnectionTimeout' ({defaultConnectionTimeout}). Valid range is 1-10 secs. Using default of {ConnectionTimeoutDefaultValue}");
                defaultConnectionTimeout = ConnectionTimeoutDefaultValue;
            }

            return TimeSpan.FromMilliseconds(defaultConnectionTimeout);
        }

        /// <summary>
        /// Get information about current connected Noahlink
        /// </summary>
        static string GetAirlinkDeviceInfo(IEnumeratedDevice device)
        {
            // Details beyond this first line are added only when HasDeviceInfo is true and
            // DeviceInfo is non-null.
            var hasDeviceInfoString = device.HasDeviceInfo ? "Yes" : "NO";

            var stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("  Has DeviceInfo:  " + hasDeviceInfoString);
            if (device.HasDeviceInfo && device.DeviceInfo != null)
            {
                var deviceInfo = device.DeviceInfo;
                var isBleEnabledString = deviceInfo.IsBle ? "Yes" : "No";

                stringBuilder.AppendLine("  BLE Enabled   :  " + isBleEnabledString);
                stringBuilder.AppendLine($"  nRF version   :  {deviceInfo.NrfVersion}");
                stringBuilder.AppendLine($"  PIC version   :  {deviceInfo.PicInfo.Version}");
                stringBuilder.AppendLine("  Airlink Type  :  " + deviceInfo.DeviceTypeName + "  (" + deviceInfo.PicInfo.AirLinkTypeString + ")");
                stringBuilder.AppendLine("  Firmware Name :  " + deviceInfo.PicInfo.FirmwareName);
                stringBuilder.AppendLine("  Serial Number :  " + deviceInfo.SerialNumber);
            }
            return stringBuilder.ToString();
        }

        /// <exception cref="InvalidOperationException">Not the correct Nibelung factory type</exception>
        private static IJalvivikNibelungAbstractFactory GetNibelungFactory(ICPDevice cpDevice)
        {
            var cpdEx = cpDevice as ICPDeviceEx;
            // Equivalent to cpdEx being null; a CPD without the extended interface cannot supply
            // the factory.
            if (!(cpDevice is ICPDeviceEx))
            {
                throw new InvalidOperationException("Vendor Specific CPD extension missing (2)");
            }

            // The factory is requested as the generic interface and must also implement
            // IJalvivikNibelungAbstractFactory.
            var factory = cpdEx.GetByType<INibelungAbstractFactory>() as IJalvivikNibelungAbstractFactory;
            // Null covers both a missing factory and one that does not implement the
            // vendor-specific factory interface.
            if (factory == null)
            {
                throw new InvalidOperationException("Vendor Specific extension missing (3)");
            }

            return factory;
        }

        /// <summary>
        /// Check if logging is set to Debug or Trace
        /// </summary>
        static bool IsRunningWithTraceOrDebugLogging()
        {
            // If there is some config for nlog
            if (NLog.LogManager.Configuration != null && NLog.LogManager.Configuration.LoggingRules != null)
            {
                // check for Debug or logging
                return NLog.LogManager.Configuration.LoggingRules.Any(rule => rule.IsLoggingEnabledForLevel(NLog.LogLevel.Trace) || rule.IsLoggingEnabledForLevel(NLog.LogLevel.Debug));
            }

            // Without an NLog configuration or rule list, logging is treated as quiet, so the
            // configured timeout applies.
            return false;
        }

        #endregion

        #region ToString/ToShortString

        public override string ToString()
        {
            // For example "[NlwUsbDevice:somePath,disposed=False]".
            return string.Format("[NlwUsbDevice:{0},disposed={1}]", DeviceName, _disposed);
        }

        internal string ToShortString()
        {
            // Compact form used in trace messages; the Disposed marker appears only after Dispose
            // has run.
            return _disposed ? "[" + DeviceName + ",Disposed]" : "[" + DeviceName + "]";
        }
        #endregion
    }
}
