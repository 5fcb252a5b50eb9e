/*
 * Typed extension accessors that read and write named entries of a calibration's active set. Each
 * getter and setter uses a fixed property key and goes through the private GetValue and SetValue
 * helpers, which index a set by key and cast the stored value. The Calibration overloads forward
 * to ActiveSet, while the CalibrationSet overloads work on the set they are given. IsValid is the
 * check to make before any accessor reads ActiveSet.
 */
using System.Linq;

using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.HardwareExtensions;

// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace
namespace CyveZo.Algorithm.Dooku1
{
	public static class CalibrationExt
	{
		/// <summary>
		/// Returns false for null, for an empty calibration, or for an active set with no entries.
		/// The &amp;&amp; order keeps ActiveSet from being read when calibration is null or empty,
		/// so callers should check this before the Calibration accessors below, which use ActiveSet
		/// without checks.
		/// </summary>
		public static bool IsValid(this Calibration calibration)
		{
			return calibration != null && !calibration.IsEmpty && (calibration.ActiveSet.Count > 0);
		}

		#region Convenience Setters and Getters

		/// <summary>
		/// Reads through the private GetValue, so the entry must hold an int at runtime; any other
		/// runtime type makes the cast throw InvalidCastException.
		/// </summary>
		public static int MinimumAllOverGain(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<int>("DeviceSetup.MinimumAllOverGain");
		}

		/// <summary>
		/// Take keeps only the first number entries and ToArray returns a new array. With six
		/// stored values and number 4, the first four come back; a number above the length returns
		/// all of them, and zero or a negative number gives an empty array.
		/// </summary>
		public static double[] MaximumSoftGain(this Calibration calibration, int number)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<double[]>("DeviceSetup.MaximumSoftGain").Take(number).ToArray();
		}

