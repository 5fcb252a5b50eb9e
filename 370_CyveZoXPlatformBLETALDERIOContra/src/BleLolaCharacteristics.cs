/*
 * Defines the Lola service Uuid and its characteristics. Each characteristic is a
 * CharacteristicWithName, so callers and BleUuidMapper read both the name and the Uuid from one
 * object. The mapper registers eight of these under the Lola service, keyed by their Name.
 */
namespace CyveZo.XPlatform.BLE.TALDERIO.Contracts
{
    using System;
    using Ble.Contracts;

    public static class BleLolaCharacteristics
    {
        /// <summary>
        /// Every Lola characteristic registered in BleUuidMapper reports this as its service.
        /// </summary>
        public static readonly Uuid LolaServiceUuid = new Uuid(new Guid("D49AB80D-B084-4377-B2C7-D07A333D8068"));
        /// <summary>
        /// The Name strings here are the keys BleUuidMapper stores, so renaming one changes the key
        /// callers must pass there; the mapper matches keys without regard to case.
        /// </summary>
        public static readonly CharacteristicWithName LolaProtocolInfo =
          new CharacteristicWithName("LolaProtocolInfo",
                                     new Uuid(new Guid("DC833985-98C3-4178-BBA2-0C9611D04FC2")));
        public static readonly CharacteristicWithName LolaDeviceId =
          new CharacteristicWithName("LolaDeviceId",
                                     new Uuid(new Guid("D833BDFA-9861-4898-A3D3-B5DAAD2AE2D1")));
        public static readonly CharacteristicWithName LolaInfo =
          new CharacteristicWithName("LolaInfo",
                                     new Uuid(new Guid("E5054CC2-0132-422C-856D-CAFE4A19D042")));
        public static readonly CharacteristicWithName LolaCertificate =
          new CharacteristicWithName("LolaCertificate",
                                     new Uuid(new Guid("5B38E1B8-CF2B-4034-A360-EA77C0481961")));
        public static readonly CharacteristicWithName LolaOperation =
          new CharacteristicWithName("LolaOperation",
                                     new Uuid(new Guid("5995FC54-4579-4525-A041-BE32278D9514")));
        public static readonly CharacteristicWithName LolaDspError =
          new CharacteristicWithName("LolaDspError",
                                     new Uuid(new Guid("93FDA4D0-6FBA-44CE-9555-4B26770124F4")));
        public static readonly CharacteristicWithName LolaRadioError =
          new CharacteristicWithName("LolaRadioError",
                                     new Uuid(new Guid("8E047267-A665-47E2-B1B8-B98B75C1EB7D")));
        public static readonly CharacteristicWithName LolaPersistedError =
          new CharacteristicWithName("LolaPersistedError",
                                     new Uuid(new Guid("4BE2DC93-5295-4856-B3FD-EC05B94D12EB")));
        /// <summary>
        /// RptCommand is absent from BleUuidMapper's table, so ContainsKey("RptCommand") returns
        /// false and the mapper's indexer throws KeyNotFoundException for it.
        /// </summary>
        public static readonly CharacteristicWithName RptCommand =
          new CharacteristicWithName("RptCommand",
                                     new Uuid(new Guid("ADCC76C3-7D42-4DCB-8024-1EE782D51DE8")));
    }
}
