/*
 * Describes a feature property of a Type fixed at construction, which accepts values unchanged and
 * does no validation or conversion.
 */
using System;

namespace CyveZo.Ratatosk.PropertyInfos
{
    class UnknownPropertyInfo : FeaturePropertyInfo
    {
        private readonly Type type;
        internal UnknownPropertyInfo(Type type) : base()
        {
            this.type = type;
        }

        public override Type Type { get { return type; } }

        public override object ValidateAndConvertValue(object value)
        {
            return value;
        }

        /// <summary>
        /// Returns the input string itself, even when Type is not string, so callers get an
        /// unparsed value.
        /// </summary>
        public override object Parse(string value)
        {
            return value;
        }
    }

}
