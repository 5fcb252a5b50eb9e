namespace CyveZo.Ratatosk.Communication
{
    using System;

    /// <summary>
    /// One 16-byte memory entry of LolaInfo, describing a memory space's layout and transfer
    /// limits.
    /// </summary>
    public class MemoryInfo
    {
        [Flags]
        public enum LolaMemoryProtocol : byte { None = 0, WriteRequestRequired = 0x1, LolaPaged = 0x2 }

        private readonly ushort _maxReadLength;


        /// <summary>
        /// Gets the type of the memory.
        /// </summary>
        /// <value>
        /// The type of the memory.
        /// </value>
        public SpaceMarker MemoryType { get; }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public LolaMemoryProtocol Protocol { get; }

        /// <summary>
        /// Gets the size of the word.
        /// </summary>
        /// <value>
        /// The size of the word.
        /// </value>
        public int WordSize => AddressDepth * AddressAlignment;

        /// <summary>
        /// Gets the depth of the address.
        /// </summary>
        /// <value>
        /// The depth of the address.
        /// </value>
        public byte AddressDepth { get; }

        /// <summary>
        /// Gets the address alignment.
        /// </summary>
        /// <value>
        /// The address alignment.
        /// </value>
        public byte AddressAlignment { get; }

        /// <summary>
        /// Gets the length alignment.
        /// </summary>
        /// <value>
        /// The length alignment.
        /// </value>
        public byte LengthAlignment { get; }

        /// <summary>
        /// Gets the size of the page.
        /// </summary>
        /// <value>
        /// The size of the page.
        /// </value>
        [CLSCompliant(false)]
        public ushort PageSize { get; }

        /// <summary>
        /// Gets the length of the maximum write.
        /// </summary>
        /// <value>
        /// The length of the maximum write.
        /// </value>
        [CLSCompliant(false)]
        public ushort MaxWriteLength { get; }

        /// <summary>
        /// Gets the length of the maximum read.
        /// </summary>
        /// <value>
        /// The length of the maximum read.
        /// </value>
        /// <remarks>as defined, max read length must be divsible by length alignment</remarks>
        [CLSCompliant(false)]
        public ushort MaxReadLength
        {
            // Rounded down to a multiple of LengthAlignment, for example 100 with an alignment of
            // 8 gives 96; a raw value below the alignment gives 0.
            get { return Convert.ToUInt16(_maxReadLength - _maxReadLength % LengthAlignment); }
        }

        /// <summary>
        /// Gets the total size.
        /// </summary>
        /// <value>
        /// The total size.
        /// </value>
        [CLSCompliant(false)]
        public uint TotalSize { get; }

        [CLSCompliant(false)]
        public MemoryInfo(
            SpaceMarker memoryType,
            LolaMemoryProtocol protocol, 
            byte addressDepth, 
            byte addressAlignment, 
            byte lengthAlignment,
            ushort pageSize, 
            ushort maxWriteLength, 
            ushort maxReadLength,
            uint totalSize)
        {
            MemoryType = memoryType;
            Protocol = protocol;
            AddressDepth = addressDepth;
            AddressAlignment = addressAlignment;
            LengthAlignment = lengthAlignment;
            PageSize = pageSize;
            MaxWriteLength = maxWriteLength;
            _maxReadLength = maxReadLength;
            TotalSize = totalSize;

            // The checks run after every field has been assigned, but a throw discards the object
            // anyway. A zero length alignment would make MaxReadLength divide by zero.
            if (addressDepth == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(addressDepth), "must be at least 1");
            }

            if (lengthAlignment == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(lengthAlignment), "must be at least 1");
            }
        }

        public static MemoryInfo Parse(byte[] data, int index)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // Only 15 bytes are required, but TotalSize reads up to index + 15 and so needs 16;
            // byte 5 is skipped.
            if (data.Length - index < 15)
            {
                throw new ArgumentException("Memory info has wrong format");
            }

            var memoryType = data[index];
            var protocol = (LolaMemoryProtocol) data[index + 1];
            var addressDepth = data[index + 2];
            var addressAlignment = data[index + 3];
            var lengthAlignment = data[index + 4];
            var pageSize = BitConverter.ToUInt16(data, index + 6);
            var maxWriteLength = BitConverter.ToUInt16(data, index + 8);
            var maxReadLength = BitConverter.ToUInt16(data, index + 10);
            var totalSize = BitConverter.ToUInt32(data, index + 12);

            return new MemoryInfo((SpaceMarker) memoryType, protocol, addressDepth, addressAlignment, lengthAlignment,
                pageSize, maxWriteLength, maxReadLength, totalSize);
        }

        public override string ToString()
        {
            return $"MemoryType: {MemoryType} (0x{(byte)MemoryType:X2}), Protocol: {Protocol}, AddressDepth: {AddressDepth}, AddressAlignment: {AddressAlignment}, LengthAlignment: {LengthAlignment}, PageSize: {PageSize}, MaxWriteLength: {MaxWriteLength}, MaxReadLength: {MaxReadLength}, TotalSize: {TotalSize}";
        }
    }
}
