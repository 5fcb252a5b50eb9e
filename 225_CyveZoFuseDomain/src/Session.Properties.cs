using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.Domain
{
    public sealed partial class Session : DomainBase, Interfaces.ISession
    {
        /// <summary>
        /// Decides for one ear whether the product fitted in this session matches the product id in
        /// the host fitting data. A missing product on both sides counts as a match. A product
        /// present on only one side does not.
        /// </summary>
        private bool IsFittedSameAsLoaded(EarSide side)
        {
            bool result = true;
            ActiveProduct activeProduct = side == EarSide.RIGHT_EAR ? this.ActiveProductRight : this.ActiveProductLeft;
            string implFittingDataId = side == EarSide.RIGHT_EAR ? this.HostFittingData.RightProductID : this.HostFittingData.LeftProductID;
            if (activeProduct != null)
            {
                if (string.IsNullOrEmpty(implFittingDataId))
                {
                    result = false;
                }
                else
                {
                    // A direct id match is tried first. The replaced and upgraded checks below run
                    // only when the ids differ.
                    result = (activeProduct.ProductStore.ProductID == implFittingDataId);
                    if (result == false)
                    {
                        // A replaced product matches when its platform upgrade carries the host's
                        // id.
                        if (activeProduct.ProductStore.IsReplaced)
                        {
                            result = (activeProduct.ProductStore.GetPlatformUpgrade().ProductID == implFittingDataId);
                        }
                        // This check runs after the replaced check and overwrites its result. If a
                        // product is both replaced and upgraded, only the upgrade comparison
                        // decides.
                        if (activeProduct.ProductStore.IsUpgraded)
                        {
                            // Here the mapping goes the other way. The host's id is mapped to its
                            // replacing id, and that is compared with the active product's id.
                            result = (Product.GetReplacingProductId(implFittingDataId) == activeProduct.ProductStore.ProductID);
                        }
                    }
                }
            }
            else
            {
                // With no active product on this ear, the ear matches only when the host also
                // holds no product id for it.
                result = string.IsNullOrEmpty(implFittingDataId);
            }
            return result;
        }

        /// <summary>
        /// Both ears are always evaluated, and the session matches only when each ear matches on
        /// its own.
        /// </summary>
        public bool IsFittedSameAsLoaded()
        {
            bool leftResult = this.IsFittedSameAsLoaded(EarSide.LEFT_EAR);
            bool rightResult = this.IsFittedSameAsLoaded(EarSide.RIGHT_EAR);
            return (leftResult && rightResult);
        }

        /// <summary>
        /// Returns false when no products are active. Otherwise every present product must carry a
        /// non-empty serial number, and an absent side does not block the result.
        /// </summary>
        public bool HaveProductsSerialNumber()
        {
            if (HasNoActiveProducts())
            {
                return false;
            }
            return ((this.ActiveProductLeft == null || !string.IsNullOrEmpty(this.ActiveProductLeft.SerialNumber))
                && (this.ActiveProductRight == null || !string.IsNullOrEmpty(this.ActiveProductRight.SerialNumber)));
        }

        /// <summary>
        /// Returns null when no product is active on the requested side.
        /// </summary>
        public string GetSerialNumber(EarSide side)
        {
            string retVal = null;
            ActiveProduct ap = this.GetActiveProduct(side);
            if (ap != null)
            {
                retVal = ap.SerialNumber;
            }
            return retVal;
        }

        public bool HasNoActiveProducts()
        {
            return (this.ActiveProductLeft == null && this.ActiveProductRight == null);
        }

        /// <summary>
        /// Returns false when no products are active. Otherwise either side needing recalculation
        /// is enough. The per-side overload receives a null product when that side is absent.
        /// </summary>
        public bool NeedRecalculateFrequentEnvironments()
        {
            if (HasNoActiveProducts())
            {
                return false;
            }
            return this.NeedRecalculateFrequentEnvironments(this.ActiveProductLeft) || this.NeedRecalculateFrequentEnvironments(this.ActiveProductRight);
        }


        #region properties



        /// <summary>
        /// Gets or sets the adjusting binaural WL programs handler.
        /// </summary>
        /// <value>The adjusting binaural WL programs handler.</value>
        public NotifyProcess AdjustingBinauralWLProgramsHandler { get; set; }

        /// <summary>
        /// Gets or sets the FittingRuleProperties. Loads once.
        /// </summary>
        /// <value>The FittingRuleProperties.</value>
        public FittingRuleProperties FittingRuleProperties { get; private set; }

        public string ActiveProgramName { get; set; }

        public BASSController BassController { get; private set; }

        /// <summary>
        /// Gets or sets the brand that is currently being served.
        /// </summary>
        /// <value>The brand.</value>
        public string Brand { get; set; }

        public List<IFeatureManager> FeatureManagers { get; private set; }

        /// <summary>
        /// Gets or sets the fitting rule manager.
        /// </summary>
        /// <value>The fitting rule manager.</value>
        public FittingRuleManager FittingRuleManager { get; private set; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>The host.</value>
        public IHost Host { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore private label check.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if to ignore private label check; otherwise, <c>false</c>.
        /// </value>
        public bool IgnorePrivateLabelCheck { get; private set; }


        /// <summary>
        /// Gets or sets a value indicating whether pincode is valid on the right product.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if pincode is valid on the right product; otherwise, <c>false</c>.
        /// </value>
        public bool IsPinValidRight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether pincode is valid on the left product.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if pincode is valid on the left product; otherwise, <c>false</c>.
        /// </value>
        public bool IsPinValidLeft { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this session is calibrating.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this session is calibrating; otherwise, <c>false</c>.
        /// </value>
        public bool IsCalibrating { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [gains recalculate is suspended].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [gains recalculate is suspended]; otherwise, <c>false</c>.
        /// </value>
        public bool IsGainsRecalculateSuspended { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is host binaural.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is host binaural; otherwise, <c>false</c>.
        /// </value>
        public bool? IsHostBinaural { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loading from host.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is loading from host; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoadingFromHost { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether MPO values should recalculate after fitting parameters are changed.
        /// </summary>
        /// <value>
        /// <c>true</c> if [MPO recalculation suspended]; otherwise, <c>false</c>.
        /// </value>
        public bool IsMPORecalculateSuspended { get; set; }

       
        /// <summary>
        /// Gets or sets a value indicating whether this instance is reading from device.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is reading from device; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadingFromDevice { get; set; }

        /// <summary>
        /// Gets or sets a value indicating what side is currently getting gains recalculated.
        /// </summary>
        /// <value>
        /// The is recalculating side.
        /// </value>
        public EarSide IsRecalculatingSide { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is dai swapping in progress].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is dai swapping in progress]; otherwise, <c>false</c>.
        /// </value>
        public bool IsDAISwappingInProgress { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is program sync in progress.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is program sync in progress; otherwise, <c>false</c>.
        /// </value>
        public bool IsProgramSyncInProgress { get; private set; }    

        /// <summary>
        /// Gets or sets a value indicating whether load factory presets.
        /// Can get factory presets from a session where connected to a device and then load those in the auto self voice.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if load factory presets; otherwise, <c>false</c>.
        /// </value>
        public bool LoadFactoryPresets { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether currently reconfiguring the hearing instruments.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is reading from device; otherwise, <c>false</c>.
        /// </value>
        public bool IsReconfiguring { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether currently being reordered the hearing instruments.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is reading from device; otherwise, <c>false</c>.
        /// </value>
        public bool IsReOrdering { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether currently reading the ADL.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this [is reading adl]; otherwise, <c>false</c>.
        /// </value>
        public bool IsReadingADL { get; set; }

        /// <summary>
        /// data from calling application
        /// </summary>
        public XFittingData HostFittingData { get; set; }

        /// <summary>
        /// Indicates if a paste is being performed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is pasting; otherwise, <c>false</c>.
        /// </value>
        public bool IsPasteInProgress { get; set; }

        /// <summary>
        /// Gets or sets the target percentage value.
        /// </summary>
        /// <value>The target percentage value.</value>
        public TargetPercentage TargetPercentageValue
        {
            get
            {
                return _TargetPercentage;
            }
            set
            {
                // Listeners are notified only on an actual change, so setting the same value again
                // raises nothing.
                if (_TargetPercentage == value) return;
                _TargetPercentage = value;
                NotifyChange("TargetPercentageValue");
            }
        }

        private DateTimeOffset? _TimestampHostData;

        public DateTimeOffset? TimestampHostData
        {
            get { return _TimestampHostData; }
            // A value with a timestamp is round-tripped through its string form. This drops any
            // precision the string does not carry, so later comparisons with parsed timestamps
            // line up. The round trip depends on the current thread culture, which the Language
            // setter changes.
            set { _TimestampHostData = value;
                if (_TimestampHostData.HasValue)
                    _TimestampHostData = DateTimeOffset.Parse(_TimestampHostData.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the timestamp hi data left.
        /// </summary>
        /// <value>The timestamp hi data left.</value>
        public DateTimeOffset? TimestampHIDataLeft { get; set; }

        /// <summary>
        /// Gets or sets the timestamp hi data right.
        /// </summary>
        /// <value>The timestamp hi data right.</value>
        public DateTimeOffset? TimestampHIDataRight { get; set; }

        private DateTimeOffset? _TimestampSave;

        public DateTimeOffset? TimestampSave
        {
            get { return _TimestampSave; }
            // Same string round trip as TimestampHostData, and it carries the same dependency on
            // the current culture.
            set { _TimestampSave = value;
                if (_TimestampSave.HasValue)
                    _TimestampSave = DateTimeOffset.Parse(_TimestampSave.ToString());
            }
        }


        /// <summary>
        /// Gets or sets the product fit on activate.
        /// </summary>
        /// <value>The product fit on activate.</value>
        public bool ProductFitOnActivate { get; set; }

        /// <summary>
        /// Gets or sets the RemState. 
        /// </summary>
        /// <value>The RemState.</value>
        public RemStates RemState { get; set; }

        /// <summary>
        /// Gets or sets the response offset.
        /// </summary>
        /// <value>The response offset.</value>
        public ResponseOffset SpeechWeightedOffsets { get; set; }

        public TextWizardCategories TextWizardCategories { get; private set; }

        #region Environments

        /// <summary>
        /// Gets or sets the environment mapper.
        /// </summary>
        /// <value>The environment mapper.</value>
        public EnvironmentMapper EnvironmentMapper { get; set; }

        /// <summary>
        /// Gets or sets the legacy environment mapper.
        /// </summary>
        /// <value>
        /// The legacy environment mapper.
        /// </value>
        public LegacyEnvironmentMapper LegacyEnvironmentMapper { get; set; }

        /// <summary>
        /// Gets or sets the legacy migrate environment mapper.
        /// </summary>
        /// <value>
        /// The legacy environment mapper.
        /// </value>
        public LegacyMigrateEnvironmentMapper LegacyMigrateEnvironmentMapper { get; set; }


        #endregion Environments

        private FuseAccessories _Accessories;

        /// <summary>
        /// Gets or sets the accessories api object.
        /// </summary>
        public FuseAccessories Accessories
        {
            get { return _Accessories; }
            // Notifies on every assignment, even when the same object is set again.
            set
            {
                _Accessories = value;
                NotifyChange(new PropertyChangedEventArgs("Accessories"));
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the CalibrationPrompt exists and has the correct preference value
        /// </summary>
        public bool AlwaysPromptCalibration
        {
            get
            {
                // The preference is loaded lazily on first read. If initialization leaves it
                // unset, the getter reports false.
                if (!_AlwaysPromptCalibration.HasValue)
                {
                    this.InitializeInitFreePreference();
                }

                return _AlwaysPromptCalibration.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Gets a value indicating whether one side's COMP mode is linear
        /// </summary>
        public bool IsOnlyOneSideLinear
        {
            get
            {
                bool result = false;

                // Checked only in binaural mode with a current program on both sides. In any other
                // state the property reports false.
                if (IsBinaural && ActiveProductLeft.CurrentProgram != null && ActiveProductRight.CurrentProgram != null)
                {
                    result = IsOnlyOneCompModeLinear();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether is in comparison mode which puts us in a virtual mode so that any changes made are not saved to the hardware
        /// </summary>
        public bool IsInComparisonMode
        {
            get
            {
                bool result = false;

                // Comparison mode is derived, not stored. It is on while either product has at
                // least one active virtual program.
                if ((ActiveProductLeft != null && ActiveProductLeft.VirtualPrograms != null && ActiveProductLeft.VirtualPrograms.ActiveCount > 0)
                    || (ActiveProductRight != null && ActiveProductRight.VirtualPrograms != null && ActiveProductRight.VirtualPrograms.ActiveCount > 0))
                {
                    result = true;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is in test mode which puts us in a virtual mode so that any changes made are not saved to the hardware
        /// </summary>
        public bool IsInTestMode { get; set; }

        /// <summary>
        /// Gets or sets the cached physical properties features.
        /// </summary>
        /// <value>The cached physical properties features.</value>
        public Dictionary<EarSide, List<IFeature>> CachedPhysicalPropertiesFeatures { get; set; }
        
        /// <summary>
        /// Gets or sets the cached using in situ curves.
        /// </summary>
        /// <value>The cached using in situ curves.</value>
        public Dictionary<EarSide, bool> CachedUsingInSituCurves { get; set; }
        
        /// <summary>
        /// Gets the MediaPlayerManager
        /// </summary>
        public MediaPlayerManager MediaPlayerManager { get; private set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether comparison mode is active.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if in comparison mode on; otherwise, <c>false</c>.
        /// </value>
        public bool IsInComparisonVirtualMode
        {
            get
            {
                return _IsInComparisonVirtualMode;
            }
            set
            {
                // Virtual comparison mode can be switched on only while comparison mode is active.
                // Setting true outside it stores false.
                _IsInComparisonVirtualMode = IsInComparisonMode && value;
            }
        }

        #region Real data classes
        /// <summary>
        /// Holds the eardrum measurements
        /// </summary>
        public SortedDictionary<EarSide, RealEarMeasurementData> RECDMap
        {
            get
            {
                // The map is created lazily, so the getter never returns null.
                if (this._RECDMap == null)
                {
                    this._RECDMap = new SortedDictionary<EarSide, RealEarMeasurementData>();
                }
                return this._RECDMap;
            }
            private set
            {
                this._RECDMap = value;
            }
        }

        /// <summary>
        /// Holds the eardrum measurements
        /// </summary>
        public SortedDictionary<EarSide, RealEarMeasurementData> REUGMap
        {
            get
            {
                if (this._REUGMap == null)
                {
                    this._REUGMap = new SortedDictionary<EarSide, RealEarMeasurementData>();
                }
                return this._REUGMap;
            }
            private set
            {
                this._REUGMap = value;
            }
        }

        /// <summary>
        /// Gets the RECD left.
        /// </summary>
        /// <value>The RECD left.</value>
        public RealEarMeasurementData RECDLeft
        {
            get
            {
                // The map is checked directly instead of through RECDMap, so no empty map gets
                // created. Once the map exists, the indexer throws KeyNotFoundException when this
                // side has no entry.
                if (this._RECDMap != null)
                {
                    return this._RECDMap[EarSide.LEFT_EAR];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the RECD right.
        /// </summary>
        /// <value>The RECD right.</value>
        public RealEarMeasurementData RECDRight
        {
            get
            {
                if (this._RECDMap != null)
                {
                    return this._RECDMap[EarSide.RIGHT_EAR];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the REUG left.
        /// </summary>
        /// <value>The REUG left.</value>
        public RealEarMeasurementData REUGLeft
        {
            get
            {
                // Same rule as the RECD accessors: null before the map exists, and an exception
                // when the side is missing from an existing map.
                if (this._REUGMap != null)
                {
                    return this._REUGMap[EarSide.LEFT_EAR];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets the REUG right.
        /// </summary>
        /// <value>The REUG right.</value>
        public RealEarMeasurementData REUGRight
        {
            get
            {
                if (this._REUGMap != null)
                {
                    return this._REUGMap[EarSide.RIGHT_EAR];
                }
                else
                {
                    return null;
                }
            }
        }

        #endregion Real data classes
        /// <summary>
        /// Holds a dictionary of the handled ActiveProducts sides left and right
        /// </summary>
        public SortedDictionary<EarSide, ActiveProduct> ActiveProductsMap
        {
            get
            {
                // Created lazily, so callers always get a map. It may still be empty.
                if (_ActiveProductsMap == null)
                {
                    _ActiveProductsMap = new SortedDictionary<EarSide, ActiveProduct>();
                }
                return this._ActiveProductsMap;
            }
            private set
            {
                this._ActiveProductsMap = value;
            }
        }


        public Audiograms Audiograms
        {
            get
            {
                return _Audiograms;
            }
        }

        public Audiograms NoahAudiograms
        {
            get
            {
                return _NoahAudiograms;
            }
        }

        public Audiograms AudiogramsCorrected
        {
            get
            {
                return _AudiogramsCorrected;
            }
            set
            {
                _AudiogramsCorrected = value;
            }
        }

        public SysCurve LeftEstimatedUCL
        {
            get { return _LeftEstimatedUCL; }
            set
            {
                // The curve instance is kept and only its pairs are replaced or cleared.
                // References held elsewhere to this curve therefore see the new data. Assigning
                // null empties it and never makes it null.
                if (value == null)
                {
                    this._LeftEstimatedUCL.Pairs.Clear();
                    return;
                }
                this._LeftEstimatedUCL.CopyPairs(value);
            }
        }

        public SysCurve RightEstimatedUCL
        {
            get { return _RightEstimatedUCL; }
            set
            {
                // Same in-place update as LeftEstimatedUCL. The curve object itself never changes.
                if (value == null)
                {
                    this._RightEstimatedUCL.Pairs.Clear();
                    return;
                }
                this._RightEstimatedUCL.CopyPairs(value);
            }
        }

        public SysCurve LeftThresoldsInDBSPL
        {
            get { return _LeftThresoldsInDBSPL; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._LeftThresoldsInDBSPL.Pairs.Clear();
                    return;
                }
                this._LeftThresoldsInDBSPL.CopyPairs(value);
            }
        }

        public SysCurve RightThresoldsInDBSPL
        {
            get { return _RightThresoldsInDBSPL; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._RightThresoldsInDBSPL.Pairs.Clear();
                    return;
                }
                this._RightThresoldsInDBSPL.CopyPairs(value);
            }
        }

        public SysCurve LeftHearingLossLevelInDBSPL
        {
            get { return _LeftHearingLossLevelInDBSPL; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._LeftHearingLossLevelInDBSPL.Pairs.Clear();
                    return;
                }
                this._LeftHearingLossLevelInDBSPL.CopyPairs(value);
            }
        }

        public SysCurve RightHearingLossLevelInDBSPL
        {
            get { return _RightHearingLossLevelInDBSPL; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._RightHearingLossLevelInDBSPL.Pairs.Clear();
                    return;
                }
                this._RightHearingLossLevelInDBSPL.CopyPairs(value);
            }
        }

        /// <summary>
        /// Gets or sets the WR right.
        /// </summary>
        /// <value>The WR right.</value>
        public SysCurve WRRight
        {
            get { return _WRRight; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._WRRight.Pairs.Clear();
                    return;
                }
                this._WRRight.CopyPairs(value);
            }
        }

        /// <summary>
        /// Gets or sets the WR left.
        /// </summary>
        /// <value>The WR left.</value>
        public SysCurve WRLeft
        {
            get { return _WRLeft; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._WRLeft.Pairs.Clear();
                    return;
                }
                this._WRLeft.CopyPairs(value);
            }
        }

        /// <summary>
        /// Gets or sets the WR binaural.
        /// </summary>
        /// <value>The WR binaural.</value>
        public SysCurve WRBinaural
        {
            get { return _WRBinaural; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._WRBinaural.Pairs.Clear();
                    return;
                }
                this._WRBinaural.CopyPairs(value);
            }
        }

        /// <summary>
        /// Gets or sets the adjusted WRN right.
        /// </summary>
        /// <value>The WRN right.</value>
        public SysCurve WRNRight
        {
            get { return _WRNRight; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._WRNRight.Pairs.Clear();
                    return;
                }
                this._WRNRight.CopyPairs(value);
            }
        }

        /// <summary>
        /// Gets or sets the adjusted WRN left.
        /// </summary>
        /// <value>The WRN left.</value>
        public SysCurve WRNLeft
        {
            get { return _WRNLeft; }
            set
            {
                // Same in-place update. Null clears the pairs, and the curve stays non-null.
                if (value == null)
                {
                    this._WRNLeft.Pairs.Clear();
                    return;
                }
                this._WRNLeft.CopyPairs(value);
            }
        }
        #endregion properties

        #region PlayTone

        /// <summary>
        /// Gets the autorelate save option preference.
        /// </summary>
        /// <value>The autorelate save option.</value>
        public PreferenceValue AutorelateSaveOption
        {
            get
            {
                return GetAutorelateSaveOption();
            }
        }

        #region CouplerType

        /// <summary>
        /// Gets or sets the coupler type.
        /// </summary>
        /// <value>The coupler type.</value>
        public PreferenceValue CouplerType
        {
            get
            {
                // On first read the default comes from preferences and goes through the setter, so
                // coupler data is applied and listeners are notified. With no preference the
                // result is null, and lookup is retried on every later read.
                if (_CouplerType == null)
                {
                    PreferenceEnum defaultCouplerType = this.FindPreference("CouplerType") as PreferenceEnum;

                    if (defaultCouplerType != null)
                    {
                        this.CouplerType = defaultCouplerType.Value;
                    }
                    else
                    {
                        return null;
                    }
                }
                return _CouplerType;
            }
            set
            {
                // Coupler data is set and listeners are notified only on a change, or when nothing
                // was set before.
                if (_CouplerType == null || _CouplerType != value)
                {
                    _CouplerType = value;
                    SetCouplerData();
                    NotifyChange(_CouplerTypeArgs);
                }
            }
        }
        #endregion CouplerType
        #endregion PlayTone
        /// <summary>
        /// Gets the CommDevicePreference
        /// </summary>
        /// <value>The CommDevicePreference.</value>
        public PreferenceEnum CommDevicePreference
        {
            get
            {
                return GetCommDevicePreference();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a device with do not boot set has been found
        /// </summary>
        /// <value>
        ///   <c>true</c> if [do not boot flag set]; otherwise, <c>false</c>.
        /// </value>
        public bool DoNotBootFlagSet
        {
            get
            {
                return _DoNotBootFlagSet;
            }
            set
            {
                // The assigned value is ignored. The flag is always recomputed from the active
                // products, and it is true when either side has the do-not-boot flag set.
                _DoNotBootFlagSet = false;
                if (GetActiveProduct(EarSide.RIGHT_EAR) != null)
                {
                    _DoNotBootFlagSet |= (GetActiveProduct(EarSide.RIGHT_EAR).GetIsDoNotBootFlag(FuseDoNotBootFlag.DoNotBoot));
                }
                if (GetActiveProduct(EarSide.LEFT_EAR) != null)
                {
                    _DoNotBootFlagSet |= (GetActiveProduct(EarSide.LEFT_EAR).GetIsDoNotBootFlag(FuseDoNotBootFlag.DoNotBoot));

                }
                NotifyChange(_DoNotBootFlagSetArgs);
            }
        }

        /// <summary>
        /// Do we think we are connected to the Web Request Service?
        /// </summary>
        public bool HasWebConnection
        {
            get { return _HasWebConnection; }
            set
            {
                if (value != _HasWebConnection)
                {
                    _HasWebConnection = value;
                    // The event fires only on a change from false to true. Losing the connection
                    // raises nothing.
                    if (_HasWebConnection && HasConnectionEvent != null)
                    {
                        HasConnectionEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the install version
        /// </summary>
        /// <value>
        /// The install version.
        /// </value>
        public string InstallVersion 
        { 
            get
            {
                // Computed once and cached. A null result is computed again on the next read.
                if (_InstallVersion == null)
                {
                    _InstallVersion = GetInstallVersion();
                }
                return _InstallVersion;
            }
        }

        /// <summary>
        /// Gets the install media type
        /// </summary>
        /// <value>
        /// The install media type.
        /// </value>
        public string InstallMediaType
        {
            get
            {
                // Computed once and cached. A null result is computed again on the next read.
                if (_InstallMediaType == null)
                {
                    _InstallMediaType = GetInstallMediaType();
                }
                return _InstallMediaType;
            }
        }

        private bool _IsJALLERIXClosing = false;
        public bool IsJALLERIXClosing
        {
            get { return _IsJALLERIXClosing; }
            set
            {
                _IsJALLERIXClosing = value;
                NotifyChange(_IsJALLERIXClosingArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this Session is using a nordic market product.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if nordic market; otherwise, <c>false</c>.
        /// </value>
        public bool IsNordicMarket
        {
            get { return _IsNordicMarket; }
            set
            {
                _IsNordicMarket = value;
                NotifyChange(_IsNordicMarketArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [program handling is suspended].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [program handling suspended]; otherwise, <c>false</c>.
        /// </value>
        public bool IsProgramHandlingSuspended
        {
            get
            {
                return _IsProgramHandlingSuspended;
            }
            set
            {
                // Setting the same value returns early, so there is no resync and no notification.
                if (value == _IsProgramHandlingSuspended)
                {
                    return;
                }
                _IsProgramHandlingSuspended = value;
                // Resuming program handling resynchronizes each product's slot calculator before
                // listeners are told. Suspending does no sync.
                if (_IsProgramHandlingSuspended == false)
                {
                    foreach (ActiveProduct ap in this.ActiveProductsMap.Values)
                    {
                        if (ap != null && ap.SlotCalculator != null)
                        {
                            ap.SlotCalculator.Synchronize();
                        }
                    }
                }
                NotifyChange(_IsProgramHandlingSuspendedArgs);
            }
        }

        private bool _IsTranslationModeEnabled = false;
        /// <summary>
        /// Gets or sets a value indicating whether this session is in translation mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is translation mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsTranslationModeEnabled
        {
            get { return _IsTranslationModeEnabled; }
            set 
            {
                _IsTranslationModeEnabled = value;
                NotifyChange(_IsTranslationModeEnabledArgs);
            }
        }

        private bool _IsDFSLogEnabled = false;
        /// <summary>
        /// Gets or sets a value indicating whether this instance is DFS log enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is DFS log enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsDFSLogEnabled
        {
            get { return _IsDFSLogEnabled; }
            set { _IsDFSLogEnabled = value;
                NotifyChange(_IsDFSLogEnabledArgs);
            }
        }

        private bool _IsUILinked;
        public bool WasUILinked { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether [UI linked].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [UI linked]; otherwise, <c>false</c>.
        /// </value>
        public bool IsUILinked
        {
            get
            {
                return _IsUILinked;
            }
            set
            {
                if (_IsUILinked != value)
                {
                    _IsUILinked = value;
                    // WasUILinked is updated only in binaural mode. It keeps the last binaural
                    // link state across monaural periods.
                    if (this.IsBinaural)
                    {
                        this.WasUILinked = value;
                    }
                    NotifyChange(_IsUILinkedArgs);
                }
            }
        }

        private bool _IsUILinkSuspended;
        /// <summary>
        /// Gets or sets a value indicating whether [UI link suspended].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [UI link suspended]; otherwise, <c>false</c>.
        /// </value>
        public bool IsUILinkSuspended
        {
            get
            {
                // Reads as suspended while program handling is suspended, whatever the stored flag
                // says. The setter changes only the stored flag.
                return (_IsUILinkSuspended || IsProgramHandlingSuspended);
            }
            set
            {
                if (value != _IsUILinkSuspended)
                {
                    _IsUILinkSuspended = value;
                    NotifyChange(_IsUILinkSuspendedArgs);
                }
            }
        }

    
        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>
        /// The language.
        /// </value>
        public string Language
        {
            get
            {
                // A null or empty language is resolved from the Language preference through the
                // setter, so the culture is also applied. If the preference is missing or has no
                // value, only a log entry is written and the result stays empty. The lookup is
                // then repeated on every read.
                if (string.IsNullOrEmpty(this._Language))
                {
                    PreferenceEnum defaultLanguage = this.FindPreference("Language") as PreferenceEnum;
                    if (defaultLanguage == null)
                    {
                        Logger.LogData("Session.Language: No Language key found in any of the preference files!", false);
                    }
                    else if (defaultLanguage.Value == null)
                    {
                        Logger.LogData("Session.Language: Language Prefernce was found but its value is null!", false);
                    }
                    else
                    {
                        this.Language = defaultLanguage.Value.ID;
                    }
                }
                return this._Language;
            }
            set
            {
                // The string service and the thread culture follow the language. Any failure is
                // handled here and not rethrown, which can leave _Language set while the culture
                // is unchanged.
                try
                {
                    this._Language = value;
                    this._StringServiceManager.Language = value;
                    this.SetCultureInfo(this._StringServiceManager.GetCurrentCultureID());
                    this.NotifyChange(_LanguageArgs);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
            }
        }

        /// <summary>
        /// Sets the culture info.
        /// http://msdn.microsoft.com/library/en-US/cpconselectingcultureinfo/html/cpconselectingcultureinfo.asp reads that
        /// Only try/catch CultureInfo(languageID) for 1st two characters, langpack ID's have only characters as their beginning.
        /// </summary>
        /// <param name="languageID">The language ID.</param>
        private void SetCultureInfo(string languageID)
        {
            CultureInfo culture = null;
            if (string.IsNullOrEmpty(languageID))
            {
                Logger.LogData("SetCultureInfo: LanguageID was not set! Check xlf value. Defaulting to en-US", false);
                // An empty id falls back to en-US before any CultureInfo is created.
                languageID = "en-US";
            }
            try
            {
                culture = new CultureInfo(languageID);
            }
            catch (Exception ex1)
            {
                ExceptionHandler.HandleException(ex1);
                try
                {
                    //ok, didn't work, try just 1st two characters
                    Logger.LogData("SetCultureInfo: CultureInfo creation failed. for '" + languageID + "' trying just country.", false);
                    // The fallback is the first two characters. An id shorter than two characters
                    // throws here and drops to the invariant culture.
                    culture = new CultureInfo(languageID.Substring(0, 2));
                }
                catch (Exception ex2)
                {
                    ExceptionHandler.HandleException(ex2);
                    Logger.LogData("SetCultureInfo: CultureInfo creation failed again using just 1st two characters of '" + languageID + "' trying Invariant.", false);
                    // An empty name gives the invariant culture, so culture is non-null once this
                    // point is reached.
                    culture = new CultureInfo(string.Empty);
                }
            }
            if (culture == null)
            {
                Logger.LogData("culture is null. LanguageID is '" + languageID + "'. Current Thread cultures will not be set.", false);
                return;
            }
            // Both formatting and resource lookup use the same culture.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show wireless disabled notification.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show wireless disabled notification]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowWirelessDisabledNotification
        {
            get
            {
                return _ShowWirelessDisabledNotification;
            }
            set
            {
                _ShowWirelessDisabledNotification = value;
                NotifyChange(_ShowWirelessDisabledNotificationArgs);
            }
        }

        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>The mode.</value>
        public FittingMode Mode
        {
            get
            {
                // Unless the mode is single sided, it is recomputed on every read from the
                // products' state. Values set from outside other than SingleSided are overwritten
                // on the next get.
                if (this._Mode != FittingMode.SingleSided)
                {
                    if (ActiveProductLeft != null && ActiveProductRight != null)
                    {
                        // Both products present: binaural only when each one is connected or
                        // calibrating. Otherwise monaural.
                        if ((ActiveProductLeft.IsConnected || ActiveProductLeft.State == ActiveProductState.Calibrating) &&
                            (ActiveProductRight.IsConnected || ActiveProductRight.State == ActiveProductState.Calibrating))
                        {
                            this._Mode = FittingMode.Binaural;
                        }
                        else
                        {
                            this._Mode = FittingMode.Monaural;
                        }
                    }
                    else if ((ActiveProductLeft != null && ActiveProductLeft.IsConnected) ||
                              (ActiveProductRight != null && ActiveProductRight.IsConnected))
                    {
                        // Only one product present: a single connected product also counts as
                        // binaural. With no connected product the mode is monaural.
                        this._Mode = FittingMode.Binaural;
                    }
                    else
                    {
                        this._Mode = FittingMode.Monaural;
                    }
                }
                return _Mode;
            }
            set
            {
                this._Mode = value;
                NotifyChange(_ModeArgs);
            }
        }

        public bool CanConnect
        {
            get { return _CanConnect; }
            set
            {
                _CanConnect = value;
                NotifyChange(_CanConnectNotificationArgs);
                // The Mode notification is raised too, so listeners reread Mode after
                // connectability changes.
                NotifyChange(_ModeArgs);
            }
        }

        public void SetCanConnect()
        {
            // True when at least one side is unactivated or activated but disconnected. In other
            // words, false only when both sides are activated and connected.
            CanConnect = (!LeftProductActivated || (LeftProductActivated && !ActiveProductLeft.IsConnected))
              || (!RightProductActivated || (RightProductActivated && !ActiveProductRight.IsConnected));
        }

        public bool ApplyVentCorrections
        {
            get { return _ApplyVentCorrections; }
            set
            {
                _ApplyVentCorrections = value;
                NotifyChange(_ApplyVentCorrectionsArgs);
                // Responses are reloaded on every assignment, even when the value is unchanged.
                this.ReloadResponses();
            }
        }

        /// <summary>
        /// Gets or sets the right instrument status.
        /// </summary>
        /// <value>The right instrument status.</value>
        public InstrumentStatus RightInstrumentStatus { get; set; }

        /// <summary>
        /// Gets or sets the left instrument status.
        /// </summary>
        /// <value>The left instrument status.</value>
        public InstrumentStatus LeftInstrumentStatus { get; set; }

        [DataMember]
        public string NotesContent
        {
            get { return _NotesContent; }
            set
            {
                _NotesContent = value;
                NotifyChange(_NotesContentArgs);
            }
        }

        [DataMember]
        public string NotesSubject
        {
            get { return _NotesSubject; }
            set
            {
                _NotesSubject = value;
                NotifyChange(_NotesSubjectArgs);
            }
        }

        #region binaural correction
        [DataMember]
        public short BinauralCorrection
        {
            get { return _BinauralCorrection; }
            set
            {
                if (_BinauralCorrection == value)
                {
                    return;
                }

                _BinauralCorrection = value;
                NotifyChange("BinauralCorrection");
            }
        }
        #endregion binaural correction

        #region Patches
        public Patches Patches
        {
            get
            {
                // Loaded once on first access and cached. A null result is loaded again on the
                // next read.
                if (_Patches == null)
                {
                    this._Patches = GetPatches();
                }
                return _Patches;
            }
        }
        #endregion Patches

        public Patient Patient
        {
            get { return _Patient; }
            set
            {
                _Patient = value;
                NotifyChange(_PatientArgs);
            }
        }

        public Preferences Preferences
        {
            get { return _Preferences; }
            set { _Preferences = value; }
        }

        public PediatricsPreferences PediatricsPreferences
        {
            get { return _PediatricsPreferences; }
            set { _PediatricsPreferences = value; }
        }

        public RulePreferenceValue TargetRule
        {
            get
            {
                if (this._RuleInfo == null)
                {
                    // The cast and the dereference assume the TargetRule preference exists. If it
                    // is missing, this throws.
                    PreferenceEnum defaultRule = (PreferenceEnum)FindPreference("TargetRule");
                    // Coefficients are loaded before the rule is stored, so the rule is never set
                    // without its coefficients.
                    LoadTargetCurveCoefficients(((RulePreferenceValue)defaultRule.Value));
                    this._RuleInfo = ((RulePreferenceValue)defaultRule.Value);
                }
                return this._RuleInfo as RulePreferenceValue;
            }
            set
            {
                if (value == _RuleInfo)
                {
                    // Assigning the current rule only notifies listeners. Targets are not
                    // regenerated.
                    NotifyChange(_TargetRuleArgs);
                }
                else
                {
                    // Order matters here: coefficients are loaded, then the rule is stored, then
                    // targets are regenerated. Only after that are the event and the notification
                    // raised, so handlers see the new targets.
                    LoadTargetCurveCoefficients(value);
                    this._RuleInfo = value;
                    ReGenerateTargets(true, false, false);

                    if (TargetRuleChanged != null)
                    {
                        // The rule-changed event is raised on the main thread through the thread
                        // manager.
                        Common.ThreadManager.MainThread.Invoke(TargetRuleChanged, new object[]{ this, new EventArgs() });
                    }
                    NotifyChange(_TargetRuleArgs);
                }
            }
        }

        /// <summary>
        /// Gets the stimulus type name.
        /// </summary>
        /// <value>The stimulus type name.</value>
        public object StimulusTypeName
        {
            get
            {
                if (StimulusType != StimulusTypes.ANSI)
                {
                    return _StringServiceManager.GetString("2950");
                }
                else
                {
                    return _StringServiceManager.GetString("2949");
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the stimulus.
        /// </summary>
        /// <value>The type of the stimulus.</value>
        /// <remarks>ANSI 1996 or ITU 2003</remarks>
        public StimulusTypes StimulusType
        {
            get
            {
                // The preference lookup runs on every read, even when a value is already cached.
                PreferenceEnum defaultStimulus = this.FindPreference("StimulusType") as PreferenceEnum;
                if (this._StimulusType == null && defaultStimulus != null)
                {
                    this._StimulusType = Enum.Parse(typeof(StimulusTypes), ((PreferenceValue)this.FindPreference("StimulusType").Value).ID);
                }
                if (this._StimulusType == null)
                {
                    // With neither a stored value nor a preference, ITU is returned without being
                    // cached.
                    return StimulusTypes.ITU;
                }
                return (StimulusTypes)this._StimulusType;
            }
            set
            {
                try
                {
                    if (this._StimulusType == null || value != (StimulusTypes)this._StimulusType)
                    {
                        // Gain recalculation is suspended while the stimulus data is applied. The
                        // finally block always clears it, including when the value is unchanged. A
                        // suspension set earlier by a caller is therefore also lifted.
                        IsGainsRecalculateSuspended = true;

                        this._StimulusType = value;
                        this.SetStimulusData();
                    }
                    // Listeners are notified even when the stimulus type did not change.
                    this.NotifyChange(_StimulusTypeArgs);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    IsGainsRecalculateSuspended = false;
                }
            }
        }

        /// <summary>
        /// Gets the audiogram measurement method.
        /// </summary>
        /// <value>The audiogram measurement method.</value>
        public PreferenceEnum AudiogramMeasurementMethod
        {
            get
            {
                return this.FindPreference("MeasurementMethod") as PreferenceEnum;
            }
        }

        /// <summary>
        /// Gets or sets the audiometric measurement the audiogram is measured in.
        /// </summary>
        /// <value>The audiometric measurement.</value>
        public AudiometricMeasurement AudiogramMeasuredIn
        {
            get
            {
                PreferenceEnum measuredIn = this.FindPreference("AudiometricMeasurement") as PreferenceEnum;
                if (this._AudiogramMeasuredIn == null && measuredIn != null)
                {
                    this._AudiogramMeasuredIn = Enum.Parse(typeof(AudiometricMeasurement), measuredIn.Value.ID);
                }
                // The unboxing cast throws when no value was set and the preference is missing.
                return (AudiometricMeasurement)this._AudiogramMeasuredIn;
            }
            set
            {
                this._AudiogramMeasuredIn = value;
                this.NotifyChange(_MeasuredInChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets the audiogram transducer.
        /// </summary>
        /// <value>The audiogram transducer.</value>
        public Transducer AudiogramTransducer
        {
            get
            {
                PreferenceEnum method = this.FindPreference("Transducer") as PreferenceEnum;
                if (this._Transducer == null && method != null)
                {
                    this._Transducer = Enum.Parse(typeof(Transducer), method.Value.ID);
                }
                // The unboxing cast throws when no value was set and the preference is missing.
                return (Transducer)this._Transducer;
            }
            set
            {
                this._Transducer = value;
                this.NotifyChange(_TransducerChangeArgs);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [Pediatric fitting mode is enabled].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [Pediatric fitting mode is enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool IsPediatricFittingModeEnabled
        {
            get
            {
                return _IsPediatricFittingModeEnabled;
            }
            set
            {
                if (value != _IsPediatricFittingModeEnabled)
                {
                    // No change notification is raised for this property.
                    _IsPediatricFittingModeEnabled = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is in Pediatric fitting mode].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is in Pediatric fitting mode]; otherwise, <c>false</c>.
        /// </value>
        public bool IsInPediatricFittingMode
        {
            get
            {
                // A patient's age is stored in months.
                if (this.IsPediatricFittingModeEnabled && this.Patient != null &&
                    this.Patient.AgeInMonths != -1 && 
                    this.Patient.AgeInMonths <= Pediatrics_DSL5_Age_Correction)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets the client fitting mode.
        /// </summary>
        /// <value>The client fitting mode.</value>
        public ClientFittingMode ClientFittingMode
        {
            get
            {
                return _ClientFittingMode;
            }
            set
            {
                if (value != _ClientFittingMode)
                {
                    _ClientFittingMode = value;
                    // The notification goes through the instance field, not through this object.
                    instance.NotifyChange(_ClientFittingModeArgs);
                    
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use bone conduction.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if use bone conduction; otherwise, <c>false</c>.
        /// </value>
        public bool UseBoneConduction
        {
            get
            {
                if (this._UseBoneConduction == null)
                {
                    // This assumes the preference exists and is a PreferenceBool. If it is
                    // missing, reading Value throws.
                    PreferenceBool useBoneConductionData = this.FindPreference("UseBoneConduction") as PreferenceBool;

                    this._UseBoneConduction = useBoneConductionData.Value;
                    bool tempBool = false;
                    Boolean.TryParse(_UseBoneConduction.ToString(), out tempBool);

                    // Going through the setter regenerates targets and notifies listeners on the
                    // first read.
                    UseBoneConduction = tempBool;
                }

                // Bone conduction is used only when it is enabled and the session has bone
                // conduction data.
                return ((bool)this._UseBoneConduction && this.HasBoneConduction);
            }
            set
            {
                if (this._UseBoneConduction == null || value != (bool)this._UseBoneConduction)
                {
                    this._UseBoneConduction = value;

                    // Targets are regenerated only when the value changes. Listeners are notified
                    // on every assignment.
                    ReGenerateTargets(false, false, true);
                }

                NotifyChange(_UseBoneConductionArgs);
            }
        }

        public bool ReadOnConnect
        {
            get
            {
                if (this._ReadOnConnect == null)
                {
                    PreferenceBool useReadOnConnectData = this.FindPreference("ReadOnConnect") as PreferenceBool;
                    // A missing preference is cached as false, and the preference is not looked up
                    // again.
                    this._ReadOnConnect = (useReadOnConnectData != null && useReadOnConnectData.Value);
                }

                return (bool)this._ReadOnConnect;
            }
        }
    } //public sealed partial class Session : DomainBase, ISession
}
