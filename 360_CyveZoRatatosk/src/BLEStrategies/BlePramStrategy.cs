namespace CyveZo.Ratatosk.BLEStrategies
{
    using System;
    using System.Linq;
    using Communication;
    using Communication.BLE;
    using Platforms;

    /// <summary>
    ///     Implements PRAM <c>communication strategy</c> for BLE Coyote 5, Coyote 6 and C7 platforms.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote5Platform), Protocols.Ble,
        SpaceName = "Pram")]
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (Coyote6Platform), Protocols.Ble,
        SpaceName = "Pram")]
    [ImplementsCommunicationStrategy(typeof (BluetoothCommunicationDevice),
        typeof (C7Platform), Protocols.Ble,
        SpaceName = "Pram")]
    public class BlePramStrategy : MemorySpace32Strategy
    {
        /// <summary>
        /// Held for the lifetime of the strategy; every read and write goes through this one
        /// device, so one instance serves one connection.
        /// </summary>
        private readonly BluetoothCommunicationDevice device;

        /// <summary>
        /// Selects the PRAM area when the memory layout is queried from the device; changing it
        /// redirects every read and write to another space.
        /// </summary>
        private const SpaceMarker SpaceMarker = Ratatosk.SpaceMarker.Pram;

        /// <summary>
        ///     Initializes a new instance of the <c>BlePramStrategy</c> class with the specified strategy parameters.
        /// </summary>
        /// <param name="device">The particular communication device the strategy has to be implemented for.</param>
        /// <param name="platform">The particular platform the strategy has to be implemented for.</param>
        /// <exception cref="ArgumentNullException"><paramref name="device" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="device" /> is <see langword="null" /> or illegal.</exception>
        /// <exception cref="ArgumentException"><paramref name="platform" /> is <see langword="null" /> or illegal.</exception>
        public BlePramStrategy(BluetoothCommunicationDevice device, Platform platform)
        {
            // Null is rejected here with ArgumentNullException before the field is assigned.
            if (device == null)
                throw new ArgumentNullException(nameof(device));

            this.device = device;
            if (this.device == null)
                throw new ArgumentException("Given device is illegal", nameof(device));

            // Only the three platforms listed in the attributes are accepted, so the registered
            // attributes and this check must be kept in step.
            if (!(platform is Coyote5Platform) && !(platform is Coyote6Platform) && !(platform is C7Platform))
                throw new ArgumentException("Given platform is illegal", nameof(platform));
        }

        /// <summary>
        ///     Reads from PRAM to the given array.
        /// </summary>
        /// <param name="side">The particular hearing instrument side.</param>
        /// <param name="address">The address in PRAM where to start to read from.</param>
        /// <param name="array">
        ///     The array which will hard the data read from PRAM.
        ///     The given array must be big enough to hold all the data (<paramref name="count" /> number
        ///     of words), starting at <paramref name="offset" />.
        /// </param>
        /// <param name="offset">
        ///     Offset into <paramref name="array" />, telling where to start writing. <paramref name="offset" />
        ///     has unit of chars.
        /// </param>
        /// <param name="count">
        ///     Number of words to read.<br />
        ///     There must be room for at least <paramref name="count" /> words in <paramref name="array" />,
        ///     counting from
        ///     <paramref name="offset" />.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="count" /> is less then one or greater than the size of
        ///     the memory.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address" /> is negative.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="array" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="array" /> cannot hold all the data
        ///     <see langword="paramref" name="count" /> starting at <paramref name="offset" />.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count" /> is not a positive number.</exception>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        public override void Read(Side side, int address, int[] array, int offset, int count)
        {
            // Zero or negative counts are refused before any link traffic, so no request for an
            // empty range ever reaches the device.
            if (count <= 0)
                throw new ArgumentOutOfRangeException(nameof(count), "Given count should be a positive number");

            if (address < 0)
                throw new ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");

            // Array bounds are checked against count before the link is touched, so a too-small
            // array fails without a device round trip.
            Validator.ValidateArray(array, offset, count);

            // Runs after argument checks and before the memory query, so a bad call never opens a
            // transfer on the device.
            LolaStrategyHelpers.CheckLolaEnabled(device, side);

            // Word size and layout come from the device per side, so the byte count of a word is
            // not fixed in this class.
            var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, SpaceMarker);

            var data = BleDirectAccessHelpers.ExecuteRead(device, memoryInfo, side, address, count);

            // Each word of WordSize bytes in the machine's byte order is widened to one int, the
            // inverse of the packing done by Write; missing upper bytes are zero.
            var wordSize = memoryInfo.WordSize;
            // Copies the whole reply, so the reply must not be longer than count words or the copy
            // runs past the checked range.
            for (var i = 0; i < data.Length / wordSize; i++)
            {
                var word = new byte[sizeof(int)];
                Buffer.BlockCopy(data, i * wordSize, word, 0, wordSize);
                array[offset + i] = BitConverter.ToInt32(word, 0);
            }
        }

        /// <summary>
        ///     Writes data from the given array to PRAM.
        /// </summary>
        /// <param name="side">The particular hearing instrument side.</param>
        /// <param name="address">The address in PRAM where to start to write to.</param>
        /// <param name="array">
        ///     The array with the data to write to PRAM.
        ///     The given array must be big enough to hold all the data (<paramref name="count" />
        ///     number of words), starting at <paramref name="offset" />.
        /// </param>
        /// <param name="offset">
        ///     Offset into <paramref name="array" />, telling where to start reading.
        ///     <paramref name="offset" /> has unit of chars.
        /// </param>
        /// <param name="count">
        ///     Number of words to write.<br />
        ///     There must be at least <paramref name="count" /> words in <paramref name="array" />,
        ///     counting from <paramref name="offset" />.
        /// </param>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="count" /> is less then one or greater than the size
        ///     of the memory.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="address" /> is negative.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="array" /> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentOutOfRangeException">
        ///     <paramref name="array" /> cannot hold all the data
        ///     <see langword="paramref" name="count" /> starting at <paramref name="offset" />.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="count" /> is not a positive number.</exception>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand,
            UnmanagedCode = true)]
        public override void Write(Side side, int address, int[] array, int offset, int count)
        {
            // Same order as Read: count, then address, then array bounds, then device state.
            if (count <= 0)
                throw new ArgumentOutOfRangeException(nameof(count), "Given count should be a postive number");

            if (address < 0)
                throw new ArgumentOutOfRangeException(nameof(address), "Given address is a negative number");

            Validator.ValidateArray(array, offset, count);

            LolaStrategyHelpers.CheckLolaEnabled(device, side);

            // The memory layout is fetched before packing because the word size decides how many
            // bytes each int contributes.
            var memoryInfo = BleDirectAccessHelpers.GetMemoryInfo(device, side, SpaceMarker);

            // Each int is cut to its low WordSize bytes in the machine's byte order; with WordSize
            // 2 the value 0x00012345 is sent as bytes 45 23, and the upper bytes are dropped.
            var buffer =
                array.Skip(offset).Take(count)
                    .SelectMany(d => BitConverter.GetBytes(d).Take(memoryInfo.WordSize))
                    .ToArray();

            // The packed buffer holds exactly count × WordSize bytes, which ExecuteWrite sends
            // starting at address.
            BleDirectAccessHelpers.ExecuteWrite(device, memoryInfo, side, address, buffer);
        }
    }
}
