using System;
using System.Collections.Generic;
using System.Globalization;
using NLog;
using CyveZo.Ratatosk.Communication.HiPro.Contracts.Ftdi;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Finds the HiPro programmers present: the devices the FTD2XX driver lists, one instance each
    /// in the driver's order.
    /// </summary>
    public class HiproEnumerator : CommunicationDeviceEnumerator<Hipro>
    {
        private static readonly Logger Logger = LogManager.GetLogger("Communication.LowLevel");

        public override void EnumerateDevices()
        {
            Clear();
            var devices = new List<FtDeviceInfoNode>();
            try
            {
                new Ftdi().GetDeviceList(devices);
            }
            catch (Exception ex) when (ex is InvalidOperationException or DllNotFoundException or EntryPointNotFoundException)
            {
                Logger.Warn(ex, "W HiPro enumeration failed: {0}", ex.Message);
            }

            foreach (var device in devices)
            {
                var instance = DevicePaths.Count.ToString(CultureInfo.InvariantCulture);
                DevicePaths.Add(device.SerialNumber);
                _deviceIds.Add(new CommunicationDeviceId("Hipro", instance, device.SerialNumber));
            }
        }

        public override CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
        {
            return new Hipro(deviceId);
        }
    }
}
