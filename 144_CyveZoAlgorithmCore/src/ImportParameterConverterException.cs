using System;

namespace CyveZo.Algorithm.Core
{
    /// <summary>
    /// Derives from AlgorithmException, so catch blocks for AlgorithmException or its
    /// RatatoskException base also receive this error. Every constructor only forwards to the base.
    /// </summary>
    [Serializable]
    public class ImportParameterConverterException : AlgorithmException
    {
        #region constructors and destructors
        /// <summary>
        /// Constructor for the ImportParameterConverterException class
        /// </summary>
        public ImportParameterConverterException()
        {
        }

        /// <summary>
        /// Constructor for the ImportParameterConverterException class
        /// </summary>
        /// <param name="message">Error message</param>
        public ImportParameterConverterException(String message) : base(message)
        {
        }

        /// <summary>
        /// Constructor for the ImportParameterConverterException class
        /// </summary>
        /// <param name="message">Error message</param>
        /// <param name="ex">Inner Exception</param>
        public ImportParameterConverterException(String message, Exception ex) : base(message, ex)
        {
        }
        #endregion
    }
}
