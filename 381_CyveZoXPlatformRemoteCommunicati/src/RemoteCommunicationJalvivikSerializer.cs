using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK
{
    /// <summary>
    /// The serializer of the remote link's JSON wire text that the WebLink registers its channels
    /// with.
    /// </summary>
    public class RemoteCommunicationJalvivikSerializer : RemoteCommunicationJsonSerializer
    {
    }
}
