using System;
using System.Collections.Generic;
using System.Globalization;
using CyveZo.Ratatosk.Communication.FittingDongleDriver.Exceptions;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.Helpers
{
    /// <summary>
    /// Reads what the driver found out about a fitting dongle when it listed it, without opening it.
    /// </summary>
    public static class FittingDongleDataHelper
    {
        /// <summary>
        /// The firmware version of the listed dongle; null when the driver could not read it.
        /// </summary>
        public static Version GetFittingDongleVersion(CommunicationDeviceId deviceId)
        {
            var enumerator = CommunicationReflector.Instance.GetEnumerator<FittingDongleEnumerator>();
            try
            {
                var enumeratedDevice = enumerator.GetEnumeratedDevice(int.Parse(deviceId.InstanceName, CultureInfo.InvariantCulture));
                return enumeratedDevice.HasDeviceInfo ? enumeratedDevice.DeviceInfo.FirmwareVersionNumber : null;
            }
            catch (KeyNotFoundException e)
            {
                throw new FittingDongleException($"Fitting dongle '{deviceId}' not found", e);
            }
        }
    }
}
