namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'long' (a 32 bit signed value).
    /// </summary>
    public class LongSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new long symbol type.
        /// </summary>
        public LongSymbolType()
            : base("long", typeof(int), 4) {
            // A plain 0 literal boxes as int, which matches ManagedType typeof(int).
            this.DefaultValue = 0;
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

            this.InnerGetBytes<int>(
                value,
                buffer,
                offset,
                intValue => {
                    // Big-endian order, high byte first: 0x01020304 is written as 01 02 03 04.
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

            // Shifting bytes[offset] by 24 already places its top bit in the int sign bit, so no
            // extra cast is needed; 80 00 00 00 reads as int.MinValue.
            return this.InnerGetValue(
                bytes,
                offset,
                () => (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3]);
        }
    }
}
