/*
 * Keeps an 8-byte NVM record of a battery variant in step with its typed view. The record holds a
 * layout version, a variant id and a checksum. The id and variant setters check the value against
 * ValidBatteryVariants, update both fields and then call UpdateLayoutData, which rewrites all
 * three fields of the record. AfterRead goes the other way: it decodes the version and id from the
 * bytes and passes the id through the same setter, so validation and the byte rewrite also run
 * after a read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
	/// <summary>
    /// This class describes the format of the battery characteristics information stored in Nvm.
    /// </summary>
    public class BatteryVariantLayoutItem : FixedSizeLayoutItem
    {
       
		/// <summary>
		/// Display name for this layout item.
		/// </summary>
		public const string LayoutItemDisplayName = "BatteryVariantLayoutItem";

        /// <summary>
        /// The item sits at layout address 0 and spans 8 bytes, which matches the offsets below.
        /// </summary>
        private const int InitialLayoutAddress = 0;
        private const int LayoutItemSizeInBytes = 8;
        private const bool NoCrc = true;

        /// <summary>
        /// Byte map: bytes 0–1 hold the version, bytes 2–3 hold the id, and bytes 4–7 hold a CRC32
        /// computed over bytes 0–3.
        /// </summary>
        private const int OffsetItemLayoutVersion = 0;
        private const int SizeItemLayoutVersion = 2;
        private const int OffsetBatteryVariantId = 2;
        private const int SizeBatteryVariantId = 2;
        private const int OffsetChecksum = 4;
        private const int SizeChecksum = 4;
        private const int SizeInBytes = 8;

		/// <summary>
		/// Both public setters keep these two fields as a matching pair from ValidBatteryVariants.
		/// </summary>
		private BatteryVariant _batteryVariant;
        private ushort _batteryVariantId;
		private ushort _itemLayoutVersion = 1;

		/// <summary>
        /// A dictionary containing all valid BatteryVariant Ids and their corresponding battery variants.
        /// </summary>
        public readonly Dictionary<ushort, BatteryVariant> ValidBatteryVariants = new Dictionary<ushort, BatteryVariant> {
                                                                                        { 0, Ratatosk.BatteryVariant.Unknown },
                                                                                        { 1, Ratatosk.BatteryVariant.BulkF301 },
                                                                                        { 2, Ratatosk.BatteryVariant.BulkF311 },
                                                                                        { 3, Ratatosk.BatteryVariant.Bulk1ConTray },
                                                                                        { 4, Ratatosk.BatteryVariant.Bulk2310390ConTray },
                                                                                        { 5, Ratatosk.BatteryVariant.Bulk312675 },
                                                                                        { 6, Ratatosk.BatteryVariant.Bulk1100312 },
                                                                                        { 10, Ratatosk.BatteryVariant.Bulk1120675p15Con },
                                                                                        { 11, Ratatosk.BatteryVariant.Bulk1200675p27Con },
                                                                                        { 12, Ratatosk.BatteryVariant.Bulk1300675p15Con },
                                                                                        { 13, Ratatosk.BatteryVariant.Bulk1330675p27Con },
                                                                                        { 14, Ratatosk.BatteryVariant.BulkF302 }
                                                                                  };

        /// <summary>
        /// Item layout version.
        /// This can change if the fitting-instruction,
        /// stored in the fitting-block, does contain something that depends on it.
        /// Storage-block item layout version.
        /// </summary>
        /// <remarks>Always equal to 1. This layout item is non-free.</remarks>
		public ushort ItemLayoutVersion {
			get {
                return _itemLayoutVersion;
			}
			// The incoming value is ignored, so only AfterRead can load a version other than 1.
			set {
                _itemLayoutVersion = 1;
			}
		}

		/// <summary>
		/// Storage-block item BatteryVariant Id.
		/// </summary>
        public ushort BatteryVariantId {
			get
			{
				return _batteryVariantId;
			}
			set
			{
                // Ids missing from the table, such as 7 to 9, throw here and leave the fields and
                // bytes unchanged.
                if (!ValidBatteryVariants.ContainsKey(value))
					throw new ArgumentOutOfRangeException(nameof(value), $"BatteryVariantId '{value}' is not a valid number in this product");
                _batteryVariantId = value;
                _batteryVariant = ValidBatteryVariants[value];
				// Sets the record bytes to match the new id and refreshes the checksum.
				UpdateLayoutData();
			}
		}

        /// <summary>
        /// Storage-block item BatteryVariant.
        /// </summary>
        public BatteryVariant Batteryvariant
        {
            get
            {
                return _batteryVariant;
            }
            set
            {
                if (!ValidBatteryVariants.ContainsValue(value))
                    throw new ArgumentOutOfRangeException(nameof(value), $"BatteryVariant '{value}' is not a valid BatteryVariant in this product");
                _batteryVariant = value;
                // Each variant appears under one key, so this finds that key; for example,
                // BulkF311 gives 2.
                _batteryVariantId = ValidBatteryVariants.FirstOrDefault(x => x.Value == value).Key;
                UpdateLayoutData();
            }
        }

        /// <summary>
        /// CRC for the item.
        /// </summary>
		public uint  Checksum
		{
			get
			{
				// Returns the bytes as stored, which match the fields only after UpdateLayoutData
				// or a read.
				return BitConverter.ToUInt32(GetRange(OffsetChecksum, SizeChecksum), 0);
			}
		}

		internal void UpdateLayoutData()
		{
			var crc = new Crc32();
			// On a little-endian machine, version 1 and id 3 give bytes 01 00 03 00, and the CRC
			// of those four bytes then fills bytes 4–7.
			SetRange(OffsetItemLayoutVersion, BitConverter.GetBytes(ItemLayoutVersion));
            SetRange(OffsetBatteryVariantId, BitConverter.GetBytes(BatteryVariantId));
            SetRange(OffsetChecksum, crc.ComputeHash(GetRange(0,OffsetChecksum)));
		}
        

        public override void AfterRead()
		{
			base.AfterRead();
			// The version must be loaded first, because the BatteryVariantId setter calls
			// UpdateLayoutData, which writes the current version back into bytes 0–1.
			_itemLayoutVersion = BitConverter.ToUInt16(GetRange(OffsetItemLayoutVersion, SizeItemLayoutVersion),0);
            // Goes through the setter, so an unknown stored id throws, and a valid one rewrites
            // the bytes with a checksum recomputed from the read version and id.
            BatteryVariantId = BitConverter.ToUInt16(GetRange(OffsetBatteryVariantId, SizeBatteryVariantId), 0);
		}

        public BatteryVariantLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
        }
    }
}
