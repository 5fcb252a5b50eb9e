/*
 * Exposes a name-keyed dictionary of calibration properties through the ReadOnlyDictionary base;
 * only code in this assembly can build one, from an InternalCalibrationSet, through
 * CreateCalibrationSet.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
	public class CalibrationSet : ReadOnlyDictionary<string, CalibrationProperty>
	{
		private CalibrationSet(IDictionary<string, CalibrationProperty> instance)
			: base(instance)
		{
		}

		internal static CalibrationSet CreateCalibrationSet(InternalCalibrationSet instance)
		{
			return new CalibrationSet(instance);
		}
	}

	internal class InternalCalibrationSet : Dictionary<string, CalibrationProperty>
	{
	}
}
