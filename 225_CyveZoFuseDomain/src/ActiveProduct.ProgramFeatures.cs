/*
 * Part of ActiveProduct that links the product's domain state to the instrument through
 * _FrameWorkController. It pushes default, identification, OS and saved-session values to the
 * instrument, and reads ADL back. It derives a power-band layout from InputLevels and uses it to
 * rewrite a CurveCollection with speech-weighted offsets taken from Session.Instance; when the 50
 * dB curve is MPO, it also keeps the per-frequency change in MSGCurveOffsets, which the MSG
 * methods add later. It also caches global program features in _GlobalProgramFeatures, filled
 * lazily from the programs and updated by SetHiFeatureOnAllPrograms, which raises
 * GlobalProgramFeatureValueChanged. It also reports Satisfy feature state and whether any button
 * can change program.
 */
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using DomainFeature = CyveZo.Fuse.DomainFeatures.Feature;

namespace CyveZo.Fuse.Domain
{
    public partial class ActiveProduct : DomainBase, IActiveProduct
    {
        /// <summary>
        /// For each entry in HiFeaturesOffValue whose key is not in HIFeatures, writes that entry's
        /// fallback key/value pair to the instrument. Nothing happens when there is no framework
        /// controller.
        /// </summary>
        internal void InitializeDefeaturedValues()
        {
            if (this._FrameWorkController == null)
                return;
            foreach (KeyValuePair<string, Dictionary<string, string>> entry in HiFeaturesOffValue)
            {
                // Only features the product does not expose are written, so features in HIFeatures
                // keep their own values.
                if (!HIFeatures.ContainsKey(entry.Key))
                {
                    // ElementAt(0) needs each inner dictionary to hold at least one pair, and only
                    // that first pair is used; a pair with an empty key or value is skipped.
                    var key = entry.Value.ElementAt(0).Key;
                    var value = entry.Value.ElementAt(0).Value;
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        // Without a push button, the short button event is written as "None"
                        // instead of the table's value.
                        if (key == "Os.ButtonShortEvent" && !HasDeviceOption(DeviceOptions.PushButton))
                            value = "None";
                        this._FrameWorkController.SetInstrumentFeature(this.EarSide, key, (object)value);
                    }
                }
            }
        }
        /// <summary>
        /// Ignored while disconnected; otherwise the same state goes to both Mute and
        /// UserSelectedMuteState.
        /// </summary>
        public void SetUserSelectedMuteState(bool muteState)
        {
            if (!IsConnected)
                return;

            Mute = muteState;
            UserSelectedMuteState = muteState;
        }

        /// <summary>
        /// Maps the number of InputLevels to a PowerBands layout. Three levels pick a three-band
        /// layout, two give TwoPowerBands_5080, and any other count (0, 1, or more than 3) gives
        /// OnePowerBand_65.
        /// </summary>
        public PowerBands GetCurveConfiguration()
        {
            var curveConfiguration = PowerBands.TwoPowerBands_5080;

            if (InputLevels.Count == 3)
            {
                // Each pass overwrites the result, so the last level decides. For example, [DB50,
                // DB65, DB80] ends on DB80 and gives ThreePowerBands_506580, while [DB50, DB65,
                // DB90] ends on DB90 and gives ThreePowerBands_507090.
                for (var i = 0; i < InputLevels.Count; i++)
                {
                    var powerLevel = InputLevels[i];
                    switch (powerLevel)
                    {
                        case CyveZo.Fuse.Common.InputLevels.DB65:
                        case CyveZo.Fuse.Common.InputLevels.DB80:
                            // 65 or 80 MC's
                            curveConfiguration = PowerBands.ThreePowerBands_506580;
                            break;
                        case CyveZo.Fuse.Common.InputLevels.DB70:
                        case CyveZo.Fuse.Common.InputLevels.DB90:
                            // 70 or 90 MC's
                            curveConfiguration = PowerBands.ThreePowerBands_507090;
                            break;
                        default:
                            curveConfiguration = PowerBands.ThreePowerBands_507090;
                            break;
                    }
                }
            }
            else if (InputLevels.Count == 2)
            {
                curveConfiguration = PowerBands.TwoPowerBands_5080;
            }
            else
            {
                curveConfiguration = PowerBands.OnePowerBand_65;
            }
            return curveConfiguration;
        }

