/*
 * Abstract base for property descriptors, plus a factory that picks a descriptor from a type. The
 * checks run in a fixed order: arrays first, and enums before the general value-type case, since
 * enums are value types too.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Ratatosk.PropertyInfos
{
    public abstract class FeaturePropertyInfo
    {
        public abstract Type Type { get; }

        public abstract object ValidateAndConvertValue(object value);

        public abstract object Parse(string value);

        public static FeaturePropertyInfo CreatePropertyInfo(Type type, IEnumerable<string> data)
        {
            if (type.IsArray)
            {
                // One zero bound per rank; data is passed through to the element descriptor.
                var bounds = new int[type.GetArrayRank()];
                return new ArrayPropertyInfo(CreatePropertyInfo(type.GetElementType(), data), bounds);
            }
            
            if (type.IsEnum)
            {
                return new EnumPropertyInfo(type);
            }
            
            if (type == typeof(bool))
            {
                return new BooleanPropertyInfo();
            }

            if (type == typeof(string))
            {
                // data supplies the allowed string values.
                return new StringPropertyInfo(data);
            }
            if (type.IsValueType)
            {
                // The generic type is closed over the given type at run time. Passing true allows
                // the non-public constructor, and MakeGenericType throws if the struct lacks the
                // interfaces that ValueTypePropertyInfo requires.
                return (FeaturePropertyInfo)Activator.CreateInstance(typeof(ValueTypePropertyInfo<>).MakeGenericType(type), true);
            }
            return new UnknownPropertyInfo(type);
        }
    }
}
