/*
 * Holds shared sizing constants for the dongle driver; the extended wireless status length is
 * derived as the base length plus 8, giving 34.
 */
namespace CyveZo.Ratatosk.FittingDongleDriver
{
    internal static class CommonConstants
    {
        internal static int UsbHeader = 3;
        internal static int PrefetchedMaxBufferSize = 247;

        internal static int FullRxPayload = 32;
        internal static int WirelessFifoSize = 30;

        internal static byte WirelessStatusLength = 26;
        internal static byte WirelessStatusLengthExtended = (byte)(WirelessStatusLength + 8);

        internal static int AddressFamilyOffset = 0;

    }

}
