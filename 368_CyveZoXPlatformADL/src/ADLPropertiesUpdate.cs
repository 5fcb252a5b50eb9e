/*
 * Stores charger and phone usage statistics: five histograms of int counts, two durations held as
 * doubles, and a power-down count. Every histogram setter rejects an array with any element below
 * 0 or above 32767 (short.MaxValue), and the power-down count uses the same bound. The two
 * durations are limited to 0 up to the hour value of int.MaxValue raw time units.
 * InitializeExtentProperties gives each histogram as many bins as its Intervals property has
 * entries. Both constructors call it, so the arrays are not null after construction.
 */
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.ADL.Serializer;
using System;
using System.Linq;

namespace CyveZo.XPlatform.ADL
{
    public class AdlPropertiesUpdate : ADLPropertiesBase, IAdlPropertiesUpdate, IAdlPropertiesPhone
    {
        
        int[] _histogramOnUseTimeFromFullChargeToLowBat;
        

        double _useTimeInPhoneStreaming;

        double _totalUseTimeInCharger;

        int[] _histogramOnChargeWhenEnteringCharger;

        int[] _histogramOnChargeWhenExitingCharger;

        int _numberOfPowerDowns;

        int[] _histogramOnChargingTime;
        
        int[] _histogramOnIdleTimeInCharger;


