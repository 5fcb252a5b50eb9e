/*
 * Blackboard property that holds a value of any type T and converts it to and from text through an
 * injected serializer. Setting Value checks and validates the value, stores it, notifies others,
 * raises a change event and, unless told not to, marks the property dirty on its blackboard; a
 * cycle error there is rethrown with the property name. The serialized text is cached and cleared
 * on each SetValue, so ToString and the text-based Equals reuse it until the value changes.
 */
using System;
using System.Diagnostics;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
	public class CustomProperty<T> : BlackboardProperty
	{
		private T value;
        private string _cachedSerializedValue;

		internal IStringSerializer<T> Serializer { get; } 

		internal override bool IsCustom
		{
			get
			{
				return true;
			}
		}

		public override object Value
		{
			get
			{
			    return this.value;
			}

			set
			{
                Logger?.Trace($"{nameof(CustomProperty<T>)}.{nameof(Value)} {ToShortString()}: value: {value}");
			    this.SetValue(value);
                this.RaiseChangeEvent();

			    try
			    {
                    if (!this.ShouldValueSetterNotUpdateFully)
                    {
                        // Rewrapping attaches this property's Name to the cycle error and keeps
                        // the original as inner exception.
                        this.Blackboard?.SetDirty(this);
                    }
                }
                catch (GraphCycleException e)
                {
                    throw new GraphCycleException(e, Properties.Resources.DetectedCycleOnUpdate, Name);
                }
			}
		}

		public override object DefaultValue
		{
			get
			{
				return base.DefaultValue;
			}
			internal set
			{
                // Text is parsed by the serializer, so a default given as a string becomes a T;
                // any other object is stored unchanged.
                if (value is string)
                {
                    base.DefaultValue = Serializer.FromString((string)value);
                }
                else
                {
                    base.DefaultValue = value;
                }
			}
		}

		internal CustomProperty(string name, IStringSerializer<T> serializer)
			: base(name, typeof(T))
		{
			this.Serializer = serializer;
			// Activator.CreateInstance<T> needs a public parameterless constructor; the new
			// instance becomes the default, and the value is then reread from DefaultValue.
			value = Activator.CreateInstance<T>();
			this.DefaultValue = this.value;
			value = (T)DefaultValue;
		}

	    public override void SetFromString(string value)
	    {
			Value = this.Serializer.FromString(value);
	    }

		internal override void SetValue(object valueToSet)
		{
			// Null skips the type check; any other value must be assignable to Type, which the
			// constructor sets from typeof(T).
			if (valueToSet != null && !Type.IsAssignableFrom(valueToSet.GetType()))
			{
				throw new ArgumentException(string.Format(Resources.InvalidTypeForProperty, Name, Type.Name));
			}
			ValidateValue(valueToSet);
            // Cleared before storing so the next ToString serializes the new value.
            _cachedSerializedValue = null;
			value = (T)valueToSet;
			this.AlertOthers();
		}

		public override bool Equals(object obj)
		{
		    if (obj == null)
		    {
                return value == null;
		    }

		    var p2 = obj as CustomProperty<T>;
		    if (p2 != null)
		    {
		        // Another CustomProperty<T> is compared by recursing with its raw value, which
		        // then takes the value-based path below.
		        return Equals(p2.value);
		    }

		    if (value == null)
		    {
		        return false;
		    }

		    // Only an object whose runtime type is exactly T can match; a subclass of T returns
		    // false.
		    if (typeof(T) != obj.GetType())
		    {
		        return false;
		    }
            
		    if (UseEqualForComparison)
		    {
				return obj.Equals(value);
			}

		    // Falls back to text: two distinct objects whose serialized forms are equal count as
		    // equal.
		    return ToString() == Serializer.ToString((T)obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
	    {
	        return _cachedSerializedValue ?? (_cachedSerializedValue = Serializer.ToString(value));
	    }
	}
}
