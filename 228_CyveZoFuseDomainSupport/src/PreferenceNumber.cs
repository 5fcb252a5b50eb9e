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
			// Both values are stored as long, so they are parsed and compared as long.
			return long.Parse(this.DefaultValue.ToString(), System.Globalization.CultureInfo.InvariantCulture) == long.Parse(this.Value.ToString(), System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
