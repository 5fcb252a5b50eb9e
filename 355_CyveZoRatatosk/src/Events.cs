using System;

namespace CyveZo.Ratatosk
{
    /// <summary>
    /// Represents the possible exceptions that happen in an operation.
    /// </summary>
    public class OperationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="error">The exception that was thrown.</param>
        public OperationCompletedEventArgs(Exception error)
        {
            Error = error;
        }
        /// <summary>
        /// Gets the error that indicates and operation hasn't completed.
        /// </summary>
        /// <value>The error that prevented the operation from finishing.</value>
        public Exception Error { get; private set; }
    }

    /// <summary>
    /// Represents the progress of a operation.
    /// </summary>
    public class OperationProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationProgressEventArgs"/> class.
        /// </summary>
        public OperationProgressEventArgs()
            : this(0, null)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationProgressEventArgs"/> class.
        /// </summary>
        /// <param name="description">The text that describes the operation.</param>
        public OperationProgressEventArgs(string description)
            : this(0, description)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="OperationProgressEventArgs" /> class.
        /// </summary>
        /// <param name="percentage">The percentage of the progress.</param>
        /// <param name="description">The text that describes the operation.</param>
        public OperationProgressEventArgs(int percentage, string description)
        {
            // Both 0 and 100 are valid.
            if (percentage < 0 || percentage > 100)
            {
                throw new ArgumentOutOfRangeException("percentage", "Must be between 0 and 100");
            }
            Percentage = percentage;
            Description = description;
        }
        /// <summary>
        /// Gets the description of the progress.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the progress percentage.
        /// </summary>
        public int Percentage { get; private set; }
    }
}
