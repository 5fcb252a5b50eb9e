/*
 * Holds one set of logged usage statistics (use times, counters, histograms and mean volume
 * levels) behind setters that check array shapes and value ranges and throw on any breach. Both
 * constructors write through those setters, so the defaults and copies are checked the same way as
 * outside writes. The default constructor fills each property with zeros of the required shape.
 * The copy constructor then replaces those zeros with clones of another instance's values. Time
 * bounds come from DataLoggingConverter, and the bounds of the volume histogram come from
 * FromDspDecibel.
 */
using System;
using System.Linq;
using CyveZo.XPlatform.ADL.Interface;
using CyveZo.XPlatform.ADL.Serializer;

namespace CyveZo.XPlatform.ADL
{
	public class AdlPropertiesBasic : IAdlPropertiesPalpatine6
	{
		private double _totalUseTime;

		private double[] _useTimePerPreset;

		private int[] _histogramOnTime;

		private int _numberOfDeviceBoots;

		private int _numberOfPresetSwitches;

		private double[] _histogramOnInputPowerPreset1;

		private double[,] _histogramOnClassifiedEnvironmentPerPreset;

		private double[] _histogramOnMeanVolumeControlLevelPreset1;

		private double[] _meanVolumeControlLevelPerPreset;

		private double[] _meanVolumeControlLevelPerEnvironmentPreset1;

		private double[] _bass3StateHistogram;

		private double[] _satisfyProgressPercentage;

