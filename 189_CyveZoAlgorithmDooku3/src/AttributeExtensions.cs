/*
 * Reads metadata from the PropertyAttribute instances on a type, inherited ones included, and uses
 * the first one whose Name equals the requested property name. The default, maximum and minimum
 * lookups cast the stored value to TValue, unless the attribute names a custom serializer; in that
 * case the stored string is deserialized through that serializer. The default lookup also sends
 * array types through ValueSerializer array serializers. When no attribute matches, every lookup
 * returns default(TValue), and the allowed values lookup returns null.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku3
{
	public static class AttributeExtensions
	{
		/// <summary>
		/// Example: for an int property whose attribute names no serializer, DefaultValue must hold
		/// a boxed int. The final cast unboxes it, and a boxed value of another numeric type throws
		/// InvalidCastException.
		/// </summary>
		public static TValue GetPropertyAttributeDefaultValue<TValue>(this Type type, string propertyName)
		{
			var attribute =
			        (PropertyAttribute) type.GetCustomAttributes(typeof (PropertyAttribute), true)
					                                .FirstOrDefault(s => ((PropertyAttribute) s).Name == propertyName);
			if (attribute == null)
			{
				return default(TValue);
			}

		    // Array defaults are decoded from DefaultValue as a string on this path and are never
		    // cast directly, so the attribute must store text for them.
		    if (attribute.Type.IsArray)
		    {
                // Use new serializer if needed
		        if (attribute.CustomSerializerType != null && 
                    !Ratatosk.ValueSerializer.Contains(attribute.CustomSerializerType))
		        {
		            ValueSerializer serializer = null;

                    // Only FreqLowAgcoOffset[] is handled here. The custom serializer is created
                    // even if its constructor is not public and is registered for the element
                    // type, and an array serializer is registered for the array type. For any
                    // other TValue, serializer stays null and control falls through to the generic
                    // CreateSerializer call below.
                    if (typeof(TValue) == typeof(FreqLowAgcoOffset[]))
                    { 
		                var serializerInstance = (ValueSerializer)Activator.CreateInstance(
                            attribute.CustomSerializerType, true);

                        ValueSerializer.RegisterSerializer(typeof(FreqLowAgcoOffset), serializerInstance);
                        ValueSerializer.RegisterSerializer(typeof(FreqLowAgcoOffset[]), 
                            new ValueSerializer.ArraySerializer<FreqLowAgcoOffset>());

                        serializer = new ValueSerializer.ArraySerializer<FreqLowAgcoOffset>();
		            }

                    if (serializer != null)
                    {
                        return (TValue)serializer.Deserialize((string)attribute.DefaultValue);
                    }
		        }

                // Array serializer
                return (TValue)ValueSerializer.CreateSerializer(
                    typeof(TValue)).Deserialize((string)attribute.DefaultValue);
		    }

            if (attribute.CustomSerializerType == null)
            {
                return (TValue)attribute.DefaultValue;
            }

		    // The custom serializer is created through its public parameterless constructor on
		    // every call, and DefaultValue must then be a string.
		    return (TValue)((ValueSerializer)Activator.CreateInstance(attribute.CustomSerializerType)).Deserialize(
                (string)attribute.DefaultValue);
		}

        public static TValue GetPropertyAttributeMaxValue<TValue>(this Type type, string propertyName)
        {
            var attribute =
                    (PropertyAttribute)type.GetCustomAttributes(typeof(PropertyAttribute), true)
                                            .FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName);
            if (attribute == null)
            {
                return default(TValue);
            }

            if (attribute.CustomSerializerType == null)
            {
                return (TValue)attribute.MaxValue;
            }

            return (TValue)((ValueSerializer)Activator.CreateInstance(attribute.CustomSerializerType)).Deserialize(
                (string)attribute.MaxValue);
        }

        public static TValue GetPropertyAttributeMinValue<TValue>(this Type type, string propertyName)
        {
            var attribute =
                    (PropertyAttribute)type.GetCustomAttributes(typeof(PropertyAttribute), true)
                                            .FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName);
            if (attribute == null)
            {
                return default(TValue);
            }

            if (attribute.CustomSerializerType == null)
            {
                return (TValue)attribute.MinValue;
            }

            return (TValue)((ValueSerializer)Activator.CreateInstance(attribute.CustomSerializerType)).Deserialize(
                (string)attribute.MinValue);
        }

        public static string[] GetPropertyAttributeAllowedValues(this Type type, string propertyName)
        {
            var attribute =
                    (PropertyAttribute)type.GetCustomAttributes(typeof(PropertyAttribute), true)
                                            .FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName);
            if (attribute == null)
            {
                return null;
            }

            return attribute.AllowedValues;
        }
	}
}
