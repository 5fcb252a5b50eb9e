using System;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Thrown when a MIC check fails. The types of MicExceptions are quite rare, so
    /// catching this error is not expected.
    /// </summary>
    public class MicErrorException : Exception
    {
        /// <summary>
        /// Empty constructor
        /// </summary>
        public MicErrorException()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public MicErrorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        /// <param name="inner">Inner exception</param>
        public MicErrorException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
