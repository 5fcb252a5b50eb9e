/*
 * Maps a fourteen-byte NVRAM record holding a two-byte structure version and four version numbers,
 * each stored as two ASCII digits. ReadFittingBlockVersion reads the structure version first, then
 * either applies fixed defaults or reads the whole record. AfterRead turns the raw bytes into the
 * four byte fields, and BeforeWrite turns them back into bytes before the base write step. The
 * setters keep every number within 0..99, so each one formats as exactly two digits for
 * BeforeWrite.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    public class FittingBlockVersionLayoutItem : CyveZo.Ratatosk.NvramLayout.FittingBlockVersionLayoutItem
    {
        #region Layout definition

        private const string LayoutItemDisplayName = "FittingBlockVersionLayoutItem";
        private const int InitialLayoutAddress = 0x1111B8;
        private const bool NoCrc = false;

        /// <summary>
        /// The structure version is a 16-bit integer in the machine's byte order at offset 0. The
        /// four versions sit at 2, 4, 6 and 8, two digit bytes each, so the fields end at byte 10.
        /// </summary>
        private const int OffsetStructureVersion = 0;
        private const int SizeStructureVersion = 2;
        private const int OffsetTdiMajorVersion = 2;
        private const int SizeTdiMajorVersion = 2;
        private const int OffsetTdiMinorVersion = 4;
        private const int SizeTdiMinorVersion = 2;
        private const int OffsetCdiVersion = 6;
        private const int SizeCdiVersion = 2;
        private const int OffsetFdiVersion = 8;
        private const int SizeFdiVersion = 2;

        /// <summary>
        /// Ten bytes of fields fill a fourteen-byte record. AfterRead compares Size against this
        /// value to tell a current record from a legacy one.
        /// </summary>
        private const short SizeLayoutItem = 14;

        private const short SupportedStructureVersion = 1;
        /// <summary>
        /// Two decimal digits cap every version number at 99.
        /// </summary>
        private const byte MaxVersionNumber = 99;

        #endregion

        private byte _tdiMajorVersion;
        private byte _tdiMinorVersion;
        private byte _cdiVersion;
        private byte _fdiVersion;
        private short _structureVersion;

        public FittingBlockVersionLayoutItem()
            : base(LayoutItemDisplayName, InitialLayoutAddress, SizeLayoutItem, NoCrc)
        {
            _structureVersion = SupportedStructureVersion;
        }

        public short StructureVersion
        {
            get { return _structureVersion; }
        }

        public byte TdiMajorVersion
        {
            get { return _tdiMajorVersion; }
            set
            {
                // Byte values 100..255 are rejected so the field always fits the two-digit
                // encoding written by BeforeWrite.
                if (value > MaxVersionNumber)
                    throw new ArgumentOutOfRangeException(nameof(TdiMajorVersion), value, "Value cannot be larger than 99");
                _tdiMajorVersion = value;
            }
        }

        public byte TdiMinorVersion
        {
            get { return _tdiMinorVersion; }
            set
            {
                if (value > MaxVersionNumber)
                    throw new ArgumentOutOfRangeException(nameof(TdiMinorVersion), value, "Value cannot be larger than 99");
                _tdiMinorVersion = value;
            }
        }

        public byte CdiVersion
        {
            get { return _cdiVersion; }
            set
            {
                if (value > MaxVersionNumber)
                    throw new ArgumentOutOfRangeException(nameof(CdiVersion), value, "Value cannot be larger than 99");
                _cdiVersion = value;
            }
        }

        public byte FdiVersion
        {
            get { return _fdiVersion; }
            set
            {
                if (value > MaxVersionNumber)
                    throw new ArgumentOutOfRangeException(nameof(FdiVersion), value, "Value cannot be larger than 99");
                _fdiVersion = value;
            }
        }

        public Version Version
        {
            // A new Version is built from the four fields on every call; the legacy defaults give
            // 4.0.0.0.
            get { return new Version(TdiMajorVersion, TdiMinorVersion, CdiVersion, FdiVersion); }
        }

        /// <summary>
        /// Only the first two bytes, the structure version, are read first. If they do not hold
        /// structure version 1, the record is treated as legacy and the fixed defaults are used
        /// without a full read.
        /// </summary>
        public override Version ReadFittingBlockVersion(Channel channel)
        {
            var header = new byte[SizeStructureVersion];
            channel.Read("Nvram", StartAddress, header);

            // BitConverter decodes the header in the machine's byte order, the same order
            // BeforeWrite uses with GetBytes, so a record written as version 1 reads back as 1.
            if (BitConverter.ToInt16(header, 0) != SupportedStructureVersion)
                ApplyLegacyVersion();
            else
                Read(channel);

            return Version;
        }

        public override string ToString()
        {
            return string.Format("{0:D2}{1:D2}{2:D2}{3:D2}", _tdiMajorVersion, _tdiMinorVersion, _cdiVersion, _fdiVersion);
        }

        public override void AfterRead()
        {
            // Returning here leaves the fields at the legacy defaults instead of decoding bytes
            // that may not follow this layout.
            if (Size != SizeLayoutItem)
            {
                ApplyLegacyVersion();
                return;
            }

            // Unlike ReadFittingBlockVersion, which falls back to defaults, a wrong structure
            // version here throws. The rejected value has already been stored in _structureVersion
            // by then.
            _structureVersion = BitConverter.ToInt16(GetRange(OffsetStructureVersion, SizeStructureVersion), 0);
            if (_structureVersion != SupportedStructureVersion)
                throw new ArgumentOutOfRangeException(nameof(StructureVersion), _structureVersion, "Only structure-version 1 is supported");

            // Each two-byte field is parsed as text: bytes 0x30 0x34 give "04" and then 4. A parse
            // or range failure throws ArgumentException, and any fields decoded earlier in this
            // method keep their new values.
            _tdiMajorVersion = Convert2DigitAsciiNumberToByte(GetRange(OffsetTdiMajorVersion, SizeTdiMajorVersion));
            _tdiMinorVersion = Convert2DigitAsciiNumberToByte(GetRange(OffsetTdiMinorVersion, SizeTdiMinorVersion));
            _cdiVersion = Convert2DigitAsciiNumberToByte(GetRange(OffsetCdiVersion, SizeCdiVersion));
            _fdiVersion = Convert2DigitAsciiNumberToByte(GetRange(OffsetFdiVersion, SizeFdiVersion));
        }

        public override void BeforeWrite()
        {
            // The structure version goes in as two bytes in the machine's byte order, then each
            // version as two UTF-8 digits; for example 7 is formatted as "07" and written as 0x30
            // 0x37.
            SetRange(OffsetStructureVersion, BitConverter.GetBytes(_structureVersion));
            SetRange(OffsetTdiMajorVersion, Convert2DigitUtf8ToBytes(string.Format("{0:D2}", _tdiMajorVersion)));
            SetRange(OffsetTdiMinorVersion, Convert2DigitUtf8ToBytes(string.Format("{0:D2}", _tdiMinorVersion)));
            SetRange(OffsetCdiVersion, Convert2DigitUtf8ToBytes(string.Format("{0:D2}", _cdiVersion)));
            SetRange(OffsetFdiVersion, Convert2DigitUtf8ToBytes(string.Format("{0:D2}", _fdiVersion)));
            // The base step runs last, after all five fields are in place in the raw content.
            base.BeforeWrite();
        }

        private void ApplyLegacyVersion()
        {
            _structureVersion = SupportedStructureVersion;
            _tdiMajorVersion = 4;
            _tdiMinorVersion = 0;
            _cdiVersion = 0;
            _fdiVersion = 0;
        }

        /// <summary>
        /// Each byte is cast straight to a char, and int.TryParse reads the pair, so '4','2' gives
        /// 42. A leading minus such as "-5" parses to -5, which the range check below then rejects.
        /// </summary>
        private static byte Convert2DigitAsciiNumberToByte(IReadOnlyList<byte> input)
        {
            if (input.Count != 2)
                throw new ArgumentException(string.Format("Expected input length to be 2, but was {0}", input.Count));

            int number;
            var text = string.Format("{0}{1}", (char)input[0], (char)input[1]);
            if (!int.TryParse(text, out number))
                throw new ArgumentException(string.Format("Could not parse byte input as integer. Input: {0:X2}, {1:X2}", input[0], input[1]));

            if (number < 0 || number > MaxVersionNumber)
                throw new ArgumentException(string.Format("Unexpected output was {0} from {1:X2} and {2:X2}", number, input[0], input[1]));

            return (byte)number;
        }

        /// <summary>
        /// Rejects anything but exactly two characters and returns the UTF-8 bytes. For the digit
        /// strings made in BeforeWrite that is two bytes, matching each field's size.
        /// </summary>
        private static byte[] Convert2DigitUtf8ToBytes(string utf8StringInput)
        {
            if (utf8StringInput == null)
                throw new ArgumentNullException(nameof(utf8StringInput));

            if (utf8StringInput.Length != 2)
                throw new ArgumentException(string.Format("Expected length of {0} to be 2, but was {1}.", nameof(utf8StringInput), utf8StringInput.Length));

            return Encoding.UTF8.GetBytes(utf8StringInput);
        }
    }
}
