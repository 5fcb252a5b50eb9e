/*
 * Decodes and re-encodes a 340-byte record that holds a version word, a bond count and a list of
 * BLE bonding entries. AfterRead parses the stored bytes into Bonds, where each entry is 34 bytes
 * for version 1 and 42 bytes for version 2. UpdateBonds serializes a new list back to the same
 * positions using that Version. Version and NoOfBondings live in properties, so UpdateBonds works
 * only after AfterRead has loaded version 1 or 2 or after Version has been set.
 */
using CyveZo.Ratatosk.NvramLayout;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    public class BleBondingShadowLayoutItem : FixedSizeLayoutItem
    {
        public const string LayoutItemDisplayName = "BleBondingShadowLayoutItem";
        const int InitialLayoutAddress = 0;
        public const int LayoutItemSizeInBytes = 340;
        const bool NoCrc = true;
        const int VersionOffset = 0;
        const int VersionSize = 2;
        const int NoOfBondingsOffset = 2;
        const int NoOfBondingsSize = 2;
        const int BondsOffset = 4;
        const int MaxNoOfBonds = 8;
        const int SizeInBytes = 340;
        const int BondSizeVersion1 = 34;
        const int BondSizeVersion2 = 42;
        public const int CurrentVersion = 2;
        public List<BleBondingForFittingData> Bonds;

        public ushort Version { get; set; }

        public ushort NoOfBondings { get; set; }

        public override void AfterRead()
        {
            base.AfterRead();
            Bonds = new List<BleBondingForFittingData>();
            Version = BitConverter.ToUInt16(this.GetRange(VersionOffset, VersionSize), 0);
            // Bonds has just been replaced with an empty list, so version 0 leaves it empty with a
            // count of 0, and an unknown version throws with it empty.
            switch(Version)
            {
            case 0:
                NoOfBondings = 0;// We do not support reading version 0 files as such, but we treat the device as it was correctly created.
                return;
            case 1:
                ReadVersion1();
                return;
            case 2:
                ReadVersion2();
                return;
            default:
                throw new NotSupportedException($"Only version 1 and 2 of the {LayoutItemDisplayName} is supported (version '{Version}' read)");
            }
        }

        public void UpdateBonds(List<BleBondingForFittingData> newBonds)
        {
            if (Version < 1 || Version > 2)
            {
                throw new NotSupportedException($"Only version 1 and 2 of Bonds is supported (version is '{Version}')");
            }

            Bonds = newBonds;
            NoOfBondings = (ushort)Bonds.Count();
            // Only the count and the entries are written. The version bytes at offset 0 are left
            // as they are.
            SetRange(NoOfBondingsOffset, BitConverter.GetBytes(NoOfBondings));
            var position = BondsOffset;
            Console.WriteLine("UpdateBonds:");
            for(var i = 0; i < NoOfBondings; i++)
            {
                var data = Bonds[i].ToBytes(Version);
                SetRange(position, data);
                // Entry i lands at 4 + i × entry size; for example, the third version 2 bond (i =
                // 2) starts at 4 + 84 = 88.
                position += (Version == 1) ? BondSizeVersion1 : BondSizeVersion2;
            }
        }

        void ReadVersion1()
        {
            NoOfBondings = BitConverter.ToUInt16(this.GetRange(NoOfBondingsOffset, NoOfBondingsSize), 0);
            int position = BondsOffset;
            for (var i = 0; i < NoOfBondings; i++)
            {
                var bond = new BleBondingForFittingData();
                bond.FromBytes(this.GetRange(position, BondSizeVersion1), Version);
                Bonds.Add(bond);
                position += BondSizeVersion1;
            }
        }

        void ReadVersion2()
        {
            NoOfBondings = BitConverter.ToUInt16(this.GetRange(NoOfBondingsOffset, NoOfBondingsSize), 0);
            // The cap keeps reads inside the item: 4 + 8 × 42 = 340 bytes, exactly
            // LayoutItemSizeInBytes.
            if (NoOfBondings > MaxNoOfBonds)
            {
                NoOfBondings = MaxNoOfBonds;
            }

            var position = BondsOffset;
            for (var i = 0; i < NoOfBondings; i++)
            {
                var bond = new BleBondingForFittingData();
                bond.FromBytes(this.GetRange(position, BondSizeVersion2), Version);
                Bonds.Add(bond);
                position += BondSizeVersion2;
            }
        }

        public BleBondingShadowLayoutItem() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            Bonds = new List<BleBondingForFittingData>();
        }
    }
}
