/*
 * Manages per-session fitting data: it switches a side's fitting rule away from speech targets and
 * back, writes preferred environments into program slots, checks and merges the session and host
 * audiograms for each ear, and collects hearing-instrument identity data for cloud lookups.
 * ForceUsePureToneTargets returns the stimulus type it replaced, and a caller passes that value to
 * RestoreStimulusType later to undo the change. Each stimulus change is sent to the device with
 * SynchronizeWithDevice right after it is set. The audiogram checks all rest on HasValidPoints and
 * combine the conventional and in-situ air-conduction curves of the session and host audiograms.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI;

using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Helpers;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
{
    /// <summary>
    /// Returns Speech only when it actually switched the side to pure-tone targets, and Undefined
    /// otherwise, so the caller can tell whether there is anything to restore.
    /// </summary>
    public async Task<StimulusTypes> ForceUsePureToneTargets(EarSide side)
    {
        StimulusTypes stimulusType = StimulusTypes.Undefined;

        IFittingRule rule = side == EarSide.Left ? FittingRuleLeft : FittingRuleRight;
        // All four conditions must hold: a rule exists for the side, both platform and rule allow
        // speech targets, and speech is the current stimulus; otherwise the device is left alone.
        if (rule is not null && rule.CanPlatformSupportSpeechTargets && rule.CanFittingRuleSupportSpeechTargets && rule.StimulsType == StimulusTypes.Speech)
        {
            stimulusType = rule.StimulsType;
            var useSpeechTargets = false;
            DeviceSession.SetUseSpeechTargets(side, useSpeechTargets);
            // Sends the changed target choice to the device before returning the replaced stimulus
            // type.
            await SynchronizeWithDevice();
        }
        return stimulusType;
    }

    /// <summary>
    /// Undefined is the value ForceUsePureToneTargets returns when it changed nothing, so it is a
    /// no-op here; any other value turns speech targets on only when it is Speech.
    /// </summary>
    public async Task RestoreStimulusType(EarSide side, StimulusTypes stimulusType)
    {
        if (stimulusType != StimulusTypes.Undefined)
        {
            IFittingRule rule = side == EarSide.Left ? FittingRuleLeft : FittingRuleRight;
            if (rule is not null && rule.CanPlatformSupportSpeechTargets && rule.CanFittingRuleSupportSpeechTargets)
            {
                var useSpeechTargets = stimulusType == StimulusTypes.Speech;
                DeviceSession.SetUseSpeechTargets(side, useSpeechTargets);
                await SynchronizeWithDevice();
            }
        }
    }

    /// <summary>
    /// Maps list positions to program slots starting at 1, e.g. [A, "None", B] gives slot 1
    /// environment A, removes the program in slot 2 and gives slot 3 environment B. The product
    /// must have a supported environment list or nothing happens.
    /// </summary>
    private async Task SetFrequentEnvironments(IActiveProduct product, List<PreferenceValue> frequentEnvironments)
    {
        if (product is not null && frequentEnvironments is not null && product.SupportedEnvironments is not null)
        {
            var index = 1;
            foreach (var prefValue in frequentEnvironments)
            {
                // A "None" entry clears its slot instead of assigning an environment.
                if (prefValue.Id != "None")
                {
                    DomainEnvironment env = product.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == prefValue.Id);

                    if (env is null)
                    {
                        // When the preference ID is not among the product's environments, a second
                        // lookup uses the alternate ID from configuration; if that also fails the
                        // slot is left unchanged and only a log entry is written.
                        var alternateID = ConfigMan.Instance.GetAlternateEnvironmentID(prefValue.Id);
                        CyveZoLogger.Instance.Log("Frequent Environment: " + prefValue.Name + " not found on product. Trying Alternate ID " + alternateID, Category.Information);
                        env = product.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == alternateID);
                    }

                    if (env is not null)
                    {
                        var envID = env.EnvironmentID;
                        
                        // A failed assignment is only logged; the loop goes on with the next slot.
                        var result = await ProgramsHandler.SetProgramEnvironment(product.EarSide, index, envID);
                        if (result)
                        {
                            CyveZoLogger.Instance.Log("Frequent Environment: " + prefValue.Name + "Slot:" + index, Category.Information);
                        }
                        else
                        {
                            CyveZoLogger.Instance.Log("Couldn`t change to frequent environment value", Category.Information);
                        }
                    }
                    else
                    {
                        CyveZoLogger.Instance.Log($"Couldn`t change to frequent environment value", Category.Information);
                    }
                }
                else
                {
                    ProgramsHandler.RemoveProgram(product.EarSide, index);
                    CyveZoLogger.Instance.Log($"Removing program in {product.EarSide} Index:{index}", Category.Information);
                }
                // The index advances for every entry, including failed and removed ones, so slot
                // numbers stay aligned with list positions.
                index++;

            }
        }
    }

    /// <summary>
    /// True when either ear has both a conventional and an in-situ air-conduction curve in any mix
    /// of session and host audiogram.
    /// </summary>
    private bool SessionHasMultipleAudiograms()
    {
        return AudiogramHasMultipleCurves(LeftAudiogram, HostLeftAudiogram) ||
            AudiogramHasMultipleCurves(RightAudiogram, HostRightAudiogram);
    }

    /// <summary>
    /// Checks the session audiogram alone, the host audiogram alone, then the cross pairing of the
    /// two.
    /// </summary>
    private bool AudiogramHasMultipleCurves(IAudiogram sessionAudiogram, IAudiogram hostAudiogram)
    {
        return AudiogramHasMultipleCurves(sessionAudiogram) ||
            AudiogramHasMultipleCurves(hostAudiogram) ||
            HostAndSessionAudiogramHaveMultipleCurves(sessionAudiogram, hostAudiogram);
    }

    /// <summary>
    /// Cross case only: conventional curve in one audiogram and in-situ curve in the other. Two
    /// conventional curves, one in each, do not count.
    /// </summary>
    private bool HostAndSessionAudiogramHaveMultipleCurves(IAudiogram sessionAudiogram, IAudiogram hostAudiogram)
    {
        return (HasValidPoints(sessionAudiogram?.GetConventionalACCurve()) && 
               HasValidPoints(hostAudiogram?.GetInSituACCurve()))
               || 
               (HasValidPoints(hostAudiogram?.GetConventionalACCurve()) && 
               HasValidPoints(sessionAudiogram?.GetInSituACCurve()));
    }

    /// <summary>
    /// Reports, for either ear, whether the session and host audiograms hold a conventional curve
    /// on one side of the pairing and an in-situ curve on the other.
    /// </summary>
    public bool HostAndSessionAudiogramHaveDifferentCurves()
    {
        return HostAndSessionAudiogramHaveMultipleCurves(LeftAudiogram, HostLeftAudiogram) ||
            HostAndSessionAudiogramHaveMultipleCurves(RightAudiogram, HostRightAudiogram);
    }

    /// <summary>
    /// Builds a new audiogram per requested ear, copying the session values first and the host
    /// values second, then replaces the session audiogram with it.
    /// </summary>
    public void SyncHostAndSessionAudiogramForSide(EarSide side)
    {
        if (side.ContainsSide(EarSide.Left))
        {
            var audiogram = new Audiogram(EarSide.Left);
            audiogram.CopyAudiogramValues(LeftAudiogram as Audiogram);
            audiogram.CopyAudiogramValues(HostLeftAudiogram as Audiogram);
            // Keeps the later of the two creation dates.
            audiogram.CreationDate = GetLatestCreationDate(LeftAudiogram, HostLeftAudiogram);
            // The merged audiogram uses in-situ curves only if in-situ use is set for this ear and
            // the merged in-situ AC curve actually has data.
            audiogram.UsingInSituCurves = InSituAudiogramUsedLeft && audiogram.GetInSituACCurve()?.HasData() == true;
            LeftAudiogram = audiogram;
        }
        if (side.ContainsSide(EarSide.Right))
        {
            var audiogram = new Audiogram(EarSide.Right);
            audiogram.CopyAudiogramValues(RightAudiogram as Audiogram);
            audiogram.CopyAudiogramValues(HostRightAudiogram as Audiogram);
            audiogram.CreationDate = GetLatestCreationDate(RightAudiogram, HostRightAudiogram);
            audiogram.UsingInSituCurves = InSituAudiogramUsedRight && audiogram.GetInSituACCurve()?.HasData() == true;            
            RightAudiogram = audiogram;
        }
    }

    /// <summary>
    /// A null audiogram counts as DateTime.MinValue, so the other date wins; on equal dates the
    /// first argument is returned.
    /// </summary>
    private DateTime GetLatestCreationDate(IAudiogram firstAudiogram, IAudiogram secondAudiogram)
    {
        var firstDate = firstAudiogram?.CreationDate ?? DateTime.MinValue;
        var secondDate = secondAudiogram?.CreationDate ?? DateTime.MinValue;
        return firstDate >= secondDate ? firstDate : secondDate;
    }

    private bool AudiogramHasMultipleCurves(IAudiogram audiogram)
    {
       return HasValidPoints(audiogram?.GetConventionalACCurve()) && HasValidPoints(audiogram?.GetInSituACCurve());
    }

    /// <summary>
    /// A curve is usable when it has at least one point and not every intensity is NaN: intensities
    /// [NaN, NaN] give false, [NaN, 40] give true, and a null curve or an empty point list gives
    /// false.
    /// </summary>
    private bool HasValidPoints(ICurve curve)
    {
        return curve?.CurvePoints?.Any() == true && curve.CurvePoints?.All(x => Double.IsNaN(x.Intensity)) == false;
    }

    private bool SessionHasAnyAudiogram()
    {
        return HasAudiogramForSide(EarSide.Left, false) || HasAudiogramForSide(EarSide.Right, false);
    }

    /// <summary>
    /// The change event is raised only when the state really differs, and it is raised before the
    /// new state is stored through SetConnectionStatus. A null product is ignored.
    /// </summary>
    private void SetConnectionStatusOnActiveProduct(ActiveProduct ap, ActiveProductState state)
    {
        if (ap is not null)
        {
            if (ap.State != state)
            { EventHandler.RaiseConnectionStatusChangedEvent(this, ap.EarSide); }

            ap.SetConnectionStatus(state);
        }
    }

    /// <summary>
    /// Enables volume control and push button again, each only when the product reports that device
    /// option.
    /// </summary>
    private void ResetPBAndVCStates(IActiveProduct ap)
    {
        if (ap is not null)
        {
            if (ap.HasDeviceOption(DeviceOptions.VC))
            {
                FeaturesHandler.EnableDisableVolumeControl(ap.EarSide, true);
            }
            if (ap.HasDeviceOption(DeviceOptions.PushButton))
            {
                FeaturesHandler.EnableDisablePushButton(ap.EarSide, true);
            }
        }
    }

    /// <summary>
    /// Only AirConduction and UCL curves are stored, both in the in-situ slots; other curve types
    /// are ignored. GetAudiogram creates the ear's audiogram first if it is missing.
    /// </summary>
    public void SetAudiogramCurve(IAudiogramCurve curve, EarSide side)
    {
        if (curve is not null)
        {
            IAudiogram audiogram = GetAudiogram(side);

            if (audiogram is not null)
            {
                switch (curve.Type)
                {
                    case AudiogramCurveType.AirConduction:
                        audiogram.SetInSituACCurve(curve);
                        break;
                    case AudiogramCurveType.UCL:
                        audiogram.InsituUnComfortableLevel = curve;
                        break;
                }
            }
        }
    }

    public void SetSessionAudiogram(IAudiogram audiogram)
    {
        if (audiogram is not null)
        {
            // The session keeps a new Audiogram instance instead of the caller's object; the two
            // flags are set explicitly after the value copy.
            IAudiogram copyAudiogram = new Audiogram(audiogram.Side, audiogram.CreationDate);
            copyAudiogram.CopyAudiogramValues(audiogram as Audiogram);
            copyAudiogram.UsingInSituCurves = audiogram.UsingInSituCurves;
            copyAudiogram.UsingHostAudiogram = audiogram.UsingHostAudiogram;

            // An audiogram whose side is neither Right nor Left is not stored.
            if (audiogram.Side == EarSide.Right)
            {
                Session.RightAudiogram = copyAudiogram;
            }
            else if (audiogram.Side == EarSide.Left)
            {
                Session.LeftAudiogram = copyAudiogram;
            }
        }
    }

    public List<Audiograms> GetHostAudiograms()
    {
        return Session.HostSessionAudiograms;
    }
    /// <summary>
    /// Creates an empty audiogram for the ear when the session has none yet; returns null for any
    /// side other than Left or Right.
    /// </summary>
    private IAudiogram GetAudiogram(EarSide side)
    {
        IAudiogram audiogram = null;

        if (side == EarSide.Left)
        {
            if (Session.LeftAudiogram is null)
            {
                Session.LeftAudiogram = new Audiogram(side);
            }
            audiogram = Session.LeftAudiogram;
        }
        else if (side == EarSide.Right)
        {
            if (Session.RightAudiogram is null)
            {
                Session.RightAudiogram = new Audiogram(side);
            }
            audiogram = Session.RightAudiogram;
        }
        return audiogram;
    }

    /// <summary>
    /// Resets the patient, frequent environments, both audiograms and notes, and allows session
    /// changes again; nothing happens when there is no session.
    /// </summary>
    private void ClearSessionData()
    {
        if (Session is not null)
        {
            Patient = null;
            Session.InitializeFrequentEnvironments();
            CanModifySession = true;
            RightAudiogram = null;
            LeftAudiogram = null;
            Notes = null;
            NotesSubject = null;
        }
    }

    private void LogHearingInstrumentDataModel(HearingInstrumentDataModel hiModel)
    {
        // A null model is logged with side None and empty fields.
        EarSide side = hiModel?.EarSide ?? EarSide.None;
        var ap = GetActiveProduct(side);
        var store = ap?.ProductStore;
        var logger = CyveZoLogger.Instance;
        logger.Log($"Get HICloudDetails for {side} ModelName={store?.ModelName} DeviceName={ap?.DeviceIDWithVersion} SerialNumber={ap?.SerialNumber} HIID={hiModel?.HIID} BTAddress={hiModel?.BTAddress} LastFittedID={hiModel?.LastFittedID}", Category.Debug);
    }

    /// <summary>
    /// Forwards the session's audiogram change as an ear-side event; skipped when no event handler
    /// is set.
    /// </summary>
    private void Session_AudiogramChanged(object sender, AudiogramChangeEventArgs e)
    {
        EventHandler?.RaiseSessionAudiogramChanged(sender, new EventArgs<EarSide>(e.Side));
    }

    /// <summary>
    /// A binaural session needs both products to support it; a monaural session uses that side's
    /// store. Any other case returns false, e.g. a binaural session with only a left store matches
    /// no branch and gives false.
    /// </summary>
    public bool IsRFUSupportedInProducts()
    {
        var isRFUSupported = false;

        var store1 = GetActiveProduct(EarSide.Left)?.ProductStore;
        var store2 = GetActiveProduct(EarSide.Right)?.ProductStore;

        EarSide sessionSide = GetActiveProductSide();

        if (store1 is not null && store2 is not null && sessionSide.IsBinaural())
        {
            isRFUSupported = store1.IsRFUSupported && store2.IsRFUSupported;
        }
        else if (store1 is not null && sessionSide == EarSide.Left)
        {
            isRFUSupported = store1.IsRFUSupported;
        }
        else if (store2 is not null && sessionSide == EarSide.Right)
        {
            isRFUSupported = store2.IsRFUSupported;
        }

        return isRFUSupported;
    }

    /// <summary>
    /// Same decision as IsRFUSupportedInProducts, applied to the RFT flag of the product stores.
    /// </summary>
    public bool IsRFTSupportedInProducts()
    {
        var isRFTSupported = false;

        var store1 = GetActiveProduct(EarSide.Left)?.ProductStore;
        var store2 = GetActiveProduct(EarSide.Right)?.ProductStore;

        EarSide sessionSide = GetActiveProductSide();

        if (store1 is not null && store2 is not null && sessionSide.IsBinaural())
        {
            isRFTSupported = store1.IsRFTSupported && store2.IsRFTSupported;
        }
        else if (store1 is not null && sessionSide == EarSide.Left)
        {
            isRFTSupported = store1.IsRFTSupported;
        }
        else if (store2 is not null && sessionSide == EarSide.Right)
        {
            isRFTSupported = store2.IsRFTSupported;
        }

        return isRFTSupported;
    }

    /// <summary>
    /// True only when at least one host audiogram exists and every host audiogram present has at
    /// least three usable air-conduction points; an absent side is not checked.
    /// </summary>
    public bool HasValidMainCurvePoints()
    {
        bool validPoints = false;

        if (HostLeftAudiogram is not null || HostRightAudiogram is not null)
        {
            validPoints = true;
            // If AirConduction or its points are null the count is null, the comparison is false
            // and the side counts as invalid. Example: points at 125, 500, 1000 and 2000 Hz give
            // three in range, which passes.
            if (HostLeftAudiogram is not null && !(HostLeftAudiogram.AirConduction?.CurvePoints?.Count(c => WithinRangeAndValidIntensity(c)) >= 3))
            {
                validPoints = false;
            }
            if (HostRightAudiogram is not null && !(HostRightAudiogram.AirConduction?.CurvePoints?.Count(c => WithinRangeAndValidIntensity(c)) >= 3))
            {
                validPoints = false;
            }
        }

        return validPoints;
    }

    /// <summary>
    /// Keeps points from 250 to 4000 Hz inclusive with a real intensity.
    /// </summary>
    private bool WithinRangeAndValidIntensity(IPoint c)
    {
        return c.Frequency >= 250 && c.Frequency <= 4000 && !Double.IsNaN(c.Intensity);
    }

    /// <summary>
    /// Returns null when the side has no active product; otherwise the product serialized as an
    /// XElement.
    /// </summary>
    public object GetFittingData(EarSide side)
    {
        var ap = GetActiveProduct(side);
        if (ap == null)
            return null;

        return ap.ToXElement<ActiveProduct>();
    }

    public void SetTAIsInSession(bool value)
    {
        if (Session is not null)
        {
            Session.IsTAInSession = value;
        }
    }

    public bool IsCloudDataMismatched()
    {
        var side = GetActiveProductSide();
        // A side outside the active session always passes; a side in the session passes only if
        // its serial number is not blank.
        bool isRightCheckCrossSessionLoad = !side.ContainsSide(EarSide.Right) || !string.IsNullOrWhiteSpace(GetSerialNumber(EarSide.Right));
        bool isLeftCheckCrossSessionLoad = !side.ContainsSide(EarSide.Left) || !string.IsNullOrWhiteSpace(GetSerialNumber(EarSide.Left));

        // Mismatch if the patient's stored cloud product info differs from the current product
        // identification string for an ear, or that ear failed the serial-number check.
        var mismatchedData = Patient?.CloudProductInfoRight != GetProductIdentificationString(EarSide.Right) || !isRightCheckCrossSessionLoad;
        mismatchedData |= Patient?.CloudProductInfoLeft != GetProductIdentificationString(EarSide.Left) || !isLeftCheckCrossSessionLoad;

        // A mismatch only counts for a patient that is not fresh in the cloud, has accepted
        // consent, and only in normal fitting mode.
        return !Patient.IsFreshCloudPatient && Patient.ConsentStatus == LegalConsentState.Accepted && Mode == FittingMode.Normal && mismatchedData;
    }

    /// <summary>
    /// In a non-binaural session with one connected side, sets that product's other network address
    /// to "0" whenever it is not already "0".
    /// </summary>
    public void ResetMonauralOtherNetworkAddress()
    {
        if (!IsBinaural)
        {
            var side = GetConnectedSide();
            if (side.IsMonaural())
            {
                var ap = GetActiveProduct(side);
                if (string.IsNullOrEmpty(ap.OtherNetworkAddress) || ap.OtherNetworkAddress != "0")
                {
                    ap.OtherNetworkAddress = "0";
                }
            }
        }
    }

    /// <summary>
    /// Stored patient data with a nonzero last-fitted ID is used first: connected ears are read
    /// live from the device, disconnected ears are rebuilt from the stored IDs. If that yields
    /// nothing, each ear of the active session is read live, right before left. With
    /// checkLastFittedId set, live models that are null or have a zero last-fitted ID are dropped;
    /// without it they are added as returned, null included.
    /// </summary>
    public List<HearingInstrumentDataModel> GetLastFittedHearingInstrumentDataModels(bool checkLastFittedId = true)
    {
        List<HearingInstrumentDataModel> result = new();
        var instrumentData = Patient?.ExtendedInfo;

        if (instrumentData is not null && instrumentData.LastFittedId != 0)
        {
            var connectedSide = DeviceConnect.ConnectedSide;

            if (!string.IsNullOrEmpty(instrumentData.LeftHIID) || !string.IsNullOrEmpty(instrumentData.LeftBtAddress))
            {
                if (connectedSide.ContainsSide(EarSide.Left))
                {
                    var model = GetHearingInstrumentDataModel(EarSide.Left);

                    if(!checkLastFittedId || (model != null && model.LastFittedID != 0))
                    { 
                        result.Add(model);
                    }
                }
                else
                {
                    // A stored model takes the patient-level last-fitted ID and is added without
                    // the checkLastFittedId filter.
                    var model = new HearingInstrumentDataModel()
                    {
                        LastFittedID = instrumentData.LastFittedId,
                        HIID = instrumentData.LeftHIID,
                        BTAddress = instrumentData.LeftBtAddress,
                        EarSide = EarSide.Left
                    };
                    result.Add(model);
                    LogHearingInstrumentDataModel(model);
                }
            }

            if (!string.IsNullOrEmpty(instrumentData.RightHIID) || !string.IsNullOrEmpty(instrumentData.RightBtAddress))
            {
                if (connectedSide.ContainsSide(EarSide.Right))
                {
                    var model = GetHearingInstrumentDataModel(EarSide.Right);

                    if (!checkLastFittedId || (model != null && model.LastFittedID != 0))
                    {
                        result.Add(model);
                    }
                }
                else
                {
                    var model = new HearingInstrumentDataModel()
                    {
                        LastFittedID = instrumentData.LastFittedId,
                        HIID = instrumentData.RightHIID,
                        BTAddress = instrumentData.RightBtAddress,
                        EarSide = EarSide.Right
                    };
                    result.Add(model);
                    LogHearingInstrumentDataModel(model);
                }
            }
        }

        // Fallback also covers the case where stored data existed but every live model was
        // filtered out.
        if (!result.Any())
        {
            var side = GetActiveProductSide();
            if (side.ContainsSide((EarSide.Right)))
            {
                var model = GetHearingInstrumentDataModel(EarSide.Right);
                if (!checkLastFittedId || (model != null && model.LastFittedID != 0))
                {
                    result.Add(model);
                }
            }
            if (side.ContainsSide((EarSide.Left)))
            {
                var model = GetHearingInstrumentDataModel(EarSide.Left);
                if (!checkLastFittedId || (model != null && model.LastFittedID != 0))
                {
                    result.Add(model);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds the model from the session authentication token, encoding the unique ID and Bluetooth
    /// address as base64.
    /// </summary>
    public HearingInstrumentDataModel GetHearingInstrumentDataModel(EarSide side)
    {
        HearingInstrumentDataModel result = null;
        var token = GetSessionAuthenticationToken(side);
        if (token != null)
        {
            result = new HearingInstrumentDataModel()
            {
                EarSide = token.Side,
                HIID = token.HIUniqueID.GetBase64StringFromBytes(),
                BTAddress = token.BlueToothAddress.GetBase64StringFromBytes(),
                LastFittedID = GetLastFittedId(side)
            };
            // A model missing either encoded value is discarded, so callers get null instead of
            // partial identity data.
            if (string.IsNullOrEmpty(result.BTAddress) || string.IsNullOrEmpty(result.HIID))
            {
                result = null;
            }
            LogHearingInstrumentDataModel(result);
        }
        return result;
    }

    public DetectableReceiverData GetReceiverData(EarSide side)
    {
        return this.ConnectionHandler.GetDetectedReceiver(side);
    }

    /// <summary>
    /// Does nothing until the framework is initialized and a valid fitted product exists; then
    /// applies to each requested ear that has an active product. A program index of -1 is passed
    /// through unchanged.
    /// </summary>
    public async Task ApplyPrescribedFirstFitOnInitialFit(EarSide side = EarSide.Both, int programIndex = -1)
    {
        if (!FittingFramework.IsInitialized)
        {
            return;
        }

        if (!HasValidFittedProduct())
        {
            return;
        }

        if (side.ContainsSide(EarSide.Left) && LeftActiveProduct != null)
        {
            await ApplyPrescribedFirstFitToSide(EarSide.Left, programIndex);
        }

        if (side.ContainsSide(EarSide.Right) && RightActiveProduct != null)
        {
            await ApplyPrescribedFirstFitToSide(EarSide.Right, programIndex);
        }
    }

    private async Task ApplyPrescribedFirstFitToSide(EarSide side, int programIndex)
    {
        // Expects a single ear; the public caller splits Both into separate calls.
        if (!side.IsMonaural())
            return;
        
        var ap = side == EarSide.Left ? LeftActiveProduct : RightActiveProduct;
        var experienceLevel = Session.Patient.ExperienceLevel;
        var prescribedFit = new PrescribedFirstFit(ProgramsHandler, FeaturesHandler, this, ap);
        var audiogramCurve = GetAudiogramCurveForPFF(side);
        // Audiogram-based settings are applied before the patient's experience level, both on the
        // same program index.
        await prescribedFit.ApplyPFFAudiogramOnAdvancedFeatures(audiogramCurve, programIndex);
        await prescribedFit.ApplyPFFExperienceLevelOnAdvancedFeatures(experienceLevel, programIndex);
    }
}
