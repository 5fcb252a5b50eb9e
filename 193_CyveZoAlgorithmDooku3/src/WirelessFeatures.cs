namespace CyveZo.Algorithm.Dooku3
{
    public class WirelessFeatures : Ratatosk.Product.BlackboardComponent
    {
		/// <summary>
		/// Builds a bit mask from independent flags, each condition OR-ing in its own bit, so
		/// several can be set together; values 2, 16 and 32 are never set here.
		/// </summary>
		public static void PopulateCriticalAlgoStatus(bool tsg_Enabled, short tsg_NoiseLevel, int frequencyLoweringCorrectedHandles, bool mirrorServicePresetBasedVC_Enable, bool os_IsMirrorServiceEnabled, int bandwidth, out short criticalAlgoStatus)
		{
			criticalAlgoStatus = 0;
			// Noise generation counts only when it is enabled and its level is above zero.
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
			// The threshold is inclusive, so a bandwidth of exactly 8000 sets 128.
			if (bandwidth >= 8000)
			{
				criticalAlgoStatus |= 128;
			}
		}
	}
}
