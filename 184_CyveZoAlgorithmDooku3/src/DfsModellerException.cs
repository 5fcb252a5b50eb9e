namespace CyveZo.Algorithm.Dooku3
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an error that occurred in the DFS modeller.
    /// </summary>
    [global::System.Serializable]
    public sealed class DfsModellerException : Exception
    {
        /// <summary>
        /// Initializes a new empty instance of the <see cref="DfsModellerException"/> class.
        /// </summary>
        public DfsModellerException()
        {
            // With no code given, the status defaults to DFSInitFailed, so every instance carries
            // a status code.
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class.
        /// with a specified error message.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        public DfsModellerException(string message)
            : base(message)
        {
            // Defaults to DFSInitFailed, as in the parameterless constructor.
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        /// <param name="e">A <see cref="Exception"/> instance.</param>
        public DfsModellerException(string message, Exception e)
            : base(message, e)
        {
            // The inner exception does not supply the status; it is still DFSInitFailed.
            this.Data.Add("StatusCode", DfsInitErrorCode.DFSInitFailed);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class
        /// with a specified status code.
        /// </summary>
        /// <param name="code">The status code of the error.</param>
        public DfsModellerException(DfsInitErrorCode code)
        {
            // The status code is stored in Data under the fixed key "StatusCode", so callers read
            // it from there rather than from a property. Readers must use exactly this key.
            // Data.Add throws if the key is already present, so each constructor adds it only
            // once.
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class.
        /// with a specified error message.
        /// </summary>
        /// <param name="code">The status code of the error.</param>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        public DfsModellerException(DfsInitErrorCode code, string message)
            : base(message)
        {
            // The code passed in is stored as given, with no check against the enum's defined
            // values.
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class.
        /// with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="code">The status code of the error.</param>
        /// <param name="message">A <see cref="string"/> that describes the error.</param>
        /// <param name="innerException">A <see cref="Exception"/> instance.</param>
        public DfsModellerException(DfsInitErrorCode code, string message, Exception innerException)
            : base(message, innerException)
        {
            // Same key as the other constructors, so readers find the code whichever constructor
            // was used.
            this.Data.Add("StatusCode", code);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DfsModellerException"/> class.
        /// </summary>
        /// <param name="info">
        /// A <see cref="SerializationInfo"/> instance.
        /// </param>
        /// <param name="context">
        /// The destination context of the serialization.
        /// </param>
        private DfsModellerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
