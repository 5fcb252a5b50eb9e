namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'int' (a 16 bit signed value).
    /// </summary>
    public class IntSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new int symbol type.
        /// </summary>
        public IntSymbolType()
            : base("int", typeof(short), 2) {
            // The default is boxed as short to match ManagedType; a boxed int would fail
            // validation.
            this.DefaultValue = (short)0;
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

            this.InnerGetBytes<short>(
                value,
                buffer,
                offset,
                intValue => {
                    // Big-endian: the high byte comes first. For example, -2 (0xFFFE) is written
                    // as FF FE.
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

            // The shifted int is cast to short so the sign comes back, e.g. FF FE reads as -2.
            return this.InnerGetValue(
                bytes,
                offset,
                () => (short)((bytes[offset] << 8) | bytes[offset + 1]));
        }
    }
}
