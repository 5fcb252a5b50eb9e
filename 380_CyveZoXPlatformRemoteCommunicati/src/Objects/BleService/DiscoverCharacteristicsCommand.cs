namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.BleService
{
    using Domain.Names;
    using XPlatform.Ble.Contracts;

    public class DiscoverCharacteristicsCommand : ServiceCommandBase
    {
        public DiscoverCharacteristicsCommand()
            : base(CommandName.DiscoverCharacteristics)
        {
            Parameters = new Parms();
        }

        public Parms Parameters { get; set; }

        public class Parms
        {
            public Uuid[] CharacteristicUuids { get; set; }
        }
    }
}
