using System.Collections.Generic;
using System.Linq;
using MathNet.Numerics.LinearAlgebra;
using CyveZo.Algorithm.Core.Filter;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Numeric;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// Typed wrappers over the blackboard properties the DFS initialization reads and writes; each
    /// member reads or writes one fixed key.
    /// </summary>
    public static class DfsInitPropertyExtension
    {
        public static int GetAScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationAScale"); }
        public static bool GetActualAutoTerminationEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ActualDfsInitialization.AutoLevelEnabled"); }
        public static int GetActualNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("ActualDfsInitialization.NoiseAmplitude"); }
        public static int GetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationActualNoiseDuration"); }
        public static bool GetApplyAntiAliasing(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyAntiAliasing"); }
        public static bool GetApplyBoostGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyBoostGain"); }
        public static string GetApplyCosineWindows(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<string>("ApplyCosineWindows"); }
        public static bool GetApplyInsertionGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("ApplyInsertionGain"); }
        public static double GetBoostLevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostLevel"); }
        public static double GetBoostMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostMax"); }
        public static double GetBoostNorm(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("BoostNorm"); }
        public static int GetBulkDelayMaxSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("BulkDelayMaxSearchRange"); }
        public static int GetBulkDelayMinSearchRange(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("BulkDelayMinSearchRange"); }
        public static int GetCScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationCScale"); }
        public static bool GetCallano(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationCallano"); }
        public static int GetClampSumScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("AfxdfsClampSumScale"); }
        public static int GetDBSPLCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationDBSPLCalibration"); }
        public static int GetDSPCalibration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationDSPCalibration"); }
        public static bool GetDcZeroExcludedInResponse(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DcZeroExcludedInResponse"); }
        public static DfsCalibration GetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<DfsCalibration>("DfsInitData").ShallowCopy(); }
        public static Vector GetDfsInitializationFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationFront"); }
        public static Vector GetDfsInitializationMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationMie"); }
        public static Vector GetDfsInitializationRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Vector>("DfsInitializationRear"); }
        public static DfsInitProp.DfsType GetDfsType(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return (DfsInitProp.DfsType)System.Enum.Parse(typeof(DfsInitProp.DfsType), blackboardProperties.GetValue<string>("DfsInitialization.DfsType")); }
        public static bool GetDisableDfsModelerDirCal(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DisableDfsModelerDirCal"); }
        public static bool GetFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("FinalizeSolution"); }
        public static bool GetFrmEnabled(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationFrmEnabled"); }
        public static bool GetGnFinalizeSolution(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("GnFinalizeSolution"); }
        public static double GetHighFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "HFCosineWindowFMaxTeleCoil" : "HFCosineWindowFMax").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        public static double GetHighFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "HFCosineWindowFMinTeleCoil" : "HFCosineWindowFMin").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        public static Dictionary<string, ProgressModuleState> GetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Dictionary<string, ProgressModuleState>>("DfsInitializationProgressModuleState"); }
        public static double GetLowFreqCosineWindowFreqMax(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "LFCosineWindowFMaxTeleCoil" : "LFCosineWindowFMax").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        public static double GetLowFreqCosineWindowFreqMin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitProp.DfsType dfsType) { return blackboardProperties.GetValue<BandwidthSettings[]>(dfsType == DfsInitProp.DfsType.TypeTeleCoil ? "LFCosineWindowFMinTeleCoil" : "LFCosineWindowFMin").Single(s => s.Bandwidth.Equals(blackboardProperties.GetAudioBandwidth())).Settings; }
        public static double GetMaxAbsFxpPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MaxAbsFxpPole"); }
        public static double GetMaxAbsPole(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MaxAbsPole"); }
        public static int GetMaxAllowableDelay(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMaxAllowableDelay"); }
        public static int[] GetMaxFailToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int[]>("MaxFailToFinalize"); }
        public static int[] GetMaxIterToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int[]>("MaxIterToFinalize"); }
        public static double GetMeanHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("MeanHeadToTailRatio"); }
        public static int GetMinimumNoiseAmplitude(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMinimumNoiseAmplitude"); }
        public static int GetMinimumTimeForAutolevel(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationMinimumTimeForAutolevel"); }
        public static short GetMlsSequenceLength(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<short>("DfsInitializationMlsSequenceLength"); }
        public static int GetNBins(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("NBins"); }
        public static int GetNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitialization.NoiseDuration"); }
        public static double GetNoiseHeadToNoiseTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioMargin"); }
        public static double GetNoiseHeadToNoiseTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationNoiseHeadToNoiseTailRatioRampUp"); }
        public static int GetNumberOfCh2ZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfCh2ZerosInModeller"); }
        public static int GetNumberOfMls(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfMls"); }
        public static int GetNumberOfPolesInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfPolesInModeller"); }
        public static int GetNumberOfZerosInModeller(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationNumberOfZerosInModeller"); }
        public static Curve GetOpenEarGain(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<Curve>("OpenEarGain"); }
        public static double GetOpenEarGainCompensation(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("OpenEarGainCompensation"); }
        public static int GetOutScale(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitializationOutScale"); }
        public static double GetPeakHeadToPeakTailRatioMargin(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioMargin"); }
        public static double GetPeakHeadToPeakTailRatioRampUp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("DfsInitializationPeakHeadToPeakTailRatioRampUp"); }
        public static double GetPeakHeadToTailRatio(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("PeakHeadToTailRatio"); }
        public static int GetPeakShift(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("DfsInitPeakShift"); }
        public static ProgressState GetProgressState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<ProgressState>("DfsInitializationProgressState"); }
        public static int GetRetryAdjacentBulkDelays(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("RetryAdjacentBulkDelays"); }
        public static bool GetRetryBestUnstable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("RetryBestUnstable"); }
        public static ShapingCoefficients[] GetShapingFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<ShapingCoefficients[]>("ShapingFilterCoefficients"); }
        public static bool GetShapingFilterEnable(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitializationShapingFilterEnable"); }
        public static DfsInitErrorCode GetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<DfsInitErrorCode>("DfsInitializationStatusCodeEnum"); }
        public static double GetTolToFinalize(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<double>("TolToFinalize"); }
        public static bool GetUseResponseMagnitudeWeighting(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("UseResponseMagnitudeWeighting"); }
        public static bool GetVolumeRamp(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<bool>("DfsInitialization.VolumeRamp"); }
        public static int GetWindowRespReduction(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties) { return blackboardProperties.GetValue<int>("WindowRespReduction"); }
        public static void SetActualNoiseDuration(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, int value) { blackboardProperties.SetValue<int>("DfsInitializationActualNoiseDuration", value); }
        public static void SetDfsInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value) { blackboardProperties.SetValue<DfsCalibration>("DfsInitData", value); }
        public static void SetDfsInitDataWhenError(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsCalibration value) { blackboardProperties.SetValue<DfsCalibration>("DfsInitializationDfsInitDataWhenError", value); }
        public static void SetFixedFbcFilter(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, FixedFeedbackCorrectionFilter value) { blackboardProperties.SetValue<FixedFeedbackCorrectionFilter>("DfsInitFixedFbcFilter", value); }
        public static void SetInitRespFront(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue<Vector>("DfsInitInitRespFront", value); }
        public static void SetInitRespMie(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue<Vector>("DfsInitInitRespMie", value); }
        public static void SetInitRespRear(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Vector value) { blackboardProperties.SetValue<Vector>("DfsInitInitRespRear", value); }
        public static void SetInitializationProgressModuleState(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, Dictionary<string, ProgressModuleState> value) { blackboardProperties.SetValue<Dictionary<string, ProgressModuleState>>("DfsInitializationProgressModuleState", value); }
        public static void SetStatusCodeEnum(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, DfsInitErrorCode value) { blackboardProperties.SetValue<DfsInitErrorCode>("DfsInitializationStatusCodeEnum", value); }
        public static void SetTelecoilInitData(this ReadOnlyDictionary<string, BlackboardProperty> blackboardProperties, TelecoilCalibration value) { blackboardProperties.SetValue<TelecoilCalibration>("TelecoilInitData", value); }
    }
}
