/*
 * Describes one calibration property: name, type, optional values and limits, owning blackboard
 * component and validators for candidate values. CalibrationSetCollection passes these
 * descriptions to CalibrationProperty.Create to build one property per mapping entry.
 * CreateCalibrationProperty builds a description from a component and its
 * CalibrationItemAttribute.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.Product
{
	public class InternalCalibrationProperty
	{
		public string Name { get; private set; }

		public Type Type { get; private set; }

	    public Array Values { get; internal set; }

	    internal bool FromConfiguration { get; private set; }
	    internal object MaxValue { get; private set; }
	    internal object MinValue { get; private set; }
		internal BlackboardComponent Owner { get; set; }

	    internal readonly List<PropertyValidator> Validators = new List<PropertyValidator>();

	    protected InternalCalibrationProperty()
	    {
	    }

		internal InternalCalibrationProperty(string name, Type type)
			:this()
		{
			Name = name;
			Type = type;
		}

		/// <summary>
		/// Hashes by Name only; Equals is not overridden, so equality stays by reference.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		public override string ToString()
		{
			return Name;
		}

		internal static InternalCalibrationProperty CreateCalibrationProperty(BlackboardComponent blackboardComponent, CalibrationItemAttribute attribute)
		{
			// Name is the component's DisplayName, a dot and the attribute name, e.g. Amp and Gain
			// give Amp.Gain; the Values text is parsed into an array of attribute.Type.
			InternalCalibrationProperty property = new InternalCalibrationProperty
			{
				Name = blackboardComponent.DisplayName + "." + attribute.Name,
				Type = attribute.Type,
                FromConfiguration = attribute.FromConfiguration,
                Values = ArrayStringSerializer.FromString(attribute.Values, attribute.Type),
                MaxValue = attribute.MaxValue,
                MinValue = attribute.MinValue,
                Owner = blackboardComponent
			};

		    return property;
		}

        internal void AttachValidators(List<PropertyValidator> list)
        {
            // Appends, so validators from every call are kept.
            this.Validators.AddRange(list);
        }

        internal void ValidateValue(object value)
        {
            foreach (PropertyValidator validator in Validators)
            {
                // A validator needing extra properties runs only when SetExtraProperties with the
                // owner's blackboard returns true; validators run in list order, and an exception
                // from one stops the rest.
                if (!validator.HasExtraProperties || validator.SetExtraProperties(Owner.Blackboard))
                {
                    validator.Validate(value);
                }
            }
        }
	}
}
