/*
 * Specialisation of PlatformException whose constructors all forward to the parent, so a catch
 * block for PlatformException also catches it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class UnknownPlatformException : PlatformException
    {
        /// <summary>
        /// The base() call reaches PlatformException's parameterless constructor, so an instance
        /// built with no arguments also carries the Resources.PlatformException message.
        /// </summary>
        public UnknownPlatformException() : base() { }

        public UnknownPlatformException(string message) : base(message) { }

        public UnknownPlatformException(Side side, string message) : base(side, message) { }

        public UnknownPlatformException(string message, Exception inner) : base(message, inner) { }

        public UnknownPlatformException(Side side, string message, Exception inner) : base(side, message, inner) { }

        protected UnknownPlatformException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
