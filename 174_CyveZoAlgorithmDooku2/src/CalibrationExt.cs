/*
 * Reads and writes named calibration values on the active CalibrationSet of a Calibration. The
 * Calibration and CalibrationSet overloads all end in the private GetValue and SetValue helpers at
 * the bottom. Each public accessor pairs a fixed dotted key with a type, and the getter casts the
 * stored object back to that type. A value stored as another type therefore throws
 * InvalidCastException on read. The receiver type and power level enums are stored as int and cast
 * back on read. Call IsValid first: every Calibration accessor dereferences ActiveSet, which
 * throws NullReferenceException on a null calibration.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Algorithm.Dooku2
{
	public static class CalibrationExt
	{
		/// <summary>
		/// Reads the entry stored under "Calibrations" in the blackboard properties.
		/// CalibrationSetup carries the same name in its CalibrationPropertyName attribute.
		/// </summary>
		public static Calibration GetCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties)
		{
			return blackboardProperties.GetValue<Calibration>("Calibrations");
		}

		public static bool IsValid(this Calibration calibration)
		{
			// Evaluates left to right and stops early, so a null calibration returns false before
			// IsEmpty or ActiveSet is touched. An active set with zero entries also counts as
			// invalid.
			return calibration != null && !calibration.IsEmpty && calibration.ActiveSet.Count > 0;
		}

		public static int MinimumAllOverGain(this Calibration calibration)
		{
			return calibration.GetValue<int>("DeviceSetup.MinimumAllOverGain");
		}

		public static double[] MaximumSoftGain(this Calibration calibration)
		{
			return calibration.GetValue<double[]>("DeviceSetup.MaximumSoftGain");
		}

		public static double[] MaximumMediumGain(this Calibration calibration)
		{
			return calibration.GetValue<double[]>("DeviceSetup.MaximumMediumGain");
		}

		public static double[] MaximumLoudGain(this Calibration calibration)
		{
			return calibration.GetValue<double[]>("DeviceSetup.MaximumLoudGain");
		}

		public static double[] MaximumAGCOKneePoints(this Calibration calibration)
		{
			return calibration.GetValue<double[]>("DeviceSetup.MaximumAGCOKneePoints");
		}

		public static int[] OutputCalibration(this Calibration calibration)
		{
			return calibration.GetValue<int[]>("DeviceSetup.OutputCalibration");
		}

		public static int[] SystemCalibration(this Calibration calibration)
		{
			return calibration.GetValue<int[]>("DeviceSetup.SystemCalibration");
		}

        public static int[] ActiveVentOffset(this Calibration calibration)
        {
            return calibration.GetValue<int[]>("DeviceSetup.ActiveVentOffset");
        }

        public static PowerLevel CalibrationReceiverPowerLevel(this Calibration calibration)
		{
			// The stored int is cast to PowerLevel with no check that it names a defined member,
			// so an unknown number such as 99 comes back as (PowerLevel)99.
			return (PowerLevel) calibration.GetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel");
		}


		/// <summary>
		/// Uses the same key as the Calibration overload but reads straight from the given set
		/// rather than from ActiveSet. It can therefore read a set that is not the active one.
		/// </summary>
		public static PowerLevel CalibrationReceiverPowerLevel(this CalibrationSet calibration)
		{
			return (PowerLevel) calibration.GetValue<int>("DeviceSetup.CalibrationReceiverPowerLevel");
		}

		public static ReceiverType CalibrationReceiverType(this Calibration calibration)
		{
			return (ReceiverType) calibration.GetValue<int>("DeviceSetup.CalibrationReceiverType");
		}

		public static ReceiverType CalibrationReceiverType(this CalibrationSet calibration)
		{
			return (ReceiverType) calibration.GetValue<int>("DeviceSetup.CalibrationReceiverType");
		}

        public static void MinimumAllOverGain(this Calibration calibration, int value)
		{
			calibration.SetValue("DeviceSetup.MinimumAllOverGain", value);
		}

		public static void MaximumSoftGain(this Calibration calibration, double[] value)
		{
			calibration.SetValue("DeviceSetup.MaximumSoftGain", value);
		}

		public static void MaximumMediumGain(this Calibration calibration, double[] value)
		{
			calibration.SetValue("DeviceSetup.MaximumMediumGain", value);
		}

		public static void MaximumLoudGain(this Calibration calibration, double[] value)
		{
			calibration.SetValue("DeviceSetup.MaximumLoudGain", value);
		}

		public static void MaximumAGCOKneePoints(this Calibration calibration, double[] value)
		{
			calibration.SetValue("DeviceSetup.MaximumAGCOKneePoints", value);
		}

		public static void OutputCalibration(this Calibration calibration, int[] value)
		{
			calibration.SetValue("DeviceSetup.OutputCalibration", value);
		}

		public static void SystemCalibration(this Calibration calibration, int[] value)
		{
			calibration.SetValue("DeviceSetup.SystemCalibration", value);
		}

        public static void ActiveVentOffset(this Calibration calibration, int[] value)
        {
            calibration.SetValue("DeviceSetup.ActiveVentOffset", value);
        }

        public static int DbSplCalibration(this Calibration calibration)
		{
			return calibration.GetValue<int>("Afxdfs.DBSPLCalibration");
		}

		public static void DbSplCalibration(this Calibration calibration, int value)
		{
			calibration.SetValue("Afxdfs.DBSPLCalibration", value);
		}

		public static int[] MaxAllowableCalibration(this Calibration calibration)
		{
			return calibration.GetValue<int[]>("Afxdfs.MaxAllowableCalibration");
		}

		public static void MaxAllowableCalibration(this Calibration calibration, int[] value)
		{
			calibration.SetValue("Afxdfs.MaxAllowableCalibration", value);
		}

		/// <summary>
		/// The key here is ToneCalibrationOffset, without "Pure", so search by the key string. Both
		/// InSitu offsets have getters only in this class.
		/// </summary>
		public static int[] InSituPureToneCalibrationOffset(this Calibration calibration)
		{
			return calibration.GetValue<int[]>("InSitu.ToneCalibrationOffset");
		}

		public static int[] InSituWarbleToneCalibrationOffset(this Calibration calibration)
		{
			return calibration.GetValue<int[]>("InSitu.WarbleToneCalibrationOffset");
		}

		/// <summary>
		/// Stores the enum as int so that the stored type matches the GetValue&lt;int&gt; read in
		/// the getter.
		/// </summary>
		public static void CalibrationReceiverType(this Calibration calibration, ReceiverType value)
		{
			calibration.SetValue("DeviceSetup.CalibrationReceiverType", (int)value);
		}
		public static void CalibrationReceiverType(this CalibrationSet calibration, ReceiverType value)
		{
			calibration.SetValue("DeviceSetup.CalibrationReceiverType", (int)value);
		}
		public static void CalibrationReceiverPowerLevel(this CalibrationSet calibration, PowerLevel value)
		{
			calibration.SetValue("DeviceSetup.CalibrationReceiverPowerLevel", (int)value);
		}
		public static void CalibrationReceiverPowerLevel(this Calibration calibration, PowerLevel value)
		{
			calibration.SetValue("DeviceSetup.CalibrationReceiverPowerLevel", (int)value);
		}

		private static T GetValue<T>(this Calibration calibration, string prop)
		{
			// Calls the CalibrationSet overload explicitly, which makes every Calibration getter
			// read from ActiveSet.
			return GetValue<T>(calibration.ActiveSet, prop);
		}

		private static T GetValue<T>(this CalibrationSet activeSet, string prop)
		{
			// This is an unboxing cast, so T must match the runtime type of the stored value
			// exactly. Reading an int entry as double throws InvalidCastException instead of
			// converting it.
			return (T)activeSet[prop].Value;
		}

		private static void SetValue<T>(this Calibration calibration, string prop, T value)
		{
			calibration.ActiveSet.SetValue(prop, value);
		}

		private static void SetValue<T>(this CalibrationSet calibration, string prop, T value)
		{
			// Overwrites the entry's Value in place. A value-type T is boxed here, and the
			// matching getter unboxes it.
			calibration[prop].Value = value;
		}
	}
}
