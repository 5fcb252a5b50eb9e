/*
 * Reads the default and allowed values that a type declares through PropertyAttribute entries.
 * Inherited attributes are requested too, and the attribute used is the first one whose Name
 * equals the requested property.
 */
using System;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
  public static class AttributeExtensions
  {
    public static TValue GetPropertyAttributeDefaultValue<TValue>(this Type type, string propertyName)
    {
      var attribute = (PropertyAttribute) type.GetCustomAttributes(typeof (PropertyAttribute), true).FirstOrDefault(s => ((PropertyAttribute) s).Name == propertyName);

      // With no matching attribute, the default of TValue is returned, such as null or zero,
      // instead of an error.
      if (attribute == null)
        return default(TValue);

      // Array-typed properties keep their default as a string, which a serializer created for
      // TValue parses. Otherwise a custom serializer parses the string when one is set, and
      // without one the stored default is cast directly, so it must already be a TValue.
      return
        attribute.Type.IsArray
          ? (TValue)ValueSerializer.CreateSerializer(typeof(TValue)).Deserialize((string)attribute.DefaultValue)
          : attribute.CustomSerializerType==null 
            ? (TValue) attribute.DefaultValue
            : (TValue)((ValueSerializer)Activator.CreateInstance(attribute.CustomSerializerType)).Deserialize((string)attribute.DefaultValue);
    }

    public static string[] GetPropertyAttributeAllowedValues(this Type type, string propertyName)
    {
      var attribute = (PropertyAttribute)type.GetCustomAttributes(typeof(PropertyAttribute), true).FirstOrDefault(s => ((PropertyAttribute)s).Name == propertyName);

      // Returns null when no attribute has that name.
      return attribute == null ? null : attribute.AllowedValues;
    }
  }
}
