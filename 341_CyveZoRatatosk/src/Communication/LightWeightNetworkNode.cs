namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// Minimal data representation of a network node. 
    /// </summary>
    /// <seealso cref="CyveZo.Ratatosk.Communication.NetworkNode"/>
    internal class LightWeightNetworkNode : NetworkNode
    {
        /// <summary>
        /// <para>Gets a value indicating whether node is synchronized.</para>
        /// <para>Returns <c>true</c>if node is synchronized, otherwise <c>false</c>.</para>
        /// </summary>
        public bool IsSynchronized { get; protected set; }

        /// <summary>
        /// <para>Gets a value indicating whether battery of node is low.</para>
        /// Returns <c>true</c> if battery is low, otherwise <c>false</c>.
        /// </summary>
        public bool IsBatteryLow { get; protected set; }

        /// <summary>
        /// <para>Gets a value indicating whether node is discoverable.</para>
        /// <para>Returns <c>true</c> if node is discoverable, otherwise <c>false</c>.</para>
        /// </summary>
        public bool IsDiscoverable { get; protected set; }

        protected LightWeightNetworkNode() : base()
        {
        }

        /// <summary>
        /// The device name is left empty and PrivateLabel is set here, because the base constructor
        /// does not set it.
        /// </summary>
        public LightWeightNetworkNode(string serial, int address, Side side, int otherAddress, short privateLabel,
            bool synchronized, bool discoverable, bool batteryLow)
            : base(address, serial, side, string.Empty, otherAddress)
        {
            PrivateLabel = privateLabel;
            IsSynchronized = synchronized;
            IsDiscoverable = discoverable;
            IsBatteryLow = batteryLow;
        }

        public override string ToString()
        {
            // Addresses are written as 8-digit hex, for example 0x1A2B becomes 00001a2b.
            return string.Format("{0:x8} {1} ({2} : {3} {4:x8}) ",
                NetworkAddress.Address, DeviceName, SerialNumber, Side, OtherNetworkAddress.Address);
        }
    }
}
