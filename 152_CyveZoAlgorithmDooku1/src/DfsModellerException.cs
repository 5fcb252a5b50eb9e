using System;
using System.Linq;

using MathNet.Numerics.LinearAlgebra;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Base Exception serialises Data, so StatusCode survives a round trip; the private
    /// serialisation constructor therefore adds nothing, and adding would hit a duplicate key.
    /// </summary>
    [System.Serializable]
    public sealed class DfsModellerException : Exception
    {
        /// <summary>
        /// Default Constructor
        /// </summary>
        public DfsModellerException() : base()
        {
            // Every constructor adds StatusCode exactly once, so handlers can always read it; a
            // second Add of the same key would throw.
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Parametrized Constructor
        /// </summary>
        /// <param name="message">Error Message Specific to this exception</param>
        public DfsModellerException(string message) : base(message)
        {
            // Without a code, the status defaults to DFSInitFailed.
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Parametrized Constructor
        /// </summary>
        /// <param name="message">Error message specific</param>
        /// <param name="e"> An instance of exception from where this is actually thrown</param>
        public DfsModellerException(string message, Exception e) : base(message, e)
        {
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }
        /// <summary>
        /// Parametrized Constructor
        /// </summary>
        /// <param name="code">Error code specific to the applican in the source</param>
        public DfsModellerException(DfsInitErrorCode code) : base()
        {
            // The caller's code replaces the DFSInitFailed default; an enum value also keeps Data
            // serialisable.
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Parametrized Constructor
        /// </summary>
        /// <param name="message">Error message specific</param>
        /// <param name="code">Error code specific</param>
        public DfsModellerException(DfsInitErrorCode code, string message) : base(message)
        {
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Parametrized Constructor
        /// </summary>
        /// <param name="code">Error code specific</param>
        /// <param name="message">Error message specific</param>
        /// <param name="innerException">An instance of exception from where this is actually thrown</param>
        public DfsModellerException(DfsInitErrorCode code, string message, Exception innerException) :
            base(message, innerException)
        {
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Constructor with Serialization Info and Streamin Context
        /// </summary>
        private DfsModellerException(System.Runtime.Serialization.SerializationInfo info,
                          System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
