/*
 * Converts proximity and BLE accessories between objects and two packed forms: an int table of
 * half-swapped addresses ended by one bit-pattern word, and a per-accessory GATT byte record.
 * MapToSuperType groups specific types under Remote, BTB and SAS, and TypeToBits/BitsToType give
 * the 4-bit codes both forms use. FormatAsSymbol writes the table that UnpackAccessoriesFromSymbol
 * reads back, so nibble and generation-bit positions must match on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CyveZo.Ratatosk.Product;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6
{
  static public class AccessoryFormatter
  {
    /// <summary>
    /// The order here sets the block order of SortAndLimitProximity, and FormatAsSymbol packs only
    /// accessories of these supertypes into the pattern word.
    /// </summary>
    private static readonly AccessoryType[] AcceptableSuperTypes 
      = new AccessoryType[] {
          AccessoryType.Remote, 
          AccessoryType.BTB, 
          AccessoryType.SAS };

    /// <summary>
    /// Returns, per supertype, exactly as many entries as DefaultProximityTable holds of that type,
    /// then two Unknown entries. With three SAS defaults and one SAS input, the SAS block is that
    /// accessory plus two address-0 placeholders; five SAS inputs keep only the first three.
    /// </summary>
    public static IEnumerable<ProximityAccessory> SortAndLimitProximity(IEnumerable<Accessory> accessories)
    {
      var formattedAccessories = SetSuperType(accessories.OfType<ProximityAccessory>()).ToArray();
      var sr = new List<ProximityAccessory>();

      foreach (var superType in AcceptableSuperTypes)
      {
        var defaultCount 
          = (from def in WirelessConfiguration.DefaultProximityTable
             where def.AccessoryType == superType
             select def).Count();

        sr.AddRange((from acc in formattedAccessories where acc.SuperType == superType select acc)
          .Concat(
            Enumerable.Repeat(new ProximityAccessory(superType, new NetworkAddress(0)), defaultCount)
          )
          .Take(defaultCount));
      }

      sr.AddRange(new ProximityAccessory[] 
        { new ProximityAccessory(AccessoryType.Unknown), 
          new ProximityAccessory(AccessoryType.Unknown) }); 

      return sr;
    }

    /// <summary>
    /// The query is deferred, so clones of the BLE-typed inputs are made anew on each enumeration.
    /// </summary>
    public static IEnumerable<BleAccessory> SortAndLimitBle(IEnumerable<Accessory> accessories)
    {
      var bleAccessories = 
        from ac in accessories.Where(ac => ac.AccessoryType == AccessoryType.BLE)
        let bleAc = ac as BleAccessory
        select bleAc.Clone() as BleAccessory;

      return bleAccessories;
    }

    /// <summary>
    /// Types not listed, including the supertypes themselves and Unknown, pass through unchanged.
    /// </summary>
    public static AccessoryType MapToSuperType(AccessoryType t)
    {
      switch (t)
      {
        case AccessoryType.Bonnie:
        case AccessoryType.Cutie:
        case AccessoryType.Sally:
        case AccessoryType.Sweetie:
        case AccessoryType.Millie:
        case AccessoryType.Molly:
        case AccessoryType.Maxie:
          return AccessoryType.SAS;

        case AccessoryType.SEM:
          return AccessoryType.BTB;

        case AccessoryType.Tweeter:
          return AccessoryType.Remote;

        default:
          return t;
      }
    }

    /// <summary>
    /// Builds new accessories rather than changing the inputs, copying pairing action and
    /// generation; the sequence is deferred.
    /// </summary>
    public static IEnumerable<ProximityAccessory> SetSuperType(IEnumerable<ProximityAccessory> accessories)
    {
      return accessories.Select(acc => new ProximityAccessory(acc.AccessoryType, acc.NetworkAddress, MapToSuperType(acc.AccessoryType)) 
      { 
        PairingAction = acc.PairingAction, 
        Generation = acc.Generation 
      });
    }

    /// <summary>
    /// Decodes nibble number index of bits; index 3 reads bits 12-15.
    /// </summary>
    public static AccessoryType MapBitsToSuperType(int bits, int index)
    {
      var sr = BitsToType((byte) ((bits >> (index * 4)) & 0xf));

      return sr;
    }

    /// <summary>
    /// Entry index holds the address and the last entry is the pattern word. SAS entries past the
    /// Remote and BTB positions read nibble index minus that count, BTB reads nibble 3 and Remote
    /// nibble 4, matching where MakeBitPattern writes them.
    /// </summary>
    public static ProximityAccessory GetAccessoryFromSymbolEntry(AccessoryType superType, int[] osTable, int index)
    {
      var t = superType;
      var a = new NetworkAddress(ExConversions.SwapUpperAndLower16Bits(osTable[index]));

      int bitPattern = osTable[osTable.Length - 1];
      int numberOfFixedAccessories = WirelessConfiguration.NumberOfRcs + WirelessConfiguration.NumberofBtbs;
      int numberofSass = WirelessConfiguration.NumberOfSass;
      int dynamicBitPatternIndex = index - numberOfFixedAccessories;
      if (superType == AccessoryType.SAS && dynamicBitPatternIndex >= 0 && dynamicBitPatternIndex < numberofSass)
      {
        t = MapBitsToSuperType(bitPattern, dynamicBitPatternIndex);
      }
      else if (superType == AccessoryType.BTB)
      {
        t = MapBitsToSuperType(bitPattern, 3);
      }
      else if (superType == AccessoryType.Remote)
      {
        t = MapBitsToSuperType(bitPattern, 4);
      }

      // Code 0, written for a bad address, decodes as Unknown, so the supertype is used as the
      // type instead.
      if (t == AccessoryType.Unknown)
      {
        t = superType;
      }

      var newAcc = new ProximityAccessory(t, a, superType) { Generation = ExtractGeneration(superType, (short)(bitPattern >> 16), index) };

      return newAcc;
    }

    /// <summary>
    /// Reads the bits MakeGenerationBitMask sets: a SAS at table index 2 reads bit 8, at index 4
    /// bit 10, and a BTB bit 11; any other supertype is Tango.
    /// </summary>
    private static ProximityGeneration ExtractGeneration(AccessoryType superType, short bitPattern, int index) => (superType) switch
    {
        AccessoryType.SAS => (((bitPattern >> ((8 + index) - 2)) & 1) == 1) ? ProximityGeneration.EightkHz : ProximityGeneration.FourkHz,
        AccessoryType.BTB => ((bitPattern >> 11) & 1) == 1 ? ProximityGeneration.Magna : ProximityGeneration.Tango,

        _ => ProximityGeneration.Tango,
    };

    /// <summary>
    /// Yields one accessory per DefaultProximityTable row, in row order; osTable needs that many
    /// entries plus the final pattern word.
    /// </summary>
    public static IEnumerable<ProximityAccessory> UnpackAccessoriesFromSymbol(int[] osTable)
    {
      int offset = 0;
      foreach (var defaultAcc in WirelessConfiguration.DefaultProximityTable)
      {
        yield return AccessoryFormatter.GetAccessoryFromSymbolEntry(defaultAcc.AccessoryType, osTable, offset++);
      }
    }

    /// <summary>
    /// Addresses come from every accessory in input order; the Cast throws if a Remote, BTB or SAS
    /// accessory is not a ProximityAccessory.
    /// </summary>
    public static int[] FormatAsSymbol(IEnumerable<Accessory> accessories)
    {
      var addr = accessories.Select(p => ExConversions.SwapUpperAndLower16Bits(p.NetworkAddress.Address));
      var bPatern = MakeBitPattern(accessories.Where(p => AcceptableSuperTypes.Contains(p.SuperType)).Cast<ProximityAccessory>());

      return addr.Concat(new int[1] { bPatern }).ToArray();
    }

    /// <summary>
    /// Codes enter at the top nibble and shift down. Trace with SAS a, BTB b, Remote r: a goes to
    /// nibble 6, padding moves it to 4, the BTB step gives a at 3 and b at 6, the Remote step 2, 5
    /// and 6, and the final padding 0, 3 and 4.
    /// </summary>
    private static int MakeBitPattern(IEnumerable<ProximityAccessory> accessories)
    {
      uint bPattern = 0;
      const int HighestNibble = 28; // the highest nibble in the 32 bits
      int numNibbles = 0;

      foreach (var sas in accessories.Where(a => a.SuperType == AccessoryType.SAS))
      {
        int val = 0;
        // The explicit cast requires a FittingNetworkAddress; a bad address writes code 0.
        if (((FittingNetworkAddress)sas.NetworkAddress).IsAddressGood)
        {
          val = AccessoryFormatter.TypeToBits(sas.AccessoryType);
        }
        bPattern |= (uint) (val << HighestNibble);
        bPattern >>= 4;
        ++numNibbles;
      }

      // Padding keeps the BTB nibble at position 3 when fewer than three SAS are present.
      for (; numNibbles < 3; ++numNibbles)
      {
        bPattern >>= 4;
      }

      foreach (var btb in accessories.Where(a => a.SuperType == AccessoryType.BTB))
      {
        int val = 0;
        if (((FittingNetworkAddress)btb.NetworkAddress).IsAddressGood)
        {
          val = AccessoryFormatter.TypeToBits(btb.AccessoryType);
        }
        // All BTB codes are ORed into one nibble, which is shifted only once after the loop.
        bPattern |= (uint)(val << HighestNibble);
      }
      bPattern >>= 4;
      ++numNibbles;

      foreach (var remote in accessories.Where(a => a.SuperType == AccessoryType.Remote))
      {
        int val = 0;
        if (((FittingNetworkAddress)remote.NetworkAddress).IsAddressGood)
        {
          val = AccessoryFormatter.TypeToBits(remote.AccessoryType);
        }
        bPattern |= (uint)(val << HighestNibble);
        bPattern >>= 4;
        ++numNibbles;
      }

      for (; numNibbles < 7; ++numNibbles)
      {
        bPattern >>= 4;
      }

      // The generation mask lands in bits 24-27, clear of the type nibbles.
      return (int)bPattern | (MakeGenerationBitMask(accessories) << 16);
    }
    
    /// <summary>
    /// Takes positions 1, 4, 3 and 2 in that order, one bit each for EightkHz; after the shifts
    /// position 1 sits at bit 11 and positions 2, 3 and 4 at bits 8, 9 and 10.
    /// </summary>
    private static ushort MakeGenerationBitMask(IEnumerable<ProximityAccessory> accessories)
    {
      var resAccs = accessories.Skip(1).Take(1).Concat(accessories.Skip(2).Take(3).Reverse()).ToArray();
      ushort bitMask = 0;
      foreach (ProximityAccessory b in resAccs)
      {
        bitMask |= (ushort)(b.Generation == ProximityGeneration.EightkHz ? 1 : 0);
        bitMask <<= 1;
      }
      
      bitMask <<= 7;
      return bitMask;
    }

    /// <summary>
    /// Any code not listed, including 0, decodes as Unknown.
    /// </summary>
    public static AccessoryType BitsToType(byte bits)
    {
      return bits switch
      {
        1 => AccessoryType.SAS,
        2 => AccessoryType.Bonnie,
        3 => AccessoryType.Cutie,
        4 => AccessoryType.Sally,
        5 => AccessoryType.Sweetie,
        6 => AccessoryType.Millie,
        8 => AccessoryType.BTB,
        9 => AccessoryType.SEM,
        12 => AccessoryType.Remote,
        13 => AccessoryType.Tweeter,

        _ => AccessoryType.Unknown,
      };
    }

    /// <summary>
    /// Unlisted types encode as 0; listed ones round-trip, for example Sally to 4 and back.
    /// </summary>
    public static int TypeToBits(AccessoryType t) => (t) switch
    {
        AccessoryType.SAS => 1,
        AccessoryType.Bonnie => 2,
        AccessoryType.Cutie => 3,
        AccessoryType.Sally => 4,
        AccessoryType.Sweetie => 5,
        AccessoryType.Millie => 6,
        AccessoryType.BTB => 8,
        AccessoryType.SEM => 9,
        AccessoryType.Remote => 12,
        AccessoryType.Tweeter => 13,

        _ => 0,
    };

    /// <summary>
    /// Bytes 0-3 hold the half-swapped address in BitConverter's platform byte order, byte 4 the
    /// type code, with an unknown code falling back to defaultType, and byte 5 the raw generation;
    /// later bytes are ignored.
    /// </summary>
    public static ProximityAccessory GetProximityAccessoryFromGattBytes(byte[] array, AccessoryType defaultType)
    {
      if (array == null || array.Length < 6)
      {
        throw new ArgumentException("Array is null or the size is not big enough", "array");
      }

      var networkAddress = new NetworkAddress(ExConversions.SwapUpperAndLower16Bits(BitConverter.ToInt32(array, 0)));
      var type = BitsToType(array[4]);

      if (type == AccessoryType.Unknown)
      {
        type = defaultType;
      }

      // Construct prox accessory from them
      return new ProximityAccessory(type, networkAddress, MapToSuperType(type)) { Generation = (ProximityGeneration)array[5] };
    }

    /// <summary>
    /// Mutates the accessory: it is unpaired when its supertype's preset is disabled, before its
    /// address is read. Output is four address bytes, the type code, the generation byte, then the
    /// hopping table.
    /// </summary>
    public static byte[] ConvertProximityAccessoryToGattBytes(ProximityAccessory accessory, bool os_IsSasPresetEnabled, bool os_IsBtbPresetEnabled)
    {
      switch (MapToSuperType(accessory.AccessoryType))
      {
        case AccessoryType.SAS:
          // Unpair the SAS if it is disabled by the preset
          if (!os_IsSasPresetEnabled)
          {
            accessory.UnPair();
          }
          break;

        case AccessoryType.BTB:
          // Unpair the BTB if it is disabled by the preset
          if (!os_IsBtbPresetEnabled)
          {
            accessory.UnPair();
          }
          break;
      }

      var array = new List<byte>(BitConverter.GetBytes(ExConversions.SwapUpperAndLower16Bits(accessory.NetworkAddress.Address)));
      // A bad address writes code 0, so the reader falls back to its default type.
      var bytes = (byte)(ExConversions.IsAddressGood(accessory.NetworkAddress.Address) ? AccessoryFormatter.TypeToBits(accessory.AccessoryType) : 0);
      array.Add(bytes);
      array.Add((byte)accessory.Generation);
      array.AddRange(accessory.HoppingTable);

      return array.ToArray();
    }
  }
}
