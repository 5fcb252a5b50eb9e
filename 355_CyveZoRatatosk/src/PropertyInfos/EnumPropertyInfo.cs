/*
 * Describes a property of one enum type: values must already be of exactly that type, and text is
 * parsed as a member name or numeric string.
 */
using System;

namespace CyveZo.Ratatosk.PropertyInfos
{
    internal class EnumPropertyInfo : FeaturePropertyInfo
    {
        private readonly Type enumType;

        internal EnumPropertyInfo(Type enumType)
        {
            this.enumType = enumType;
        }

        public override Type Type
        {
            get
            {
                return enumType;
            }
        }

        public override object ValidateAndConvertValue(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException();
            }
            var newValueType = value.GetType();
            // This is an exact type check, so the enum's underlying integer or a value of a
            // different enum is rejected.
            if (newValueType != enumType)
            {
                throw new ArgumentException("Must be a variable of type " + enumType.Name);
            }
            return Convert.ChangeType(value, enumType);
        }

        public override object Parse(string value)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for unknown names.
            return Enum.Parse(enumType, value);
        }
    }
}
