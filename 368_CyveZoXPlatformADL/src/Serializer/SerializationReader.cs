/*
 * Reads a binary data-logging record from a byte array field by field, turning raw little-endian
 * counters into hours, histograms and structured objects through DataLoggingConverter. Every
 * property getter consumes bytes, so getters must be called in the exact order the record was
 * written, and calling one twice reads the next field instead. Some getters keep raw values for
 * later ones: UseTimePerPreset feeds MeanVolumeControlLevelPerPreset, the first environment row
 * feeds MeanVolumeControlLevelPerEnvironmentPreset1, and HistogramOnChargeWhenExitingCharger feeds
 * NumberOfPowerDowns. The platform read from the header is held in a static field shared by all
 * readers, and it decides how Version is decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL.Serializer
{
    // ReSharper disable once InconsistentNaming
    internal class SerializationReader : BinaryReader
    {
        private SerializationReader(Stream s)
            : base(s)
        {
        }

        /// <summary>
        /// Wraps the bytes in a new MemoryStream, which is also stored in the static _memoryStream.
        /// Disposing the returned reader closes that stream.
        /// </summary>
        public static SerializationReader GetReader(byte[] byteArray)
        {
            _memoryStream = new MemoryStream(byteArray);
            return new SerializationReader(_memoryStream);
        }


        /// <summary>
        /// Static, so whichever reader last read or set the platform decides how every later
        /// Version read is decoded.
        /// </summary>
        private static AlgoPackage _algoPackage;
        /// <summary>
        /// Raw Int32 per-preset use times kept by UseTimePerPreset as weights for
        /// MeanVolumeControlLevelPerPreset. Null until that getter runs on this reader.
        /// </summary>
        private List<int>? _useTimePrePresetInt32;
        /// <summary>
        /// Raw Int32 values of environment row 0, kept as weights for
        /// MeanVolumeControlLevelPerEnvironmentPreset1.
        /// </summary>
        private List<int>? _environmentsPreset1;
        /// <summary>
        /// The whole unpacked exiting-charger block, whose last element NumberOfPowerDowns returns.
        /// </summary>
        private int[]? _exitingCharger;

        /// <summary>
        /// Reads only the header: the platform, then the version. The caller's algoPackage replaces
        /// the platform just read before Version is decoded. For Dooku3 version 2 it then skips a
        /// 129-word packed block and the two clogging bytes to reach the version-add word, so the
        /// result is 2 or 3.
        /// </summary>
        public static int GetVersion(byte[] byteArray, AlgoPackage algoPackage)
        {
            using (var reader = GetReader(byteArray))
            {
                var platform = reader.Platform;
                _algoPackage = algoPackage;
                var version = reader.Version;
                if (platform == AlgoPackage.Dooku3 && version == 2)
                {
                    // read BLE sniffed 16-bit data array. Don't know what it is and we are not going to use it, but we need to read it.
                    reader.Read16BitPack(129);
                    _ = reader.MicrophoneClogging; // read x, y packed together

                    // read a possible Dooku3VersionAdd
                    version += reader.Dooku3VersionAdd;
                }

                return version;
            }
        }

        /// <summary>
        /// Reads only the leading platform word, and as a side effect sets the static platform.
        /// </summary>
        public static AlgoPackage GetAlgoPackage(byte[] byteArray)
        {
            using (var reader = GetReader(byteArray))
            {
                return reader.Platform;
            }
        }

        /**
         * Returns Dooku2 or Dooku3
         *
         * @since 5.5.2
         */
        public AlgoPackage Platform
        {
            get
            {
                // Reads a 16-bit word but keeps only its low byte, so 0x0102 becomes 0x02. The
                // result is stored statically for Version.
                _algoPackage = (AlgoPackage) (byte) ReadInt16();
                return _algoPackage;
            }
        }

        /// <summary>
        /// adl version byte.
        /// The first 5 bits define the major version number, the least significant 3 bits define the minor version number.
        /// </summary>
        public int Version
        {
            get
            {
                // Must come after Platform. Dooku2 stores the version negated: a stored -3 gives
                // -Math.Min(0, -3) = 3, and any positive stored value, such as 5, gives 0. Other
                // platforms return the word unchanged.
                var version = ReadInt16();
                if (_algoPackage == AlgoPackage.Dooku2)
                {
                    version = (short) -Math.Min((short) 0, version);
                }

                return version;
            }
        }

        /// <summary>
        /// Read16BitPack sizes count Int32 reads, here 3 words (12 bytes), not the number of values
        /// after unpacking.
        /// </summary>
        public int[] HistogramOnTime => Read16BitPack((int) AdlArraySizes.HistogramOnTime);

        /// <summary>
        /// A signed 16-bit word, so the stored range is -32768 to 32767.
        /// </summary>
        public int NumberOfDeviceBoots => ReadInt16();

        public int NumberOfPresetSwitches => ReadInt16();


        public double TotalUseTime => ReadHours();

        /// <summary>
        /// Must come before MeanVolumeControlLevelPerPreset. Besides returning 8 hour values, it
        /// keeps the raw Int32 list as that getter's weights.
        /// </summary>
        public double[] UseTimePerPreset => ReadHours((int) AdlArraySizes.NumberPresets,
            out _useTimePrePresetInt32);

        /// <summary>
        /// Reads 25 Int32 counters and scales them against 8640, the counter maximum.
        /// </summary>
        public double[] HistogramOnMeanVolumeControlLevelPreset1
            => ReadVolumeHistogram((int) AdlArraySizes.HistogramOnMeanVolumeControlLevelPreset1, (int) AdlArraySizes.VolumeControlCounterMax);

        /// <summary>
        /// Reads 8 Int32 values. If UseTimePerPreset has not been read on this reader, the weights
        /// list is still null and the call fails.
        /// </summary>
        public double[] MeanVolumeControlLevelPerPreset =>
            ReadMeanVolume((int) AdlArraySizes.NumberPresets, _useTimePrePresetInt32);

        public double[,] HistogramOnClassifiedEnvironmentPerPreset
        {
            get
            {
                // Four preset rows of 7 environment hour values each, 28 Int32 reads in all. Only
                // row 0 keeps its raw values.
                var twoDimensional = new double[4][];

                twoDimensional[0] = ReadHours((int) AdlArraySizes.NumberEnvironments, out _environmentsPreset1);
                for (var i = 1; i < 4; i++)
                {
                    twoDimensional[i] = ReadHours((int) AdlArraySizes.NumberEnvironments);
                }

                return DataLoggingConverter.To2D(twoDimensional);
            }
        }

        public double[] HistogramOnInputPowerPreset1 => ReadHours((int) AdlArraySizes.NumberEnvironments);

        /// <summary>
        /// Needs HistogramOnClassifiedEnvironmentPerPreset to have been read first, because its row
        /// 0 supplies the weights.
        /// </summary>
        public double[] MeanVolumeControlLevelPerEnvironmentPreset1 =>
            ReadMeanVolume((int) AdlArraySizes.NumberEnvironments, _environmentsPreset1);

        /// <summary>
        /// Four hour values, one per bass state.
        /// </summary>
        public double[] Bass3StateHistogram => ReadHours((int) AdlArraySizes.BassStateHistogram);

        /// <summary>
        /// A single Int32, which DataLoggingConverter expands into the percentage array.
        /// </summary>
        public double[] SatisfyProgressPercentage => ReadSatisfyProgress();

        public int[] HistogramOnUseTimeFromFullChargeToLowBat =>
            Read16BitPack((int) AdlArraySizes.HistogramOnUseTimeFromFullChargeToLowBat);

        public double UseTimeInPhoneStreaming => ReadHours();

        public double TotalUseTimeInCharger => ReadHours();

        /// <summary>
        /// Take(11) keeps at most the first 11 unpacked values. The writer appends one extra 0
        /// before packing, and that 0 falls outside those 11 when the block unpacks to 12.
        /// </summary>
        public int[] HistogramOnChargeWhenEnteringCharger =>
            Read16BitPack((int) AdlArraySizes.HistogramOnChargeWhenEnteringCharger).Take(11).ToArray();

        public int[] HistogramOnChargeWhenExitingCharger
        {
            get
            {
                // Kept whole so NumberOfPowerDowns can take the trailing slot that Take(11) drops.
                // The writer stores the power-down count in that slot.
                _exitingCharger = Read16BitPack((int) AdlArraySizes.HistogramOnChargeWhenExitingCharger);
                return _exitingCharger.Take(11)
                    .ToArray();
            }
        }

        /// <summary>
        /// Reads no bytes and returns the last unpacked exiting-charger value. It must come after
        /// HistogramOnChargeWhenExitingCharger; otherwise _exitingCharger is null and Last throws.
        /// </summary>
        public int NumberOfPowerDowns =>
            _exitingCharger.Last();

        public int[] HistogramOnChargingTime => Read16BitPack((int) AdlArraySizes.HistogramOnChargingTime);

        public int[] HistogramOnIdleTimeInCharger => Read16BitPack((int) AdlArraySizes.HistogramOnIdleTimeInCharger);

        /// <summary>
        /// Raw 4-byte counters, not converted to hours.
        /// </summary>
        public int UseTimeMiLinkUp => ReadInt32();

        public int UseTimeMiLinkDown => ReadInt32();

        /// <summary>
        /// Each counter is an unsigned 16-bit word, so its range is 0 to 65535.
        /// </summary>
        public int EpsonChargerTempHighError => ReadUInt16();
        public int EpsonChargerAdError => ReadUInt16();
        public int EpsonChargerBatteryError => ReadUInt16();
        public int EpsonChargerFlashSystemError => ReadUInt16();
        public int EpsonChargerOverVoltageError => ReadUInt16();
        public int EpsonChargerFlashCycleError => ReadUInt16();
        public int EpsonChargerTempLowError => ReadUInt16();
        public int EpsonChargerVoltageCommonCollectorLowError => ReadUInt16();
        public int EpsonChargerHalfHourError => ReadUInt16();

        public double[] MicrophoneClogging => ReadMicrophoneCloggingPacked();

        /// <summary>
        /// y comes first in the stream, matching the writer, which puts value[1] in the low byte of
        /// a little-endian word. Each signed byte is shifted left by 3 and scaled by 3/128: y = 4
        /// gives 32, then 0.75. The result lists the x value first, which is the writer's original
        /// order.
        /// </summary>
        private double[] ReadMicrophoneCloggingPacked()
        {
            var y = ReadSByte();
            var x = ReadSByte();
            var right = (short) (y << 3);
            var left = (short) (x << 3);

            return (new[] {left, right}).Select(p => p * 3.0d / 128.0d).ToArray();
        }


        public int Dooku3VersionAdd
        {
            get
            {
                // A word carries an add only when its top 12 bits match 0xADD0, and the low nibble
                // is accepted only when it is 1. So 0xADD1 gives 1, 0xADD2 gives 0, and an
                // unrelated word such as 0x1234 gives 0.
                var dooku3VersionAdd = ReadUInt16();
                if ((dooku3VersionAdd & 0xFFF0) != 0xADD0)
                {
                    return 0; // for versions before adl 99.6.4
                }

                var version = (dooku3VersionAdd & (short) 0x000F);
                if (new[] {1}.Contains(version))
                {
                    return version;
                }

                return 0; // don't know this version
            }
        }

        public Accessory Accessory
        {
            // The stream holds all use times first: five accessory kinds, each with 4 TimeSpans.
            // Then come the same five kinds, each with 4 Int32 entry counts, for 40 Int32 reads in
            // all. The locals keep that stream order before the values are paired per kind.
            get
            {
                var phoneUseTime = ReadAccessoryDataUseTime;
                var btbUseTime = ReadAccessoryDataUseTime;
                var sasUseTime = ReadAccessoryDataUseTime;
                var smUseTime = ReadAccessoryDataUseTime;
                var thirdPartAccessoryUseTime = ReadAccessoryDataUseTime;
                var phoneEntered = ReadAccessoryDataEntered;
                var btbEntered = ReadAccessoryDataEntered;
                var sasEntered = ReadAccessoryDataEntered;
                var smEntered = ReadAccessoryDataEntered;
                var thirdPartAccessoryEntered = ReadAccessoryDataEntered;

                return new Accessory
                {
                    Phone = CreateAccessoryData(phoneUseTime, phoneEntered),
                    Btb = CreateAccessoryData(btbUseTime, btbEntered),
                    Sas = CreateAccessoryData(sasUseTime, sasEntered),
                    Sm = CreateAccessoryData(smUseTime, smEntered),
                    ThirdPartAccessory = CreateAccessoryData(thirdPartAccessoryUseTime, thirdPartAccessoryEntered)
                };
            }
        }

        public TappingOnDevice TappingOnDevice
        {
            get
            {
                // The initializer order fixes the read order: terminated calls, then accepted
                // calls, then the reserved word.
                var tappingOnDevice = new TappingOnDevice
                {
                    TerminatedCalls = ReadUInt16(),
                    AcceptedCalls = ReadUInt16()
                };
                ReadUInt16(); // skip 2 bytes reserved
                tappingOnDevice.ProgramChanges = ReadUInt16();
                tappingOnDevice.UnMuteStream = ReadUInt16();
                tappingOnDevice.MuteStream = ReadUInt16();
                return tappingOnDevice;
            }
        }
        
        public ValidStatus Valid 
        {
            get
            {
                ReadUInt16(); // skip 2 bytes reserved

                const UInt16 success = 0xBEEF;
                const UInt16 deadError = 0xDEAD;
                // Any marker other than the two constants maps to
                // ErrorInHearingInstrumentOverrideOfStatus.
                var readValue = ReadUInt16();
                return readValue switch
                {
                    success => ValidStatus.Success,
                    deadError => ValidStatus.ErrorInHearingInstrumentDead,
                    _ => ValidStatus.ErrorInHearingInstrumentOverrideOfStatus
                };
            }
        }

        /// <summary>
        /// Pairs the i-th use time with the i-th entry count, so entered needs at least as many
        /// elements as useTime.
        /// </summary>
        private static AccessoryData[] CreateAccessoryData(IReadOnlyList<TimeSpan> useTime, IReadOnlyList<int> entered)
        {
            return useTime.Select((t, i) => new AccessoryData(t, entered[i])).ToArray();
        }

        private List<TimeSpan> ReadAccessoryDataUseTime
        {
            get
            {
                var list = new List<TimeSpan>();
                for (var i = 0; i < 4; i++)
                {
                    list.Add(ReadTimeSpan());
                }

                return list;
            }
        }

        private List<int> ReadAccessoryDataEntered
        {
            get
            {
                var list = new List<int>();
                for (var i = 0; i < 4; i++)
                {
                    list.Add(ReadInt32());
                }

                return list;
            }
        }

        /// <summary>
        /// Returns size raw Int32 values in stream order. The volume fields use it.
        /// </summary>
        public int[] ReadInt32(int size)
        {
            var list = new List<int>();
            for (var i = 0; i < size; i++)
            {
                list.Add(ReadInt32());
            }

            return list.ToArray();
        }

        /// <summary>
        /// Reads size Int32 words (4 * size bytes) and passes them to
        /// DataLoggingConverter.Int16Array2Int32Array. Callers see the converted array, not the
        /// words.
        /// </summary>
        private int[] Read16BitPack(int size)
        {
            var list = new List<int>();
            for (var i = 0; i < size; i++)
            {
                list.Add(ReadInt32());
            }

            return DataLoggingConverter.Int16Array2Int32Array(list.ToArray());
        }

        /// <summary>
        /// Returns hours and, through valuesInt32, the raw counters that the mean-volume getters
        /// use as weights.
        /// </summary>
        private double[] ReadHours(int size, out List<int> valuesInt32)
        {
            var list = new List<int>();
            for (var i = 0; i < size; i++)
            {
                list.Add(ReadInt32());
            }

            valuesInt32 = list;
            return DataLoggingConverter.TimeCoy2TimeHoursArray(list.ToArray());
        }

        private double[] ReadHours(int size) => ReadHours(size, out _);

        private double ReadHours() => DataLoggingConverter.TimeCoy2TimeHours(ReadInt32());

        /// <summary>
        /// Converts the raw Int32 to hours without rounding, then rounds once to whole seconds, so
        /// the TimeSpan keeps second precision.
        /// </summary>
        private TimeSpan ReadTimeSpan()
        {
            var timeSpanHours = TimeSpan.FromHours(DataLoggingConverter.TimeCoy2TimeHoursNoRound(ReadInt32()))
                .TotalSeconds;
            var timeSpanSeconds = Math.Round(timeSpanHours);
            return TimeSpan.FromSeconds(timeSpanSeconds);
        }

        private double[] ReadVolumeHistogram(int size, int max) => DataLoggingConverter.VolumeHistogram(ReadInt32(size), max);

        /// <summary>
        /// array must not be null. It is the raw list saved by an earlier getter.
        /// </summary>
        private double[] ReadMeanVolume(int size, List<int> array) =>
            DataLoggingConverter.MeanVolume(ReadInt32(size), array.ToArray());

        private double[] ReadSatisfyProgress() => DataLoggingConverter.SatisfyProgress(ReadInt32());

        /// <summary>
        /// Static and overwritten by every GetReader call. Each reader still reads from the stream
        /// passed to its own constructor.
        /// </summary>
        private static MemoryStream? _memoryStream;
    }
}
