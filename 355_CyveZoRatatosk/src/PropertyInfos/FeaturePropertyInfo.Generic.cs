/*
 * Typed base for property descriptors. Incoming values are converted to T with Convert.ChangeType
 * and then checked by the subclass's ValidateValue, while Parse delegates to TypedParse.
 */
using System;

namespace CyveZo.Ratatosk.PropertyInfos
{
    public abstract class FeaturePropertyInfo<T> : FeaturePropertyInfo
    {
        protected abstract T ValidateValue(T value);

        internal abstract T TypedParse(string value);

        public override Type Type
        {
            get
            {
                return typeof(T);
            }
        }

        public override object ValidateAndConvertValue(object value)
        {
            // ChangeType throws before validation if the value cannot become T.
            return ValidateValue((T) Convert.ChangeType(value, typeof(T)));    
        }

        public override object Parse(string value)
        {
            return TypedParse(value);
        }
    }
}
