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
/// Keeps the two ears of a binaural fitting in step.
/// </summary>
public interface IFittingAPIEarToEarHandler
{
    Task Reset();
    void Dispose();
    bool IsBinauralDirectionalitySet();
    bool IsFrontOrUltraFocusSet();
    bool IsBinauralDirectionalityAvailable();
    bool IsNaturalDirectionalityAvailable();
    Task EnableE2E();
    Task SetVolume(bool setOnOff);
    Task DisableE2E();
    bool IsTsgSet();
    bool IsSatisfyAvailable();
    bool IsSatisfyEnabled();
    Task SetSatisfy();
    Task ProcessTSGSyncFromUI();
    bool IsFeatureSynced(string featureId);
    bool IsSoftSwitchingEnvironmentSet();
    bool IsSpatialHearingLiteSet();
    bool IsSoftSwitchingAvailable();
    bool IsAutoPhoneSupported();
    bool DoesAutoPhoneExist();
    Task UpdateBinauralSessionBinauralFeatures();
    bool IsVolumeSyncEnabled();
    Task HandleBandsplitChanged(EarSide side);
    Task CalculateBandSplitAndFocusEar();
    Task CalculateBassFromSpeechTest();
    E2EUIFeatureStatus GetAcousticPhoneStatus();
    E2EUIFeatureStatus GetSoftSwitchingStatus();
    E2EUIFeatureStatus GetFrontOrUltraFocusStatus();
    E2EUIFeatureStatus GetSpatialHearingLiteStatus();
    E2EUIFeatureStatus GetBinauralDirectionalityStatus();
    E2EUIFeatureStatus GetE2EFeatureStatus(string earToEarFeatureName, string displayNameId, string tooltipId, string msgId);
    Task InitializeDirectionalityOnPrograms(bool allPrograms = false, EarSide side = EarSide.Right);
    Task SynchronizeBinauralTSGFeatures(IActiveProduct right, IActiveProduct left, bool forceSync);
    void Initialize();
    E2EUIFeatureStatus GetEVFTSynchronizationStatus();
    List<E2EUIFeatureStatus> GetE2EUIFeatures();
    E2EUIFeatureStatus GetSatisfyFeatureStatus(string earToEarFeatureName, string displayNameId, string tooltipId, string msgId);
    bool IsEarToEarAvailable();
    bool IsEVFTSupported();
    bool IsFeatureAvailable(string featureId);
}
