/*
 * Exception for algorithm errors; each constructor only passes its message, inner exception or
 * serialization data on to the RatatoskException base.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Algorithm.Core
{
    [Serializable]
    public class AlgorithmException : CyveZo.Ratatosk.RatatoskException
    {
        #region Constructors
        public AlgorithmException()
        { }

        /// <summary>
        /// Used by runtime serialization to rebuild an instance from stored data.
        /// </summary>
        protected AlgorithmException(SerializationInfo info, StreamingContext context)
         : base(info, context)
        { }

        public AlgorithmException(string message)
         : base(message)
        {
        }

        public AlgorithmException(string message, Exception innerException)
         : base(message, innerException)
        {
        }
        #endregion
    }
}
