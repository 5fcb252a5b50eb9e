namespace CyveZo.Ratatosk.FirmwareHelpers {
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Implements a type of the concept known as a Array or Array in C++.
    /// </summary>
    public class ArraySymbolType
        : SymbolType {

        /// <summary>
        /// Creates a new array symbol type.
        /// </summary>
        /// <param name="elementSymbolType">Type of as symbol type for the element type of this array</param>
        /// <param name="length">The number of elements in the array.</param>
        public ArraySymbolType(
            SymbolType elementSymbolType,
            int length)
            : base(elementSymbolType.Name + "[]", elementSymbolType.ManagedType.MakeArrayType(), length * elementSymbolType.ByteCount) {
            // The constructor expects a non-null element type; its name, managed array type and
            // byte count are read in the base call, so the total size is length times the element
            // size, e.g. 5 elements of 2 bytes give 10 bytes.
            this.ElementSymbolType = elementSymbolType;
            this.Length = length;
            
            // The default is a fresh array of Length elements, each holding the element type's
            // zero value.
            this.DefaultValue = Array.CreateInstance(ElementSymbolType.ManagedType, length);
        }

        /// <summary>
        /// The type of each element as a symbol type.
        /// </summary>
        public SymbolType ElementSymbolType {
            get;
        }

        /// <summary>
        /// The number of elements in the array.
        /// </summary>
        public int Length {
            get;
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
            
            // InnerGetBytes checks the whole array's ByteCount against the buffer before any
            // element is written, so a short buffer fails before anything is written.
            this.InnerGetBytes<Array>(value, buffer, offset, array => {
                foreach(var element in array) {
                    // Each element is validated again by its own type, so an element of the wrong
                    // type throws partway through, leaving earlier elements already written.
                    ElementSymbolType.GetBytes(element, buffer, offset);
                    // The captured offset advances by the element size, laying elements back to
                    // back with no padding.
                    offset += ElementSymbolType.ByteCount;
                }
            });
        }
        
        /// <summary>
        /// Retrieves the value at the specified offset from the supplied byte array.
        /// </summary>
        /// <param name="bytes">The byte array containing the value.</param>
        /// <param name="offset">The offset of the value.</param>
        /// <returns>The value,</returns>
        public override object GetValue(
            byte[] bytes,
            int offset){

            // Elements are read in order at consecutive offsets; the range check covers the full
            // array size first.
            return this.InnerGetValue(
                bytes,
                offset,
                () => {
                    Array result = Array.CreateInstance(ElementSymbolType.ManagedType, Length);
                    for (int i = 0; i < Length; i++) {
                        result.SetValue(ElementSymbolType.GetValue(bytes, offset), i);
                        offset += ElementSymbolType.ByteCount;
                    }
                    return result;
                });
        }

        protected override string ConvertToString(object value) {
            // The value is not validated here; GetStringValue validates it before calling.
            var array = (Array)value;
            var sb = new StringBuilder("{");
            // Elements are joined as "{a, b, c}"; an empty array gives "{}".
            var elements = array.OfType<object>().Select(x => ElementSymbolType.GetStringValue(x)).ToList();
            sb.Append(string.Join(", ", elements));
            sb.Append("}");
            return sb.ToString();
        }

    }
}
