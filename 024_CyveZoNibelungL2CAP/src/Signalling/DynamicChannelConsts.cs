namespace CyveZo.Nibelung.L2CAP.Signalling
{
    /// <summary>
    /// Limits used when checking or negotiating LE credit-based channel parameters.
    /// </summary>
    internal static class DynamicChannelConsts
    {
        /// <summary>
        /// 23 bytes is the default and minimum MTU as defined by the Bluetooth core specification.
        /// </summary>
        public const ushort MinSduSize = 23;

        /// <summary>
        /// 23 bytes is the default and minimum MPS as defined by the Bluetooth core specification.
        /// </summary>
        public const ushort MinPduSize = 23;

        /// <summary>
        /// Maximum number of credits defined by BT core specification
        /// </summary>
        public const ushort MaxAllowedCredits = 65535;
    }
}
