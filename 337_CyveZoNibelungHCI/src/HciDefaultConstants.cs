/*
 * Default LE connection parameters. The scan window 0x30 is half the scan interval 0x60, and by
 * default the white list is not used.
 */
using CyveZo.Nibelung.HCI.Domain;

namespace CyveZo.Nibelung.HCI
{
    public static class HciDefaultConstants
    {
        public const ushort DefaultConnectScanInterval = 0x60;
        public const ushort DefaultConnectScanWindow = 0x30;
        public const ConnectFilterPolicy DefaultConnectFilterPolicy = ConnectFilterPolicy.DoNotUseWhiteList;
        public const ushort DefaultConnectConnLatency = 6;
        public const ushort DefaultConnectMinCeLength = 1;
        public const ushort DefaultConnectMaxCeLength = 4;
    }
}
