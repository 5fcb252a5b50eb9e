namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleCharacteristic
{
    using Domain.Names;

    public class DiscoverDescriptorsCommand : CharacteristicCommandBase
    {
        public DiscoverDescriptorsCommand()
            : base(CommandName.DiscoverDescriptors)
        {
        }
    }
}
