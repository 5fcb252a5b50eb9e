/*
 * Immutable record of one enumerated device interface: its path, its first hardware ID, its
 * description and a status code, filled in by FindDevicesFromGuidAsDevNodes. The setters are
 * private, so the values are fixed at construction. ToString shows the status as the name of the
 * matching CfgMgrStatusCode member.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using static CyveZo.Nibelung.Device.USB.NativeMethods;

namespace CyveZo.Nibelung.Device.USB
{
    [ExcludeFromCodeCoverage]
    [DebuggerDisplay("Name: {DevicePath}, StatusCode: {StatusCode}")]
    public class DevNode
    {
        public string DevicePath { get; private set; }
        public string HardwareId { get; private set; }
        public string DeviceDescription { get; private set; }
        public uint StatusCode { get; private set; }

        public DevNode(string devicePath, string hardwareId, string deviceDescription, uint statusCode)
        {
            DevicePath = devicePath;
            HardwareId = hardwareId;
            DeviceDescription = deviceDescription;
            StatusCode = statusCode;
        }

        public override string ToString()
        {
            return
                $"{DevicePath}, {typeof(CfgMgrStatusCode).GetEnumName(StatusCode)}, {HardwareId}";
        }
    }
}
