using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;
using CyveZo.Ratatosk.Core.Properties;

namespace CyveZo.Ratatosk
{
    /// <summary>
    ///   Represents an errors that is due to data being read from a Ratatosk
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    // ReSharper disable once RedundantExtendsListEntry
    public class BadDataException : RatatoskException
    {
        /// <summary>
        /// Stays empty unless a constructor supplies a location; Message then leaves it out.
        /// </summary>
        readonly string location = string.Empty;

        /// <summary>
        ///   Creates a new BadDataException instance.
        /// </summary>
        public BadDataException()
            : base(Resources.BadDataException)
        {
        }

        /// <summary>
        ///   Creates a new BadDataException instance with the given message.
        /// </summary>
        /// <param name="message"> The message that describes the error.</param>
        public BadDataException(string message)
            : base(message ?? string.Empty)
        {
        }

        /// <summary>
        ///   Creates a new BadDataException instance with the given message and inner exception.
        /// </summary>
        /// <param name="message"> The message that describes the error.</param>
        /// <param name="innerException"> The inner exception referenced by this instance. </param>
        public BadDataException(string message, Exception innerException)
            : base(message ?? string.Empty, innerException)
        {
        }

        /// <summary>
        ///   Creates a new BadDataException instance with the given message and location.
        /// </summary>
        /// <param name="message"> The message that describes the error.</param>
        /// <param name="location"> The location. </param>
        public BadDataException(string message, string location)
            : base(message ?? string.Empty)
        {
            this.location = location;
        }

        /// <summary>
        ///   Creates a new BadDataException instance with the given message and inner exception and location.
        /// </summary>
        /// <param name="message"> The message that describes the error.</param>
        /// <param name="location"> The location. </param>
        /// <param name="innerException"> The inner exception referenced by this instance. </param>
        public BadDataException(string message, string location, Exception innerException)
            : base(message ?? string.Empty, innerException)
        {
            this.location = location;
        }

        /// <summary>
        ///   Initializes a new instance of the BadDataException class.
        /// </summary>
        /// <param name="info"> The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">  The StreamingContext that contains contextual information about the source or destination.</param>
        protected BadDataException(SerializationInfo info, StreamingContext context)
            : base(info ?? throw new ArgumentNullException("info"), context)
        {
            // Needs the "Location" entry that GetObjectData writes.
            this.location = info.GetString("Location");
        }
        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        /// <returns>A string value containing the message text.</returns>
        public override string Message
        {
            get
            {
                // Message falls back to the resource text only when the base message is empty; the
                // message constructors turn null into empty, so a null message also gets the
                // fallback.
                bool hasMessage = !string.IsNullOrEmpty(base.Message);
                bool hasLocation = !string.IsNullOrEmpty(Location);

                if (hasMessage
                    && hasLocation)
                {
                    return base.Message
                           + Environment.NewLine
                           + Location;
                }

                if (hasMessage)
                {
                    return base.Message;
                }

                if (hasLocation)
                {
                    return Resources.BadDataException
                           + Environment.NewLine
                           + Location;
                }
                else
                {
                    return Resources.BadDataException;
                }
            }
        }
        /// <summary>
        /// Gets the location.
        /// </summary>
        public virtual string Location
        {
            get
            {
                return this.location;
            }
        }

        /// <summary>
        /// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"></see> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">
        ///   <paramref name="info"></paramref> is null.</exception>
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            base.GetObjectData(info, context);
            // The key must match the one the serialization constructor reads back.
            info.AddValue("Location", location);
        }
    }

    /// <summary>
    /// Occurs when more than one error raised from code flow.
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class CombinedException : RatatoskException
    {
        private readonly List<Exception> innerErrors = new List<Exception>();

        public List<Exception> InnerExceptions => innerErrors;

        public CombinedException(string message, IEnumerable<Exception> errors) : base(message)
        {
            // The errors are copied once, so later changes to the source sequence have no effect;
            // a null sequence throws.
            innerErrors.AddRange(errors);
        }
    }
}
