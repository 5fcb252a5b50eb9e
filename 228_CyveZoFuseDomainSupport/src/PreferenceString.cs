/*
 * String preference: typed access to the base stored value and default, with a null-aware check of
 * whether they match.
 */
namespace CyveZo.Fuse.DomainSupport
{
	public class PreferenceString : Preference
	{
		public string Value
		{
			get { return this._Value as string; }
			set { this.SetValue(value); }
		}

		public new string DefaultValue
		{
			get { return (string)base.DefaultValue; }
			set { base.DefaultValue = value; }
		}

		public override bool IsDefaultSameAsValue()
		{
			// Null on both sides counts as matching; null on one side only does not.
			if (this.DefaultValue == null || this.Value == null)
			{
				if (this.DefaultValue == null && this.Value == null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}

			return this.DefaultValue == this.Value;
		}
	}
}
