using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Fixed 4096-byte region at address 0; decoding of its bytes is deferred until Decoder is
    /// first read.
    /// </summary>
    public class PanicBufferLayoutItem : FixedSizeLayoutItem
    {
        private const int Length = 0x1000; // 4096

        private PanicBufferDecoder _decoder;
        public PanicBufferDecoder Decoder
        {
            get
            {
                // Decoded lazily and cached, so the raw bytes are parsed at most once until Clear
                // resets the cache.
                if (this._decoder == null)
                {
                    this._decoder = new PanicBufferDecoder(this.RawData);
                }

                return this._decoder;
            }
        }

        public override string ToString()
        {
            return this.Decoder.ToString();
        }

        public int PanicCount
        {
            get { return this.Decoder.Panics.Count; }
        }

        public string Render()
        {
            return this.ToString();
        }

        /// <summary>
        /// Clear the backing data is a weird operation, since the decoded panics are not deleted
        /// But in practice the LayoutItem would need to be committed back in order to make the raw
        /// data cleared.
        /// </summary>
        public override void Clear()
        {
            for (int i = 0; i < Length; i++)
            {
                // Every byte is set to 0xFF, so afterwards the raw region holds no panic entries
                // of its own.
                this.SetData(i, (byte)0xFF); // 0xFF is as "empty" as everything else
            }
            // Dropping the cached decoder makes the next read decode the freshly cleared bytes
            // rather than the old panics.
            this._decoder = null; // Forces a complete Decoder run next time we get passed Render() or .ToString().
        }

        public PanicBufferLayoutItem() : base("PanicBuffer", 0, Length, true)
        {
        }
    }
}
