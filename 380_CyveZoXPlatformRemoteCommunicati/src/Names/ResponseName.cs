namespace CyveZo.XPlatform.RemoteCommunication.Domain.Names
{
    using Domain.BaseClasses;

    public class ResponseName : TransportNameBase
    {
        protected ResponseName(MessageOwner owner, string name)
            : base(MessageType.Response, owner, name)
        {
        }

        public override string ToString() => $"Response: {base.ToString()}";

        public static readonly ResponseName ResetSystem = new ResponseName(MessageOwner.System, nameof(ResetSystem));
        public static readonly ResponseName HandledResponse = new ResponseName(MessageOwner.System, nameof(HandledResponse));

        public static readonly ResponseName StartScan = new ResponseName(MessageOwner.BleManager, nameof(StartScan));
        public static readonly ResponseName StopScan = new ResponseName(MessageOwner.BleManager, nameof(StopScan));

        public static readonly ResponseName UpdatePacketLength = new ResponseName(MessageOwner.BleDevice, nameof(UpdatePacketLength));

        public static readonly ResponseName ReadCharacteristic = new ResponseName(MessageOwner.BleCharacteristic, nameof(ReadCharacteristic));
        public static readonly ResponseName WriteCharacteristic = new ResponseName(MessageOwner.BleCharacteristic, nameof(WriteCharacteristic));
        public static readonly ResponseName DiscoverDescriptors = new ResponseName(MessageOwner.BleCharacteristic, nameof(DiscoverDescriptors));
        public static readonly ResponseName SetNotificationsStatus = new ResponseName(MessageOwner.BleCharacteristic, nameof(SetNotificationsStatus));
        public static readonly ResponseName SetIndicationsStatus = new ResponseName(MessageOwner.BleCharacteristic, nameof(SetIndicationsStatus));

        public static readonly ResponseName ReadDescriptor = new ResponseName(MessageOwner.BleDescriptor, nameof(ReadDescriptor));
        public static readonly ResponseName WriteDescriptor = new ResponseName(MessageOwner.BleDescriptor, nameof(WriteDescriptor));
    }
}
