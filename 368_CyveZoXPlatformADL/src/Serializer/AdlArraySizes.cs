/*
 * Fixed element counts that set the binary layout SerializationReader reads. For ReadHours and
 * ReadInt32 callers a size is the number of values read. For Read16BitPack callers it is the
 * number of Int32 words read before unpacking. Changing any size moves every field that follows
 * it.
 */
namespace CyveZo.XPlatform.ADL.Serializer
{
    internal static class AdlArraySizes
    {
        internal const int NumberEnvironments = 7;
        internal const int NumberPresets = 8;
        internal const int NumberNormalPresets = 4;
        internal const int BassStateHistogram = 4;
        internal const int HistogramOnChargeWhenEnteringCharger = 6;
        /// <summary>
        /// Same size as the entering histogram, so the two blocks have one layout.
        /// </summary>
        internal const int HistogramOnChargeWhenExitingCharger = HistogramOnChargeWhenEnteringCharger;
        internal const int HistogramOnChargingTime = 5;
        internal const int HistogramOnIdleTimeInCharger = 4;
        internal const int HistogramOnMeanVolumeControlLevelPreset1 = 25;
        internal const int HistogramOnTime = 3;
        internal const int HistogramOnUseTimeFromFullChargeToLowBat = 6;
        internal const int SatisfyProgressPercentage = 2;
        internal const int VolumeControlCounterMax = 8640; // 24*60*6= 8640 counter has 10sec 
    }
}
