/*
 * Static Uuid constants from the BLE contracts library, parsed once when the class is first used,
 * for the security, capability, protocol-configuration and MIC-notify identifiers the
 * authentication code refers to.
 */
using CyveZo.XPlatform.Ble.Contracts;
namespace CyveZo.Ratatosk.Communication.Authentication
{
    internal static class AuthConstants
    {
        public static readonly Uuid SecurityCapUuid =
            Uuid.Parse("DEB1C8C1-EC5E-42D3-9D0F-4D108A3C612C");

        public static readonly Uuid SecurityUuid =
            Uuid.Parse("6EAE2D11-57A1-43BF-BE4A-6326D0D94E88");

        public static readonly Uuid FITProtocolConfigUuid =
            Uuid.Parse("E09369EC-150B-40B0-ABD5-841CA383D7fA");

        public static readonly Uuid FITMicNotifyUuid =
                    Uuid.Parse("F1D25565-5C15-4323-8fC5-6B245A4476D0");
    }
}
