using System;
using System.Collections.Generic;
using System.Linq;
using Nibelung.CPD.Exceptions;

namespace Nibelung.CPD
{
    /// <summary>
    /// Provides basic implementation of IDeviceEnumerator
    /// </summary>
    public abstract class DeviceEnumeratorBase : IDeviceEnumerator
    {
        /// <summary>
        /// Device cache
        /// </summary>
        protected List<IEnumeratedDevice> Devices { get; set; }

        protected DeviceEnumeratorBase()
        {
            Devices = new List<IEnumeratedDevice>();
        }

        /// <summary>
        /// EnumerateAllDevices-implementation
        /// </summary>
        public virtual IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle, bool includeBrickedDevices)
        {
            // The bus is scanned again only when the cache is empty or bricked devices are asked
            // for; otherwise the cached list is filtered. The non-short-circuit | gives the same
            // result as ||, since both operands are plain booleans.
            if (!Devices.Any() | includeBrickedDevices)
            {
                EnumerateDevicesWorker(includeBrickedDevices);
            }

            // Sorting puts the device with the newest firmware first, so callers that take the
            // first element get the most useful adapter.
            return Devices
                .Where(d => EnumerateFilter(includeNonBle, includeBrickedDevices, d))
                .OrderBy(d => GetDeviceUsefullness(d))
                .ToArray();
        }

        /// <summary>
        /// Gets a value indicating how useful the device is. A lower number means a more useful device i.e. a device with a later firmware-version. 
        /// </summary>
        protected virtual int GetDeviceUsefullness(IEnumeratedDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");

            if (!device.HasDeviceInfo || !device.DeviceInfo.IsBle)
            {
                // Devices with no info or without BLE sort last.
                return int.MaxValue;
            }

            Version firmwareVersion = device.DeviceInfo.PicInfo.Version;
            // Higher versions give lower scores: 2.17 gives (255-2)*255 + (255-17) = 64515 + 238 =
            // 64753, and 2.9 gives 64515 + 246 = 64761, so 2.17 comes first. Both parts must stay
            // at or below 255 for the order to hold.
            return (0xFF - firmwareVersion.Major) * 0xFF + (0xFF - firmwareVersion.Minor);
        }

        /// <summary>
        /// Abstract method to be implemented by deriving classes to enumerate actual devices/
        /// </summary>
        protected abstract void EnumerateDevicesWorker(bool includeBrickedDevices);

        /// <summary>
        /// Decides if a device should be included in result set
        /// </summary>
        /// <param name="includeNonBle">Should also include NoahLINK(TM) Wireless 2.x devices but should still only allow connection initiation to NoahLINK(TM) Wireless 3.x</param>
        /// <param name="includeBrickedDevices">Do include devices that requires firmware update</param>
        /// <param name="device"></param>
        /// <returns>True if the device should be included</returns>
        protected virtual bool EnumerateFilter(bool includeNonBle, bool includeBrickedDevices, IEnumeratedDevice device)
        {
            if (device == null) throw new ArgumentNullException("device");

            // Bricked devices are returned only when asked for; they have no usable device info
            // for the checks below.
            if (includeBrickedDevices && device.AvailableReason == AvailableReason.InvalidDevice) return true;

            if (device.AvailableReason != AvailableReason.InvalidDevice)
            {
                var deviceInfo = device.DeviceInfo;
                // A device whose info has not been queried yet is kept rather than dropped.
                if (deviceInfo == null) return true;
                if (deviceInfo.IsInvalid) return false;
                // A BLE device is always kept; a non-BLE device is kept only when includeNonBle is
                // set.
                if (deviceInfo.IsBle | includeNonBle) return true;
            }

            return false;
        }

        /// <summary>
        /// Clears internal device cache
        /// </summary>
        public virtual void Clear()
        {
            Devices.Clear();
        }

        /// <summary>
        /// Will enumerate the devices available on the bus, like EnumerateDevices(false, false)
        /// </summary>
        /// <returns>Devices found</returns>
        /// <remarks>Must support passing invalid invocations</remarks>
        public virtual IEnumeratedDevice[] EnumerateDevices()
        {
            return EnumerateAllDevices(false, false);
        }

        /// <summary>
        /// Will enumerate the devices available on the bus, like EnumerateDevices(includeNonBle, false)
        /// </summary>
        /// <returns>Devices found</returns>
        /// <remarks>Must support passing invalid invocations</remarks>
        public virtual IEnumeratedDevice[] EnumerateAllDevices(bool includeNonBle)
        {
            return EnumerateAllDevices(includeNonBle, false);
        }

        /// <summary>
        /// Will enumerate the devices available on the bus, and checks that only one NoahLINK(TM) Wireless can be found
        /// </summary>
        /// <returns>The only NoahLINK(TM) Wireless found</returns>
        /// <remarks>
        /// Will throw NoNoahLinkWirelessFoundException if no noahlink found.
        /// Will throw NoahLinkException if more than one noahlink found.
        /// Must support passing invalid invocations
        /// </remarks>
        public virtual IEnumeratedDevice GetExactlyOneNoahLinkWireless()
        {
            var devices = EnumerateAllDevices(false, false);

            // Checks run on the filtered, default list, so non-BLE and bricked adapters neither
            // satisfy nor break the one-device rule.
            if (!devices.Any()) throw new NoNoahLINKWirelessFoundException("Cannot find NoahLINK Wireless");
            if (devices.Length > 1) throw new MultipleNoahLINKWiressException("More than one NoahLINK Wireless found");

            return devices.First();
        }

        /// <summary>
        /// Internal clean-up helper method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Devices.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
