/*
 * Describes one field of a GATT database layout: its name, logical page, byte offset, data type,
 * element count and element size. It is built either from a parenthesized colon-separated string
 * or from a DB_FIELD XML element. Until AttachToGattDB is called the entry only caches Value. Once
 * attached, setting Value encodes it into the bytes of the matching used GattPage, and reading
 * Value decodes those bytes, so the page becomes the source of truth. Numbers are stored with
 * BitConverter in Size bytes, strings as a 2-byte length plus UTF-8 bytes padded to Size, and
 * binary as raw bytes, with multi-field elements laid back to back Size bytes apart from Offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using CyveZo.Ratatosk.Communication;

using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// One field definition; its layout properties are set only by the internal constructors and
    /// SetupEntryInPage, while Value can be changed by anyone and is mirrored into the attached
    /// pages.
    /// </summary>
    public class GattEntry
    {
        /// <summary>
        /// Entry name
        /// </summary>
        public string Name { get; internal set; }

        /// <summary>
        /// The offset in the Gatt database.
        /// The offset is relative to byte[] of GattPage.
        /// </summary>
        public int Offset { get; internal set; }

        /// <summary>
        /// A pre-defined data type of the entry
        /// </summary>
        public GattEntryType Type { get; internal set; }

        /// <summary>
        /// A size in bytes of a single data value of this entry
        /// </summary>
        public short Size { get; internal set; }

        /// <summary>
        /// A default value of this entry
        /// </summary>
        public object Value
        {
            // Null is rejected here, so every value that reaches SetValue or ToString has passed
            // this check.
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value is null");
                // The local copy is kept even when attached, so Detach leaves the last written or
                // read value available.
                this.value = value;
                // While attached, the value is encoded straight into the page bytes; before
                // attaching, AttachToGattDB replays the cached value.
                if (isAttachedToGattDB)
                    SetValue(value);
            }
            get
            {
                // When attached, the page bytes win: the getter decodes them and overwrites the
                // cache, so external page edits show up here.
                if (isAttachedToGattDB)
                    value = GetValue();
                return value;
            }
        }

        /// <summary>
        /// number of fields in the entry. Value is 1 for a single entry value.
        /// </summary>
        public int FieldCount { get; internal set; }

        /// <summary>
        /// total size of all entry fields in the gatt
        /// </summary>
        public int TotoalSize
        {
            get
            {
                // Example: three 2-byte fields occupy 6 bytes starting at Offset.
                return FieldCount * Size;
            }
        }

        /// <summary>
        /// InnerValueType indicats the type of the Value
        /// This could be simple data type ( byte, int, string ), an array of simple data type, 
        /// </summary>
        public Type InnerValueType
        {
            get
            {
                // Value's runtime type follows from Type and FieldCount; WriteMultipleValues,
                // WriteFullBinaryData and the serializers in ToString rely on this mapping.
                switch (Type)
                {
                    case GattEntryType.Binary:
                        // A single binary field is one byte[] of up to Size bytes; several fields
                        // form a FieldCount x Size matrix.
                        return FieldCount == 1 ? typeof(byte[]) : typeof(byte[,]);
                    case GattEntryType.String:
                        return FieldCount == 1 ? typeof(string) : typeof(string[]);
                    case GattEntryType.Numeric:
                        return InnerNumericType;
                    default:
                        throw new GattException(string.Format("Unknown type {0}", Type));
                }
            }
        }

        /// <summary>
        /// To get the internal data type for a numerical entry
        /// </summary>
        private Type InnerNumericType
        {
            // Picks the smallest integer type that can hold Size bytes, e.g. Size 3 maps to Int32
            // and Size 6 to Int64; an array form is returned when FieldCount is above 1.
            get
            {
                switch (Size)
                {
                    case 0:
                    case 1:
                        return FieldCount == 1 ? typeof(byte) : typeof(byte[]);
                    case 2:
                        return FieldCount == 1 ? typeof(Int16) : typeof(Int16[]);
                    case 3:
                    case 4:
                        return FieldCount == 1 ? typeof(Int32) : typeof(Int32[]);
                    case 5:
                    case 6:
                    case 7:
                    case 8:
                        return FieldCount == 1 ? typeof(Int64) : typeof(Int64[]);
                    default:
                        // Sizes above 8 fail here; both constructors also reject them for numeric
                        // entries.
                        throw new GattException(string.Format("Illegal Size field {0} for numerical data", Size));
                }
            }
        }

        /// <summary>
        /// Innder Type for arrays(byte[,], int[], ...). For all other types, this is the same as InnerValueType
        /// </summary>
        public Type InnerElementType
        {
            get
            {
                // Gives the type of one element, which ParseElementValue, GetMultipleValues and
                // DefaultElementValue use.
                switch (Type)
                {
                    case GattEntryType.Binary:
                        return typeof(byte[]);
                    case GattEntryType.String:
                        return typeof(string);
                    case GattEntryType.Numeric:
                        Type t = InnerNumericType;
                        // Strips the array wrapper from InnerNumericType, so a 2-byte numeric
                        // entry with FieldCount 4 yields Int16 here.
                        return t.IsArray ? t.GetElementType() : t;
                    default:
                        throw new GattException(string.Format("Unknown type {0}", Type));
                }
            }
        }

        /// <summary>
        /// a default data value for each element. lengh of the array is decided by FieldCount
        /// </summary>
        public object DefaultElementValue { get; private set; }

        /// <summary>
        /// logical pages refer to pages that are potentially larger than the 20 bytes data limit on
        /// maximal usage of an RC gatt page
        /// </summary>
        public byte LogicalPageNumber
        {
            get
            {
                return logicalPageNumber;
            }
            private set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException(string.Format("Illegal logical page number({0})", value));
                logicalPageNumber = value;
            }
        }

        /// <summary>
        /// returns current highest page in the sequence
        /// </summary>
        private GattPage Page
        {
            get
            {
                // Page lookups need both the attached flag and the page set; SetupFromData alone
                // sets Pages but not the flag, so this still throws until AttachToGattDB runs.
                if (!isAttachedToGattDB || Pages == null)
                    throw new GattException("Gatt pages are not set");
                // Only pages flagged IsUsed match; the first such page with this entry's logical
                // number receives all reads and writes.
                GattPage page = Pages.FirstOrDefault(p => p.LogicalPageNumber == LogicalPageNumber && p.IsUsed);
                if (null == page)
                    throw new GattException("Unable to find a valid page for page no:" + LogicalPageNumber);
                return page;
            }
        }     

        internal IEnumerable<GattPage> Pages; //contains simple gatt pages Page0. Page1 etc.
        private object value;
        /// <summary>
        /// Set and cleared only by AttachToGattDB and DetachFromGattDB; it switches Value between
        /// cached and page-backed behaviour.
        /// </summary>
        private bool isAttachedToGattDB;
        private byte logicalPageNumber;
        const int StringLength = 2;// first two bytes of data stream contains the size of a string

        internal GattEntry()
        {
        }

        /// <summary>
        /// Interpret an input string as a GattEntry
        /// 
        /// Internal constructor without validation because it's used by the validator
        /// Use the Validator to construct a valid object.
        /// </summary>
        internal GattEntry(string v)
            : this()
        {
            // Format is "(NAME:page:offset:Type:count:size[:valueType[:value[:default]]])"; for
            // example "(X:0:4:Numeric:1:2)" gives a single Int16 at offset 4 of logical page 0.
            if (!v.StartsWith("(") || !v.EndsWith(")"))
                throw new GattException(string.Format(CyveZo.Ratatosk.Product.Properties.Resources.IllegalGattEntry, v));

            // Parentheses are stripped, then each colon-separated part is trimmed, so spaces
            // around separators are allowed.
            string[] parts = v.Substring(1, v.Length - 2).Split(':').Select(s => s.Trim()).ToArray();

            // Six parts are the required layout; up to three more carry the value-type marker, the
            // value and the default.
            if (parts.Length < 6 || parts.Length > 9)
                throw new GattException(string.Format(CyveZo.Ratatosk.Product.Properties.Resources.IllegalGattEntry, v));

            try
            {
                //Parts are:
                // DB_NAME, Page Number, Offset, Type, Count, Size, [ value type, [value] ], [default value type, [default value ] ]
                Name = parts[0];
                // The page number must fit a byte; parse failures here and below are wrapped in a
                // GattException by the catch block.
                LogicalPageNumber = Byte.Parse(parts[1]);
                Offset = int.Parse(parts[2]);
                // Enum.Parse needs the enum member name, such as Numeric, String or Binary.
                Type = (GattEntryType)Enum.Parse(typeof(GattEntryType), parts[3]);
                FieldCount = int.Parse(parts[4]);
                Size = short.Parse(parts[5]);

                // The type-specific size checks run before the general Size < 1 check, so a Binary
                // entry of size 0 is caught by the last one.
                if (Type == GattEntryType.Numeric && Size > 8)
                    throw new GattException("Illegal value for Size in entry '" + Name + "'. Can be at most 8 bytes for numeric types.");

                if (Type == GattEntryType.String && Size < 2)
                    throw new GattException("Illegal value for Size in entry '" + Name + "'. Should be at least 2 bytes for string types.");

                if (Size < 1)
                    throw new GattException("Illegal value for Size in entry '" + Name + "'. Should be at least 1 bytes.");

                GattValueType valueType = GattValueType.None;

                // With exactly six parts the value type stays None and no value or default is
                // read.
                if (parts.Length >= 7)
                    valueType = (GattValueType)ParseValue(parts[6], typeof(GattValueType));

                switch (valueType)
                {
                    case GattValueType.ValueOnly:
                        // Setting Value here only caches it because the entry is not attached yet;
                        // a marker that needs parts[7] or parts[8] when they are absent ends in
                        // the generic catch below.
                        Value = ParseValue(parts[7], InnerValueType);
                        break;
                    case GattValueType.DefaultValueOnly:
                        DefaultElementValue = ParseValue(parts[7], InnerElementType);
                        break;
                    case GattValueType.Both:
                        Value = ParseValue(parts[7], InnerValueType);
                        DefaultElementValue = ParseValue(parts[8], InnerElementType);
                        break;
                }
            }
            catch (GattException)
            {
                // GattExceptions raised above pass through untouched so their specific message
                // survives; any other failure is wrapped with the whole input string.
                throw;
            }
            catch (Exception ex)
            {
                throw new GattException(string.Format(CyveZo.Ratatosk.Product.Properties.Resources.IllegalGattEntry, v), ex);
            }
        }

        /// <summary>
        /// Builds the same colon-separated layout the string constructor reads, so the output can
        /// be parsed back.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            //append common part
            sb.AppendFormat("({0}:{1}:{2}:{3}:{4}:{5}", Name, LogicalPageNumber, Offset, Type, FieldCount, Size);

            //append value type
            GattValueType valueType = (DefaultElementValue == null ? GattValueType.ValueOnly : GattValueType.Both);
            ValueSerializer serializer = ValueSerializer.CreateSerializer(typeof(GattValueType));
            sb.AppendFormat(":{0}", serializer.Serialize(valueType));

            serializer = ValueSerializer.CreateSerializer(InnerValueType);
            // Reading Value here decodes from the pages when attached, so the text reflects the
            // current page contents.
            sb.AppendFormat(":{0}", serializer.Serialize(Value));
            if (DefaultElementValue != null)
            {
                serializer = ValueSerializer.CreateSerializer(InnerElementType);
                sb.AppendFormat(":{0}", serializer.Serialize(DefaultElementValue));
            }

            sb.Append(")");
            return sb.ToString();
        }

        /// <summary>
        /// The flag and Pages are set before SetValue, because Page needs both to locate the target
        /// page.
        /// </summary>
        internal void AttachToGattDB(GattDatabaseLayoutItem gattDB)
        {
            isAttachedToGattDB = true;
            Pages = gattDB.Pages;
            // A value cached while detached, for instance from the constructor, is pushed into the
            // page bytes now.
            if (value != null)
                SetValue(value);
        }

        internal void DetachFromGattDB(GattDatabaseLayoutItem gattDB)
        {
            // The cached value field is not refreshed, so after detaching Value returns whatever
            // was last set or read.
            isAttachedToGattDB = false;
            Pages = null;
        }

        /// <summary>
        /// A new serializer is created for each call, chosen by the target type t.
        /// </summary>
        private object ParseValue(string part, Type t)
        {
            ValueSerializer serializer = ValueSerializer.CreateSerializer(t);
            return serializer.Deserialize(part);
        }

        #region Modify Entry

        /// <summary>
        /// Setup the connection between the entry to pages
        /// This is called when the validatee is creating the actual entries 
        /// </summary>
        /// <param name="pages"></param>
        internal void SetupFromData(IEnumerable<GattPage> pages)
        {
            // Only stores the page set; isAttachedToGattDB stays unchanged, so Value keeps using
            // its cache until AttachToGattDB is called.
            Pages = pages;
        }

        /// <summary>
        /// Write value to the right place in the data stream
        /// </summary>
        /// <param name="value"></param>
        private void SetValue(object value)
        {
            //if it's an array of fixed length array( like GattEntryType.String)
            //  write each elements in the value array sequentially. Each element uses fixed length defined in Size.
            //otherwise
            //  it's only written as a single entry in the data stream. and uses the actual length of the Value.
            if (FieldCount > 1)
                WriteMultipleValues(value);
            else
                WriteSingleValue(value, Offset);
        }

        /// <summary>
        /// The numeric cases unbox value, so it must be a boxed byte, short, int or long matching
        /// Size, as produced by InnerNumericType; any other boxed type throws.
        /// </summary>
        private void WriteSingleValue(object value, int offset)
        {
            switch (Type)
            {
                case GattEntryType.Numeric:
                    List<byte> l = new List<byte>();
                    switch (Size)
                    {
                        case 1:
                            // Values are written in BitConverter's machine byte order, and the 3,
                            // 5, 6 and 7-byte cases store only Size bytes taken from the start of
                            // the converted value.
                            l.Add((byte)value);
                            break;
                        case 2:
                            l.AddRange(BitConverter.GetBytes((short)value));
                            break;
                        case 3:
                        case 4:
                            l.AddRange(BitConverter.GetBytes((int)value).GetRange(0, Size));
                            break;
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                            l.AddRange(BitConverter.GetBytes((long)value).GetRange(0, Size));
                            break;
                        default:
                            throw new GattException(string.Format("Numerical values of {0} bytes is not supported", Size));
                    }
                    Page.SetBytes(l, offset);
                    break;

                case GattEntryType.String:
                    // Size - 2 bytes remain after the length prefix; example: Size 8 with "hello
                    // world" keeps "hello " (6 bytes), writes length 6, then those bytes, for 8
                    // bytes in total.
                    string s = TruncateString(value.ToString(), Size - StringLength);
                    var data = Encoding.UTF8.GetBytes(s);
                    List<byte> resultdata = new List<byte>();
                    // The 2-byte length prefix counts UTF-8 bytes rather than characters;
                    // GetSingleString reads it back.
                    resultdata.AddRange(BitConverter.GetBytes((Int16)data.Length));
                    resultdata.AddRange(data);

                    // truncated if too long, expand if too short
                    if (Size > resultdata.Count)
                        resultdata.AddRange(new byte[Size - resultdata.Count]);

                    Page.SetBytes(resultdata, offset);
                    break;

                case GattEntryType.Binary:
                    var val = value as byte[];
                    // A shorter binary value is written as-is, and the bytes after it in the field
                    // are left unchanged.
                    if (val == null || val.Length > Size)
                        throw new GattException("Illegal value to set");
                    Page.SetBytes(val, offset);
                    break;

                default:
                    throw new GattException("Unsupported type");
            }
        }

        private void WriteMultipleValues(object value)
        {
            // FieldCount > 1

            if (Type == GattEntryType.Binary)
            {
                // Binary fields go through one flat write of the whole matrix instead of element
                // by element.
                WriteFullBinaryData(value);
            }
            else
            {
                int offset = Offset;
                Array val = value as Array;
                if (!(value is Array))
                    throw new ArgumentException("Expect an array type");
                // Elements are written in enumeration order at a stride of Size, so element i
                // lands at Offset + i * Size.
                foreach (object o in val)
                {
                    WriteSingleValue(o, offset);
                    offset += Size;
                }
            }
        }

        private void WriteFullBinaryData(object value)
        {
            // FieldCount > 1

            byte[,] binaryData = value as byte[,];
            // Both dimensions must match exactly; a jagged or wrongly shaped array is rejected
            // before any page bytes change.
            if (binaryData == null || binaryData.GetLength(0) != FieldCount || binaryData.GetLength(1) != Size)
                throw new GattException(string.Format("Expect a byte[{0},{1}] value", FieldCount, Size));

            // Cast enumerates a rectangular array row by row, so row r occupies bytes r * Size to
            // r * Size + Size - 1, matching GetMultipleBinaryData.
            Page.SetBytes(binaryData.Cast<byte>().ToArray(), Offset);
        }

        private static string TruncateString(string input, int maxLength)
        {
            // Keeps characters while the UTF-8 length of the prefix up to and including them fits
            // maxLength, so a multi-byte character is dropped whole and never split.
            char[] chars = input.TakeWhile((c, i) => Encoding.UTF8.GetByteCount(input.Substring(0, i + 1)) <= maxLength).ToArray();
            return new string(chars);
        }

        internal void Reset()
        {
            // Without a default the page bytes are left as they are.
            if (DefaultElementValue == null)
                return;
            int offset = Offset;
            for (int i = 0; i < FieldCount; i++)
            {
                // The same default element is written into every field slot, Size bytes apart,
                // whatever the current Value holds.
                WriteSingleValue(DefaultElementValue, offset);
                offset += Size;
            }
        }

        #endregion

        #region Get Entry Value

        private object GetValue()
        {
            // Reads all fields' bytes at once; single-field entries then decode the whole span.
            IEnumerable<byte> data = Page.GetBytes(Offset, TotoalSize);
            return FieldCount > 1 ? GetMultipleValues(data) : GetSingleValue(data);
        }

        private object GetSingleValue(IEnumerable<byte> bytes)
        {
            byte[] data;
            switch (Type)
            {
                case GattEntryType.Numeric:
                    switch (Size)
                    {
                        case 1:
                            // The 1-byte case returns a boxed byte, matching the byte type
                            // InnerNumericType gives for Size 1.
                            return bytes.First();
                        case 2:
                            data = new byte[2];
                            // The Size bytes are copied into a zeroed 4 or 8-byte buffer, so
                            // missing high bytes stay zero and the value is not sign-extended; on
                            // a little-endian machine, bytes 1, 2, 3 with Size 3 read as 197121.
                            System.Buffer.BlockCopy(bytes.ToArray(), 0, data, 0, Size);
                            return System.BitConverter.ToInt16(data, 0);
                        case 3:
                        case 4:
                            data = new byte[4];
                            System.Buffer.BlockCopy(bytes.ToArray(), 0, data, 0, Size);
                            return System.BitConverter.ToInt32(data, 0);
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                            data = new byte[8];
                            System.Buffer.BlockCopy(bytes.ToArray(), 0, data, 0, Size);
                            return System.BitConverter.ToInt64(data, 0);
                        default:
                            throw new GattException(string.Format("Failed to parse entry {0}. Numerical values of {1} bytes is not supported", Name, Size));
                    }
                case GattEntryType.String:
                    return GetSingleString(bytes);
                case GattEntryType.Binary:
                    return bytes.ToArray();
                default:
                    throw new GattException("Unsupported type");
            }
        }

        private object GetMultipleValues(IEnumerable<byte> bytes)
        {
            // Binary fields come back as a byte[,], while other types become a typed
            // one-dimensional array.
            if (Type == GattEntryType.Binary)
                return GetMultipleBinaryData(bytes);

            // Creates a typed array such as Int16[] or string[], so the result matches
            // InnerValueType rather than object[].
            Array data = Array.CreateInstance(InnerElementType, FieldCount);
            for (int i = 0; i < data.Length; i++)
            {
                // Example: FieldCount 3 and Size 2 decode bytes 0-1, 2-3 and 4-5 as elements 0, 1
                // and 2.
                object value = GetSingleValue(bytes.Skip(i * Size).Take(Size));
                data.SetValue(value, i);
            }
            return data;
        }

        private object GetMultipleBinaryData(IEnumerable<byte> bytes)
        {
            // FieldCount > 1
            byte[] data = bytes.ToArray();
            // A short read from the page is reported here instead of failing partway through the
            // fill loop.
            if (TotoalSize != data.Length)
                throw new GattException(string.Format("Failed to parse entry {0}. Read {1} bytes, but expect {2} bytes", Name, data.Length, TotoalSize));

            Byte[,] val = new Byte[FieldCount, Size];
            int i = 0;
            for (int r = 0; r < FieldCount; r++)
            {
                for (int c = 0; c < Size; c++)
                {
                    // Fills row by row, the same order WriteFullBinaryData writes in.
                    val[r, c] = data[i++];
                }
            }
            return val;
        }

        private string GetSingleString(IEnumerable<byte> data)
        {
            // the first 2 bytes is the string length, followed by the actual bytes
            byte[] bytes = data.ToArray();
            // The prefix is read in machine byte order, as written by WriteSingleValue.
            Int16 strSize = BitConverter.ToInt16(bytes, 0);
            if (strSize < 0)
                throw new GattException(string.Format("Illegal length '{0}' for entry {1}", strSize, Name));

            // The stored length must fit within the bytes that follow the 2-byte prefix; a
            // negative length is rejected just above.
            if (bytes.Length < strSize + 2)
                throw new GattException(string.Format("Data cannot be a string of length '{0}' for entry {1}", strSize, Name));

            return Encoding.UTF8.GetString(bytes, 2, strSize);
        }

        #endregion

        #region Constructor that initializes from XML

        /// <summary>
        /// Intializes a new instance of the GattEntry class
        /// </summary>
        /// <param name="pageNumber">The page containing this entry.</param>
        /// <param name="offset">Offset within page.</param>
        /// <param name="xml">XML element of type DB_FIELD.</param>
        /// <exception cref="System.Xml.XmlException" />
        /// <exception cref="System.ArgumentException" />
        internal GattEntry(XElement xml, byte pageNumber, int offset)
            : this()
        {
            // The page and offset come from the caller, which walks the DB_FIELD elements; the XML
            // only supplies name, count, size, type and values.
            if (xml == null || pageNumber < 0 || offset < 0)
                throw new ArgumentException("Illegal input parameters. xml shall not be null. pageNumber and offset shall be positive");

            if (xml.Name.LocalName != Resources.DB_FIELD)
                throw new XmlException("Illegal format. Expected a DB_FIELD node.");

            #region Parse Name

            var attr = xml.Attribute(Resources.NAME);
            if (attr == null)
                throw new XmlException("Missing NAME attribute");
            Name = attr.Value;

            #endregion
            #region Offset

            // This offset is provisional; SetupEntryInPage below may move the entry to offset 0 of
            // the next page.
            Offset = offset;
            #endregion
            #region Count

            attr = xml.Attribute(Resources.COUNT);
            if (attr == null)
                throw new XmlException("Missing COUNT attribute in entry '" + Name);
            try
            {
                // Count and Size use invariant culture, and any parse or range failure becomes an
                // XmlException naming the entry.
                FieldCount = int.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
                if (FieldCount < 1)
                    throw new ArgumentOutOfRangeException("Count", "Must be at least 1.");
            }
            catch (Exception e)
            {
                throw new XmlException("Illegal value for COUNT in entry '" + Name, e);
            }

            #endregion
            #region Size

            attr = xml.Attribute(Resources.SIZE);
            if (attr == null)
                throw new XmlException("Missing SIZE attribute in entry '" + Name + "'");
            try
            {
                Size = Int16.Parse(attr.Value, System.Globalization.CultureInfo.InvariantCulture);
                if (Size < 1)
                    throw new ArgumentOutOfRangeException("Size", "Must be at least 1.");
            }
            catch (Exception e)
            {
                throw new XmlException("Illegal value for SIZE attribute for entry '" + Name + "'.", e);
            }

            #endregion
            #region Type

            attr = xml.Attribute(Resources.TYPE);
            if (attr == null)
                throw new XmlException("Missing TYPE attribute");
            string typeValue = attr.Value;
            // The type codes are matched exactly and case-sensitively; anything else is rejected.
            switch (typeValue)
            {
                case "NUM":
                    Type = GattEntryType.Numeric;
                    break;

                case "STR":
                    Type = GattEntryType.String;
                    break;

                case "BIN":
                    Type = GattEntryType.Binary;
                    break;

                default:
                    throw new XmlException("Unknown type '" + typeValue + "'");
            }

            // The checks are the same as in the string constructor, but here failures raise
            // XmlException.
            if (Type == GattEntryType.Numeric && Size > 8)
                throw new XmlException("Illegal value for Size in entry '" + Name + "'. Can be at most 8 bytes for numeric types.");

            if (Type == GattEntryType.String && Size < 2)
                throw new XmlException("Illegal value for Size in entry '" + Name + "'. Should be at least 2 bytes for string types.");

            #endregion
            #region Paging

            // Runs only after Size, FieldCount and Type are known, because it needs TotoalSize.
            SetupEntryInPage(pageNumber, offset);

            #endregion
            #region DefaultValue
            attr = xml.Attribute("DV");
            if (attr != null)
            {
                try
                {
                    // DV gives one element's default; Reset later copies it into every field.
                    DefaultElementValue = ParseElementValue(attr.Value);
                }
                catch (XmlException)
                {
                    // Specific XmlExceptions from ParseElementValue keep their message; other
                    // parse errors are wrapped with the attribute text.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new XmlException(string.Format("Illegal value '{0}' for Default Value for an entry of type {1}.", attr.Value, Type), ex);
                }
            }
            #endregion

            // Initial values come last, so they are parsed with the final Type, Size and
            // FieldCount.
            ParseInitialValue(xml);
        }

        /// <summary>
        /// Parse the possible value elements for the entry
        /// </summary>
        /// <param name="entry"></param>
        private void ParseInitialValue(XElement entry)
        {
            // Zero DB_VALUE children leave Value unset; otherwise there must be exactly one per
            // field.
            int dbValueCount = entry.Elements(Resources.DB_VALUE).Count();
            if (dbValueCount == 0)
                return;
            if (dbValueCount != FieldCount)
                throw new XmlException(string.Format("The number of intial values ({0}) does not match FieldCount ({1})", dbValueCount, FieldCount));

            IEnumerable<object> values = entry.Elements(Resources.DB_VALUE).
                Select(v => ParseElementValue(v.Attribute(Resources.VALUE).Value));

            // A single field takes its one parsed value directly, whether that is a number, a
            // string or a byte[].
            if (FieldCount == 1)
            {
                Value = values.First();
            }
            else
            {
                if (Type == GattEntryType.Binary)
                {
                    // Multi-field binary values are combined from per-row byte[] values into the
                    // byte[,] shape that WriteFullBinaryData requires once attached.
                    Value = values.Cast<byte[]>().ToArray().To2dArray();
                }
                else
                {
                    // Other multi-field values become an object[] of boxed elements, which
                    // WriteMultipleValues unboxes one by one.
                    Value = values.ToArray();
                }
            }
        }

        private object ParseElementValue(String text)
        {
            if (Type == GattEntryType.Binary)
            {
                // Tokens are split on any run of non-word characters, so commas and spaces both
                // separate bytes.
                var decimalOrHexValues = Regex.Split(text.Trim(), @"\W+");
                // Every token is parsed as hexadecimal after removing "0x", so "0x1A, 10" gives
                // the bytes 0x1A and 0x10 (16).
                IEnumerable<byte> bytes = decimalOrHexValues.Select(w => byte.Parse(w.Replace("0x", ""), NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture));
                // The limit is the total entry size, not the per-field Size.
                if (bytes.Count() > TotoalSize)
                    throw new XmlException(string.Format("Illegal value '{0}' for Default Value for an entry of type {1}.", text, Type));
                return bytes.ToArray();
            }
            else
            {
                // Non-binary text is deserialized as one element of InnerElementType, e.g. Int32
                // for a 3-byte numeric field.
                return ValueSerializer.CreateSerializer(InnerElementType).Deserialize(text);
            }
        }

        #endregion

        private void SetupEntryInPage(byte pageNumber, int offset)
        {
            // An entry must fit in one page; it is never split across pages.
            if (TotoalSize > GattPage.MaxPayloadSize)
                throw new GattException(string.Format("Total size ({0}) of this entry can not bigger than one page's max data size ({1})", TotoalSize, GattPage.MaxPayloadSize));

            // If the entry would run past the payload limit it moves to the start of the next
            // logical page; with a 20-byte limit, offset 15 and size 8 give 23 > 20, so it goes to
            // page + 1 at offset 0.
            if (offset + TotoalSize > GattPage.MaxPayloadSize)
            {
                // The caller reads back LogicalPageNumber and Offset to learn where the entry
                // ended up.
                LogicalPageNumber = (byte)(pageNumber + 1);
                Offset = 0;
            }
            else
            {
                LogicalPageNumber = pageNumber;
                Offset = offset;
            }
        }

    }
}
