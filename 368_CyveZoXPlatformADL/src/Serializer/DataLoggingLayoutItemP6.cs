/*
 * Lays out one data logging record as 94 consecutive 32-bit words (376 bytes) and converts it to
 * and from an ADLPropertiesBase. GetRawBytes encodes each property into _dataArray at the Index
 * constants, turning hours into ticks with helpers such as TimeHours2TimeCoy, then block-copies
 * the words to bytes, which the properties constructor stores as RawData. In the other direction,
 * the public properties read words from RawData at the byte offsets in DataLayoutOffsetP6, and
 * ConvertToProperties decodes them back into hours, means and fractions. The _local fields are
 * working buffers for both paths, and several encode steps read buffers filled by earlier steps,
 * so the step order matters.
 */
using System;

namespace CyveZo.XPlatform.ADL.Serializer
{
    internal class DataLoggingLayoutItemP6 : PortableFixedLayoutItem
    {
        private const int NrOfPresets = 8;
        private const int NrOfNormalPresets = 4;
        private const int NrOfEnvironments = 7;
        private const int NrOfUseTimeBins = 3;
        private const int NrOfBassBins = 4;
        private const int NrOfMeanVolBins = 25;
        /// <summary>
        /// Word indexes into the 94-word record. Each block ends where the next begins, for example
        /// 14 + 4 * 7 = 42 and 42 + 25 = 67.
        /// </summary>
        private const int IndexHistogramOnTime = 0;
        /// <summary>
        /// One word: preset switches in the upper half and device boots in the lower half.
        /// </summary>
        private const int IndexPresetsAndBoots = 3;
        private const int IndexTotalUseTime = 4;
        /// <summary>
        /// Eight words at 6..13. Index 5, between this block and TotalUseTime, is the UseTime word.
        /// </summary>
        private const int IndexUseTimePerPreset = 6;
        private const int IndexHistogramOnClassifiedEnvironment = 14;
        /// <summary>
        /// 25 words at 42..66: a header word followed by 24 bins.
        /// </summary>
        private const int IndexHistogramOnMeanVolumeControlLevelPreset1 = 42;
        private const int IndexMeanVolumeControlLevelPerPreset = 67;
        private const int IndexHistogramOnInputPowerPreset1 = 75;
        private const int IndexMeanVolumeControlLevelPerEnvironmentPreset1 = 82;
        private const int IndexBassStateHistogram = 89;
        private const int IndexSatisfyProgressPercentage = 93;
        /// <summary>
        /// Word count; times 4 it gives the 376-byte Size.
        /// </summary>
        private const int TotalLengthOfData = 94;

        /// <summary>
        /// Encode buffer filled by GetRawBytes. It is a readonly field, so the same array is reused
        /// by every call on this instance.
        /// </summary>
        private readonly int[] _dataArray= new int[TotalLengthOfData];
        private int[] _localHistogramOnTime = new int[NrOfUseTimeBins];
        private double[] _localUseTimePerPreset = new double[NrOfPresets];
        private double[,] _localHistogramOnClassifiedEnvironment = new double[NrOfNormalPresets, NrOfEnvironments];
        private double[] _localMeanVolumeControlLevelPerPreset = new double[NrOfPresets];
        /// <summary>
        /// 24 entries: the 25 stored words minus the header.
        /// </summary>
        private double[] _localHistogramOnMeanVolumeControlLevelPreset1 = new double[NrOfMeanVolBins - 1];
        private double[] _localHistogramOnInputPowerPreset1 = new double[NrOfEnvironments];
        private double[] _localMeanVolumeControlLevelPerEnvironmentPreset1 = new double[NrOfEnvironments];
        private double[] _localBassStateHistogram = new double[NrOfBassBins];
        private double[] _satisfyProgressPercentage = new double[2];
        /// <summary>
        /// Scale for the volume histogram bins in both directions. It is also written into the
        /// 16-bit lower half of the histogram header, so it must fit in 16 bits.
        /// </summary>
        private int _volumeControlCounterMax = 8640;
        public static int NumberOfBytes => (int)DataLayoutOffsetP6.Size;

