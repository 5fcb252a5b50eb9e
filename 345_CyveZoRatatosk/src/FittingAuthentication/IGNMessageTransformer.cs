using System;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Encrypts what is sent to and decrypts what comes from an authenticated instrument.
    /// </summary>
    public interface IGNMessageTransformer : IDisposable
    {
        bool IsMicDisabled { get; }

        byte[] TransformOutgoingMessage(byte[] data);

        byte[] TransformIncomingMessage(byte[] data);
    }
}
