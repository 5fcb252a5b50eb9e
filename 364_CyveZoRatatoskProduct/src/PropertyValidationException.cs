using System.Globalization;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Thrown by a property validator when a value is not allowed.
    /// </summary>
    [Serializable]
    public class PropertyValidationException : ProductException
    {
        public PropertyValidationException(string message) : base(message) { }

        public PropertyValidationException(string format, params object[] args) : base(string.Format(CultureInfo.CurrentCulture, format, args)) { }

        protected PropertyValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
