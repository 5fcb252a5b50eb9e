using System;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Palpatine6
{
    /// <summary>
    /// SampleRate defaults to 15625, the same value as PlatformDefines.SampleRate, and the two have
    /// to be kept equal by hand.
    /// </summary>
    [Property("SampleRate", typeof(int), DefaultValue = 15625, IsShared = true, IsVisibleOn = "")]
    [Property("MechanicalPlatform", typeof(string), DefaultValue = "BehindTheEar", FromConfiguration = true, IsShared = true
        , AllowedValues = new string[] { "BehindTheEar", "RemoteMic", "InTheEar", "BAHA" })]
    [Property("MechanicalPlatformType", typeof(MechanicalPlatformType))]
    public class PlatformSettings : BlackboardComponent
    {
        [PropertyTransformation]
        public static void setMechanicalPlatformType(string mechanicalPlatform, out MechanicalPlatformType mechanicalPlatformType)
        {
            // The string has to be one of AllowedValues, since the converter decides what happens
            // with any other text.
            mechanicalPlatformType = MechanicalPlatformTypeConverter.ToMechanicalPlatformType(mechanicalPlatform);
        }

        /// <summary>
        /// Calculates the criticalalgoritmstatus based on different on/off conditions.
        /// Each enabled module sets its related bit.
        /// </summary>
        /// <param name="tsg_Enabled">If the Temporal Spectral Gating is enabled, bit 0x01 is set</param>
        /// <param name="satisfy_Enabled">If the Satisfy AGC-O is enabled, bit 0x02 is set</param>
        /// <param name="freqLow_Mode">If the FrequencyLowering mode is "On", bit 0x04 is set</param>
        /// <param name="mirrorServicePresetBasedVC_Enable"></param>
        /// <param name="timer_Enabled"></param>
        /// <param name="iphoneGainHandler_Enable"></param>
        /// <param name="criticalAlgoStatus">Returns a bitfield represented in HEX type: 0x00XX</param>
        [PropertyTransformation]
        public static void CalculateBitmaskTransformationCriticalAlgos(bool tsg_Enabled, bool satisfy_Enabled, string freqLow_Mode, bool mirrorServicePresetBasedVC_Enable, bool timer_Enabled, bool iphoneGainHandler_Enable, out short criticalAlgoStatus)
        {
            // Each flag owns its own bit, so adding them gives the same result as ORing them; the
            // highest total is 0x3F.
            criticalAlgoStatus = 0;
            if (tsg_Enabled) { criticalAlgoStatus += (short)((uint)1 * 0x0001); }
            if (satisfy_Enabled) { criticalAlgoStatus += (short)((uint)1 * 0x0002); }
            // Only the exact, case-sensitive "On" sets bit 0x04; a null mode is treated as not on.
            if (String.CompareOrdinal(freqLow_Mode, "On") == 0) { criticalAlgoStatus += (short)((uint)1 * 0x0004); }
            if (mirrorServicePresetBasedVC_Enable) { criticalAlgoStatus += (short)((uint)1 * 0x0008); }
            if (timer_Enabled) { criticalAlgoStatus += (short)((uint)1 * 0x0010); }
            if (iphoneGainHandler_Enable) { criticalAlgoStatus += (short)((uint)1 * 0x0020); }
        }
    }
}
