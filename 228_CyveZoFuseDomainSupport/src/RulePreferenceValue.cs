/*
 * Fitting-rule choice for a preference, carrying curve offsets and target coefficients; it flags
 * pediatric rules, treats IDs that do not name FittingRuleTypes members as custom, and can be
 * cloned.
 */
namespace CyveZo.Fuse.DomainSupport
{
	using CyveZo.Fuse.Common;
	using CyveZo.Fuse.Support;
	using System;

	public class RulePreferenceValue : PreferenceValue, ICloneable
	{
		public bool IsDirty { get; set; }
		public FittingRuleTypes Type { get; set; }
		public CurveCollection Offsets { get; set; }
		public double SoftTargetCoefficient { get; set; }
		public double LoudTargetCoefficient { get; set; }
		public bool IsPediatricFitSupported 
		{ 
			get 
			{ 
				return Type == FittingRuleTypes.DSLV5_Pediatric || Type == FittingRuleTypes.NAL_NL2_Pediatric;
			} 
		}

		public bool IsCustom
		{
			get
			{
				// Returns true if ID is not a FittingRuleTypes name, or is a numeric ID that
				// maps to no named member.
				FittingRuleTypes parsedType;
				return !Enum.TryParse(ID, out parsedType) || !Enum.IsDefined(typeof(FittingRuleTypes), parsedType);
			}
		}

		public RulePreferenceValue() { }

		public RulePreferenceValue(SourcePreference source)
			: base(source)
		{

		}

		/// <summary>
		/// Starts from Utils.CloneInstance, then sets ID and Source to this object's values and
		/// gives Name and Description their own copies through Utils.Clone.
		/// </summary>
		public object Clone()
		{
			RulePreferenceValue rulePreference = Utils.CloneInstance(this) as RulePreferenceValue;
			rulePreference.ID = this.ID;
			rulePreference.Source = this.Source;
			rulePreference.Name = Utils.Clone(this.Name) as ObjectName;
			rulePreference.Description = Utils.Clone(this.Description) as ObjectName;

			return rulePreference;
		}
	}
}
