/*
 * Maps a fixed 74-byte record of battery variant and charging parameters onto typed properties,
 * each reading or writing two bytes at a fixed offset through the base GetRange/SetRange.
 * ParameterRevision acts as a switch. While it is 0 the parameter setters force their values to 0
 * (the temperature setters only force positive values). Moving it from 0 to a nonzero value seeds
 * values that pass validation, and setting it back to 0 clears them. The voltage setters check one
 * another, so the order of assignment matters. BeforeWrite stores a Crc32 hash of the first 70
 * bytes before the base write runs.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    /// <summary>
    /// Byte layout: 0 layout version, 2 variant id, 4 parameter revision, 6 capacity, 8–27 five
    /// temperature/current-limit pairs, 28–49 voltage map, 50 warning level, 52–69 pre-charge and
    /// two charge steps, 70 checksum.
    /// </summary>
    public class BatteryVariantLayoutItemVersion2 : FixedSizeLayoutItem
    {
        public const string LayoutItemDisplayName = "BatteryVariantLayoutItem";
        const int InitialLayoutAddress = 0;
        /// <summary>
        /// Initialized from SizeInBytes2, so the base constructor receives 74 as the item size.
        /// </summary>
        static int LayoutItemSizeInBytes = SizeInBytes2;
        const bool NoCrc = true;
        /// <summary>
        /// Every scalar field is two bytes wide, which is why consecutive offsets step by 2.
        /// </summary>
        public const int SizeStandard = 2;
        const int OffsetItemLayoutVersion = 0;
        public const int OffsetBatteryVariantId      = 2;
        const int OffsetChecksum = 4;
        const int SizeChecksum = 4;
        const int OffsetParameterRevision = 4;
        const int OffsetBatteryCapacity = 6;

        const int OffsetColdTemperature = 8;
        const int OffsetColdIBatMax = 10;
        const int OffsetCoolTemperature = 12;
        const int OffsetCoolIBatMax = 14;
        const int OffsetNormalTemperature = 16;
        const int OffsetNormalIBatMax = 18;
        const int OffsetVarmTemperature = 20;
        const int OffsetVarmIBatMax = 22;
        const int OffsetHotTemperature = 24;
        const int OffsetHotIBatMax = 26;
        /// <summary>
        /// Eleven 2-byte entries: 11 × 2 = 22 bytes starting at offset 28, ending at 50 where the
        /// warning level begins.
        /// </summary>
        const int SizeVoltageMap = 22;
        const int OffsetVoltageMap = 28;
        const int OffsetLowBatteryWarningLevel = 50;
        const int OffsetPreChargeVLower = 52;
        const int OffsetPreChargeVUpper = 54;
        const int OffsetPreChargeIBatMax = 56;
        const int OffsetChaStep1VUpper = 58;
        const int OffsetChaStep1IBatMax = 60;
        const int OffsetChaStep1ITerm = 62;
        const int OffsetChaStep2VUpper = 64;
        const int OffsetChaStep2IBatMax = 66;
        const int OffsetChaStep2ITerm = 68;
        /// <summary>
        /// Follows the last parameter (68 + 2 = 70); the hash covers bytes 0–69 and SizeInBytes2 =
        /// 70 + 4.
        /// </summary>
        const int OffsetChecksumVersion2 = 70;
        const int SizeInBytes = 8;
        const int SizeInBytes2 = 74;//Size of LayoutItem
        /// <summary>
        /// Seeded into ChaStep2VUpper_mV when a revision is first assigned; it must stay within
        /// 1500–5000 or that seeding throws.
        /// </summary>
        const ushort defaultChaStep2VUpper = 4000;
        /// <summary>
        /// Inclusive bounds for each VoltageMap entry; the lower bound also seeds all 11 entries on
        /// first activation.
        /// </summary>
        const ushort lowVoltageMap = 10;
        const ushort highVoltageMap = 100;
        /// <summary>
        /// Inclusive bounds for the warning level; the lower bound also serves as its seed value.
        /// </summary>
        const ushort lowLowBatteryWarningLevel = 10;
        const ushort highLowBatteryWarningLevel = 100;
        /// <summary>
        /// Inclusive range enforced on ChaStep2VUpper_mV once a revision is set.
        /// </summary>
        const ushort lowChaStep2UpperVoltage = 1500;
        const ushort highChaStep2UpperVoltage = 5000;
        /// <summary>
        /// Keys are variant numbers and values are enum member names; filled in the constructor and
        /// read by BatteryName and by the layout-version-1 check in BatteryVariantId.
        /// </summary>
        public readonly Dictionary<ushort, String> ValidBatteryVariants;

        public ushort ItemLayoutVersion
        {
            // Decoded in host byte order via BitConverter; every getter in this class reads its
            // field the same way.
            get => BitConverter.ToUInt16(GetRange(OffsetItemLayoutVersion, SizeStandard), 0);
            set
            {
                // Only 2 can be written. Any other value throws, including writing back a
                // different version that was read from storage.
                if (value == 2)
                {
                    SetRange(OffsetItemLayoutVersion, BitConverter.GetBytes(value));
                }
                else
                {
                    throw new ArgumentOutOfRangeException("value", "ItemLayoutVersion cannot be changed");
                }
            }
        }

        public ushort BatteryVariantId
        {
            get => BitConverter.ToUInt16(GetRange(OffsetBatteryVariantId, SizeStandard), 0);
            set
            {
                // An unchanged value returns before validation, so an unlisted id that is already
                // stored can be assigned to itself without error.
                if (value == BatteryVariantId)
                {
                    return;
                }
                
                // The id is checked against ValidBatteryVariants only when the stored layout
                // version is 1; for other versions any 16-bit id is accepted.
                if (ItemLayoutVersion == 1 && !ValidBatteryVariants.ContainsKey(value))
                {
                    throw new ArgumentOutOfRangeException("value", $"BatteryVariantId '{value}' is not a valid number in this product");
                }

                SetRange(OffsetBatteryVariantId, BitConverter.GetBytes(value));
            }
        }

        public String BatteryName
        {
            get
            {
                // Ids missing from the dictionary get a generated label; for example, an unlisted
                // id 42 yields "Production-battery no. 42".
                return ValidBatteryVariants.ContainsKey(BatteryVariantId) ? ValidBatteryVariants[BatteryVariantId] : "Production-battery no. " + BatteryVariantId;
            }
            set { }
        }

        public ushort ParameterRevision
        {
            get => BitConverter.ToUInt16(GetRange(OffsetParameterRevision, SizeStandard), 0);
            set
            {
                if (value == ParameterRevision)
                {
                    return;
                }

                // Captured before the write so the transition from 0 to nonzero can be detected
                // afterwards.
                var existingParameterVersion = ParameterRevision;
                // Written before the follow-up assignments below. Those setters read
                // ParameterRevision and would force their values to 0 if it were still 0.
                SetRange(OffsetParameterRevision, BitConverter.GetBytes(value));

                // Runs on first activation, e.g. 0→3. The voltage map becomes eleven 10s, the
                // warning level 10 and ChaStep2VUpper_mV 4000, all inside their ranges; fields
                // without range checks stay 0. A change between two nonzero revisions, e.g. 3→4,
                // keeps every value.
                if (existingParameterVersion == 0 && value > 0)
                {
                    //Ensure no validation problems in the parameters newly created
                    VoltageMap = Enumerable.Repeat((ushort)lowVoltageMap, 11).ToArray();
                    LowBatteryWarningLevelPercentage = lowLowBatteryWarningLevel;
                    ChaStep2VUpper_mV = defaultChaStep2VUpper;
                }

                // Returning to 0 clears the parameters. Each setter then sees revision 0 and
                // stores 0 directly, so the cross-checks between the voltages never run here.
                if (value == 0)
                {
                    BatteryCapacity_mAh = 0;
                    ColdTemperature_100mDegC = 0;
                    ColdIBatMax_100uA = 0;
                    CoolTemperature_100mDegC = 0;
                    CoolIBatMax_100uA = 0;
                    NormalTemperature_100mDegC = 0;
                    NormalIBatMax_100uA = 0;
                    VarmTemperature_100mDegC = 0;
                    VarmIBatMax_100uA = 0;
                    HotTemperature_100mDegC = 0;
                    HotIBatMax_100uA = 0;
                    VoltageMap = Enumerable.Repeat((ushort)0, 11).ToArray();
                    LowBatteryWarningLevelPercentage = 0;
                    PreChargeVLower_mV = 0;
                    PreChargeVUpper_mV = 0;
                    PreChargeIBatMax_100uA = 0;
                    ChaStep1VUpper_mV = 0;
                    ChaStep1IBatMax_100uA = 0;
                    ChaStep1ITerm_100uA = 0;
                    ChaStep2VUpper_mV = 0;
                    ChaStep2IBatMax_100uA = 0;
                    ChaStep2ITerm_100uA = 0;
                }
            }
        }

        public ushort BatteryCapacity_mAh
        {
            get => BitConverter.ToUInt16(GetRange(OffsetBatteryCapacity, SizeStandard), 0);
            set
            {
                // While revision is 0, any nonzero capacity is stored as 0 without an error. The
                // unchanged-value check runs after this clamp, so the write is skipped when the
                // field is already 0.
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == BatteryCapacity_mAh)
                {
                    return;
                }

                SetRange(OffsetBatteryCapacity, BitConverter.GetBytes(value));
            }
        }

        public short ColdTemperature_100mDegC
        {
            // ToInt16 decodes the two bytes as signed, giving a range of -32768 to 32767.
            get => BitConverter.ToInt16(GetRange(OffsetColdTemperature, SizeStandard), 0);
            set
            {
                // Because the field is signed, the clamp tests value > 0: while revision is 0 a
                // positive value becomes 0 before the comparison.
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ColdTemperature_100mDegC)
                {
                    return;
                }

                SetRange(OffsetColdTemperature, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// The remaining current and temperature setters follow the same clamp-then-compare pattern
        /// as BatteryCapacity_mAh.
        /// </summary>
        public ushort ColdIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetColdIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ColdIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetColdIBatMax, BitConverter.GetBytes(value));
            }
        }

        public short CoolTemperature_100mDegC
        {
            get => BitConverter.ToInt16(GetRange(OffsetCoolTemperature, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == CoolTemperature_100mDegC)
                {
                    return;
                }

                SetRange(OffsetCoolTemperature, BitConverter.GetBytes(value));
            }
        }

        public ushort CoolIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetCoolIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == CoolIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetCoolIBatMax, BitConverter.GetBytes(value));
            }
        }

        public short NormalTemperature_100mDegC
        {
            get => BitConverter.ToInt16(GetRange(OffsetNormalTemperature, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == NormalTemperature_100mDegC)
                {
                    return;
                }

                SetRange(OffsetNormalTemperature, BitConverter.GetBytes(value));
            }
        }

        public ushort NormalIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetNormalIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == NormalIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetNormalIBatMax, BitConverter.GetBytes(value));
            }
        }

        public short VarmTemperature_100mDegC
        {
            get => BitConverter.ToInt16(GetRange(OffsetVarmTemperature, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == VarmTemperature_100mDegC)
                {
                    return;
                }

                SetRange(OffsetVarmTemperature, BitConverter.GetBytes(value));
            }
        }

        public ushort VarmIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetVarmIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == VarmIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetVarmIBatMax, BitConverter.GetBytes(value));
            }
        }

        public short HotTemperature_100mDegC
        {
            get => BitConverter.ToInt16(GetRange(OffsetHotTemperature, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == HotTemperature_100mDegC)
                {
                    return;
                }

                SetRange(OffsetHotTemperature, BitConverter.GetBytes(value));
            }
        }

        public ushort HotIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetHotIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == HotIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetHotIBatMax, BitConverter.GetBytes(value));
            }
        }

        public ushort[] VoltageMap
        {
            get
            {
                var holder = new ushort[11];
                // Copies the 22 raw bytes into 11 ushorts in host byte order. A fresh array is
                // returned each time, so editing it changes nothing until it is assigned back.
                Buffer.BlockCopy(GetRange(OffsetVoltageMap, SizeVoltageMap), 0, holder, 0, 11 * SizeStandard);
                return holder;
            }
            set
            {
                var holder = new byte[11 * SizeStandard];
                // With revision 0 the input, even null, is ignored and 11 zeros are stored.
                if (ParameterRevision == 0)
                {
                    value = Enumerable.Repeat((ushort)0, 11).ToArray();
                    Buffer.BlockCopy(value, 0, holder, 0, 11 * SizeStandard);
                    SetRange(OffsetVoltageMap, holder);
                    return;
                }

                if (value == VoltageMap)
                {
                    return;
                }

                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Exactly 11 entries are required, matching the 22-byte slot.
                if (value.Length != 11)
                {
                    throw new LayoutException($"Length of Voltage map {value.Length} does not match expected length = {11 * SizeStandard}");
                }

                // Each entry must be within 10–100 inclusive. The first out-of-range entry throws
                // before anything is written, so a rejected map leaves the stored one intact.
                foreach (var ushort1 in value)
                {
                    if (ushort1 < lowVoltageMap || ushort1 > highVoltageMap)
                    {
                        throw new LayoutException($"Value of one of the Voltages is out of scope ({lowVoltageMap}-{highVoltageMap}), value = {ushort1}");
                    }
                }

                // Host-order byte copy of the 11 ushorts into the 22-byte buffer, mirroring the
                // getter.
                Buffer.BlockCopy(value, 0, holder, 0, 11 * SizeStandard);
                SetRange(OffsetVoltageMap, holder);
            }
        }

        public ushort LowBatteryWarningLevelPercentage
        {
            get => BitConverter.ToUInt16(GetRange(OffsetLowBatteryWarningLevel, SizeStandard), 0);
            set
            {
                // Revision 0 forces 0 and writes it directly, bypassing the 10–100 check that
                // would otherwise reject 0.
                if (ParameterRevision == 0)
                {
                    value = 0;
                    SetRange(OffsetLowBatteryWarningLevel, BitConverter.GetBytes(value));
                    return;
                }

                if (value == LowBatteryWarningLevelPercentage)
                {
                    return;
                }

                // Inclusive bounds: 10 and 100 pass, while 9 or 101 throw.
                if (value < lowLowBatteryWarningLevel || value > highLowBatteryWarningLevel)
                {
                    throw new LayoutException($"Value of LowBatteryWarningLevelPercentage is out of scope ({lowLowBatteryWarningLevel}-{highLowBatteryWarningLevel}), value = {value}");
                }

                SetRange(OffsetLowBatteryWarningLevel, BitConverter.GetBytes(value));
            }
        }

        public ushort PreChargeVLower_mV
        {
            get => BitConverter.ToUInt16(GetRange(OffsetPreChargeVLower, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0)
                {
                    value = 0;
                    SetRange(OffsetPreChargeVLower, BitConverter.GetBytes(value));
                    return;
                }

                if (value == PreChargeVLower_mV)
                {
                    return;
                }

                // Compared with the currently stored upper bound, so equal values pass; with
                // PreChargeVUpper_mV = 3000, 3000 is accepted and 3001 throws.
                if (value > PreChargeVUpper_mV)
                {
                    throw new LayoutException($"Value of PreChargeVLower_mV ({value}) must be lower than PreChargeVUpper_mV ({PreChargeVUpper_mV})");
                }

                SetRange(OffsetPreChargeVLower, BitConverter.GetBytes(value));
            }
        }

        public ushort PreChargeVUpper_mV
        {
            get => BitConverter.ToUInt16(GetRange(OffsetPreChargeVUpper, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0)
                {
                    value = 0;
                    SetRange(OffsetPreChargeVUpper, BitConverter.GetBytes(value));
                    return;
                }

                if (value == PreChargeVUpper_mV)
                {
                    return;
                }

                // Must lie between the stored PreChargeVLower_mV and ChaStep1VUpper_mV, both
                // inclusive. Right after a revision is first assigned both are 0, so setting 3000
                // here throws until ChaStep1VUpper_mV has been raised.
                if (value < PreChargeVLower_mV)
                {
                    throw new LayoutException($"Value of PreChargeVUpper_mV ({value}) must be larger than PreChargeVLower_mV ({PreChargeVLower_mV})");
                }

                if (value > ChaStep1VUpper_mV)
                {
                    throw new LayoutException($"Value of PreChargeVUpper_mV ({value}) must be lower than ChaStep1VUpper_mV ({ChaStep1VUpper_mV})");
                }

                SetRange(OffsetPreChargeVUpper, BitConverter.GetBytes(value));
            }
        }

        public ushort PreChargeIBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetPreChargeIBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == PreChargeIBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetPreChargeIBatMax, BitConverter.GetBytes(value));
            }
        }

        public ushort ChaStep1VUpper_mV
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep1VUpper, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0)
                {
                    value = 0;
                    SetRange(OffsetChaStep1VUpper, BitConverter.GetBytes(value));
                    return;
                }

                if (value == ChaStep1VUpper_mV)
                {
                    return;
                }

                // Raising the voltages therefore goes top-down: ChaStep1VUpper_mV, then
                // PreChargeVUpper_mV, then PreChargeVLower_mV. Lowering goes in the reverse order,
                // because this setter rejects values below the stored PreChargeVUpper_mV.
                if (value < PreChargeVUpper_mV)
                {
                    throw new LayoutException($"Value of ChaStep1VUpper_mV ({value}) must be larger than PreChargeVUpper_mV ({PreChargeVUpper_mV})");
                }

                SetRange(OffsetChaStep1VUpper, BitConverter.GetBytes(value));
            }
        }

        public ushort ChaStep1IBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep1IBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ChaStep1IBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetChaStep1IBatMax, BitConverter.GetBytes(value));
            }
        }

        public ushort ChaStep1ITerm_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep1ITerm, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ChaStep1ITerm_100uA)
                {
                    return;
                }

                SetRange(OffsetChaStep1ITerm, BitConverter.GetBytes(value));
            }
        }

        public ushort ChaStep2VUpper_mV
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep2VUpper, SizeStandard), 0);
            set
            {
                // Revision 0 writes 0 directly, skipping the 1500–5000 check that 0 would fail.
                if (ParameterRevision == 0)
                {
                    value = 0;
                    SetRange(OffsetChaStep2VUpper, BitConverter.GetBytes(value));
                    return;
                }

                if (value == ChaStep2VUpper_mV)
                {
                    return;
                }

                // Inclusive 1500–5000; the seeded 4000 lies inside this range.
                if (value < lowChaStep2UpperVoltage || value > highChaStep2UpperVoltage)
                {
                    throw new LayoutException($"Value of ChaStep2VUpper_mV is out of scope ({lowChaStep2UpperVoltage}-{highChaStep2UpperVoltage}), value = {value}");
                }

                SetRange(OffsetChaStep2VUpper, BitConverter.GetBytes(value));
            }
        }

        public ushort ChaStep2IBatMax_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep2IBatMax, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ChaStep2IBatMax_100uA)
                {
                    return;
                }

                SetRange(OffsetChaStep2IBatMax, BitConverter.GetBytes(value));
            }
        }

        /// <summary>
        /// This is the last parameter field, at bytes 68–69, directly before the checksum at 70.
        /// </summary>
        public ushort ChaStep2ITerm_100uA
        {
            get => BitConverter.ToUInt16(GetRange(OffsetChaStep2ITerm, SizeStandard), 0);
            set
            {
                if (ParameterRevision == 0 && value > 0)
                {
                    value = 0;
                }

                if (value == ChaStep2ITerm_100uA)
                {
                    return;
                }

                SetRange(OffsetChaStep2ITerm, BitConverter.GetBytes(value));
            }
        }

        public override void BeforeWrite()
        {
           var algorithm = new Crc32();
           // Hashes bytes 0–69, which hold every field but not the checksum slot, and stores the
           // result from offset 70. This runs before base.BeforeWrite so the write sees the fresh
           // checksum; any setter call made afterwards leaves the checksum stale.
           this.SetRange(OffsetChecksumVersion2, algorithm.ComputeHash(GetRange(0, OffsetChecksumVersion2)));
           base.BeforeWrite();
        }

        /// <summary>
        /// Passes the name, address 0, size 74 and NoCrc to the base. The dictionary keys are the
        /// BatteryVariant values cast to ushort, and the names are the enum member names.
        /// </summary>
        public BatteryVariantLayoutItemVersion2() : base(LayoutItemDisplayName, InitialLayoutAddress, LayoutItemSizeInBytes, NoCrc)
        {
            ValidBatteryVariants = new Dictionary<ushort, string>()
            {
                {(ushort)BatteryVariant.Battery0, BatteryVariant.Battery0.ToString()},
                {(ushort)BatteryVariant.Battery1, BatteryVariant.Battery1.ToString()},
                {(ushort)BatteryVariant.Battery2, BatteryVariant.Battery2.ToString()},
                {(ushort)BatteryVariant.Battery3, BatteryVariant.Battery3.ToString()},
                {(ushort)BatteryVariant.Battery4, BatteryVariant.Battery4.ToString()},
                {(ushort)BatteryVariant.Battery5, BatteryVariant.Battery5.ToString()},
                {(ushort)BatteryVariant.Battery6, BatteryVariant.Battery6.ToString()},
                {(ushort)BatteryVariant.Battery10, BatteryVariant.Battery10.ToString()},
                {(ushort)BatteryVariant.Battery11, BatteryVariant.Battery11.ToString()},
                {(ushort)BatteryVariant.Battery12, BatteryVariant.Battery12.ToString()},
                {(ushort)BatteryVariant.Battery13, BatteryVariant.Battery13.ToString()},
                {(ushort)BatteryVariant.Battery14, BatteryVariant.Battery14.ToString()},
                {(ushort)BatteryVariant.Battery15, BatteryVariant.Battery15.ToString()},
                {(ushort)BatteryVariant.Battery16, BatteryVariant.Battery16.ToString()},
                {(ushort)BatteryVariant.Battery17, BatteryVariant.Battery17.ToString()},
                {(ushort)BatteryVariant.Battery18, BatteryVariant.Battery18.ToString()},
                {(ushort)BatteryVariant.Battery19, BatteryVariant.Battery19.ToString()},
                {(ushort)BatteryVariant.Battery20, BatteryVariant.Battery20.ToString()},
                {(ushort)BatteryVariant.Battery21, BatteryVariant.Battery21.ToString()},
            };
        }
    }
}
