namespace CyveZo.Fuse.DomainSupport
{
	using CyveZo.Fuse.Common;
	using System;
	public class PreferenceNumber : Preference
	{
		public long Value
		{
			get { return Convert.ToInt64(this._Value); }
			set { this.SetValue(value); }
		}

		public new long DefaultValue
		{
			get { return Convert.ToInt64(base.DefaultValue); }
			set { base.DefaultValue = value; }
		}

		public override bool IsDefaultSameAsValue()
		{
			// Parsing as int throws OverflowException once either value lies outside the int
			// range, even though both are stored as long.
			return int.Parse(this.DefaultValue.ToString(), System.Globalization.CultureInfo.InvariantCulture) == int.Parse(this.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
