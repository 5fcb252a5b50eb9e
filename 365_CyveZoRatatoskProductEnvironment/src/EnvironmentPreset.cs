/*
 * The preset's DSP data holds a 16-bit environment id at offset 12, followed by delta bytes at
 * offset 14. If DSP data is shorter than 2 bytes, the id reads as -1 and Delta is empty. For
 * example, with DspDataSize 10, Delta is the 8 bytes from offset 14.
 */
namespace CyveZo.Ratatosk.Product.Environment
{
    public class EnvironmentPreset : Preset
    {
        public static readonly short InvalidatedEnvironmentId = -1;
        public const int EnvironmentIdOffset = 12;
        private const int EnvironmentIdSize = 2;
        private const int DeltaOffset = 14;

        private bool HasEnvironmentId
        {
            get { return DspDataSize >= EnvironmentIdSize; }
        }

        public short EnvironmentId
        {
            get
            {
                if (!HasEnvironmentId)
                    return InvalidatedEnvironmentId;

                return this.GetInt16(EnvironmentIdOffset);
            }
            internal set { SetData(EnvironmentIdOffset, value); }

        }
        public byte[] Delta
        {
            get
            {
                if (!HasEnvironmentId)
                    return new byte[0];

                return this.GetRange(DeltaOffset, DspDataSize - EnvironmentIdSize);
            }
        }

        public EnvironmentPreset()
        {
            // New presets start with id -1.
            EnvironmentId = InvalidatedEnvironmentId;
            IgnoreCrc = false;
        }
    }
}
