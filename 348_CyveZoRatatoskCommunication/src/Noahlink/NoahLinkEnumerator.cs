using System;
using System.IO;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Lists the NOAHlink programmer: its driver serves one NOAHlink and has no device list, so
    /// there is one wherever the NOAHlink service program is installed beside this assembly. Its
    /// device path "0" lets the service find it by instance.
    /// </summary>
    public class NoahLinkEnumerator : CommunicationDeviceEnumerator<NoahLink>
    {
        private const string ServiceAssemblyName = "CyveZo.Ratatosk.Communication.Noahlink.Service";

        public override void EnumerateDevices()
        {
            Clear();
            var service = Path.Combine(AppContext.BaseDirectory, ServiceAssemblyName);
            if (File.Exists(service + ".exe") || File.Exists(service + ".dll"))
            {
                DevicePaths.Add("0");
                _deviceIds.Add(new CommunicationDeviceId("NoahLink", "0", "0"));
            }
        }

        public override CommunicationDevice CreateDevice(CommunicationDeviceId deviceId)
        {
            return new NoahLink(deviceId.InstanceName);
        }
    }
}
