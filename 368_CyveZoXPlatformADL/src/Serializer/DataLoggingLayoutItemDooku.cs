using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.ADL.Serializer
{
    /// <summary>
    /// This class takes care of returning all the Data Logging properties based on @PreconfFitting PreconfFittingLayout 
    /// struct contained within EstFitValues.h (in LC_DataLogging.properties) and Yogi EstFitValues.h or
    /// defaultAdlOnChip[1] values in defaults.c and defaults_custom.h.
    /// </summary>
    internal class DataLoggingLayoutItemDooku : PortableFixedLayoutItem
    {

        #region Properties

        public int Length
        {
            get
            {
                return length;
            }
        }

        public static int NumberOfBytes
        {
            get { return numberOfBytes; }
        }

        public int NumberPresets
        {
            get { return numberPresets; }
        }

        public int NumberNormalPresets
        {
            get { return numberNormalPresets; }
        }

        public int NumberEnvironments
        {
            get { return numberEnvironments; }
        }

        public int SizeHistogramOnTime
        {
            get { return sizeHistogramOnTime; }
        }

        public int SizeBassStateHistogram
        {
            get { return sizeBassStateHistogram; }
        }

        public int SizeHistogramOnMeanVolumeControlLevelPreset1
        {
            get { return sizeHistogramOnMeanVolumeControlLevelPreset1; }
        }

        public int SizeHistogramOnUseTimeFromFullChargeToLowBat
        {
            get { return sizeHistogramOnUseTimeFromFullChargeToLowBat; }
        }

        public int SizeHistogramOnChargeWhenEnteringCharger
        {
            get { return sizeHistogramOnChargeWhenEnteringCharger; }
        }

        public int SizeHistogramOnChargeWhenExitingCharger
        {
            get { return sizeHistogramOnChargeWhenExitingCharger; }
        }

        public int SizeHistogramOnChargingTime
        {
            get { return sizeHistogramOnChargingTime; }
        }

        public int SizeHistogramOnIdleTimeInCharger
        {
            get { return sizeHistogramOnIdleTimeInCharger; }
        }

        private enum DataLayoutOffsetDooku1 : int
        {
            HistogramOnTime = 0,
            PresetsAndBoots = 3,

            TotalUseTime = PresetsAndBoots + 1,
            CurrentUseTime = TotalUseTime + 1,
            UseTimePerPreset = CurrentUseTime + 1,
            HistogramOnMeanVolumeControlLevelPreset1 = UseTimePerPreset + 8,
            MeanVolumeControlLevelPerPreset = HistogramOnMeanVolumeControlLevelPreset1 + 25,
            HistogramOnClassifiedEnvironment = MeanVolumeControlLevelPerPreset + 8,
            HistogramOnInputPowerPreset1 = HistogramOnClassifiedEnvironment + 28,
            MeanVolumeControlLevelPerEnvironmentPreset1 = HistogramOnInputPowerPreset1 + 7,
            BassStateHistogram = MeanVolumeControlLevelPerEnvironmentPreset1 + 7,
            SatisfyProgressPercentage = BassStateHistogram + 4,
            HistogramOnUseTimeFromFullChargeToLowBat = SatisfyProgressPercentage + 1,
            UseTimeInPhoneStreaming = HistogramOnUseTimeFromFullChargeToLowBat + 6,
            TotalUseTimeInCharger = UseTimeInPhoneStreaming + 1,

            HistogramOnChargeWhenEnteringCharger = TotalUseTimeInCharger + 1,
            HistogramOnChargeWhenExitingCharger = HistogramOnChargeWhenEnteringCharger + 6,
            HistogramOnChargingTime = HistogramOnChargeWhenExitingCharger + 6,
            HistogramOnIdleTimeInCharger = HistogramOnChargingTime + 5,
        }

        #endregion Properties

        #region Constructor and static Constructor

        private DataLoggingLayoutItemDooku() : base("DataLoggingLayoutItemDooku", 0, numberOfBytes, true) { }

        public DataLoggingLayoutItemDooku(ADLProperties adlProp) : base("DataLoggingLayoutItemDooku", 0, numberOfBytes, true)
        {
            RawData = GetRawBytes(adlProp);
        }

        public DataLoggingLayoutItemDooku(byte[] data) : base("DataLoggingLayoutItemDooku", 0, numberOfBytes, true)
        {
            RawData = data;
        }

        #endregion Constructor and static Constructor

        #region RawData Properties HistogramOnTime ... HistogramOnIdleTimeInCharger

        /// <summary>
        /// Raw 32 bit word per Histogram. (Four times for each)
        /// Bucket 0: Duration of use <10 min
        /// Bucket 1: Duration of use 10 min - 1h
        /// Bucket 2: Duration of use >1h
        /// </summary>
        public int[] HistogramOnTime
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnTime];
                for (int i = 0; i < this.SizeHistogramOnTime; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnTime) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnTime
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnTime + 0);
            }
        }

        /// <summary>
        /// Combination of two values:
        ///     Upper 16 Bits: Number of Boots.
        ///     Lower 16 Bits: Number of Preset Switches.
        /// </summary>
        public int PresetsAndBoots
        {
            get
            {
                return this.GetInt32((int)DataLayoutOffsetDooku1.PresetsAndBoots * sizeof(Int32));
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexPresetsAndBoots
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.PresetsAndBoots + 0);
            }
        }

        /// <summary>
        /// 32 bit word.
        /// Total amount of time the device is worn.
        /// </summary>
        public int TotalUseTime
        {
            get
            {
                return this.GetInt32((int)DataLayoutOffsetDooku1.TotalUseTime * sizeof(Int32));
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexTotalUseTime
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.TotalUseTime + 0);
            }
        }

        /// <summary>
        /// 32 bit word per Preset.
        /// Array index is (preset - 1)
        /// </summary>
        public int[] UseTimePerPreset
        {
            get
            {
                Int32[] bytes = new Int32[this.NumberPresets];
                for (int i = 0; i < this.NumberPresets; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.UseTimePerPreset) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexUseTimePerPreset
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.UseTimePerPreset + 0);
            }
        }

        /// <summary>
        /// 32 bit word per Preset and Environment.
        /// Array index is ( (preset - 1) * numEnvironments + environment)
        /// </summary>
        public int[] HistogramOnClassifiedEnvironment
        {
            get
            {
                Int32[] bytes = new Int32[this.NumberNormalPresets * this.NumberEnvironments];
                for (int i = 0; i < this.NumberNormalPresets * this.NumberEnvironments; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnClassifiedEnvironment) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnClassifiedEnvironment
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnClassifiedEnvironment + 0);
            }
        }

        /// <summary>
        /// Histogram for volume change control level usage in Preset 1, 24 bins. 
        /// Furthermore, the first entry contains information about the bin for the center position.
		/// Therefore, the array consists of 25 bins.
        ///
		/// The center position is stored in the upper 16 bites. 
        /// The current counter is stored in the lower 16 bites.
        /// </summary>
        public int[] HistogramOnMeanVolumeControlLevelPreset1
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnMeanVolumeControlLevelPreset1];
                for (int i = 0; i < this.SizeHistogramOnMeanVolumeControlLevelPreset1; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnMeanVolumeControlLevelPreset1) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnMeanVolumeControlLevelPreset1
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnMeanVolumeControlLevelPreset1 + 0);
            }
        }

        /// <summary>
        /// 32 bit word per Preset.
        /// </summary>
        public int[] MeanVolumeControlLevelPerPreset
        {
            get
            {
                Int32[] bytes = new Int32[this.NumberPresets];
                for (int i = 0; i < this.NumberPresets; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.MeanVolumeControlLevelPerPreset) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexMeanVolumeControlLevelPerPreset
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.MeanVolumeControlLevelPerPreset + 0);
            }
        }

        /// <summary>
        /// Counts time while preset 1 is active. Therefore, only number of environment needs to be considering.
        /// </summary>
        public int[] HistogramOnInputPowerPreset1
        {
            get
            {
                Int32[] bytes = new Int32[this.NumberEnvironments];
                for (int i = 0; i < this.NumberEnvironments; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnInputPowerPreset1) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnInputPowerPreset1
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnInputPowerPreset1 + 0);
            }
        }

        /// <summary>
        /// Environments are considered while preset 1 is active.
        /// </summary>
        public int[] MeanVolumeControlLevelPerEnvironmentPreset1
        {
            get
            {
                Int32[] bytes = new Int32[this.NumberEnvironments];
                for (int i = 0; i < this.NumberEnvironments; i++)
                {
					bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.MeanVolumeControlLevelPerEnvironmentPreset1) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexMeanVolumeControlLevelPerEnvironmentPreset1
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.MeanVolumeControlLevelPerEnvironmentPreset1 + 0);
            }
        }

        /// <summary>
        /// Counts the time that the Bass state machine is in any of its four states:
        /// 
        /// Bassstate is normal      -> state 0
        /// Bassstate is attenuated  -> state 1
        /// Bassstate is strong      -> state 2
        /// Other BassStates         -> state 3
        /// </summary>
        public int[] BassStateHistogram
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeBassStateHistogram];
                for (int i = 0; i < this.SizeBassStateHistogram; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.BassStateHistogram) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexBassStateHistogram
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.BassStateHistogram + 0);
            }
        }

        /// <summary>
        /// Stores progress in percent scaled to a 32767
        /// First 16 bits (0x8000 and 0xFFFF) contain transient percentage value.
        /// Last 16 bits (0x0000 and 0x7FFF) contain steady percentage value.
        /// </summary>
        public int SatisfyProgressPercentage
        {
            get
            {
                return this.GetInt32((int)DataLayoutOffsetDooku1.SatisfyProgressPercentage * sizeof(Int32));
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexSatisfyProgressPercentage
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.SatisfyProgressPercentage + 0);
            }
        }

        /// <summary>
        /// Histogram for the state of charge
        /// Bucket 0: SOC when charging battery empty (when start charging)
        /// Bucket 1: SOC > 2.0V 
        /// Bucket 2: SOC > 2.2V 
        /// Bucket 3: SOC > 2.4V 
        /// Bucket 4: SOC < 2.4V 
        /// Bucket 5: SOC < 2.0V  (when battery empty, no more charging)
        /// </summary>
        public int[] HistogramOnUseTimeFromFullChargeToLowBat
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnUseTimeFromFullChargeToLowBat];
                for (int i = 0; i < this.SizeHistogramOnUseTimeFromFullChargeToLowBat; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnUseTimeFromFullChargeToLowBat) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnUseTimeFromFullChargeToLowBat
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnUseTimeFromFullChargeToLowBat + 0);
            }
        }

        /// <summary>
        /// Total amount of time in streaming mode where the device is worn 
        /// during the full battery life.
        /// </summary>
        public int UseTimeInPhoneStreaming
        {
            get
            {
                return this.GetInt32((int)DataLayoutOffsetDooku1.UseTimeInPhoneStreaming * sizeof(Int32));
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexUseTimeInPhoneStreaming
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.UseTimeInPhoneStreaming + 0);
            }
        }

        /// <summary>
        /// 32 bit word.
        /// Total amount of time the charger is worn.
        /// </summary>
        public int TotalUseTimeInCharger
        {
            get
            {
                return this.GetInt32((int)DataLayoutOffsetDooku1.TotalUseTimeInCharger * sizeof(Int32));
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexTotalUseTimeInCharger
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.TotalUseTimeInCharger + 0);
            }
        }

        /// <summary>
        /// Histogram for the state of charge
        /// Bucket 0: SOC > 2.0V 
        /// Bucket 1: SOC > 2.2V 
        /// Bucket 2: SOC > 2.4V 
        /// Bucket 3: SOC < 2.4V 
        /// Bucket 4: SOC < 2.0V  
        /// </summary>
        public int[] HistogramOnChargeWhenEnteringCharger
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnChargeWhenEnteringCharger];
                for (int i = 0; i < this.SizeHistogramOnChargeWhenEnteringCharger; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnChargeWhenEnteringCharger) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnChargeWhenEnteringCharger
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnChargeWhenEnteringCharger + 0);
            }
        }


        /// <summary>
        /// Histogram for the state of charge
        /// Bucket 0: SOC when charging battery empty
        /// Bucket 1: SOC when SOC reaches 2.0V 
        /// Bucket 2: SOC when SOC reaches 2.2V 
        /// Bucket 3: SOC when SOC reaches 2.4V 
        /// Bucket 4: SOC -
        /// Bucket 5: SOC when charging terminates
        /// </summary>
        public int[] HistogramOnChargeWhenExitingCharger
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnChargeWhenExitingCharger];
                for (int i = 0; i < this.SizeHistogramOnChargeWhenExitingCharger; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnChargeWhenExitingCharger) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnChargeWhenExitingCharger
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnChargeWhenExitingCharger);
            }
        }

        /// <summary>
        /// Histogram for the state of charge
        /// Bucket 0: when charger is worn < 30 min
        /// Bucket 1: when charger is worn <= 1 hour
        /// Bucket 2: when charger is worn <= 2 hours
        /// Bucket 3: when charger is worn <= 3 hours
        /// Bucket 4: when charger is worn >= 3 hours
        /// </summary>
        public int[] HistogramOnChargingTime
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnChargingTime];
                for (int i = 0; i < this.SizeHistogramOnChargingTime; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnChargingTime) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnChargingTime
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnChargingTime + 0);
            }
        }
        
        /// <summary>
        /// Histogram for the state of charge
        /// Bucket 0: SOC when SOC > 2.4V and charger is not charging
        /// Bucket 1: SOC when SOC <= 2.4V and charger is not charging
        /// Bucket 2: SOC when SOC <= 2.2V and charger is not charging
        /// Bucket 3: SOC when SOC <= 2.0V and charger is not charging
        /// </summary>
        public int[] HistogramOnIdleTimeInCharger
        {
            get
            {
                Int32[] bytes = new Int32[this.SizeHistogramOnIdleTimeInCharger];
                for (int i = 0; i < this.SizeHistogramOnIdleTimeInCharger; i++)
                {
                    bytes[i] = this.GetInt32((i + (int)DataLayoutOffsetDooku1.HistogramOnIdleTimeInCharger) * sizeof(Int32));
                }
                return bytes;
            }
        }

        /// <summary>
        /// Index in the Data[] array.
        /// </summary>
        public int IndexHistogramOnIdleTimeInCharger
        {
            get
            {
                return (int)(DataLayoutOffsetDooku1.HistogramOnIdleTimeInCharger + 0);
            }
        }

        #endregion RawData Properties HistogramOnTime ... HistogramOnIdleTimeInCharger

        private void AllocateLocalArrays()
        {
            _dataArray = new Int32[Length];
            _localHistogramOnTime = new Int32[SizeHistogramOnTime];
            _localUseTimePerPreset = new Double[NumberPresets];
            _localHistogramOnClassifiedEnvironment = new Double[NumberNormalPresets, NumberEnvironments];
            _localMeanVolumeControlLevelPerPreset = new Double[NumberPresets];
            _localHistogramOnMeanVolumeControlLevelPreset1 = new Double[SizeHistogramOnMeanVolumeControlLevelPreset1 - 1];
            _localHistogramOnInputPowerPreset1 = new Double[NumberEnvironments];
            _localMeanVolumeControlLevelPerEnvironmentPreset1 = new Double[NumberEnvironments];
            _localBassStateHistogram = new Double[SizeBassStateHistogram];
            _localSatisfyProgressPercentage = new Double[2];
            _localHistogramOnUseTimeFromFullChargeToLowBat = new Int32[SizeHistogramOnUseTimeFromFullChargeToLowBat];
            _localHistogramOnChargeWhenEnteringCharger = new Int32[SizeHistogramOnChargeWhenEnteringCharger];
            _localHistogramOnChargeWhenExitingCharger = new Int32[SizeHistogramOnChargeWhenExitingCharger];
            _localHistogramOnChargingTime = new Int32[SizeHistogramOnChargingTime];
            _localHistogramOnIdleTimeInCharger = new Int32[SizeHistogramOnIdleTimeInCharger];
        }

        /// <summary>
        /// Writes debug data into dictionary to write it out in console.
        /// </summary>
        public Dictionary<string, object> DebugDataLogging { get; private set; }

        internal ADLProperties ConvertToProperties()
        {
            AllocateLocalArrays();
            ADLProperties adlProp = new ADLProperties();
            DebugDataLogging = new Dictionary<string, object>();

            double TotalUseTimeConv = DataLoggingConverter.TimeCoy2TimeHours(DataLoggingConverter.Crop32Bit(TotalUseTime));
            DebugDataLogging.Add("TotalUseTime", TotalUseTimeConv);
            adlProp.TotalUseTime = TotalUseTimeConv;
            double[] UseTimePerPresetConv = DataLoggingConverter.TimeCoy2TimeHoursArray(DataLoggingConverter.Crop32BitArray(UseTimePerPreset));
            int[] HistogramOnTimeReordered = DataLoggingConverter.Int16Array2Int32Array(HistogramOnTime);
            int NumberOfDeviceBoots = DataLoggingConverter.Lower16Bits(DataLoggingConverter.CropDouble16Bit(PresetsAndBoots));
            DebugDataLogging.Add("NumberOfDeviceBoots", NumberOfDeviceBoots);
            adlProp.UseTimePerPreset = UseTimePerPresetConv;
            adlProp.HistogramOnTime = HistogramOnTimeReordered;
            adlProp.NumberOfDeviceBoots = NumberOfDeviceBoots;
            adlProp.NumberOfPresetSwitches = DataLoggingConverter.Upper16Bits(DataLoggingConverter.CropDouble16Bit(PresetsAndBoots));
            adlProp.HistogramOnInputPowerPreset1 = DataLoggingConverter.TimeCoy2TimeHoursArray(DataLoggingConverter.Crop32BitArray(HistogramOnInputPowerPreset1));


            for (int i = 0; i < _localHistogramOnClassifiedEnvironment.GetLength(0); i++)
            {
                for (int j = 0; j < _localHistogramOnClassifiedEnvironment.GetLength(1); j++)
                {
                    _localHistogramOnClassifiedEnvironment[i, j] = DataLoggingConverter.TimeCoy2TimeHours(DataLoggingConverter.Crop32Bit(this.HistogramOnClassifiedEnvironment[i * _localHistogramOnClassifiedEnvironment.GetLength(1) + j]));
                }
            }

            adlProp.HistogramOnClassifiedEnvironmentPerPreset = _localHistogramOnClassifiedEnvironment;

            // Upper 16 bit contain the center bin, lower 16 bit the current counter. 
            int center = DataLoggingConverter.Upper16Bits(this.HistogramOnMeanVolumeControlLevelPreset1[0]);

            if (center < 0 ||        // check for invalid center bin. 
                center >= (this.SizeHistogramOnMeanVolumeControlLevelPreset1 - 1)
                )
            {
                throw new ArgumentOutOfRangeException("HistogramOnMeanVolumeControlLevelPreset1", center, "The index in HistogramOnMeanVolumeControlLevelPreset1 shall be in range of 0 to 24");
            }

            int current_counter = DataLoggingConverter.Lower16Bits(this.HistogramOnMeanVolumeControlLevelPreset1[0]);
            int loc_index = 0;
            for (int i = center + 1; i < this.HistogramOnMeanVolumeControlLevelPreset1.Length - 1; i++)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[loc_index++] =
                    (double)this.HistogramOnMeanVolumeControlLevelPreset1[i + 1] *
                    3.0 /
                    128.0 /
                    VolumeControlCounterMax;
            }
            for (int i = 0; i < center; i++)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[loc_index++] =
                (double)this.HistogramOnMeanVolumeControlLevelPreset1[i + 1] *
                3.0 /
                128.0 /
                VolumeControlCounterMax;
            }

            if (current_counter == 0)
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[this.HistogramOnMeanVolumeControlLevelPreset1.Length - 2] = 0;
            }
            else
            {
                _localHistogramOnMeanVolumeControlLevelPreset1[this.HistogramOnMeanVolumeControlLevelPreset1.Length - 2] =
                    (double)this.HistogramOnMeanVolumeControlLevelPreset1[center + 1] *
                    3.0 /
                    128.0 /
                    current_counter;

            }
            adlProp.HistogramOnMeanVolumeControlLevelPreset1 = _localHistogramOnMeanVolumeControlLevelPreset1;

            for (int i = 0; i < this.MeanVolumeControlLevelPerPreset.Length; i++)
            {
                _localMeanVolumeControlLevelPerPreset[i] = (double)this.MeanVolumeControlLevelPerPreset[i] / 2.0;
                if (this.UseTimePerPreset[i] != 0)
                {
                    _localMeanVolumeControlLevelPerPreset[i] = _localMeanVolumeControlLevelPerPreset[i] / this.UseTimePerPreset[i];
                }
            }

            adlProp.MeanVolumeControlLevelPerPreset = _localMeanVolumeControlLevelPerPreset;

            for (int i = 0; i < this.MeanVolumeControlLevelPerEnvironmentPreset1.Length; i++)
            {
                _localMeanVolumeControlLevelPerEnvironmentPreset1[i] = (double)this.MeanVolumeControlLevelPerEnvironmentPreset1[i] / 2.0;
                if (this.HistogramOnClassifiedEnvironment[i] != 0)
                {
                    _localMeanVolumeControlLevelPerEnvironmentPreset1[i] = _localMeanVolumeControlLevelPerEnvironmentPreset1[i] / this.HistogramOnClassifiedEnvironment[i];
                }
            }

            adlProp.MeanVolumeControlLevelPerEnvironmentPreset1 = _localMeanVolumeControlLevelPerEnvironmentPreset1;
            adlProp.Bass3StateHistogram = DataLoggingConverter.TimeCoy2TimeHoursArray(DataLoggingConverter.Crop32BitArray(this.BassStateHistogram));
            adlProp.HistogramOnUseTimeFromFullChargeToLowBat = DataLoggingConverter.Int16Array2Int32Array(this.HistogramOnUseTimeFromFullChargeToLowBat);
            adlProp.UseTimeInPhoneStreaming = DataLoggingConverter.TimeCoy2TimeHours(DataLoggingConverter.Crop32Bit(this.UseTimeInPhoneStreaming));
            adlProp.TotalUseTimeInCharger = DataLoggingConverter.TimeCoy2TimeHours(DataLoggingConverter.Crop32Bit(this.TotalUseTimeInCharger));
            var enteringChargerHistogram = DataLoggingConverter.Int16Array2Int32Array(this.HistogramOnChargeWhenEnteringCharger);
            adlProp.HistogramOnChargeWhenEnteringCharger = enteringChargerHistogram.Take(enteringChargerHistogram.Length - 1).ToArray();
            var exitingChargerHistogram = DataLoggingConverter.Int16Array2Int32Array(this.HistogramOnChargeWhenExitingCharger);
            var powerdowncount = exitingChargerHistogram[exitingChargerHistogram.Length - 1];
            adlProp.HistogramOnChargeWhenExitingCharger = exitingChargerHistogram.Take(exitingChargerHistogram.Length - 1).ToArray();
            adlProp.NumberOfPowerDowns = powerdowncount;
            adlProp.HistogramOnChargingTime = DataLoggingConverter.Int16Array2Int32Array(this.HistogramOnChargingTime);
            adlProp.HistogramOnIdleTimeInCharger = DataLoggingConverter.Int16Array2Int32Array(this.HistogramOnIdleTimeInCharger);


            _localSatisfyProgressPercentage[0] = (double)DataLoggingConverter.Upper16Bits(this.SatisfyProgressPercentage) / 32767;
            _localSatisfyProgressPercentage[1] = (double)DataLoggingConverter.Lower16Bits(this.SatisfyProgressPercentage) / 32767;

            adlProp.SatisfyProgressPercentage = _localSatisfyProgressPercentage;

            return adlProp;
        }



        private byte[] GetRawBytes(ADLProperties adlProp)
        {
            AllocateLocalArrays();

            _dataArray[IndexTotalUseTime] = DataLoggingConverter.TimeHours2TimeCoy(adlProp.TotalUseTime);
            _localUseTimePerPreset = adlProp.UseTimePerPreset;
            for (int i = 0; i < _localUseTimePerPreset.GetLength(0); i++)
            {
                _dataArray[IndexUseTimePerPreset + i] = DataLoggingConverter.TimeHours2TimeCoy(_localUseTimePerPreset[i]);
            }

            _localHistogramOnTime = DataLoggingConverter.Int32Array2Int16Array(adlProp.HistogramOnTime);
            for (int i = 0; i < _localHistogramOnTime.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnTime] = _localHistogramOnTime[i];
            }
            _dataArray[IndexPresetsAndBoots] = DataLoggingConverter.PackToOne32Bit(adlProp.NumberOfPresetSwitches, adlProp.NumberOfDeviceBoots);

            _localHistogramOnInputPowerPreset1 = adlProp.HistogramOnInputPowerPreset1;
            for (int i = 0; i < _localHistogramOnInputPowerPreset1.GetLength(0); i++)
            {
                _dataArray[IndexHistogramOnInputPowerPreset1 + i] = DataLoggingConverter.TimeHours2TimeCoy(_localHistogramOnInputPowerPreset1[i]);
            }

            _localHistogramOnClassifiedEnvironment = adlProp.HistogramOnClassifiedEnvironmentPerPreset;
            for (int i = 0; i < _localHistogramOnClassifiedEnvironment.GetLength(0); i++)
            {
                for (int j = 0; j < _localHistogramOnClassifiedEnvironment.GetLength(1); j++)
                {
                    _dataArray[i * _localHistogramOnClassifiedEnvironment.GetLength(1) + j + IndexHistogramOnClassifiedEnvironment] = DataLoggingConverter.TimeHours2TimeCoy(_localHistogramOnClassifiedEnvironment[i, j]);
                }
            }

            _localHistogramOnMeanVolumeControlLevelPreset1 = adlProp.HistogramOnMeanVolumeControlLevelPreset1;
            var currentCounter = VolumeControlCounterMax;
            var center = _localHistogramOnMeanVolumeControlLevelPreset1.GetLength(0) - 1;
            if (_localHistogramOnMeanVolumeControlLevelPreset1.All(s => s == 0.0)) // Case no MMC time is logged. 
            {
                // no time logged, set current counter and center both to 0; 
                currentCounter = 0;
                center = 0;
            }
            _dataArray[IndexHistogramOnMeanVolumeControlLevelPreset1] = DataLoggingConverter.PackToOne32Bit(center, currentCounter);
            for (int i = 0; i < _localHistogramOnMeanVolumeControlLevelPreset1.GetLength(0); i++)
            {
                _dataArray[IndexHistogramOnMeanVolumeControlLevelPreset1 + 1 + i] = (int)(_localHistogramOnMeanVolumeControlLevelPreset1[i] * (VolumeControlCounterMax * 128.0 / 3.0));
            }

            _localMeanVolumeControlLevelPerPreset = adlProp.MeanVolumeControlLevelPerPreset;
            for (int i = 0; i < _localMeanVolumeControlLevelPerPreset.GetLength(0); i++)
            {
                _dataArray[IndexMeanVolumeControlLevelPerPreset + i] = (int)(2.0 * _localMeanVolumeControlLevelPerPreset[i] * DataLoggingConverter.TimeHours2TimeCoy(_localUseTimePerPreset[i]));
            }

            _localMeanVolumeControlLevelPerEnvironmentPreset1 = adlProp.MeanVolumeControlLevelPerEnvironmentPreset1;
            for (int i = 0; i < _localMeanVolumeControlLevelPerEnvironmentPreset1.GetLength(0); i++)
            {
                _dataArray[IndexMeanVolumeControlLevelPerEnvironmentPreset1 + i] = (int)(2.0 * _localMeanVolumeControlLevelPerEnvironmentPreset1[i] * DataLoggingConverter.TimeHours2TimeCoy(_localHistogramOnClassifiedEnvironment[0, i]));
            }

            _localBassStateHistogram = adlProp.Bass3StateHistogram;
            for (int i = 0; i < _localBassStateHistogram.GetLength(0); i++)
            {
                _dataArray[IndexBassStateHistogram + i] = DataLoggingConverter.TimeHours2TimeCoy(_localBassStateHistogram[i]);
            }

            _localSatisfyProgressPercentage = adlProp.SatisfyProgressPercentage;
            this._dataArray[IndexSatisfyProgressPercentage] = ((int)Math.Round(32767.0 * _localSatisfyProgressPercentage[0]) << 16) + (int)Math.Round(32767.0 * _localSatisfyProgressPercentage[1]);
            _localHistogramOnUseTimeFromFullChargeToLowBat = DataLoggingConverter.Int32Array2Int16Array(adlProp.HistogramOnUseTimeFromFullChargeToLowBat);
            for (int i = 0; i < _localHistogramOnUseTimeFromFullChargeToLowBat.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnUseTimeFromFullChargeToLowBat] = _localHistogramOnUseTimeFromFullChargeToLowBat[i];
            }
            _dataArray[IndexUseTimeInPhoneStreaming] = DataLoggingConverter.TimeHours2TimeCoy(adlProp.UseTimeInPhoneStreaming);
            _dataArray[IndexTotalUseTimeInCharger] = DataLoggingConverter.TimeHours2TimeCoy(adlProp.TotalUseTimeInCharger);

            var enteringChargerHistogram = adlProp.HistogramOnChargeWhenEnteringCharger;
            var emptyLastEntry = new int[1] { 0 };
            _localHistogramOnChargeWhenEnteringCharger = DataLoggingConverter.Int32Array2Int16Array(enteringChargerHistogram.Concat(emptyLastEntry).ToArray());
            for (int i = 0; i < _localHistogramOnChargeWhenEnteringCharger.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnChargeWhenEnteringCharger] = _localHistogramOnChargeWhenEnteringCharger[i];
            }

            var exitingChargerHistogram = adlProp.HistogramOnChargeWhenExitingCharger;
            var powerDownsEntry = new int[1] { adlProp.NumberOfPowerDowns };
            this._localHistogramOnChargeWhenExitingCharger = DataLoggingConverter.Int32Array2Int16Array(exitingChargerHistogram.Concat(powerDownsEntry).ToArray());
            for (int i = 0; i < this._localHistogramOnChargeWhenExitingCharger.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnChargeWhenExitingCharger] = _localHistogramOnChargeWhenExitingCharger[i];
            }
            _localHistogramOnChargingTime = DataLoggingConverter.Int32Array2Int16Array(adlProp.HistogramOnChargingTime);
            for (int i = 0; i < _localHistogramOnChargingTime.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnChargingTime] = _localHistogramOnChargingTime[i];
            }

            _localHistogramOnIdleTimeInCharger = DataLoggingConverter.Int32Array2Int16Array(adlProp.HistogramOnIdleTimeInCharger);
            for (int i = 0; i < _localHistogramOnIdleTimeInCharger.GetLength(0); i++)
            {
                _dataArray[i + IndexHistogramOnIdleTimeInCharger] = _localHistogramOnIdleTimeInCharger[i];
            }


            var bytes = new byte[_dataArray.Length * sizeof(Int32)];
            Buffer.BlockCopy(_dataArray, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        #region LoggingItem Constants private member definition
        //Mapping to enums
        const int numberPresets = 8;
        const int numberNormalPresets = numberPresets / 2;
        const int numberEnvironments = 7;
        const int sizeHistogramOnTime = 3;
        const int sizeBassStateHistogram = 4;
        const int sizeHistogramOnMeanVolumeControlLevelPreset1 = 25;
        const int sizeHistogramOnUseTimeFromFullChargeToLowBat = 6;
        const int sizeHistogramOnChargeWhenEnteringCharger = 6;
        const int sizeHistogramOnChargeWhenExitingCharger = 6;
        const int sizeHistogramOnChargingTime = 5;
        const int sizeHistogramOnIdleTimeInCharger = 4;
        #endregion
        const int length = 123;
        const int numberOfBytes = 492;
        const int VolumeControlCounterMax = 8640;

        private int[] _dataArray;
        private int[] _localHistogramOnTime;
        private double[] _localUseTimePerPreset;
        private double[,] _localHistogramOnClassifiedEnvironment;
        private double[] _localMeanVolumeControlLevelPerPreset;
        private double[] _localHistogramOnMeanVolumeControlLevelPreset1;
        private double[] _localHistogramOnInputPowerPreset1;
        private double[] _localMeanVolumeControlLevelPerEnvironmentPreset1;
        private double[] _localBassStateHistogram;
        private double[] _localSatisfyProgressPercentage;
        private int[] _localHistogramOnUseTimeFromFullChargeToLowBat;
        private int[] _localHistogramOnChargeWhenEnteringCharger;
        private int[] _localHistogramOnChargeWhenExitingCharger;
        private int[] _localHistogramOnChargingTime;
        private int[] _localHistogramOnIdleTimeInCharger;
    }
}
