using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;

/// <summary>
/// Reads and writes instrument features per ear and program.
/// </summary>
public interface IFittingAPIFeaturesHandler
{
    void Initialize();
    object GetRatatoskInstrumentFeature(EarSide side, string featureId);
    object GetHiFeatureValue(EarSide side, string featureId);
    List<Feature> GetHearingInstrumentLevelFeatures(EarSide side, FeatureDataType dataType);
    bool HasFeatureOnInstrument(EarSide side, string featureId);
    bool HasFeatureOnProgram(EarSide side, string featureId, int programIndex);
    Task ResetDFSFeatureToDefault(EarSide side, int programIndex, IFeatureValue desiredFeatureValue = null);
    void HandleTSGOnMicOff(EarSide side, bool value);
    Task SetFeatureOnAllPrograms(EarSide side, string featureID, object featureValueID, bool fireEvent = true);
    Task SetFeatureOnCurrentProgram(EarSide side, string featureId, object featureValue, bool fireEvent = true);
    Task SetFeatureOnProgram(EarSide side, int programIndex, string featureId, object featureValue, bool fireEvent = true);
    IFeature GetProgramFeatureById(EarSide side, string featureID, int programIndex = -1);
    Task<List<IFeature>> GetCurrentProgramFeatures(EarSide side, UICategories uicategory, bool bVisibleOnly = true);
    List<IFeature> GetCurrentProgramFeatures(EarSide side, FeatureDataType dataType);
    List<IFeature> GetCurrentProgramFeatures(EarSide side, FeatureRestrictionType type);
    object GetProgramFeatureValue(EarSide side, int programIndex, string featureId);
    object GetCurrentProgramFeatureValue(EarSide side, string featureId);
    List<IMelodyFeature> GetMelodyFeatures(EarSide side);
    List<IMultiButtonFeature> GetMultiButtonFeatures(EarSide side);
    Dictionary<string, int> GetBandSplitCutOffFrequencies(EarSide side);
    void GetFrequencyLoweringEvaluationGraph(EarSide side, out string level, out short? startingFrequency, out short? endingFrequency, int programIndex = -1);
    Task<object> PlayMelodyAsync(EarSide side, string commandId);
    Task<object> StopMelodyAsync(EarSide side);
    Task<bool> IsMelodyPlayerPlayingAsync(EarSide side);
    Task<object> PlayLedDemo(EarSide side, string commandKey);
    Task ApplySolution(EarSide side, TBWSolution solution);
    Task ApplyOffsets(EarSide side, List<SoundInputLevel> offsets, SatisfyCurves eCurves = SatisfyCurves.EndNone);
    void SetInstrumentFeature(EarSide side, string featureId, object featureValueID, bool fireEvent = true);
    void EnableDisableLEDControls(EarSide side, bool enable);
    void EnableDisablePushButton(EarSide side, bool enable);
    void EnableDisableVolumeControl(EarSide side, bool enable);
    bool IsVolumeControlEnabled(EarSide side);
    bool IsPushButtonEnabled(EarSide side);
    bool AreBoolFeaturesEnabled(EarSide side, int programIndex = -1, bool areAllTrue = false, params Tuple<string, bool>[] featureIDsWithValues);
    List<LedFeature> GetLedFeatures(EarSide side);
    IEnumerable<IFeature> GetFeatures(EarSide side, string environmentID);
    Task ResetInitFreeSharedValue(EarSide side);
    Task SetInitFreeSharedValue(EarSide side, bool featureValue);
    Task SetMixInStreamingSharedValue(Feature feature, EarSide side, object featureValue);
    bool IsTsgEnabled(EarSide side, int programIndex = -1);
    bool IsTsgMicOn(EarSide side, int programIndex = -1);
    int[] ValidateNoiseTrackerClassifiers(FeatureValue featureValue, List<FeatureValue> featureValues);
    Task Reset();
    void Dispose();
    Feature GetProgramClassifiersFromSide(EarSide side, string featureId, int programIndex = -1);
    string GetCombinedClassifierName(int index);
    double[] GetCombinedClassifierValue(double[] newValues);
    Task SetCurrentProgramClassifierFeatureOnSide(EarSide side, string featureId, int[] newValue);
    Task ProcessDFSFeature(EarSide side, int programIndex, bool preserveDFSValue = false);
    void SetAccelerometerOptions(EarSide side);
    Task ProcessAutoDFSFeature(EarSide side, int programIndex, bool preserveDFSValue = false);
    Task EvaluateActiveProductOptions(EarSide side);
}
