using CyveZo.Ratatosk;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.DeviceAccessLayer
{
    /// <summary>
    /// Serializable holder that groups a device's BLE address, name, serial number and token.
    /// </summary>
    public class AuthenticationTokenXml
    {
        public byte[] BleAddress { get; set; }
        public string BleString { get; set; }
        public string DeviceName { get; set; }
        public string SerialNumber { get; set; }
        public BleAuthenticationToken AuthenticationToken { get; set; }
   }
}
