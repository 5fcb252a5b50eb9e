/*
 * Holds nine integer error fields for a charger and turns them into and out of text through the
 * Serializer helper.
 */
using System;
using CyveZo.XPlatform.Helpers; 

namespace CyveZo.Algorithm.Dooku3
{
    [Serializable]
    public class EpsonCharger
    {
        #region Properties

        public int EpsonChargerHalfHourError { get; set; }

        public int EpsonChargerVoltageCommonCollectorLowError { get; set; }

        public int EpsonChargerTempLowError { get; set; }

        public int EpsonChargerFlashCycleError { get; set; }

        public int EpsonChargerOverVoltageError { get; set; }

        public int EpsonChargerFlashSystemError { get; set; }

        public int EpsonChargerBatteryError { get; set; }
 
        public int EpsonChargerAdError { get; set; }

        public int EpsonChargerTempHighError { get; set; }

        /// <summary>
        /// ToString returns the serialized form rather than a readable summary, and Parse passes
        /// text to the matching Deserialize call, so the two methods are used as a pair.
        /// </summary>
        public override string ToString() 
        {
            return Serializer.Serialize(this);
        }

        public static EpsonCharger Parse(string value)
        {
            return Serializer.Deserialize<EpsonCharger>(value);
        }

        #endregion
    }
}
