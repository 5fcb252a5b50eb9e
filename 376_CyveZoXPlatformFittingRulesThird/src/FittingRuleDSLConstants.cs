using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.FittingRules.ThirdParty
{
    /// <summary>
    /// Shared DSL tables; the ten-entry arrays line up index for index with
    /// DSLFrequenciesExtendedBandwidth, 250 Hz through 8000 Hz.
    /// </summary>
    public static class FittingRuleDSLConstants
    {
        public const int PediatricAgeInMonths = 192; // approximates 16 years
        /// <summary>
        /// Ten entries; every native buffer is sized from this array's length, so the standard set
        /// is padded up to it.
        /// </summary>
        public static readonly Int16[] DSLFrequenciesExtendedBandwidth = new Int16[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 }; //500Hz is pivot
        /// <summary>
        /// Standard set is the extended set without 8000 Hz, nine entries, so dropping or appending
        /// the last slot converts between them.
        /// </summary>
        public static readonly Int16[] DSLFrequencies = new Int16[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000 };//500Hz is pivot
        public static readonly double[] DSLADULTCORRECTIONSDBSPL = { 17.5, 9.5, 6.0, 5.5, 9.5, 11.5, 13.0, 15.0, 16.0, 15.5 };//500Hz is pivot
        public static readonly double[] DSL2ccToOSPLOffsets = { 3.0, 3.0, 4.0, 5.0, 7.0, 8.0, 10.0, 11.0, 13.0, 17.0 };//500Hz is pivot
        public static readonly int[] NHLToEHLCorrectionsDBSPL = { 30, 20, 17, 15, 12, 10, 7, 5, 5, 5 };//500Hz is pivot
        public const int DEFAULT_UPPER_UCL_LIMIT = 110;
        /// <summary>
        /// Marks a slot the native library left unfilled; compared after truncating to int, so any
        /// value from -999.99 to -999.0 counts as blank.
        /// </summary>
        public const double DSLBLANK = -999.9;
        /// <summary>
        /// The null check never fires because the array is initialized just above, so this is
        /// always 10.
        /// </summary>
        public static int DSLAudiometricFrequenciesTotal = FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth == null ? 10 : FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth.Length;

        // Based on the output in the ANSI S3.6-1996 '2cc coupler'
        // 500Hz is pivot
        //  OSPL90 = 90 + SPL2cc + X
        // To calculate the HL in 6cc coupler = OSPL90 + HL2cc - 2
        // Insert Phone Response (HL2cc == InsPhoneThreshold)
        // OSPL90 - Calculated based on the IEC 'occluded ear simulator'
        // 500Hz is pivot
        //    OSPL90 = Normal Loud Discomfort level for Normal Hearing people ~= [100, 102, 101, 100, 100, 100, 99, 97, 97, 97]
        //    Range_LDL = OSPL90 +- 15
        //    OSPL90 = 90 + HL6cc2cc
        // For 2cc coupler values OSPL(90)2cc
        //   HL2cc = OSPL90 - 90 - X
        //   OSPL90_2cc = OSPL90 - (HL6cc2cc - HL2cc)
        //   Using the HL for earmolds, i.e, InsPhoneThreshold, we get
        //   OSPL90_2cc = OSPL90 - (HL6cc2cc - InsPH_Thr)
        internal static DoubleValues Creator = DoubleValues.Factory(FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth);
        /// <summary>
        /// Each Creator curve needs ten values, one for each extended-bandwidth frequency.
        /// </summary>
        internal static DoubleValues HL6cc2cc = Creator.Create(new double[] { 13.2, 6.75, 4.5, 2.1, 3.75, 5.3, 3.0, 0.6, 0.6, 0.6 });
        internal static DoubleValues InsPhThr = Creator.Create(new double[] { 13.2, 6.75, 4.5, 2.1, 3.75, 5.3, 3.0, 0.6, 0.6, 0.6 });
        internal static DoubleValues NormLDL = Creator.Create(new double[] { 100, 102, 101, 100, 100, 100, 99, 97, 97, 97 });
        internal static DoubleValues RangeLDL = Creator.Create(new double[] { 15, 15, 16, 18, 18, 18, 17, 16, 15, 14 });
        internal static DoubleValues SFtoEarCanal = Creator.Create(new double[] { 1.0, 1.8, 2.9, 2.6, 5.3, 12.0, 15.3, 14.3, 7.3, 5.3 });//HyBridOption6
        internal static DoubleValues DSLmodOffsetsNorm = Creator.Create(new double[] { -4.0, -2.0, -1.0, 0.0, 0.0, 0.0, 0.0, -1.0, -1.0, -1.0 }); //DSLTarg_v5m5_CyveZo_AGC_HyBrid_Basic_Normal
        internal static DoubleValues DSLmodOffsetsSoft = Creator.Create(new double[] { -9.0, -5.0, -4.0, -3.0, -3.0, -3.0, -4.0, -5.0, -5.0, -5.0 });  //DSLTarg_v5m5_CyveZo_AGC_HyBrid_Basic_Quiet
        internal static DoubleValues DSLmodOffsetsLoud = Creator.Create(new double[] { -4.0, -2.0, -1.0, 0.00, 1.0, 1.0, 5.0, 0.0, -1.0, -2.0 });   //DSLTarg_v5m5_CyveZo_AGC_HyBrid_Basic_Loud
    }
}
