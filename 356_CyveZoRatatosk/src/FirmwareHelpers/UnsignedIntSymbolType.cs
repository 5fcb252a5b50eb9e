namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'unsigned int' (a 16 bit unsigned value).
    /// </summary>
    public class UnsignedIntSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new unsigned int symbol type.
        /// </summary>
        public UnsignedIntSymbolType()
            : base("unsigned int", typeof(ushort), 2) {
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

            // The value must be boxed as ushort; high byte first, so 0x1234 is written as 12 34.
            this.InnerGetBytes<ushort>(
                value,
                buffer,
                offset,
                intValue => {
                    buffer[offset] = (byte)(intValue >> 8);
                    buffer[offset + 1] = (byte)intValue;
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

            // The combined int never exceeds 0xFFFF, so the ushort cast keeps its value; 12 34
            // reads as 0x1234.
            return this.InnerGetValue(
                bytes,
                offset,
                () => (ushort)((bytes[offset] << 8) | bytes[offset + 1]));
        }
    }
}
