/*
 * Accepts or rejects enumerated devices and hands out the factories that build the communication
 * stack for a chosen device. For BLE devices, validation runs the base check, then logs and turns
 * three specific rejections into IsValid. GetNibelungFactory and CreateExtender check their
 * arguments for null and then delegate. The abstract factory they return comes from
 * JalvivikNibelungAbstractFactory.Create, not from the base class.
 */
using System;
using Nibelung.CPD;
using Nibelung.CPD.Internal;
using Nibelung.CPD.Factory;
using NLog;

namespace CyveZo.Ratatosk.Communication.Cpd
{
    public class GNCPDNibelungFactory : DefaultCPDNibelungFactory
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The base check runs only when DeviceInfo is present and IsBle is true. A device with
        /// null DeviceInfo, or one that is not BLE, is never checked and is returned as IsValid.
        /// </summary>
        public override ValidateDeviceResult ValidateEnumeratedDevice(IEnumeratedDevice enumeratedDevice)
        {
            if (enumeratedDevice == null)
            {
                throw new System.ArgumentNullException("enumeratedDevice");
            }
            ValidateDeviceResult result = ValidateDeviceResult.IsValid;
            if (enumeratedDevice.DeviceInfo != null && enumeratedDevice.DeviceInfo.IsBle)
            {
                result = base.ValidateEnumeratedDevice(enumeratedDevice);
                // FirmwareTooOld, FirmwareMismatch and NonBleDevice are logged at debug level and
                // replaced by IsValid. Any other base result, such as a rejection not listed here,
                // is returned unchanged.
                switch (result)
                {
                    case ValidateDeviceResult.FirmwareTooOld:
                    {
                        Logger.Debug<IEnumeratedDevice, IDeviceInfo>("Enumerated device Firmware is too old ({0} - {1}) - Ratatosk override", enumeratedDevice, enumeratedDevice.DeviceInfo);
                        result = ValidateDeviceResult.IsValid;
                        break;
                    }
                    case ValidateDeviceResult.FirmwareMismatch:
                    {
                        Logger.Debug<IEnumeratedDevice, IDeviceInfo>("Enumerated device has mismatching Firmware versions ({0} - {1}) - Ratatosk override", enumeratedDevice, enumeratedDevice.DeviceInfo);
                        result = ValidateDeviceResult.IsValid;
                        break;
                    }
                    case ValidateDeviceResult.NonBleDevice:
                    {
                        Logger.Debug<IEnumeratedDevice, IDeviceInfo>("Enumerated device is non-BLE ({0} - {1}) - Ratatosk override", enumeratedDevice, enumeratedDevice.DeviceInfo);
                        result = ValidateDeviceResult.IsValid;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Both arguments must be non-null, so the three-argument Create always receives real
        /// options. The device is passed with disposeDevice set to false.
        /// </summary>
        public override CyveZo.Nibelung.INibelungAbstractFactory GetNibelungFactory(CyveZo.Nibelung.Core.Device.IDevice device, CyveZo.Nibelung.NibelungOptions options)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }
            if (options == null)
            {
                throw new System.ArgumentNullException("options");
            }
            return CyveZo.Ratatosk.Communication.Cpd.JalvivikNibelungAbstractFactory.Create(device, disposeDevice: false, options);
        }

        /// <summary>
        /// The factory and host are passed to a new CPDStandardExtender as they are. Each call
        /// creates a new extender.
        /// </summary>
        public override ICPDExtender CreateExtender(CyveZo.Nibelung.INibelungAbstractFactory factory, ICPDExenderHost host)
        {
            if (factory == null)
            {
                throw new System.ArgumentNullException("factory");
            }
            if (host == null)
            {
                throw new System.ArgumentNullException("host");
            }
            return new CPDStandardExtender(factory, host);
        }
    }
}
