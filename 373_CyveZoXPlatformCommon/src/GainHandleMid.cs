namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// Ranges of the mid gain handle that mark a kind of device: a wireless CIC has one of the CIC
    /// transmitter handles.
    /// </summary>
    public static class GainHandleMid
    {
        public const GainHandleOptions CicWirelessMin = GainHandleOptions.Hp_xyzCIC_Tx;
        public const GainHandleOptions CicWirelessMax = GainHandleOptions.Hp_xyzCIC_Tx_19;
    }
}
