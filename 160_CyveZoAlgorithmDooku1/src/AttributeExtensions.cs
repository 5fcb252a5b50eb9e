/*
 * Looks up a PropertyAttribute on a type by its Name and returns the default or allowed values it
 * declares. Defaults kept as strings, for array types or with a custom serializer, are
 * deserialized; other defaults are cast directly. A missing attribute yields default(TValue) or
 * null.
 */
using System.Linq;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    public static class AttributeExtensions 
    {
        public static TValue GetPropertyAttributeDefaultValue<TValue>(this System.Type type, string propertyName)
        {
                        
            // The true argument includes inherited attributes, and the first one whose Name
            // matches wins.
            var propertyAttribute = type.GetCustomAttributes(typeof(PropertyAttribute), true).FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName) as PropertyAttribute;
                                
            if (propertyAttribute == null)
            {
                return default(TValue);
            }

            if (propertyAttribute.Type.IsArray)
            {
                return (TValue)CyveZo.Ratatosk.ValueSerializer.CreateSerializer(typeof(TValue)).Deserialize((string)propertyAttribute.DefaultValue);
            }
            else
            {
                // Without a custom serializer, DefaultValue must already be a TValue or the cast
                // throws; with one, a new serializer instance parses the string form.
                return propertyAttribute.CustomSerializerType == null 
                    ? (TValue)propertyAttribute.DefaultValue 
                    : (TValue)((CyveZo.Ratatosk.ValueSerializer)System.Activator.CreateInstance(propertyAttribute.CustomSerializerType)).Deserialize((string)propertyAttribute.DefaultValue);
            }
        }

        public static string[] GetPropertyAttributeAllowedValues(this System.Type type, string propertyName)
        {

            var propertyAttribute = type.GetCustomAttributes(typeof(PropertyAttribute), true).FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName) as PropertyAttribute;

            if (propertyAttribute == null)
            {
                return null;
            }

            return propertyAttribute.AllowedValues;

        }

    }
}
