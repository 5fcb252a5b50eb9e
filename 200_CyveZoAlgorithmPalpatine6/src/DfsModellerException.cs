/*
 * Builds an exception for modeller failures that carries a DfsInitErrorCode in its Data dictionary
 * under the key "StatusCode". Constructors without a code store DFSInitFailed, so every instance
 * built through a public constructor has that key.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace CyveZo.Algorithm.Palpatine6
{
    [Serializable]
    public class DfsModellerException : Exception
    {
        #region Constructor and Destructors

        /// <summary>
        /// Constructors without a code fall back to the generic DFSInitFailed status.
        /// </summary>
        public DfsModellerException()
        {
            Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        public DfsModellerException(string message)
            : base(message)
        {
            Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        public DfsModellerException(string message, Exception e)
            : base(message, e)
        {
            Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Code-taking constructors record the caller's code in place of the default.
        /// </summary>
        public DfsModellerException(DfsInitErrorCode code)
        {
            Data.Add("StatusCode", code);
        }
        public DfsModellerException(DfsInitErrorCode code, string message)
            : base(message)
        {
            Data.Add("StatusCode", code);
        }
        public DfsModellerException(DfsInitErrorCode code, string message, Exception innerException)
            : base(message, innerException)
        {
            Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Adds no "StatusCode" entry itself; any entry comes from the base deserialization.
        /// </summary>
        protected DfsModellerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
        #endregion
    }
}
