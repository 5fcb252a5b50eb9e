namespace CyveZo.Fuse2.Domain
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;

    using DRANOZA.Fitting.Preferences;

    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.Fuse3.Logging;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.FittingRules.Interfaces;
    using CyveZo.XPlatform.FittingRules.ThirdParty;
    using CyveZo.XPlatform.Logging.Interfaces;
    using Interfaces;

    #endregion

    /// <summary>
    /// The XML attributes on the properties decide what is written; members marked XmlIgnore are
    /// not written and have to be rebuilt from the saved values, the session or the fitting rule
    /// after loading.
    /// </summary>
    [Serializable()]
    public class Program : IProgram
    {
        #region Constants

        /// <summary>
        /// Largest gain difference allowed between neighbouring input-level curves in
        /// MakeGainsWithinCR when the session's curve configuration is ThreePowerBands_507090.
        /// </summary>
        public const double POWERBAND_507080_INPUTLEVELS_GAIN_DIFF = 15;
        /// <summary>
        /// Largest allowed difference between the soft and loud gain curves in MakeGainsWithinCR
        /// for the two-band TwoPowerBands_5080 configuration.
        /// </summary>
        public const double POWERBAND_5080_INPUTLEVELS_GAIN_DIFF = 20;
        /// <summary>
        /// Largest allowed difference between neighbouring curves in MakeGainsWithinCR for the
        /// ThreePowerBands_506580 configuration.
        /// </summary>
        public const double POWERBAND_506580_INPUTLEVELS_GAIN_DIFF = 10;
        /// <summary>
        /// Index of the FeedbackCalibrationDefaults.FeedbackCalculationCurve entry that
        /// SetupTsgOutputCurve subtracts from the TSG curve.
        /// </summary>
        private const int FEEDBACK_CALC_INDEX = 0;
        /// <summary>
        /// Flat amount that SetupTsgOutputCurve subtracts at every frequency after the calibration
        /// curve has been removed.
        /// </summary>
        private const int TSG_DECREMENT = 12;
        private const int INTENSITY_MAX = 120;
        /// <summary>
        /// Floor applied to TsgOutputCurveInHL, so no point of that curve ends below -10.
        /// </summary>
        private const int INTENSITY_MIN = -10;
        /// <summary>
        /// Passed to IsGainAboveRecommendedValue by CanMakeRemoteFineTuningSession. A rise of more
        /// than 6 over the cached saved gain at any frequency sets GainChangedMoreThanSixdB.
        /// </summary>
        private const int MAX_RFT_GAIN_CHANGE = 6;
        /// <summary>
        /// EnvironmentId for which ProcessEnvironmentOffset zeroes the soft-level offset at 3000
        /// Hz.
        /// </summary>
        private const int DEMO_ENVIRONMENT_ID = 13;
        /// <summary>
        /// Name length that ProgramDisplayNameLength returns when a product is attached whose store
        /// does not report MFI support.
        /// </summary>
        private const int MAX_DISPLAY_NAME_CHAR_LENGTH_13 = 13;
        /// <summary>
        /// Directionality feature value ids that HasBassValueSet and HasBassValueAvailable count as
        /// Bass values. The ids are matched exactly, so adding a new variant means adding it here.
        /// </summary>
        private static readonly List<string> BassFeatureValueIds = new List<string> { "Bass7BilateralBeamformer", "Bass6BilateralBeamformer", "WLBeamformer", "FocusEar6", "MonitorEar6", "FocusEar6Mie", "MonitorEar6Mie", "FocusEar5", "MonitorEar5", "FocusEar5Mie", "MonitorEar5Mie", "FocusEar45", "MonitorEar45", "FocusEar4", "MonitorEar4", "FocusEar3", "MonitorEar3", "FocusEar", "MonitorEar" };
        #endregion

        #region Variables declaration section

        /// <summary>
        /// Product for Side. The constructor fills it only for a monaural side; otherwise it comes
        /// from InitializeMembers or Copy. Many paths skip their work when it is null.
        /// </summary>
        private IActiveProduct _Product;
        /// <summary>
        /// Source of targets, MPO and offset calculations. It is replaced by
        /// UpdateTargetDependentProperties, InitializeMembers and Copy, and set to null by Dispose.
        /// </summary>
        private IFittingRule _FittingRule;
        /// <summary>
        /// Session that supplies coupler type, stimulus type, curve configuration, audiograms and
        /// the power-band configuration used to convert curves to and from the saved form.
        /// </summary>
        private Interfaces.ISession _Session;
        /// <summary>
        /// Baseline gains as loaded from XML or as last refreshed by SetCacheValues. SetGain writes
        /// only _SavedGains, so this keeps the loaded values for ProcessLoadedValuesFromHost and
        /// for the gain-change check in IsGainAboveRecommendedValue.
        /// </summary>
        private List<SoundInputLevel> _CachedSavedGains;
        /// <summary>
        /// Baseline satisfy gains from XML; InitializeSatisfyInitialGainsFromSaved turns them into
        /// the satisfy start curves.
        /// </summary>
        private List<SoundInputLevel> _CachedSavedSatisfyGains;
        /// <summary>
        /// Baseline MPO from XML or SetCacheValues. InitializeMPOFromSavedMPO uses it to move the
        /// MPO from its initial value to the saved one.
        /// </summary>
        private SoundInputLevel _CachedSavedMPO;
        /// <summary>
        /// Targets as built by InitializeDisplayTargets, still without coupler and speech-weighted
        /// corrections; DisplayTargets adds those to a clone on every read.
        /// </summary>
        private CurveCollection _DisplayTargets;
        /// <summary>
        /// Set once the CurrentCompressionMode setter has run; from then on the getter stops
        /// reloading the feature from its saved value, so the chosen mode is not overwritten.
        /// </summary>
        private bool _compressionModeHasBeenSetIntentionally;
        private CurveCollection _Gains = new CurveCollection();
        private CurveCollection _InitialGains = new CurveCollection();
        /// <summary>
        /// Fitting-rule MPO with half of the soft third-party Corfig offset removed, set by
        /// SetupInitialMPO. It is the base for InitializeMPO and DisplayTargetMPO.
        /// </summary>
        private DomainCurve _InitialMPO = new DomainCurve(CurveType.MPO);
        private DomainCurve _MPO = new DomainCurve(CurveType.MPO);
        /// <summary>
        /// Fallback returned by ProgramDisplayNameLength only while no product is attached.
        /// </summary>
        private int _ProgramDisplayNameLength = 27;
        /// <summary>
        /// Responses as stored by SetResponses. The field is readonly, so the setter clears and
        /// refills this same instance instead of replacing it.
        /// </summary>
        private readonly CurveCollection _Responses = new CurveCollection();
        private CurveCollection _SatisfyCurrentGains = new CurveCollection();
        /// <summary>
        /// Satisfy responses as stored by SetResponses; SatisfyCurrentResponses returns a
        /// display-corrected clone of them.
        /// </summary>
        private readonly CurveCollection _SatisfyCurrentResponses = new CurveCollection();
        /// <summary>
        /// Copy of the satisfy gains as first loaded; the SatisfyInitialStartGains setter replaces
        /// it with a clone.
        /// </summary>
        private CurveCollection _SatisfyInitialStartGains = new CurveCollection();        
        private CurveCollection _SatisfyStartGains = new CurveCollection();
        private CurveCollection _SatisfyStartResponses = new CurveCollection();

        #endregion

        #region NonSerialized variables
        
        /// <summary>
        /// Cached result of Calculate3rdPartyCORFIGOffset. It is built lazily by the collection
        /// overload of Apply3rdPartyCorfigOffset and reset there when recalculation is forced. The
        /// single-curve and MPO overloads only read its soft curve and do nothing while it is null.
        /// </summary>
        [NonSerialized()] private CyveZo.XPlatform.Curves.CurveCollection _ThirdPartyCorfigOffsets;
        /// <summary>
        /// Offsets returned by the fitting rule when CreateInitialGainsFromTargets converts targets
        /// from speech to pure tone. The add path of ApplySpeechConversionOffset later adds them
        /// back for display.
        /// </summary>
        [NonSerialized()] private CyveZo.XPlatform.Curves.CurveCollection _SpeechConversionOffsets;
        /// <summary>
        /// Copy of the speech-weighted noise offsets from the last GetDisplayResponses run.
        /// ConvertToOutputCurve and ApplyOffsetsToMSGCurve read it, and it stays null until
        /// responses have been read once.
        /// </summary>
        [NonSerialized()] private CyveZo.XPlatform.Curves.CurveCollection _SpeechWeightedOffsetForResponses;

        #endregion

        #region Properties section

        [XmlAttribute("EarSide")]
        public EarSide Side { get; set; }

        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<Feature> Features { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("AutoRelate")]
        public bool IsAutorelated { get; set; }

        /// <summary>
        /// Serialized as Location. GetDisplayNameFromLocation formats it into the name, and the
        /// default constructor sets it to -1.
        /// </summary>
        [XmlAttribute("Location")]
        public int ProgramIndex { get; set; }

        [XmlAttribute("EnvironmentId")]
        public short EnvironmentId { get; set; }

        /// <summary>
        /// Serialized gain curves. SetGain rewrites this field whenever the Gains or
        /// SatisfyStartGains path changes the curves.
        /// </summary>
        private List<SoundInputLevel> _SavedGains ;

        /// <summary>
        /// When the setter runs, it stores the same list reference as the cached baseline, so the
        /// cache and this field start out as one object until SetGain assigns a new list here.
        /// </summary>
        [XmlArray("Gains")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> SavedGains
        {
            get { return _SavedGains; }
            set
            {
                _SavedGains = value;
                _CachedSavedGains = value;
            }
        }

        /// <summary>
        /// Serialized satisfy gains. SetGain writes it on the SatisfyCurves.Start path.
        /// </summary>
        private List<SoundInputLevel> _SavedSatisfyGains;

        /// <summary>
        /// The setter makes the cached baseline the same list object, which
        /// InitializeSatisfyInitialGainsFromSaved later reads.
        /// </summary>
        [XmlArray("SatisfyInitialGains")]
        [XmlArrayItem("SoundInputLevel")]
        public List<SoundInputLevel> SavedSatisfyGains
        {
            get { return _SavedSatisfyGains; }
            set
            {
                _SavedSatisfyGains = value;
                _CachedSavedSatisfyGains = value;
            }
        }

        /// <summary>
        /// Serialized MPO. The MPO setter writes this backing field directly, so the separator
        /// correction and the cache update in SavedMPO run only when the property setter is used.
        /// </summary>
        private SoundInputLevel _SavedMPO;

        [XmlElement("MPO")]
        public SoundInputLevel SavedMPO
        {
            get { return _SavedMPO; }
            set
            {
                _SavedMPO = value;
                // Replaces every comma, or when there is none every apostrophe, with a dot. Only
                // one kind of separator is rewritten per assignment.
                if (value?.Value?.Contains(",") == true)
                {
                    // Correct value if it was serialized using an incomplete culture that used a comma as the decimal separator
                    CyveZoLogger.Instance.Log("MPO was saved with locale specific decimal symbol (,) : " + value.Value, Category.Warn);
                    // _SavedMPO is the object passed in, so the correction changes the caller's
                    // SoundInputLevel instance as well.
                    _SavedMPO.Value = value.Value.Replace(",", ".");
                }
                else if (value?.Value?.Contains("'") == true)
                {
                    // Some decimal separators are serialized using the Swiss notation
                    CyveZoLogger.Instance.Log("MPO was saved with locale specific decimal symbol (') : " + value.Value, Category.Warn); _SavedMPO.Value = value.Value.Replace("'", ".");
                }

                // The cache ends up as the same corrected object, not a copy.
                _CachedSavedMPO = _SavedMPO;
            }
        }

        [XmlElement("DetectableReceiverLoggingData")]
        public DetectableReceiverLoggingData DetectableReceiverLoggingData { get; set; }

        [XmlAttribute("IsTargetFittedToGain")]
        public bool IsTargetFittedToGain { get; set; }

        [XmlIgnore()]
        public CurveCollection GainsFromApp { get; set; }

        [XmlIgnore()]
        public CurveCollection GainsOffsetsFromApp { get; set; }

        [XmlIgnore()]
        public CurveCollection EnvironmentOffset { get; private set; }

        [XmlIgnore()]
        public DomainCurve CompressionRatio {get;set;}


        /// <summary>
        /// Returns null when there is no product or its MaxMPOValues has no points. Otherwise it
        /// works on a clone, so the product's curve is never changed. It adds half of the soft
        /// third-party Corfig offset and, for a 2CC coupler, the fitting rule's coupler MPO
        /// offsets.
        /// </summary>
        [XmlIgnore()]
        public DomainCurve DisplayMaxMPO
        {
            get
            {
                DomainCurve mpoCurve = null;

                if (_Product != null && _Product.MaxMPOValues != null && _Product.MaxMPOValues.AssignedFrequencies.Count > 0)
                {
                    mpoCurve = Utils.Clone(_Product.MaxMPOValues) as DomainCurve;
                    this.Apply3rdPartyCorfigOffsetMPO(mpoCurve, true);
                    this.AddCouplerMPOOffsets(mpoCurve);
                    this.AdjustMPOWithSpeechWeightedOutputOffset(mpoCurve);
                    mpoCurve.CurveType = CurveType.MaxMPO;
                }
                return mpoCurve;
            }
        }

        [XmlIgnore()]
        public IFittingRule FittingRule
        {
            get { return _FittingRule; }
        }

        /// <summary>
        /// Returns false when Features is null or no feature has that id.
        /// </summary>
        public bool HasFeature(string featureId) => Features?.FirstOrDefault(f => f.FeatureID == featureId) != null;

        /// <summary>
        /// Gets the real world mpo curve.
        /// </summary>
        /// <value>The real world mpo curve.</value>
        [XmlIgnore()]
        public DomainCurve DisplayMPO
        {
            // Each read clears the DisplayMPO-related TRV entries and records fresh ones, so
            // reading the property has side effects. ConvertToOutputCurve also reads it to cap
            // display responses.
            get
            {
                DomainCurve mpoCurve = null;
                this.TRVProperties.Clear(TRV_CurveType.Remove3rdPartyCorfigMPOOffsets);
                this.TRVProperties.Clear(TRV_CurveType.ThirdPartyCorfigMPOOffsets);
                this.TRVProperties.Clear(TRV_CurveType.AddCouplerMPOOffset);
                this.TRVProperties.Clear(TRV_CurveType.DisplayMPO);
                this.TRVProperties.Clear(TRV_CurveType.CouplerMPOOffsets);

                // With an empty MPO, mpoCurve stays null and that null is still recorded under
                // TRV_CurveType.DisplayMPO.
                if (_MPO != null && _MPO.AssignedFrequencies.Count > 0)
                {
                    mpoCurve = Utils.Clone(_MPO) as DomainCurve;
                    // Adds half of the soft third-party offset. SetupInitialMPO subtracted the
                    // same half from the rule MPO, so this brings the curve back to the rule's
                    // domain for display.
                    DomainCurve thirdPartyMpoOffset = this.Apply3rdPartyCorfigOffsetMPO(mpoCurve, true);
                    this.TRVProperties.AddCurve(TRV_CurveType.Remove3rdPartyCorfigMPOOffsets, mpoCurve);
                    this.TRVProperties.AddCurve(TRV_CurveType.ThirdPartyCorfigMPOOffsets, thirdPartyMpoOffset);
                    // Adds the coupler MPO offset only for a 2CC coupler; for other couplers the
                    // returned curve is empty.
                    DomainCurve couplerMpoOffset = this.AddCouplerMPOOffsets(mpoCurve);
                    this.TRVProperties.AddCurve(TRV_CurveType.AddCouplerMPOOffset, mpoCurve);
                    this.TRVProperties.AddCurve(TRV_CurveType.CouplerMPOOffsets, couplerMpoOffset);
                    mpoCurve.CurveType = CurveType.DisplayMPO;
                    // The product's MaxOutputValue cap is applied after both offsets, so it limits
                    // the displayed values and not the stored _MPO.
                    this.ApplyMaxOutputLimit(mpoCurve);
                }
                this.TRVProperties.AddCurve(TRV_CurveType.DisplayMPO, mpoCurve);

                return mpoCurve;
            }
        }

        /// <summary>
        /// Gets the real world display target mpo curve.
        /// </summary>
        /// <value>The real world display target mpo curve.</value>
        [XmlIgnore()]
        public DomainCurve DisplayTargetMPO
        {
            // Applies the same offsets as DisplayMaxMPO to _InitialMPO, so the target MPO can be
            // drawn in the same domain as DisplayMPO. Returns null when no initial MPO has points.
            get
            {
                DomainCurve MPOCurve = null;
                if (_InitialMPO != null && _InitialMPO.AssignedFrequencies.Count > 0)
                {
                    MPOCurve = Utils.Clone(_InitialMPO) as DomainCurve;
                    this.Apply3rdPartyCorfigOffsetMPO(MPOCurve, true);
                    this.AddCouplerMPOOffsets(MPOCurve);
                    this.AdjustMPOWithSpeechWeightedOutputOffset(MPOCurve);
                    MPOCurve.CurveType = CurveType.DisplayTargetMPO;
                }
                return MPOCurve;
            }
        }

        [XmlIgnore()]
        public CurveCollection DisplayTargets
        {
            // Returns null until InitializeDisplayTargets has run and a session is present. The
            // corrections work on a clone, so _DisplayTargets keeps the uncorrected values. The
            // final MakeCurvesAsCurveLinear pass caps each curve at the one before it.
            get
            {
                if (_DisplayTargets != null && _Session != null )
                {
                    var rt = _DisplayTargets.Clone() as CurveCollection;
                    // The session may replace rt through the ref parameter, so the TRV entries
                    // store whatever collection the call left in rt.
                    _Session.ApplyCouplerCorrection(this.Side, ref rt);
                    this.TRVProperties[TRV_CurveType.ApplyCouplerOffsetsTargetsToDisplayTargets] = rt;
                    _Session.ApplySpeechWeightedNoiseOffsets(this.Side, ref rt);
                    this.TRVProperties[TRV_CurveType.ApplySpeechWeightedNoiseOffsetToDisplayTargets] = rt;
                    return this.MakeCurvesAsCurveLinear(rt);
                }
                return null;
            }
        }
        
        [XmlIgnore()]
        public CurveCollection DisplayMaximumGains
        {

            // Works on a clone of the product's display maximum gains. It adds back the
            // third-party and speech-conversion offsets that CreateInitialGainsFromTargets
            // removed, so maximum gains and responses are shown in one domain.
            get
            {
                var rt = Utils.Clone(_Product?.GetDisplayMaximumGains(true)) as CurveCollection;
                if (rt != null)
                {
                    // The returned offset collections are not used. rt itself is updated through
                    // the ref parameter.
                    CurveCollection curveCollection = this.Apply3rdPartyCorfigOffset(ref rt, true);
                    // Adding speech conversion relies on _SpeechConversionOffsets from an earlier
                    // subtract in CreateInitialGainsFromTargets; that only happens under DSLv5.
                    curveCollection = this.ApplySpeechConversionOffset(ref rt, true);
                }
                return rt;
            }
        }

        [XmlIgnore()]
        public CurveCollection Gains
        {
            get { return _Gains; }
            // Every assignment goes through SetGain on the EndNone path. Only Gain-type curves are
            // kept, they are clamped, rounded and floored, SavedGains is rewritten and
            // CompressionRatio is recomputed.
            set { this.SetGain(ref _Gains, value, SatisfyCurves.EndNone); }
        }

        [XmlIgnore()]
        public CurveCollection InitialGains
        {
            get { return this._InitialGains; }
            // Clears the current instance first, so anyone holding the old collection sees it
            // emptied. A null value leaves that empty collection in place; a non-null value is
            // stored as a clone.
            set
            {
                this._InitialGains.Clear();
                if (value != null)
                {
                    this._InitialGains = value.Clone() as CurveCollection;
                }
            }
        }

        /// <summary>
        /// Used to indicate the origin of a program. I.E. DAI
        /// </summary>
        [XmlIgnore()]
        public bool IsDAIProgram { get;  }

        /// <summary>
        /// Link state copied by Copy; nothing else in this class reads it.
        /// </summary>
        [XmlIgnore()]
        public short Linked { get; set; }

        [XmlIgnore()]
        public DomainCurve MPO
        {
            get
            {
                return _MPO;
            }
            // An equal curve is ignored. When _MPO is null, _MPO?.Equals gives null, which is not
            // true, so a null current value or any difference counts as a change.
            set
            {
                bool isDifferent = this._MPO?.Equals(value) != true;
                if (this._MPO == null || isDifferent)
                {
                    this._MPO = value;
                    if (this._MPO != null)
                    {
                        if (this._Session?.GetActiveProduct(this.Side) != null)
                        {
                            var freq = this._Session.GetActiveProduct(this.Side).GainFrequencies;
                            // A curve with fewer points than the product's gain frequencies is
                            // rebuilt on those frequencies. For example, 6 points against 16
                            // frequencies gives a 16-point curve whose extra frequencies start as
                            // NaN before CopyValues and Prepare run.
                            if (freq != null && this._MPO.AssignedFrequencies.Count < freq.Length)
                            {
                                var userCurve = new DomainCurve(CurveType.MPO, freq, InputLevel.UserLevel, double.NaN);
                                userCurve.CopyValues(this._MPO);
                                userCurve.Prepare();
                                this._MPO = userCurve;
                            }
                        }
                    }
                    if (this._Session != null && this._Session.FittingRuleManager != null)
                    {
                        // Writes the backing field instead of the SavedMPO property, so
                        // _CachedSavedMPO keeps the baseline that was loaded or cached earlier.
                        this._SavedMPO = CurveConversionHelpers.ConvertToSoundInputLevelCurve(this._MPO, this._Session.FittingRuleManager.DefaultPowerBandConfiguration);
                    }
                    // After the clear, the TRV MPO entry holds only the latest curve.
                    this.TRVProperties.Clear(TRV_CurveType.MPO);
                    this.TRVProperties[TRV_CurveType.MPO].Add(this._MPO);
                }
            }
        }

        [XmlIgnore()]
        public DomainCurve MSGCurve { get; set; }

        [XmlIgnore()]
        public DomainCurve DisplayMSGCurve
        {
            // Builds the MSG curve in the displayed domain. ApplyOffsetsToMSGCurve adds coupler
            // and speech-weighted offsets, the soft third-party offset is added only for insertion
            // gain, and the speech-conversion offset only under DSLv5.
            get
            {
                var rt = Utils.Clone(this.GetDisplayMSGCurve()) as DomainCurve;
                if (rt != null)
                {
                    if (this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        Apply3rdPartyCorfigOffset(rt, true);
                    }
                    this.ApplySpeechConversionOffset(rt, true);                    
                }
                return rt;
            }
        }
        
        [XmlIgnore()]
        public DomainCurve MSGClampingCurve { get; set; }

        [XmlIgnore()]
        public DomainCurve DisplayMSGClampingCurve
        {
            // Same steps as DisplayMSGCurve, applied to the clamping curve; it returns null when
            // MSGClampingCurve is null.
            get
            {
                var rt = Utils.Clone(this.GetDisplayMSGClampingCurve()) as DomainCurve;
                if (rt != null)
                {
                    if (this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        Apply3rdPartyCorfigOffset(rt, true);
                    }
                    this.ApplySpeechConversionOffset(rt, true);
                }
                return rt;
            }
        }
        
        [XmlIgnore()]
        public CurveCollection DisplayTargetsdbSPL
        {
            // Reads DisplayTargets once for the null check and again for the loop, so the targets
            // and their TRV entries are computed twice. Each target converted by
            // ConvertToOutputCurve is relabelled as Gain and keeps its input level; a target that
            // cannot be converted is added unchanged.
            get
            {
                var rt = new CurveCollection();
                if (DisplayTargets != null)
                {
                    foreach (var point in DisplayTargets)
                    {
                        var outputPoint = this.ConvertToOutputCurve(point as DomainCurve);
                        if (outputPoint != null)
                        {
                            outputPoint.SoundInputLevel = point.SoundInputLevel;
                            outputPoint.CurveType = CurveType.Gain;
                            rt.Add(outputPoint);
                        }
                        else
                        {
                            rt.Add(point);
                        }
                    }
                }
                return rt;
            }
        }

        [XmlIgnore()]
        public IAudiogramCurve DisplayAudiogramdbSPL
        {
            // Air-conduction audiogram of this side with coupler corrections added and converted
            // from dB HL to dB SPL; it is empty when there is no audiogram.
            get { return GetOutputDisplayAudiogram(); }
        }

        [XmlIgnore()]
        public CurveCollection ResponsesdbSPL
        {
            // Goes through the Responses getter, so the display corrections, TRV entries and
            // CalculatedDisplayResponsesToGainsOffsets are refreshed as a side effect.
            get { return this.GetOutputDisplayResponses(this.Responses); }
        }

        [XmlIgnore()]
        public int ProgramDisplayNameLength
        {
            // With a product attached, the length is recomputed on every read: 27 when its store
            // reports MFI support, and 13 otherwise, including when the store is null. A value set
            // through the setter survives only while no product is attached.
            get
            {
                if (_Product != null)
                {
                    var productStore = _Product.ProductStore;
                    // ReSharper disable PossibleNullReferenceException
                    if (productStore?.IsMFISupported == true)
                    {
                        this._ProgramDisplayNameLength = 27;
                    }
                    else
                    {
                        this._ProgramDisplayNameLength = Program.MAX_DISPLAY_NAME_CHAR_LENGTH_13;
                    }
                    // ReSharper restore PossibleNullReferenceException
                }
                return this._ProgramDisplayNameLength;
            }
            set { _ProgramDisplayNameLength = value; }
        }

        [XmlIgnore()]
        public CurveCollection Responses
        {
            // Returns display-corrected clones built by GetDisplayResponses, not the stored
            // curves. Each read also rewrites TRV entries, _SpeechWeightedOffsetForResponses and
            // CalculatedDisplayResponsesToGainsOffsets.
            get
            {
                CurveCollection rt = this.GetDisplayResponses(this._Responses);
                this.TRVProperties[TRV_CurveType.MakeCurvesAsCurveLinearReponses] = rt;

                return rt;
            }
            // SetResponses removes excess frequencies and applies gain limits before refilling the
            // same _Responses instance.
            set { this.SetResponses(this._Responses, value); }
        }

        /// <summary>
        /// Compression ratio of SatisfyCurrentGains, written by CalculateCR on the Current path.
        /// </summary>
        [XmlIgnore()]
        public DomainCurve SatisfyCurrentCR { get; private set; }

        [XmlIgnore()]
        public CurveCollection SatisfyCurrentGains
        {
            get { return _SatisfyCurrentGains; }
            // The Current path of SetGain never writes either saved gain list; it only processes
            // the curves and recomputes SatisfyCurrentCR.
            set { this.SetGain(ref _SatisfyCurrentGains, value, SatisfyCurves.Current); }
        }

        [XmlIgnore()]
        public CurveCollection SatisfyCurrentOutputs
        {
            // Converts the display-corrected satisfy responses to output curves through
            // GetOutputDisplayResponses.
            get { return this.GetOutputDisplayResponses(this.SatisfyCurrentResponses); }
        }

        [XmlIgnore()]
        public CurveCollection SatisfyCurrentResponses
        {
            // Unlike SatisfyStartResponses, this getter returns display-corrected clones, so
            // reading it runs the full GetDisplayResponses pipeline.
            get { return this.GetDisplayResponses(this._SatisfyCurrentResponses); }
            set { this.SetResponses(_SatisfyCurrentResponses, value); }
        }

        [XmlIgnore()]
        public CurveCollection SatisfyInitialStartGains
        {
            get { return this._SatisfyInitialStartGains; }
            set
            {
                // Same replace rule as InitialGains: clear first, then store a clone when the
                // value is not null.
                this._SatisfyInitialStartGains.Clear();                
                if (value != null)
                {
                    this._SatisfyInitialStartGains = value.Clone() as CurveCollection;
                }
            }
        }

        /// <summary>
        /// Compression ratio of SatisfyStartGains, written by CalculateCR on the Start path.
        /// </summary>
        [XmlIgnore()]
        public DomainCurve SatisfyStartCR { get; private set; }

        [XmlIgnore()]
        public CurveCollection SatisfyStartGains
        {
            get { return this._SatisfyStartGains; }
            // The Start path of SetGain also rewrites SavedSatisfyGains and SatisfyStartCR.
            set { this.SetGain(ref _SatisfyStartGains, value, SatisfyCurves.Start); }
        }

        [XmlIgnore()]
        public CurveCollection SatisfyStartResponses
        {
            // Returns the stored curves without display corrections.
            get { return this._SatisfyStartResponses; }
            set
            {
                SetResponses(this._SatisfyStartResponses, value);
            }
        }

        [XmlIgnore()]
        public bool ShowMSGCurve
        {
            // True only when a feature with id DFS exists, is enabled, and MSGCurve is set; an
            // empty or null feature list gives false.
            get {

                bool needDisplay = false;
                if (this.Features != null && this.Features.Count > 0)
                {
                    var FeatureValue = this.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                    needDisplay = FeatureValue != null && FeatureValue.Enabled && MSGCurve != null;
                }
                return needDisplay;
            }
        }

        /// <summary>
        /// Raw copy of the last curve passed to SetupTsgOutputCurve.
        /// </summary>
        [XmlIgnore()]
        public DomainCurve TsgOutPutCurveInDBSPL { get; private set; }
        
        /// <summary>
        /// TSG curve after calibration and decrement, floored at INTENSITY_MIN.
        /// </summary>
        [XmlIgnore()]
        public DomainCurve TsgOutputCurveInHL { get; private set; }

        [XmlIgnore()]
        public CurveCollection SatisfyCurrentdbSPL
        {
            // Same value as SatisfyCurrentOutputs.
            get { return this.GetOutputDisplayResponses(this.SatisfyCurrentResponses); }
        }

        [XmlIgnore()]
        public CurveCompressionMode CurrentCompressionMode
        {
            // Defaults to Low when there is no JALLERIX.CompressionMode feature. Until the setter
            // has been used, every read first reloads the feature value from its saved value.
            get
            {
                var cm = CurveCompressionMode.Low;
                var featureJallerix = GetCompressionModeFeature();
                if (featureJallerix != null && !_compressionModeHasBeenSetIntentionally)
                {
                    featureJallerix.InitializeFeatureValueFromSavedValue();
                }

                if (featureJallerix != null)
                {
                    // Tries the id of the selected FeatureValue first, then CurrentFeatureValue.
                    // For example, an id Linear parses to Linear, while an id that names no enum
                    // member falls back to Low.
                    if (!(Enum.TryParse(((featureJallerix.FeatureValue as FeatureValue)?.FeatureValueId), out cm) ||
                          Enum.TryParse(featureJallerix.CurrentFeatureValue, out cm)))
                    {
                        cm = CurveCompressionMode.Low;
                    }
                }
                return cm;
            }
            // Selects the first available feature value whose id parses to the requested mode.
            // When none matches, FirstOrDefault sets FeatureValue to null. Without the feature the
            // call does nothing and does not set the intentional flag.
            set
            {
                CurveCompressionMode cm;
                var featureJallerix = GetCompressionModeFeature();
                if (featureJallerix != null)
                {
                    _compressionModeHasBeenSetIntentionally = true;
                    featureJallerix.FeatureValue = featureJallerix.FeatureValues.FirstOrDefault(
                        x => Enum.TryParse((x?.FeatureValueId), out cm) && cm == value);
                }
            }
        }

        [XmlIgnore()]
        public CurveCollection CompressionCurveStorage { get; set; }

        /// <summary>
        /// Gets the calculated display responses to gains offsets.
        /// </summary>
        [XmlIgnore()]
        public CurveCollection CalculatedDisplayResponsesToGainsOffsets { get; private set; }

        /// <summary>
        /// Stored and read by callers only; this class does not use it.
        /// </summary>
        [XmlIgnore()]
        public CurveCollection FirstFitGainOffsets { get; set; }

        /// <summary>
        /// Diagnostic store of intermediate curves. Many getters write into it, so reading them
        /// changes its contents.
        /// </summary>
        [XmlIgnore]
        public TRVProperties TRVProperties { get; set; } = new TRVProperties();

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Parameterless form for XML deserialization: no session, EarSide.None and index -1, so no
        /// product is looked up until InitializeMembers or Copy supplies one.
        /// </summary>
        public Program():this(null, EarSide.None, -1)
        {
        }

        public Program(Interfaces.ISession session, EarSide side, int programIndex)
        {
            this._Session = session;
            // The product is fetched only for a side where IsMonaural is true; other sides leave
            // _Product null.
            if(this._Session != null && side.IsMonaural() )
            {
                this._Product = this._Session.GetActiveProduct(side);
            }
            this.ProgramIndex = programIndex;
            this.Side = side;
            // Starts as true; UpdateTargetDependentProperties later sets it to whether initial
            // gains were applied.
            this.IsTargetFittedToGain = true;
            this.Features = new List<Feature>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Adds per-frequency offsets from an app to the saved gains, writes the result to
        /// GainsFromApp and records each curve's offsets in GainsOffsetsFromApp. The offsets array
        /// holds one block per input-level curve, in the order of SavedGains.
        /// </summary>
        public void AddAppOffsetsToSavedGain(short[] offsets)
        {
            if (offsets == null) return;
            // An array that is all zeros leaves both app collections untouched.
            if (!offsets.Any(p => p != 0))
            {
                return;
            }
            // Converts from SavedGains, so it works from the gains last stored by SetGain or
            // loaded from XML, not from the Gains property.
            GainsFromApp = CurveConversionHelpers.ConvertToDomainCurves(this.SavedGains, CyveZoLogger.Instance, CurveType.CalculatedUncomittedGains);

            if (GainsOffsetsFromApp == null)
            {
                GainsOffsetsFromApp = new CurveCollection();
            }
            else
            {
                GainsOffsetsFromApp.Clear();
            }

            int stepIndex = 0;
            int curveCount = SavedGains.Count;
            int soundInputLevelStepCount = 0;
            if (curveCount > 0)
            {
                // Integer division gives the block size: 18 offsets for 3 curves gives 6 per
                // curve, and 20 offsets for 3 curves also gives 6, with the last 2 ignored.
                soundInputLevelStepCount = offsets.Length/curveCount;
            }

            foreach (DomainCurve curve in GainsFromApp)
            {
                DomainCurve newOffsetCurve = new DomainCurve(CurveType.FittingMethodOffset, curve.SoundInputLevel);

                // Block start for the first branch. With 6 frequencies per curve, the curve at
                // step 2 reads offsets 12 to 17.
                int offsetIndex = stepIndex*curve.AssignedFrequencies.Count;
                int stepOffsetIndex = 0;
                int start = stepIndex*soundInputLevelStepCount;
                // When the block size matches the curve's frequency count, each frequency takes
                // its own offset in order.
                if (soundInputLevelStepCount == 0 || curve.AssignedFrequencies.Count == soundInputLevelStepCount)
                {
                    foreach (short f in curve.AssignedFrequencies)
                    {
                        DomainPoint newOffsetCurvePoint = new DomainPoint(f, offsets[offsetIndex]);
                        curve[f] += offsets[offsetIndex];
                        newOffsetCurve.CurvePoints.Add(newOffsetCurvePoint);
                        offsetIndex++;
                    }
                }
                else
                {
                    // A curve with more frequencies than the block size takes the block's values
                    // for its first frequencies. For example, with a block of 6 and 8 frequencies,
                    // frequencies 7 and 8 get an offset point equal to the block's last value, but
                    // the gain at those frequencies is not changed.
                    foreach (short f in curve.AssignedFrequencies)
                    {
                        DomainPoint newOffsetCurvePoint = null;
                        if (stepOffsetIndex < soundInputLevelStepCount)
                        {
                            newOffsetCurvePoint = new DomainPoint(f, offsets[start]);
                            curve[f] += offsets[start];
                            start++;
                        }
                        else
                        {
                            newOffsetCurvePoint = new DomainPoint(f, offsets[start - 1]);
                        }
                        newOffsetCurve.CurvePoints.Add(newOffsetCurvePoint);
                        stepOffsetIndex++;
                    }
                }
                GainsOffsetsFromApp.Add(newOffsetCurve);
                stepIndex++;
            }
        }

        /// <summary>
        /// Clears only the offset record; GainsFromApp keeps the adjusted gains.
        /// </summary>
        public void RemoveAppOffsetsFromSavedGain()
        {
            this.GainsOffsetsFromApp?.Clear();
        }

        /// <summary>
        /// Adds restriction flags for a remote fine-tuning session and returns the combined set. A
        /// flag already passed in skips its own check.
        /// </summary>
        internal RftRestriction CanMakeRemoteFineTuningSession(RftRestriction restrictions)
        {
            bool tsgRestricted = restrictions.HasFlag(RftRestriction.TSGFeatureChanged);
            bool dfsRestricted = restrictions.HasFlag(RftRestriction.DFSFeatureChanged);
            // The gain check runs only when the caller has not already flagged a gain change.
            bool gainChangesViaRftAreNotRestricted = restrictions.HasFlag(RftRestriction.GainChangedMoreThanSixdB) == false;

            if (tsgRestricted == false)
            {
                // A missing TSG.Enabled feature marks TSG as restricted locally without adding a
                // flag, which also skips the instrument feature check below.
                var tsgEnabled = this.Features.FirstOrDefault(f => f.FeatureID == "TSG.Enabled");
                if (tsgEnabled != null)
                {
                    bool tsgWasEnabled = false;
                    if (tsgEnabled.SavedFeatureValue != null)
                    {
                        // A saved value that is null or does not parse leaves tsgWasEnabled false.
                        bool.TryParse(tsgEnabled.SavedFeatureValue, out tsgWasEnabled);
                    }
                    bool tsgIsEnabled = tsgEnabled.FeatureValue != null && (bool)tsgEnabled.FeatureValue;

                    // If TSG is unchanged, the local result is restricted only when TSG is off. A
                    // switch in either direction adds TSGFeatureChanged.
                    if (tsgWasEnabled == tsgIsEnabled)
                    {
                        tsgRestricted = tsgIsEnabled == false;
                    }
                    else
                    {
                        restrictions |= RftRestriction.TSGFeatureChanged;
                        tsgRestricted = true;
                    }
                }
                else
                {
                    tsgRestricted = true;
                }
            }

            // Runs only when TSG is on and unchanged. Any RFT-restricted instrument feature that
            // refuses remote changes adds TSGFeatureChanged.
            if (tsgRestricted == false)
            {
                if (this.Features?.Where(f => f.IsRftRestricted && f.UICategory == UICategories.Instruments).Any(f => f.CanMakeRemoteFineTuningChanges() == false) == true)
                {
                    restrictions |= RftRestriction.TSGFeatureChanged;
                }
            }

            if (dfsRestricted == false)
            {
                var dfs = this.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                // A missing DFS feature gives null, which is not false, so no flag is added.
                if (dfs?.CanMakeRemoteFineTuningChanges() == false)
                {
                    restrictions |= RftRestriction.DFSFeatureChanged ;
                }
            }

            // Compares the current Gains with the cached saved gains. Only a rise of more than
            // MAX_RFT_GAIN_CHANGE counts, so a drop of any size passes.
            if (gainChangesViaRftAreNotRestricted && IsGainAboveRecommendedValue(MAX_RFT_GAIN_CHANGE))
            {
                restrictions |= RftRestriction.GainChangedMoreThanSixdB ;
            }

            return restrictions;
        }

        /// <summary>
        /// Copies the current value into the saved value for each RFT-restricted feature. After
        /// this call, CanMakeRemoteFineTuningSession sees them as unchanged.
        /// </summary>
        public void SerializeRftFeatures()
        {
            foreach (var myFeature in this.Features.Where(f => f.IsRftRestricted))
            {
                myFeature.SavedFeatureValue = myFeature.CurrentFeatureValue;
            }
            
        }

        /// <summary>
        /// MemberwiseClone copies every field by reference. The gain collections,
        /// _SatisfyStartResponses, both MPO curves and Features are then replaced with copies.
        /// Fields such as _Responses, _SatisfyCurrentResponses, _DisplayTargets, TRVProperties and
        /// the saved lists stay shared with the source.
        /// </summary>
        public object Clone()
        {
            Program clone = (Program)this.MemberwiseClone();
            clone._Gains = this._Gains?.Clone() as CurveCollection;
            clone._InitialGains = this._InitialGains?.Clone() as CurveCollection;
            clone._SatisfyCurrentGains = this._SatisfyCurrentGains?.Clone() as CurveCollection;
            clone._SatisfyInitialStartGains = this._SatisfyInitialStartGains?.Clone() as CurveCollection;
            clone._SatisfyStartGains = this._SatisfyStartGains?.Clone() as CurveCollection;
            clone._SatisfyStartResponses = this._SatisfyStartResponses?.Clone() as CurveCollection;
            clone._MPO = Utils.Clone(this._MPO) as DomainCurve;
            clone._InitialMPO = Utils.Clone(this._InitialMPO) as DomainCurve;
            clone.Features = Utils.Clone(this.Features) as List<Feature>;
            return clone;
        }

        /// <summary>
        /// Copies the fitting state from another program through the property setters, so SetGain,
        /// SetResponses and the MPO setter reprocess the values. Any exception is logged and gives
        /// false. A null argument throws before the try block.
        /// </summary>
        public bool Copy(IProgram prog)
        {
            bool bRet = false;

            if (prog == null)
            {
                throw new Exception("No data available in the program");
            }
            try
            {
                Program progItem = prog as Program;
                this.Linked = progItem.Linked;
                this._FittingRule = progItem._FittingRule;
                // Product and session are taken over only when this program has none of its own.
                if (this._Product == null)
                {
                    this._Product = progItem.GetActiveProduct();
                }
                if (this._Session == null)
                {
                    this._Session = progItem._Session;
                }
                // Each curve is assigned only when this one is missing or differs. The comparisons
                // use the getters, so Responses is compared and copied in its display-corrected
                // form.
                if (this.SatisfyInitialStartGains == null || this.SatisfyInitialStartGains.Equals(progItem.SatisfyInitialStartGains) == false)
                {
                    this.SatisfyInitialStartGains = progItem.SatisfyInitialStartGains;
                }
                if (this.SatisfyStartGains == null || this.SatisfyStartGains.Equals(progItem.SatisfyStartGains) == false)
                {
                    this.SatisfyStartGains = progItem.SatisfyStartGains;
                }
                if (this._SatisfyStartResponses == null || this._SatisfyStartResponses.Equals(progItem._SatisfyStartResponses) == false)
                {
                    this._SatisfyStartResponses = progItem.SatisfyStartResponses;
                }
                if (this.SatisfyStartCR == null || this.SatisfyStartCR.Equals(progItem.SatisfyStartCR) == false)
                {
                    this.SatisfyStartCR = progItem.SatisfyStartCR;
                }
                if (this.InitialGains == null || this.InitialGains.Equals(progItem.InitialGains) == false)
                {
                    this.InitialGains = progItem.InitialGains;
                }
                if (this.Gains == null || this.Gains.Equals(progItem.Gains) == false)
                {
                    this.Gains = progItem.Gains;
                }
                if (this.Responses == null || this.Responses.Equals(progItem.Responses) == false)
                {
                    this.Responses = progItem.Responses;
                }
                if (this.CompressionRatio == null || this.CompressionRatio.Equals(progItem.CompressionRatio) == false)
                {
                    this.CompressionRatio = progItem.CompressionRatio;
                }
                if (this.MPO == null || this.MPO.Equals(progItem.MPO) == false)
                {
                    this.MPO = progItem.MPO;
                }
                if (this.MSGCurve == null || this.MSGCurve.Equals(progItem.MSGCurve) == false)
                {
                    this.MSGCurve = progItem.MSGCurve;
                }
                if (this.MSGClampingCurve == null || this.MSGClampingCurve.Equals(progItem.MSGClampingCurve) == false)
                {
                    this.MSGClampingCurve = progItem.MSGClampingCurve;
                }
                if (this.TsgOutPutCurveInDBSPL == null || this.TsgOutPutCurveInDBSPL.Equals(progItem.TsgOutPutCurveInDBSPL) == false)
                {
                    this.TsgOutPutCurveInDBSPL = progItem.TsgOutPutCurveInDBSPL;
                }
                if (this.TsgOutputCurveInHL == null || this.TsgOutputCurveInHL.Equals(progItem.TsgOutputCurveInHL) == false)
                {
                    this.TsgOutputCurveInHL =  progItem.TsgOutputCurveInHL;
                }

                // Goes through the setter, which also marks the mode as set intentionally.
                if (this.CurrentCompressionMode != progItem.CurrentCompressionMode)
                {
                    this.CurrentCompressionMode = progItem.CurrentCompressionMode;
                }
                // The cast to object makes this a reference comparison; the storage is shared, not
                // cloned.
                if ((object)this.CompressionCurveStorage != (object)progItem.CompressionCurveStorage)
                {
                    this.CompressionCurveStorage = progItem.CompressionCurveStorage;
                }
                // When the source has no display targets, the current ones are kept.
                if (progItem._DisplayTargets != null)
                {
                    this._DisplayTargets = progItem._DisplayTargets.Clone() as CurveCollection;
                }
                this.EnvironmentId = progItem.EnvironmentId;
                // The environment offset collection is shared with the source, not cloned.
                this.EnvironmentOffset = progItem.EnvironmentOffset;
                this.DisplayName = progItem.DisplayName;
                this.IsAutorelated = progItem.IsAutorelated;
                // Features are deep-cloned, so later edits to either program's features stay
                // separate.
                this.Features = Utils.Clone(progItem.Features) as List<Feature>;
                bRet = true;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
            return bRet;
        }

        /// <summary>
        /// True when a feature with the id is currently set to the given value id.
        /// </summary>
        public bool HasFeatureWithValueSet(string featureId, string featureValueId)
        {
            return this.Features.FirstOrDefault(f => f.FeatureID == featureId && f.IsSetToFeatureValueId(featureValueId)) != null;
        }

        /// <summary>
        /// True when a feature with the id offers the value id among its available values; a null
        /// feature list gives false.
        /// </summary>
        public bool HasFeatureWithValueAvailable(string featureId, string featureValueId)
        {
            return this.Features?.FirstOrDefault(f => f.FeatureID == featureId && f.HasAvailableFeatureValueId(featureValueId)) != null;
        }

        public bool HasBassValueSet()
        {
            var directionality = this.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
            // Reads the selected value's id from the Directionality feature. No feature, or a
            // value that is not an IFeatureValue, gives null, and the method then returns false.
            string featureValueId = (directionality?.FeatureValue as IFeatureValue)?.FeatureValueId;
            return !string.IsNullOrEmpty(featureValueId) && BassFeatureValueIds.Contains(featureValueId);
        }

        public bool HasBassValueAvailable()
        {
            var directionality = this.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
            // True when the Directionality feature offers at least one of the Bass value ids.
            return directionality != null && BassFeatureValueIds.Any(id => directionality.HasAvailableFeatureValueId(id));
        }

        public bool IsFeatureAvailableAndOn(string featureId)
        {
            // True only when the feature's value is a boxed bool set to true; non-bool values
            // count as off.
            return this.Features?.FirstOrDefault(f => f.FeatureID == featureId && f.FeatureValue is bool isOn && isOn) != null;
        }

        /// <summary>
        /// Offset collections with no Gain curve are ignored. bReset starts from InitialGains
        /// instead of the current Gains.
        /// </summary>
        public void ApplyOffsets(CurveCollection offsets, bool bReset = false)
        {
            if (offsets.Any(c => c.CurveType == CurveType.Gain))
            {
                this.ApplyGainsOffsets(offsets, bReset);
            }
        }

        /// <summary>
        /// Computes a per-frequency compression ratio from the selected gain set and stores it in
        /// SatisfyStartCR, SatisfyCurrentCR or CompressionRatio. Nothing is stored when there is no
        /// session or the gains are empty.
        /// </summary>
        public void CalculateCR(SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (this._Session == null)
            {
                return;
            }

            CurveCollection gains;
            if (eCurves == SatisfyCurves.Start)
            {
                gains = this.SatisfyStartGains;
            }
            else if (eCurves == SatisfyCurves.Current)
            {
                gains = this.SatisfyCurrentGains;
            }
            else
            {
                gains = this.Gains;
            }

            if (gains == null || !gains.Any())
            {
                return;
            }

            // Default of 1 at every frequency of the first curve; a count other than 2 or 3 curves
            // keeps this flat curve.
            DomainCurve compressionRatio = new DomainCurve(CurveType.CompressionRatio, gains[0].AssignedFrequencies.ToArray(), InputLevel.UserLevel, 1);
            switch (gains.Count)
            {
                case 2:
                    // With two curves, the first in the collection is taken as the softer one, so
                    // the collection order matters.
                    compressionRatio = this.CalculateCRBetweenTwoCurves(gains[0] as DomainCurve, gains[1] as DomainCurve);
                    break;
                case 3:
                    compressionRatio = this.CalculateCRBetweenThreeCurves(gains);
                    break;
            }

            if (eCurves == SatisfyCurves.Start)
            {
                this.SatisfyStartCR = compressionRatio;
            }
            else if (eCurves == SatisfyCurves.Current)
            {
                this.SatisfyCurrentCR = compressionRatio;
            }
            else
            {
                this.CompressionRatio = compressionRatio;
            }
        }

        /// <summary>
        /// Drops only the fitting-rule reference; other curves and the session stay in place.
        /// </summary>
        public void Dispose()
        {
            this._FittingRule = null;
        }

        /// <summary>
        /// For Current, replaces the satisfy gains only with a non-empty collection that differs
        /// from them. A call with Start is logged as an exception and does nothing. The default
        /// path reassigns Gains.
        /// </summary>
        public void ForceToReCalculateGains(SatisfyCurves eCurves = SatisfyCurves.EndNone, CurveCollection newCurrentGains = null)
        {
            try
            {
                if (eCurves == SatisfyCurves.Current)
                {
                    if (newCurrentGains != null &&
                        newCurrentGains.Equals(this.SatisfyCurrentGains) == false &&
                        newCurrentGains.Any())
                    {
                        this.SatisfyCurrentGains = newCurrentGains;
                    }
                    return;
                }
                else if (eCurves == SatisfyCurves.Start)
                {
                    CyveZoLogger.Instance.LogException(new Exception("ForceToRaCalculateGains called with Start option"));
                    return;
                }
                // Reassigns a clone through the Gains setter; SetGain reprocesses it only if it
                // finds the clone different from the stored gains.
                this.Gains = this.Gains.Clone() as CurveCollection;
            }
            catch (Exception ex)
            {                
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        public IActiveProduct GetActiveProduct()
        {
            return this._Product;
        }
        
        /// <summary>
        /// Formats ProgramIndex into the given format and drops one trailing colon. For example,
        /// "P{0}:" with index 2 gives "P2". A null or empty format gives an empty string.
        /// </summary>
        public string GetDisplayNameFromLocation(string format)
        {
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }
            string rt = string.Format(format, this.ProgramIndex);
            if (rt.EndsWith(":"))
            {
                rt = rt.Remove(rt.Length - 1);
            }

            return rt;
        }

        /// <summary>
        /// Gains first receives a copy of the current gains clamped between minimumGainLimit and 0,
        /// then the initial gains. Both assignments go through SetGain, so each one rewrites the
        /// saved gains and the compression ratio.
        /// </summary>
        public void InitializeCompGains(double minimumGainLimit)
        {
            if (this.InitialGains != null && this.InitialGains.Count > 0)
            {
                CurveCollection curveColl = this.InitialGains.Clone() as CurveCollection;
                if (curveColl.Count > 0)
                {
                    CurveCollection gColl = this.Gains.Clone() as CurveCollection;
                    foreach (DomainCurve tmpCurve in gColl)
                    {
                        tmpCurve.ApplyMaxLimit(0);
                        tmpCurve.ApplyMinLimit(minimumGainLimit);
                    }
                    this.Gains = gColl;
                    this.Gains = curveColl;
                }
            }
        }

        /// <summary>
        /// Builds _DisplayTargets from the fitting rule's targets for the current compression mode.
        /// Without a fitting rule the result is an empty collection.
        /// </summary>
        public void InitializeDisplayTargets(bool applyNALNL2Offsets = true)
        {
            CultureInfo currentCultureInfo = CultureInfo.CurrentCulture;

            // The work runs under the invariant culture, and the caller's culture is put back at
            // the end of the method.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            CurveCollection desiredCurveCollection = new CurveCollection();
            if (this._FittingRule != null)
            {
                Boolean applyEnvOffsetsToTarget = false;
                // True when the product store reports the Extended frequency set, or when there is
                // no product or store; in that case target points from 8000 Hz upwards are
                // dropped.
                bool hasBasicFrequencies = (this._Product?.ProductStore?.HasFrequencySet(FrequencySet.Extended) ?? true);

                Preference environmentTargetPref = _Session?.FindPreference("ApplyEnvOffsetsToTarget");
                if (environmentTargetPref != null)
                {
                    // Environment offsets are added to the targets only when the preference value
                    // is exactly "1".
                    applyEnvOffsetsToTarget = environmentTargetPref.Value == "1" ? true : false;
                }
                CurveCollection targetCurveCollection = this._FittingRule.GetTargets(this.CurrentCompressionMode);
                if (_Session?.CanApplyProductTargetOffsets == true)
                    CyveZoLogger.Instance.Log("InitializeDisplayTargets: REM index 8, target without offset:", Category.Debug);
                if (targetCurveCollection != null)
                {
                    foreach (DomainCurve curve in targetCurveCollection)
                    {
                        DomainCurve tempCurve = Utils.Clone(curve) as DomainCurve;
                        if (hasBasicFrequencies)
                        {
                            // Remove fitting rule frequencies from 8 kHz upwards
                            var frequenciesToRemove = tempCurve.CurvePoints.Where(p => p.Frequency >= 8000).ToList();
                            foreach (var value in frequenciesToRemove)
                            {
                                tempCurve.CurvePoints.Remove(value);
                            }
                        }
                        if (applyEnvOffsetsToTarget &&
                            this.EnvironmentOffset != null &&
                            this.EnvironmentOffset.Count > 0)
                        {
                            // The environment offset for the curve's input level is cloned, so
                            // ProcessEnvironmentOffset changes only the copy.
                            DomainCurve c = Utils.Clone(this.EnvironmentOffset.GetCurveByInputLevel(curve.SoundInputLevel)) as DomainCurve;
                            if (c != null)
                            {
                                this.ProcessEnvironmentOffset(c);
                                tempCurve.Add(c);
                            }
                        }
                        // Both TRV entries are rewritten with the same collections for every
                        // curve.
                        this.TRVProperties[TRV_CurveType.TargetsFromFittingRule] = targetCurveCollection;
                        this.TRVProperties[TRV_CurveType.AidedGainTargets] = this.FittingRule.AidedGainCurves;
                        // Values are rounded with ConvertToIntegers before the limits below are
                        // applied.
                        tempCurve.ConvertToIntegers();
                        desiredCurveCollection.Add(tempCurve);
                    }
                }
            }
            this._DisplayTargets = desiredCurveCollection;
            // Each target is floored at 0, and every later curve is capped at the one before it.
            // For example, soft 30 and medium 35 at 1 kHz leave medium at 30, so targets never
            // rise from one input level to the next.
            for (int i = 0; i < this._DisplayTargets.Count; i++)
            {
                this._DisplayTargets[i].ApplyMinLimit(0);
                if (i > 0)
                {
                    this._DisplayTargets[i].ApplyMaxLimit(this._DisplayTargets[i - 1]);
                }
            }
            CultureInfo.CurrentCulture = currentCultureInfo;
        }

        /// <summary>
        /// Sets MPO to a clone of _InitialMPO plus the environment's MPO-type offset curve, if
        /// there is one. It goes through the MPO setter, so SavedMPO is rewritten.
        /// </summary>
        public void InitializeMPO()
        {
            if (this._InitialMPO != null)
            {
                DomainCurve mpocurve = this._InitialMPO.Clone() as DomainCurve;
                if (this.EnvironmentOffset != null && this.EnvironmentOffset.Count > 0)
                {
                    DomainCurve offset = this.EnvironmentOffset.GetCurveByType(CurveType.MPO) as DomainCurve;
                    if (offset != null)
                    {
                        mpocurve.Add(offset);
                    }
                }
                this.MPO = mpocurve;
            }
        }

        /// <summary>
        /// Returns true if a gain clamping curve is available and, unless only its visibility
        /// is asked for, the MSG curve is shown and gain clamping is used.
        /// </summary>
        public bool IsGainClampingEnabled(bool clampingCurveVisibility = false)
        {
            var rt = false;
            if (clampingCurveVisibility)
            {
                if (this._Product != null && this.MSGClampingCurve != null)
                {
                    rt = true;
                }
            }
            else
            {
                if (this.ShowMSGCurve && this._Product != null && this.MSGClampingCurve != null && this._Session.UseGainClamping)
                {
                    rt = true;
                }
            }
            return rt;
        }

        /// <summary>
        /// With applyOffset false it returns a raw clone, which SetResponses uses. With true,
        /// coupler and speech-weighted offsets are added.
        /// </summary>
        public DomainCurve GetDisplayMSGClampingCurve(bool applyOffset = true)
        {
            var rt = Utils.Clone(this.MSGClampingCurve) as DomainCurve;
            if (applyOffset)
            {
                rt = this.ApplyOffsetsToMSGCurve(rt);
            }
            return rt;
        }

        /// <summary>
        /// Clone of MSGCurve with the offsets from ApplyOffsetsToMSGCurve; null when there is no
        /// MSG curve.
        /// </summary>
        private DomainCurve GetDisplayMSGCurve()
        {
            var rt = Utils.Clone(this.MSGCurve) as DomainCurve;
            rt = this.ApplyOffsetsToMSGCurve(rt);
            return rt;
        }


        /// <summary>
        /// Changes the curve passed in and returns it. The product's CouplerCorfig is added for any
        /// coupler other than insertion gain, and speech-weighted offsets are added for a speech
        /// stimulus.
        /// </summary>
        private DomainCurve ApplyOffsetsToMSGCurve(DomainCurve curve)
        {
            if (curve != null)
            {
                var product = this.GetActiveProduct();
                var coupler = product.CouplerCorfig;
                if (this._Session.CouplerType != CouplerTypes.InsertionGain && coupler != null)
                {
                    curve.Add(coupler);
                }
                if (this._Session.StimulusType == StimulusTypes.Speech)
                {
                    // Uses the soft curve saved by the last GetDisplayResponses run; before
                    // responses have been read, only the product's own MSG offsets apply.
                    var speechWeightedOffset = this._SpeechWeightedOffsetForResponses?.FirstOrDefault(o => o.SoundInputLevel == InputLevel.Soft) as DomainCurve;
                    if (speechWeightedOffset != null)
                    {
                        curve?.Add(speechWeightedOffset);
                    }
                    product.ApplySpeechWeightedOffsetsToMsg( ref curve );
                }
                // Rounded last, after all offsets.
                curve.ConvertToIntegers();
            }
            return curve;

        }

        /// <summary>
        /// True only for a 2CC coupler; insertion gain and any other coupler type give false.
        /// </summary>
        public bool ShouldApplyCouplerCorrections()
        {
            bool rt = false;
            switch (this._Session.CouplerType)
            {
                case CouplerTypes.InsertionGain:
                    {
                        rt = false;
                    }
                    break;
                case CouplerTypes._2CC:
                    {
                        rt = true;
                    }
                    break;
            }
            return rt;
        }

        /// <summary>
        /// Nothing happens without a product or its MaxMPOValues. The clone goes through the MPO
        /// setter, so SavedMPO follows.
        /// </summary>
        public void SetMPOToMax()
        {

            if (this._Product != null && this._Product.MaxMPOValues != null)
            {
                this.MPO = Utils.Clone(this._Product.MaxMPOValues) as DomainCurve;
            }
        }

        /// <summary>
        /// Keeps the raw TSG curve and derives the second curve from it. For example, 80 with a
        /// calibration value of 50 gives 80 - 50 - 12 = 18. A result below -10 is raised to -10.
        /// </summary>
        public void SetupTsgOutputCurve(DomainCurve tsgCurve)
        {
            if (tsgCurve != null)
            {
                this.TsgOutPutCurveInDBSPL = Utils.Clone(tsgCurve) as DomainCurve;
                var tempCurve = Utils.Clone(tsgCurve) as DomainCurve;

                if ( tempCurve != null )
                {
                    tempCurve.Subtract(FeedbackCalibrationDefaults.FeedbackCalculationCurve[FEEDBACK_CALC_INDEX]);
                    DomainCurve decTSG = new DomainCurve(CurveType.TsgCurve, tempCurve.AssignedFrequencies.ToArray(), InputLevel.UserLevel, TSG_DECREMENT);

                    tempCurve.Subtract(decTSG);

                    tempCurve.ApplyMinLimit(INTENSITY_MIN);

                    this.TsgOutputCurveInHL = tempCurve;
                }
            }
        }

        /// <summary>
        /// Stores the rule and, when it is not null, rebuilds display targets, then initial gains,
        /// then the initial MPO. The order matters: SetupInitialGain fills the third-party offset
        /// cache that SetupInitialMPO reads. A null rule is stored without any rebuild.
        /// </summary>
        public void UpdateTargetDependentProperties(IFittingRule rule, bool applyInitialGainsToGains = true, bool applyInitialMPOtoActualMPO = true)
        {
            this._FittingRule = rule;
            if (this._FittingRule != null)
            {
                this.IsTargetFittedToGain = applyInitialGainsToGains;
                this.InitializeDisplayTargets();
                this.SetupInitialGain(applyInitialGainsToGains);
                this.SetupInitialMPO(applyInitialMPOtoActualMPO);
            }
        }

        /// <summary>
        /// Takes over the environment id and a clone of its offsets; the offsets become null when
        /// the environment has none. With copyFeatures, the feature list is replaced by clones of
        /// the environment's features.
        /// </summary>
        public void InitializeProgramEnvironment(DomainEnvironment env, bool copyFeatures = false)
        {
            if (env != null)
            {
                this.EnvironmentId = env.EnvironmentID;
                this.EnvironmentOffset = null;

                if (env.EnvironmentOffsets != null && env.EnvironmentOffsets.Count > 0)
                {
                    this.EnvironmentOffset = Utils.Clone(env.EnvironmentOffsets) as CurveCollection;
                }
                if (copyFeatures)
                {
                    this.Features.Clear();
                    foreach (var feature in env.Features)
                    {
                        Feature newFeature = Utils.Clone(feature) as Feature;
                        this.Features.Add(newFeature);
                    }
                }
                else
                {
                    foreach (var feature in env.Features)
                    {
                        // Without copyFeatures, only features this program already has are
                        // updated; environment features with no match are ignored.
                        Feature targetFeature = this.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID);
                        if (targetFeature != null)
                        {
                            if (feature.DataType == FeatureDataType.XYLStringValue || feature.DataType == FeatureDataType.XYLNumericValue)
                            {
                                // For XYL-typed features the FeatureValues list is shared with the
                                // environment, not copied.
                                targetFeature.FeatureValues = feature.FeatureValues;
                            }
                            targetFeature.DefaultFeatureValue = feature.DefaultFeatureValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the values loaded from XML into curves: gains first, then MPO starting from the
        /// initial MPO, then the satisfy gains. It needs a session for the conversions.
        /// </summary>
        public void ProcessLoadedValuesFromHost()
        {
            this.InitializeGainsFromSavedGains();
            this.InitializeMPOFromSavedMPO();
            this.InitializeSatisfyInitialGainsFromSaved();
        }


        #endregion

        #region Protected methods
        /// <summary>
        /// Attaches the session, product and fitting rule together and sets Side from the product,
        /// so product must not be null.
        /// </summary>
        public void InitializeMembers(Interfaces.ISession session, IActiveProduct product, IFittingRule fittingRule)
        {
            this._Session = session;
            this._Product = product;
            this._FittingRule = fittingRule;
            this.Side = product.EarSide;
        }

        /// <summary>
        /// Builds initial gains from the rule's targets for the current compression mode. It does
        /// nothing without a product. If the result is empty, InitialGains and Gains keep their old
        /// values.
        /// </summary>
        public void SetupInitialGain(bool applytoGains = true, bool applyNALNL2Offsets = true)
        {
            if (this._Product == null)
            {
                return;
            }

            this.TRVProperties.Clear(TRV_CurveType.InitialGains);

            CurveCollection collection = new CurveCollection();
            CurveCollection targets = null;
            if (this._FittingRule != null)
            {
                // The defeatured-bandwidth step removes points from the collection the rule
                // returned, not from a copy.
                targets = this._FittingRule.GetTargets(CurrentCompressionMode);
                if (IsDeviceWithDefeaturedExtendedBandwidth())
                {
                    // In the special case of devices that have defeatured the
                    // extended bandwidth, we should not set up gains
                    // for frequencies from 8000 Hz upwards.
                    ProcessDefeaturedExtendedBandwidthCurve(targets);
                }

                if (_Session?.CanApplyProductTargetOffsets == true)
                    CyveZoLogger.Instance.Log("SetupInitialGain: REM index 8, target without offset:", Category.Debug);

            }
            collection = this.CreateInitialGainsFromTargets(targets);
            if (collection.Count > 0)
            {
                this.InitialGains = collection;
                this.TRVProperties[TRV_CurveType.InitialGains] = collection;
                if (applytoGains)
                {
                    // Gains receives a clone, so later edits to Gains do not reach InitialGains.
                    this.Gains = Utils.Clone(collection) as CurveCollection;
                }
            }
        }

        /// <summary>
        /// Removes points at 8000 Hz and above from each curve in place; null curves are skipped.
        /// </summary>
        private void ProcessDefeaturedExtendedBandwidthCurve(CurveCollection curveCollection)
        {
            if (curveCollection == null)
            {
                return;
            }

            foreach (var curve in curveCollection)
            {
                var pointsToRemove = curve?.CurvePoints.Where(p => p.Frequency >= 8000).ToList();
                pointsToRemove?.ForEach(p => curve.CurvePoints.Remove(p));
            }
        }

        /// <summary>
        /// False when there is no active product or product store for this side.
        /// </summary>
        private bool IsDeviceWithDefeaturedExtendedBandwidth()
        {
            return _Session.GetActiveProduct(Side)?.ProductStore?.IsExtendedBandwidthDefeatured == true;
        }

        /// <summary>
        /// Turns targets into gain curves. Third-party Corfig and speech-conversion offsets are
        /// removed, then for each curve environment and product target offsets are added, values
        /// are rounded and limited, and finally the compression-ratio limits run. Each step is
        /// recorded in TRVProperties.
        /// </summary>
        public CurveCollection CreateInitialGainsFromTargets(CurveCollection targetcurves, bool changingCompressionMode = false)
        {
            // Product target offsets are added only when the session allows them and the rule is
            // NAL_NL2 or NAL_NL3.
            bool applyTargetOffsetsForNal = this._Session.CanApplyProductTargetOffsets &&
                                               (this.FittingRule is NAL_NL2 || this.FittingRule is NAL_NL3);

            CurveCollection collection = new CurveCollection();

            if (targetcurves != null)
            {
                this.TRVProperties.Clear(TRV_CurveType.Add3rdPartyCorfigOffsets);
                this.TRVProperties.Clear(TRV_CurveType.ThirdPartyCorfigOffsets);
                this.TRVProperties.Clear(TRV_CurveType.AddSpeechConversionOffsets);
                this.TRVProperties.Clear(TRV_CurveType.SpeechConversionOffsets);
                this.TRVProperties.Clear(TRV_CurveType.AddEnvironmentOffsets);
                this.TRVProperties.Clear(TRV_CurveType.EnvironmentOffsets);
                this.TRVProperties.Clear(TRV_CurveType.AddProductTargetOffsets);
                this.TRVProperties.Clear(TRV_CurveType.ConvertToIntegers);
                this.TRVProperties.Clear(TRV_CurveType.CheckAllValuesMinValue);
                this.TRVProperties.Clear(TRV_CurveType.CheckAllValuesMPO);
                this.TRVProperties.Clear(TRV_CurveType.ApplyMaxGainLimitsInitialGains);
                this.TRVProperties.Clear(TRV_CurveType.EnforceCompressionRatioMaximums);
                if (ShouldApply3rdPartyCorfigOffset())
                {
                    // Forces the third-party offsets to be recalculated and subtracts them. The
                    // cache filled here is what the display getters and SetupInitialMPO add back
                    // later.
                    CurveCollection thirdPartyOffset = this.Apply3rdPartyCorfigOffset(ref targetcurves, false, true);
                    this.TRVProperties[TRV_CurveType.Add3rdPartyCorfigOffsets] = targetcurves;
                    this.TRVProperties[TRV_CurveType.ThirdPartyCorfigOffsets] = thirdPartyOffset;
                }

                if (ShouldApplySpeechConversionOffset())
                {
                    // Under DSLv5, the rule converts the targets from speech to pure tone through
                    // the ref parameter; the returned offsets are kept for display.
                    CurveCollection speechConversionOffset = this.ApplySpeechConversionOffset(ref targetcurves, false);
                    this.TRVProperties[TRV_CurveType.AddSpeechConversionOffsets] = targetcurves;
                    this.TRVProperties[TRV_CurveType.SpeechConversionOffsets] = speechConversionOffset;
                }

                foreach (DomainCurve tCurve in targetcurves)
                {
                    DomainCurve newCurve = Utils.Clone(tCurve) as DomainCurve;
                    newCurve.CurveType = CurveType.Gain;
                    // environment offset
                    DomainCurve environmentOffset = null;
                    // A missing environment curve for this level records a zero offset curve in
                    // TRV, so the TRV entries stay aligned with the gain curves.
                    if (this.EnvironmentOffset != null && this.EnvironmentOffset.Count > 0)
                    {
                        environmentOffset = Utils.Clone(this.EnvironmentOffset.GetCurveByInputLevel(newCurve.SoundInputLevel)) as DomainCurve;
                        if (environmentOffset != null)
                        {
                            this.ProcessEnvironmentOffset(environmentOffset);
                            newCurve.Add(environmentOffset);
                            this.TRVProperties.AddCurve(TRV_CurveType.EnvironmentOffsets, environmentOffset);
                        }
                        else
                        {
                            this.TRVProperties.AddCurve(TRV_CurveType.EnvironmentOffsets, new DomainCurve(CurveType.FittingMethodOffset, newCurve.AssignedFrequencies.ToArray(),
                                                                                            newCurve.SoundInputLevel, 0));
                        }

                    }
                    this.TRVProperties.AddCurve(TRV_CurveType.AddEnvironmentOffsets, newCurve);

                    if (applyTargetOffsetsForNal)
                    {
                        ApplyTargetOffsets(newCurve);
                    }
                    this.TRVProperties.AddCurve(TRV_CurveType.AddProductTargetOffsets, newCurve);

                    newCurve.ConvertToIntegers();
                    this.TRVProperties.AddCurve(TRV_CurveType.ConvertToIntegers, newCurve);

                    // Floors the curve at the product's MinimumGainLimit, or 0 without a product.
                    ApplyMinimumGainLimit(newCurve);
                    this.TRVProperties.AddCurve(TRV_CurveType.CheckAllValuesMinValue, newCurve);

                    // Each curve is capped by the previous one. For example, soft 25 and medium 28
                    // leave medium at 25.
                    if (collection.Count > 0)
                    {
                        newCurve.ApplyMaxLimit(collection.Last());
                        this.TRVProperties.AddCurve(TRV_CurveType.CheckAllValuesMPO, newCurve);
                    }
                    else
                    {
                        this.TRVProperties.AddCurve(TRV_CurveType.CheckAllValuesMPO, newCurve);
                    }
                    // Then the product's MaximumGains curve for the same input level caps the
                    // values.
                    DomainCurve curveByInputLevel = this._Product.MaximumGains.GetCurveByInputLevel(tCurve.SoundInputLevel) as DomainCurve;
                    if (curveByInputLevel != null)
                    {
                        newCurve.ApplyMaxLimit(curveByInputLevel);
                    }
                    this.TRVProperties.AddCurve(TRV_CurveType.ApplyMaxGainLimitsInitialGains, newCurve);

                    collection.Add(newCurve);
                }
            }

            if (collection.Count > 0)
            {
                // In Linear mode, the middle curve is copied to the low and high levels, unless
                // the caller is switching compression mode.
                if (!changingCompressionMode && CurrentCompressionMode == CurveCompressionMode.Linear)
                {
                    // Unlimited setting should have gains as a trapeze.
                    collection.CopyCurvesFromMidToLowAndHigh();
                }
                // MakeGainsWithinCR then narrows the spread between levels according to the
                // session's curve configuration.
                MakeGainsWithinCR(ref collection);
                this.TRVProperties[TRV_CurveType.EnforceCompressionRatioMaximums] = collection;
            }

            return collection;
        }

        /// <summary>
        /// Refreshes the cached baseline from the current Gains and MPO, so later gain-change
        /// checks measure from this point. It needs a session with a FittingRuleManager.
        /// </summary>
        public void SetCacheValues()
        {
            _CachedSavedGains = CurveConversionHelpers.ConvertToSoundInputLevelCurves(this.Gains, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
            _CachedSavedMPO = CurveConversionHelpers.ConvertToSoundInputLevelCurve(this.MPO, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
        }

        public override string ToString()
        {
            // Falls back to the type name when DisplayName is null.
            return this.DisplayName ?? base.ToString();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds each Gain offset to the cloned gain curve with the same input level; offsets with
        /// no matching level are dropped. The result goes through the Gains setter.
        /// </summary>
        private void ApplyGainsOffsets(CurveCollection offsets, bool bReset)
        {
            CurveCollection sourceGains = bReset ? this.InitialGains.Clone() as CurveCollection : this.Gains.Clone() as CurveCollection;
            CurveCollection newGains = new CurveCollection();
            foreach (DomainCurve curve in sourceGains)
            {
                newGains.Add(curve.Clone() as DomainCurve);
            }

            foreach (DomainCurve offset in offsets.Where(c => c.CurveType == CurveType.Gain))
            {
                if (newGains.GetCurveByType(CurveType.Gain, offset.SoundInputLevel) != null)
                {
                    DomainCurve gainCurve = newGains.GetCurveByType(CurveType.Gain, offset.SoundInputLevel) as DomainCurve;
                    gainCurve.Add(offset);
                }
            }
            this.Gains = newGains;
        }

        /// <summary>
        /// Ratio of input range to output range at each frequency. The input range is the
        /// difference of the integer values of the two levels' InputLevelDecibels. For example,
        /// with values 50 and 80 and gains 20 and 10, the output range is 10 - 20 + 30 = 20, so the
        /// ratio is 30 / 20 = 1.5.
        /// </summary>
        private DomainCurve CalculateCRBetweenTwoCurves(DomainCurve softerInputLevel, DomainCurve louderInputLevel)
        {
            DomainCurve rt = new DomainCurve(CurveType.CompressionRatio, softerInputLevel.AssignedFrequencies.ToArray(), InputLevel.UserLevel, 1);
            InputLevelDecibels softerDecibels = CurveConversionHelpers.GetInputLevelDecibels(softerInputLevel.SoundInputLevel, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
            InputLevelDecibels louderDecibels = CurveConversionHelpers.GetInputLevelDecibels(louderInputLevel.SoundInputLevel, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
            double inputDifference = (double)(int)louderDecibels - (double)(int)softerDecibels;
            for (int i = 0; i < rt.AssignedFrequencies.Count; i++)
            {
                short frequency = rt.AssignedFrequencies[i];
                double outputDifference = louderInputLevel[frequency] - softerInputLevel[frequency] + inputDifference;
                // An output range below 1 is raised to 1, so a flat or falling output cannot
                // divide by zero or give a negative ratio. The ratio then equals the input range.
                if (outputDifference < 1)
                {
                    outputDifference = 1;
                }
                rt[frequency] = inputDifference / outputDifference;
            }
            return rt;
        }

        /// <summary>
        /// Averages two ratios from CalculateCRBetweenTwoCurves, softCurve to moderateCurve and
        /// moderateCurve to loudCurve, using the curves as they are looked up below. For example,
        /// 1.5 and 2 give 1.75.
        /// </summary>
        private DomainCurve CalculateCRBetweenThreeCurves(CurveCollection threeCurveCollection)
        {
            DomainCurve softCurve = threeCurveCollection.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            DomainCurve moderateCurve = threeCurveCollection.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
            DomainCurve loudCurve = threeCurveCollection.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
            DomainCurve rt = this.CalculateCRBetweenTwoCurves(softCurve, moderateCurve);
            DomainCurve upperRatio = this.CalculateCRBetweenTwoCurves(moderateCurve, loudCurve);
            for (int i = 0; i < rt.AssignedFrequencies.Count; i++)
            {
                short frequency = rt.AssignedFrequencies[i];
                rt[frequency] = (upperRatio[frequency] + rt[frequency]) / 2;
            }
            return rt;
        }

        /// <summary>
        /// Adds the third-party Corfig offsets to curves, or subtracts them, and returns the
        /// offsets used. When the rule says not to apply them, it returns an empty collection and
        /// leaves curves unchanged.
        /// </summary>
        private CurveCollection Apply3rdPartyCorfigOffset(ref CurveCollection curves, bool addOffset, bool forceRecalculation = false)
        {
            CurveCollection rt = new CurveCollection();
            
            if (ShouldApply3rdPartyCorfigOffset())
            {
                if (forceRecalculation)
                {
                    // Forcing recalculation drops the cache, so the offsets are rebuilt from the
                    // current product's TwoccCouplerCorfig.
                    this._ThirdPartyCorfigOffsets = null;
                }

                if (this._ThirdPartyCorfigOffsets == null)
                {
                    this._ThirdPartyCorfigOffsets = this.Calculate3rdPartyCORFIGOffset();
                }

                if (addOffset)
                {
                    curves = curves?.AddCollection(this._ThirdPartyCorfigOffsets);
                }
                else
                {
                    curves = curves?.SubtractCollection(this._ThirdPartyCorfigOffsets);
                }
                rt = this._ThirdPartyCorfigOffsets;
            }

            return rt;
        }

        /// <summary>
        /// Adds or subtracts only the soft curve of the cached offsets. It never fills the cache,
        /// so before CreateInitialGainsFromTargets has run it does nothing and returns null.
        /// </summary>
        private DomainCurve Apply3rdPartyCorfigOffset(DomainCurve curve, bool addOffset)
        {
            DomainCurve rt = new DomainCurve();

            if (ShouldApply3rdPartyCorfigOffset())
            {
                if (curve != null)
                {
                    rt = this._ThirdPartyCorfigOffsets?.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Soft) as DomainCurve;
                    if (rt != null)
                    {
                        if (addOffset)
                        {
                            curve.Add(rt);
                        }
                        else
                        {
                            curve.Subtract(rt);
                        }
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// Like the single-curve form, but it uses a clone of the soft offset at UserLevel with
        /// every value halved. For example, an offset of 8 at 2 kHz moves the MPO by 4.
        /// </summary>
        private DomainCurve Apply3rdPartyCorfigOffsetMPO(DomainCurve curve, bool addOffset)
        {
            DomainCurve rt = new DomainCurve();

            if (ShouldApply3rdPartyCorfigOffset())
            {
                if (curve != null)
                {
                    rt = this._ThirdPartyCorfigOffsets?.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Soft) as DomainCurve;
                    if (rt != null)
                    {
                        rt = rt.Clone() as DomainCurve;
                        rt.SoundInputLevel = InputLevel.UserLevel;
                        foreach (DomainPoint point in rt.CurvePoints)
                        {
                            point.Intensity /= 2;
                        }
                        if (addOffset)
                        {
                            curve.Add(rt);
                        }
                        else
                        {
                            curve.Subtract(rt);
                        }
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// True only when a fitting rule is set and it asks for the third-party offset.
        /// </summary>
        private bool ShouldApply3rdPartyCorfigOffset()
        {
            return this.FittingRule?.ShouldApply3rdPartyCORFIGOffset() == true;
        }

        /// <summary>
        /// Asks the rule to turn the active product's TwoccCouplerCorfig into offsets per input
        /// level; the product may be missing, in which case a null Corfig is passed.
        /// </summary>
        private CurveCollection Calculate3rdPartyCORFIGOffset()
        {
            var activeProduct = this._Session.GetActiveProduct(this.Side);
            var offset = activeProduct?.TwoccCouplerCorfig;
            return this.FittingRule.Calculate3rdPartyCORFIGOffset(offset);
        }

        /// <summary>
        /// The add path reuses _SpeechConversionOffsets; the subtract path recalculates them and
        /// converts curves through the rule. Both apply only under DSLv5 and otherwise return an
        /// empty collection.
        /// </summary>
        private CurveCollection ApplySpeechConversionOffset(ref CurveCollection curves, bool addOffset)
        {
            CurveCollection rt = new CurveCollection();

            if (ShouldApplySpeechConversionOffset())
            {
                if (addOffset)
                {
                    curves = curves.AddCollection(this._SpeechConversionOffsets);
                }
                else
                {
                    this._SpeechConversionOffsets = this.ConvertFromSpeechToPureToneCurve(ref curves);
                }

                rt = this._SpeechConversionOffsets;
            }

            return rt;
        }

        /// <summary>
        /// Adds or subtracts the soft curve of the speech-conversion offsets. It returns null when
        /// those offsets were never calculated, and an empty curve when DSLv5 is not in use.
        /// </summary>
        private DomainCurve ApplySpeechConversionOffset(DomainCurve curve, bool addOffset)
        {
            DomainCurve rt = new DomainCurve();

            if (ShouldApplySpeechConversionOffset())
            {
                if (curve != null)
                {
                    rt = this._SpeechConversionOffsets?.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Soft) as DomainCurve;
                    if (rt != null)
                    {
                        if (addOffset)
                        {
                            curve.Add(rt);
                        }
                        else
                        {
                            curve.Subtract(rt);
                        }
                    }
                }
            }

            return rt;
        }

        /// <summary>
        /// True only when the fitting rule is DSLv5.
        /// </summary>
        private bool ShouldApplySpeechConversionOffset()
        {
            bool rt = false;
            if (this.FittingRule is DSLv5)
            {
                rt = true;
            }
            return rt;
        }

        /// <summary>
        /// Passes the default power-band configuration to the rule, which rewrites curves through
        /// the ref parameter and returns the offsets it applied.
        /// </summary>
        private CurveCollection ConvertFromSpeechToPureToneCurve(ref CurveCollection curves)
        {
            CurveCollection rt = new CurveCollection();

            if (this._FittingRule != null && ShouldApplySpeechConversionOffset())
            {
                rt = this._FittingRule.ConvertSpeechAndPureTone(ref curves,_Session.FittingRuleManager.DefaultPowerBandConfiguration, 1);
            }

            return rt;
        }

        /// <summary>
        /// Returns display responses minus gains, each curve labelled FittingMethodOffset.
        /// </summary>
        private CurveCollection CalculateDisplayResponsesToGainsOffsets(CurveCollection displayResponse, CurveCollection gains)
        {
            CurveCollection rt = displayResponse.SubtractCollection(gains);
            if (rt != null)
            {
                foreach (IDomainCurve curve in rt)
                {
                    curve.CurveType = CurveType.FittingMethodOffset;
                }
            }

            return rt;
        }

        /// <summary>
        /// Changes the offset in place. Callers pass clones, so EnvironmentOffset itself keeps the
        /// original values.
        /// </summary>
        private void ProcessEnvironmentOffset(DomainCurve offset)
        {
            if (offset == null)
            {
                return;
            }
            if (this.EnvironmentId == DEMO_ENVIRONMENT_ID && offset.SoundInputLevel == InputLevel.Soft)
            {
                // For the demo environment, there is issue with the offset imported from environment offset table
                offset[3000] = 0;
            }
        }

        /// <summary>
        /// Narrows the gain spread between input-level curves to the limit for the session's curve
        /// configuration; an unknown configuration changes nothing.
        /// </summary>
        private void MakeGainsWithinCR(ref CurveCollection curves)
        {
            if (curves != null && curves.Any())
            {
                DomainCurve firstCurve = null;
                DomainCurve secondCurve = null;
                DomainCurve thirdCurve = null;
                Double maxDifference = 0;
                switch (GetCurveConfiguration(curves))
                {
                    case PowerBands.TwoPowerBands_5080:
                        {
                            firstCurve = curves.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                            thirdCurve = curves.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                            maxDifference = POWERBAND_5080_INPUTLEVELS_GAIN_DIFF;
                            secondCurve = null;
                        }
                        break;
                    case PowerBands.ThreePowerBands_506580:
                        {
                            firstCurve = curves.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                            secondCurve = curves.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                            thirdCurve = curves.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                            maxDifference = POWERBAND_506580_INPUTLEVELS_GAIN_DIFF;
                        }
                        break;
                    case PowerBands.ThreePowerBands_507090:
                        {
                            firstCurve = curves.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                            secondCurve = curves.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                            thirdCurve = curves.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                            maxDifference = POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;
                        }
                        break;
                    default:
                        {
                            firstCurve = null;
                            thirdCurve = null;
                            secondCurve = null;
                            maxDifference = 0;
                        }
                        break;
                }

                // The curves are changed in place, so the collection passed by ref keeps the same
                // objects.
                if (firstCurve != null && thirdCurve != null && maxDifference != 0)
                {
                    double firstGain = 0;
                    double thirdGain = 0;
                    double secondGain = 0;
                    double difference = 0;
                    foreach (var point in thirdCurve.CurvePoints)
                    {
                        // firstGain holds the thirdCurve value and thirdGain the firstCurve value
                        // at this frequency.
                        firstGain = thirdCurve[point.Frequency];
                        thirdGain = firstCurve[point.Frequency];
                        if (secondCurve != null)
                        {
                            secondGain = secondCurve[point.Frequency];
                            // For three curves: if the curve in thirdGain exceeds the medium curve
                            // by more than the limit, firstCurve is lowered by the excess. For
                            // example, with a limit of 10, 30 against 15 becomes 25.
                            difference = thirdGain - secondGain;
                            if (difference > maxDifference)
                            {
                                var updateIntensityforFirstCurve = firstCurve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                                if (updateIntensityforFirstCurve != null)
                                {
                                    thirdGain = updateIntensityforFirstCurve.Intensity - (difference - maxDifference);
                                    updateIntensityforFirstCurve.Intensity = thirdGain;
                                }
                            }
                            // Then, if the medium curve exceeds the curve in firstGain by more
                            // than the limit, thirdCurve is raised by the excess, using the medium
                            // value from before any change. For example, 15 against 2 raises 2 to
                            // 5.
                            difference = secondGain - firstGain;
                            if (difference > maxDifference)
                            {
                                var updateIntensityforThirdCurve = thirdCurve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                                if (updateIntensityforThirdCurve != null)
                                {
                                    updateIntensityforThirdCurve.Intensity += difference - maxDifference;
                                }
                            }
                        }
                        else
                        {
                            // For two curves, with a limit of 20, firstCurve 35 against thirdCurve
                            // 10 gives a difference of 25, so thirdCurve rises by 5 to 15.
                            difference = thirdGain - firstGain;
                            if (difference > maxDifference)
                            {
                                var updateIntensityforThirdCurve = thirdCurve.CurvePoints.FirstOrDefault(p => p.Frequency == point.Frequency);
                                if (updateIntensityforThirdCurve != null)
                                {
                                    updateIntensityforThirdCurve.Intensity += difference - maxDifference;
                                }
                            }
                        }
                    }
                }
            }
        }

        private PowerBands GetCurveConfiguration(CurveCollection curves)
        {
            // Ignores the argument and casts the session's configured curve configuration.
            return (PowerBands)this._Session.ConfigMan.CurveConfiguration;
        }

        /// <summary>
        /// Takes the rule's MPO, subtracts half of the soft third-party offset, and stores the
        /// result as _InitialMPO. It copies it to MPO only when asked. An empty or missing rule MPO
        /// leaves both unchanged.
        /// </summary>
        private void SetupInitialMPO(bool initializeTargetMPOToActualMPO)
        {
            this.TRVProperties.Clear(TRV_CurveType.MPOFromFittingRule);
            this.TRVProperties.Clear(TRV_CurveType.Add3rdPartyCorfigMPOOffsets);
            this.TRVProperties.Clear(TRV_CurveType.ThirdPartyCorfigMPOOffsets);
            this.TRVProperties.Clear(TRV_CurveType.InitialMPO);

            var offsetCurve = this._FittingRule?.MPO?.Clone() as DomainCurve;
            if (offsetCurve != null && offsetCurve.AssignedFrequencies.Count > 0)
            {
                this.TRVProperties.AddCurve(TRV_CurveType.MPOFromFittingRule, offsetCurve);
                DomainCurve thirdPartyoffset = this.Apply3rdPartyCorfigOffsetMPO(offsetCurve, false);
                this.TRVProperties.AddCurve(TRV_CurveType.Add3rdPartyCorfigMPOOffsets, offsetCurve);
                this.TRVProperties.AddCurve(TRV_CurveType.ThirdPartyCorfigMPOOffsets, thirdPartyoffset);
                this._InitialMPO = Utils.Clone(offsetCurve) as DomainCurve;
                this.TRVProperties.AddCurve(TRV_CurveType.InitialMPO, this._InitialMPO);
                if (initializeTargetMPOToActualMPO)
                {
                    this.MPO = Utils.Clone(offsetCurve) as DomainCurve;
                }
            }
        }

        /// <summary>
        /// Replaces a gain set when the stored one is null or the new one differs. Only Gain-type
        /// curves are kept, each is clamped, rounded and floored, the matching saved list is
        /// rewritten and the compression ratio is recomputed. Returns true when the set was
        /// replaced.
        /// </summary>
        private bool SetGain(ref CurveCollection gain, CurveCollection newGain, SatisfyCurves eCurves)
        {
            bool rt = false;
            if (gain == null || (newGain != null && gain.Equals(newGain) == false))
            {
                CurveCollection newCollection = new CurveCollection();
                var curves = from dc in newGain
                             where dc.CurveType == CurveType.Gain
                             select dc;
                foreach (DomainCurve curve in curves)
                {
                    DomainCurve newCurve = Utils.Clone (curve) as DomainCurve;
                    // With gain clamping enabled, MSGClampingCurve caps every new curve before
                    // rounding.
                    if (this.IsGainClampingEnabled())
                    {
                        newCurve.ApplyMaxLimit(this.MSGClampingCurve);
                    }
                    newCurve.ConvertToIntegers();
                    ApplyMinimumGainLimit(newCurve);
                    newCollection.Add(newCurve);
                }
                gain = newCollection;

                if (this._Session != null && this._Session.FittingRuleManager != null)
                {
                    // The saved lists are rewritten only for a non-empty result. EndNone writes
                    // SavedGains, Start writes SavedSatisfyGains, and Current writes neither.
                    if (newCollection.Any() && eCurves != SatisfyCurves.Current)
                    {
                        if (eCurves == SatisfyCurves.EndNone)
                        {
                            // Writes the backing field, so _CachedSavedGains keeps its earlier
                            // baseline.
                            this._SavedGains = CurveConversionHelpers.ConvertToSoundInputLevelCurves(gain, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
                        }
                        else
                        {
                            this._SavedSatisfyGains = CurveConversionHelpers.ConvertToSoundInputLevelCurves(gain, _Session.FittingRuleManager.DefaultPowerBandConfiguration);
                        }
                    }
                }
                // The ratio is recomputed even when there is no session to save through;
                // CalculateCR itself then returns without storing anything.
                this.CalculateCR(eCurves);
                rt = true;
            }
            return rt;
        }

        /// <summary>
        /// Removes the 125 Hz and 7 kHz points from the curve, and the 8 kHz point
        /// when the instrument uses the basic frequency set.
        /// </summary>
        private void RemoveExcessFrequenciesFromCurve(ref DomainCurve curve)
        {
            // True when the product store reports the Extended frequency set or there is no store;
            // in that case the 8 kHz point is removed too.
            var hasBasicFrequencies = (this._Product?.ProductStore?.HasFrequencySet(FrequencySet.Extended) ?? true);
            if (curve != null)
            {
                // Points are collected into a list first, so removing them does not change the
                // sequence being read.
                var excessFreqs = curve.CurvePoints.ToList().Where(p => p.Frequency == 125 ||
                                                     p.Frequency == 7000 ||
                                                     (p.Frequency == 8000 && hasBasicFrequencies)).ToList();
                if (excessFreqs != null)
                {
                    foreach (var point in excessFreqs)
                    {
                        curve.CurvePoints.Remove(point);
                    }
                }
            }
        }

        /// <summary>
        /// Turns stored responses into display values on a clone. Coupler correction and
        /// speech-weighted noise offsets are applied, third-party and speech-conversion offsets are
        /// added back, NAL product target offsets are removed, and vent offsets and gain limits are
        /// applied per curve.
        /// </summary>
        private CurveCollection GetDisplayResponses(CurveCollection curves)
        {
            CurveCollection rt = curves?.Clone() as CurveCollection;
            if (rt != null && this._Session != null)
            {
                this.TRVProperties.Clear(TRV_CurveType.Remove3rdPartyCorfigOffsets);
                this.TRVProperties.Clear(TRV_CurveType.ThirdPartyCorfigOffsets);
                this.TRVProperties.Clear(TRV_CurveType.RemoveSpeechConversionOffsets);
                this.TRVProperties.Clear(TRV_CurveType.SpeechConversionOffsets);
                this.TRVProperties[TRV_CurveType.ResponsesDomain] = curves;
                CurveCollection couplerOffset = this._Session.ApplyCouplerCorrection(this.Side, ref rt);
                this.TRVProperties[TRV_CurveType.ApplyCouplerOffsets] = rt;
                this.TRVProperties[TRV_CurveType.CouplerOffsets] = couplerOffset;
                CurveCollection speechWeightedMosieOffset = this._Session.ApplySpeechWeightedNoiseOffsets(this.Side, ref rt);
                this.TRVProperties[TRV_CurveType.ApplySpeechWeightedNoiseOffsets] = rt;
                this.TRVProperties[TRV_CurveType.SpeechWeightedNoiseOffsets] = speechWeightedMosieOffset;
                this.TRVProperties[TRV_CurveType.SpeechWeightedNoiseOffsetsOutput] = this.GetSpeechWeightedNoiseOffsetsOutput();
                // Kept for ConvertToOutputCurve and ApplyOffsetsToMSGCurve, which read it on later
                // calls.
                this._SpeechWeightedOffsetForResponses = speechWeightedMosieOffset.Clone() as CurveCollection;
                if (ShouldApply3rdPartyCorfigOffset())
                {
                    CurveCollection thirdPartyOffset = this.Apply3rdPartyCorfigOffset(ref rt, true);
                    this.TRVProperties[TRV_CurveType.Remove3rdPartyCorfigOffsets] = rt;
                    this.TRVProperties[TRV_CurveType.ThirdPartyCorfigOffsets] = thirdPartyOffset;
                }

                if (ShouldApplySpeechConversionOffset())
                {
                    CurveCollection speechOffset = this.ApplySpeechConversionOffset(ref rt, true);
                    this.TRVProperties[TRV_CurveType.RemoveSpeechConversionOffsets] = rt;
                    this.TRVProperties[TRV_CurveType.SpeechConversionOffsets] = speechOffset;
                }
                // Subtracts the product target offsets that CreateInitialGainsFromTargets added.
                // This happens only for NAL rules, with a non-speech stimulus and when the session
                // allows target offsets.
                this.ApplyTargetOffsetsForNAL2(ref rt);
                this.TRVProperties[TRV_CurveType.ApplyProductTargetOffsets] = rt;
                this.TRVProperties.Clear(TRV_CurveType.ApplyVentCorrections);
                this.TRVProperties.Clear(TRV_CurveType.VentCorrectionsOffsets);
                this.TRVProperties.Clear(TRV_CurveType.ApplyMaxGainLimits);
                this.TRVProperties.Clear(TRV_CurveType.ConvertToIntegersDisplayResponses);
                this.TRVProperties.Clear(TRV_CurveType.ApplyMinLimitInsertionGainDisplayResponses);
                this.TRVProperties.Clear(TRV_CurveType.MakeCurvesAsCurveLinearReponses);
                foreach (DomainCurve point in rt)
                {
                    if (this._Product != null)
                    {
                        // Vent offsets are added, and wherever the vent offset is negative the
                        // result is floored at 0. For example, 3 plus -5 becomes 0 instead of -2.
                        if (this._Session.DisplayVentOffsets && this._Product.VentOffsets != null)
                        {
                            point.Add(this._Product.VentOffsets);
                            foreach (short frequency in point.AssignedFrequencies)
                            {
                                double offset = this._Product.VentOffsets[frequency];
                                if (offset < 0)
                                {
                                    point[frequency] = Math.Max(0, point[frequency]);
                                }
                            }
                            this.TRVProperties.AddCurve(TRV_CurveType.ApplyVentCorrections, point);
                            this.TRVProperties.AddCurve(TRV_CurveType.VentCorrectionsOffsets, this._Product.VentOffsets);
                        }
                        // The DisplayMaximumGains getter is called again for the limit, so it is
                        // recomputed for every curve.
                        if (this.DisplayMaximumGains != null)
                        {
                            // With gain clamping on, the display clamping curve is the limit;
                            // otherwise the display maximum gain for the same input level is used.
                            DomainCurve mpoMaximumGain = this.IsGainClampingEnabled() ? this.DisplayMSGClampingCurve : this.DisplayMaximumGains.GetCurveByInputLevel(point.SoundInputLevel) as DomainCurve;
                            if (mpoMaximumGain != null)
                            {
                                DomainCurve maxGainCurve = new DomainCurve(
                                    CurveType.DisplayResponses,
                                    point.AssignedFrequencies.ToArray(),
                                    InputLevel.UserLevel, double.NaN);
                                maxGainCurve.CopyValues(mpoMaximumGain);
                                maxGainCurve.Prepare();
                                point.ApplyMaxLimit(maxGainCurve);
                                // A parsable product MaxGainValue caps every frequency after the
                                // curve limit.
                                this.ApplyMaxGainLimit(point);
                                this.TRVProperties.AddCurve(TRV_CurveType.ApplyMaxGainLimits, point);
                                point.ConvertToIntegers();
                                this.TRVProperties.AddCurve(TRV_CurveType.ConvertToIntegersDisplayResponses, point);
                            }
                        }
                    }


                    // Only insertion-gain display is floored at the product's minimum gain.
                    if (this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        this.ApplyMinimumGainLimit(point);
                        this.TRVProperties.AddCurve(TRV_CurveType.ApplyMinLimitInsertionGainDisplayResponses, point);
                    }

                    // Comparing equal to 0 and assigning 0.0 turns a negative zero into a positive
                    // zero, so no value reads as -0.
                    point.CurvePoints.ToList().ForEach(p =>
                    {
                        if (p.Intensity == 0)
                        {
                            p.Intensity = 0.0;
                        }
                    }
                    );
                }
            }

            // Runs even when no session was present, capping each curve at the one before it.
            rt = MakeCurvesAsCurveLinear(rt);
            // Offsets are measured against the current Gains, after all display corrections.
            CalculatedDisplayResponsesToGainsOffsets = CalculateDisplayResponsesToGainsOffsets(rt, this.Gains);
            return rt;
        }

        /// <summary>
        /// Speech-weighted output offsets for the product's algo package; null when the session has
        /// none or the package is not listed.
        /// </summary>
        private CurveCollection GetSpeechWeightedNoiseOffsetsOutput()
        {
            CurveCollection collection = null;
            if (this._Session.SpeechWeightedOutputOffsets != null)
            {
                IProduct store = _Session.GetActiveProduct(Side)?.ProductStore;
                if (store != null)
                {
                    this._Session.SpeechWeightedOutputOffsets.TryGetValue(store.AlgoPackage, out collection);
                }
            }
            return collection;
        }

        /// <summary>
        /// Refills the given collection in place with clones of the new responses. Excess
        /// frequencies are removed, then the gain limits apply and, for insertion gain, the minimum
        /// gain.
        /// </summary>
        private void SetResponses(CurveCollection responses, CurveCollection newResponses)
        {
            responses.Clear();
            this.TRVProperties.Clear(TRV_CurveType.ConvertToIntegersResponses);
            this.TRVProperties.Clear(TRV_CurveType.ApplyMaxGainLimitsResponses);
            this.TRVProperties.Clear(TRV_CurveType.ApplyMinLimitInsertionGainReponses);
            this.TRVProperties.Clear(TRV_CurveType.RemoveExcessFrequencies);
            foreach (DomainCurve item in newResponses)
            {
                DomainCurve point = Utils.Clone(item) as DomainCurve;
                this.RemoveExcessFrequenciesFromCurve(ref point);
                this.TRVProperties.AddCurve(TRV_CurveType.RemoveExcessFrequencies, point);

                // Uses the display clamping curve only as a presence check; the limit itself comes
                // from the raw clamping curve or from the product's display maximum gains for the
                // item's level.
                if (this.DisplayMSGClampingCurve != null && this._Product != null)
                {
                    DomainCurve mpoMaximumGain = this.IsGainClampingEnabled() ? this.GetDisplayMSGClampingCurve(false) : this._Product.GetDisplayMaximumGains(false).GetCurveByInputLevel(item.SoundInputLevel) as DomainCurve;
                    if (mpoMaximumGain != null)
                    {
                        var gainLimitCurve = new DomainCurve(CurveType.DisplayResponses, mpoMaximumGain.AssignedFrequencies.ToArray(), point.SoundInputLevel,
                                                            double.NaN);
                        gainLimitCurve.CopyValues(mpoMaximumGain);
                        gainLimitCurve.Prepare();
                        point.ApplyMaxLimit(gainLimitCurve);
                        this.ApplyMaxGainLimit(point);
                        this.TRVProperties.AddCurve(TRV_CurveType.ApplyMaxGainLimitsResponses, point);
                        point.ConvertToIntegers();
                        this.TRVProperties.AddCurve(TRV_CurveType.ConvertToIntegersResponses, point);
                    }
                }

                if ((this._Session != null) && (this._Session.CouplerType == CouplerTypes.InsertionGain))
                {
                    this.ApplyMinimumGainLimit(point);
                    this.TRVProperties.AddCurve(TRV_CurveType.ApplyMinLimitInsertionGainReponses, point);
                }

                responses.Add(point);
            }
        }

        /// <summary>
        /// Caps each curve at the previous one in collection order and changes the passed curves in
        /// place. If that throws, the exception is logged and the input collection is returned.
        /// </summary>
        private CurveCollection MakeCurvesAsCurveLinear(CurveCollection curves)
        {
            if (curves != null && curves.Any())
            {
                try
                {
                    CurveCollection linearCurves = new CurveCollection();
                    foreach (DomainCurve curve in curves)
                    {
                        if (linearCurves.Count > 0)
                        {
                            curve.ApplyMaxLimit(linearCurves.Last());
                        }
                        linearCurves.Add(curve);
                    }
                    return linearCurves;
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                    return curves;
                }
            }
            return curves;
        }

        /// <summary>
        /// Output-form audiogram for this side; any side other than Right reads the left audiogram.
        /// Without air-conduction points it returns an empty AudiogramCurve.
        /// </summary>
        private IAudiogramCurve GetOutputDisplayAudiogram()
        {
            IAudiogramCurve rt = new AudiogramCurve();
            var audiogram = this.Side == EarSide.Right ? this._Session?.RightAudiogram : this._Session?.LeftAudiogram;
            if (audiogram?.AirConduction?.CurvePoints?.Any() == true)
            {
                rt.Type = AudiogramCurveType.Output;
                rt.CopyValues(audiogram.AirConduction);
                // Reorders the copied points by ascending frequency, in place, by moving each into
                // its sorted index.
                var frequencyOrderPoints = rt.CurvePoints.OrderBy(p => p.Frequency).ToList();
                for (int i = 0, count = frequencyOrderPoints.Count; i < count; i++)
                {
                    rt.CurvePoints.Move(rt.CurvePoints.IndexOf(frequencyOrderPoints[i]), i);
                }

                // Coupler offsets are added in dB HL before the values are converted to dB SPL.
                this.ApplyCouplerCorrection(rt);
                rt.CurvePoints.ToList().ForEach(p =>
                { p.Intensity = Audiogram2SplConvertor.DbHL2DbSPL((double)p.Frequency, p.Intensity, true); }
                );
            }
            return rt;
        }

        /// <summary>
        /// Converts each response with ConvertToOutputCurve and relabels it DisplayResponses with
        /// its original level. A curve that cannot be converted is added unchanged.
        /// </summary>
        private CurveCollection GetOutputDisplayResponses(CurveCollection responses)
        {
            CurveCollection rt = new CurveCollection();
            foreach (DomainCurve item in responses)
            {
                DomainCurve point = this.ConvertToOutputCurve(item);
                if (point != null)
                {
                    point.SoundInputLevel = item.SoundInputLevel;
                    point.CurveType = CurveType.DisplayResponses;
                    rt.Add(point);
                }
                else
                {
                    rt.Add(item);
                }
            }
            return rt;
        }

        /// <summary>
        /// True only for a speech stimulus with DSLv5 and a coupler other than EarSimulator; false
        /// without a session or rule.
        /// </summary>
        private bool NeedsOutputAdjustedSpeechWeightedOffset()
        {
            var rt = false;
            if (this._Session != null && this.FittingRule != null)
            {
                if (this._Session.StimulusType == StimulusTypes.Speech)
                {
                    if (this.FittingRule is DSLv5)
                    {
                        if (this._Session.CouplerType != CouplerTypes.EarSimulator)
                        {
                            rt = true;
                        }
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Builds a zero curve at the audiogram's frequencies, adds half of the soft third-party
        /// offset and, for 2CC, the coupler MPO offset. It then adds the result at each matching
        /// audiogram frequency.
        /// </summary>
        private void ApplyCouplerCorrection(IAudiogramCurve audiogramCurve)
        {
            DomainCurve offsetCurve = new DomainCurve(CurveType.FittingMethodOffset, audiogramCurve.AssignedFrequencies.ToArray(), InputLevel.Soft, 0);
            this.Apply3rdPartyCorfigOffsetMPO(offsetCurve, true);
            this.AddCouplerMPOOffsets(offsetCurve);
            foreach (IPoint audiogramPoint in audiogramCurve.CurvePoints)
            {
                IPoint corfigPoint = offsetCurve.CurvePoints.FirstOrDefault(p => p.Frequency == audiogramPoint.Frequency);
                if (corfigPoint != null)
                {
                    audiogramPoint.Intensity += corfigPoint.Intensity;
                }
            }
        }

        /// <summary>
        /// Returns a clone moved into output terms. It returns null only without a fitting rule or
        /// curve; when the rule has no rear target offset for the level, it returns an unchanged
        /// clone.
        /// </summary>
        private DomainCurve ConvertToOutputCurve(DomainCurve curveToCorrect)
        {
            DomainCurve rt = null;
            if (this._FittingRule != null && curveToCorrect != null)
            {
                rt = Utils.Clone(curveToCorrect) as DomainCurve;
                DomainCurve rearTarget = this._FittingRule.RearTargetsOffsets == null ? null : this._FittingRule.RearTargetsOffsets.GetCurveByInputLevel(curveToCorrect.SoundInputLevel) as DomainCurve;
                if (rearTarget != null)
                {
                    DomainCurve offsetCurve = Utils.Clone(rearTarget) as DomainCurve;
                    foreach (short freq in curveToCorrect.AssignedFrequencies)
                    {
                        // Frequencies missing from the rear offset get a point created from the
                        // frequency alone, so the offset covers every frequency of the curve.
                        if (offsetCurve.AssignedFrequencies.Contains(freq) == false)
                        {
                            offsetCurve.CurvePoints.Add(new DomainPoint(freq));
                        }
                    }
                    // Which speech-weighted terms apply depends on stimulus, rule, coupler and
                    // whether this is a loud curve in a three-band configuration; see the three
                    // predicates below.
                    if (this.NeedsSpeechWeightedOutputOffsets(curveToCorrect as IDomainCurve))
                    {
                        DomainCurve speechWeightedOutputCurve = this.GetSpeechWeightedOutputOffset(curveToCorrect.SoundInputLevel);
                        if ( speechWeightedOutputCurve != null )
                        {
                            offsetCurve.Add(speechWeightedOutputCurve);
                        }
                    }
                    if (this.NeedsSpeechWeightedOffset(curveToCorrect as IDomainCurve) && this._SpeechWeightedOffsetForResponses != null)
                    {
                        DomainCurve speechWeightedCurve = this._SpeechWeightedOffsetForResponses.GetCurveByInputLevel(curveToCorrect.SoundInputLevel) as DomainCurve;
                        if (speechWeightedCurve != null)
                        {
                            offsetCurve.Subtract(speechWeightedCurve);
                        }
                    }
                    if (this.NeedsREUGAdded(curveToCorrect))
                    {
                        DomainCurve reugCurve = this.GetREUGCurve();
                        if (reugCurve != null)
                        {
                            offsetCurve.Add(reugCurve);
                        }
                    }
                    offsetCurve.Prepare();
                    rt.Add(offsetCurve);

                    // Only a curve already typed DisplayResponses is capped at DisplayMPO, and
                    // reading DisplayMPO rewrites its TRV entries.
                    if (curveToCorrect.CurveType == CurveType.DisplayResponses)
                    {
                        var mpoCurve = DisplayMPO;
                        if (mpoCurve != null)
                        {
                            DomainCurve maxGainCurve = new DomainCurve(CurveType.DisplayResponses, rt.AssignedFrequencies.ToArray(), InputLevel.UserLevel, double.NaN);
                            maxGainCurve.CopyValues(mpoCurve);
                            maxGainCurve.Prepare();
                            rt.ApplyMaxLimit(maxGainCurve); // Limit the curve if it exceeds the MPO
                        }
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// True for any speech stimulus, except under DSLv5 with a 2CC or insertion-gain coupler;
        /// there it is true only for a loud curve in a three-band configuration.
        /// </summary>
        private bool NeedsSpeechWeightedOutputOffsets(IDomainCurve curveToCorrect)
        {
            var rt = false;
            if (this._Session.StimulusType == StimulusTypes.Speech)
            {
                if (this.FittingRule is DSLv5)
                {
                    if (this._Session.CouplerType == CouplerTypes._2CC || this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        if (IsLoudCurveAndObrirex(curveToCorrect))
                        {
                            rt = true;
                        }
                        else
                        {
                            rt = false;
                        }
                    }
                    else
                    {
                        rt = true;
                    }
                }
                else
                {
                    rt = true;
                }
            }
            return rt;
        }

        /// <summary>
        /// The exact complement of the loud three-band case inside the DSLv5, 2CC or insertion-gain
        /// branch, so for those couplers a curve gets either the output offset or this subtraction,
        /// never both.
        /// </summary>
        private bool NeedsSpeechWeightedOffset(IDomainCurve curveToCorrect)
        {
            var rt = false;
            if (this._Session.StimulusType == StimulusTypes.Speech)
            {
                if (this.FittingRule is DSLv5)
                {
                    if (this._Session.CouplerType == CouplerTypes._2CC
                        || this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        if (IsLoudCurveAndObrirex(curveToCorrect) == false)
                        {
                            rt = true;
                        }
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// True only for speech, DSLv5, insertion gain and a loud curve in a three-band
        /// configuration.
        /// </summary>
        private bool NeedsREUGAdded(IDomainCurve curveToCorrect)
        {
            var rt = false;

            if (this._Session.StimulusType == StimulusTypes.Speech)
            {
                if (this.FittingRule is DSLv5)
                {
                    if (this._Session.CouplerType == CouplerTypes.InsertionGain)
                    {
                        if (IsLoudCurveAndObrirex(curveToCorrect))
                        {
                            rt = true;
                        }
                    }
                }
            }

            return rt;
        }

        private void AdjustMPOWithSpeechWeightedOutputOffset(DomainCurve curveToCorrect)
        {
        }

        /// <summary>
        /// A null curve is treated as UserLevel and gives false. The two three-band configurations
        /// are the only ones that count.
        /// </summary>
        private bool IsLoudCurveAndObrirex(IDomainCurve curveToCorrect)
        {
            InputLevel inputLevel = (curveToCorrect != null) ? curveToCorrect.SoundInputLevel : InputLevel.UserLevel;
            return (inputLevel == InputLevel.Loud) &&
                

                ((this._Session.CurveConfiguration == PowerBands.ThreePowerBands_507090) ||
                (this._Session.CurveConfiguration == PowerBands.ThreePowerBands_506580));
        }

        /// <summary>
        /// Looks up the offsets by the product's algo package; null when the session has no offsets
        /// or no product store. It also records the curve in TRVProperties.
        /// </summary>
        private DomainCurve GetSpeechWeightedOutputOffset(InputLevel inputLevel)
        {
            DomainCurve rt = null;
            if (this._Session.GetActiveProduct(Side) != null && this._Session.GetActiveProduct(Side).ProductStore != null)
            {
               rt = this._Session.SpeechWeightedOutputOffsets == null ? null : this._Session.SpeechWeightedOutputOffsets[this._Session.GetActiveProduct(Side).ProductStore.AlgoPackage].GetCurveByInputLevel(inputLevel) as DomainCurve;
               this.TRVProperties[TRV_CurveType.SpeechWeightedNoiseOffsetsOutput] = new CurveCollection(rt);
            }
            return rt;
        }

        /// <summary>
        /// Left uses REUGLeft and any other side REUGRight; the measured curve is chosen when
        /// UsingMeasured is set, otherwise the estimated one.
        /// </summary>
        private DomainCurve GetREUGCurve()
        {
            DomainCurve rt = null;
            var reug = this.Side == EarSide.Left ? this._Session.REUGLeft : this._Session.REUGRight;
            if (reug != null)
            {
                if (reug.UsingMeasured)
                {
                    rt = reug.Measured;
                }
                else
                {
                    rt = reug.Estimated;
                }
            }
            return rt;
        }

        /// <summary>
        /// True when any current gain exceeds the cached saved gain at the same level and frequency
        /// by more than recommendedValue. For example, 20 cached and 27 current with 6 gives true.
        /// The break leaves only the frequency loop of that curve.
        /// </summary>
        private bool IsGainAboveRecommendedValue(short recommendedValue)
        {
            bool hasHigherValue = false;
            if (this._CachedSavedGains != null && this._CachedSavedGains.Count > 0)
            {
                CurveCollection cachedGains = CurveConversionHelpers.ConvertToDomainCurves(this._CachedSavedGains, CyveZoLogger.Instance, CurveType.Gain);
                if (cachedGains != null && cachedGains.Count > 0)
                {
                    foreach (DomainCurve cachedGain in cachedGains)
                    {
                        // ReSharper disable PossibleNullReferenceException
                        var currentGain = this.Gains.GetCurveByInputLevel(cachedGain.SoundInputLevel) as DomainCurve;
                        if (currentGain != null)
                        {
                            foreach (var freq in cachedGain.AssignedFrequencies)
                            {
                                if (currentGain[freq] - cachedGain[freq] > recommendedValue)
                                {
                                    hasHigherValue = true;
                                    break;
                                }
                            }
                        }
                        // ReSharper restore PossibleNullReferenceException
                    }
                }
            }
            return hasHigherValue;
        }

        /// <summary>
        /// Rebuilds Gains from the cached saved gains through the setter, which also rewrites
        /// SavedGains. Nothing happens when the cache is empty.
        /// </summary>
        private void InitializeGainsFromSavedGains()
        {
            if (this._CachedSavedGains != null && this._CachedSavedGains.Count > 0)
            {
                CurveCollection collection = CurveConversionHelpers.ConvertToDomainCurves(this._CachedSavedGains, CyveZoLogger.Instance, CurveType.Gain);
                this.Gains = collection.Clone() as CurveCollection;
            }
        }

        /// <summary>
        /// First resets MPO from _InitialMPO, then replaces it with the saved values where they
        /// exist. For example, initial 100 and saved 95 give a difference of -5, so MPO ends at 95.
        /// </summary>
        private void InitializeMPOFromSavedMPO()
        {
            InitializeMPO();
            if (this._CachedSavedMPO != null)
            {
                if (this._CachedSavedMPO.Value != null)
                {
                    // NOTE: Here we initialize MPO in two steps.  In the first step we initialze
                    // the MPO to the value of the _InitialMPO, and after that we set the difference
                    // between _InitialMPO and SavedMPO is considered.  In the second step we 
                    // take into account the difference between InitialMPO and SavedMPO and apply
                    // any required adjustment to MPO
                    var mpoCurve = this.MPO.Clone() as DomainCurve;
                    DomainCurve savedMPOCurve = CurveConversionHelpers.ConvertToDomainCurve(this._CachedSavedMPO, CyveZoLogger.Instance, CurveType.MPO);
                    savedMPOCurve.Subtract(mpoCurve);
                    mpoCurve.Add(savedMPOCurve);
                    this.MPO = mpoCurve;
                }
            }
        }

        /// <summary>
        /// Both the initial and start satisfy sets get separate clones of the saved curves, so
        /// editing one leaves the other intact.
        /// </summary>
        private void InitializeSatisfyInitialGainsFromSaved()
        {
            if (this._CachedSavedSatisfyGains != null)
            {
                CurveCollection collection = CurveConversionHelpers.ConvertToDomainCurves(this._CachedSavedSatisfyGains, CyveZoLogger.Instance, CurveType.Gain);
                this.SatisfyInitialStartGains = collection.Clone() as CurveCollection;
                this.SatisfyStartGains = collection.Clone() as CurveCollection;
            }
        }

        private Feature GetCompressionModeFeature()
        {
            // Finds the compression-mode feature by its fixed id; null entries in the list are
            // tolerated.
            return this.Features?.FirstOrDefault(x => x?.FeatureID == "JALLERIX.CompressionMode");
        }

        /// <summary>
        /// Adds the coupler MPO offsets.
        /// </summary>
        /// <param name="curve">The curve.</param>
        /// <returns>DomainCurve.</returns>
        private DomainCurve AddCouplerMPOOffsets(DomainCurve curve)
        {
            // The offset is added only for a 2CC coupler with a non-empty rule offset; otherwise
            // an empty curve is returned and the input is untouched.
            DomainCurve returnCurve = new DomainCurve();
            DomainCurve couplerMPOOffset = this._FittingRule?.CouplerMPOOffsets;
            if (curve != null && this._Session?.CouplerType == CouplerTypes._2CC)
            {
                if (couplerMPOOffset != null)
                {
                    if (couplerMPOOffset.AssignedFrequencies?.Count > 0)
                    {
                        curve.Add(couplerMPOOffset);
                        returnCurve = couplerMPOOffset.Clone() as DomainCurve;
                    }
                }
            }
            return returnCurve;
        }

        /// <summary>
        /// Applies the target offsets.
        /// </summary>
        /// <param name="curve">The curve.</param>
        private void ApplyTargetOffsets(DomainCurve curve)
        {
            // Adds a clone of the product target offset for the curve's input level; it does
            // nothing when the product has none for that level.
            if (curve == null)
            {
                return;
            }

            var activeProduct = this._Session.GetActiveProduct(this.Side);
            DomainCurve targetOffset = Utils.Clone(activeProduct?.ProductTargetOffsets?.GetCurveByInputLevel(curve.SoundInputLevel)) as DomainCurve;
            if (targetOffset != null)
            {
                curve?.Add(targetOffset);
            }
        }

        /// <summary>
        /// Applies the target offsets for NAL.
        /// </summary>
        /// <param name="curves">The curves.</param>
        private void ApplyTargetOffsetsForNAL2(ref CurveCollection curves)
        {
            // Subtracts per level what ApplyTargetOffsets added during gain creation, but only for
            // NAL rules and a non-speech stimulus.
            if (this._Session.CanApplyProductTargetOffsets)
            {
                if ((this.FittingRule is NAL_NL2 || this.FittingRule is NAL_NL3) && this._Session.StimulusType != StimulusTypes.Speech)
                {
                    var activeProduct = this._Session.GetActiveProduct(this.Side);
                    foreach (DomainCurve curve in curves)
                    {
                        DomainCurve targetOffset = Utils.Clone(activeProduct?.ProductTargetOffsets?.GetCurveByInputLevel(curve.SoundInputLevel)) as DomainCurve;
                        if (targetOffset != null)
                        {
                            curve?.Subtract(targetOffset);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The product's MaxGainValue is a string parsed with the current culture; a value that
        /// does not parse leaves the curve unlimited.
        /// </summary>
        private void ApplyMaxGainLimit(DomainCurve curve)
        {
            if (curve != null)
            {
                if (this._Product?.MaxGainValue != null)
                {
                    if (double.TryParse(this._Product.MaxGainValue, out double doubleValue))
                    {
                        curve.ApplyMaxLimit(doubleValue);
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as ApplyMaxGainLimit, using MaxOutputValue.
        /// </summary>
        private void ApplyMaxOutputLimit(DomainCurve curve)
        {
            if (curve != null)
            {
                if (this._Product?.MaxOutputValue != null)
                {
                    if (double.TryParse(this._Product.MaxOutputValue, out double doubleValue))
                    {
                        curve.ApplyMaxLimit(doubleValue);
                    }
                }
            }
        }

        /// <summary>
        /// Floors at the product's MinimumGainLimit, or at 0 without a product; the curve must not
        /// be null.
        /// </summary>
        private void ApplyMinimumGainLimit(DomainCurve curve)
        {
            var product = this.GetActiveProduct();
            double minGain = product?.MinimumGainLimit ?? 0;
            curve.ApplyMinLimit(minGain);
        }

        #endregion

    }

}
