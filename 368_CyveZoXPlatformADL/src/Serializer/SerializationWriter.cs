/*
 * Builds the binary data-logging record that SerializationReader parses. Each property setter
 * appends its field to an in-memory stream, and GetBuffer returns the bytes. Setters must be
 * called in the reader's field order, since each one writes at the current position. Several
 * setters depend on earlier ones: Platform before Version, UseTimePerPreset before
 * MeanVolumeControlLevelPerPreset, HistogramOnClassifiedEnvironmentPerPreset before
 * MeanVolumeControlLevelPerEnvironmentPreset1, and HistogramOnChargeWhenExitingCharger before
 * NumberOfPowerDowns, which writes both together.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL.Serializer
{
    // ReSharper disable once InconsistentNaming
    internal class SerializationWriter : BinaryWriter
    {
        private SerializationWriter(Stream s)
            : base(s)
        {
        }

        /// <summary>
        /// Starts an empty stream with 1024 bytes of initial capacity. The stream grows as needed,
        /// and GetBuffer returns only what was written.
        /// </summary>
        public static SerializationWriter GetWriter()
        {
            _memoryStream = new MemoryStream(1024);
            return new SerializationWriter(_memoryStream);
        }

        /// <summary>
        /// Set by Platform and read by Version. It holds the default platform until Platform is
        /// assigned.
        /// </summary>
        private AlgoPackage _algoPlatform;
        /// <summary>
        /// Hour values kept as the weights for MeanVolumeControlLevelPerPreset.
        /// </summary>
        private double[]? _useTimePerPreset;
        /// <summary>
        /// Environment histogram rows. Row 0 supplies the weights for
        /// MeanVolumeControlLevelPerEnvironmentPreset1.
        /// </summary>
        private double[][]? _histogramOnClassifiedEnvironmentPerPreset;
        /// <summary>
        /// Held without being written until NumberOfPowerDowns appends its count and writes the
        /// block.
        /// </summary>
        private int[]? _histogramOnChargeWhenExitingCharger;

        /// <summary>
        /// Returns 0 when the properties are null or do not implement IAdlPropertiesVersion.
        /// </summary>
        public static int GetVersion(ADLPropertiesBase? adlProperties)
        {
            var version = 0;
            if (adlProperties is IAdlPropertiesVersion versionInterface)
            {
                version = versionInterface.Version;
            }

            return version;
        }

        /// <summary>
        /// Writes Dooku2 or Dooku3 to DataLogging
        ///
        /// @since 5.5.2
        /// </summary>
        public AlgoPackage Platform
        {
            set
            {
                _algoPlatform = value;
                // The value is narrowed to a byte first, so the 16-bit word's high byte is always
                // 0.
                Write((short) (byte) _algoPlatform);
            }
        }

        /// <summary>
        /// adl version byte.
        ///
        /// The first 5 bits define the major version number, the least significant 3 bits define the minor version number.
        /// </summary>
        public int Version
        {
            set
            {
                // Dooku2 stores the version negated: 3 is written as -3, which the reader turns
                // back into 3. Platform must already be set; otherwise the default platform
                // decides.
                var version = value;
                if (_algoPlatform == AlgoPackage.Dooku2)
                {
                    version = -version;
                }

                Write((short) version);
            }
        }

        public int[] HistogramOnTime
        {
            set => Write16BitPack(value);
        }

        public int NumberOfDeviceBoots
        {
            // Convert.ToInt16 throws OverflowException for values outside -32768 to 32767, such as
            // 40000.
            set => Write(Convert.ToInt16(value));
        }

        public int NumberOfPresetSwitches
        {
            set => Write(Convert.ToInt16(value));
        }

        public double TotalUseTime
        {
            set => WriteHours(value);
        }

        public double[]? UseTimePerPreset
        {
            set
            {
                // Stored before writing so MeanVolumeControlLevelPerPreset can use these hours as
                // weights.
                _useTimePerPreset = value;
                WriteHours(value);
            }
        }

        public double[]? HistogramOnMeanVolumeControlLevelPreset1
        {
            // The reader reads 25 Int32 counters here and scales them against the same 8640
            // maximum.
            set => WriteVolumeHistogram(value, (int) AdlArraySizes.VolumeControlCounterMax);
        }

        public double[]? MeanVolumeControlLevelPerPreset
        {
            // Needs UseTimePerPreset to have been set first; otherwise null weights are passed on
            // to MeanVolume.
            set => WriteMeanVolume(value, _useTimePerPreset);
        }

        public double[,]? HistogramOnClassifiedEnvironmentPerPreset
        {
            set
            {
                // Split into rows so each preset's environment values are written in turn. The
                // reader expects 4 rows of 7.
                _histogramOnClassifiedEnvironmentPerPreset = DataLoggingConverter.ToJagged(value);
                foreach (var histogramOnClassifiedEnvironmentPerPreset in _histogramOnClassifiedEnvironmentPerPreset)
                {
                    WriteHours(histogramOnClassifiedEnvironmentPerPreset);
                }
            }
        }

        public double[]? HistogramOnInputPowerPreset1
        {
            set => WriteHours(value);
        }

        public double[]? MeanVolumeControlLevelPerEnvironmentPreset1
        {
            // Uses row 0, in hours, as weights. It throws if
            // HistogramOnClassifiedEnvironmentPerPreset has not been set on this writer.
            set => WriteMeanVolume(value, _histogramOnClassifiedEnvironmentPerPreset![0]);
        }

        public double[]? Bass3StateHistogram
        {
            set => WriteHours(value);
        }

        public double[]? SatisfyProgressPercentage
        {
            set => WriteSatisfyProgress(value);
        }

        public int[]? HistogramOnUseTimeFromFullChargeToLowBat
        {
            set => Write16BitPack(value);
        }

        public double UseTimeInPhoneStreaming
        {
            set => WriteHours(value);
        }

        public double TotalUseTimeInCharger
        {
            set => WriteHours(value);
        }

        public int[]? HistogramOnChargeWhenEnteringCharger
        {
            // Appends one 0 before packing, in the slot the reader drops with Take(11).
            set => Write16BitPack(value!.Concat(new[] {0}));
        }

        public int[]? HistogramOnChargeWhenExitingCharger
        {
            // Writes nothing here; the values are written by NumberOfPowerDowns.
            set => _histogramOnChargeWhenExitingCharger = value;
        }

        public int NumberOfPowerDowns
        {
            // Appends the count as the last element and packs the histogram and the count as one
            // block, which the reader splits with Take(11) and Last. It throws if
            // HistogramOnChargeWhenExitingCharger was not set first.
            set => Write16BitPack(_histogramOnChargeWhenExitingCharger!.Concat(new[] {value}));
        }

        public int[]? HistogramOnChargingTime
        {
            set => Write16BitPack(value);
        }

        public int[]? HistogramOnIdleTimeInCharger
        {
            set => Write16BitPack(value);
        }

        public int UseTimeMiLinkUp
        {
            // Written as raw 4-byte Int32 values with no hour conversion.
            set => Write(value);
        }

        public int UseTimeMiLinkDown
        {
            set => Write(value);
        }

        /// <summary>
        /// Each count is cast to ushort, so values wrap: -1 becomes 65535 and 65536 becomes 0.
        /// </summary>
        public int EpsonChargerTempHighError { set => Write((ushort) value); }
        public int EpsonChargerAdError { set => Write((ushort) value); }
        public int EpsonChargerBatteryError { set => Write((ushort) value); }
        public int EpsonChargerFlashSystemError { set => Write((ushort) value); }
        public int EpsonChargerOverVoltageError { set => Write((ushort) value); }
        public int EpsonChargerFlashCycleError { set => Write((ushort) value); }
        public int EpsonChargerTempLowError { set => Write((ushort) value); }
        public int EpsonChargerVoltageCommonCollectorLowError { set => Write((ushort) value); }
        public int EpsonChargerHalfHourError { set => Write((ushort) value); }

        public double[]? MicrophoneClogging
        {
            set => WriteMicrophoneCloggingPacked(value);
        }

        private void WriteMicrophoneCloggingPacked(double[]? value)
        {
            if (value == null)
            {
                throw new ArgumentException("Value cannot be null.", nameof(value));
            }

            // Each value is scaled by 128/3, shifted right by 3 and kept as one byte: 0.75 gives
            // 32, then 4, and -0.75 gives -32, then -4, then 0xFC. Only value[0] and value[1] are
            // used, so an array with fewer than two elements throws.
            var packed = value.Select(d => (byte) ((short) ((short) (d * 128.0d / 3.0d) >> 3) & 0xff)).ToArray();
            // value[0] goes into the high byte and value[1] into the low byte. BinaryWriter writes
            // little-endian, so value[1] is the first byte, which the reader reads as y.
            var data = (UInt16) (packed[0] << 8 | packed[1]);
            Write(data);
        }

        /// <summary>
        /// add goes into the low bits of 0xADD0. add 1 gives 0xADD1, which the reader accepts. add
        /// 16 gives 0xADE0, which no longer matches the reader's mask, so it reads 0.
        /// </summary>
        public void Dooku3VersionAdd(int add)
        {
            // write the Dooku3 version bias
            var data = (UInt16) (0xADD0 + add);
            Write(data);
        }

        public Accessory? Accessory
        {
            set
            {
                // Walks every field of Accessory by reflection in two passes: first all use times,
                // then all entry counts, matching the reader's two passes. Each field must hold an
                // IEnumerable<AccessoryData>. The reader expects Phone, Btb, Sas, Sm and
                // ThirdPartAccessory in that order with 4 entries each, so the order in which
                // reflection returns the fields decides the layout.
                foreach (var useTimeField in typeof(Accessory).GetRuntimeFields())
                {
                    var accessoryDatas = (System.Collections.Generic.IEnumerable<AccessoryData>) useTimeField.GetValue(value);
                    foreach (var accessoryData in accessoryDatas)
                    {
                        WriteTimeSpan(accessoryData.UseTime);
                    }
                }

                foreach (var enteredField in typeof(Accessory).GetRuntimeFields())
                {
                    var accessoryDatas = (System.Collections.Generic.IEnumerable<AccessoryData>) enteredField.GetValue(value);
                    foreach (var accessoryData in accessoryDatas)
                    {
                        Write(accessoryData.Entered);
                    }
                }
            }
        }

        public TappingOnDevice? TappingOnDevice
        {
            set
            {
                // The third word is written as 0 to fill the reserved slot the reader skips.
                Write((UInt16) value!.TerminatedCalls);
                Write((UInt16) value.AcceptedCalls);
                Write((UInt16) 0);
                Write((UInt16) value.ProgramChanges);
                Write((UInt16) value.UnMuteStream);
                Write((UInt16) value.MuteStream);
            }
        }
        
        public bool Valid
        {
            set
            {
                const UInt16 success = 0xBEEF;
                const UInt16 deadError = 0xDEAD;

                // The reserved word comes first, then the marker. false writes deadError, so this
                // writer never produces ErrorInHearingInstrumentOverrideOfStatus.
                Write((UInt16) 0);
                Write(value ? success : deadError);
            }
        }

        /// <summary>
        /// A null array throws ArgumentException. Each element goes through the scalar overload,
        /// and the reader reads each one back with ReadInt32.
        /// </summary>
        public void WriteHours(System.Collections.Generic.IEnumerable<double> array)
        {
            if (array == null)
            {
                throw new ArgumentException("The buffer is empty", nameof(array));
            }

            foreach (var d in array)
            {
                WriteHours(d);
            }
        }

        public void WriteHours(double value)
        {
            Write(DataLoggingConverter.TimeHours2TimeCoy(value));
        }

        /// <summary>
        /// Only TotalHours is written; the reader rounds back to whole seconds.
        /// </summary>
        public void WriteTimeSpan(TimeSpan value)
        {
            WriteHours(value.TotalHours);
        }

        // ReSharper disable once IdentifierTypo
        public void Write16BitPack(System.Collections.Generic.IEnumerable<int> array)
        {
            if (array == null)
            {
                throw new ArgumentException("The buffer is empty", nameof(array));
            }

            // Packs the values with DataLoggingConverter.Int32Array2Int16Array. The reader reads
            // them back as Int32 words and unpacks them with Int16Array2Int32Array.
            foreach (var d in DataLoggingConverter.Int32Array2Int16Array(array.ToArray()))
            {
                Write(d);
            }
        }

        public void WriteMeanVolume(double[]? array, double[]? array1)
        {
            if (array == null)
            {
                throw new ArgumentException("The buffer is empty", nameof(array));
            }

            // array1 holds the weights saved by an earlier setter and must not be null.
            foreach (var d in DataLoggingConverter.MeanVolume(array, array1!))
            {
                Write(d);
            }
        }

        public void WriteVolumeHistogram(double[]? array, int max)
        {
            if (array == null)
            {
                throw new ArgumentException("The buffer is empty", nameof(array));
            }

            foreach (var d in DataLoggingConverter.VolumeHistogram(array, max))
            {
                Write(d);
            }
        }

        public void WriteSatisfyProgress(double[]? array)
        {
            // The reader reads this field back from a single Int32.
            Write(DataLoggingConverter.SatisfyProgress(array!));
        }

        /// <summary>
        /// Gets the buffer with the contents of the MemoryStream.
        /// </summary>
        public byte[] GetBuffer()
        {
            // ToArray copies only the bytes written, not the stream's spare capacity.
            return ((MemoryStream) BaseStream).ToArray();
        }

        /// <summary>
        /// Static and replaced by every GetWriter call. GetBuffer reads BaseStream, which is this
        /// instance's own stream.
        /// </summary>
        private static MemoryStream? _memoryStream;
    }
}
