/*
 * Turns DFS initialization settings into firmware variables. Static encoders on DfsInitRecipe take
 * named properties and return a FirmwareVariable keyed by a DfsInitSymbols name, or null when the
 * setup string rules encoding out. Helper types pack the values: InitQualityThreshold writes four
 * ratios as DSP dB shorts in a fixed order, InitSetup packs five flags into the bit mask read
 * through Type, and InitQualityAchieved reads two dB values back. LevelConverter maps between
 * linear amplitude and a dB scale anchored at one reference pair, while ModellerSettings only
 * declares configuration properties with their defaults and ranges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Numeric;

namespace CyveZo.Algorithm.Dooku3
{
    /// <summary>
    /// Upper filter orders held in mutable static fields rather than constants, so an assignment
    /// anywhere changes the value for every later reader in the process.
    /// </summary>
    public static class FilterOrders
    {
        public static int MaxOrderIirA = 16;
        public static int MaxOrderIirB = 16;
        public static int MaxOrderFirCh2 = 16;
    }

    /// <summary>
    /// Holds two achieved ratios decoded from a short array, where index 0 is the peak ratio and
    /// index 1 the noise ratio; an array shorter than two elements throws IndexOutOfRangeException.
    /// </summary>
    public class InitQualityAchieved
    {
        public double PeakHeadToPeakTail;
        public double NoiseHeadToNoiseTail;

        public InitQualityAchieved(short[] values)
        {
            DeSerialize(values);
        }

        /// <summary>
        /// Can be called again on an existing instance to overwrite both fields; any values beyond
        /// index 1 are ignored.
        /// </summary>
        public void DeSerialize(short[] values)
        {
            PeakHeadToPeakTail = values[0].FromDSPdB();
            NoiseHeadToNoiseTail = values[1].FromDSPdB();
        }
    }

    public class InitQualityThreshold
    {
        /// <summary>
        /// The element order is peak ramp-up, peak measurement, noise ramp-up, noise measurement,
        /// and the receiving side depends on that position, so reordering the list changes which
        /// threshold each slot carries.
        /// </summary>
        public short[] Serialize()
        {
            return new List<short>
                {
                    PeakHeadToPeakTailRatioRampup.ToDSPdB(),
                    PeakHeadToPeakTailRatioMeasurement.ToDSPdB(),
                    NoiseHeadToNoiseTailRatioRampup.ToDSPdB(),
                    NoiseHeadToNoiseTailRatioMeasurement.ToDSPdB()
                }.ToArray();
        }

        public double PeakHeadToPeakTailRatioRampup;

        public double PeakHeadToPeakTailRatioMeasurement;

        public double NoiseHeadToNoiseTailRatioRampup;

        public double NoiseHeadToNoiseTailRatioMeasurement;
    }

    /// <summary>
    /// Maps linear values to dB as a + b·ln(linear) with b = 20/ln10, which is 20·log10 shifted so
    /// the reference linear value lands on the reference dB value. For example, (94, 1) gives a =
    /// 94, so todBSPL(10) = 114 and toLinear(114) = 10. Linear inputs must be positive, since ln(0)
    /// is negative infinity and ln of a negative number is NaN.
    /// </summary>
    public class LevelConverter
    {
        public LevelConverter(double dBSPL, double linear)
        {
            // b is about 8.686 and converts a natural log into 20·log10; it must be set before a,
            // which uses it.
            b = 20.0/Math.Log(10);
            a = dBSPL - b*Math.Log(linear);
        }

        public double todBSPL(double linear) { return a + b*Math.Log(linear); }
        /// <summary>
        /// Exact inverse of todBSPL for the same a and b.
        /// </summary>
        public double toLinear(double dBSPL) { return Math.Exp((dBSPL - a)/ b); }

        private double a, b;
    }

    /// <summary>
    /// Flags for one initialization setup. Channel1, Channel2, Channel3, Telecoil and Aocc set bits
    /// 0 to 4 and are readable only through Type, except Telecoil, which also has a getter. The
    /// channel numbers and the IsDfsInit and IsAoccInit fields are stored separately and never
    /// affect Type.
    /// </summary>
    public class InitSetup
    {
        /// <summary>
        /// Five bits, one per flag; the bit index fixes that flag's weight in Type.
        /// </summary>
        private readonly BitArray _bitArray = new BitArray(5);

        public bool Channel1 { set { _bitArray.Set(0, value); } }
        public int FrontChannel;

        public bool Channel2 { set { _bitArray.Set(1, value); } }
        public int RearChannel;

        public bool Channel3 { set { _bitArray.Set(2, value); } }
        public int MieChannel;

        public bool Telecoil { get { return _bitArray.Get(3); } set { _bitArray.Set(3, value); } }
        public bool IsDfsInit;

        public bool Aocc { set { _bitArray.Set(4, value); } }
        public bool IsAoccInit;

        public short Type { 
            get 
            { 
                // BitArray.CopyTo packs the bits into the int least significant first, so Channel1
                // plus Telecoil gives 1 + 8 = 9. With five bits the largest value is 31, so the
                // cast to short cannot overflow.
                var array = new int[1];
                _bitArray.CopyTo(array, 0);
                return (short)array[0];
            } 
        }
        public short AutoLevelChannel = 1;
    }
    
    // The class has no members of its own. Each Property attribute declares a setting with its
    // type, default and, for some, a range, an allowed-value list or a custom serializer.
    // PeakHeadToTailRatio and MeanHeadToTailRatio carry the same names that
    // InitQualityThresholdEncoder lists as inputs.
    [Property("MaxAbsFxpPole", typeof (double), FromConfiguration = true, DefaultValue = 0.98)]
    [Property("MaxAbsPole", typeof(double), FromConfiguration = true, DefaultValue = 0.95)]
    [Property("MeanHeadToTailRatio", typeof (double), FromConfiguration = true, MinValue = 0, MaxValue = 100,
        DefaultValue = 12)]
    [Property("PeakHeadToTailRatio", typeof (double), FromConfiguration = true, MinValue = 0, MaxValue = 100,
        DefaultValue = 18)]
    [Property("MeanHeadToTailRatioForBteMicsInMieSetup", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100,
        DefaultValue = 9)]
    [Property("PeakHeadToTailRatioForBteMicsInMieSetup", typeof(double), FromConfiguration = true, MinValue = 0, MaxValue = 100,
        DefaultValue = 15)]
    [Property("MaxFailToFinalize", typeof (int[]), FromConfiguration = true, DefaultValue = new[] {3, 5})]
    [Property("MaxIterToFinalize", typeof (int[]), FromConfiguration = true, DefaultValue = new[] {10, 25})]
    [Property("BulkDelayMaxSearchRange", typeof (int), FromConfiguration = true, DefaultValue = 21)]
    [Property("BulkDelayMinSearchRange", typeof (int), FromConfiguration = true, DefaultValue = 4)]
    [Property("TolToFinalize", typeof (double), FromConfiguration = true, DefaultValue = 0.0005)]
    [Property("UseResponseMagnitudeWeighting", typeof (bool), FromConfiguration = true, DefaultValue = true)]
    [Property("FinalizeSolution", typeof(bool), FromConfiguration = true, DefaultValue = true)]
    [Property("GnFinalizeSolution", typeof (bool), FromConfiguration = true, DefaultValue = true)]
    [Property("RetryBestUnstable", typeof (bool), FromConfiguration = true, DefaultValue = true)]
    [Property("RetryAdjacentBulkDelays", typeof (int), FromConfiguration = true, DefaultValue = 1)]
    [Property("ApplyCosineWindows", typeof (string), FromConfiguration = true, DefaultValue = "ExtentedSequenceLength",
        AllowedValues = new[] {"None", "Normal", "ExtentedSequenceLength"})]
    [Property("DcZeroExcludedInResponse", typeof (bool), FromConfiguration = true, DefaultValue = false)]

    [Property("LFCosineWindowFMin", typeof(BandwidthSettings[]), UseEqualForComparison = true,
        FromConfiguration = true, CustomSerializerType = typeof(BandwidthSettingsSerializer),
        DefaultValue = "{6kHz:64,7kHz:64,8kHz:64,9kHz:64,10kHz:64}")]
    [Property("LFCosineWindowFMax", typeof(BandwidthSettings[]), UseEqualForComparison = true,
        FromConfiguration = true, CustomSerializerType = typeof(BandwidthSettingsSerializer),
        DefaultValue = "{6kHz:400,7kHz:400,8kHz:400,9kHz:400,10kHz:400}")]
    [Property("HFCosineWindowFMin", typeof(BandwidthSettings[]), UseEqualForComparison = true,
        FromConfiguration = true, CustomSerializerType = typeof(BandwidthSettingsSerializer),
        DefaultValue = "{6kHz:7400,7kHz:7812, 8kHz:8600, 9kHz:9600, 10kHz:9800}")]
    [Property("HFCosineWindowFMax", typeof(BandwidthSettings[]), UseEqualForComparison = true,
        FromConfiguration = true, CustomSerializerType = typeof(BandwidthSettingsSerializer),
        DefaultValue = "{6kHz:9000,7kHz:10417, 8kHz:10417, 9kHz:10417, 10kHz:10417}")]
    [Property("ApplyAntiAliasing", typeof(bool), FromConfiguration = true, DefaultValue = true)]
    [Property("ApplyInsertionGain", typeof (bool), FromConfiguration = true, DefaultValue = false)]
    [Property("OpenEarGainCompensation", typeof (double), FromConfiguration = true, DefaultValue = 0.5)]
    [Property("OpenEarGain", typeof (Curve), CustomSerializerType = typeof(CurveSerializer), FromConfiguration = true, DefaultValue =
        "[(200; -1): (212; -0.8):(224;-0.8):(236;-1):(250;-0.9):(265;-0.6):(280;-0.6):(300;-0.2):"+
        "(315;-0.2):(335;0.1):(355;0.4):(375;0.7):(400;1.1):(425;0.8):(450;0.7):(475;1.5):(500;1.5):"+
        "(530;1.6):(560;2.2):(600;2.1):(630;2):(670;2.5):(710;2.5):(750;2.6):(800;2.5):(850;2.3):"+
        "(900;2.4):(1000;2.5):(1060;2.3):(1120;2.8):(1180;2.6):(1250;2.9):(1320;2.5):(1400;2.7):"+
        "(1500;3):(1600;5):(1700;6.4):(1800;7.8):(1900;10.4):(2000;11.5):(2120;14):(2240;14.5):"+
        "(2360;16.8):(2500;17.2):(2650;17.6):(2800;17.5):(3000;16.5):(3150;16.1):(3350;16.1):"+
        "(3550;16):(3750;14.9):(4000;14.4):(4250;14):(4500;14):(4750;13.3):(5000;12):(5300;10.8):"+
        "(5600;8.8):(6000;6.8):(6300;5.8):(6700;3.5):(7100;-0.2):(7500;0.5):(8000;2.8):(8600;6.3):"+
        "(8900;4):(9100;-1.5):(9400;-2.9):(10000;3.5)]")]

    [Property("NBins", typeof (int), FromConfiguration = true, DefaultValue = 128)]
    [Property("WindowRespReduction", typeof (int), FromConfiguration = true, DefaultValue = 8)]
    [Property("ApplyBoostGain", typeof (bool), FromConfiguration = true, DefaultValue = true,
        Description = "Apply feedback peak gain to reduce fixed filter underflow")]
    [Property("BoostLevel", typeof (double), FromConfiguration = true, DefaultValue = -30.0,
        Description = "Boost level relative to feedback peak gain to reduce fixed filter underflow")]
    [Property("BoostMax", typeof (double), FromConfiguration = true, DefaultValue = 100.0,
        Description = "Max boost gain")]
    [Property("BoostNorm", typeof (double), FromConfiguration = true, DefaultValue = 0.75,
        Description = "Norm for shaping the boost curve")]
    public class ModellerSettings : BlackboardComponent
    {
    }

    /// <summary>
    /// Groups the encoders that turn DFS initialization properties into firmware variables. Each
    /// encoder names its input properties in its PropertyEncoder attribute, in the same order as
    /// its parameters.
    /// </summary>
    [Property("EmptyModelData.DfsInitRecipe", typeof(int), DefaultValue = 0)]
    [ModelDataProperties("DfsInitializationSetup", "DfsInitialization.DfsType")]
    public class DfsInitRecipe : BlackboardComponent
    {
        [PropertyEncoder("DfsInitializationSetup", "DfsInitializationMlsSequenceLength")]
        [NotForPreset]
        public static FirmwareVariable DfsMlsInitEncoder(string dfsInitializationSetup, short dfsInitializationMlsSequenceLength)
        {

            // The comparison is ordinal and case-sensitive, so only the exact string "Enable"
            // produces a variable; null or any other value returns null.
            if (dfsInitializationSetup != "Enable")
                return null;

            // DfsInitializationMlsSequenceLength = short
            return new FirmwareVariable(
                DfsInitSymbols.MlsSize,
                dfsInitializationMlsSequenceLength
                );
        }

        [PropertyEncoder(
            "DfsInitializationSetup",
            "DfsInitializationPeakHeadToPeakTailRatioRampUp",
            "PeakHeadToTailRatio",
            "DfsInitializationPeakHeadToPeakTailRatioMargin",
            "DfsInitializationNoiseHeadToNoiseTailRatioRampUp",
            "MeanHeadToTailRatio",
            "DfsInitializationNoiseHeadToNoiseTailRatioMargin"
        )]
        [NotForPreset]
        public static FirmwareVariable InitQualityThresholdEncoder(
            string dfsInitializationSetup,
            double dfsInitializationPeakHeadToPeakTailRatioRampUp,
            double peakHeadToTailRatio,
            double dfsInitializationPeakHeadToPeakTailRatioMargin,
            double dfsInitializationNoiseHeadToNoiseTailRatioRampUp,
            double meanHeadToTailRatio,
            double dfsInitializationNoiseHeadToNoiseTailRatioMargin
            )
        {
            // The four thresholds are encoded only when the setup is exactly "Enable".
            if (dfsInitializationSetup != "Enable")
                return null;

            // The ramp-up thresholds pass through unchanged, while each measurement threshold is
            // the base ratio plus its margin. For example, the default PeakHeadToTailRatio of 18
            // with a margin of 3 gives 21 before conversion to DSP dB.
            var initQualityThreshold = new InitQualityThreshold
            {
                PeakHeadToPeakTailRatioRampup = dfsInitializationPeakHeadToPeakTailRatioRampUp,
                PeakHeadToPeakTailRatioMeasurement = peakHeadToTailRatio + dfsInitializationPeakHeadToPeakTailRatioMargin,
                NoiseHeadToNoiseTailRatioRampup = dfsInitializationNoiseHeadToNoiseTailRatioRampUp,
                NoiseHeadToNoiseTailRatioMeasurement = meanHeadToTailRatio + dfsInitializationNoiseHeadToNoiseTailRatioMargin,
            };
            return new FirmwareVariable(DfsInitSymbols.QualityThreshold, initQualityThreshold.Serialize());

        }

        [PropertyEncoder("DfsInitialization.DfsType")]
        [NotForPreset]
        public static FirmwareVariable DfsTypeInitEncoder(string dfsInitialization_DfsType)
        {
            // This encoder does not look at DfsInitializationSetup; only a null type suppresses
            // it.
            if (dfsInitialization_DfsType == null)
                return null;

            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a DfsType member; the dictionary lookup throws KeyNotFoundException when no
            // setup is registered for that type.
            var dfstype = (DfsType)Enum.Parse(typeof(DfsType), dfsInitialization_DfsType);
            var initSetup = DfsInitProp.InitSetups[dfstype];
            // The encoded value is the bit mask built by InitSetup.Type from that setup's flags.
            return new FirmwareVariable(DfsInitSymbols.Type, initSetup.Type);
        }

        [PropertyEncoder("DfsInitializationSetup", "DfsInitializationInternalTelecoilDfs")]
        [NotForPreset]
        public static FirmwareVariable DfsInternalTelecoilEncoder(string dfsInitializationSetup, bool dfsInitializationInternalTelecoilDfs)
        {
            // Gated on the exact string "Enable", like the other setup-dependent encoders.
            if (dfsInitializationSetup != "Enable")
                return null;

            return new FirmwareVariable(DfsInitSymbols.InternalTelecoilDfs, dfsInitializationInternalTelecoilDfs.ToBool());
        }

        [PropertyEncoder("DfsInitializationSetup", "FrmFilterCoefficients")]
        [NotForPreset]
        public static FirmwareVariable DfsInitFrmFilterCoefficientEncoder(string dfsInitializationSetup, FilterCoefficients frmFilterCoefficients)
        {
            // Unlike the other encoders, only the exact string "Disable" suppresses this one, so
            // null or any value other than "Enable" or "Disable" still encodes the coefficients.
            if (dfsInitializationSetup == "Disable")
                return null;

            // The coefficients are wrapped in OnePoleFilterFirmware, and its SymbolValue is the
            // payload sent under the frm_filter symbol.
            var dfsInitOnePole = new OnePoleFilterFirmware(frmFilterCoefficients);
            return new FirmwareVariable(DfsInitSymbols.FrmFilterCoefficients, dfsInitOnePole.SymbolValue);
        }

    }

    /// <summary>
    /// Firmware symbol names used by the encoders as variable keys. Each property returns a fixed
    /// literal, so renaming one changes which firmware variable is written.
    /// </summary>
    public static class DfsInitSymbols
    {
        public static string MlsSize => "init_dfs_mls_size";
        public static string QualityThreshold => "init_quality_threshold";
        public static string Type => "init_type";
        public static string InternalTelecoilDfs => "InternalTelecoilDfs";
        public static string FrmFilterCoefficients => "frm_filter";
    }


    /// <summary>
    /// A plain pair of integers with no validation or behaviour; their range and units come from
    /// the code that fills them.
    /// </summary>
    public class ProgressModuleState
    {
        public int TimeSecond;
        public int Progress;
    }
}
