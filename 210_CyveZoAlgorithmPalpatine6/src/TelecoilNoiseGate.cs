/*
 * Reads the telecoil noise gate's smoothed power from the firmware variable and returns it as a
 * fraction of full scale, with the gate's minimum gain and thresholds declared as configuration
 * properties. The base GetSmoothPower throws, and the override matching the channel protocol
 * supplies the read: BLE through a direct-read command, detachable through the symbol's own read.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    [Property("TeleCoilNoiseGate.MinGain", typeof(int), FromConfiguration=true, MinValue = -20, MaxValue = 0, DefaultValue = 0)]				
    [Property("TeleCoilNoiseGate.LowPowerThresh", typeof(double), FromConfiguration=true, MinValue = 0.000, MaxValue = 1d, DefaultValue = 0.002)]	
    [Property("TeleCoilNoiseGate.HighPowerThresh", typeof(double), FromConfiguration=true, MinValue = 0.000, MaxValue = 1d, DefaultValue = 0.006)]	
    public class TelecoilNoiseGate : BlackboardComponent
    {
        private const string NgSmoothPowerName = "tc_ng_power";

        [Hidden()]
        public double GetSmoothPower(Channel channel)
        {
            // Reached only when neither the Ble nor the Detachable override applies to the
            // protocol in use.
            throw new BlackboardException("Missing the protocol specific implementation");
        }

        [Protocols(Protocols.Ble)]
        [Override("TelecoilNoiseGate.GetSmoothPower")]
        [Hidden()]
        public double BleGetSmoothPower(Channel channel)
        {
            VariableSymbol symbol = Blackboard.Firmware.Variables[NgSmoothPowerName];
            // The read length is four bytes per firmware word of the symbol.
            var dummyDataLength = 4 * symbol.WordCount;
            var dummyData = (byte[])Blackboard.Commands["BleDirectReadHandler.BleReadSymbols"].Invoke(channel, "DirectReadCommandId", (short)CustomCommandIDs.DirectReadId.TelecoilNoiseGateId, dummyDataLength );
			// Storing the converted value in symbol.Value lets both overrides share the same
			// scaling step that follows.
			symbol.Value = DirectReadConvert.CombineShortsToInt(DirectReadConvert.CombineBytesToShort(dummyData, 2));
            // Scales the signed 32-bit value by 2^31, so 1073741824 gives 0.5 and negative values
            // give negative fractions.
            return ((int)symbol.Value) / System.Math.Pow(2, 31);
        }

        [Protocols(Protocols.Detachable)]
        [Override("TelecoilNoiseGate.GetSmoothPower")]
        [Hidden()]
        public double LegacyGetSmoothPower(Channel channel)
        {
            VariableSymbol symbol = Blackboard.Firmware.Variables[NgSmoothPowerName];
            // Fills symbol.Value from the device before it is scaled below.
            symbol.Read(channel);
            return ((int)symbol.Value) / System.Math.Pow(2, 31);
       }
        
       
    }
}
