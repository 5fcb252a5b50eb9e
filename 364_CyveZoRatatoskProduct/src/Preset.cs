using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace CyveZo.Ratatosk.Product
{
    using CyveZo.Ratatosk.NvramLayout;
    using CyveZo.Ratatosk.Product.Properties;

    /// <summary>
    /// This is the layout of the Preset assembly.
    /// <para>The structure is as follows:</para>
    /// <para>Structure Layout Version (2 bytes) : Version of the Preset layout.</para>
    /// <para>DSP Data Size (2 bytes) : Number of bytes of DSP data.</para>
    /// <para>PV Data Size (2 bytes) : Number of bytes of PersistentVariable data.</para>
    /// <para>Trace Data Size (2 bytes) : Number of bytes of trace data.</para>
    /// <para>FirmwareImage address (4 bytes) : location of binary containing the matching firmware (relocated during upload).</para>
    /// </summary>
    public class Preset : VariableSizeLayoutItem
    {
        #region Fixed offset boundaries

        // Make these internal until a need arises to expose them publically
        internal const int DspDataSizeOffset = 2;
        /// <summary>
        /// Header offsets in bytes: version at 0, then the three 16-bit sizes, then the 32-bit
        /// application address, so the variable data starts at 12.
        /// </summary>
        internal const int PersistentVariablesSizeOffset = 4;
        internal const int TraceSizeOffset = 6;
        internal const int ApplicationAddressOffset = 8;
        public const int DspDataOffset = 12;

        #endregion

        /// <summary>
        /// Each area keeps its own copy of the appended bytes, so every append can rewrite all
        /// three areas at their current offsets.
        /// </summary>
        private readonly List<byte> traceData = new List<byte>();
        private readonly List<byte> persistentData = new List<byte>();
        private readonly List<byte> dspData = new List<byte>();

        /// <summary>
        /// Read and append position inside the image, kept as an absolute offset from the start of
        /// the header.
        /// </summary>
        private int currentPosition = DspDataOffset;

        // One max: seek when initialized.
        private bool withinDspData = false;
        /// <summary>
        /// Exactly one of these flags is set after any Seek call; Append writes only to the area
        /// whose flag is set.
        /// </summary>
        private bool withinPersistenData = false;
        private bool withinTraceData = false;

        #region Constructors

        /// <summary>
        /// A new preset holds only the 12-byte header and starts positioned at the DSP area.
        /// </summary>
        public Preset() : base("Preset", 0, Preset.SizeOfHeader, true)
        {
            this.SeekToDspData();
        }

        /// <summary>
        /// Loading from a row resets Size to the header length and seeks to the DSP area, so the
        /// cached area lists start empty.
        /// </summary>
        private Preset(DataRow row) : base(row)
        {
            this.Size = Preset.SizeOfHeader;
            this.SeekToDspData();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The header length equals DspDataOffset because the DSP data follows the header directly.
        /// </summary>
        public static Int32 SizeOfHeader
        {
            get { return Preset.DspDataOffset; }
        }

        public Int16 StructureLayoutVersion
        {
            get { return this.GetInt16(0); }
            set { this.SetData(0, value); }
        }

        public Int16 DspDataSize
        {
            get
            {
                return this.GetInt16(DspDataSizeOffset);
            }
            internal set
            {
                this.SetData(DspDataSizeOffset, value);
            }
        }

        public Int16 PersistentVariablesDataSize
        {
            get
            {
                return this.GetInt16(PersistentVariablesSizeOffset);
            }
            internal set
            {
                this.SetData(PersistentVariablesSizeOffset, value);
            }
        }

        public Int16 TraceDataSize
        {
            get
            {
                return this.GetInt16(TraceSizeOffset);
            }
            internal set
            {
                this.SetData(TraceSizeOffset, value);
            }
        }

        [LayoutCorrelation(LayoutItemType = typeof(FirmwareItem), PropertyName = "StartAddress", Offset = 2)]
        public Int32 ApplicationAddress
        {
            get
            {
                // The stored word has its 16-bit halves swapped; for example a stored 0x56781234
                // reads as 0x12345678. The setter applies the same swap, so a value read and
                // written back is unchanged.
                return ExConversions.SwapUpperAndLower16Bits(this.GetInt32(ApplicationAddressOffset));
            }
            set
            {
                this.SetData(ApplicationAddressOffset, ExConversions.SwapUpperAndLower16Bits(value));
            }
        }

        public ReadOnlyCollection<byte> DspDataArea
        {
            get { return new ReadOnlyCollection<Byte>(this.GetRange(Preset.DspDataOffset, this.DspDataSize)); }
        }

        /// <summary>
        /// The first offset after the DSP data: variable offset
        /// </summary>
        public Int32 PersistentVariablesOffset
        {
            // Derived from DspDataSize, so appending DSP data moves this offset. For example, with
            // 10 DSP bytes the persistent area starts at 22.
            get { return Preset.DspDataOffset + this.DspDataSize; }
        }

        public ReadOnlyCollection<Byte> PersistentVariablesArea
        {
            get { return new ReadOnlyCollection<Byte>(this.GetRange(this.PersistentVariablesOffset, this.PersistentVariablesDataSize)); }
        }

        /// <summary>
        /// The first offset after the DSP persistent data: variable offset
        /// </summary>
        public Int32 TraceDataOffset
        {
            // Also moves whenever DSP or persistent data grows. For example, with 10 DSP bytes and
            // 6 persistent bytes the trace area starts at 28.
            get { return this.PersistentVariablesOffset + this.PersistentVariablesDataSize; }
        }

        public ReadOnlyCollection<Byte> TraceDataArea
        {
            get { return new ReadOnlyCollection<Byte>(this.GetRange(this.TraceDataOffset, this.TraceDataSize)); }
        }

        #endregion

        #region Public Methods

        public void SeekToDspData()
        {
            this.currentPosition = DspDataOffset;
            this.withinDspData = true;
            this.withinPersistenData = false;
            this.withinTraceData = false;

        }

        /// <summary>
        /// The offset is taken from the current sizes, so all DSP data must be appended before
        /// seeking here.
        /// </summary>
        public void SeekToPersistentData()
        {
            this.currentPosition = this.PersistentVariablesOffset;
            this.withinPersistenData = true;
            this.withinDspData = false;
            this.withinTraceData = false;
        }

        /// <summary>
        /// The offset is taken from the current sizes, so DSP and persistent data must be complete
        /// before seeking here.
        /// </summary>
        public void SeekToTraceData()
        {
            this.currentPosition = this.TraceDataOffset;
            this.withinTraceData = true;
            this.withinDspData = false;
            this.withinPersistenData = false;
        }

        #region Data Appenders

        /// <summary>
        /// Appends a byte to the current data area.
        /// </summary>
        /// <param name="data"></param>
        public void Append(byte data)
        {
            // Growing an earlier area moves the later areas. All three are therefore rewritten
            // below, trace first and DSP last, using the offsets that already include the new
            // size.
            if (this.withinTraceData)
            {
                this.traceData.Add(data);
                // Each size is an Int16 in the header, so an area can grow to at most 32767 bytes
                // before the counter overflows.
                this.TraceDataSize++;
            }
            else if (this.withinPersistenData)
            {
                this.persistentData.Add(data);
                this.PersistentVariablesDataSize++;
            }
            else if (this.withinDspData)
            {
                this.dspData.Add(data);
                this.DspDataSize++;
            }

            this.SetRange(this.TraceDataOffset, this.traceData.ToArray());
            this.SetRange(this.PersistentVariablesOffset, this.persistentData.ToArray());
            this.SetRange(Preset.DspDataOffset, this.dspData.ToArray());

            // currentPosition is advanced but not used to choose where the byte goes. The byte
            // always lands at the end of the selected area.
            this.currentPosition++;
        }
        /// <summary>
        /// Appends a short to the current data area.
        /// </summary>
        public void Append(Int16 data)
        {
            // BitConverter uses the platform byte order, which is little-endian on usual hosts.
            // The bytes are appended one at a time.
            this.Append(BitConverter.GetBytes(data));
        }
        /// <summary>
        /// Appends an int to the current data area.
        /// </summary>
        public void Append(Int32 data)
        {
            this.Append(BitConverter.GetBytes(data));
        }
        /// <summary>
        /// Appends a long to the current data area.
        /// </summary>
        public void Append(Int64 data)
        {
            this.Append(BitConverter.GetBytes(data));
        }
        /// <summary>
        /// Appends a byte array to the current data area.
        /// </summary>
        public void Append(Byte[] data)
        {
            // Do this to ensure the data is correctly stored
            if (data == null)
            {
                // Null is rejected, but an empty byte array appends nothing. The typed array
                // overloads below reject empty arrays as well.
                throw new ArgumentException("data is null");
            }
            foreach (byte d in data)
            {
                this.Append((Byte)d);
            }
        }
        /// <summary>
        /// Appends a short array to the current data area.
        /// </summary>
        public void Append(Int16[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data");
            }

            foreach (Int16 d in data)
            {
                this.Append(d);
            }
        }
        /// <summary>
        /// Appends an int array to the current data area.
        /// </summary>
        public void Append(Int32[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data");
            }

            foreach (Int32 d in data)
            {
                this.Append(d);
            }
        }
        /// <summary>
        /// Appends a long array to the current data area.
        /// </summary>
        public void Append(Int64[] data)
        {
            if (data == null || data.Length == 0)
            {
                throw new ArgumentException("data");
            }

            foreach (Int64 d in data)
            {
                this.Append(d);
            }
        }
        #endregion

        /// <summary>
        /// Clears the Preset contents.
        /// </summary>
        public override void Clear()
        {
            // The preset is reset to the header plus MinimumSize, and the three size fields are
            // then zeroed so the derived offsets collapse back to 12.
            this.Size = (Int16)(SizeOfHeader + this.MinimumSize);
            this.DspDataSize = 0;
            this.PersistentVariablesDataSize = 0;
            this.TraceDataSize = 0;
            this.dspData.Clear();
            this.persistentData.Clear();
            this.traceData.Clear();
            this.SeekToDspData();
        }

        #region Read methods
        /// <summary>
        /// Reads a byte of data from the current data area.
        /// </summary>
        public Byte ReadByte()
        {
            // Reads go from currentPosition without checking area bounds, so a read can run past
            // the current area into the next one.
            return this.GetByte(this.currentPosition++);
        }

        /// <summary>
        /// Reads a short of data from the current data area.
        /// </summary>
        public Int16 ReadInt16()
        {
            Int16 data = this.GetInt16(this.currentPosition);
            this.currentPosition += 2;
            return data;
        }

        /// <summary>
        /// Reads an int of data from the current data area.
        /// </summary>
        public Int32 ReadInt32()
        {
            Int32 data = this.GetInt32(this.currentPosition);
            this.currentPosition += 4;
            return data;
        }

        /// <summary>
        /// Reads a long of data from the current data area.
        /// </summary>
        public Int64 ReadInt64()
        {
            // Reads one element through the array path, which advances the position by 8.
            return ReadInt64Array(1)[0];
        }

        /// <summary>
        /// Reads a length of bytes from the current data area.
        /// </summary>
        public Byte[] ReadByteArray(Int32 length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(Resources.LengthMustBePositive);
            }

            Byte[] data = this.GetRange(this.currentPosition, length);
            this.currentPosition += length;
            return data;
        }

        /// <summary>
        /// Reads a length of shorts from the current data area.
        /// </summary>
        public Int16[] ReadInt16Array(Int32 length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(Resources.LengthMustBePositive);
            }

            Byte[] bytes = this.GetRange(this.currentPosition, length * 2);
            var data = new List<Int16>();
            // For example, a length of 3 reads 6 bytes and decodes them at offsets 0, 2 and 4.
            for (int offset = 0; offset < (length * 2); offset += 2)
            {
                data.Add(BitConverter.ToInt16(bytes, offset));
            }
            this.currentPosition += length * 2;
            return data.ToArray();
        }

        /// <summary>
        /// Reads a length of ints from the current data area.
        /// </summary>
        public Int32[] ReadInt32Array(Int32 length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(Resources.LengthMustBePositive);
            }

            Byte[] bytes = this.GetRange(this.currentPosition, length * 4);
            var data = new List<Int32>();
            for (int offset = 0; offset < (length * 4); offset += 4)
            {
                data.Add(BitConverter.ToInt32(bytes, offset));
            }
            this.currentPosition += length * 4;
            return data.ToArray();
        }

        /// <summary>
        /// Reads a length of longs from the current data area.
        /// </summary>
        public Int64[] ReadInt64Array(Int32 length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(Resources.LengthMustBePositive);
            }

            Byte[] bytes = this.GetRange(this.currentPosition, length * 8);
            var data = new List<Int64>();
            for (int offset = 0; offset < (length * 8); offset += 8)
            {
                data.Add(BitConverter.ToInt64(bytes, offset));
            }
            this.currentPosition += length * 8;
            return data.ToArray();
        }
        #endregion

        /// <summary>
        /// Hack/Fix: ensures that the TraceData fits on a 32-bit boundary. Must be called before write.
        /// </summary>
        public override void BeforeWrite()
        {
            // Ensure that the trace data array is cleanly divisible by 4
            if (this.RawData.Length % 4 != 0)
            {
                // The padding length is the missing count up to the next multiple of 4. For
                // example, a length of 13 gets 3 zero bytes. The padding is written after the trace
                // data, and TraceDataSize is not changed.
                this.SetRange(this.TraceDataOffset + this.TraceDataSize, Enumerable.Repeat<Byte>(0, 4 - this.RawData.Length % 4).ToArray());
            }

            // The base runs after the padding, so the base write sees the padded length.
            base.BeforeWrite();
        }

        #endregion
    }
}
