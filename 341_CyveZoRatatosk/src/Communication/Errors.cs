/*
 * Defines the communication layer's exceptions: not-found and not-open exceptions deriving from
 * InvalidOperationException, and CommunicationTypeException deriving from RatatoskException, which
 * carries an optional type name. That type name is set by the constructors taking a Type. It
 * survives serialization through GetObjectData and the protected serialization constructor under
 * the "TypeName" key, and is folded into Message through a resource format string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Permissions;

using CyveZo.Ratatosk.Communication.Properties;
using CyveZo.Ratatosk.Helpers;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// No device is known under the identifier a service call names.
    /// </summary>
    [Serializable]
    public class CommunicationDeviceNotFoundException : InvalidOperationException
    {
        public CommunicationDeviceNotFoundException(string message) : base(message)
        {
        }
    }

    [Serializable]
    public class CommunicationDeviceNotOpenException : InvalidOperationException
    {
        public CommunicationDeviceNotOpenException()
        {
        }

        public CommunicationDeviceNotOpenException(string message) : base(message)
        {
        }

        public CommunicationDeviceNotOpenException(string message, Exception inner) : base(message, inner)
        {
        }

        protected CommunicationDeviceNotOpenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    [Serializable]
    [ExcludeFromCodeCoverage]
    public class CommunicationTypeException : RatatoskException
    {
        /// <summary>
        /// Empty means the exception has no type info, and Message then adds nothing. The Type
        /// constructors overwrite it with FullName, optionally followed by ":" and a pseudo type
        /// name.
        /// </summary>
        private readonly string typeName = string.Empty;

        public CommunicationTypeException() : base(Resources.CommunicationTypeException)
        {
        }

        /// <summary>
        /// A null message becomes empty, and Message later replaces an empty message with the
        /// default resource text.
        /// </summary>
        public CommunicationTypeException(string message) : base(message ?? string.Empty)
        {
        }

        public CommunicationTypeException(string message, Exception innerException) : base(message ?? string.Empty, innerException)
        {
        }

        public CommunicationTypeException(string format, params Object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args))
        {
        }

        public CommunicationTypeException(Exception ex, string format, params Object[] args) : base(ExceptionHelpers.SafeStringFormat(format, args), ex)
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor so the default resource message applies; type
        /// must not be null, since its FullName is read directly.
        /// </summary>
        public CommunicationTypeException(Type type) : this()
        {
            typeName = type.FullName;
        }

        public CommunicationTypeException(Type type, string pseudoTypeName) : this()
        {
            typeName = type.FullName + ":" + pseudoTypeName;
        }

        public CommunicationTypeException(string message, Type type) : this(message)
        {
            typeName = type.FullName;
        }

        public CommunicationTypeException(string message, Type type, Exception innerException) : this(message, innerException)
        {
            typeName = type.FullName;
        }

        /// <summary>
        /// Chains through the (message, type) constructor, so typeName is first type.FullName and
        /// then gains ":" plus pseudoTypeName, for example "Ns.Foo" and "Bar" give "Ns.Foo:Bar".
        /// </summary>
        public CommunicationTypeException(string message, Type type, string pseudoTypeName) : this(message, type)
        {
            typeName = typeName + ":" + pseudoTypeName;
        }

        /// <summary>
        /// The null check sits inside the base call so it runs before base deserialization. The
        /// type name is restored from the "TypeName" entry that GetObjectData writes.
        /// </summary>
        protected CommunicationTypeException(SerializationInfo info, StreamingContext context) : base(info ?? throw new ArgumentNullException(nameof(info)), context)
        {
            typeName = info.GetString("TypeName");
        }

        public override string Message
        {
            get
            {
                // An empty stored message falls back to the default resource text. If a type name
                // exists, the message and the name are formatted together into
                // CommunicationTypeExceptionMessage with the invariant culture.
                String message = base.Message;

                if (message.Length == 0)
                {
                    message = Resources.CommunicationTypeException;
                }

                if (typeName.Length > 0) // the exception is created with type info.
                {
                    message = string.Format(CultureInfo.InvariantCulture, Resources.CommunicationTypeExceptionMessage, message, typeName);
                }

                return message;
            }
        }

        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Base data is written first, then TypeName, which is the key the serialization
            // constructor reads back.
            base.GetObjectData(info, context);

            info.AddValue("TypeName", typeName);
        }
    }
}
