/*
 * Converts proximity accessory lists to and from a packed int table, and single accessories to and
 * from a short byte record. SortAndLimitProximity and SortAndLimitBle shape caller lists to the
 * lengths of the WirelessConfiguration default tables. FormatAsSymbol writes one half-swapped
 * address per entry plus a trailing status word: its lower bits hold 4-bit type codes and its
 * upper 16 bits hold generation flags. UnpackAccessoriesFromSymbol reads such a table back by
 * walking DefaultProximityTable rows. The nibble and bit positions used by the packer and the
 * unpacker must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
    using Product;

    public static class AccessoryFormatter
    {
        #region AcceptableSuperTypes

        /// <summary>
        /// Order matters: SortAndLimitProximity emits its groups in this order, and FormatAsSymbol
        /// packs type codes only for accessories whose SuperType is one of these three.
        /// </summary>
        static readonly AccessoryType[] AcceptableSuperTypes = new AccessoryType[] { AccessoryType.S_MULTIFUNCTION, AccessoryType.S_BTB, AccessoryType.S_SAS };

        #endregion

        #region SortAndLimitProximity

        /// <summary>
        /// Each group keeps the matching accessories in input order, tops them up with placeholders
        /// at address 0, and is cut to the number of DefaultProximityTable rows of that type.
        /// Example: with two SAS rows, three SAS inputs keep the first two, and no SAS input yields
        /// two placeholders.
        /// </summary>
        public static IEnumerable<ProximityAccessory> SortAndLimitProximity(IEnumerable<Accessory> accessories)
        {
            var proximityAccessories = SetSuperType(accessories.OfType<ProximityAccessory>()).ToArray();
            var sortedAccessories = new List<ProximityAccessory>();
            foreach (var superType in AcceptableSuperTypes)
            {
                var counts = WirelessConfiguration.DefaultProximityTable.Count(a => a.AccessoryType == superType);
                sortedAccessories.AddRange(proximityAccessories.Where(a => a.SuperType == superType).Concat(Enumerable.Repeat(new ProximityAccessory(superType, new NetworkAddress(0)), counts)).Take(counts));
            }

            // Two S_UNKNOWN entries end the list after all three groups.
            sortedAccessories.AddRange(new[] { new ProximityAccessory(AccessoryType.S_UNKNOWN), new ProximityAccessory(AccessoryType.S_UNKNOWN) });
            return sortedAccessories;
        }

        #endregion SortAndLimitProximity

        #region SortAndLimitBle

        public static IEnumerable<BleAccessory> SortAndLimitBle(IEnumerable<Accessory> accessories)
        {
            if (accessories == null)
                throw new ArgumentNullException("accessories");

            // Only S_REMOTECONTROL entries are taken, and the result holds the objects returned by
            // Clone rather than the inputs.
            var sortedAccessories = accessories.Where(ac => ac.AccessoryType == AccessoryType.S_REMOTECONTROL).Select(ac => new { acc = ac, bleAc = ac as BleAccessory }).Select(a => a.bleAc.Clone() as BleAccessory).ToList();
            // A positive diff pads the list with empty entries, each its own instance; otherwise the
            // list is cut to the table length.
            var diff = WirelessConfiguration.DefaultBleTable.Length - sortedAccessories.Count;

            return diff > 0 ? sortedAccessories.Concat(Enumerable.Range(0, diff).Select(_ => new BleAccessory(string.Empty, 0))).ToList() : sortedAccessories.Take(WirelessConfiguration.DefaultBleTable.Length);
        }

        #endregion SortAndLimitBle

        #region MapToSuperType

        /// <summary>
        /// Folds detailed types into the three super types used for grouping and packing; any other
        /// type, the super types included, comes back unchanged.
        /// </summary>
        public static AccessoryType MapToSuperType(AccessoryType t)
        {
            switch (t)
            {
                case AccessoryType.S_TELECOIL:
                case AccessoryType.S_TELECOIL_LEFT:
                case AccessoryType.S_TELECOIL_RIGHT:
                case AccessoryType.S_DIRECTIONAL:
                case AccessoryType.S_MUSYNC:
                case AccessoryType.S_MOOSEEKER_LEFT:
                case AccessoryType.S_MOOSEEKER_RIGHT:
                    return AccessoryType.S_SAS;
                case AccessoryType.S_DIRECTIONAL_LEFT:
                    return AccessoryType.S_BTB;
                case AccessoryType.S_MUFINDERSTAND:
                    return AccessoryType.S_MULTIFUNCTION;
                default:
                    return t;
            }
        }

        #endregion MapToSuperType

        #region SetSuperType

        public static IEnumerable<ProximityAccessory> SetSuperType(IEnumerable<ProximityAccessory> accessories)
        {
            // New objects are built, carrying over PairingAction and Generation, and the Select is
            // lazy, so it runs again on each enumeration.
            return accessories.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, MapToSuperType(acc.AccessoryType)) { PairingAction = acc.PairingAction, Generation = acc.Generation });
        }

        #endregion SetSuperType

        #region MapBitsToSuperType

        public static AccessoryType MapBitsToSuperType(int bits, int index)
        {
            // Returns the type held in 4-bit slot index. Example: bits 0x000C8002 with index 3
            // gives (bits >> 12) & 0xF = 8, which decodes as S_BTB.
            return BitsToType((byte)(((bits >> (index * 4)) & 0x0F)));
        }

        #endregion

        #region GetAccessoryFromSymbolEntry

        public static ProximityAccessory GetAccessoryFromSymbolEntry(AccessoryType superType, int[] osTable, int index)
        {
            AccessoryType adjustedAT = superType;

            #region Compute NetworkAddress for entry

            // Swapping the 16-bit halves again undoes the swap that FormatAsSymbol applied.
            var addr = new NetworkAddress(ExConversions.SwapUpperAndLower16Bits(osTable[index]));

            #endregion Compute NetworkAddress for entry

            #region Compute AccessoryType for entry

            // The last element is the status word from MakeBitPattern, so it must lie past every
            // entry index that is read.
            int status = osTable[osTable.Length - 1];
            var sasOffset = WirelessConfiguration.NumberOfRcs + WirelessConfiguration.NumberofBtbs;
            var numberOfSas = WirelessConfiguration.NumberOfSass;
            // SAS slots are counted from the first row after the remote control and BTB rows; a
            // SAS row outside that range keeps its plain super type.
            var adjustedIndex = index - sasOffset;

            switch (superType)
            {
                case AccessoryType.S_BTB:
                    // Slot 3 holds the BTB code and slot 4 the multifunction code, where
                    // MakeBitPattern leaves them.
                    adjustedAT = MapBitsToSuperType(status, 3);
                    break;
                case AccessoryType.S_MULTIFUNCTION:
                    adjustedAT = MapBitsToSuperType(status, 4);
                    break;
                case AccessoryType.S_SAS:
                    if ((adjustedIndex >= 0) && (adjustedIndex < numberOfSas))
                    {
                        adjustedAT = MapBitsToSuperType(status, adjustedIndex);
                    }
                    break;
                default:
                    adjustedAT = superType;
                    break;

            }
            // Code 0 and unassigned codes decode as S_UNKNOWN, so an empty slot falls back to the
            // row's super type.
            if (adjustedAT == AccessoryType.S_UNKNOWN)
            {
                adjustedAT = superType;
            }
            #endregion Compute AccessoryType for entry

            return new ProximityAccessory(adjustedAT, addr, superType) { Generation = ExtractGeneration(superType, (short)(status >> 16), index) };
        }

        #endregion GetAccessoryFromSymbolEntry

        #region ExtractGeneration

        /// <summary>
        /// For SAS, row index i is read from bit i + 6 of the upper half, and the BTB flag is read
        /// from bit 11; these are the positions MakeGenerationBitMask fills. Example: index 3 tests
        /// bit 9, and index 2 tests bit 8.
        /// </summary>
        private static ProximityGeneration ExtractGeneration(AccessoryType superType, Int16 bitPattern, int index)
        {
            const int SasOffset = 8;
            const int BtbgenerationBit = 11;
            const int Bit = 1;

            switch (superType)
            {
                case AccessoryType.S_SAS:
                    {
                        var bitIndex = SasOffset + index - 2;
                        if (((bitPattern >> bitIndex) & Bit) == Bit)
                            return ProximityGeneration.NEXT;
                        return ProximityGeneration.UNKNOWN;
                    }
                case AccessoryType.S_BTB:
                    {
                        if (((bitPattern >> BtbgenerationBit) & Bit) == Bit)
                            return ProximityGeneration.NEXT;
                        return ProximityGeneration.UNKNOWN;
                    }
                default:
                    return ProximityGeneration.UNKNOWN;
            }
        }

        #endregion ExtractGeneration

        #region UnpackAccessoriesFromSymbol

        /// <summary>
        /// Yields one entry per DefaultProximityTable row, decoding position i with that row's
        /// type. Because the iterator is lazy, osTable is read only as results are consumed.
        /// </summary>
        public static IEnumerable<ProximityAccessory> UnpackAccessoriesFromSymbol(int[] osTable)
        {
            var offset = 0;
            foreach (ProximityAccessory p in WirelessConfiguration.DefaultProximityTable)
            {
                var superType = p.AccessoryType;
                yield return GetAccessoryFromSymbolEntry(superType, osTable, offset++);
            }
        }

        #endregion UnpackAccessoriesFromSymbol

        #region FormatAsSymbol

        /// <summary>
        /// Every accessory adds an address word in input order, but only those with an acceptable
        /// super type feed the status word. The result length is the input count plus one.
        /// </summary>
        public static int[] FormatAsSymbol(IEnumerable<Accessory> accessories)
        {
            var accessories_array = accessories as Accessory[] ?? accessories.ToArray();
            var addressPart = accessories_array.Select(p => ExConversions.SwapUpperAndLower16Bits(p.NetworkAddress.Address));
            int bitPattern = AccessoryFormatter.MakeBitPattern(accessories_array.Where(p => AcceptableSuperTypes.Contains(p.SuperType)).Cast<ProximityAccessory>());
            return addressPart.Concat(new[] { bitPattern }).ToArray();
        }

        /// <summary>
        /// Make bitpattern to reflect BTB ."SAS and SpouseMic"
        /// </summary>
        /// <param name="accessories"></param>
        /// <returns></returns>
        private static Int32 MakeBitPattern(IEnumerable<ProximityAccessory> accessories)
        {
            // Each code enters the top nibble and later right shifts move it down. With at most
            // three SAS and three multifunction entries there are seven shifts in all, so the SAS
            // entries land in slots 0 to 2, BTB in slot 3 and the first multifunction entry in
            // slot 4. Example: a TELECOIL SAS, a BTB and a MULTIFUNCTION entry give 0x000C8002. A
            // bad address contributes code 0.
            UInt32 value = 0;
            int number_of_sas = 0;

            var accessoriesArr = accessories as ProximityAccessory[] ?? accessories.ToArray();
            foreach (var a in accessoriesArr.Where(a => a.SuperType == AccessoryType.S_SAS))
            {
                Int32 bits = 0;
                if (a.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(a.AccessoryType);
                }

                value |= (UInt32)(bits << 28);
                value >>= 4;

                number_of_sas++;
            }

            while (number_of_sas < 3)
            {
                value >>= 4; // No more entries corresponding to SAS
                number_of_sas++; // If there are less entries this routine must still run for a total count of 3
            }

            foreach (var a in accessoriesArr.Where(a => a.SuperType == AccessoryType.S_BTB))
            {
                Int32 bits = 0;
                if (a.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(a.AccessoryType);
                }

                value |= (UInt32)(bits << 28);
            }

            // This single shift closes the BTB slot even when no BTB entry is present, and it
            // counts toward the seven.
            value >>= 4; // No more entries corresponding to BTB
            number_of_sas++;

            foreach (var a in accessoriesArr.Where(a => a.SuperType == AccessoryType.S_MULTIFUNCTION))
            {
                Int32 bits = 0;
                if (a.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(a.AccessoryType);
                }

                value |= (UInt32)(bits << 28);
                value >>= 4;
                number_of_sas++;
            }

            while (number_of_sas < 7)
            {
                value >>= 4; // No more entries corresponding to AccessoryTypes that uses superType SpouseMicrophone
                number_of_sas++;
            }

            // The shift binds tighter than the OR, so the generation mask lands in bits 16 to 31.
            return (Int32)value | MakeGenerationBitMask(accessoriesArr) << 16;
        }

        /// <summary>
        /// Takes list positions 1, 4, 3 and 2 in that order and shifts each flag upward. After the
        /// final shift by 7, position 1 sits at bit 11 and positions 4, 3 and 2 sit at bits 10, 9
        /// and 8. These positions hold only when the list has at least five entries.
        /// </summary>
        private static UInt16 MakeGenerationBitMask(IEnumerable<ProximityAccessory> accessories)
        {
            var arr = accessories as ProximityAccessory[] ?? accessories.ToArray();
            var reorderedList = arr.Skip(1).Take(1).Concat(arr.Skip(2).Take(3).Reverse()).ToArray();

            ushort r = 0;
            foreach (var ap in reorderedList)
            {
                r |= (UInt16)(ap.Generation == ProximityGeneration.NEXT ? 0x01 : 0);
                r <<= 1;
            }

            r <<= 7;

            return r;
        }

        #endregion FormatAsSymbol

        #region Type/Bit Conversion

        /// <summary>
        /// Reverses TypeToBits for the ten assigned codes; any other byte decodes as S_UNKNOWN,
        /// which callers replace with a fallback type.
        /// </summary>
        public static AccessoryType BitsToType(byte bits)
        {
            switch (bits)
            {
                case (byte)1:
                    return AccessoryType.S_SAS;
                case (byte)2:
                    return AccessoryType.S_TELECOIL;
                case (byte)3:
                    return AccessoryType.S_DIRECTIONAL;
                case (byte)4:
                    return AccessoryType.S_MUSYNC;
                case (byte)5:
                    return AccessoryType.S_MOOSEEKER_LEFT;
                case (byte)6:
                    return AccessoryType.S_MOOSEEKER_RIGHT;
                case (byte)8:
                    return AccessoryType.S_BTB;
                case (byte)9:
                    return AccessoryType.S_DIRECTIONAL_LEFT;
                case (byte)12:
                    return AccessoryType.S_MULTIFUNCTION;
                case (byte)13:
                    return AccessoryType.S_MUFINDERSTAND;
                default:
                    return AccessoryType.S_UNKNOWN;
            }
        }

        /// <summary>
        /// Any unlisted type, S_UNKNOWN included, encodes as 0.
        /// </summary>
        public static int TypeToBits(AccessoryType t)
        {
            switch (t)
            {
                case AccessoryType.S_SAS:
                    return 1;
                case AccessoryType.S_TELECOIL:
                    return 2;
                case AccessoryType.S_DIRECTIONAL:
                    return 3;
                case AccessoryType.S_MUSYNC:
                    return 4;
                case AccessoryType.S_MOOSEEKER_LEFT:
                    return 5;
                case AccessoryType.S_MOOSEEKER_RIGHT:
                    return 6;
                case AccessoryType.S_BTB:
                    return 8;
                case AccessoryType.S_DIRECTIONAL_LEFT:
                    return 9;
                case AccessoryType.S_MULTIFUNCTION:
                    return 12;
                case AccessoryType.S_MUFINDERSTAND:
                    return 13;
                default:
                    return 0;
            }
        }

        #endregion

        #region Serialization/Deserialization

        /// <summary>
        /// Bytes 0 to 3 hold the half-swapped address in BitConverter's platform byte order, byte 4
        /// the type code and byte 5 the generation. Later bytes are not read, and the super type
        /// comes from the final type.
        /// </summary>
        public static ProximityAccessory GetProximityAccessoryFromGattBytes(byte[] array, AccessoryType defaultType)
        {
            if (array == null || array.Length < 6)
                throw new ArgumentException("Array is null or the size is not big enough", "array");

            #region Compute NetworkAddress for entry

            var addr = new NetworkAddress(ExConversions.SwapUpperAndLower16Bits(BitConverter.ToInt32(array, 0)));

            #endregion Compute NetworkAddress for entry

            #region Compute AccessoryType for entry

            var adjustedAT = AccessoryFormatter.BitsToType(array[4]);
            if (adjustedAT == AccessoryType.S_UNKNOWN)
            {
                adjustedAT = defaultType;
            }

            #endregion Compute AccessoryType for entry

            return new ProximityAccessory(adjustedAT, addr, MapToSuperType(adjustedAT)) { Generation = (ProximityGeneration)array[5] };
        }

        public static byte[] ConvertProximityAccessoryToGattBytes(ProximityAccessory accessory, bool os_IsSasPresetEnabled)
        {
            // When the SAS preset is off, a type that folds to S_SAS is unpaired on the caller's
            // object before its fields are read, so the bytes reflect the state after UnPair.
            if (AccessoryFormatter.MapToSuperType(accessory.AccessoryType) == AccessoryType.S_SAS && !os_IsSasPresetEnabled)
            {
                accessory.UnPair();
            }

            var addr = new List<byte>(BitConverter.GetBytes(ExConversions.SwapUpperAndLower16Bits(accessory.NetworkAddress.Address)));

            // A bad address writes code 0, which the reader replaces with its defaultType.
            var bits = (byte)(accessory.NetworkAddress.IsAddressGood ? TypeToBits(accessory.AccessoryType) : 0);
            addr.Add(bits);
            addr.Add((byte)accessory.Generation);
            // The hopping table follows the six fixed bytes that
            // GetProximityAccessoryFromGattBytes reads.
            addr.AddRange(accessory.HoppingTable);

            return addr.ToArray();
        }
        #endregion Serialization/Deserialization
    }
}
