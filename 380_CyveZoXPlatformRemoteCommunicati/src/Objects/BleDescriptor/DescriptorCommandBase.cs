/*
 * A base for descriptor commands that adds a descriptor id to the characteristic, service and
 * device ids it inherits.
 */
namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleDescriptor
{
    using XPlatform.Ble.Contracts;
    using Domain.BaseClasses;
    using Domain.Names;
    using Domain.Objects.BleCharacteristic;
    using Newtonsoft.Json;

    public abstract class DescriptorCommandBase : CharacteristicCommandBase
    {
        protected DescriptorCommandBase(CommandName commandType)
            : base(commandType)
        {
        }

        public Uuid DescriptorId { get; set; }

        public override string ToString()
        {
            // Lists the ids from the descriptor outward to the device, followed by the message Id.
            return $"{GetType().Name} (DescriptorId: {DescriptorId}, (CharacteristicId: {CharacteristicId}, " +
                   $"(ServiceId: {ServiceId}), (DeviceId: {DeviceId}), Id: {Id}";
        }
    }
}
