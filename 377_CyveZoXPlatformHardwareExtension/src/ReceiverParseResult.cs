using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Pairs a receiver status with the current and fitted receiver data. Each of the three may be
    /// null. Equality and hashing cover all three.
    /// </summary>
    public class ReceiverParseResult
    {
        /// <summary>
        /// The hash base value to be used with <see cref="GetHashCode"/>.
        /// </summary>
        private const int HashBase = -1521134295;

        /// <summary>
        /// Gets the <see cref="ReceiverStatus"/>.
        /// </summary>
        /// <value>
        /// The <see cref="ReceiverStatus"/>.
        /// </value>
        public ReceiverStatus Status { get; }

        /// <summary>
        /// Gets the current <see cref="ReceiverData"/>.
        /// </summary>
        /// <value>
        /// The current <see cref="ReceiverData"/>.
        /// </value>
        public ReceiverData CurrentReceiverData { get; }

        /// <summary>
        /// Gets the fitted <see cref="ReceiverData"/>.
        /// </summary>
        /// <value>
        /// The fitted <see cref="ReceiverData"/>.
        /// </value>
        public ReceiverData FittedReceiverData { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReceiverParseResult" /> class.
        /// </summary>
        /// <param name="status">The <see cref="ReceiverStatus"/>.</param>
        /// <param name="currentReceiverData">The current <see cref="ReceiverData"/>.</param>
        /// <param name="fittedReceiverData">The fitted <see cref="ReceiverData"/>.</param>
        public ReceiverParseResult(ReceiverStatus status, ReceiverData currentReceiverData, ReceiverData fittedReceiverData)
        {
             Status = status;
             CurrentReceiverData = currentReceiverData;
             FittedReceiverData = fittedReceiverData;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Null parts hash to 0. Each step multiplies by 397 and then XORs, so the order of the
            // three parts matters.
            return (((Status != null ? Status.GetHashCode() : 0) * 397 ^ (CurrentReceiverData != null ? CurrentReceiverData.GetHashCode() : 0)) * 397 ^ (FittedReceiverData != null ? FittedReceiverData.GetHashCode() : 0));
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"></see> is equal to the current <see cref="T:System.Object"></see>.
        /// </summary>
        /// <param name="obj">The object to compare with the current object. </param>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The runtime type must match exactly, so a derived instance never equals a base one.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((ReceiverParseResult)obj);
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        private bool Equals(ReceiverParseResult other)
        {
            // The static object.Equals handles null members and calls the overridden Equals of
            // each part.
            return Equals(Status, other.Status) && Equals(CurrentReceiverData, other.CurrentReceiverData) && Equals(FittedReceiverData, other.FittedReceiverData);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            // The nested ToString outputs use \r\n, while the separators here use
            // Environment.NewLine.
            return $"ReceiverStatus: {Environment.NewLine}{Status}{Environment.NewLine}{Environment.NewLine}CurrentReceiverData: {Environment.NewLine}{CurrentReceiverData}{Environment.NewLine}{Environment.NewLine}FittedReceiverData: {Environment.NewLine}{FittedReceiverData}";
        }
    }
}
