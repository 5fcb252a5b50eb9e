namespace CyveZo.Ratatosk.FirmwareHelpers {
    using System;
    using System.Globalization;

    using CyveZo.Ratatosk.Core;
    using CyveZo.Ratatosk.Properties;

    /// <summary>
    /// Defines the base type for symbols used in the configuration system.
    /// </summary>
    public abstract class SymbolType {
        
        /// <summary>
        /// Protected constructor to be used by derived types.
        /// </summary>
        /// <param name="name">The name of the symbol.</param>
        /// <param name="managedType">The runtime type for this symbol.</param>
        /// <param name="byteCount">The number of bytes representing the symbol.</param>
        protected SymbolType(
            string name,
            Type managedType,
            int byteCount){

            // Derived types pass a fixed name, managed type and byte count; ByteCount drives every
            // buffer range check.
            this.Name = name;
            this.ManagedType = managedType;
            this.ByteCount = byteCount;
        }

        /// <summary>
        /// Gets the underlying array of bytes representing the supplied value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The underlying array of bytes.</returns>
        public byte[] GetBytes(object value) {
            // The new buffer is exactly ByteCount long, so the offset check passes whenever the
            // value is valid.
            var bytes = new byte[ByteCount];
            this.GetBytes(value, bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Copies the supplied value to the buffer at the given offset.
        /// </summary>
        /// <param name="value">The value to copy.</param>
        /// <param name="buffer">The target buffer.</param>
        /// <param name="offset">The offset where the bytes should be copied.</param>
        public abstract void GetBytes(
            object value,
            byte[] buffer,
            int offset);

        /// <summary>
        /// Retrieves the value represented by the supplied byte array.
        /// </summary>
        /// <param name="bytes">The byte array containing the value.</param>
        /// <returns>The value.</returns>
        public object GetValue(
            byte[] bytes) {

            return this.GetValue(bytes, 0);
        }
        
        /// <summary>
        /// Retrieves the value at the specified offset from the supplied byte array.
        /// </summary>
        /// <param name="bytes">The byte array containing the value.</param>
        /// <param name="offset">The offset of the value.</param>
        /// <returns>The value.</returns>
        public abstract object GetValue(
            byte[] bytes,
            int offset);

        /// <summary>
        /// The name of the symbol.
        /// </summary>
        public string Name {
            get;
        }

        /// <summary>
        /// The .Net run-time type for the symbol.
        /// </summary>
        public Type ManagedType {
            get;
        }

        /// <summary>
        /// The number of bytes representing the symbol.
        /// </summary>
        public int ByteCount {
            get;
        }

        /// <summary>
        /// The default value for the symbol type.
        /// </summary>
        public object DefaultValue {
            get;
            protected set;
        }

        /// <summary>
        /// Gets the underlying byte array formatted to a string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The byte array formatted.</returns>
        public virtual string GetStringValue(
            object value) {

            // Null or mismatched values throw before formatting.
            this.ValidateValue(value);
            return this.ConvertToString(value);
        }

        protected virtual string ConvertToString(object value) {
            return value.ToString();
        }

        protected void ValidateValue(
            object value){

            // IsAssignableFrom needs an exact type match for boxed value types: a boxed int is
            // rejected by the short type, with no conversion.
            if (value == null) {
                throw new ArgumentNullException(nameof(value));
            } else if (!this.ManagedType.IsAssignableFrom(value.GetType())) {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.InvalidValueType, this.ManagedType.FullName), nameof(value));
            }
        }

        protected void InnerGetBytes<T>(
            object value,
            byte[] buffer,
            int offset,
            Action<T> copyBytes){

            // The value is checked before the buffer, so with both wrong the value error is
            // reported.
            this.ValidateValue(value);
            this.ValidateBufferAndOffset(buffer, offset);

            // The copy delegate runs only after both checks pass, so it may index offset to
            // offset+ByteCount-1 without further checks.
            copyBytes.Invoke((T)value);
        }

        protected object InnerGetValue(
            byte[] bytes,
            int offset,
            Func<object> convert){

            // The check runs before the convert delegate, which captures bytes and offset and
            // indexes them directly.
            this.ValidateBufferAndOffset(bytes, offset);
            return convert();
        }
        
        private void ValidateBufferAndOffset(
            byte[] bytes,
            int offset){

            if (bytes == null) {
                throw new ArgumentNullException(nameof(bytes));
            } else if (((offset < 0) || ((bytes.Length - offset) < this.ByteCount))) {
                throw new ArgumentOutOfRangeException(nameof(offset), offset, Resources.InvalidArrayOffset);
            }
        }

        internal static SymbolType CreateSymbolType(MemorySpace ms, int size) {

            SymbolType elemType;
            // Word sizes 3 and 6 map to the next larger type (4 and 8 bytes), so ByteCount can
            // exceed the word size.
            switch (ms.WordSize) {
                case 1:
                    elemType = new ByteSymbolType();
                    break;
                case 2:
                    elemType = new IntSymbolType();
                    break;
                case 3:
                case 4:
                    elemType = new LongSymbolType();
                    break;
                case 6:
                case 8:
                    elemType = new VeryLongSymbolType();
                    break;
                default:
                    String msg = String.Format("Memory spaces of word size {0} not supported.", ms.WordSize);
                    throw new NotSupportedException(msg);
            }
            // A size of 1 or less yields the scalar element type, not an array; only size above 1
            // yields an array type.
            if (size > 1)
                return new ArraySymbolType(elemType, size);

            return elemType;
        }

        public override string ToString() {
            return String.Format("Name:{0}, Type:{1}, Byte count:{2}", Name, ManagedType, ByteCount);
        }
    }
}
