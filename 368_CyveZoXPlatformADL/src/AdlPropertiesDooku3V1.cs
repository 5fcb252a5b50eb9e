/*
 * Extends the accessory property set with charger and battery statistics, MiLink use times, a
 * group of Epson charger error counters, a version number and a platform tag. Setters check array
 * lengths and value ranges and throw on a breach; histogram counts are limited to 0..32767 and
 * error counters to 0..65535. Each histogram has a read-only Intervals array of the same length.
 * Both constructors first run InitializeExtentProperties, which gives every histogram a zeroed
 * array of the right length. The copy constructor then overwrites these values from a source of
 * this same type, and DeepClone goes through it.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.ADL.Serializer;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.XPlatform.ADL
{
	public class AdlPropertiesDooku3V1 : AdlPropertiesAccessory, Interface.IAdlPropertiesUpdate, Interface.IAdlPropertiesMagneticInduction, Interface.IAdlPropertiesEpsonCharger, Interface.IAdlPropertiesVersion
	{
		private int _version;

		private int[] _histogramOnUseTimeFromFullChargeToLowBat;

		/// <summary>
		/// Kept as a TimeSpan, but read and written in hours through TotalUseTimeInCharger.
		/// </summary>
		private TimeSpan _totalUseTimeInCharger;

		private int[] _histogramOnChargeWhenEnteringCharger;

		private int[] _histogramOnChargeWhenExitingCharger;

		private int _numberOfPowerDowns;

		private int[] _histogramOnChargingTime;

		private int[] _histogramOnIdleTimeInCharger;

		private int _useTimeMiLinkDown;

		private int _useTimeMiLinkUp;

		private int _halfHourError;

		private int _voltageCommonCollectorLowError;

		private int _tempLowError;

		private int _flashCycleError;

		private int _overVoltageError;

		private int _flashSystemError;

		private int _batteryError;

		private int _adError;

		private int _tempHighError;

		public int Version
		{
			get
			{
				return _version;
			}
			set
			{
				if (value < 0 || value > 32767)
				{
					throw new ArgumentOutOfRangeException($"The {"Version"} shall be in range of  0 to {short.MaxValue}");
				}
				_version = value;
			}
		}

		/// <summary>
		/// Not range checked; InitializeExtentProperties sets it to Dooku3, and the copy
		/// constructor resets it rather than copying it.
		/// </summary>
		public AlgoPackage Platform { get; set; }

		public int[] HistogramOnUseTimeFromFullChargeToLowBat
		{
			get
			{
				return _histogramOnUseTimeFromFullChargeToLowBat;
			}
			set
			{
				// Exactly 12 bins, matching the 12 entries of the intervals property below.
				if (value.Length != 12)
				{
					throw new ArgumentException($"The number of elements in {"HistogramOnUseTimeFromFullChargeToLowBat"} shall be {12}");
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException($"The element in {"HistogramOnUseTimeFromFullChargeToLowBat"} shall be in range of  0 to {short.MaxValue}");
				}
				_histogramOnUseTimeFromFullChargeToLowBat = value;
			}
		}

		/// <summary>
		/// Builds a new array on each read, so changing the returned array has no effect on later
		/// reads. The entries are 0, then 10, then 2 for each of the last ten bins.
		/// </summary>
		public int[] HistogramOnUseTimeFromFullChargeToLowBatIntervals => new int[12]
		{
			0, 10, 2, 2, 2, 2, 2, 2, 2, 2,
			2, 2
		};

		public double TotalUseTimeInCharger
		{
			get
			{
				return _totalUseTimeInCharger.TotalHours;
			}
			set
			{
				// TimeSpan.FromHours throws OverflowException for values beyond TimeSpan's range
				// and ArgumentException for NaN, before the range check below runs.
				TimeSpan timeSpan = TimeSpan.FromHours(value);
				// Negative hours give a TimeSpan below default(TimeSpan), which is zero, and
				// throw; the upper limit is DataLoggingConverter.MaximumTime.
				if (timeSpan < default(TimeSpan) || timeSpan > DataLoggingConverter.MaximumTime)
				{
					throw new ArgumentOutOfRangeException($"The time in {"TotalUseTimeInCharger"} shall be in range of  0 to {DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)}");
				}
				_totalUseTimeInCharger = timeSpan;
			}
		}

		public int[] HistogramOnChargeWhenEnteringCharger
		{
			get
			{
				return _histogramOnChargeWhenEnteringCharger;
			}
			set
			{
				if (value.Length != 11)
				{
					throw new ArgumentException($"The number of elements in {"HistogramOnChargeWhenEnteringCharger"} shall be {11}");
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException($"The element in {"HistogramOnChargeWhenEnteringCharger"} shall be in range of  0 to {short.MaxValue}");
				}
				_histogramOnChargeWhenEnteringCharger = value;
			}
		}

		public int[] HistogramOnChargeWhenExitingCharger
		{
			get
			{
				return _histogramOnChargeWhenExitingCharger;
			}
			set
			{
				if (value.Length != 11)
				{
					throw new ArgumentException($"The number of elements in {"HistogramOnChargeWhenExitingCharger"} shall be {11}");
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException($"The element in {"HistogramOnChargeWhenExitingCharger"} shall be in range of  0 to {short.MaxValue}");
				}
				_histogramOnChargeWhenExitingCharger = value;
			}
		}

		/// <summary>
		/// One list of 11 entries, 0 followed by ten 1s, serves both the entering and the exiting
		/// histograms.
		/// </summary>
		public int[] HistogramOnChargeIntervals => new int[11]
		{
			0, 1, 1, 1, 1, 1, 1, 1, 1, 1,
			1
		};

		public int NumberOfPowerDowns
		{
			get
			{
				return _numberOfPowerDowns;
			}
			set
			{
				if (value < 0 || value > 32767)
				{
					throw new ArgumentOutOfRangeException($"The element in {"NumberOfPowerDowns"} shall be in range of  0 to {short.MaxValue}");
				}
				_numberOfPowerDowns = value;
			}
		}

		public int[] HistogramOnChargingTime
		{
			get
			{
				return _histogramOnChargingTime;
			}
			set
			{
				if (value.Length != 10)
				{
					throw new ArgumentException($"The number of elements in {"HistogramOnChargingTime"} shall be {10}");
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException($"The element in {"HistogramOnChargingTime"} shall be in range of  0 to {short.MaxValue}");
				}
				_histogramOnChargingTime = value;
			}
		}

		/// <summary>
		/// Ten entries, 0 followed by nine 0.5 values, paired with the ten bins of
		/// HistogramOnChargingTime.
		/// </summary>
		public double[] HistogramOnChargingTimeIntervals => new double[10] { 0.0, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5, 0.5 };

		public int[] HistogramOnIdleTimeInCharger
		{
			get
			{
				return _histogramOnIdleTimeInCharger;
			}
			set
			{
				if (value.Length != 8)
				{
					throw new ArgumentException($"The number of elements in {"HistogramOnIdleTimeInCharger"} shall be {8}");
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException($"The element in {"HistogramOnIdleTimeInCharger"} shall be in range of  0 to {short.MaxValue}");
				}
				_histogramOnIdleTimeInCharger = value;
			}
		}

		/// <summary>
		/// Eight entries, 0 followed by seven 2s, paired with the eight bins of
		/// HistogramOnIdleTimeInCharger.
		/// </summary>
		public int[] HistogramOnIdleTimeInChargerIntervals => new int[8] { 0, 2, 2, 2, 2, 2, 2, 2 };

		public int UseTimeMiLinkDown
		{
			get
			{
				return _useTimeMiLinkDown;
			}
			set
			{
				// Only negatives are rejected here; this raw count is what the Hours property
				// below converts to and from.
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException($"The {"UseTimeMiLinkDown"} shall be in range of  0 to {short.MaxValue}");
				}
				_useTimeMiLinkDown = value;
			}
		}

		public double UseTimeMiLinkDownHours
		{
			get
			{
				// Converted from the stored raw count on every read; no hours value is kept.
				return DataLoggingConverter.TimeCoy2TimeHours(UseTimeMiLinkDown);
			}
			set
			{
				// Rejects hours whose TimeSpan exceeds MaximumTime. Negative hours are not
				// rejected here, but the converted count then goes through the UseTimeMiLinkDown
				// setter, which throws if the result is negative.
				if (TimeSpan.FromHours(value) > DataLoggingConverter.MaximumTime)
				{
					throw new ArgumentOutOfRangeException($"The {"UseTimeMiLinkDownHours"} shall be in range of  0 to {DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)}");
				}
				UseTimeMiLinkDown = DataLoggingConverter.TimeHours2TimeCoy(value);
			}
		}

		public int UseTimeMiLinkUp
		{
			get
			{
				return _useTimeMiLinkUp;
			}
			set
			{
				if (value < 0)
				{
					throw new ArgumentOutOfRangeException($"The {"UseTimeMiLinkUp"} shall be in range of  0 to {short.MaxValue}");
				}
				_useTimeMiLinkUp = value;
			}
		}

		public double UseTimeMiLinkUpHours
		{
			get
			{
				return DataLoggingConverter.TimeCoy2TimeHours(UseTimeMiLinkUp);
			}
			set
			{
				// Same checks and conversion as UseTimeMiLinkDownHours, but writes
				// UseTimeMiLinkUp.
				if (TimeSpan.FromHours(value) > DataLoggingConverter.MaximumTime)
				{
					throw new ArgumentOutOfRangeException($"The {"UseTimeMiLinkUpHours"} shall be in range of  0 to {DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)}");
				}
				UseTimeMiLinkUp = DataLoggingConverter.TimeHours2TimeCoy(value);
			}
		}

		public int EpsonChargerHalfHourError
		{
			get
			{
				return _halfHourError;
			}
			set
			{
				// Each error counter is checked by CheckArgument, whose limit is 65535 rather than
				// the 32767 used for histograms; the field changes only if the check passes.
				CheckArgument(value, "EpsonChargerHalfHourError");
				_halfHourError = value;
			}
		}

		public int EpsonChargerVoltageCommonCollectorLowError
		{
			get
			{
				return _voltageCommonCollectorLowError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerVoltageCommonCollectorLowError");
				_voltageCommonCollectorLowError = value;
			}
		}

		public int EpsonChargerTempLowError
		{
			get
			{
				return _tempLowError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerTempLowError");
				_tempLowError = value;
			}
		}

		public int EpsonChargerFlashCycleError
		{
			get
			{
				return _flashCycleError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerFlashCycleError");
				_flashCycleError = value;
			}
		}

		public int EpsonChargerOverVoltageError
		{
			get
			{
				return _overVoltageError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerOverVoltageError");
				_overVoltageError = value;
			}
		}

		public int EpsonChargerFlashSystemError
		{
			get
			{
				return _flashSystemError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerFlashSystemError");
				_flashSystemError = value;
			}
		}

		public int EpsonChargerBatteryError
		{
			get
			{
				return _batteryError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerBatteryError");
				_batteryError = value;
			}
		}

		public int EpsonChargerAdError
		{
			get
			{
				return _adError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerAdError");
				_adError = value;
			}
		}

		public int EpsonChargerTempHighError
		{
			get
			{
				return _tempHighError;
			}
			set
			{
				CheckArgument(value, "EpsonChargerTempHighError");
				_tempHighError = value;
			}
		}

		public AdlPropertiesDooku3V1()
		{
			InitializeExtentProperties();
		}

		public AdlPropertiesDooku3V1(ADLPropertiesBase baseProperties)
			: base(baseProperties)
		{
			// Runs before the copy, so the histograms hold zeroed arrays of the right lengths even
			// when the source is not an AdlPropertiesDooku3V1; Version and Platform are reset to 1
			// and Dooku3 rather than copied.
			InitializeExtentProperties();
			// Only a source of this type or a subclass supplies the extension fields; any other
			// ADLPropertiesBase leaves the counters and charger time at zero.
			AdlPropertiesDooku3V1 adlPropertiesDooku3V = baseProperties as AdlPropertiesDooku3V1;
			if (adlPropertiesDooku3V != null)
			{
				// Arrays are cloned because the setters store the reference they receive; without
				// Clone both instances would share the same histograms.
				HistogramOnUseTimeFromFullChargeToLowBat = (int[])adlPropertiesDooku3V.HistogramOnUseTimeFromFullChargeToLowBat.Clone();
				// Copied through the hours property, so the value goes back through
				// TimeSpan.FromHours and the range check runs again.
				TotalUseTimeInCharger = adlPropertiesDooku3V.TotalUseTimeInCharger;
				HistogramOnChargeWhenEnteringCharger = (int[])adlPropertiesDooku3V.HistogramOnChargeWhenEnteringCharger.Clone();
				HistogramOnChargeWhenExitingCharger = (int[])adlPropertiesDooku3V.HistogramOnChargeWhenExitingCharger.Clone();
				NumberOfPowerDowns = adlPropertiesDooku3V.NumberOfPowerDowns;
				HistogramOnChargingTime = (int[])adlPropertiesDooku3V.HistogramOnChargingTime.Clone();
				HistogramOnIdleTimeInCharger = (int[])adlPropertiesDooku3V.HistogramOnIdleTimeInCharger.Clone();
				// The raw MiLink counts are copied directly rather than through the Hours
				// properties, so no hours conversion takes place during the copy.
				UseTimeMiLinkUp = adlPropertiesDooku3V.UseTimeMiLinkUp;
				UseTimeMiLinkDown = adlPropertiesDooku3V.UseTimeMiLinkDown;
				EpsonChargerHalfHourError = adlPropertiesDooku3V.EpsonChargerHalfHourError;
				EpsonChargerVoltageCommonCollectorLowError = adlPropertiesDooku3V.EpsonChargerVoltageCommonCollectorLowError;
				EpsonChargerTempLowError = adlPropertiesDooku3V.EpsonChargerTempLowError;
				EpsonChargerFlashCycleError = adlPropertiesDooku3V.EpsonChargerFlashCycleError;
				EpsonChargerOverVoltageError = adlPropertiesDooku3V.EpsonChargerOverVoltageError;
				EpsonChargerFlashSystemError = adlPropertiesDooku3V.EpsonChargerFlashSystemError;
				EpsonChargerBatteryError = adlPropertiesDooku3V.EpsonChargerBatteryError;
				EpsonChargerAdError = adlPropertiesDooku3V.EpsonChargerAdError;
				EpsonChargerTempHighError = adlPropertiesDooku3V.EpsonChargerTempHighError;
			}
		}

		public override ADLPropertiesBase DeepClone()
		{
			// The copy constructor sees this as an AdlPropertiesDooku3V1, so the clone receives
			// the extension fields as well as whatever the base constructor copies.
			return new AdlPropertiesDooku3V1(this);
		}

		private void InitializeExtentProperties()
		{
			// Set through the setter, so the range check runs even here; 1 lies well inside
			// 0..32767.
			Version = 1;
			Platform = AlgoPackage.Dooku3;
			HistogramOnUseTimeFromFullChargeToLowBat = new int[12];
			HistogramOnChargeWhenEnteringCharger = new int[11];
			HistogramOnChargeWhenExitingCharger = new int[11];
			HistogramOnChargingTime = new int[10];
			HistogramOnIdleTimeInCharger = new int[8];
		}

		private static void CheckArgument(int value, string property)
		{
			// Accepts 0..65535, the unsigned 16-bit range; for example, 65535 passes while 65536
			// or -1 throws, and the message carries both the value and the property name.
			if (value < 0 || value > ushort.MaxValue)
			{
				throw new ArgumentOutOfRangeException($"The number {value} for the property {property} is overflowing");
			}
		}
	}
}
