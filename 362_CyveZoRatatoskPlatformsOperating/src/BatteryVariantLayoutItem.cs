/*
 * Holds an 8-byte record made of a 2-byte layout version, a 2-byte battery variant id and a 4-byte
 * checksum, and keeps its raw bytes in step with the typed values. Setting Batteryvariant or
 * BatteryVariantId maps between the enum and the stored id and calls UpdateLayoutData, which
 * writes the version, id and checksum into the data. After a read, AfterRead parses the bytes back
 * into version, variant and checksum. The item sits at layout address 0 and is constructed with
 * NoCrc set, while the checksum field inside the record is computed here.
 */
using System;
using System.Text;
using CyveZo.Ratatosk.NvramLayout;
using System.Security.Cryptography;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    /// <summary>
    /// The size and layout details of each field depends on the version number.
    /// </summary>
    public class BatteryVariantLayoutItem : FixedSizeLayoutItem
    {
        private const string LayoutItemDisplayName = "BatteryVariantLayoutItem";
        private const int InitialLayoutAddress = 0;
        /// <summary>
        /// SizeInBytes adds up to 2 + 2 + 4 = 8, matching this size, so the three fields fill the
        /// record with no spare bytes.
        /// </summary>
        private const int LayoutItemSizeInBytes = 8;
        private const bool NoCrc = true;
        private const int OffsetItemLayoutVersion = 0;
        private const int SizeItemLayoutVersion = 2;
        private const int OffsetBatteryVariantId = 2;
        private const int SizeBatteryVariantId = 2;
        private const int OffsetChecksum = 4;
        private const int SizeChecksum = 4;
        private const int SizeInBytes = SizeItemLayoutVersion + SizeBatteryVariantId + SizeChecksum;

        /// <summary>
        /// Version of this data structure, which is used to decode the rest.
        /// </summary>
        public ushort ItemLayoutVersion
        {
            get { return _itemLayoutVersion; }
            set
            {
                value = 0x01;
                _itemLayoutVersion = value;
            }
        }
        private ushort _itemLayoutVersion = 0x01;

        /// <summary>
        /// Id of the BatteryVariant
        /// </summary>
        public ushort BatteryVariantId
        {
            get
            {
                // Enum values without a case here read back as id 0x0000, the same id as
                // NimhSparta.
                switch (_batteryVariant)
                {
                    case BatteryVariant.NimhSparta:
                        return 0x0000;
                    case BatteryVariant.ZincHendrix:
                        return 0x0001;
                    case BatteryVariant.LiHendrix:
                        return 0x0002;
                    case BatteryVariant.LiHendrix5LSingleCell:
                        return 0x0006;
                    default:
                        return 0x0000;
                }
            }
            set
            {
                switch (value)
                {
                    case 0x0000:
                        _batteryVariant = BatteryVariant.NimhSparta;
                        break;
                    case 0x0001:
                        _batteryVariant = BatteryVariant.ZincHendrix;
                        break;
                    case 0x0002:
                        _batteryVariant = BatteryVariant.LiHendrix;
                        break;
                    case 0x0006:
                        _batteryVariant = BatteryVariant.LiHendrix5LSingleCell;
                        break;
                    // Any id other than 0, 1, 2 or 6 throws, so AfterRead fails on a record
                    // holding an unknown id.
                    default:
                        throw new ArgumentOutOfRangeException("value", "Wrong value input to BatteryVariantId");
                }
                UpdateLayoutData();
            }
        }

        /// <summary>
        /// Convert the up coming byte to enum BatteryVariant
        /// </summary>
        public BatteryVariant Batteryvariant
        {
             get
             {
                return this._batteryVariant;
             }

             set
             {
                  // The enum is translated to its id and stored through BatteryVariantId, whose
                  // setter updates _batteryVariant and the data bytes.
                  switch (value)
                  {
                    case  BatteryVariant.NimhSparta:
                        BatteryVariantId = 0x0000;
                       break;

                    case BatteryVariant.ZincHendrix:
                        BatteryVariantId = 0x0001;
                        break;

                    case BatteryVariant.LiHendrix:
                        BatteryVariantId = 0x0002;
                        break;

                    case BatteryVariant.LiHendrix5LSingleCell:
                        BatteryVariantId = 0x0006;
                        break;

                    default:
                        throw new ArgumentOutOfRangeException("value", "Wrong enumvalue input to Batteryvariant");
                  }
                UpdateLayoutData();
             }
        }
        private BatteryVariant _batteryVariant;

        /// <summary>
        /// Checksum calculated using CRC-32 polynomium 0x04 C1 1D B7. 
        /// Calculation only performed on first 4 bytes for version 1
        /// </summary>
        public uint Checksum 
        { 
            // Read from bytes 4 to 7 of the data, so it reflects whatever UpdateLayoutData or the
            // last read placed there.
            get{ return BitConverter.ToUInt32(GetRange(OffsetChecksum, SizeChecksum), 0); }
        }
        private uint _checksum;

		internal void UpdateLayoutData()
		{
			var crcAlgorithm = new Crc32();
			// BitConverter uses the machine's byte order here and in AfterRead, so writing and
			// parsing follow the same order.
			SetRange(OffsetItemLayoutVersion, BitConverter.GetBytes(ItemLayoutVersion));
			SetRange(OffsetBatteryVariantId, BitConverter.GetBytes(BatteryVariantId));
			// GetRange takes OffsetChecksum (4) as its length, so the checksum covers bytes 0 to
			// 3, the version and the id, and is stored in bytes 4 to 7.
			SetRange(OffsetChecksum, crcAlgorithm.ComputeHash(GetRange(OffsetItemLayoutVersion, OffsetChecksum)));
		}

        /// <summary>
        /// Parses the data from the <see cref="FixedSizeLayoutItem.Data"/> array.
        /// </summary>
		public override void AfterRead()
		{
			// The base AfterRead runs first, before any field is parsed from the data.
			base.AfterRead();
			_itemLayoutVersion = BitConverter.ToUInt16(GetRange(OffsetItemLayoutVersion, SizeItemLayoutVersion), 0);
			// Assigning through the setter rather than the field checks the id and calls
			// UpdateLayoutData, which rewrites the version, id and checksum bytes from the parsed
			// values before _checksum is read.
			BatteryVariantId = BitConverter.ToUInt16(GetRange(OffsetBatteryVariantId, SizeBatteryVariantId), 0);
			_checksum = BitConverter.ToUInt32(GetRange(OffsetChecksum, SizeChecksum), 0);
		}

        /// <summary>
        /// Constructs a <see cref="BatteryVariantLayoutItem"/>
        /// </summary>
    public BatteryVariantLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc) {}
    }
}
