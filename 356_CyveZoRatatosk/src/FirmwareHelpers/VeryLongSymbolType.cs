namespace CyveZo.Ratatosk.FirmwareHelpers {

    /// <summary>
    /// Implements an type equivalent to the C++ type 'longlong' (a 64 bit signed value).
    /// </summary>
    public class VeryLongSymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new longlong symbol type.
        /// </summary>
        public VeryLongSymbolType()
            : base("longlong", typeof(long), 8) {
            // 0L boxes as long, matching ManagedType; a plain 0 would box as int and fail
            // validation.
            this.DefaultValue = 0L;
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

            this.InnerGetBytes<long>(
                value,
                buffer,
                offset,
                longValue => {
                    // The byte casts drop the high bits; unchecked keeps that from throwing if the
                    // project builds with overflow checks on.
                    unchecked {
                        buffer[offset] = (byte)(longValue >> 56);
                        buffer[offset + 1] = (byte)(longValue >> 48);
                        buffer[offset + 2] = (byte)(longValue >> 40);
                        buffer[offset + 3] = (byte)(longValue >> 32);
                        buffer[offset + 4] = (byte)(longValue >> 24);
                        buffer[offset + 5] = (byte)(longValue >> 16);
                        buffer[offset + 6] = (byte)(longValue >> 8);
                        buffer[offset + 7] = (byte)(longValue >> 0);
                    }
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

            // Each byte is cast to long before shifting; shifting an int by 32 or more would wrap
            // the shift count and give wrong results. 80 followed by seven 00 bytes reads as
            // long.MinValue.
            return this.InnerGetValue(
                bytes,
                offset,
                () => (((long)bytes[offset]) << 56) |
                        (((long)bytes[offset + 1]) << 48) |
                        (((long)bytes[offset + 2]) << 40) |
                        (((long)bytes[offset + 3]) << 32) |
                        (((long)bytes[offset + 4]) << 24) |
                        (((long)bytes[offset + 5]) << 16) |
                        (((long)bytes[offset + 6]) << 8) |
                        ((long)bytes[offset + 7]));
        }
    }
}
