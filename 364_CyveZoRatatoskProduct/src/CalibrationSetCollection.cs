/*
 * Builds one CalibrationSet for each key of a mapping, creating every property description through
 * CalibrationProperty.Create with that key's integer, and exposes the sets keyed by the mapping
 * key. CreateCalibration keeps the mapping and descriptions so Clone can rebuild new property
 * instances from them under another owner. The clone shares the mapping and description objects
 * with its source but none of the created properties. The internal collection holds the owning
 * Calibration, and SetValueInBlackboard forwards to its Update.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
	internal class InternalCalibrationSetCollection : Dictionary<object, CalibrationSet>
	{
		private Calibration Owner;
		public InternalCalibrationSetCollection(Calibration owner)
		{
			Owner = owner;
		}

		public void SetValueInBlackboard()
		{
			Owner.Update();
		}
	}

	public class CalibrationSetCollection : ReadOnlyDictionary<object, CalibrationSet>
	{
		/// <summary>
		/// Stored by CreateCalibration and copied by Clone; Clone leaves both unset when its source
		/// is null.
		/// </summary>
		private IDictionary<object, int> pmapping;
		private IEnumerable<InternalCalibrationProperty> pproperties;

		internal CalibrationSetCollection(InternalCalibrationSetCollection instance)
			: base(instance)
		{
		}

		internal static CalibrationSetCollection Clone(Calibration owner, CalibrationSetCollection clonedFrom)
		{
			var instance = new InternalCalibrationSetCollection(owner);

			if (clonedFrom != null)
			{
				foreach (var map in clonedFrom.pmapping)
				{
					var newSet = new InternalCalibrationSet();

					foreach (var property in clonedFrom.pproperties)
					{
						// Dictionary.Add throws if two descriptions produce the same Name.
						var prop = CalibrationProperty.Create(instance, property, map.Value);
						newSet.Add(prop.Name, prop);
					}

					instance.Add(map.Key, CalibrationSet.CreateCalibrationSet(newSet));
				}
			}

			var newCollection = new CalibrationSetCollection(instance);

			// With a null source the result is an empty collection with no stored mapping.
			if (clonedFrom != null)
			{
				newCollection.pmapping = clonedFrom.pmapping;
				newCollection.pproperties = clonedFrom.pproperties;
			}

			return newCollection;
		}

		internal static CalibrationSetCollection CreateCalibration(Calibration owner, IDictionary<object, int> mapping, IEnumerable<InternalCalibrationProperty> properties)
		{
			var instance = new InternalCalibrationSetCollection(owner);

			// Example: mapping {A:0, B:1} with two descriptions gives two sets of two properties
			// each, the A set built with 0 and the B set with 1.
			foreach (var map in mapping)
			{
				var originSet = new InternalCalibrationSet();

				foreach (var property in properties)
				{
					var prop = CalibrationProperty.Create(instance, property, map.Value);
					originSet.Add(prop.Name, prop);
				}

				instance.Add(map.Key, CalibrationSet.CreateCalibrationSet(originSet));
			}

			var result = new CalibrationSetCollection(instance);
			result.pmapping = mapping;
			result.pproperties = properties;

			return result;
		}
	}
}
