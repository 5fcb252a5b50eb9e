/*
 * Represents one enumerated NoahLINK Wireless USB device and fills in what is known about it on
 * demand. The USB handle is created once by GetUsbDevice and then cached. LoadDeviceInfo borrows
 * that handle: it opens it only if it was closed, connects an AirLink over it, queries the device
 * info and closes the handle again. Availability is one replaceable AvailableInfo snapshot; it is
 * set by the constructor, by SetIsAvailable when a load fails or a caller reports a state, and
 * reset by Dispose. LED control switches between a USB-backed controller and an HCI-backed one,
 * and the LED members refuse once loaded info shows no nRF version.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using NLog;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Device;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.NoahLink;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Internal;

namespace Nibelung.CPD
{
    /// <inheritdoc cref="IEnumeratedDevice" />
    /// <inheritdoc cref="IEnumeratedDeviceEx" />
    internal sealed class EnumeratedDevice : IEnumeratedDeviceEx
    // ReSharper disable once RedundantNameQualifier
    {
        /// <summary>
        /// Cached USB handle: created on the first GetUsbDevice call, reused afterwards, and
        /// cleared by DisposeDevice so that the next call creates a fresh one.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IDevice _device;
        /// <summary>
        /// Stays null until a load succeeds. It is cleared again at the start of every load and by
        /// Dispose, and both equality and hashing read it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IDeviceInfo _deviceInfo;
        private readonly IUsbDeviceFactory _usbDeviceFactory;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly string _devicePath;
        /// <summary>
        /// Null only for a device constructed as unavailable, until GetUsbDevice or one of the
        /// Enable methods assigns a controller.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ILedControl _led;
        /// <summary>
        /// Replaced as a whole and never mutated, so the flag, reason and text always belong
        /// together.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private AvailableInfo _availableInfo;

        /// <summary>
        /// Gives code inside the class access to the explicitly implemented IEnumeratedDeviceEx
        /// members, such as SetIsAvailable.
        /// </summary>
        private IEnumeratedDeviceEx EnumeratedDeviceEx => this;

        /// <inheritdoc />
        public int Index { get; }

        /// <inheritdoc />
        public object Tag { get; set; }

        /// <inheritdoc />
        public string Win32DevicePath => _devicePath;

        /// <inheritdoc />
        public bool AreLedsAvailable
        {
            get
            {
                // Compares against false, so an unknown (null) flag does not rule out LEDs; only a
                // device known to be unavailable does.
                if (_availableInfo.IsAvailable == false)
                {
                    return false;
                }
                if (_led == null)
                {
                    return false;
                }
                // note:
                //  if we don't have the version, we don't know if the device is BLE capable
                //  (note:) don't use NrfVersion, because it will retrieve DeviceInfo
                if (HasDeviceInfo && DeviceInfo.NrfVersion == null)
                {
                    return false; // we know the firmware is incompatible
                }
                return true;
            }
        }

        public ILedControl LED
        {
            [DebuggerStepThrough]
            get
            {
                // Throws rather than returning null, so callers should check AreLedsAvailable
                // first. That property runs the same checks and additionally looks at the
                // availability flag.
                if (_led == null)
                {
                    throw new InvalidOperationException("LED is not available on invalid device");
                }
                // note:
                //  if we don't have the version, we don't know if the device is BLE capable
                //  (note:) don't use NrfVersion, because it will retrieve DeviceInfo
                if (HasDeviceInfo && DeviceInfo.NrfVersion == null)
                {
                    throw new InvalidOperationException("LED not available on AirLink-1");
                }
                return _led;
            }
        }

        /// <inheritdoc />
        public bool IsAvailable
        {
            [DebuggerStepThrough]
            get
            {
                // A known flag is returned without touching the device.
                if (_availableInfo.IsAvailable != null)
                {
                    return _availableInfo.IsAvailable.Value;
                }
                try
                {
                    // Probes without requesting an exception: for a missing or busy device, the
                    // handlers in LoadDeviceInfo update _availableInfo and return normally. Other
                    // exceptions from the probe are not caught here.
                    LoadDeviceInfo(false);
                }
                catch (DeviceNotAvailableException)
                {
                    // swallow - assume that LoadDeviceInfo has set correct available info
                }
                return _availableInfo.IsAvailable.Value;
            }
        }

        /// <inheritdoc />
        public AvailableReason AvailableReason
        {
            [DebuggerStepThrough]
            get => _availableInfo.Reason;
        }

        /// <inheritdoc />
        public string AvailableReasonText
        {
            [DebuggerStepThrough]
            get => _availableInfo.AvailableReasonText;
        }

        /// <inheritdoc />
        public IDeviceInfo DeviceInfo
        {
            [DebuggerStepThrough]
            get
            {
                if (_deviceInfo == null)
                {
                    // A device already known to be unavailable is not probed again; the getter
                    // simply returns null.
                    if ((_availableInfo.IsAvailable != null) && !_availableInfo.IsAvailable.Value)
                    {
                        return null;
                    }
                    try
                    {
                        // Any failure, including the DeviceNotAvailableException this call asks
                        // for, becomes a null result. LoadDeviceInfo has already recorded the
                        // availability reason by then.
                        LoadDeviceInfo(true);
                    }
                    // ReSharper disable once EmptyGeneralCatchClause
                    catch (Exception)
                    {
                        return null;
                    }
                }
                return _deviceInfo;
            }
        }

        /// <inheritdoc />
        public bool HasDeviceInfo
        {
            // Unlike DeviceInfo, this never starts a load. The LED checks rely on that so they
            // never talk to the device.
            [DebuggerStepThrough]
            get => _deviceInfo != null;
        }

        /// <inheritdoc />
        public bool NeedsFirmwareUpdate
        {
            get
            {
                // Reading DeviceInfo may load it from the device. Null info, from an unavailable
                // device or a failed load, counts as needing an update.
                if (DeviceInfo == null)
                {
                    return true; // always upgrade if no DeviceInfo (i.e wrong version of nRF)
                }

                // If the supported NRF version from the device and the PIC version is the same, we don't
                // need an update
                if (DeviceInfo.PicInfo.Version != DeviceInfo.NrfVersion)
                {
                    // PIC and nRF report different versions, e.g. 2.1 against 2.0, so the pair is
                    // out of step and needs updating.
                    return true;
                }
                // Both versions agree but may still be too old: if both are below
                // CpdInternalConsts.FirmwareVersions.SupportedFirmwareVersion, the result is true.
                if (DeviceInfo.PicInfo.Version < CpdInternalConsts.FirmwareVersions.SupportedFirmwareVersion)
                {
                    return true;
                }
                return false;
            }
        }

        public EnumeratedDevice(IUsbDeviceFactory usbDeviceFactory, string devicePath, int index, bool available)
        {
            _usbDeviceFactory = usbDeviceFactory ?? throw new ArgumentNullException(nameof(usbDeviceFactory));
            _devicePath = devicePath ?? throw new ArgumentNullException(nameof(devicePath));
            Index = index;

            // The flag sets the starting state. An available device gets a USB-backed LED
            // controller and reason Available; an unavailable one gets reason InvalidDevice and no
            // LEDs.
            if (available)
            {
                // The controller receives GetUsbDevice rather than a device, so no USB handle is
                // created until LEDs are actually set.
                _led = new LedControlConditional(GetUsbDevice);
                _availableInfo = new AvailableInfo(true, AvailableReason.Available);
            }
            else
            {
                _availableInfo = new AvailableInfo(false, AvailableReason.InvalidDevice);
                _led = null;
            }
            Logger.Debug("Instantiating {0}(index: {1})", GetType().Name, index);
        }

        public IDevice GetUsbDevice()
        {
            // Later calls return this same instance until DisposeDevice clears it.
            if (_device != null)
            {
                ApiLoggingHelpers.LogApiCall(Logger, "GetUsbDevice() - cached instance");
                return _device;
            }
            ApiLoggingHelpers.LogApiCall(Logger, "GetUsbDevice() - Creating instance : {0}", _devicePath);
            _device = _usbDeviceFactory.CreateUsbDevice(_devicePath, Index);
            // Creating the handle also installs a fresh USB-backed LED controller. This replaces
            // whatever was set before, including an HCI controller from EnableLedsBle and the null
            // of an unavailable device.
            _led = new LedControlConditional(GetUsbDevice);
            return _device;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        T IEnumeratedDeviceEx.GetByType<T>()
        {
            // Only these two types are supported. Each call initializes the shared cached device
            // and wraps it in new protocol objects; any other T gives null.
            if (typeof(T) == typeof(IAirLink)) // ReSharper disable once PossibleNullReferenceException
            {
                var device = GetUsbDevice();
                device.Initialize();
                return new AirLink(new AirLinkProtocol(device)) as T;
            }
            if (typeof(T) == typeof(IAirLinkProtocol))
            {
                var device = GetUsbDevice();
                device.Initialize();
                return new AirLinkProtocol(device) as T;
            }
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IEnumeratedDeviceEx.EnableLedsBle(IHciLayer hciLayer)
        {
            if (hciLayer == null)
            {
                throw new ArgumentNullException(nameof(hciLayer));
            }
            // Routes later LED calls over the given HCI layer instead of the USB device. A later
            // first call to GetUsbDevice switches back to USB.
            _led = new LedControlHci(hciLayer);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IEnumeratedDeviceEx.EnableLedsLegacy(IDevice device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            // Restores the USB-backed controller, which fetches the device through GetUsbDevice on
            // every LED call.
            _led = new LedControlConditional(GetUsbDevice);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        void IEnumeratedDeviceEx.SetIsAvailable(AvailableReason reason, string reasonText)
        {
            Logger.Debug("SetIsAvailable({0}, '{1}')", reason, reasonText ?? string.Empty);
            // The flag comes from the reason: only AvailableReason.Available marks the device
            // available. A null text is replaced in the AvailableInfo constructor by the standard
            // text for that reason.
            _availableInfo = new AvailableInfo(reason == AvailableReason.Available, reason, reasonText);
        }

        /// <summary>
        /// Queries the device info and leaves the device open or closed as it found it. With
        /// throwDeviceNotAvailableException false, a missing or busy device only updates the
        /// availability state, and the method returns with _deviceInfo null. With true, the same
        /// update happens and then a DeviceNotAvailableException is thrown. Other exceptions pass
        /// through unchanged.
        /// </summary>
        private void LoadDeviceInfo(bool throwDeviceNotAvailableException)
        {
            ApiLoggingHelpers.LogApiCall(Logger, $"LoadDeviceInfo(throw: {throwDeviceNotAvailableException})");
            IDevice device = null;
            var wasInitialized = false;
            try
            {
                // The old info is dropped first, so a failed load leaves no stale info behind.
                DisposeDeviceInfo();
                DeviceEnumerator.SingleAirlinkFound = this;
                device = GetUsbDevice();
                // Temporarily get exclusive ownership of the NoahLINK Wireless USB device
                wasInitialized = device.IsInitialized;
                // Remembers whether this call opened the device, so the finally block closes only
                // what this call opened.
                if (!wasInitialized)
                {
                    Logger.Debug("Temporarily initializing NoahLINK Wireless");
                    device.Initialize();
                }
                var wasRebooted = device.WasRebooted;
                if (wasRebooted)
                {
                    Logger.Debug(
                        "LoadDeviceInfo: NoahLINK Wireless has already been booted. Skipping safe-reboot sequence");
                }
                wasRebooted = false;
                var airLink = new AirLink(new AirLinkProtocol(device));
                // Receives false as its second argument in every case, because the flag is reset
                // just above; the value read from the device only drives the log message.
                airLink.ConnectToAirLink(false, wasRebooted);
                _deviceInfo = Nibelung.CPD.DeviceInfo.CreateAndQuery(airLink, ReInitializeCallback);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // FileNotFoundException derives from IOException, so it must be caught before the
                // IOException clause; otherwise a missing device would be reported as already in
                // use.
                var exceptionToThrow = HandleInvalidDeviceException(throwDeviceNotAvailableException, ex);
                if (exceptionToThrow != null)
                {
                    throw exceptionToThrow;
                }
            }
            catch (System.IO.IOException ex)
            {
                // Any other IOException is treated as the device being in use.
                var exceptionToThrow = HandleDeviceAlreadyInUseException(throwDeviceNotAvailableException, ex);
                if (exceptionToThrow != null)
                {
                    throw exceptionToThrow;
                }
            }
            finally // in case GetHardwareInfo failed while this was the temporary owner
            {
                // Runs on success and failure alike, so a device opened only for this query is not
                // left open.
                if (device != null && !wasInitialized)
                {
                    Logger.Debug("Closing NoahLINK Wireless again");
                    device.Close();
                }
            }
        }

        /// <summary>
        /// Marks the device AlreadyConnected. It then returns null when no exception was requested,
        /// or an exception for the caller to throw that keeps the caught one as its inner
        /// exception.
        /// </summary>
        private Exception HandleDeviceAlreadyInUseException(bool throwDeviceNotAvailableException, System.IO.IOException ex)
        {
            Logger.Trace(ex, "HandleDeviceAlreadyInUseException IO-Exception: " + ex.Message);
            EnumeratedDeviceEx.SetIsAvailable(AvailableReason.AlreadyConnected);
            Logger.Debug("NoahLINK Wireless already in use");
            if (!throwDeviceNotAvailableException)
            {
                return null;
            }
            return new DeviceNotAvailableException(DeviceNotAvailableException.NotAvailableReason.DeviceAlreadyInUse, ex);
        }

        /// <summary>
        /// Same pattern for a missing device, with reason InvalidDevice. The message is logged as
        /// an error only when an exception was requested, otherwise at debug level. The caught
        /// exception is not attached to the one returned.
        /// </summary>
        private Exception HandleInvalidDeviceException(bool throwDeviceNotAvailableException, System.IO.FileNotFoundException ex)
        {
            Logger.Trace(ex, "HandleInvalidDeviceException IO-Exception: " + ex.Message);
            EnumeratedDeviceEx.SetIsAvailable(AvailableReason.InvalidDevice);
            var logLevel = throwDeviceNotAvailableException ? LogLevel.Error : LogLevel.Debug;
            Logger.Log(logLevel, "NoahLINK Wireless not found");
            if (!throwDeviceNotAvailableException)
            {
                return null;
            }
            return new DeviceNotAvailableException(DeviceNotAvailableException.NotAvailableReason.DeviceNotFound);
        }

        /// <summary>
        /// Passed to DeviceInfo.CreateAndQuery. It reloads with exceptions enabled, and because
        /// every load starts by disposing the current info, that info object is disposed and
        /// replaced.
        /// </summary>
        private void ReInitializeCallback()
        {
            Logger.Debug("ReInitializeCallback()");
            LoadDeviceInfo(true);
        }

        private void DisposeDeviceInfo()
        {
            try
            {
                // The field is cleared before Dispose runs, so even a throwing Dispose leaves no
                // disposed object in _deviceInfo; the exception is only logged.
                var deviceInfo = _deviceInfo;
                if (deviceInfo != null)
                {
                    _deviceInfo = null;
                    deviceInfo.Dispose();
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "DisposeDeviceInfo exception");
            }
        }

        private void DisposeDevice()
        {
            try
            {
                var device = _device;
                if (device != null)
                {
                    // An attached device is not disposed, but the reference is dropped either way,
                    // so the next GetUsbDevice creates a new handle.
                    if (!_device.IsAttached)
                    {
                        device.Dispose();
                    }
                    else
                    {
                        Logger.Debug("DisposeDevice: Skipping Owned device: {0}", device.DevicePath);
                    }
                    _device = null;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, "DisposeDevice exception");
            }
        }

        #region IEquatable/Equals

        /// <summary >Checks if this <see cref="EnumeratedDevice" /> instance <i>represent</i> the same underlying
        ///     NoahLINK Wireless, as another instance of IEnumeratedDevice. I.e. it checks if both the
        ///     device info and the Windows DevicePath are equal.
        /// </summary>
        /// <param name="other">The other instance to compare with</param>
        /// <returns><c>true</c> if the two instances represents the same underlying NoahLINK Wireless; otherwise <c>false</c></returns>
        public bool Equals(IEnumeratedDevice other)
        {
            // Only another EnumeratedDevice can be equal; an EnumeratedHidDevice or any other
            // IEnumeratedDevice always compares unequal.
            var otherEnumeratedDevice = other as EnumeratedDevice;
            return otherEnumeratedDevice != null && Equals(otherEnumeratedDevice);
        }

        private bool Equals(EnumeratedDevice other)
        {
            // Two instances with no info loaded are equal when their paths match under invariant
            // culture. Once only one of them has info, they compare unequal.
            return Equals(_deviceInfo, other._deviceInfo) &&
                   string.Equals(_devicePath, other._devicePath, StringComparison.InvariantCulture);
        }

        /// <summary >Checks if this <see cref="EnumeratedDevice" /> instance <i>represent</i> the same underlying
        ///     NoahLINK Wireless, as another instance of IEnumeratedDevice. I.e. it checks if both the
        ///     device info and the Windows DevicePath are equal.
        /// </summary>
        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            var otherEnumeratedDevice = obj as EnumeratedDevice;
            return otherEnumeratedDevice != null && Equals(otherEnumeratedDevice);
        }

        public static bool operator ==(EnumeratedDevice left, EnumeratedDevice right)
        {
            // Resolves to the static object.Equals, which handles null on either side before
            // calling the virtual Equals.
            return Equals(left, right);
        }

        public static bool operator !=(EnumeratedDevice left, EnumeratedDevice right)
        {
            return !Equals(left, right);
        }

        /// <summary >Gets the hash code of this instance. Based on the device info and the device path, like
        ///     <see cref="Equals(EnumeratedDevice)" />.
        /// </summary>
        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // Prime-multiply-and-xor combination. Because _deviceInfo is loaded and cleared
                // over the object's life, the same instance hashes differently before and after a
                // load or Dispose.
                return ((_deviceInfo != null ? _deviceInfo.GetHashCode() : 0) * 397) ^
                       (_devicePath != null ? _devicePath.GetHashCode() : 0);
            }
        }

        #endregion IEquatable/Equals

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Device info is printed only when it is already loaded; HasDeviceInfo never starts a
            // query.
            if (IsAvailable && HasDeviceInfo)
            {
                return $"Index: {Index}, Info: {DeviceInfo}";
            }
            else
            {
                return $"N/A ({_availableInfo.AvailableReasonText})";
            }
        }

        public void Dispose()
        {
            ApiLoggingHelpers.LogApiCall(Logger, "EnumeratedDevice.Dispose() - " + _devicePath);
            DisposeDevice();
            DisposeDeviceInfo();
            // Availability is reset to Available. After Dispose, the next DeviceInfo read
            // therefore finds no info, sees a usable device and queries it afresh.
            _availableInfo = new AvailableInfo(true, AvailableReason.Available);
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Immutable availability snapshot; a null text is replaced by DeviceHelpers' standard text
        /// for the reason.
        /// </summary>
        private class AvailableInfo
        {
            public bool? IsAvailable { get; }

            public AvailableReason Reason { get; }

            public string AvailableReasonText { get; }

            public AvailableInfo(bool? isAvailable, AvailableReason reason, string availableReasonText = null)
            {
                IsAvailable = isAvailable;
                Reason = reason;
                AvailableReasonText = availableReasonText ?? DeviceHelpers.GetStdAvailableReasonText(reason);
            }

            [ExcludeFromCodeCoverage]
            public override string ToString()
            {
                return
                    $"IsAvailable: {IsAvailable}, Reason: {Reason}, AvailableReasonText: {AvailableReasonText}";
            }
        }
    }
}
