namespace CyveZo.Ratatosk.BLEStrategies
{
    using Communication;
    using Communication.BLE;
    using Platforms;

    /// <summary>
    ///     Implements XRAM 24 bit wide <c>communication strategy</c> for BLE Coyote 5, Coyote 6 platforms.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote5Platform), Protocols.Ble,
        SpaceName = "Xram24")]
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote6Platform), Protocols.Ble,
        SpaceName = "Xram24")]
    public class BleXram24Strategy : BleXramYram24BaseStrategy
    {
        /// <summary>
        ///     Initializes a new instance of the<see cref=" BleXram24Strategy" /> class with the specified strategy parameters.
        /// </summary>
        /// <param name="device">The particular communication device the strategy has to be implemented for.</param>
        /// <param name="platform">The particular platform the strategy has to be implemented for.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="device" /> is <see langword="null" />.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="device" /> is <see langword="null" /> or illegal.</exception>
        /// <exception cref="System.ArgumentException"><paramref name="platform" /> is <see langword="null" /> or illegal.</exception>
        public BleXram24Strategy(BluetoothCommunicationDevice device, Platform platform)
            : base(device, platform, Ratatosk.SpaceMarker.Xram24)
        {
        }
    }
}
