/*
 * Certificate-related Lola failure derived from LolaOperationException, so it carries the same
 * optional Side, LoLaStatusCode and inner exception. Every constructor forwards its arguments
 * unchanged, and the serialization constructor relies on the base to restore StatusCode.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk
{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class LolaCertificateException : LolaOperationException
    {
        public LolaCertificateException()
        {
        }
        /// <summary>
        /// With only a status code, the base turns the code into the message text, so Message and
        /// StatusMessage hold the same mapped text.
        /// </summary>
        public LolaCertificateException(Side side, LoLaStatusCode statusCode) : base(side, statusCode)
        {
        }
        public LolaCertificateException(string message) : base(message)
        {
        }
        public LolaCertificateException(Side side, string message) : base(side, message)
        {
        }
        public LolaCertificateException(Side side, LoLaStatusCode statusCode, string message) : base(side, statusCode, message)
        {
        }
        public LolaCertificateException(string message, Exception inner) : base(message, inner)
        {
        }
        public LolaCertificateException(Side side, string message, Exception inner) : base(side, message, inner)
        {
        }
        public LolaCertificateException(Side side, LoLaStatusCode statusCode, string message, Exception inner) : base(side, statusCode, message, inner)
        {
        }
        protected LolaCertificateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
