/*
 * A serializable exception deriving from RatatoskException; each constructor passes its arguments
 * unchanged to the matching base constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class ElfException : RatatoskException
    {
        public ElfException()
        { }

        public ElfException(string message)
            : base(message)
        { }

        public ElfException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Lets the [Serializable] type be rebuilt from serialized data, leaving the restoring to
        /// the base class.
        /// </summary>
        protected ElfException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
