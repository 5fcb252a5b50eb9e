/*
 * Packs several feature settings into one bit-flag status value, with each condition that holds
 * OR-ing its own bit into a result that starts at zero.
 */
using System;
using Product = CyveZo.Ratatosk.Product;
using CyveZo.Algorithm.Core;

namespace CyveZo.Algorithm.Dooku1
{
    public class WirelessFeatures : Product.BlackboardComponent
    {
        #region Transformations

        [PropertyTransformationAttribute]
        public static void PopulateCriticalAlgoSatus(bool tsg_Enabled, short tsg_NoiseLevel, string frequencyLoweringMode, bool mirrorServicePresetBasedVC_Enable, bool os_IsMirrorServiceEnabled, int bandwidth,
            out short criticalAlgoStatus)
        {
            // Bits 0x02, 0x10 and 0x20 are never set here.
            criticalAlgoStatus = 0;

            if ((tsg_Enabled == true) && (tsg_NoiseLevel > 0))
            {
                criticalAlgoStatus = (short)(criticalAlgoStatus | 0x01);
            }

            // The ordinal comparison is case-sensitive, so "on" does not set 0x04, and a null mode
            // compares unequal.
            if (String.CompareOrdinal(frequencyLoweringMode, "On") == 0)
            {
                criticalAlgoStatus = (short)(criticalAlgoStatus | 0x04);
            }

            if (mirrorServicePresetBasedVC_Enable == true)
            {
                criticalAlgoStatus = (short)(criticalAlgoStatus | 0x08);   
            }

            if (os_IsMirrorServiceEnabled == true)
            {
                criticalAlgoStatus = (short)(criticalAlgoStatus | 0x40);
            }

            // Example: TSG enabled with noise 3 and bandwidth 8000 gives 0x01 | 0x80 = 0x81 (129).
            if (bandwidth >= 8000)
            {
                criticalAlgoStatus = (short)(criticalAlgoStatus | 0x80);
            }
        }
        #endregion
    }
}
