/*
 * Defines an exception that can carry an unrecognised instrument id and an IsMissingInDb flag,
 * with constructors for any mix of message, id, flag and inner exception. Both extra values
 * survive binary serialization: GetObjectData writes them after the base data, and the protected
 * constructor reads them back under the same keys. A null id is written as an empty string and
 * read back as null, so an id that was really empty also comes back as null.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using CyveZo.Ratatosk.Product.Properties;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// The exception that is throw when a wrong id returned from a HI or API call
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class UnknownHearingInstrumentException : ProductException
    {
        /// <summary>
        /// Stays null unless a constructor taking unknownId sets it.
        /// </summary>
        public string UnknownId { get; }
        /// <summary>
        /// Stays false unless a constructor taking isMissingInDb sets it.
        /// </summary>
        public bool IsMissingInDb { get; }

        #region Constructors

        /// <summary>
        /// With no arguments the message comes from the resource string, and neither extra value is
        /// set.
        /// </summary>
        public UnknownHearingInstrumentException()
            : base(Resources.InvalidOrUnknownHearingInstrumentException)
        {
        }

        public UnknownHearingInstrumentException(string message)
            : base(message)
        {
        }

        public UnknownHearingInstrumentException(string message, string unknownId)
            : base(message)
        {
            UnknownId = unknownId;
        }

        public UnknownHearingInstrumentException(string message, string unknownId, bool isMissingInDb)
            : base(message)
        {
            UnknownId = unknownId;
            IsMissingInDb = isMissingInDb;
        }

        public UnknownHearingInstrumentException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public UnknownHearingInstrumentException(string message, string unknownId, Exception innerException)
            : base(message, innerException)
        {
            UnknownId = unknownId;
        }

        public UnknownHearingInstrumentException(string message, string unknownId, bool isMissingInDb, Exception innerException)
            : base(message, innerException)
        {
            UnknownId = unknownId;
            IsMissingInDb = isMissingInDb;
        }

        /// <summary>
        /// Sets the flag without an id, so UnknownId stays null.
        /// </summary>
        public UnknownHearingInstrumentException(string message, bool isMissingInDb, Exception innerException)
            : base(message, innerException)
        {
            IsMissingInDb = isMissingInDb;
        }
        
        /// <summary>
        /// Required by the .NET Framework set of standard exceptions.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        protected UnknownHearingInstrumentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            UnknownId = info.GetString("UnknownId");
            // Reverses the empty-string substitution made in GetObjectData, so a null id
            // round-trips as null.
            if (UnknownId == string.Empty)
            {
                UnknownId = null;
            }
            IsMissingInDb = info.GetBoolean("IsMissingInDb");
        }

        #endregion

        #region ISerializable overrides

        /// <summary>
        /// Sets the System.Runtime.Serialization.SerializationInfo instance with extra information
        /// </summary>
        /// <param name="info">The instance to set</param>
        /// <param name="context">Information about the source or destination</param>
        [System.Security.SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null) throw new ArgumentNullException("info");
            // Base data is added first, then the two extra entries under the keys the
            // deserializing constructor expects.
            base.GetObjectData(info, context);
            // A null id is stored as an empty string, so the entry always exists for the reading
            // constructor.
            info.AddValue("UnknownId", UnknownId ?? string.Empty, typeof(string));
            info.AddValue("IsMissingInDb", IsMissingInDb, typeof(bool));
        }

        #endregion
    }
}