        /// <summary>
        /// True when any feature in AllFeatures has UICategory "TSG", and false when AllFeatures is
        /// null.
        /// </summary>
        private bool IsTsgProduct()
        {
            if (AllFeatures == null)
            {
                return false;
            }

            // An exception thrown while filtering, such as a null feature value in the lambda, is
            // reported as false and not raised.
            try
            {
                return
                    AllFeatures.Where(pair => pair.Value.UICategory == "TSG")
                        .ToDictionary(pair => pair.Key, pair => pair.Value).Count > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads ADL for this product's own ear side; satisfyUseSessionSide is passed only to the
        /// Satisfy update that follows.
        /// </summary>
        public void ReadADLFromHI(EarSide satisfyUseSessionSide)
        {
            try
            {
                // Session.Instance.IsReadingADL stays true for the whole read, update and sync
                // sequence.
                Session.Instance.IsReadingADL = true;
                this.ADL.ReadFromHI(_FrameWorkController, EarSide);

                if (_FrameWorkController != null)
                {
                    _FrameWorkController.UpdateSatisfyAfterADLRead(EarSide, satisfyUseSessionSide);
                }

                // The ADL programs are synced only after the read and the Satisfy update have
                // finished.
                SyncADLProgramsOnMain();
            }
            finally
            {
                // Clearing the flag in finally means a throwing read cannot leave the session
                // marked as reading.
                Session.Instance.IsReadingADL = false;
            }
        }

        /// <summary>
        /// Writes identification fields for this ear to the instrument. Skipped entirely when there
        /// is no framework controller.
        /// </summary>
        internal void UpdateFDIIdentification()
        {
            if (this._FrameWorkController != null)
            {
                // The product string is "ProductID.DriverVersion"; for example, ID "A" with driver
                // version 2.1 gives "A.2.1".
                var driverVersion = string.Format("{0}.{1}", ProductStore.ProductID, ProductStore.Driver.Version.ToString());
                if (!string.IsNullOrEmpty(driverVersion))
                {
                    this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.ProductString, driverVersion);
                }

                var driverOptions = ProductStore.AvailableOptions;
                var deviceType = ProductStore.ShellType;

                this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.Options, ProductStore.AvailableOptions);
                // A new random non-negative value below Int32.MaxValue is generated on every call,
                // so repeated calls write different model identifiers.
                var modelIdentifier = new Random().Next(Int32.MaxValue);
                this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.ModelIdentifier, modelIdentifier.ToString());
                // Wireless products also get a null network address and wireless protocol 0.
                if (ProductStore.IsWireless)
                {
                    this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.NetworkAddress, null);
                    this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.WirelessProtocol, 0);
                }
                // The program phase is set to "Reset" after all other identification fields.
                this._FrameWorkController.SetIdentificationField(this.EarSide, Common.IdentificationInfo.ProgramPhase, "Reset");
            }
        }

        public void ResetDoNotBootFlagInInstrument(FuseDoNotBootFlag doNotBootFlag)
        {
            if (this._FrameWorkController != null)
            {
                this._FrameWorkController.ResetDoNotBootFlagInInstrument(this.EarSide, doNotBootFlag);
            }
        }

        /// <summary>
        /// Recomputed from AllFeatures on every read; the result is not cached.
        /// </summary>
        public bool HasTsg
        {
            get { return IsTsgProduct(); }
        }

        /// <summary>
        /// Adds MSGCurveOffsets point by point to the given curve, for each frequency assigned in
        /// msgCurve. Does nothing until ApplySpeechOffsets has stored an offset curve from an MPO
        /// 50 dB curve.
        /// </summary>
        public void ApplySpeechWeightedOffsetsToMsg(ref SysCurve msgCurve)
        {
            if (null != msgCurve && null != MSGCurveOffsets)
            {
                foreach (var freq in msgCurve.AssignedFrequencies)
                {
                    msgCurve[freq] += MSGCurveOffsets[freq];
                }
            }
        }

        /// <summary>
        /// Uses the layout derived from InputLevels; the overload below lets the caller supply the
        /// layout.
        /// </summary>
        public void ApplySpeechWeightedOffsets(ref CurveCollection curve)
        {
            PowerBands curveConfiguration = GetCurveConfiguration();
            ApplySpeechOffsets(curve, curveConfiguration);
        }

        public void ApplySpeechWeightedOffsets(CurveCollection curve, PowerBands powerBands)
        {
            ApplySpeechOffsets(curve, powerBands);
        }

        /// <summary>
        /// Rewrites each level's curve in place using the session's speech-weighted noise offsets.
        /// Each level's value moves by the gain difference between two levels, scaled by that
        /// level's offset. Returns, after logging, when any offset curve the layout needs is
        /// missing, for OnePowerBand_65, or when the input's 50 dB curve is absent or of an
        /// unsupported type.
        /// </summary>
        private void ApplySpeechOffsets(CurveCollection curve, PowerBands CurveConfig)
        {
            if (Session.Instance.SpeechWeightedOffsets == null || Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise == null)
            {
                Logger.LogData("ActiveProduct.ApplySpeechOffsets: Speech Weighted Offsets curve Was not loaded for this Product");
                return;
            }
            else
            {
                SysCurve curve50DB = null;
                SysCurve curve65DB = null;
                SysCurve curve70DB = null;
                SysCurve curve90DB = null;
                SysCurve curve80DB = null;

                // The 50 dB offset curve is needed by every layout, and its assigned frequencies
                // drive the update loop.
                curve50DB = Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50);
                if (curve50DB == null)
                {
                    Logger.LogData("Speech Weighted Offsets curve for 50dbSPL Input Curve was not loaded for the product");
                    return;
                }

                // Fetches only the offset curves the layout uses; 506580 needs 80 and 65, 5080
                // needs 80, and 507090 needs 70 and 90.
                switch (CurveConfig)
                {
                    case PowerBands.TwoPowerBands_5080:
                    case PowerBands.ThreePowerBands_506580:
                        curve80DB = Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB80);
                        if (curve80DB == null)
                        {
                            Logger.LogData("Speech Weighted Offsets curve for 80dbSPL Input Curve was not loaded for the product");
                            return;
                        }
                        if (CurveConfig == PowerBands.ThreePowerBands_506580)
                        {
                            curve65DB = Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB65);
                            if (curve65DB == null)
                            {
                                Logger.LogData("Speech Weighted Offsets curve for 65dbSPL Input Curve was not loaded for the product");
                                return;
                            }
                        }
                        break;
                    case PowerBands.ThreePowerBands_507090:
                        curve70DB = Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB70);
                        curve90DB = Session.Instance.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB90);
                        if (curve70DB == null || curve90DB == null)
                        {
                            Logger.LogData("Speech Weighted Offsets curve for 70dbSPL or 90dbSPL Input Curve was not loaded for the product");
                            return;
                        }
                        break;
                    case PowerBands.OnePowerBand_65:
                        Logger.LogData("Puretone to Speech cannot be possible for One Power Band(65 dbSPL Input) Products at this time");
                        return;
                }
                // Starts as FrequencyGain so that a missing 50 dB input curve falls into the
                // unsupported default case below.
                CurveTypes referenceCurveType = CurveTypes.FrequencyGain;
                SysCurve curve50 = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50);
                SysCurve diffCurve = null;
                if (curve50 != null)
                {
                    referenceCurveType = curve50.Type;
                    // Only an MPO 50 dB curve records its change in diffCurve, for later use on
                    // the MSG curve.
                    if (referenceCurveType == CurveTypes.MPO)
                    {
                        diffCurve = new SysCurve(CurveTypes.NormalizationOffset);
                    }
                }
                switch (referenceCurveType)
                {
                    case CurveTypes.Gain:
                    case CurveTypes.MPO:
                    case CurveTypes.Compression:
                        break;
                    default:
                        {
                            Logger.LogData("Cannot Apply Stimulus Offsets to the Unsupported Input Curve");
                            return;
                        }
                }
                // Frequencies come from the 50 dB offset curve, so each curve in the collection
                // must hold a value at each of them.
                foreach (var freq in curve50DB.AssignedFrequencies)
                {
                    double gainValue50DB = 0;
                    double gainValue65DB = 0;
                    double gainValue70DB = 0;
                    double gainValue80DB = 0;
                    double gainValue90DB = 0;
                    double diffValue = 0;

                    // All original gains are read before any write, so every formula in a branch
                    // uses unmodified values.
                    gainValue50DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50)[freq];

                    if (CurveConfig == PowerBands.ThreePowerBands_507090)
                    {
                        gainValue70DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB70)[freq];
                        gainValue90DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB90)[freq];
                        // Example: g50=30, g70=20, offset70=4 gives 20 - (30-20)*4/20 = 18. The 90
                        // dB curve uses the original 70 dB gain, not this new value.
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB70)[freq] = gainValue70DB - (gainValue50DB - gainValue70DB) * curve70DB[freq] / 20;
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB90)[freq] = gainValue90DB - (gainValue70DB - gainValue90DB) * curve90DB[freq] / 20;
                        // The 50 dB curve moves by the 50–70 difference scaled by its own offset;
                        // for example, g50=30, g70=20, offset50=2 gives 30 - 10*2/20 = 29.
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50)[freq] = gainValue50DB - (gainValue50DB - gainValue70DB) * curve50DB[freq] / 20;
                        if (diffCurve != null)
                        {
                            // diffValue is the new 50 dB value minus the old one; in the example
                            // above it is 29 - 30 = -1.
                            diffValue = (gainValue50DB - (gainValue50DB - gainValue70DB) * curve50DB[freq] / 20) - gainValue50DB;
                            diffCurve.Pairs.Add(freq, new SysCurvePoint(freq, diffValue));
                        }
                    }
                    else if (CurveConfig == PowerBands.ThreePowerBands_506580)
                    {
                        gainValue65DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB65)[freq];
                        gainValue80DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB80)[freq];
                        // Same scheme with divisor 15; for example, g50=30, g65=24, offset65=5
                        // gives 24 - 6*5/15 = 22.
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB65)[freq] = gainValue65DB - (gainValue50DB - gainValue65DB) * curve65DB[freq] / 15;
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB80)[freq] = gainValue80DB - (gainValue65DB - gainValue80DB) * curve80DB[freq] / 15;
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50)[freq] = gainValue50DB - (gainValue50DB - gainValue65DB) * curve50DB[freq] / 15;
                        if (diffCurve != null)
                        {
                            diffValue = (gainValue50DB - (gainValue50DB - gainValue65DB) * curve50DB[freq] / 15) - gainValue50DB;
                            diffCurve.Pairs.Add(freq, new SysCurvePoint(freq, diffValue));
                        }
                    }
                    else
                    {
                        // This branch is reached only for TwoPowerBands_5080, because
                        // OnePowerBand_65 has already returned; both curves scale by the 50–80
                        // difference divided by 30.
                        gainValue80DB = curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB80)[freq];
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB80)[freq] = gainValue80DB - (gainValue50DB - gainValue80DB) * curve80DB[freq] / 30;
                        curve.GetCurveByInputLevel(CyveZo.Fuse.Common.InputLevels.DB50)[freq] = gainValue50DB - (gainValue50DB - gainValue80DB) * curve50DB[freq] / 30;
                        if (diffCurve != null)
                        {
                            diffValue = (gainValue50DB - (gainValue50DB - gainValue80DB) * curve50DB[freq] / 30) - gainValue50DB;
                            diffCurve.Pairs.Add(freq, new SysCurvePoint(freq, diffValue));
                        }
                    }
                }
                // MSGCurveOffsets is replaced only on the MPO path; otherwise the previously
                // stored offsets stay.
                if (diffCurve != null)
                {
                    MSGCurveOffsets = diffCurve;
                }
            }
        }

        /// <summary>
        /// Applies only with the MSG coupler. When any frequency of the current program's 50 dB
        /// gain curve exceeds _MSGClampingCurve, the program recalculates its MPO-based gains once.
        /// </summary>
        public void CheckAndApplyGainClamping()
        {
            if (Session.Instance.CouplerType.ID != CouplerTypes.MSG.ToString())
            {
                return;
            }

            // Needs a clamping curve, a current program with clamping enabled, and a non-empty
            // gain collection; any missing item skips the check.
            if (_MSGClampingCurve != null && CurrentProgram != null && CurrentProgram.IsGainClampingEnabled() && CurrentProgram.Gains != null && CurrentProgram.Gains.Count > 0)
            {
                var gainCurve = CurrentProgram.Gains.GetCurveByInputLevel(Common.InputLevels.DB50);
                if (gainCurve != null)
                {
                    bool clampingNeeded = false;
                    // Stops at the first frequency above the clamp, since one is enough to trigger
                    // the recalculation.
                    foreach (var freq in gainCurve.AssignedFrequencies)
                    {
                        //Gain clamping is done only for the 50dB input curve
                        if (gainCurve[freq] > _MSGClampingCurve[freq])
                        {
                            clampingNeeded = true;
                            break;
                        }
                    }
                    if (clampingNeeded)
                    {
                        CurrentProgram.ForceToReCalculateGains(Common.SatisfyCurves.MPO);
                    }
                }
            }
        }

        /// <summary>
        /// Returns "ProductID.Version" using CurrentDriver's version, or StringVersion.Empty when
        /// there is no ProductStore.
        /// </summary>
        public StringVersion GetDeviceName()
        {
            if (ProductStore == null)
            {
                return StringVersion.Empty;
            }
            return new StringVersion(string.Format("{0}.{1}", ProductStore.ProductID, CurrentDriver.Version));
        }

        /// <summary>
        /// Returns a new list, empty for an unknown environment ID, so callers can change the list
        /// without touching Environments. The features in it are the environment's own objects.
        /// </summary>
        public IEnumerable<IFeature> GetFeatures(string environmentID)
        {
            List<IFeature> internalList = new List<IFeature>();
            if (Environments.ContainsKey(environmentID))
            {
                internalList.AddRange(Environments[environmentID].Features.Values.Cast<IFeature>());
            }
            return internalList;
        }

        /// <summary>
        /// Stores the saved raw DFS data and pushes it to the instrument, unless SourceDFS is
        /// already NDF.
        /// </summary>
        public void SetRawDFSDataFromSavedSession(string rawData)
        {
            try
            {
                //This is to ensure if there is a pending DFS update from FDM when loading a content only session, we dont apply saved DFS over this update.
                if (SourceDFS != DFSSource.NDF)
                {
                    _RawData = rawData;

                    if (_FrameWorkController != null)
                    {
                        _FrameWorkController.SetRawDFSDataOnInstrument(EarSide, _RawData);
                        // Afterwards the source becomes NDF when connected and Download otherwise;
                        // a connected product then ignores later saved-session data.
                        this.SourceDFS = this.IsConnected ? DFSSource.NDF : DFSSource.Download;
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures are passed to ExceptionHandler instead of reaching the caller.
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Keeps the saved calibration array and, when a controller exists, writes it as the
        /// "UICalibrationData" instrument feature.
        /// </summary>
        public void SetUICalibrationDataFromSavedSession(double[,] uiCalibrationData)
        {
            try
            {
                _UICalibrationData = uiCalibrationData;

                if (_FrameWorkController != null)
                {
                    _FrameWorkController.SetInstrumentFeature(this.EarSide, "UICalibrationData", this._UICalibrationData);
                    // The offline-device update runs after the feature write, so it follows the
                    // newly written data.
                    _FrameWorkController.UpdateUICalibrationOfflineDevices(this.EarSide);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Writes OS defaults to the instrument. Unlike other methods here, it has no null check on
        /// _FrameWorkController or ProductStore.
        /// </summary>
        public void InitializeOSProperties()
        {
            // set default short press on volume+ event to none
            if (this.HasMultiButtonSupport() && !this.HIFeatures.ContainsKey("Os.VolumeUpShortEvent"))
                this._FrameWorkController.SetInstrumentFeature(this.EarSide, "Os.VolumeUpShortEvent", (object)"None");

            // set default Flight Mode Transmitter
            string value = "FlightModeDisabled";

            // Non-wireless products keep "FlightModeDisabled"; wireless ones default to
            // "FlightModeNotButtonInitiated".
            if (this.ProductStore.IsWireless)
            {
                value = "FlightModeNotButtonInitiated";

                // Button-initiated flight mode needs both one of these four algo packages and a
                // push button or multi-button support.
                if (this.ProductStore.AlgoPackage == "P14" ||
                    this.ProductStore.AlgoPackage == "P2" ||
                    this.ProductStore.AlgoPackage == "P22" ||
                     this.ProductStore.AlgoPackage == "PP1")
                {
                    if (this.HasDeviceOption(DeviceOptions.PushButton) || this.HasMultiButtonSupport())
                        value = "FlightModeButtonInitiated";
                }
            }

            this._FrameWorkController.SetInstrumentFeature(this.EarSide, "Os.WirelessMode", (object)value);
        }

        public void SetConnectionStatus(ActiveProductState state)
        {
            State = state;
        }

        /// <summary>
        /// Like GetCurveConfiguration, but a 50/65/80 layout is reported as TwoPowerBands_5080 when
        /// the session hides the 65 dB level. For example, three levels ending in DB80 with
        /// ShowInputLevel65 false give TwoPowerBands_5080.
        /// </summary>
        public PowerBands GetPowerBands()
        {
            var powerBands = GetCurveConfiguration();

            //Special Case for 65dbSPL input curves
            //Backup profiles of the older versions will have all the 4 curves even if DisplayInputLevels is set as 50/80 dbSPL(Two power bands).
            //This is made use here to display to see if all the curves are actually avaialble or not.
            if ((powerBands == PowerBands.ThreePowerBands_506580) && !Session.Instance.ShowInputLevel65)
            {
                powerBands = PowerBands.TwoPowerBands_5080;
            }
            return powerBands;
        }

        /// <summary>
        /// Changes only entries already present and non-null in the cache; an uncached ID is
        /// ignored and raises no event.
        /// </summary>
        public void SetGlobalProgramFeatureValue<T>(string featureId, T value)
        {
            if (_GlobalProgramFeatures.ContainsKey(featureId) && _GlobalProgramFeatures[featureId] != null)
            {
                _GlobalProgramFeatures[featureId].Value = value;
                RaiseGlobalProgramFeatureValueChanged(featureId);
            }
        }

        /// <summary>
        /// Returns the cached global feature for featureId, filling the cache on first use. With no
        /// programs it returns a fresh EmptyFeature and caches nothing.
        /// </summary>
        public IFeature GetGlobalProgramFeature(string featureId)
        {
            if (AllPrograms == null || AllPrograms.Count == 0)
            {
                return new EmptyFeature();
            }
            // A missing entry or a cached EmptyFeature triggers a new lookup, so a feature that
            // later appears is picked up.
            if (!_GlobalProgramFeatures.ContainsKey(featureId) || _GlobalProgramFeatures[featureId] is EmptyFeature)
            {
                IFeature globalFeature = FindGlobalProgramFeature(featureId);
                if (!(globalFeature is EmptyFeature))
                {
                    // The cached object is a new Feature copied from a second lookup, so it
                    // is separate from the program's own feature object.
                    _GlobalProgramFeatures[featureId] = new Feature((Feature)FindGlobalProgramFeature(featureId));
                }
                else
                {
                    // An unfound feature is returned as EmptyFeature without being cached.
                    return globalFeature;
                }
            }
            return _GlobalProgramFeatures[featureId];
        }

        /// <summary>
        /// Unlike GetGlobalProgramFeature, this never looks anything up; it returns null when the
        /// ID is not cached or is cached as EmptyFeature.
        /// </summary>
        public IFeature GetExistingGlobalProgramFeature(string featureId)
        {
            if (_GlobalProgramFeatures.ContainsKey(featureId) && !(_GlobalProgramFeatures[featureId] is EmptyFeature))
            {
                return _GlobalProgramFeatures[featureId];
            }
            return null;
        }

        /// <summary>
        /// "E2E.IsMSVCEnabled" is taken from the first program that has it; every other ID comes
        /// only from program 0.
        /// </summary>
        private IFeature FindGlobalProgramFeature(string featureId)
        {
            if (featureId == "E2E.IsMSVCEnabled")
                return this.FindFirstValidVolumeSyncFeature();
            Dictionary<string, Feature> features = GetFeaturesForProgram(0);
            return features.ContainsKey(featureId) ? features[featureId] as IFeature : new EmptyFeature();
        }

        /// <summary>
        /// Skips null programs and those without an environment or feature set, and returns the
        /// program's own feature object, or EmptyFeature when none has it.
        /// </summary>
        private IFeature FindFirstValidVolumeSyncFeature()
        {
            if (AllPrograms == null)
                return new EmptyFeature();

            foreach (Program program in AllPrograms.Where(p => p != null && p.Environment != null && p.Environment.Features != null))
            {
                Features features = program.Environment.Features;
                Feature feature = !features.ContainsKey("E2E.IsMSVCEnabled") ? null : features["E2E.IsMSVCEnabled"];
                if (feature != null)
                    return feature;
            }
            return new EmptyFeature();
        }

        /// <summary>
        /// True only for a non-null feature set to the value ID "VolumeControl" or
        /// "VolumeControlEnv".
        /// </summary>
        private static bool IsFeatureTsgAndSetToVolumeControl(Feature feature)
        {
            if (feature == null)
            {
                return false;
            }
            return feature.IsSetToFeatureValueWithId("VolumeControl")
                || feature.IsSetToFeatureValueWithId("VolumeControlEnv");
        }

        /// <summary>
        /// Returns the program's live Features dictionary, so changes to it affect that program. A
        /// bad index or a missing program or environment yields a new empty dictionary.
        /// </summary>
        public Dictionary<string, Feature> GetFeaturesForProgram(int programIndex)
        {
            if (AllPrograms != null && programIndex >= 0 && programIndex < AllPrograms.Count && AllPrograms[programIndex] != null && AllPrograms[programIndex].Environment != null)
            {
                return AllPrograms[programIndex].Environment.Features;
            }
            return new Dictionary<string, Feature>();
        }

        /// <summary>
        /// After clearing, the next GetGlobalProgramFeature call rebuilds each entry from the
        /// programs.
        /// </summary>
        public void ResetGlobalProgramFeatures()
        {
            _GlobalProgramFeatures.Clear();
        }

        public IEnumerable<string> GetGlobalProgramFeatureIds()
        {
            return _GlobalProgramFeatures.Keys;
        }

        /// <summary>
        /// Copying the delegate to a local first means a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void RaiseGlobalProgramFeatureValueChanged(string featureId)
        {
            Action<string> globalProgramFeatureValueChanged = GlobalProgramFeatureValueChanged;
            if (globalProgramFeatureValueChanged == null)
            {
                return;
            }
            globalProgramFeatureValueChanged(featureId);
        }

        /// <summary>
        /// Writes the value into every program's feature of that ID, then into the global cache.
        /// The cache write raises GlobalProgramFeatureValueChanged only if that ID is already
        /// cached.
        /// </summary>
        public void SetHiFeatureOnAllPrograms<T>(string featureId, T newValue)
        {
            var allFeaturesHollowCollections = (from p in AllPrograms where p.Environment != null && p.Environment.Features != null select p.Environment.Features);

            foreach (var featureList in allFeaturesHollowCollections)
            {
                if (featureList.ContainsKey(featureId) && featureList[featureId] != null)
                {
                    featureList[featureId].Value = newValue;
                }
            }

            SetGlobalProgramFeatureValue(featureId, newValue);
        }

        /// <summary>
        /// Reloads MPO responses for every non-null real and virtual program, and Gain responses
        /// too when Satisfy is enabled.
        /// </summary>
        public void ReloadResponses()
        {
            AllPrograms.ForEach(p => { if (p != null) { p.ReloadResponses(SatisfyCurves.MPO); if (IsSatisfyEnabled) p.ReloadResponses(SatisfyCurves.Gain); } });
            VirtualPrograms.ForEach(p => { if (p != null && p.Program != null) { p.Program.ReloadResponses(SatisfyCurves.MPO); if (IsSatisfyEnabled) p.Program.ReloadResponses(SatisfyCurves.Gain); } });
        }

        /// <summary>
        /// Forwards the command for this ear; there is no null check on the controller.
        /// </summary>
        public object ExecuteCommandOnInstrument(string commandKey, params object[] parameters)
        {
            return _FrameWorkController.ExecuteCommandOnInstrument(EarSide, commandKey, parameters);
        }

        /// <summary>
        /// Returns the first slot whose AutoProgramType equals the argument, or null when none
        /// match.
        /// </summary>
        public ProgramSlot GetSlotByAutoProgramType(string autoProgramType)
        {
            return AllSlots.FirstOrDefault(p => p.AutoProgramType != null && p.AutoProgramType.Equals(autoProgramType));
        }
        /// <summary>
        /// True only when no program in AllPrograms and none in AllVirtualPrograms has a mode other
        /// than WDRC; two empty collections give true.
        /// </summary>
        public bool AreAllProgramsWDRC
        {
            get
            {
                bool carProgramsAllWDRC = AllPrograms.Any(p => p.CurrentCompressionMode != CurveCompressionMode.WDRC);

                bool cvpProgramsAllWDRC = AllVirtualPrograms.Any(p => p.CurrentCompressionMode != CurveCompressionMode.WDRC);

                return !carProgramsAllWDRC && !cvpProgramsAllWDRC;
            }
        }
        /// <summary>
        /// Checks only that the "Satisfy.Enabled" key exists, not its value.
        /// </summary>
        public bool IsSatisfyAvailable
        {
            get
            {
                return (HIFeatures != null && HIFeatures.ContainsKey("Satisfy.Enabled"));
            }
        }
        /// <summary>
        /// Reads false unless the feature's value is a bool. Setting the value does nothing when
        /// Satisfy is unavailable; otherwise it resets SelectedSatisfyCurves to Original and raises
        /// the change notification.
        /// </summary>
        public bool IsSatisfyEnabled
        {
            get
            {
                if (IsSatisfyAvailable)
                {
                    var feature = HIFeatures["Satisfy.Enabled"];

                    if (feature.Value is bool)
                    {
                        return (bool)feature.Value;
                    }
                }
                return false;
            }
            set
            {
                if (IsSatisfyAvailable)
                {
                    HIFeatures["Satisfy.Enabled"].Value = value;
                    SelectedSatisfyCurves = SatisfySelectedDisplayCurves.Original;
                    NotifyChange("IsSatisfyEnabled");
                }
            }
        }
        /// <summary>
        /// Returns 0 when Satisfy or its progress feature is absent, or the value is null. The
        /// unboxing cast needs the stored value to be an int.
        /// </summary>
        public int SatisfyProgress
        {
            get
            {
                if (IsSatisfyAvailable)
                {
                    if (HIFeatures.Keys.Contains("Satisfy.Progress"))
                    {
                        var progressFeature = HIFeatures["Satisfy.Progress"];
                        if (progressFeature.Value != null)
                        return (int)progressFeature.Value;
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// The setter accepts only a value matching a SatisfyDurationDays member, and other values
        /// are silently ignored. The unboxing cast needs the enum's underlying type to be short.
        /// </summary>
        public short SatisfyDurationPeriod
        {
            get
            {
                return _SatisfyDurationPeriod;
            }
            set
            {
                bool isValid = false;
                var values = Enum.GetValues(typeof(SatisfyDurationDays));
                for (int i = 0; i < values.Length; i++)
                {
                    if ((short)values.GetValue(i) == value)
                    {
                        isValid = true;
                        break;
                    }
                }
                if (isValid)
                {
                    _SatisfyDurationPeriod = value;
                    // Only the text property is notified, since that is what is shown from this
                    // value.
                    NotifyChange("SatisfyDurationPeriodText");
                }
            }
        }

        /// <summary>
        /// Converts the stored short back to SatisfyDurationDays and then to an ObjectName through
        /// the string service.
        /// </summary>
        public ObjectName SatisfyDurationPeriodText
        {
            get
            {
                return DataConversions.ToObjectName((SatisfyDurationDays)_SatisfyDurationPeriod, _StringServiceManager);
            }
        }
        public short SatisfyPerDay { get; set; }

        #region Single Push Button

        /// <summary>
        /// The first matching device category decides: a single button with multi-button support,
        /// then multi-button support, then a plain push button, which must also be enabled.
        /// </summary>
        public bool HasAtLeastOnWayToChangeProgram()
        {
            bool retval = false;
            if (HasSinglePushButtonWithMultiButtonSupport())
            {
                retval = HasProgramChangeForSingleButtonDeviceWithMultiButtonSupport();
            }
            else if (HasMultiButtonSupport())
            {
                retval = HasProgramChangeForMultiButtonDevice();
            }
            else
            {
                retval = HasDeviceOption(DeviceOptions.PushButton) && IsPushButtonEnabled();
            }
            return retval;
        }

        /// <summary>
        /// Checks the short-press event's value ID in HIFeatures first and falls back to the
        /// long-press event only when the short one is not ProgramShift.
        /// </summary>
        private bool HasProgramChangeForSingleButtonDeviceWithMultiButtonSupport()
        {
            bool retval = false;
            if (HIFeatures != null && HIFeatures.ContainsKey("Os.ButtonShortEvent"))
            {
                IFeatureValue value = HIFeatures["Os.ButtonShortEvent"].Value as IFeatureValue;
                retval = value != null && IsSetToProgramShift(value.FeatureValueId);
                if (!retval && HIFeatures.ContainsKey("Os.ButtonLongEvent"))
                {
                    value = HIFeatures["Os.ButtonLongEvent"].Value as IFeatureValue;
                    retval = (value != null) && IsSetToProgramShift(value.FeatureValueId);
                }
            }
            return retval;
        }

        /// <summary>
        /// Unlike the single-button check, this reads each event's current value from the
        /// instrument. It covers only the six events listed that HIFeatures contains, and stops at
        /// the first one set to ProgramShift.
        /// </summary>
        private bool HasProgramChangeForMultiButtonDevice()
        {
            bool retval = false;
            if (this.FrameWorkController != null && HIFeatures != null)
            {
                string[] fullButtonsList = { "Os.ButtonShortEvent", "Os.ButtonLongEvent", "Os.VolumeUpShortEvent", "Os.VolumeUpLongEvent", "Os.VolumeDownShortEvent", "Os.VolumeDownLongEvent" };
                foreach (string buttonsEvent in fullButtonsList)
                {
                    if (HIFeatures.ContainsKey(buttonsEvent))
                    {
                        object currentValue = FrameWorkController.GetInstrumentFeature(EarSide, buttonsEvent);
                        retval = IsSetToProgramShift(currentValue);
                        if (retval)
                        {
                            break;
                        }
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Equals compares with the string "ProgramShift", so only a string value with exactly that
        /// text matches.
        /// </summary>
        private bool IsSetToProgramShift(object featureValue)
        {
            return (!string.IsNullOrWhiteSpace(featureValue.ToString()) && featureValue.Equals("ProgramShift"));
        }

        #endregion Single Push Button

        /// <summary>
        /// Copies value, default value and visibility from the session's cached physical-property
        /// features for this ear onto the three matching features.
        /// </summary>
        public void SetPhysicalPropertyFeatures()
        {
            foreach (Feature feature in AllFeatures.Values.Where(x => x.ID == "VentConfiguration"
                || x.ID == "JALLERIX.TubeSize" || x.ID == "JALLERIX.DomeSize"))
            {
                var cachedFeature = Session.Instance.GetCachedPhysicalPropertyFeature(this.EarSide, feature.ID);
                if (cachedFeature != null)
                {
                    feature.Value = cachedFeature.Value;
                    feature.DefaultFeatureValue = cachedFeature.Value;
                    feature.IsVisible = cachedFeature.IsVisible;
                }
            }
            
            // The cache for this ear is cleared after the values are applied, so cached values are
            // used once and not reapplied on a later call.
            Session.Instance.ClearAndInitializePhysicalPropertiesCache(EarSide);
        }

    }
}
