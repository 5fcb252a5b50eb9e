/*
 * Maps a 14-byte NVRAM item holding a fitting block version: a binary structure-version word
 * followed by four version numbers, each stored as two ASCII digits. ReadFittingBlockVersion reads
 * only the structure word from the channel first. Only when that word equals 1 does it do a full
 * Read and return the fields; otherwise it substitutes fixed defaults. AfterRead decodes the
 * item's bytes into the private fields, and BeforeWrite encodes those same fields back at matching
 * offsets before the base write step runs. The setters, Version, ToString and both conversion
 * paths share these fields, and each version number is held between 0 and 99 so it fits two
 * digits.
 */
namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Ratatosk;
    using Ratatosk.NvramLayout;

    /// <summary>
    /// Layout item for 'Fitting Block Version' structure in NVRAM.
    /// </summary>
    public class FittingBlockVersionLayoutItem : CyveZo.Ratatosk.NvramLayout.FittingBlockVersionLayoutItem
    {
        #region Private Const
        /// <summary>
        /// The structure word comes first, and each later offset is the previous offset plus its
        /// size, giving offsets 0, 2, 4, 6 and 8.
        /// </summary>
        private const int OffsetStructureVersion     = 0;            // FBVer_Qual_03499213_A: changed offset from 4 to 0
        private const int SizeStructureVersion       = 2;
        private const int OffsetTdiMajorVersion      = OffsetStructureVersion + SizeStructureVersion;
        private const int SizeTdiMajorVersion        = 2;
        private const int OffsetTdiMinorVersion      = OffsetTdiMajorVersion + SizeTdiMajorVersion;
        private const int SizeTdiMinorVersion        = 2;
        private const int OffsetCdiVersion           = OffsetTdiMinorVersion + SizeTdiMinorVersion;
        private const int SizeCdiVersion             = 2;
        private const int OffsetFdiVersion           = OffsetCdiVersion + SizeCdiVersion;
        private const int SizeFdiVersion             = 2;
        /// <summary>
        /// The item spans 14 bytes, but the five fields fill only bytes 0 through 9; this class
        /// neither parses nor sets bytes 10 to 13.
        /// </summary>
        private const short SizeLayoutItem           = 14;          // FBVer_Qual_03499213_A: changed from 10 -> 14
        #endregion

        #region Private fields
        /// <summary>
        /// These hold plain numbers; BeforeWrite turns them into two ASCII digits and AfterRead
        /// parses them back.
        /// </summary>
        private byte _tdiMajorVersion;
        private byte _tdiMinorVersion;
        private byte _cdiVersion;
        private byte _fdiVersion;
        private short _structureVersion;
        #endregion

        #region Properties

        public short StructureVersion => _structureVersion;

        public byte TdiMajorVersion
        {
            get => _tdiMajorVersion;
            set
            {
                // The limit of 99 keeps each value to two decimal digits, so its D2 text in
                // BeforeWrite and ToString is always two characters.
                if (value > 99) { throw new ArgumentOutOfRangeException(nameof(TdiMajorVersion), value, "Value cannot be larger than 99"); }
                _tdiMajorVersion = value;
            }
        }
       
        public byte TdiMinorVersion
        {
            get => _tdiMinorVersion;
            set
            {
                if (value > 99) { throw new ArgumentOutOfRangeException(nameof(TdiMinorVersion), value, "Value cannot be larger than 99"); }
                _tdiMinorVersion = value;
            }
        }

        public byte CdiVersion
        {
            get => _cdiVersion;
            set
            {
                if (value > 99) { throw new ArgumentOutOfRangeException(nameof(CdiVersion), value, "Value cannot be larger than 99"); }
                _cdiVersion = value;
            }
        }

        public byte FdiVersion
        {
            get => _fdiVersion;
            set
            {
                if (value > 99) { throw new ArgumentOutOfRangeException(nameof(FdiVersion), value, "Value cannot be larger than 99"); }
                _fdiVersion = value;
            }
        }

        /// <summary>
        /// Example: fields 4, 0, 0, 0 give a Version that prints as 4.0.0.0.
        /// </summary>
        public Version Version => new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion);
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        public FittingBlockVersionLayoutItem() : base("FittingBlockVersionLayoutItem", 1118648, SizeLayoutItem, false)
        {
            // The structure version starts at 1, the only structure version AfterRead accepts.
            _structureVersion = 1; // FBVer_Qual_03499213_A: changed from 'DefaultBlockStructureVersion' to '1' for new structure
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Read the 'Fitting Block Version' from NVRAM.
        /// </summary>
        /// <param name="channel">The communication channel.</param>
        /// <returns></returns>
        public override Version ReadFittingBlockVersion(Channel channel)
        {
            // Only the first two bytes are read here, and they are taken as the little-endian
            // structure version word.
            var readBufferData = new byte[2];
            channel.Read("Nvram", StartAddress, readBufferData);
            short structureVersion = BitConverter.ToInt16(readBufferData, 0);

            //NEW_Structure_Version
            if (structureVersion != 1)
            {
                _structureVersion = 1;
                _tdiMajorVersion = 4;
                _tdiMinorVersion = 0;
                _cdiVersion = 0;
                _fdiVersion = 0;
                return new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion);
            }

            // The full read only happens after the structure version matches, so AfterRead then
            // parses a 14-byte item.
            Read(channel);

            return new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion);
        }

        /// <summary>
        /// Format version information to match the display format.
        /// </summary>
        public override string ToString()
        {
            // Each part is zero-padded to two digits, so 4, 0, 0, 0 gives "04000000".
            return string.Format("{0:D2}{1:D2}{2:D2}{3:D2}",
                _tdiMajorVersion,
                _tdiMinorVersion,
                _cdiVersion,
                _fdiVersion);
        }
        #endregion

        #region Protected methods
        public override void AfterRead()
        {
            //NEW_Structure_Version
            if (Size != SizeLayoutItem)
            {
                _structureVersion = 1;
                _tdiMajorVersion = 4;
                _tdiMinorVersion = 0;
                _cdiVersion = 0;
                _fdiVersion = 0;
                return;
            }
            _structureVersion = BitConverter.ToInt16(GetRange(OffsetStructureVersion,  SizeStructureVersion), 0);
            if (_structureVersion != 1)
            {
                throw new ArgumentOutOfRangeException(nameof(StructureVersion), _structureVersion, "Only structure-version 1 is supported");
            }
            // Each field is two ASCII digit bytes; for example, 0x31 and 0x32 decode to 12.
            _tdiMajorVersion  = Convert2DigitAsciiNumberToByte(GetRange(OffsetTdiMajorVersion, SizeTdiMajorVersion));    //FBVer_Qual_03499213_A_New_CRC_padding_CR: change TdiMajorVersion to 2 bytes
            _tdiMinorVersion  = Convert2DigitAsciiNumberToByte(GetRange(OffsetTdiMinorVersion, SizeTdiMinorVersion));
            _cdiVersion       = Convert2DigitAsciiNumberToByte(GetRange(OffsetCdiVersion, SizeCdiVersion));  //change CDI 2 bytes
            _fdiVersion       = Convert2DigitAsciiNumberToByte(GetRange(OffsetFdiVersion, SizeFdiVersion));  //change FDI 2 bytes
        }

        /// <summary>
        /// The structure word goes in BitConverter byte order, then each version as two ASCII
        /// digits; for example, 7 becomes "07", which is the bytes 0x30 and 0x37.
        /// </summary>
        public override void BeforeWrite()
        {
            // Version number stored as ascii
            SetRange(OffsetStructureVersion, BitConverter.GetBytes(_structureVersion)); // FBVer_Qual_03499213_A: changed offset from 4 to 0
            SetRange(OffsetTdiMajorVersion,  Convert2DigitUtf8ToBytes($"{_tdiMajorVersion:D2}")); //change TdiMajorVersion 2 bytes
            SetRange(OffsetTdiMinorVersion,  Convert2DigitUtf8ToBytes($"{_tdiMinorVersion:D2}"));
            SetRange(OffsetCdiVersion,       Convert2DigitUtf8ToBytes($"{_cdiVersion:D2}")); //change CDI 2 bytes
            SetRange(OffsetFdiVersion,       Convert2DigitUtf8ToBytes($"{_fdiVersion:D2}")); //change FDI 2 bytes
            // This runs after every field is placed, so the base step sees the final bytes.
            base.BeforeWrite();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Builds a two-character string from the bytes and parses it. int.TryParse accepts a
        /// leading space or sign, so a space followed by '5' gives 5, while "-5" parses and is then
        /// rejected by the range check.
        /// </summary>
        private static byte Convert2DigitAsciiNumberToByte(IReadOnlyList<byte> input)
        {
            if (input.Count != 2) { throw new ArgumentException($"Expected input length to be 2, but was {input.Count}"); }
            if (!int.TryParse($"{(char) input[0]}{(char)input[1]}", out var resultIntValue)) { throw new ArgumentException($"Could not parse byte input as integer. Input: {input[0]:X2}, {input[1]:X2}"); }
            if (resultIntValue > 99 || resultIntValue < 0) { throw new ArgumentException($"Unexpected output was {resultIntValue} from {input[0]:X2} and {input[1]:X2}"); }
            return (byte)resultIntValue;
        }
        /// <summary>
        /// Only two-character strings pass. The D2 text of a byte above 99 would be three
        /// characters and throw here, though the setters stop such values earlier.
        /// </summary>
        private static byte[] Convert2DigitUtf8ToBytes(string utf8StringInput)
        {
            if (utf8StringInput == null) { throw new ArgumentNullException(nameof(utf8StringInput)); }
            if (utf8StringInput.Length != 2) { throw new ArgumentException($"Expected length of {nameof(utf8StringInput)} to be 2, but was {utf8StringInput.Length}."); }
            return Encoding.UTF8.GetBytes(utf8StringInput);
        }
        #endregion
    }
}
