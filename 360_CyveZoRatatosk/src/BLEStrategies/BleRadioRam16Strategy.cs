namespace CyveZo.Ratatosk.BLEStrategies
{
    using System;
    using System.Linq;
    using Communication;
    using Communication.BLE;
    using Platforms;

    /// <summary>
    ///     Implements RADIORAM 16 bit wide <c>communication strategy</c> for BLE Coyote 5 and Coyote 6 platforms.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote5Platform), Protocols.Ble,
        SpaceName = "RadioRam16")]
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote6Platform), Protocols.Ble,
        SpaceName = "RadioRam16")]
    public class BleRadioRam16Strategy : MemorySpace16Strategy
    {
        /// <summary>
        /// Held for the lifetime of the strategy; all transfers for both sides go through this one
        /// device.
        /// </summary>
        private readonly BluetoothCommunicationDevice device;

        /// <summary>
        /// Selects the 16-bit radio RAM area in the device memory query.
        /// </summary>
        private const SpaceMarker SpaceMarker = Ratatosk.SpaceMarker.RadioRam16;

        /// <summary>
        ///     Initializes a new instance of the <c>BleRadioRam16Strategy</c> class with the specified strategy parameters.
        /// </summary>
        /// <param name="device">The particular communication device the strategy has to be implemented for.</param>
        /// <param name="platform">The particular platform the strategy has to be implemented for.</param>
        /// <exception cref="ArgumentNullException"><paramref name="device" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="device" /> is <see langword="null" /> or illegal.</exception>
        /// <exception cref="ArgumentException"><paramref name="platform" /> is <see langword="null" /> or illegal.</exception>
        public BleRadioRam16Strategy(BluetoothCommunicationDevice device, Platform platform)
        {
            // Null is rejected first with ArgumentNullException.
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            this.device = device;
            if (this.device == null)
                throw new ArgumentException("Given device is illegal", nameof(device));

            // Only Coyote 5 and Coyote 6 are accepted, matching the attributes on this class.
            if (!(platform is Coyote5Platform) && !(platform is Coyote6Platform))
                throw new ArgumentException("Given platform is illegal", nameof(platform));
        }

        /// <summary>
        ///     Reads the register contents from the given memory space, starting at the specified address and stores it to the
        ///     given array.
        /// </summary>
        /// <param name="side">The particular hearing instrument side.</param>
        /// <param name="address">The address in target memory space where to start to read from.</param>
        /// <param name="array">
        ///     The array which will hard the data read from the given memory space. The given array must be big
        ///     enough to hold all the data (<paramref name="count" /> number of words), starting at
        ///     <paramref name="offset" />.
        /// </param>
        /// <param name="offset">
        ///     Offset into <paramref name="array" />, telling where to start writing. <paramref name="offset" />
        ///     has unit of chars.
        /// </param>
        /// <param name="count">
        ///     Number of words to read.<br />
        ///     There must be room for at least <paramref name="count" /> words in <paramref name="array" />,
        ///     counting from <paramref name="offset" />.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address" /> is negative.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="count" /> is less than one or greater than the
        ///     selected memory space size.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="array" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count" /> is not a positive number.</exception>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        public override void Read(Side side, int address, short[] array, int offset, int count)
        {
            // Here the address is checked before count, the reverse of the PRAM strategy; both
            // fail before any link traffic.
            if (address < 0)
                throw new ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");

            if (count <= 0)
                throw new ArgumentOutOfRangeException(nameof(count), "Given count should be a postive number");

            // Bounds are checked in elements of short, so count is a number of 16-bit entries in
            // the array.
            Validator.ValidateArray(array, offset, count);

            LolaStrategyHelpers.CheckLolaEnabled(device, side);

            var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, SpaceMarker);

            // The reply is raw bytes in the device word size, expected to be count words long.
            var data = BleDirectAccessHelpers.ExecuteRead(device, memoryInfo, side, address, count);

            // BlockCopy needs a byte offset into the short array; with a 2-byte word, offset 5
            // becomes byte 10.
            var offs = offset * memoryInfo.WordSize;
            // The whole reply is copied, so its length decides how many shorts are filled.
            Buffer.BlockCopy(data, 0, array, offs, data.Length);
        }

        /// <summary>
        ///     Writes the given data to the register file at the specified address.
        /// </summary>
        /// <param name="side">The particular hearing instrument side.</param>
        /// <param name="address">The address in register file where to start to write to.</param>
        /// <param name="array">
        ///     The array with the data to write to register file. The given array must be big enough to hold
        ///     all the data (<paramref name="count" /> number of words), starting at <paramref name="offset" />.
        /// </param>
        /// <param name="offset">
        ///     Offset into <paramref name="array" />, telling where to start reading from. <paramref name="offset" />
        ///     has unit of chars.
        /// </param>
        /// <param name="count">
        ///     Number of words to write.<br />
        ///     There must be at least <paramref name="count" /> words in <paramref name="array" />,
        ///     counting from <paramref name="offset" />.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address" /> is negative.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="count" /> is less then one or greater than the selected
        ///     memory space size.
        /// </exception>
        /// <exception cref="ArgumentNullException"><paramref name="array" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count" /> is not a positive number.</exception>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        public override void Write(Side side, int address, short[] array, int offset, int count)
        {
            if (address < 0)
                throw new ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");

            if (count <= 0)
                throw new ArgumentOutOfRangeException(nameof(count), "Given count should be a postive number");

            // Array bounds are checked before the device is queried, so invalid arguments cost no
            // link traffic.
            Validator.ValidateArray(array, offset, count);

            LolaStrategyHelpers.CheckLolaEnabled(device, side);

            // The word size must be known before packing the shorts into bytes.
            var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, SpaceMarker);

            // Each short gives two bytes in the machine's byte order, trimmed to WordSize; 0x1234
            // becomes 34 12 on a little-endian host.
            var buffer = array.Skip(offset).Take(count)
                .SelectMany(d => BitConverter.GetBytes(d).Take(memoryInfo.WordSize))
                .ToArray();

            // The buffer length is count × WordSize bytes.
            BleDirectAccessHelpers.ExecuteWrite(device, memoryInfo, side, address, buffer);
        }
    }
}
