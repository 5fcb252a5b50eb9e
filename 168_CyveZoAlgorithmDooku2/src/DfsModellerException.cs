/*
 * Exception that records a DfsInitErrorCode in its Data dictionary under the key "StatusCode", so
 * handlers can read the code without a dedicated property; every constructor that takes no code
 * stores DFSInitFailed.
 */
using System;
using System.Runtime.Serialization;

namespace CyveZo.Algorithm.Dooku2
{
    [Serializable]
    public sealed class DfsModellerException : Exception
    {
        public DfsModellerException()
            : base()
        {
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        public DfsModellerException(string message)
            : base(message)
        {
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        public DfsModellerException(string message, Exception e)
            : base(message, e)
        {
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Stores the caller's code instead of the DFSInitFailed default; readers must cast the
        /// Data entry back to DfsInitErrorCode.
        /// </summary>
        public DfsModellerException(DfsInitErrorCode code)
            : base()
        {
            this.Data.Add("StatusCode", code);
        }

        public DfsModellerException(DfsInitErrorCode code, string message)
            : base(message)
        {
            this.Data.Add("StatusCode", code);
        }

        public DfsModellerException(
            DfsInitErrorCode code, string message, Exception innerException)
            : base(message, innerException)
        {
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Deserialization constructor; unlike the others, it adds no "StatusCode" entry itself.
        /// </summary>
        DfsModellerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
