/*
 * Defines the Airlink device kinds as a data-contract enum, plus an extension that reports which
 * kinds support BLE.
 */
using System.Runtime.Serialization;

namespace CyveZo.Ratatosk.Communication
{
    [DataContract]
    public enum Airlink
    {
        None = 0,
        Noahlink,
        NoahlinkPro,
        Airlink1,
        Airlink2,
        Airlink2Ble,
        NoahlinkWireless,
        NoahlinkWireless2,
    }


    internal static class AirlinkExtensions
    {
        public static bool SupportsBle(this Airlink airlink)
        {
            // Only these two values count as BLE; None and every other value return false.
            return airlink == Airlink.Airlink2Ble || airlink == Airlink.NoahlinkWireless2;
        }
    }

}
