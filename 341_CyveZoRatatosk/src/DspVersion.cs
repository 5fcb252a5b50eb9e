using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Splits a 16-bit register into four 4-bit fields, high nibble first. Example: 0x4D23 gives
    /// Format 4, Reserved 13, Minor 2, TapeOut 3.
    /// </summary>
    public class DspVersion
    {
        /// <summary>
        /// Format number of the software. ROM or RAM.
        /// </summary>
        public int Format { get; }

        /// <summary>
        /// Revision reserved by platform software group
        /// </summary>
        public int Reserved { get; }

        /// <summary>
        /// Minor version that increments with every freeze in the algorithm tape revision. Major per feature.
        /// </summary>
        public int MinorVersionNumber { get; }

        /// <summary>
        /// Revision to increment by platform after algorithm tape out. Corrections with no impact on transfer behavior.
        /// </summary>
        public int TapeOutVersion { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="registerValue">The value read from ADDR_DSP_VERSION on Hydra</param>
        public DspVersion(short registerValue)
        {
            // The short is sign-extended before shifting; masking with 0xf keeps only the wanted
            // nibble, so negative values still decode correctly.
            Format = registerValue >> 12 & 0xf;
            Reserved = registerValue >> 8 & 0xf;
            MinorVersionNumber = (byte) (registerValue >> 4) & 0xf;
            TapeOutVersion = (byte) registerValue & 0xf;
        }

        /// <summary>
        /// Combines format and minor into one number. Example: Format 1, Minor 3 gives 0x30; Format
        /// 2, Minor 3 gives 0x43; Format 5, Minor 3 gives 0x53; other formats give -1.
        /// </summary>
        public int Version
        {
            get
            {
                if(Format == 1)
                    return MinorVersionNumber << 4;
                if(Format == 2)
                    return 0x40 | MinorVersionNumber;
                if (Format == 4 || Format == 5 || Format == 6 || Format == 7)
                    return Format << 4 | MinorVersionNumber;
                return -1;
            }
        }

        public bool IsValid
        {
            get
            {
                // Valid only for Format 1 with Reserved 0, or Formats 2 and 4 to 7 with Reserved
                // 13; Format 3 is never valid.
                if (((Format == 1) && (Reserved == 0)) ||
                    ((Format == 2) && (Reserved == 13)) ||
                    ((Format == 4) && (Reserved == 13)) ||
                    ((Format == 5) && (Reserved == 13)) ||
                    ((Format == 6) && (Reserved == 13)) ||
                    ((Format == 7) && (Reserved == 13)))
                    return true;
                return false;
            }
        }

        public override string ToString()
        {
            return $"{nameof(Version)}: {Version}, {nameof(MinorVersionNumber)}: {MinorVersionNumber}, {nameof(TapeOutVersion)}: {TapeOutVersion}, {nameof(IsValid)}: {IsValid}";
        }
    }
}
