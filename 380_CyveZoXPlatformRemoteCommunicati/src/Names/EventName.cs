/*
 * Defines the fixed set of event names as static read-only instances, each tagged with the Event
 * message type, an owner and its own field name via nameof. The protected constructor keeps the
 * set closed outside this class and its subclasses. Event classes hand one of these fields to
 * their base constructor.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Names
{
    using Domain.BaseClasses;

    /// <summary>
    /// All of the possible (Event) transport message names, encapsulated with static read-only properties.
    /// </summary>
    public class EventName : TransportNameBase
    {
        /// <summary>
        /// Follows the same pattern as the command names, except that the type passed to the base
        /// is always Event.
        /// </summary>
        protected EventName(MessageOwner owner, string name)
            : base(MessageType.Event, owner, name)
        {
        }

        public override string ToString() => $"Event: {base.ToString()}";

        /// <summary> System Events </summary>
        public static readonly EventName PeripheralInitialized = new EventName(MessageOwner.System, nameof(PeripheralInitialized));

        /// <summary> Ble Manager Events </summary>
        public static readonly EventName BleManagerStateChanged = new EventName(MessageOwner.BleManager, nameof(BleManagerStateChanged));
        public static readonly EventName ScanStateChanged = new EventName(MessageOwner.BleManager, nameof(ScanStateChanged));
        /// <summary>
        /// Owned by BleManager, not BleDevice, even though it concerns devices.
        /// </summary>
        public static readonly EventName DeviceUpdate = new EventName(MessageOwner.BleManager, nameof(DeviceUpdate));

        /// <summary> Ble Device Events</summary>
        public static readonly EventName Disconnected = new EventName(MessageOwner.BleDevice, nameof(Disconnected));
        public static readonly EventName MtuSizeChanged = new EventName(MessageOwner.BleDevice, nameof(MtuSizeChanged));
        public static readonly EventName SignalStrengthChanged = new EventName(MessageOwner.BleDevice, nameof(SignalStrengthChanged));
        public static readonly EventName NameChanged = new EventName(MessageOwner.BleDevice, nameof(NameChanged));
        public static readonly EventName StateChanged = new EventName(MessageOwner.BleDevice, nameof(StateChanged));
        public static readonly EventName ConnectionParameterUpdate = new EventName(MessageOwner.BleDevice, nameof(ConnectionParameterUpdate));
        /// <summary>
        /// Because nameof is used, this name string keeps the On prefix, unlike the other event
        /// names.
        /// </summary>
        public static readonly EventName OnPacketLengthUpdate = new EventName(MessageOwner.BleDevice, nameof(OnPacketLengthUpdate));

        /// <summary> Ble Characteristic Events</summary>
        public static readonly EventName NotificationReceived = new EventName(MessageOwner.BleCharacteristic, nameof(NotificationReceived));
        /// <summary>
        /// Used by IndicationReceivedEvent, whose base adds service and characteristic ids to the
        /// device id.
        /// </summary>
        public static readonly EventName IndicationReceived = new EventName(MessageOwner.BleCharacteristic, nameof(IndicationReceived));
    }
}
