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
        public static readonly ResponseName Connect = new ResponseName(MessageOwner.BleDevice, nameof(Connect));
        public static readonly ResponseName Disconnect = new ResponseName(MessageOwner.BleDevice, nameof(Disconnect));
        public static readonly ResponseName NegotiateMtuSize = new ResponseName(MessageOwner.BleDevice, nameof(NegotiateMtuSize));
        public static readonly ResponseName DiscoverServices = new ResponseName(MessageOwner.BleDevice, nameof(DiscoverServices));
        public static readonly ResponseName ForgetServices = new ResponseName(MessageOwner.BleDevice, nameof(ForgetServices));
        public static readonly ResponseName GetState = new ResponseName(MessageOwner.BleDevice, nameof(GetState));
        public static readonly ResponseName GetName = new ResponseName(MessageOwner.BleDevice, nameof(GetName));
        public static readonly ResponseName GetRssi = new ResponseName(MessageOwner.BleDevice, nameof(GetRssi));
        public static readonly ResponseName GetMtuSize = new ResponseName(MessageOwner.BleDevice, nameof(GetMtuSize));

        public static readonly ResponseName DiscoverCharacteristics = new ResponseName(MessageOwner.BleService, nameof(DiscoverCharacteristics));
        public static readonly ResponseName DiscoverIncludedServices = new ResponseName(MessageOwner.BleService, nameof(DiscoverIncludedServices));

        public static readonly ResponseName ReadCharacteristic = new ResponseName(MessageOwner.BleCharacteristic, nameof(ReadCharacteristic));
        public static readonly ResponseName WriteCharacteristic = new ResponseName(MessageOwner.BleCharacteristic, nameof(WriteCharacteristic));
        public static readonly ResponseName PrepareWriteCharacteristicBatch = new ResponseName(MessageOwner.BleCharacteristic, nameof(PrepareWriteCharacteristicBatch));
        public static readonly ResponseName ExecuteWriteCharacteristicBatch = new ResponseName(MessageOwner.BleCharacteristic, nameof(ExecuteWriteCharacteristicBatch));
        public static readonly ResponseName DiscoverDescriptors = new ResponseName(MessageOwner.BleCharacteristic, nameof(DiscoverDescriptors));
        public static readonly ResponseName SetNotificationsStatus = new ResponseName(MessageOwner.BleCharacteristic, nameof(SetNotificationsStatus));
        public static readonly ResponseName SetIndicationsStatus = new ResponseName(MessageOwner.BleCharacteristic, nameof(SetIndicationsStatus));

        public static readonly ResponseName ReadDescriptor = new ResponseName(MessageOwner.BleDescriptor, nameof(ReadDescriptor));
        public static readonly ResponseName WriteDescriptor = new ResponseName(MessageOwner.BleDescriptor, nameof(WriteDescriptor));
    }
}
