namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using XPlatform.Ble.Contracts;
    using Domain.BaseClasses;
    using Domain.Names;
    using Domain.Objects.BleService;
    using Newtonsoft.Json;

    /// <summary>
    /// Base class used by all commands that relate to a Ble Characteristic. 
    /// </summary>
    public abstract class CharacteristicCommandBase : ServiceCommandBase
    {
        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="commandType">Identifies the command type.</param>
        protected CharacteristicCommandBase(CommandName commandType)
            : base(commandType)
        {
        }

        /// <summary>
        /// Identifies the characteristic within ServiceId, and DescriptorCommandBase adds
        /// DescriptorId below it.
        /// </summary>
        public Uuid CharacteristicId { get; set; }

        /// <summary>
        /// Log text listing the address chain from characteristic up to device, followed by the
        /// command Id.
        /// </summary>
        public override string ToString()
        {
            return $"{GetType().Name} (CharacteristicId: {CharacteristicId}, (ServiceId: {ServiceId}), " +
                   $"(DeviceId: {DeviceId}), Id: {Id}";
        }
    }
}