		public double TotalUseTime
		{
			get
			{
				return _totalUseTime;
			}
			set
			{
				if (value < 0.0 || value > DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours))
				{
					throw new ArgumentOutOfRangeException("TotalUseTime", value, string.Format("The {0} shall be between 0 and {1}", "TotalUseTime", DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)));
				}
				_totalUseTime = value;
			}
		}

		public double[] UseTimePerPreset
		{
			get
			{
				return _useTimePerPreset;
			}
			set
			{
				// The setter stores the array it is given, not a copy, so the length and range
				// checks happen only here; a null array throws NullReferenceException at Length
				// before any range check.
				if (value.Length != 8)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "UseTimePerPreset", 8));
				}
				// Each of the eight elements is an hour value with the same upper bound as
				// TotalUseTime.
				if (value.Any((double element) => element < 0.0 || element > DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)))
				{
					throw new ArgumentOutOfRangeException("UseTimePerPreset", value, string.Format("The element in {0} shall be in range of  0 to {1}", "UseTimePerPreset", short.MaxValue));
				}
				_useTimePerPreset = value;
			}
		}

		public int[] HistogramOnTime
		{
			get
			{
				return _histogramOnTime;
			}
			set
			{
				// Six bins of integer counts, each limited to 0..32767, the positive range of a
				// 16-bit signed value.
				if (value.Length != 6)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "HistogramOnTime", 6));
				}
				if (value.Any((int element) => element < 0 || element > 32767))
				{
					throw new ArgumentOutOfRangeException("HistogramOnTime", value, string.Format("The element in {0} shall be in range of  0 to {1}", "HistogramOnTime", short.MaxValue));
				}
				_histogramOnTime = value;
			}
		}

		public int NumberOfDeviceBoots
		{
			get
			{
				return _numberOfDeviceBoots;
			}
			set
			{
				if (value < 0 || value > 32767)
				{
					throw new ArgumentOutOfRangeException("NumberOfDeviceBoots", value, string.Format("The {0} shall be in range of  0 to {1}", "NumberOfDeviceBoots", short.MaxValue));
				}
				_numberOfDeviceBoots = value;
			}
		}

		public int NumberOfPresetSwitches
		{
			get
			{
				return _numberOfPresetSwitches;
			}
			set
			{
				if (value < 0 || value > 32767)
				{
					throw new ArgumentOutOfRangeException("NumberOfPresetSwitches", value, string.Format("The {0} shall be in range of  0 to {1}", "NumberOfPresetSwitches", short.MaxValue));
				}
				_numberOfPresetSwitches = value;
			}
		}

		public double[] HistogramOnInputPowerPreset1
		{
			get
			{
				return _histogramOnInputPowerPreset1;
			}
			set
			{
				if (value.Length != 7)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "HistogramOnInputPowerPreset1", 7));
				}
				// Although this is a histogram, each of the seven elements is checked against the
				// hour bound used for TotalUseTime, not against an integer limit.
				if (value.Any((double element) => element < 0.0 || element > DataLoggingConverter.Round3(DataLoggingConverter.MaximumTime.TotalHours)))
				{
					throw new ArgumentOutOfRangeException("HistogramOnInputPowerPreset1", value, string.Format("The element in {0} shall be in range of  0 to {1}", "HistogramOnInputPowerPreset1", short.MaxValue));
				}
				_histogramOnInputPowerPreset1 = value;
			}
		}

		public double[,] HistogramOnClassifiedEnvironmentPerPreset
		{
			get
			{
				return _histogramOnClassifiedEnvironmentPerPreset;
			}
			set
			{
				// The shape is fixed at 4 rows by 7 columns; GetLength(0) counts rows and
				// GetLength(1) counts columns, so a 7 by 4 array fails this first check.
				if (value.GetLength(0) != 4)
				{
					throw new ArgumentException(string.Format("The {0} shall have {1} rows programs", "HistogramOnClassifiedEnvironmentPerPreset", 4));
				}
				if (value.GetLength(1) != 7)
				{
					throw new ArgumentException(string.Format("The {0} shall have {1} columns environment", "HistogramOnClassifiedEnvironmentPerPreset", 7));
				}
				// Scans every cell and throws on the first one outside 0..82800; the field keeps
				// its old array when any cell fails.
				for (int i = 0; i < value.GetLength(0); i++)
				{
					for (int j = 0; j < value.GetLength(1); j++)
					{
						double num = value[i, j];
						if (num < 0.0 || num > 82800.0)
						{
							throw new ArgumentOutOfRangeException("HistogramOnClassifiedEnvironmentPerPreset", value, "The element in HistogramOnClassifiedEnvironmentPerPreset shall be in range of  0 to 82800");
						}
					}
				}
				_histogramOnClassifiedEnvironmentPerPreset = value;
			}
		}

		public double[] HistogramOnMeanVolumeControlLevelPreset1
		{
			get
			{
				return _histogramOnMeanVolumeControlLevelPreset1;
			}
			set
			{
				if (value.Length != 24)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "HistogramOnMeanVolumeControlLevelPreset1", 24));
				}
				// FromDspDecibel gives the bounds -768 and 767, so each of the 24 elements must
				// lie in -768..767; both bounds are recomputed for every element tested.
				if (value.Any((double element) => element < FromDspDecibel(-32768) || element > FromDspDecibel(32767)))
				{
					throw new ArgumentOutOfRangeException("HistogramOnMeanVolumeControlLevelPreset1", value, string.Format("The element in {0} shall be in range of {1} to {2}", "HistogramOnMeanVolumeControlLevelPreset1", FromDspDecibel(-32768), FromDspDecibel(32767)));
				}
				_histogramOnMeanVolumeControlLevelPreset1 = value;
			}
		}

		public double[] MeanVolumeControlLevelPerPreset
		{
			get
			{
				return _meanVolumeControlLevelPerPreset;
			}
			set
			{
				if (value.Length != 8)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "MeanVolumeControlLevelPerPreset", 8));
				}
				// Each of the eight per-preset means must lie in -18..18 inclusive.
				if (value.Any((double element) => element < -18.0 || element > 18.0))
				{
					throw new ArgumentOutOfRangeException("MeanVolumeControlLevelPerPreset", value, "The element in MeanVolumeControlLevelPerPreset shall be in range of -18 to 18");
				}
				_meanVolumeControlLevelPerPreset = value;
			}
		}

		public double[] MeanVolumeControlLevelPerEnvironmentPreset1
		{
			get
			{
				return _meanVolumeControlLevelPerEnvironmentPreset1;
			}
			set
			{
				if (value.Length != 7)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "MeanVolumeControlLevelPerEnvironmentPreset1", 7));
				}
				if (value.Any((double element) => element < -18.0 || element > 18.0))
				{
					throw new ArgumentOutOfRangeException("MeanVolumeControlLevelPerEnvironmentPreset1", value, "The element in MeanVolumeControlLevelPerEnvironmentPreset1 shall be in range of -18 to 18");
				}
				_meanVolumeControlLevelPerEnvironmentPreset1 = value;
			}
		}

		public double[] Bass3StateHistogram
		{
			get
			{
				return _bass3StateHistogram;
			}
			set
			{
				// Unlike the other arrays, no length is enforced here, so an empty array passes.
				// Only each element's range is checked: from 0 up to the hour value that
				// TimeCoy2TimeHours gives for int.MaxValue.
				if (value.Any((double a) => a < 0.0 || a > DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue)))
				{
					throw new ArgumentOutOfRangeException("Bass3StateHistogram", string.Format("Shall be in range of 0 to {0}", DataLoggingConverter.TimeCoy2TimeHours(int.MaxValue)));
				}
				_bass3StateHistogram = value;
			}
		}

		public double[] SatisfyProgressPercentage
		{
			get
			{
				return _satisfyProgressPercentage;
			}
			set
			{
				if (value.Length != 2)
				{
					throw new ArgumentException(string.Format("The number of elements in {0} shall be {1}", "SatisfyProgressPercentage", 2));
				}
				// Both elements must be fractions in 0..1, so a value of 50 meaning half would
				// throw.
				if (value.Any((double element) => element < 0.0 || element > 1.0))
				{
					throw new ArgumentOutOfRangeException("SatisfyProgressPercentage", value, "The element in SatisfyProgressPercentage shall be in range of 0 to 1");
				}
				_satisfyProgressPercentage = value;
			}
		}

		/// <summary>
		/// Assigns through the setters so the defaults pass the same checks as outside writes;
		/// zeros lie inside every range above, including -768..767 and -18..18. Bass3StateHistogram
		/// gets four elements here only because this line chooses four, since its setter takes any
		/// length.
		/// </summary>
		public AdlPropertiesBasic()
		{
			TotalUseTime = 0.0;
			UseTimePerPreset = new double[8];
			HistogramOnTime = new int[6];
			NumberOfDeviceBoots = 0;
			NumberOfPresetSwitches = 0;
			HistogramOnInputPowerPreset1 = new double[7];
			HistogramOnClassifiedEnvironmentPerPreset = new double[4, 7];
			HistogramOnMeanVolumeControlLevelPreset1 = new double[24];
			MeanVolumeControlLevelPerPreset = new double[8];
			MeanVolumeControlLevelPerEnvironmentPreset1 = new double[7];
			Bass3StateHistogram = new double[4];
			SatisfyProgressPercentage = new double[2];
		}

		/// <summary>
		/// Calls this() first, then overwrites every property. Arrays are cloned because the
		/// setters keep the reference they are given; without Clone the two instances would share
		/// and change the same histograms. Cloning an int or double array copies its values, and
		/// the 2-D clone keeps its 4 by 7 shape. A null copyFrom throws NullReferenceException at
		/// the first read.
		/// </summary>
		public AdlPropertiesBasic(AdlPropertiesBasic copyFrom)
			: this()
		{
			TotalUseTime = copyFrom.TotalUseTime;
			UseTimePerPreset = (double[])copyFrom.UseTimePerPreset.Clone();
			HistogramOnTime = (int[])copyFrom.HistogramOnTime.Clone();
			NumberOfDeviceBoots = copyFrom.NumberOfDeviceBoots;
			NumberOfPresetSwitches = copyFrom.NumberOfPresetSwitches;
			HistogramOnInputPowerPreset1 = (double[])copyFrom.HistogramOnInputPowerPreset1.Clone();
			HistogramOnClassifiedEnvironmentPerPreset = (double[,])copyFrom.HistogramOnClassifiedEnvironmentPerPreset.Clone();
			HistogramOnMeanVolumeControlLevelPreset1 = (double[])copyFrom.HistogramOnMeanVolumeControlLevelPreset1.Clone();
			MeanVolumeControlLevelPerPreset = (double[])copyFrom.MeanVolumeControlLevelPerPreset.Clone();
			MeanVolumeControlLevelPerEnvironmentPreset1 = (double[])copyFrom.MeanVolumeControlLevelPerEnvironmentPreset1.Clone();
			Bass3StateHistogram = (double[])copyFrom.Bass3StateHistogram.Clone();
			SatisfyProgressPercentage = (double[])copyFrom.SatisfyProgressPercentage.Clone();
		}

		/// <summary>
		/// Divides the raw 16-bit value by 128, multiplies by 3 and floors the result. For -32768:
		/// -32768/128 = -256, times 3 = -768. For 32767: 255.9921875 times 3 = 767.9765625, floored
		/// to 767. Floor rounds toward negative infinity, so -1 becomes -1 rather than 0.
		/// </summary>
		private static double FromDspDecibel(int value)
		{
			return Math.Floor((double)value / 128.0 * 3.0);
		}
	}
}
