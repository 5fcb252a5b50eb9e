/*
 * Stands for a device enumerated over HID rather than as a NoahLINK Wireless USB device. It is
 * always unavailable with reason InvalidDevice and always reports that it needs a firmware update.
 * Device info and LED control are not offered: their getters throw DeviceNotAvailableException.
 * The only live query reads the bootloader id and version; on first access a HID device is opened,
 * queried with PicBootloader and disposed. Identity rests on the Win32 device path alone.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Device.HID;
using CyveZo.Nibelung.NoahLink;
using Nibelung.CPD.Exceptions;
using Nibelung.CPD.Internal;

namespace Nibelung.CPD
{
    /// <inheritdoc cref="IEnumeratedDevice" />
    /// <inheritdoc cref="IEnumeratedDeviceHid" />
    internal sealed class EnumeratedHidDevice : IEnumeratedDeviceHid
    // ReSharper restore RedundantNameQualifier
    {
        /// <summary>
        /// Both stay null until GetBootloaderInfo runs. _bootloaderId also serves as the
        /// already-queried marker for both properties.
        /// </summary>
        private string _bootloaderId;
        private Version _bootloaderVersion;

        /// <inheritdoc />
        public bool IsAvailable { get; }

        /// <inheritdoc />
        public AvailableReason AvailableReason { get; }

        /// <inheritdoc />
        public string AvailableReasonText { get; }

        /// <inheritdoc />
        public int Index { get; }

        /// <inheritdoc />
        public IDeviceInfo DeviceInfo => throw new DeviceNotAvailableException(DeviceNotAvailableException.NotAvailableReason.DeviceIsInvalid);

        /// <inheritdoc />
        public bool HasDeviceInfo => false;

        /// <inheritdoc />
        public string Win32DevicePath { get; }

        /// <inheritdoc />
        public string BootloaderId
        {
            get
            {
                if (_bootloaderId == null)
                {
                    // If the query yields a null id, every later read queries the device again.
                    GetBootloaderInfo();
                }
                return _bootloaderId;
            }
        }

        /// <inheritdoc />
        public Version BootloaderVersion
        {
            get
            {
                // Checks the id, not the version, so both values come from the same query.
                if (_bootloaderId == null)
                {
                    GetBootloaderInfo();
                }
                return _bootloaderVersion;
            }
        }

        /// <inheritdoc />
        public bool AreLedsAvailable => false;

        /// <inheritdoc />
        public ILedControl LED => throw new DeviceNotAvailableException(DeviceNotAvailableException.NotAvailableReason.NoLEDControls);

        /// <inheritdoc />
        public object Tag { get; set; }

        /// <inheritdoc />
        public bool NeedsFirmwareUpdate => true;

        public EnumeratedHidDevice(string devicePath, int index)
        {
            // All state is fixed here; nothing in the class changes availability afterwards.
            Win32DevicePath = devicePath ?? throw new ArgumentNullException(nameof(devicePath));
            Index = index;
            IsAvailable = false;
            AvailableReason = AvailableReason.InvalidDevice;
            AvailableReasonText = DeviceHelpers.GetStdAvailableReasonText(AvailableReason);
        }

        private void GetBootloaderInfo()
        {
            // The HID device exists only for this query and is disposed by the using block, so no
            // handle stays open between reads. Exceptions from opening or querying reach the
            // property caller.
            using (var device = CreateHidDevice())
            {
                device.Initialize();
                var bootloader = new PicBootloader(device);
                var bootloaderInfo = bootloader.QueryDevice();
                _bootloaderId = bootloaderInfo.BootloaderId;
                _bootloaderVersion = bootloaderInfo.BootloaderVersion;
            }
        }

        private IHidDevice CreateHidDevice()
        {
            return new HidDevice(Win32DevicePath);
        }

        /// <inheritdoc />
        public bool Equals(IEnumeratedDevice other)
        {
            var otherEnumeratedHidDevice = other as EnumeratedHidDevice;
            return otherEnumeratedHidDevice != null && Equals(otherEnumeratedHidDevice);
        }

        private bool Equals(EnumeratedHidDevice other)
        {
            // Equality compares only the hash codes of the two device paths, matching GetHashCode
            // below.
            return GetHashCode() == other.GetHashCode();
        }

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
            var otherEnumeratedHidDevice = obj as EnumeratedHidDevice;
            return otherEnumeratedHidDevice != null && Equals(otherEnumeratedHidDevice);
        }

        public static bool operator ==(EnumeratedHidDevice left, EnumeratedHidDevice right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(EnumeratedHidDevice left, EnumeratedHidDevice right)
        {
            return !Equals(left, right);
        }

        /// <summary >Gets the hash code of this instance. Based on the device path.</summary>
        /// <inheritdoc />
        public override int GetHashCode()
        {
            // The path is never null, because the constructor rejects null.
            return Win32DevicePath.GetHashCode();
        }

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Index: {Index}, Win32DevicePath: {Win32DevicePath}";
        }

        /// <summary>
        /// Nothing to release, since the HID device is created and disposed inside each bootloader
        /// query.
        /// </summary>
        public void Dispose()
        {
            // do nothing
        }
    }
}
