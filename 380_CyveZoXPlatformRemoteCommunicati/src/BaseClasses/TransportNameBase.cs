namespace CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses
{
    /// <summary>
    /// The name a packet travels under: its kind, the object that owns it and the name itself.
    /// </summary>
    public abstract class TransportNameBase
    {
        protected TransportNameBase(MessageType messageType, MessageOwner messageOwner, string name)
        {
            MessageType = messageType;
            MessageOwner = messageOwner;
            Name = name;
        }

        public MessageType MessageType { get; }

        public MessageOwner MessageOwner { get; }

        public string Name { get; }

        public override string ToString() => $"{MessageOwner}.{Name}";
    }
}
