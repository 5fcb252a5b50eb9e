/*
 * Boolean preference: exposes the base class's stored value and default as bool and reports
 * whether the two are equal.
 */
namespace CyveZo.Fuse.DomainSupport
{
	public class PreferenceBool : Preference
	{
		public bool Value
		{
			get { return (bool)this._Value; }
			set { this.SetValue(value); }

		}

		public new bool DefaultValue
		{
			get { return (bool)base.DefaultValue; }
			set { base.DefaultValue = value; }
		}

		public override bool IsDefaultSameAsValue()
		{
			return this.DefaultValue == this.Value;
		}
	}
}
