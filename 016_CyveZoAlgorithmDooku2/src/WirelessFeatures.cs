/*
 * Packs five algorithm conditions into one short bit mask, with one flag per condition.
 */
namespace CyveZo.Algorithm.Dooku2
{
	public class WirelessFeatures : CyveZo.Ratatosk.Product.BlackboardComponent
	{
		public static void PopulateCriticalAlgoStatus(bool tsg_Enabled, short tsg_NoiseLevel, int frequencyLoweringCorrectedHandles, bool mirrorServicePresetBasedVC_Enable, bool os_IsMirrorServiceEnabled, int bandwidth, out short criticalAlgoStatus)
		{
			// Starts cleared, so any unmet condition leaves its bit zero; bits 2, 16 and 32 are
			// never set here.
			criticalAlgoStatus = 0;
			// The flag needs both inputs: if the noise level is zero or negative, no bit is set
			// even when enabled.
			if (tsg_Enabled && tsg_NoiseLevel > 0)
			{
				criticalAlgoStatus |= 1;
			}
			if (frequencyLoweringCorrectedHandles != 0)
			{
				criticalAlgoStatus |= 4;
			}
			if (mirrorServicePresetBasedVC_Enable)
			{
				criticalAlgoStatus |= 8;
			}
			if (os_IsMirrorServiceEnabled)
			{
				criticalAlgoStatus |= 64;
			}
			// The limit is inclusive: a bandwidth of 8000 sets 128, while 7999 does not.
			if (bandwidth >= 8000)
			{
				criticalAlgoStatus |= 128;
			}
		}
	}
}
