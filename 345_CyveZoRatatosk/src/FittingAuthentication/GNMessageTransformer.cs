using System;

using IMessageTransformer = CyveZo.XPlatform.Security.IMessageTransformer;
using MicException = CyveZo.Ratatosk.Communication.Authentication.MicException;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    internal class GNMessageTransformer : IGNMessageTransformer, IDisposable
    {
        private readonly IMessageTransformer _messageTransformer;

        /// <summary>
        /// Read from the wrapped transformer on every access, not cached.
        /// </summary>
        public bool IsMicDisabled
        {
            get { return _messageTransformer.IsMicDisabled; }
        }

        public GNMessageTransformer(IMessageTransformer messageTransformer)
        {
            // A null transformer is rejected here, so the other members can call it without
            // checks.
            _messageTransformer = messageTransformer ?? throw new ArgumentNullException(nameof(messageTransformer));
        }

        /// <param name="data">
        /// The byte array to validate.
        /// </param>
        /// <returns>
        /// A valid byte array, transformed and with a mic attached to it. The result can be passed
        /// back to the TransformIncomingMessage function.
        /// </returns>
        /// <exception cref="MicErrorException">If the underlying transformer reports a MIC failure.</exception>
        public byte[] TransformOutgoingMessage(byte[] data)
        {
            try
            {
                return _messageTransformer.TransformOutgoingMessage(data);
            }
            catch (MicException e)
            {
                // Only MicException is translated; the original stays as the inner exception, and
                // any other exception from the transformer passes through unchanged.
                throw new MicErrorException(e.Message, e);
            }
        }

        /// <param name="data">
        /// The incoming array of bytes to transform.
        /// </param>
        /// <returns>
        /// A transformed and mic validated byte array, which has to be treated as a message.
        /// </returns>
        /// <exception cref="MicErrorException">If the underlying transformer reports a MIC failure.</exception>
        public byte[] TransformIncomingMessage(byte[] data)
        {
            try
            {
                return _messageTransformer.TransformIncomingMessage(data);
            }
            catch (MicException e)
            {
                throw new MicErrorException(e.Message, e);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing this wrapper also disposes the transformer given to the constructor,
                // so callers must not keep using that transformer afterwards.
                _messageTransformer?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
