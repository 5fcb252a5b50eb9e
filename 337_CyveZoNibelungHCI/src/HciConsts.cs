using CyveZo.Nibelung.Core;

namespace CyveZo.Nibelung.HCI
{
    internal static class HciConsts
    {
        /// <summary>
        /// 255 is the largest value an 8-bit length field can hold.
        /// </summary>
        public const ushort MaxHciPacketSize = 255;

        /// <summary>
        /// Limit the amount of concurrent high priority connections.
        /// </summary>
        public const int MaxNumberOfHighPriorityConnections = 2;
    }
}
