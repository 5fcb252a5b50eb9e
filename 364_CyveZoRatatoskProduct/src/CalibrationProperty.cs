using System;

namespace CyveZo.Ratatosk.Product
{
	/// <summary>
	/// One calibration value of one calibration set: the value the set's index picks from the property's defaults,
	/// checked by the property's validators when it is set.
	/// </summary>
	public class CalibrationProperty
	{
		private readonly InternalCalibrationSetCollection owner;
		private readonly InternalCalibrationProperty property;
		private object value;

		private CalibrationProperty(InternalCalibrationSetCollection owner, InternalCalibrationProperty property, object value)
		{
			this.owner = owner;
			this.property = property;
			this.value = value;
		}

		public string Name => property.Name;

		public Type Type => property.Type;

		public object Value
		{
			get => value;
			set
			{
				property.ValidateValue(value);
				this.value = value;
				owner.SetValueInBlackboard();
			}
		}

		public override string ToString()
		{
			return Name;
		}

		internal static CalibrationProperty Create(InternalCalibrationSetCollection owner, InternalCalibrationProperty property, int index)
		{
			var values = property.Values;
			return new CalibrationProperty(owner, property, values != null && index < values.Length ? values.GetValue(index) : null);
		}
	}
}