		public static double[] MaximumMediumGain(this Calibration calibration, int number)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<double[]>("DeviceSetup.MaximumMediumGain").Take(number).ToArray();
		}

		public static double[] MaximumLoudGain(this Calibration calibration, int number)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<double[]>("DeviceSetup.MaximumLoudGain").Take(number).ToArray();
		}

		public static double[] MaximumAGCOKneePoints(this Calibration calibration, int number)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<double[]>("DeviceSetup.MaximumAGCOKneePoints").Take(number).ToArray();
		}

		public static int[] OutputCalibration(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<int[]>("DeviceSetup.OutputCalibration");
		}

		public static int[] SystemCalibration(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<int[]>("DeviceSetup.SystemCalibration");
		}

		/// <summary>
		/// The stored int is narrowed to byte before the enum cast. In an unchecked context only
		/// the low eight bits survive, so a stored 258 yields the same PowerLevel as 2.
		/// </summary>
		public static PowerLevel CalibrationReceiverPowerLevel(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return (PowerLevel)(byte)calibration.GetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel");
		}

		/// <summary>
		/// Same read as the Calibration overload, but against the given set rather than the active
		/// one.
		/// </summary>
		public static PowerLevel CalibrationReceiverPowerLevel(this CalibrationSet calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return (PowerLevel)(byte)calibration.GetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel");
		}

		public static ReceiverType CalibrationReceiverType(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return (ReceiverType)(byte)calibration.GetValue<int>("DeviceSetup.CalibrationReceiverType");
		}

		public static ReceiverType CalibrationReceiverType(this CalibrationSet calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return (ReceiverType)(byte)calibration.GetValue<int>("DeviceSetup.CalibrationReceiverType");
		}

		/// <summary>
		/// These setters write into the active set and discard the description string that SetValue
		/// returns.
		/// </summary>
		public static void MinimumAllOverGain(this Calibration calibration, int value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("DeviceSetup.MinimumAllOverGain", value);
		}

		public static void MaximumSoftGain(this Calibration calibration, double[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<double[]>("DeviceSetup.MaximumSoftGain", value);
		}

		public static void MaximumMediumGain(this Calibration calibration, double[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<double[]>("DeviceSetup.MaximumMediumGain", value);
		}

		public static void MaximumLoudGain(this Calibration calibration, double[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<double[]>("DeviceSetup.MaximumLoudGain", value);
		}

		public static void MaximumAGCOKneePoints(this Calibration calibration, double[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<double[]>("DeviceSetup.MaximumAGCOKneePoints", value);
		}

		public static void OutputCalibration(this Calibration calibration, int[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int[]>("DeviceSetup.OutputCalibration", value);
		}

		public static void SystemCalibration(this Calibration calibration, int[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int[]>("DeviceSetup.SystemCalibration", value);
		}


		public static int DbSplCalibration(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<int>("Afxdfs.DBSPLCalibration");
		}

		public static void DbSplCalibration(this Calibration calibration, int value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("Afxdfs.DBSPLCalibration", value);
		}

		public static int[] MaxAllowableCalibration(this Calibration calibration)
		{
			// ReSharper disable once StringLiteralTypo
			return calibration.GetValue<int[]>("Afxdfs.MaxAllowableCalibration");
		}

		public static void MaxAllowableCalibration(this Calibration calibration, int[] value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int[]>("Afxdfs.MaxAllowableCalibration", value);
		}

		/// <summary>
		/// Stores the enum as its int value, so the CalibrationReceiverType getter can read it back
		/// as int and narrow it to byte.
		/// </summary>
		public static void CalibrationReceiverType(this Calibration calibration, ReceiverType value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("DeviceSetup.CalibrationReceiverType", (int)value);
		}

		public static void CalibrationReceiverType(this CalibrationSet calibration, ReceiverType value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("DeviceSetup.CalibrationReceiverType", (int)value);
		}

		public static void CalibrationReceiverPowerLevel(this CalibrationSet calibration, PowerLevel value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel", (int)value);
		}

		public static void CalibrationReceiverPowerLevel(this Calibration calibration, PowerLevel value)
		{
			// ReSharper disable once StringLiteralTypo
			calibration.SetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel", (int)value);
		}

		/// <summary>
		/// Only this setter passes back SetValue's description; for example, value 5 gives
		/// Calibration: TinnitusSoundGenerator.NoiseLevelOffset = 5.
		/// </summary>
		public static string TinnitusNoiseLevelOffset(this Calibration calibration, short value)
		{
			return calibration.SetValue<short>("TinnitusSoundGenerator.NoiseLevelOffset", value);
		}

		/// <summary>
		/// Read as short, unlike the int-typed keys, so this entry must hold a short at runtime or
		/// the cast throws.
		/// </summary>
		public static short TinnitusNoiseLevelOffset(this Calibration calibration)
		{
			return calibration.GetValue<short>("TinnitusSoundGenerator.NoiseLevelOffset");
		}

		#endregion

		#region Helpers

		static T GetValue<T>(this Calibration calibration, string prop)
		{
			// Every Calibration read resolves against ActiveSet through the CalibrationSet
			// overload.
			return GetValue<T>(calibration.ActiveSet, prop);
		}

		static T GetValue<T>(this CalibrationSet activeSet, string prop)
		{
			// Indexes the set by key and casts Value to T at runtime. A type mismatch throws
			// InvalidCastException, and no numeric conversion is attempted.
			return (T)activeSet[prop].Value;
		}

		static string SetValue<T>(this Calibration calibration, string prop, T value)
		{
			// Writes go to the active set only.
			SetValue(calibration.ActiveSet, prop, value);
			return $"Calibration: {prop} = {value}";
		}

		static string SetValue<T>(this CalibrationSet calibration, string prop, T value)
		{
			calibration[prop].Value = value;
			// The message embeds value through its ToString, so for the array setters it shows the
			// type name, such as System.Double[], rather than the elements.
			return $"Calibration: {prop} = {value}";
		}

		#endregion
	}
}
