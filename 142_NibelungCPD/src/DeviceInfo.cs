/*
 * Describes one attached device by querying it once, through CreateAndQuery, for PIC and NRF
 * firmware versions, BLE compatibility, serial number and, when supported, the electronic label.
 * The results are cached in fields and served by getters that throw ObjectDisposedException after
 * Dispose. A failed query does not throw; it leaves the instance marked invalid with placeholder
 * values. Equality compares only serial number and detailed version.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using NLog;
using CyveZo.Nibelung.NoahLink;
using Nibelung.CPD.Exceptions;

namespace Nibelung.CPD
{
    internal sealed class DeviceInfo : IDeviceInfo, IEquatable<IDeviceInfo>
    {
        private static readonly Version Version00 = new Version(0, 0);
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private Firmware _firmware;
        private ElectronicLabelCollection _electronicLabelCollection;
        private bool _disposed;
        private string _firmwareVersion;
        private Version _firmwareVersionNumber;
        private bool _isBle;
        private string _detailedVersion;
        private Version _nrfVersion;
        private PicInfo _picInfo;
        private string _serialNumber;
        private string _deviceTypeName;
        private bool _isInvalid;
        private Action _invalidateCallback;

        public IFirmware Firmware
        {
            get { NotDisposed(); return _firmware; }
        }

        public string FirmwareVersion
        {
            get { NotDisposed(); return _firmwareVersion; }
        }

        public Version FirmwareVersionNumber
        {
            get { NotDisposed(); return _firmwareVersionNumber; }
        }

        public bool IsBle
        {
            get { NotDisposed(); return _isBle; }
        }

        public bool IsInvalid
        {
            get { NotDisposed(); return _isInvalid; }
        }

        public string DetailedVersion
        {
            get { NotDisposed(); return _detailedVersion; }
        }

        public Version NrfVersion
        {
            get
            {
                NotDisposed();
                // A stored version of 0.0 is reported as null, so callers see null both when the
                // device reports 0.0 and after a failed query.
                return _nrfVersion == Version00 ? null : _nrfVersion;
            }
        }

        public IPicInfo PicInfo
        {
            get { NotDisposed(); return _picInfo; }
        }

        public string SerialNumber
        {
            get { NotDisposed(); return _serialNumber; }
        }

        public string DeviceTypeName
        {
            get { NotDisposed(); return _deviceTypeName; }
        }

        public bool IsElectronicLabelAvailable
        {
            get { NotDisposed(); return _electronicLabelCollection != null; }
        }

        public IElectronicLabelCollection ElectronicLabel
        {
            get
            {
                NotDisposed();
                // Callers should check IsElectronicLabelAvailable first; the label is present only
                // when the device qualified and the flash parse succeeded.
                if (!IsElectronicLabelAvailable) throw new InvalidOperationException("ElectronicLabel is not available");
                return _electronicLabelCollection;
            }
        }

        private DeviceInfo(Action invalidateCallback)
        {
            Logger.Debug("Instantiating {0}()", GetType().Name);
            _invalidateCallback = invalidateCallback;
        }

        internal static IDeviceInfo CreateAndQuery(IAirLink airLink, Action invalidateCallback)
        {
            if (airLink == null) throw new ArgumentNullException("airLink");
            Logger.Debug("DeviceInfo.CreateAndQuery()");
            // The instance exists before the query so it can be disposed if an exception escapes
            // QueryDevice.
            var deviceInfo = new DeviceInfo(invalidateCallback);

            try
            {
                deviceInfo.QueryDevice(airLink);
            }
            catch (Exception ex)
            {
                deviceInfo.Dispose();
                // ExceptionDispatchInfo rethrows with the original stack trace; the compiler
                // cannot see that Throw never returns, so the plain throw only keeps the catch
                // block from falling through.
                ExceptionDispatchInfo.Capture(ex).Throw();
                throw;
            }

            return deviceInfo;
        }

        /// <summary>
        /// Forwards to the callback given at creation; after Dispose the callback is null and this
        /// does nothing. Callback exceptions are swallowed, and all but DeviceNotAvailableException
        /// are logged as warnings.
        /// </summary>
        public void Invalidate()
        {
            if (_invalidateCallback != null)
            {
                try
                {
                    _invalidateCallback();
                }
                catch (Exception ex)
                {
                    if (!(ex is DeviceNotAvailableException)) Logger.Warn(ex, "Invalidate-callback throw exception");
                }
            }
        }

        private bool CouldElectronicLabelBeAvailable
        {
            get
            {
                // Requires a BLE device and PIC firmware at or above VersionNeededForEccInfo
                // (2.10); PIC 2.9, for example, gives false and no flash read is attempted.
                if (!IsBle) return false;
                if (PicInfo.Version < CpdInternalConsts.FirmwareVersions.VersionNeededForEccInfo) return false;
                return true;
            }
        }

        private void QueryDevice(IAirLink airLink)
        {
            // FirmwareVersion is null only before a query has run, so this body runs once per
            // instance.
            if (FirmwareVersion == null)
            {
                try
                {
                    var picInfo = airLink.GetFirmwareVersion(false);
                    _nrfVersion = airLink.GetNrfVersion(false);

                    // Order matters: _picInfo and _isBle must be set before SafeGetSerialNumber,
                    // the NrfVersion text and CouldElectronicLabelBeAvailable, which read them
                    // through the getters.
                    _picInfo = new PicInfo(picInfo.Version, picInfo.FirmwareName);
                    _isBle = airLink.IsCompatibleAirLink;
                    _serialNumber = SafeGetSerialNumber(airLink);
                    _deviceTypeName = picInfo.AirLinkTypeName;

                    string nrfString = NrfVersion == null
                                           ? ""
                                           : " " + NrfVersion.ToString();

                    // With a type name of NL, NRF version 3.1 and a BLE device this yields "NL
                    // 3.1, BLE"; without an NRF version the space and number are left out.
                    _firmwareVersion = _deviceTypeName + nrfString + ", " + (IsBle ? "BLE" : "Non-BLE");
                    _firmwareVersionNumber = picInfo.Version;
                    _detailedVersion = string.Format("{0} PIC: {1}, NRF: {2}, BLE: {3}", _deviceTypeName, PicInfo, NrfVersion, IsBle);
                    if (CouldElectronicLabelBeAvailable) PopulateElectronicLabel(airLink);
                    _isInvalid = false;
                    _firmware = new Firmware(PicInfo, this, airLink.Device);
                }
                catch (Exception ex)
                {
                    // Any failure above lands here and marks the device invalid, with PIC version
                    // 0.0 and unknown texts; Firmware is still created, but without PicInfo, so it
                    // is set on both paths.
                    Logger.Warn(ex, "Error detecting NoahLINK Wireless {0}", ex.Message);
                    _isBle = false;
                    _nrfVersion = null;
                    _serialNumber = null;
                    _isInvalid = true;
                    _picInfo = new PicInfo(Version00, "Unknown");
                    _firmwareVersion = _detailedVersion = "<Unknown>";
                    _firmwareVersionNumber = null;
                    _electronicLabelCollection = null;
                    _firmware = new Firmware(null, this, airLink.Device);
                }
            }
        }

        private void PopulateElectronicLabel(IAirLink airLink)
        {
            string errorMessage;
            // LoadAndParseEcc returns null on any failure and its error message is not used here;
            // a null result leaves IsElectronicLabelAvailable false.
            _electronicLabelCollection = EccHelpers.LoadAndParseEcc(airLink, out errorMessage);
            if (_electronicLabelCollection == null)
            {
                Logger.Warn("Failed to read the electronic label from the device");
                _electronicLabelCollection = null;
            }
        }

        private string SafeGetSerialNumber(IAirLink airLink)
        {
            try
            {
                // Non-BLE devices get no serial number, and a failed read is logged and also
                // yields null instead of failing the whole query.
                return !IsBle ? null : airLink.GetPicSerialNumber(false);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "Error getting NoahLINK Wireless serial number");
                return null;
            }
        }

        private void NotDisposed()
        {
            if (_disposed) throw new ObjectDisposedException("DeviceInfo has been disposed");
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return FirmwareVersion;
        }

        public bool Equals(IDeviceInfo other)
        {
            // Only DeviceInfo instances can compare equal; any other IDeviceInfo implementation
            // gives false.
            var di = other as DeviceInfo; return di != null && Equals(di);
        }

        private bool Equals(DeviceInfo other)
        {
            if (null == other) return false;

            // Two non-BLE devices with null serials and the same detailed version therefore
            // compare equal.
            return string.Equals(_serialNumber, other._serialNumber, StringComparison.InvariantCulture) &&
                   string.Equals(_detailedVersion, other._detailedVersion, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (null == obj) return false;
            if (ReferenceEquals(this, obj)) return true;
            var di = obj as DeviceInfo; return di != null && Equals(di);
        }

        public static bool operator ==(DeviceInfo left, DeviceInfo right)
        {
            // object.Equals handles null operands before calling the Equals override.
            return Equals(left, right);
        }

        public static bool operator !=(DeviceInfo left, DeviceInfo right)
        {
            return !Equals(left, right);
        }

        public override int GetHashCode()
        {
            // Uses the same two fields that Equals compares.
            return (_serialNumber != null ? _serialNumber.GetHashCode() : 0) * 397 ^ (_detailedVersion != null ? _detailedVersion.GetHashCode() : 0);
        }

        public void Dispose()
        {
            // Repeat calls do nothing. _serialNumber and _detailedVersion are kept, so Equals and
            // GetHashCode still work after disposal while the getters and ToString throw.
            if (!_disposed)
            {
                _disposed = true;
                _firmware = null;
                _nrfVersion = null;
                _picInfo = null;
                _electronicLabelCollection = null;
                _invalidateCallback = null;
                _firmwareVersion = null;
            }
        }
    }
}
