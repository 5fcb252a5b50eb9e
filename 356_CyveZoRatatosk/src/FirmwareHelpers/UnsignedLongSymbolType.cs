namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'unsigned long' (a 32 bit unsigned value).
    /// </summary>
    public class UnsignedLongSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new unsigned long symbol type.
        /// </summary>
        public UnsignedLongSymbolType()
            : base("unsigned long", typeof(uint), 4) {
        }

        /// <summary>
        /// Copies the supplied value to the buffer at the given offset.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        /// <param name="buffer">The target buffer.</param>
        /// <param name="offset">The offset where the bytes should be copied.</param>
        public override void GetBytes(
            object value,
            byte[] buffer,
            int offset){

            // The value must be boxed as uint; big-endian, so 0xA0B0C0D0 is written as A0 B0 C0
            // D0.
            this.InnerGetBytes<uint>(
                value,
                buffer,
                offset,
                intValue => {
                    buffer[offset] = (byte)(intValue >> 24);
                    buffer[offset + 1] = (byte)(intValue >> 16);
                    buffer[offset + 2] = (byte)(intValue >> 8);
                    buffer[offset + 3] = (byte)intValue;
                });
        }
             
        /// <summary>
        /// Retrieves the value at the specified offset from the supplied byte array.
        /// </summary>
        /// <param name="bytes">The byte array containing the value.</param>
        /// <param name="offset">The offset of the value.</param>
        /// <returns>The value.</returns>
        public override object GetValue(
            byte[] bytes,
            int offset){

            // Each byte is widened to uint before shifting, so the result is unsigned; A0 00 00 00
            // reads as 0xA0000000.
            return this.InnerGetValue(
                bytes,
                offset,
                () => (uint)bytes[offset] << 24 | (uint)bytes[offset + 1] << 16 | (uint)bytes[offset + 2] << 8 | (uint)bytes[offset + 3]);
        }
    }
}