        public int[] HistogramOnTime
        {
            get
            {
                int[] value = new int[NrOfUseTimeBins];
                for (int i = 0; i < NrOfUseTimeBins; i++)
                {
                    // Three words at byte offsets 0, 4 and 8. Adding i * 4 to the word index gives
                    // the right offset here because the block starts at word 0, where the index
                    // and the byte offset are equal.
                    value[i] = GetInt32(IndexHistogramOnTime + i * 4);
                }

                return value;
            }

            private set => SetRange(IndexHistogramOnTime, value);
        }

        public int PresetsAndBoots
        {
            get => GetInt32((int)DataLayoutOffsetP6.PresetsAndBootsOffset);
            private set => SetData((int)DataLayoutOffsetP6.PresetsAndBootsOffset, value);
        }

        public int TotalUseTime
        {
            get => GetInt32((int)DataLayoutOffsetP6.TotalUseTimeOffset);
            private set => SetData((int) DataLayoutOffsetP6.TotalUseTimeOffset, value);
        }

        public int UseTime
        {
            get => GetInt32((int)DataLayoutOffsetP6.UseTimeOffset);
            private set => SetData((int)DataLayoutOffsetP6.UseTimeOffset, value);
        }

        public int[] UseTimePerPreset
        {
            get
            {
                int[] value = new int[NrOfPresets];
                for (int i = 0; i < NrOfPresets; i++)
                {
                    // Each word is 4 bytes, so element i sits at the block's byte offset plus i *
                    // 4. The other array getters follow the same pattern.
                    value[i] = GetInt32((int)DataLayoutOffsetP6.UseTimePerPresetOffset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.UseTimePerPresetOffset, value);
        }

        public int[] HistogramOnClassifiedEnvironment
        {
            get
            {
                // 28 words in preset-major order: entry i * 7 + j is preset i, environment j.
                int[] value = new int[NrOfNormalPresets * NrOfEnvironments];
                for (int i = 0; i < (NrOfNormalPresets * NrOfEnvironments); i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.HistogramOnClassifiedEnvironmentOffset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.HistogramOnClassifiedEnvironmentOffset, value);
        }

        public int[] HistogramOnMeanVolumeControlLevelPreset1
        {
            get
            {
                // Returns all 25 words, with the header at position 0, as ConvertToProperties
                // expects.
                int[] value = new int[NrOfMeanVolBins];
                for (int i = 0; i < NrOfMeanVolBins; i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.HistogramOnMeanVolumeControlLevelPreset1Offset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.HistogramOnMeanVolumeControlLevelPreset1Offset, value);
        }

        public int[] MeanVolumeControlLevelPerPreset
        {
            get
            {
                int[] value = new int[NrOfPresets];
                for (int i = 0; i < NrOfPresets; i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.MeanVolumeControlLevelPerPresetOffset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.MeanVolumeControlLevelPerPresetOffset, value);
        }

        public int[] HistogramOnInputPowerPreset1
        {
            get
            {
                int[] value = new int[NrOfEnvironments];
                for (int i = 0; i < NrOfEnvironments; i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.HistogramOnInputPowerPreset1Offset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.HistogramOnInputPowerPreset1Offset, value);
        }

        public int[] MeanVolumeControlLevelPerEnvironmentPreset1
        {
            get
            {
                int[] value = new int[NrOfEnvironments];
                for (int i = 0; i < NrOfEnvironments; i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.MeanVolumeControlLevelPerEnvironmentPreset1Offset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.MeanVolumeControlLevelPerEnvironmentPreset1Offset, value);
        }

        public int[] Bass3StateHistogram
        {
            get
            {
                int[] value = new int[NrOfBassBins];
                for (int i = 0; i < NrOfBassBins; i++)
                {
                    value[i] = GetInt32((int)DataLayoutOffsetP6.Bass3StateHistogramOffset + i * 4);
                }

                return value;
            }

            private set => SetRange((int)DataLayoutOffsetP6.Bass3StateHistogramOffset, value);
        }

        public int SatisfyProgressPercentage
        {
            get => GetInt32((int)DataLayoutOffsetP6.SatisfyProgressPercentageOffset);
            private set => SetData((int)DataLayoutOffsetP6.SatisfyProgressPercentageOffset, value);
        }

        /// <summary> Constructor for creating the Data Logging ADL structure from a set of ADLProperties.  </summary>
        /// <param name="adlProp"> ADLProperties to convert into Fixed Data Logging ADL structure in order to be converted to a byte array. </param>
        public DataLoggingLayoutItemP6(ADLPropertiesBase adlProp) : base(nameof(DataLoggingLayoutItemP6), 0, NumberOfBytes, true)
        {
            // Encodes adlProp through GetRawBytes, which also fills the _local buffers that a
            // later ConvertToProperties call on this instance uses for sizes.
            RawData = GetRawBytes(adlProp);
        }

        /// <summary> Constructor for creating the DataLoggingLayoutItemP6 from Bytes </summary>
        /// <param name="data"> data loaded from *.edfu file into the DataLoggingLayoutItemP6.  </param>
        public DataLoggingLayoutItemP6(byte[] data) : base(nameof(DataLoggingLayoutItemP6), 0, NumberOfBytes, true)
        {
            // Nothing is decoded here; the word getters and ConvertToProperties read from RawData
            // later.
            RawData = data;
        }

        internal byte[] GetRawBytes(ADLPropertiesBase adlProp)
        {
            // Total Use Time
            _dataArray[IndexTotalUseTime] = TimeHours2TimeCoy(adlProp.TotalUseTime);

            // Used Time Per Preset   
            _localUseTimePerPreset = adlProp.UseTimePerPreset;
            // UseTimePerPreset hours become ticks at words 6..13, and eight entries are expected.
            // _localUseTimePerPreset is kept because the mean volume step below weights by these
            // same use times.
            for (int i = 0; i < _localUseTimePerPreset.GetLength(0); i++)
            {
                _dataArray[IndexUseTimePerPreset + i] = TimeHours2TimeCoy(_localUseTimePerPreset[i]);
            }

            // Histogram on Time
            _localHistogramOnTime = Int32Array2Int16Array(adlProp.HistogramOnTime);
            // adlProp.HistogramOnTime is packed in pairs into 16-bit halves, so six values become
            // the three words 0..2. PackToOne32Bit keeps only the low 16 bits of each value.
            for (int i = 0; i < _localHistogramOnTime.GetLength(0); i++)
            {
                _dataArray[IndexHistogramOnTime + i] = _localHistogramOnTime[i];
            }

            // Presets and Boots
            _dataArray[IndexPresetsAndBoots] = PackToOne32Bit(adlProp.NumberOfPresetSwitches, adlProp.NumberOfDeviceBoots);

            // Histogram on Input Power for Preset one
            _localHistogramOnInputPowerPreset1 = adlProp.HistogramOnInputPowerPreset1;
            // Input power bins are hours converted to ticks at words 75..81.
            for (int i = 0; i < _localHistogramOnInputPowerPreset1.GetLength(0); i++)
            {
                _dataArray[IndexHistogramOnInputPowerPreset1 + i] = TimeHours2TimeCoy(_localHistogramOnInputPowerPreset1[i]);
            }

            // Histogram on classified Environment
            _localHistogramOnClassifiedEnvironment = adlProp.HistogramOnClassifiedEnvironmentPerPreset;
            // Flattened in preset-major order into words 14..41. The buffer keeps the hours for
            // the per-environment mean step further down.
            for (int i = 0; i < _localHistogramOnClassifiedEnvironment.GetLength(0); i++)
            {
                for (int j = 0; j < _localHistogramOnClassifiedEnvironment.GetLength(1); j++)
                {
                    _dataArray[i * _localHistogramOnClassifiedEnvironment.GetLength(1) + j + IndexHistogramOnClassifiedEnvironment] = TimeHours2TimeCoy(_localHistogramOnClassifiedEnvironment[i, j]);
                }
            }

            // Mean Volume Control Level Histogram for Preset One

            // If all entries in the raw value of the Mean Volume Control Level histogram are 0, 
            // The  control_counter_max and the index fields of the raw value of the Mean Volume Control Level histogram shall be set to zero. 
            bool allZerosInVolumeControlHistogram = true;
            _localHistogramOnMeanVolumeControlLevelPreset1 = adlProp.HistogramOnMeanVolumeControlLevelPreset1;
            // Any non-zero bin clears the flag; the flag only affects the header word.
            for (int i = 0; i < _localHistogramOnMeanVolumeControlLevelPreset1.GetLength(0); i++)
            {
                if (_localHistogramOnMeanVolumeControlLevelPreset1[i] != 0)
                {
                    allZerosInVolumeControlHistogram = false;
                }
            }

            // The header's upper half is the last bin index (23 for 24 bins) and its lower half is
            // the counter max, the layout ConvertToProperties decodes. If every bin is zero, both
            // become 0, so the header word is 0.
            int volumeControlCounterMax = _volumeControlCounterMax;
            int volumeControlIndex = _localHistogramOnMeanVolumeControlLevelPreset1.GetLength(0) - 1;
            if (allZerosInVolumeControlHistogram)
            {
                volumeControlCounterMax = 0;
                volumeControlIndex = 0;
            }
  
            _dataArray[IndexHistogramOnMeanVolumeControlLevelPreset1] = PackToOne32Bit(volumeControlIndex, volumeControlCounterMax);
            
            for (int i = 0; i < _localHistogramOnMeanVolumeControlLevelPreset1.GetLength(0); i++)
            {
                // Bins follow the header in order, scaled by 8640 * 128 / 3 = 368640 per unit and
                // truncated by the cast, so 1.0 stores 368640.
                _dataArray[IndexHistogramOnMeanVolumeControlLevelPreset1 + 1 + i] = (int)(_localHistogramOnMeanVolumeControlLevelPreset1[i] * _volumeControlCounterMax * 128 / 3);
            }
            
            // Mean VolumeControlLevel
            _localMeanVolumeControlLevelPerPreset = adlProp.MeanVolumeControlLevelPerPreset;
            for (int i = 0; i < _localMeanVolumeControlLevelPerPreset.GetLength(0); i++)
            {
                // Stores 2 * mean * use-time ticks, truncated, using _localUseTimePerPreset[i] set
                // above. Mean 10 over 1 hour (720 ticks) stores 14400. This step needs at least as
                // many use times as means.
                _dataArray[IndexMeanVolumeControlLevelPerPreset + i] = (int)(2 * _localMeanVolumeControlLevelPerPreset[i] * TimeHours2TimeCoy(_localUseTimePerPreset[i]));
            }

            // Histogram on Mean VolumeControlLevel for environments
            _localMeanVolumeControlLevelPerEnvironmentPreset1 = adlProp.MeanVolumeControlLevelPerEnvironmentPreset1;
            // Per-environment means are weighted by preset 1's time in each environment, taken
            // from row 0 of the classified histogram filled above, so this step must come after
            // that one.
            for (int i = 0; i < _localMeanVolumeControlLevelPerEnvironmentPreset1.GetLength(0); i++)
            {
                _dataArray[IndexMeanVolumeControlLevelPerEnvironmentPreset1 + i] = (int)(2 * _localMeanVolumeControlLevelPerEnvironmentPreset1[i] * TimeHours2TimeCoy(_localHistogramOnClassifiedEnvironment[0, i]));
            }

            // Bass3StateHistogram
            _localBassStateHistogram =  adlProp.Bass3StateHistogram;
            for (int i = 0; i < _localBassStateHistogram.GetLength(0); i++)
            {
                _dataArray[IndexBassStateHistogram + i] = TimeHours2TimeCoy(_localBassStateHistogram[i]);
            }

            // SatisfyProgressPercentage
            _satisfyProgressPercentage = adlProp.SatisfyProgressPercentage;
            // Same packing as DataLoggingConverter.SatisfyProgress(double[]): each fraction is
            // multiplied by 32767 and rounded, upper half then lower half.
            _dataArray[IndexSatisfyProgressPercentage] = ((int)Math.Round((short.MaxValue) * _satisfyProgressPercentage[0]) << 16) + (int)Math.Round((short.MaxValue) * _satisfyProgressPercentage[1]);

            // Final conversion from int to byte array
            byte[] data = new byte[_dataArray.Length * 4]; // 4 bytes per int number meaning 376 = 94*4
            // BlockCopy copies each int's bytes in the machine's native byte order, four per word,
            // giving 376 bytes.
            Buffer.BlockCopy(_dataArray, 0, data, 0, data.Length);
            return data;
        }

        /// <summary> Convert data logging layout from P6 to a set of ADL properties. </summary>
        /// <returns> ADL Properties. </returns>
        /// <remarks>Assumes that the raw data has not been modified. </remarks>
        internal ADLPropertiesBase ConvertToProperties()
        {
            // Create the ADL properties and input the proper values.
            ADLPropertiesBase adlProp = new ADLPropertiesBase();

            // Convert total use time
            adlProp.TotalUseTime = (TimeCoy2TimeHours(Crop32Bit(TotalUseTime)));

            // Convert and create the Usetime for each preset
            adlProp.UseTimePerPreset = (TimeCoy2TimeHoursArray(Crop32BitArray(UseTimePerPreset)));

            // Convert and create histogram on time
            adlProp.HistogramOnTime = (Int16Array2Int32Array(HistogramOnTime));

            // Extract presetsandBoots 
            adlProp.NumberOfDeviceBoots = (Lower16Bits(CropDouble16Bit(PresetsAndBoots)));
            // CropDouble16Bit saturates any half whose top bit is set to 32767 before splitting,
            // so both counts come out within 0..32767.
            adlProp.NumberOfPresetSwitches = (Upper16Bits(CropDouble16Bit(PresetsAndBoots)));

            // Convert and create histogram on input power for preset one
            adlProp.HistogramOnInputPowerPreset1 = (TimeCoy2TimeHoursArray(Crop32BitArray(HistogramOnInputPowerPreset1)));

            // Convert and create histogram on classified environment
            for (int i = 0; i < _localHistogramOnClassifiedEnvironment.GetLength(0); i++)
            {
                // The loop bounds come from the buffer's shape: 4 x 7 by default, or the shape of
                // the array assigned by an earlier GetRawBytes call on this instance. Each tick
                // word is cropped and then converted to hours.
                for (int j = 0; j < _localHistogramOnClassifiedEnvironment.GetLength(1); j++)
                {
                    _localHistogramOnClassifiedEnvironment[i, j] = TimeCoy2TimeHours(Crop32Bit(HistogramOnClassifiedEnvironment[i * _localHistogramOnClassifiedEnvironment.GetLength(1) + j]));
                }
            }

            adlProp.HistogramOnClassifiedEnvironmentPerPreset = _localHistogramOnClassifiedEnvironment;

            // Convert and create Volume Control Histogram for Preset One
            int controlCounterMax = Upper16Bits(HistogramOnMeanVolumeControlLevelPreset1[0]);
            // The upper half, named controlCounterMax here, holds the bin index that GetRawBytes
            // writes (23, or 0 for an all-zero histogram). The lower half is the final bin's
            // divisor.
            int underOverflowTimeCoyote = Lower16Bits(HistogramOnMeanVolumeControlLevelPreset1[0]);
            int logIndex = 0;

            // Uses the same ring walk as DataLoggingConverter.VolumeHistogram(int[], int). With
            // header index 23, this loop does nothing and the next copies raw[1..23] into slots
            // 0..22, restoring the written order. With index 0, this loop copies raw[2..24]
            // instead.
            for (int i = controlCounterMax + 1; i < HistogramOnMeanVolumeControlLevelPreset1.Length - 1; i++)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[logIndex++] = HistogramOnMeanVolumeControlLevelPreset1[i + 1] * 3.0 / 128.0 / _volumeControlCounterMax;
            }

            for (int i = 0; i < controlCounterMax; i++)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[logIndex++] = HistogramOnMeanVolumeControlLevelPreset1[i + 1] * 3.0 / 128.0 / _volumeControlCounterMax;
            }

            // Slot 23 (Length - 2) gets raw[index + 1] scaled by the lower half. With the 8640
            // that GetRawBytes writes, it matches the other bins; a zero lower half gives 0.
            if (underOverflowTimeCoyote == 0)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[HistogramOnMeanVolumeControlLevelPreset1.Length - 2] = 0;
            }
            else
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[HistogramOnMeanVolumeControlLevelPreset1.Length - 2] = HistogramOnMeanVolumeControlLevelPreset1[controlCounterMax + 1] * 3.0 / 128.0 / underOverflowTimeCoyote;
            }

            adlProp.HistogramOnMeanVolumeControlLevelPreset1 = _localHistogramOnMeanVolumeControlLevelPreset1;

            // Convert and Create Mean Volume Control Level per Preset
            for (int i = 0; i < MeanVolumeControlLevelPerPreset.Length; i++)
            {
                // Reverses the encoding: raw / 2 / use-time ticks, for example 14400 / 2 / 720 =
                // 10. A zero use time leaves raw / 2.
                _localMeanVolumeControlLevelPerPreset[i] = MeanVolumeControlLevelPerPreset[i] / 2.0;
                if (UseTimePerPreset[i] != 0)
                {
                    _localMeanVolumeControlLevelPerPreset[i] /= UseTimePerPreset[i];
                }
            }

            adlProp.MeanVolumeControlLevelPerPreset = _localMeanVolumeControlLevelPerPreset;

            // Convert Mean Volume Control Level Environment Preset1
            for (int i = 0; i < MeanVolumeControlLevelPerEnvironmentPreset1.Length; i++)
            {
                // Divides by words 0..6 of the classified histogram, which are preset 1's ticks
                // per environment and match the row-0 weights used when encoding.
                _localMeanVolumeControlLevelPerEnvironmentPreset1[i] = MeanVolumeControlLevelPerEnvironmentPreset1[i] / 2.0;
                if (HistogramOnClassifiedEnvironment[i] != 0)
                {
                    _localMeanVolumeControlLevelPerEnvironmentPreset1[i] /= HistogramOnClassifiedEnvironment[i];
                }
            }

            adlProp.MeanVolumeControlLevelPerEnvironmentPreset1 = _localMeanVolumeControlLevelPerEnvironmentPreset1;

            // Convert and Create Bass 3 State Histogram.
            adlProp.Bass3StateHistogram = (TimeCoy2TimeHoursArray(Crop32BitArray(Bass3StateHistogram)));

            // Convert and create Percentages for satisfy progress
            _satisfyProgressPercentage[0] = Upper16Bits(SatisfyProgressPercentage) / 32767.0;
            // Each half is divided by 32767 without the two-decimal rounding that
            // DataLoggingConverter.SatisfyProgress applies.
            _satisfyProgressPercentage[1] = Lower16Bits(SatisfyProgressPercentage) / 32767.0;
            adlProp.SatisfyProgressPercentage = _satisfyProgressPercentage;

            return adlProp;
        }

        /// <summary> This structure must be updated every time a new algorithm release is made. </summary>
        private enum DataLayoutOffsetP6
        {
            /// <summary>
            /// Byte offsets are the word index * 4. UseTimeOffset is the word right after
            /// TotalUseTime, and Size is 376 bytes.
            /// </summary>
            HistogramOnTimeOffset = IndexHistogramOnTime * 4,
            PresetsAndBootsOffset = IndexPresetsAndBoots * 4,
            TotalUseTimeOffset = IndexTotalUseTime * 4,
            UseTimeOffset = (IndexTotalUseTime + 1) * 4,
            UseTimePerPresetOffset = IndexUseTimePerPreset * 4,
            HistogramOnClassifiedEnvironmentOffset = IndexHistogramOnClassifiedEnvironment * 4,
            HistogramOnMeanVolumeControlLevelPreset1Offset = IndexHistogramOnMeanVolumeControlLevelPreset1 * 4,
            MeanVolumeControlLevelPerPresetOffset = IndexMeanVolumeControlLevelPerPreset * 4,
            HistogramOnInputPowerPreset1Offset = IndexHistogramOnInputPowerPreset1 * 4,
            MeanVolumeControlLevelPerEnvironmentPreset1Offset = IndexMeanVolumeControlLevelPerEnvironmentPreset1 * 4,
            Bass3StateHistogramOffset = IndexBassStateHistogram * 4,
            SatisfyProgressPercentageOffset = IndexSatisfyProgressPercentage * 4,
            Size = TotalLengthOfData*4, 
        }
    }
}
