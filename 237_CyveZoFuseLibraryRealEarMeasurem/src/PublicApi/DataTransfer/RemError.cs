namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.DataTransfer
{
    /// <summary>
    /// Encapsulation of an error that occurs during a REM Operation
    /// </summary>
    public struct RemError
    {
        /// <summary>
        /// A shared success instance: code 0 with an empty message.
        /// </summary>
        private static readonly RemError _NoError = new RemError(0, string.Empty);
        /// <summary>
        /// Public property for access to a Null/No error object
        /// </summary>
        public static RemError Success { get { return _NoError; } }

        private readonly string _ErrorMessage;
        private readonly int    _ErrorCode;

        /// <summary>
        /// A Null/No error object message
        /// </summary>
        public string ErrorMessage { get { return _ErrorMessage; } }

		/// <summary>
        /// A Null/No error object code
        /// </summary>
		public int ErrorCode { get { return _ErrorCode; } }

		/// <summary>
        /// Whether this error object is the Null/No error object
        /// </summary>
        public bool WasSuccessful { get { return _ErrorCode == 0; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="errorCode">A code for the error that occurred</param>
        /// <param name="errorMessage">A message describing the error that occurred</param>
        public RemError(int errorCode, string errorMessage)
        {
            _ErrorMessage = errorMessage;
            _ErrorCode = errorCode;
        }
        /// <summary>
        /// Determine if the given RemError is equal to this RemError (based on error code)
        /// </summary>
        /// <param name="error">The RemError with which to compare</param>
        /// <returns>True if the RemErrors have the same error code, false otherwise</returns>
        public bool Equals(RemError error)
        {
            // The message is ignored, so two errors with the same code are equal.
            return error._ErrorCode == _ErrorCode;
        }
        /// <summary>
        /// Get the RemError message
        /// </summary>
        /// <returns>The RemError message</returns>
        public override string ToString()
        {
            // Null-safe: a default RemError prints an empty string.
            return _ErrorMessage??string.Empty;
        }
    }
}
