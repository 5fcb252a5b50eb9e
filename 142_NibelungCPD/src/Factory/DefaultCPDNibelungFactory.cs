/*
 * Supplies the default steps for starting CPD on a device: checking an enumerated device's
 * firmware, creating the abstract factory for a device, and creating the extender from that
 * factory and a host. Each member is virtual, so a subclass can replace any single step.
 */
namespace Nibelung.CPD.Factory
{
    using System;
    using NLog;
    using CyveZo.Nibelung;
    using CyveZo.Nibelung.Core.Device;

    public class DefaultCPDNibelungFactory : ICPDNibelungFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public virtual ValidateDeviceResult ValidateEnumeratedDevice(IEnumeratedDevice enumeratedDevice)
        {
            if (enumeratedDevice == null)
            {
                throw new ArgumentNullException(nameof(enumeratedDevice));
            }

            // Only BLE devices that report device info are checked; a null DeviceInfo or a non-BLE
            // device is treated as valid.
            if (enumeratedDevice.DeviceInfo != null && enumeratedDevice.DeviceInfo.IsBle)
            {
                // The PIC and NRF firmware must report the same version; this runs before the age
                // check, so a device that is both mismatched and too old returns FirmwareMismatch.
                if (enumeratedDevice.DeviceInfo.PicInfo.Version != enumeratedDevice.DeviceInfo.NrfVersion)
                {
                    Logger.Warn("ValidateEnumeratedDevice: Firmware mismatch. PIC Firmware: {0}, NRF Firmware: {1}",
                        enumeratedDevice.DeviceInfo.PicInfo.Version,
                        enumeratedDevice.DeviceInfo.NrfVersion);
                    return ValidateDeviceResult.FirmwareMismatch;
                }

                // The two versions are equal at this point, so comparing only the PIC version with
                // the supported minimum covers both chips.
                if (enumeratedDevice.DeviceInfo.PicInfo.Version < CpdInternalConsts.FirmwareVersions.SupportedFirmwareVersion)
                {
                    Logger.Warn("NoahLINK Wireless Firmware version {0} or higher needed to start CPD (is version {1})", CpdInternalConsts.FirmwareVersions.SupportedFirmwareVersion, enumeratedDevice.DeviceInfo.PicInfo.Version);
                    return ValidateDeviceResult.FirmwareTooOld;
                }
            }

            return ValidateDeviceResult.IsValid;
        }

        public virtual INibelungAbstractFactory GetNibelungFactory(IDevice device, NibelungOptions options)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }
            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            // Both arguments are checked above, so Create always receives non-null values.
            return NibelungAbstractFactory.Create(device, false, options);
        }

        /// <summary>
        /// No null checks here; both arguments go to CPDStandardExtender as given.
        /// </summary>
        public virtual Internal.ICPDExtender CreateExtender(INibelungAbstractFactory factory, Internal.ICPDExenderHost host)
        {
            return new Internal.CPDStandardExtender(factory, host);
        }
    }
}
