/*
 * Disposable contract for transforming outgoing and incoming byte messages, reporting whether MIC
 * is disabled.
 */
using System;

namespace CyveZo.XPlatform.Security
{
    public interface IMessageTransformer : IDisposable
    {
        bool IsMicDisabled { get;}
        byte[] TransformOutgoingMessage(byte[] data);
        byte[] TransformIncomingMessage(byte[] data);
    }
}
