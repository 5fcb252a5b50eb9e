namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'byte' (an unsigned 8 bit value).
    /// </summary>
    public class ByteSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new byte symbol type.
        /// </summary>
        public ByteSymbolType()
            : base("byte", typeof(byte), 1) {
            // The default is a boxed byte, so it passes the type check used by GetBytes.
            this.DefaultValue = (byte)0;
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

            // The value must be boxed exactly as byte; a boxed int fails the IsAssignableFrom
            // check instead of being narrowed.
            this.InnerGetBytes<byte>(value, buffer, offset, byteValue => buffer[offset] = byteValue);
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

            // Reads one byte; the offset check requires at least one byte left from offset.
            return this.InnerGetValue(bytes, offset, () => bytes[offset]);
        }
    }
}
