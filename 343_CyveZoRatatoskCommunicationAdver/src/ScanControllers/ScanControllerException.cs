/*
 * Exception that ScanControllerBase throws when stopping or starting a scan fails, with the cause
 * as InnerException. The protected constructor rebuilds it from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication.Advertisement.ScanControllers
{
    [Serializable]
    public class ScanControllerException : Exception
    {
        public ScanControllerException() { }
        public ScanControllerException(string message) : base(message) { }
        public ScanControllerException(string message, Exception inner) : base(message, inner) { }
        protected ScanControllerException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
