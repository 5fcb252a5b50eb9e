using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Thrown when the configuration store holds no, too many or bad data for a request.
    /// </summary>
    [Serializable]
    public class ConfigurationException : Exception
    {
        public ConfigurationException(string message) : base(message) { }

        public ConfigurationException(string format, params object[] args) : base(string.Format(CultureInfo.CurrentCulture, format, args)) { }

        public ConfigurationException(Exception innerException, string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(CultureInfo.CurrentCulture, format, args), innerException) { }

        protected ConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
