using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using AccessoryType = CyveZo.Ratatosk.Product.AccessoryType;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Provides the conversions needed to convert between Ratatosk and
    /// Operating System (controls) specific structure of accessories
    /// and their network addresses.
    /// </summary>
    internal static class AccessoryFormatter
    {
        #region Constants

        private static readonly AccessoryType[] AcceptableSuperTypes = new[]
                                                                           {
                                                                               AccessoryType.Avantalk, AccessoryType.Tv,
                                                                               AccessoryType.Sas
                                                                           };

        #endregion

        /// <summary>
        /// Method is used when PI needs to limit paired list of 8 accessories
        /// to the required symbol length of 3 accessories and to pad empty 
        /// undefined accessories when the number of accessories is less 
        /// than 3
        /// </summary>
        /// <param name="accessories"></param>
        /// <returns></returns>
        public static IEnumerable<ProximityAccessory> SortAndLimitProximity(
            IEnumerable<Accessory> accessories)
        {
            var acc = SetSuperType(accessories.OfType<ProximityAccessory>()).ToArray();

            var retArr = new List<ProximityAccessory>();
            foreach (AccessoryType superType in AcceptableSuperTypes)
            {
                // The number of slots for each super type comes from the default table, so the
                // output length always matches that table however many accessories are paired.
                int howMany = WirelessConfiguration.DefaultProximityTable.Count(a => a.AccessoryType == superType);
                // Real accessories come first and placeholders with address 0 fill the remaining
                // slots; Take drops any accessories beyond the slot count.
                retArr.AddRange(acc.Where(a => a.SuperType == superType)
                                   .Concat(Enumerable.Repeat(
                                       new ProximityAccessory(superType, new NetworkAddress(0)), howMany))
                                   .Take(howMany));
            }
            // Two Undefined entries are always appended after the super type groups, regardless of
            // input.
            retArr.AddRange(new[]
                                {
                                    new ProximityAccessory(AccessoryType.Undefined),
                                    new ProximityAccessory(AccessoryType.Undefined) /* yes need 2 of these */
                                });
            return retArr;
        }

        /// <summary>
        /// This method is used when the GUI needs an ordered array of items 
        /// for the page that will display the device accessory list
        /// </summary>
        /// <param name="accessories"></param>
        /// <returns></returns>
        public static IEnumerable<SimpleBleAccessory> SortAndLimitBle(
            IEnumerable<SimpleBleAccessory> accessories)
        {
            if (accessories == null)
                throw new ArgumentNullException("accessories");
            // Clones are returned so that callers editing the result do not change the caller's
            // accessory objects.
            var bleAccessories =
                accessories.Where(ac => ac.AccessoryType == AccessoryType.Ble)
                           .Select(ac => new {bleAc = ac, superAc = ac})
                           .Select(a => (a.bleAc.Clone() as SimpleBleAccessory))
                           .ToList();

            int itemCountNeeded = WirelessConfiguration.DefaultBleTable.Length - bleAccessories.Count;
            if (itemCountNeeded > 0)
            {
                // Each padding slot gets its own instance, so a change to one placeholder
                // does not show up in the others.
                return bleAccessories.Concat(Enumerable.Range(0, itemCountNeeded).Select(
                    _ => new SimpleBleAccessory("", 0, new byte[46]))).ToList();
            }
            return bleAccessories.Take(WirelessConfiguration.DefaultBleTable.Length);
        }

        /// <summary>
        /// The SAS, Tv and Avantalk accessories should be mapped to their
        /// SAS, TV and Avantalk super types.  These other accessories just
        /// appear like SAS.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static AccessoryType MapToSuperType(AccessoryType t)
        {
            switch (t)
            {
                case AccessoryType.Crossbar:
                case AccessoryType.PhoneClip:
                case AccessoryType.MiniMic:
                case AccessoryType.N14:
                case AccessoryType.N13:
                case AccessoryType.N15:
                case AccessoryType.N12:
                    return AccessoryType.Sas;
                case AccessoryType.TvConverter:
                    return AccessoryType.Tv;
                case AccessoryType.Redier:
                    return AccessoryType.Avantalk;
                default:
                    return t;
            }
        }

        /// <summary>
        /// The SAS, Tv and Avantalk accessories should be mapped to their
        /// SAS, TV and Avantalk super types.  These other accessories just
        /// appear like SAS.
        /// </summary>
        /// <param name="accessories"></param>
        public static IEnumerable<ProximityAccessory> SetSuperType(
            IEnumerable<ProximityAccessory> accessories)
        {
            return accessories.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, MapToSuperType(acc.AccessoryType))
            {
                PairingAction = acc.PairingAction,
                Generation = acc.Generation,
            });
        }

        /// <summary>
        /// Masks the 4 bits at the given index of the ordered two-bit word in the symbol 
        /// and interprets as a accessory type return the super type
        /// </summary>
        /// <param name="bits"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static AccessoryType MapBitsToSuperType(int bits, int index)
        {
            return (BitsToType((byte)((bits >> (index * 4)) & 0xF)));
        }

        /// <summary>
        /// AccessoryTypes now have super types so we need to map the super type
        /// to a accessory type descriptor.  This is because there are several
        /// descrete accessories that are all under the SAS and Tv umbrellas.
        /// 
        /// The Uni accessories CANNOT be detected this way.  They are pretending to be
        /// the SAS for all considerations related to hopping.
        /// </summary>
        /// <param name="superType"></param>
        /// <param name="osTable"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static ProximityAccessory GetAccessoryFromSymbolEntry(AccessoryType superType, int[] osTable, int index)
        {
            AccessoryType type = superType;
            var netaddress = new NetworkAddress(Ratatosk.ExConversions.SwapUpperAndLower16Bits(osTable[index]));
            // The last int of the table is the packed type and generation word written by
            // FormatAsSymbol, not an address.
            int lastFourBytes = osTable[osTable.Length - 1];

            int firstAccBasedOnType = WirelessConfiguration.NumberOfRcs
                                    + WirelessConfiguration.NumberofBtbs;
            var numberOfSass = WirelessConfiguration.NumberOfSass;
            var index1 = index - firstAccBasedOnType;

            switch (superType)
            {
                case AccessoryType.Tv:
                    type = MapBitsToSuperType(lastFourBytes, 3);
                    break;
                case AccessoryType.Avantalk:
                    type = MapBitsToSuperType(lastFourBytes, 4);
                    break;
                case AccessoryType.Sas:
                    // Only symbol entries that fall inside the Sas range after the Rc and Btb
                    // entries have their own nibble; any other Sas entry keeps the super type.
                    if (index1 >= 0 && index1 < numberOfSass)
                    {
                        type = MapBitsToSuperType(lastFourBytes, index1);
                    }
                    break;
                default:
                    type = superType;
                    break;
            }
            // An unknown or zero nibble decodes to Undefined, and the super type is used so an
            // empty slot still reports which group it belongs to.
            if (type == AccessoryType.Undefined)
            {
                type = superType;
            }
            var accessoryFromSymbolEntry = new ProximityAccessory(type, netaddress, superType)
                                               {
                                                   Generation = ExtractGeneration(superType, (short) (lastFourBytes >> 16), index)
                                               };
            return accessoryFromSymbolEntry;
        }

        private static ProximityGeneration ExtractGeneration(AccessoryType superType, 
            short bitPattern, int index)
        {
            switch (superType)
            {
                case AccessoryType.Sas:
                    // For Sas entries the bit position is 8 + index - 2, so symbol index 2 reads
                    // bit 8 and index 4 reads bit 10, matching the mask written by
                    // MakeGenerationBitMask.
                    var pos = 8 + index - 2;
                    if (((bitPattern >> pos) & 0x01) == 0x01)
                    {
                        return ProximityGeneration.Gen1;
                    }
                    return ProximityGeneration.Gen0;
                case AccessoryType.Tv:
                    if (((bitPattern >> 11) & 0x01) == 0x01)
                    {
                        return ProximityGeneration.Gen1;
                    }
                    return ProximityGeneration.Gen0;
                default:
                    return ProximityGeneration.Gen0;
            }
        }

        /// <summary>
        /// This method is used to take just the proximity associations and
        /// enumerate them in order to populate the default proximity entries.
        /// The default entries are the total of all other configured accessories,
        /// but for the OS, they need to be some size consistent with the PI.  This
        /// creates objects for the OS that look like the 17/18/19 accessory types
        /// and populate the available, but not yet paired accessories with these
        /// fake objects.  The PI will ignore these.
        /// </summary>
        /// <param name="osTable"></param>
        /// <returns></returns>
        public static IEnumerable<ProximityAccessory> UnpackAccessoriesFromSymbol(int[] osTable)
        {
            int offset = 0;
            foreach (var acc in WirelessConfiguration.DefaultProximityTable)
            {
                yield return GetAccessoryFromSymbolEntry(acc.AccessoryType, osTable, offset++);
            }
        }

        /// <summary>
        /// This method will translate a proximity accessory list into a int[4] corresponding
        /// to the format expected for the PI accessory communications.
        /// </summary>
        /// <param name="accessories"></param>
        /// <returns></returns>
        public static int[] FormatAsSymbol(IEnumerable<Accessory> accessories)
        {
            // An array is reused as it is, saving a copy; any other sequence is enumerated only
            // once.
            Accessory[] at = (accessories is Accessory[]) ? (Accessory[]) accessories : accessories.ToArray();

            var addresses = at.Select(p => Ratatosk.ExConversions.SwapUpperAndLower16Bits(p.NetworkAddress.Address));

            // The cast throws if an accessory with an acceptable super type is not a
            // ProximityAccessory.
            int pattern = MakeBitPattern(at.Where(p => AcceptableSuperTypes.Contains(p.SuperType)).Cast<ProximityAccessory>());

            return addresses.Concat(new[] {pattern}).ToArray();
        }

        private static int MakeBitPattern(IEnumerable<ProximityAccessory> accessories)
        {
            uint pattern = 0;
            int count = 0;
            var accsArr = accessories as ProximityAccessory[] ?? accessories.ToArray();
            foreach (var acc in accsArr.Where(a => a.SuperType == AccessoryType.Sas))
            {
                int bits = 0;
                if (acc.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(acc.AccessoryType);
                }
                // this is just to save a step to get the
                // NOOP bits added correctly
                pattern |= (uint)(bits << 28); // move lowest 4 bits to top nibble
                pattern >>= 4; // now move all one nibble (4 bits) to the right
                count++;
            }
            // Pads up to 3 Sas slots so the Tv nibble always lands at index 3, which is where
            // GetAccessoryFromSymbolEntry reads it back with MapBitsToSuperType(lastFourBytes, 3).
            for (; count < 3; count++) // pad symbol
            {
                pattern >>= 4;
            }

            foreach (var acc in accsArr.Where(a => a.SuperType == AccessoryType.Tv))
            {
                int bits = 0;
                if (acc.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(acc.AccessoryType);
                }
                // Unlike the Sas and Avantalk loops there is no shift inside this loop, so several
                // Tv accessories OR into the same top nibble; exactly one Tv slot is reserved by
                // the single shift after the loop.
                pattern |= (uint)(bits << 28); // move lowest 4 bits to top nibble
            }
            pattern >>= 4;
            ++count;

            foreach (var acc in accsArr.Where(a => a.SuperType == AccessoryType.Avantalk))
            {
                int bits = 0;
                if (acc.NetworkAddress.IsAddressGood)
                {
                    bits = TypeToBits(acc.AccessoryType);
                }
                // this is just to save a step to get the
                // NOOP bits added correctly
                pattern |= (uint) (bits << 28); // move lowest 4 bits to top nibble
                pattern >>= 4; // now move all one nibble (4 bits) to the right
                count++;
            }
            // Pads to 7 nibbles in total, so the Avantalk nibble ends up at index 4 and the
            // pattern is pushed into the lower 16 bits after the final shifts.
            for (; count < 7; count++) // pad symbol
            {
                pattern >>= 4;
            }
            // The Tv and Avantalk nibbles are folded into the low 16 bits and the generation mask
            // is shifted into the upper 16 bits, so the two halves never overlap as long as no
            // more than 4 nibbles remain after the padding loops.
            return (int)pattern | MakeGenerationBitMask(accsArr) << 16;
        }

        private static ushort MakeGenerationBitMask(IEnumerable<ProximityAccessory> accessories)
        {
            var accArr = accessories as ProximityAccessory[] ?? accessories.ToArray();
            // Takes element 1, then elements 2 to 4 in reverse, so the first bit shifted in ends
            // up highest; with the later shifts this places the generation bits where
            // ExtractGeneration reads them.
            ProximityAccessory[] reordered = accArr.Skip(1).Take(1).Concat(accArr.Skip(2).Take(3).Reverse()).ToArray(); 
            ushort bitPattern = 0;
            foreach (ProximityAccessory acc in reordered)
            {
                bitPattern |= (ushort)((acc.Generation == ProximityGeneration.Gen1 ? 0x01: 0));
                // Shifts after every OR, so the last accessory's bit sits at bit 1, not bit 0;
                // with 4 accessories the bits occupy 1 to 4 before the shift by 7 moves them to 8
                // to 11.
                bitPattern <<= 1;
            }
            // After this shift, bits 8 to 11 of the upper half hold the flags: bit 11 comes from
            // element 1 (read as the Tv flag) and bits 10 to 8 from elements 2, 3 and 4.
            bitPattern <<= 7;
            return bitPattern;
        }

        /// <summary>
        /// The PI can only send 4bit pattern tables of accessories (upper 16bits
        /// of the second integer of the accessory structure)
        /// </summary>
        /// <param name="bits"></param>
        /// <returns></returns>
        public static AccessoryType BitsToType(byte bits)
        {
            switch (bits)
            {
                case 0x01:
                    return AccessoryType.Sas;
                case 0x02:
                    return AccessoryType.Crossbar;
                case 0x03:
                    return AccessoryType.N12;
                case 0x04:
                    return AccessoryType.N13;
                case 0x05:
                    return AccessoryType.N14;
                case 0x06:
                    return AccessoryType.N15;
                case 0x08:
                    return AccessoryType.Tv;
                case 0x09:
                    return AccessoryType.TvConverter;
                case 0x0c:
                    return AccessoryType.Avantalk;
                case 0x0d:
                    return AccessoryType.Redier;
                default:
                    return AccessoryType.Undefined;
            }
        }

        /// <summary>
        /// The PI can only send 4bit pattern tables of accessories (upper 16bits
        /// of the second integer of the accessory structure)
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static int TypeToBits(AccessoryType t)
        {
            switch (t)
            {
                case AccessoryType.Sas:
                    return 0x01;
                case AccessoryType.Crossbar:
                    return 0x02;
                case AccessoryType.N12:
                    return 0x03;
                case AccessoryType.N13:
                    return 0x04;
                case AccessoryType.N14:
                    return 0x05;
                case AccessoryType.N15:
                    return 0x06;
                case AccessoryType.Tv:
                    return 0x08;
                case AccessoryType.TvConverter:
                    return 0x09;
                case AccessoryType.Avantalk:
                    return 0x0c;
                case AccessoryType.Redier:
                    return 0x0d;
                default:
                    return 0x00;
            }
        }

        /// <summary>
        /// Converts an array of bytes (byte 6 in blue tablet message)
        /// into a proximity accessory for use by the views
        /// </summary>
        /// <param name="array"></param>
        /// <param name="defaultType"></param>
        /// <returns></returns>
        public static ProximityAccessory GetProximityAccessoryFromGattBytes(byte[] array, AccessoryType defaultType)
        {
            // Needs 4 address bytes, a type byte and a generation byte; any bytes beyond the sixth
            // are ignored here.
            if (array == null || array.Length < 6)
            {
                throw new ArgumentException("Array is null or the size is not big enough","array");
            }
            var netaddress = new NetworkAddress(Ratatosk.ExConversions.SwapUpperAndLower16Bits(BitConverter.ToInt32(array, 0)));
            var type = BitsToType(array[4]);
            if (type == AccessoryType.Undefined)
            {
                type = defaultType;
            }
            var acc = new ProximityAccessory(type, netaddress, MapToSuperType(type))
                          {Generation = (ProximityGeneration) array[5]};
            return acc;
        }

        /// <summary>
        /// Converts a ProximityAccessory for use by the PI to write over the
        /// blue tablet ble gatt transport.  Since there are many read and write
        /// characteristics, the calling Gatt object for A/B must pass an array
        /// of all accessories which will land up with the first 6 being
        /// ProximityAccessory objects and the last being the BleAccessory which
        /// is a string not an edit-able accessory.  This portion is handled with
        /// the WriteCharacteristic method and a string.
        /// </summary>
        /// <param name="accessory"></param>
        /// <returns></returns>
        public static byte[] ConvertProximityAccessoryToGattBytes(ProximityAccessory accessory, bool os_IsSasPresetEnabled)
        {
            // With the Sas preset disabled, Sas group accessories are unpaired before encoding;
            // this changes the passed-in object.
            if (MapToSuperType(accessory.AccessoryType) == AccessoryType.Sas && !os_IsSasPresetEnabled)
            {
                accessory.UnPair();
            }
            var buffer = new List<byte>(BitConverter.GetBytes(Ratatosk.ExConversions.SwapUpperAndLower16Bits(accessory.NetworkAddress.Address)));
            // An accessory whose address is not good is written with type bits 0, which decodes
            // back as Undefined.
            byte mask = (byte) ((accessory.NetworkAddress.IsAddressGood) ? TypeToBits(accessory.AccessoryType) : 0);
            buffer.Add(mask);
            buffer.Add((byte) accessory.Generation);
            // The hopping table bytes follow the 6-byte header, so this output is longer than the
            // 6 bytes the reader needs.
            buffer.AddRange(accessory.HoppingTable);
            return buffer.ToArray();
        }
    }
}