        /// <summary>
        /// In Hours
        /// </summary>
        public int[] HistogramOnUseTimeFromFullChargeToLowBat
        {
            get { return _histogramOnUseTimeFromFullChargeToLowBat; }
            set
            {
                // Only element values are checked, so an array of any length is accepted. A null
                // array makes Any throw ArgumentNullException before anything is stored.
                if (value.Any(a => a < 0 || a > 32767))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(HistogramOnUseTimeFromFullChargeToLowBat), $"The range is positive and below {((short)0x7FFF)}");
                }
                _histogramOnUseTimeFromFullChargeToLowBat = value;
            }
        }


        public double UseTimeInPhoneStreaming
        {
            get { return _useTimeInPhoneStreaming; }
            set
            {
                // The upper bound is TimeCoy2TimeHours(int.MaxValue), computed on every set and
                // again for the exception message.
                if (value < 0 || value > DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(UseTimeInPhoneStreaming), $"The range is positive and below {DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue)}");
                }
                _useTimeInPhoneStreaming = value;
            }
        }

        /// <summary>
        /// A new array is built on every read, so callers cannot alter the shared definition. Its
        /// 12 entries match the 12 bins allocated for HistogramOnUseTimeFromFullChargeToLowBat.
        /// </summary>
        public int[] HistogramOnUseTimeFromFullChargeToLowBatIntervals => new int[] { 0, 10, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2 };

        public double TotalUseTimeInCharger
        {
            get { return _totalUseTimeInCharger; }
            set
            {
                if (value < 0 || value > DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(TotalUseTimeInCharger), $"The range is positive and below {DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue)}");
                }
                _totalUseTimeInCharger = value;
            }
        }

        public int[] HistogramOnChargeWhenEnteringCharger
        {
            get { return _histogramOnChargeWhenEnteringCharger; }
            set
            {
                if (value.Any(a => a < 0 || a > 32767))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(HistogramOnChargeWhenEnteringCharger), $"The range is positive and below {((short)0x7FFF)}");
                }
                _histogramOnChargeWhenEnteringCharger = value;
            }
        }

        public int[] HistogramOnChargeWhenExitingCharger
        {
            get { return _histogramOnChargeWhenExitingCharger; }
            set
            {
                if (value.Any(a => a < 0 || a > 32767))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(HistogramOnChargeWhenExitingCharger), $"The range is positive and below {((short)0x7FFF)}");
                }
                _histogramOnChargeWhenExitingCharger = value;
            }
        }

        /// <summary>
        /// Serves both the entering and exiting charge histograms; its 11 entries match their 11
        /// bins.
        /// </summary>
        public int[] HistogramOnChargeIntervals => new int[] { 0, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        public int NumberOfPowerDowns
        {
            get { return _numberOfPowerDowns; }
            set
            {
                // Example: 32767 is accepted and 32768 throws; the bound equals short.MaxValue,
                // which the message prints.
                if (value < 0 || value > 32767)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(NumberOfPowerDowns), $"The range is positive and below {((short)0x7FFF)}");
                }
                _numberOfPowerDowns = value;
            }
        }


        public int[] HistogramOnChargingTime
        {
            get { return _histogramOnChargingTime; }
            set
            {
                if (value.Any(a => a < 0 || a > 32767))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(HistogramOnChargingTime), $"The range is positive and below {((short)0x7FFF)}");
                }
                _histogramOnChargingTime = value;
            }
        }

        /// <summary>
        /// Ten entries, matching the 10 bins of HistogramOnChargingTime; unlike the other interval
        /// lists, it is typed double.
        /// </summary>
        public double[] HistogramOnChargingTimeIntervals => new double[] { 0, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 };

        public int[] HistogramOnIdleTimeInCharger
        {
            get { return _histogramOnIdleTimeInCharger; }
            set
            {
                if (value.Any(a => a < 0 || a > 32767))
                {
                    throw new System.ArgumentOutOfRangeException(nameof(HistogramOnIdleTimeInCharger), $"The range is positive and below {((short)0x7FFF)}");
                }
                _histogramOnIdleTimeInCharger = value;
            }
        }

        /// <summary>
        /// Eight entries, matching the 8 bins of HistogramOnIdleTimeInCharger.
        /// </summary>
        public int[] HistogramOnIdleTimeInChargerIntervals => new int[] { 0, 2, 2, 2, 2, 2, 2, 2 };


        public AdlPropertiesUpdate()
        {
            InitializeExtentProperties();
        }
        /// <summary>
        /// Initializer using other ADL properties as base.
        /// </summary>
        /// <param name="baseProperties"></param>
        public AdlPropertiesUpdate(ADLPropertiesBase baseProperties) : base(baseProperties)
        {
            // Runs before the copy, so a source of another type still leaves zero-filled
            // histograms of the default lengths.
            InitializeExtentProperties();

            if (!(baseProperties is AdlPropertiesUpdate properties)) return;
            
            this.UseTimeInPhoneStreaming = properties.UseTimeInPhoneStreaming;    
            // Histogram arrays are assigned by reference, so this object and the source share the
            // same arrays, and an element edited in one shows in the other. Each setter still
            // re-checks the elements.
            this.HistogramOnUseTimeFromFullChargeToLowBat = properties.HistogramOnUseTimeFromFullChargeToLowBat;
            this.TotalUseTimeInCharger = properties.TotalUseTimeInCharger;
            this.HistogramOnChargeWhenEnteringCharger = properties.HistogramOnChargeWhenEnteringCharger;
            this.HistogramOnChargeWhenExitingCharger = properties.HistogramOnChargeWhenExitingCharger;
            this.NumberOfPowerDowns = properties.NumberOfPowerDowns;
            this.HistogramOnChargingTime = properties.HistogramOnChargingTime;
            this.HistogramOnIdleTimeInCharger = properties.HistogramOnIdleTimeInCharger;
        }


        /// <summary>
        /// Private and called from both constructors; the lengths set here define the bin counts
        /// that the Intervals properties describe.
        /// </summary>
        private void InitializeExtentProperties()
        {
            HistogramOnUseTimeFromFullChargeToLowBat = new int[12];
            HistogramOnChargeWhenEnteringCharger = new int[11];
            HistogramOnChargeWhenExitingCharger = new int[11];
            HistogramOnChargingTime = new int[10];
            HistogramOnIdleTimeInCharger = new int[8];
        }
    }
}
