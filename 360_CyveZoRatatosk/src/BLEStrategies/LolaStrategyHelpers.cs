using CyveZo.Ratatosk.Communication;

namespace CyveZo.Ratatosk.BLEStrategies
{
    /// <summary>
    /// Checks the BLE direct-access strategies share before a Lola read or write.
    /// </summary>
    internal static class LolaStrategyHelpers
    {
        /// <summary>
        /// Throws unless Lola direct access is enabled on the side.
        /// </summary>
        public static void CheckLolaEnabled(BluetoothCommunicationDevice device, Side side)
        {
            var state = device.GetLolaState(side);
            if (state != LolaState.Enabled)
            {
                throw new LolaException(side, string.Format("Lola direct access is not enabled (state '{0}')", state));
            }
        }
    }
}
