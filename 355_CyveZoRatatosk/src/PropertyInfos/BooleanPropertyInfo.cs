/*
 * Boolean property: parsing uses bool.Parse, which accepts only true or false in any letter case.
 * Conversion rejects null and otherwise relies on Convert.ToBoolean.
 */
using System;

namespace CyveZo.Ratatosk.PropertyInfos
{
	class BooleanPropertyInfo : FeaturePropertyInfo<bool>
	{
		/// <summary>
		/// Validates and coerces the given value
		/// </summary>
		protected override bool ValidateValue(bool value)
		{
			return value;
		}

		internal override bool TypedParse(string value)
		{
			return bool.Parse(value);
		}

		public override object ValidateAndConvertValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}
			return Convert.ToBoolean(value);
		}
	}
}
