using System.Globalization;
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Base of the errors raised by the product model.
    /// </summary>
    [Serializable]
    public class ProductException : Exception
    {
        protected ProductException() { }

        public ProductException(string message) : base(message) { }

        public ProductException(string message, Exception innerException) : base(message, innerException) { }

        public ProductException(string format, params object[] args) : base(string.Format(CultureInfo.CurrentCulture, format, args)) { }

        public ProductException(Exception innerException, string format, params object[] args) : base(string.Format(CultureInfo.CurrentCulture, format, args), innerException) { }

        protected ProductException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
