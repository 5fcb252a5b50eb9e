using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.JSON
{
    /// <summary>
    /// Turns a packet batch into its wire text and back.
    /// </summary>
    public interface IRemoteCommunicationSerializer
    {
        CommandRoot Deserialize(string serializedData);

        string Serialize(CommandRoot commandRoot);

        bool FormatIndented { get; set; }
    }
}
