/*
 * Defines the fixed set of command names as static read-only instances. Each one pairs the Command
 * message type with an owner and a name string taken by nameof from its own field, so the string
 * always equals the field identifier. The instances are built once during type initialization, in
 * field order. Because the constructor is protected, no code outside this class or a subclass can
 * add names. Command message classes pass one of these fields to their base constructor to say
 * which command they carry.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Names
{
    using Domain.BaseClasses;

    /// <summary>
    /// All of the possible (Command) transport message names, encapsulated with static read-only properties.
    /// </summary>
    public class CommandName : TransportNameBase
    {
        /// <summary>
        /// Fixes the message type to Command for every instance, so callers only choose the owner
        /// and the name.
        /// </summary>
        protected CommandName(MessageOwner owner, string name)
            : base(MessageType.Command, owner, name)
        {
        }

        /// <summary>
        /// Puts "Command: " in front of the base text, so logs show the kind of name first.
        /// </summary>
        public override string ToString() => $"Command: {base.ToString()}";

        /// <summary> System Commands </summary>
        public static readonly CommandName ResetSystem = new CommandName(MessageOwner.System, nameof(ResetSystem));

        /// <summary> Ble Manager Commands </summary>
        public static readonly CommandName StartScan = new CommandName(MessageOwner.BleManager, nameof(StartScan));
        public static readonly CommandName StopScan = new CommandName(MessageOwner.BleManager, nameof(StopScan));

        /// <summary> Ble Device Commands</summary>
        public static readonly CommandName Connect = new CommandName(MessageOwner.BleDevice, nameof(Connect));
        public static readonly CommandName Disconnect = new CommandName(MessageOwner.BleDevice, nameof(Disconnect));
        public static readonly CommandName NegotiateMtuSize = new CommandName(MessageOwner.BleDevice, nameof(NegotiateMtuSize));
        public static readonly CommandName DiscoverServices = new CommandName(MessageOwner.BleDevice, nameof(DiscoverServices));
        public static readonly CommandName ForgetServices = new CommandName(MessageOwner.BleDevice, nameof(ForgetServices));
        /// <summary>
        /// Owned by BleDevice, which matches UpdatePacketLengthCommand deriving from the device
        /// command base.
        /// </summary>
        public static readonly CommandName UpdatePacketLength = new CommandName(MessageOwner.BleDevice, nameof(UpdatePacketLength));

        /// <summary> Write-through to underlying Device for property access. </summary>
        public static readonly CommandName GetState = new CommandName(MessageOwner.BleDevice, nameof(GetState));
        public static readonly CommandName GetName = new CommandName(MessageOwner.BleDevice, nameof(GetName));
        public static readonly CommandName GetRssi = new CommandName(MessageOwner.BleDevice, nameof(GetRssi));
        public static readonly CommandName GetMtuSize = new CommandName(MessageOwner.BleDevice, nameof(GetMtuSize));

        /// <summary> Ble Service Commands </summary>
        public static readonly CommandName DiscoverCharacteristics = new CommandName(MessageOwner.BleService, nameof(DiscoverCharacteristics));
        /// <summary>
        /// Owned by BleService rather than by the device, like DiscoverCharacteristics.
        /// </summary>
        public static readonly CommandName DiscoverIncludedServices =  new CommandName(MessageOwner.BleService, nameof(DiscoverIncludedServices));

        /// <summary> Ble Characteristic Commands </summary>
        public static readonly CommandName ReadCharacteristic = new CommandName(MessageOwner.BleCharacteristic, nameof(ReadCharacteristic));
        public static readonly CommandName WriteCharacteristic = new CommandName(MessageOwner.BleCharacteristic, nameof(WriteCharacteristic));
        public static readonly CommandName PrepareWriteCharacteristicBatch = new CommandName(MessageOwner.BleCharacteristic, nameof(PrepareWriteCharacteristicBatch));
        public static readonly CommandName ExecuteWriteCharacteristicBatch = new CommandName(MessageOwner.BleCharacteristic, nameof(ExecuteWriteCharacteristicBatch));
        /// <summary>
        /// Owned by BleCharacteristic, not BleDescriptor, because it acts on a characteristic; its
        /// response class sits with the characteristic messages.
        /// </summary>
        public static readonly CommandName DiscoverDescriptors = new CommandName(MessageOwner.BleCharacteristic, nameof(DiscoverDescriptors));
        public static readonly CommandName SetNotificationsStatus = new CommandName(MessageOwner.BleCharacteristic, nameof(SetNotificationsStatus));
        public static readonly CommandName SetIndicationsStatus = new CommandName(MessageOwner.BleCharacteristic, nameof(SetIndicationsStatus));

        /// <summary> Ble Descriptor Commands </summary>
        public static readonly CommandName ReadDescriptor = new CommandName(MessageOwner.BleDescriptor, nameof(ReadDescriptor));
        /// <summary>
        /// Descriptor commands such as ReadDescriptorCommand derive from a base that carries the
        /// descriptor, characteristic, service and device ids.
        /// </summary>
        public static readonly CommandName WriteDescriptor = new CommandName(MessageOwner.BleDescriptor, nameof(WriteDescriptor));
    }
}
