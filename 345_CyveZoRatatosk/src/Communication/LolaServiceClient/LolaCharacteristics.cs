/*
 * Holds the Uuid values for the Lola BLE service and the characteristics named after it, each
 * parsed from a fixed string when the class is first initialized. All fields are static, so every
 * caller shares the same instances.
 */
using CyveZo.XPlatform.Ble.Contracts;

namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    internal static class LolaCharacteristics
    {
        public static Uuid LolaServiceUuid = Uuid.Parse("D49AB80D-B084-4377-B2C7-D07A333D8068");
        public static Uuid LolaProtocolInfoUuid = Uuid.Parse("DC833985-98C3-4178-BBA2-0C9611D04FC2");
        public static Uuid LolaDeviceIdUuid = Uuid.Parse("D833BDFA-9861-4898-A3D3-B5DAAD2AE2D1");
        public static Uuid LolaInfoUuid = Uuid.Parse("E5054CC2-0132-422C-856D-CAFE4A19D042");
        public static Uuid LolaCertificateUuid = Uuid.Parse("5B38E1B8-CF2B-4034-A360-EA77C0481961");
        public static Uuid LolaOperationUuid = Uuid.Parse("5995FC54-4579-4525-A041-BE32278D9514");
    }
}
