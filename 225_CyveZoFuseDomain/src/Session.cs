/*
 * Holds one shared fitting session as a lazily created singleton that keeps patient, preference,
 * audiogram, real-ear measurement and per-ear feature cache state. Reset either builds the first
 * instance, whose constructor runs InitializeSession, or resets the existing one in place through
 * ResetForSA, so references to Instance stay valid across resets. The session follows dirty-flag
 * events to keep its host and instrument dirty state, and it listens to Patient and
 * FittingRuleProperties changes to regenerate targets. Per-ear stores (physical-property cache,
 * RECD/REUG maps, audiograms) are cleared and then refilled with fresh empty entries, so both ears
 * always have an entry after a reset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;

using CyveZo.Fuse.Support;

using CyveZo.Fuse.DomainSupport;

using CyveZo.Fuse.Common;
using Sys = CyveZo.Fuse.Common;

using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FittingRules;

using CyveZo.Fuse.Domain.DomainSupport;

using CyveZo.Fuse.TextBaseWizard;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.FrameWorkController.Interfaces;
namespace CyveZo.Fuse.Domain
{
	#region Session
	/// <summary>
	/// Implements a singleton instance of the Session object.
	/// </summary>
	public sealed partial class Session : DomainBase, ISession
	{
		/// <summary>
		/// Cached result for IsInDesignMode; null until the first read.
		/// </summary>
		private bool? _IsInDesignMode = null;
		public bool IsInDesignMode
		{
			get
			{
				// The descriptor lookup runs only once per instance; later reads return the cached
				// value.
				if (!_IsInDesignMode.HasValue)
				{
					var descriptor = DependencyPropertyDescriptor.FromProperty(DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement));
					// Reads the default value registered for the designer property on
					// FrameworkElement rather than asking any live element.
					_IsInDesignMode = (bool)descriptor.Metadata.DefaultValue;
				}
				return _IsInDesignMode.Value;
			}
		}

		/// Occurs when this instance has connection event.  
		public event WebEventHandler HasConnectionEvent;

		// Fire an event when a product is activated.
		public event EventHandler ProductActivated;
		public event EventHandler TargetRuleChanged;
		public event EventHandler HostLoaded;
		public event EventHandler ZeroAGChanged;
		public event EventHandler OnActiveProductsCleared;
		public event EventHandler TelWirelessDisabled;
		public event EventHandler<EventArgs<EarSide>> OnActiveProductCleared;
		public event EventHandler OrderOrNumberOfProgramsChanged;
		public event EventHandler DisableUIRefreshEvent;
		public event EventHandler EnableUIRefreshEvent;
		public event EventHandler AutorelateCompleted;
		public event EventHandler SatisfyWindowClosed;
		public event Action SessionReset;
		public event Action HostSavedEvent;
		
		const int SHUTDOWN_MSG = 1025;

        /// <summary>
        /// Preference IDs, kept as constants so the lookups elsewhere use the same spelling.
        /// </summary>
        const string LOUD_TARGET_CURVE_COEF = "SuperPowerLoudTargetCurvePercent";
        const string SOFT_TARGET_CURVE_COEF = "SuperPowerSoftTargetCurvePercent";
        /// <summary>
        /// Prefix for numbered preference IDs built in GetFrequentEnvironment.
        /// </summary>
        const string FREQUENT_ENVIRONMENT_BASE = "FrequentEnvironments";
		#region Pediatrics Fitting Correction Constants
		const int Pediatrics_General_Age_Correction = 60;
		const int Pediatrics_DSL5_Age_Correction = 192;
		#endregion

		/// <summary>
		/// Public field rather than an event, so it holds one handler that a caller can replace.
		/// </summary>
		public ConfirmProcessHandler ConfirmLoadOverride;

		Process procSetUpRave;
		Process procCounselingTool;
		Process _LogWatcher;

		private readonly IStringServiceManager _StringServiceManager;

		bool? _AlwaysPromptCalibration = null;
		bool _IsInComparisonVirtualMode;
		SortedDictionary<EarSide, RealEarMeasurementData> _RECDMap;
		SortedDictionary<EarSide, RealEarMeasurementData> _REUGMap;
		/// <summary>
		/// Per-ear active products; both InitializeSession and ResetForSA set it to null.
		/// </summary>
		SortedDictionary<EarSide, ActiveProduct> _ActiveProductsMap;
		PreferenceValue _AutorelateSaveOption = null;
		PreferenceValue _CouplerType = null;
		PreferenceEnum _CommDevicePreference = null;
		bool _DoNotBootFlagSet = false;
		bool _HasWebConnection = false;
		string _InstallVersion = null;
		string _InstallMediaType = null;
		bool _IsNordicMarket = false;
		bool _IsProgramHandlingSuspended = false;
		string _Language;
		bool _ShowWirelessDisabledNotification = false;
		FittingMode _Mode;
		bool _CanConnect;
		bool _ApplyVentCorrections = false;
		string _NotesContent = null;
		string _NotesSubject = null;
		Int16 _BinauralCorrection = 0;
		Patches _Patches = null;
		Patient _Patient = null;
		object _RuleInfo = null;
		object _StimulusType = null;
		object _AudiogramMeasuredIn = null;
		object _Transducer = null;
		bool _IsPediatricFittingModeEnabled = false;
		ClientFittingMode _ClientFittingMode;
		object _UseBoneConduction = null;
		object _ReadOnConnect = null;
		object _UseGainClamping = null;
		object _UseUCL = null;
		bool _IsOneSideConnectedOneSideDisconnected = false;
		int _AssistAppVersion = 0;
		bool? _DidInitialPreferenceHas65InputLevel = null;
		FitPageViewMode _CurrentFitPageMode;
		/// <summary>
		/// Starts at Hundred; both reset paths set TargetPercentageValue back to Hundred.
		/// </summary>
		TargetPercentage _TargetPercentage = TargetPercentage.Hundred;
		/// <summary>
		/// The three audiogram sets are created once here; ReInitializeAudiograms and
		/// ReInitializeNoahAudiograms replace their entries rather than the containers.
		/// </summary>
		Audiograms _Audiograms = new Audiograms();
		Audiograms _NoahAudiograms = new Audiograms();
		Audiograms _AudiogramsCorrected = new Audiograms();
		private SysCurve _LeftEstimatedUCL = new SysCurve(CurveTypes.UCL);
		private SysCurve _RightEstimatedUCL = new SysCurve(CurveTypes.UCL);
		private SysCurve _LeftThresoldsInDBSPL = new SysCurve(CurveTypes.AirConduction);
		private SysCurve _RightThresoldsInDBSPL = new SysCurve(CurveTypes.AirConduction);
		private SysCurve _LeftHearingLossLevelInDBSPL = new SysCurve(CurveTypes.AirConduction);
		private SysCurve _RightHearingLossLevelInDBSPL = new SysCurve(CurveTypes.AirConduction);
		private ActiveProduct _TempActiveProductLeft = null;
		private ActiveProduct _TempActiveProductRight = null;
		private DirtyFlagMeasurementData _MeasurementDataDirtyFlag;

		SysCurve _WRRight = new SysCurve(CurveTypes.SpeechWR);
		SysCurve _WRLeft = new SysCurve(CurveTypes.SpeechWR);
		SysCurve _WRBinaural = new SysCurve(CurveTypes.SpeechWR);
		SysCurve _WRNRight = new SysCurve(CurveTypes.SpeechWR);
		SysCurve _WRNLeft = new SysCurve(CurveTypes.SpeechWR);
		Preferences _Preferences = new Preferences();
		PediatricsPreferences _PediatricsPreferences = new PediatricsPreferences();
		VersionInfoCollection _VersionInfoColl = new VersionInfoCollection();

		private readonly string[] _LinkableInstrumentFeatures = { "MaxVolDecreaseHI", "MaxVolIncreaseHI" };
		private readonly string[] _LinkableTSGFeatures = { "TSG.NoiseLevel", "TSG.MaxVolDecrease", "TSG.MaxVolIncrease", "TSG.ModulationLevel", "TSG.ModulationSpeed", "TSG.Steering" };

		// The singleton Session instance property.
		public static Session Instance
		{
			get
			{
				// Make sure only one thread has access.
				lock (padlock)
				{
					// Return the instance.
					return instance;
				}

			}

		}

		#region Reset
		/// <summary>
		/// Reset the session.
		/// </summary>
		public static void Reset()
		{
			// Make sure only one thread has access.
			lock (padlock)
			{
				// The constructor runs InitializeSession before the assignment, so instance is
				// still null while the first session initializes itself.
				if (instance == null)
				{
					instance = new Session();
				}
				else
				{
					// Later calls reuse the same object, so holders of a Session reference keep
					// seeing current state.
					instance.ResetForSA();
				}
			}
		}

		#endregion

		#region Clear Physical Properties Cache
		/// <summary>
		/// Clear and Init neutral cache for in-situ & TSG
		/// </summary>
		public void ClearAndInitializePhysicalPropertiesCache()
		{
			ClearAndInitializePhysicalPropertiesCache(EarSide.BOTH_EARS);
		}

		/// <summary>
		/// NO_EARS does nothing. BOTH_EARS empties the whole cache. A single ear drops only its own
		/// entry. Each then gets a new empty list.
		/// </summary>
		public void ClearAndInitializePhysicalPropertiesCache(EarSide side)
		{
			if (side == EarSide.NO_EARS)
			{
				return;
			}

			if (side == EarSide.BOTH_EARS)
			{
				CachedPhysicalPropertiesFeatures.Clear();
			}
			else if (CachedPhysicalPropertiesFeatures.ContainsKey(side))
			{
				// The entry must go before re-initializing because InitializeSessionCache adds
				// with Add, which throws on a key that is already present.
				CachedPhysicalPropertiesFeatures.Remove(side);
			}

			InitializePhysicalPropertiesCache(side);
		}
		#endregion

		#region Init Physical Properties Cache
		/// <summary>
		/// Private helper. Callers must remove the side's key first, as
		/// ClearAndInitializePhysicalPropertiesCache does, because Dictionary.Add fails on an
		/// existing key.
		/// </summary>
		private void InitializePhysicalPropertiesCache(EarSide side)
		{
			if (side == EarSide.NO_EARS)
			{
				return;
			}

			if (side == EarSide.BOTH_EARS)
			{
				// BOTH_EARS expands into the two single-ear calls, so each ear ends up with its
				// own empty list.
				InitializePhysicalPropertiesCache(EarSide.LEFT_EAR);
				InitializePhysicalPropertiesCache(EarSide.RIGHT_EAR);
			}
			else
			{
				CachedPhysicalPropertiesFeatures.Add(side, new List<IFeature>());
			}
		}
		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="Session"/> class.
		/// Private constructor to prevent instance creation by other classes.
		/// </summary>
		private Session()
		{
			// These subscriptions are added once per Session object and are not removed by
			// ResetForSA, so a reset does not duplicate them.
			DirtyFlagImpl.OnRaiseDirtyFlag += new EventHandler<DirtyFlagEventArgs>(HandleRaiseDirtyFlag);
			DirtyFlagImpl.OnClearAllDirtyFlags += new EventHandler<DirtyFlagEventArgs>(HandleClearAllDirtyFlags);

            // Must be set before InitializeSession, which passes it to the new FittingRuleManager.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            InitializeSession();
        }
		#endregion

		#region HandleClearAllDirtyFlags()
		/// <summary>
		/// Handle event raised when dirty flag cleared for all
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleClearAllDirtyFlags(object sender, DirtyFlagEventArgs args)
		{
			// All clears both flags; Host clears only the host flag and HI only the instrument
			// flag.
			if (args.dirtyFlag == DirtyFlag.All || args.dirtyFlag == DirtyFlag.Host)				
				base.IsHostDirty = false;

			if (args.dirtyFlag == DirtyFlag.All || args.dirtyFlag == DirtyFlag.HI)
				base.IsHIDirty = false;
		}
		#endregion

		#region HandleRaiseDirtyFlag()
		/// <summary>
		/// Handle event raised when dirty flag raised
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void HandleRaiseDirtyFlag(object sender, DirtyFlagEventArgs args)
		{
			// Senders that are not IDirtyFlag are ignored entirely.
			var idf = sender as IDirtyFlag;
			if (idf != null)
			{
				// In Http mode any raise, whatever its flag kind, marks both this session and the
				// sender as instrument-dirty.
				if (Instance.Mode == FittingMode.Http)
				{
					this.IsHIDirty = true;
					idf.IsHIDirty = true;
				}

				// Only All or Host raises set the host flag; an HI-only raise outside Http mode
				// changes nothing here.
				if (args.dirtyFlag == DirtyFlag.All || args.dirtyFlag == DirtyFlag.Host)
				{
					this.IsHostDirty = true;
				}
			}
		}
		#endregion

		#region InitializeIgnorePLCheck
		private void InitializeIgnorePLCheck()
		{
			// Defaults to false so that a missing or unparsable preference never leaves the
			// previous value in place.
			IgnorePrivateLabelCheck = false;
			var ignorePLChk = ConfigMan.Instance.GetAppPreference("IgnorePrivateLabelCheck");
			bool boolIgnorePLChk;
			// Only text that bool.TryParse accepts, such as "True" or "false", overrides the
			// default; "yes" or "1" leaves it false.
			if (!string.IsNullOrEmpty(ignorePLChk) && bool.TryParse(ignorePLChk, out boolIgnorePLChk))
				IgnorePrivateLabelCheck = boolIgnorePLChk; // ignore
		}
		#endregion // InitializeIgnorePLCheck

		#region InitializeSession
		/// <summary>
		/// Full first-time setup; it does nothing when IsInDesignMode is true, so designer-created
		/// sessions stay bare.
		/// </summary>
		private void InitializeSession()
		{
			//Set it to true it causes LinkInstrumentSides() call before the one sames the setting again we are 
			//not getting notification untill second time toggle
			WasUILinked = true;

			if (!IsInDesignMode)
			{
				// On the constructor path this is skipped because instance is still null at that
				// point.
				if (instance != null) instance.ClearActiveProducts();

				ActiveProgramName = string.Empty;
				BinauralCorrection = 0;
				Brand = ConfigMan.Instance.GetAppPreference("Brand");
				IsCalibrating = false;
				IsDFSLogEnabled = false;
                IsJALLERIXClosing = false;
				IsGainsRecalculateSuspended = false;
				IsLoadingFromHost = false;
				IsMPORecalculateSuspended = false;
				IsReadingFromDevice = false;
				LoadFactoryPresets = false;
				IsDAISwappingInProgress = false;
				_NotesSubject = null;
				ProductFitOnActivate = true;
				ShowWirelessDisabledNotification = true;
				RemState = RemStates.NotAvailable;
				SpeechWeightedOffsets = null;
				TimestampHIDataLeft = null;
				TimestampHIDataRight = null;
				TimestampHostData = null;
				TimestampSave = null;

                EnvironmentMapper = null;
                LegacyEnvironmentMapper = null;
                LegacyMigrateEnvironmentMapper = null;
                _ActiveProductsMap = null;
				_CommDevicePreference = null;
				_CouplerType = null;
				_HasWebConnection = false;
				_InstallVersion = null;
				IsTranslationModeEnabled = false;
				_Language = string.Empty;
				_Mode = FittingMode.Catalog;
				_NotesContent = null;
				_Patches = null;
				_RuleInfo = null;
				_StimulusType = null;
				_UseBoneConduction = null;
				_UseGainClamping = null;
				_UseUCL = null;
				_AutorelateSaveOption = null;
				IsProgramSyncInProgress = false;
				IsPasteInProgress = false;

				// The handler is detached from the old properties object before the reference is
				// dropped, so later changes on it cannot trigger target regeneration on this
				// session.
				ToggleFittingRulePropEventListeners(false);
				FittingRuleProperties = null;

				TargetPercentageValue = TargetPercentage.Hundred;

				BassController = new BASSController();
				FittingRuleManager = new FittingRuleManager(this, _StringServiceManager);

				// irrespective of old set, new patient object will be created by default
				// Have to Create patient object as some of its properties are being accessed ( get hard coded binuaral from patient example)
				Patient = new Patient();
				Preferences = new Preferences();
                TextWizardCategories = new TextWizardCategories();
				_VersionInfoColl = new VersionInfoCollection();
				_CanConnect = true;

				// Reset IgnorePLCheck
				InitializeIgnorePLCheck();
				IsPinValidRight = false;
				IsPinValidLeft = false;

				// Audiograms and Noah audiograms are rebuilt so each ear has an empty Audiogram
				// entry.
				ReInitializeAudiograms();
				ReInitializeNoahAudiograms();
				ShowNoahAudiograms = false;
				InitializeFeatureManagers();

				InitializeRealEarMeasurementData();
				IsReconfiguring = false;
				IsReOrdering = false;
				HostFittingData = null;
				RightInstrumentStatus = InstrumentStatus.FittedToUserSettings;
				LeftInstrumentStatus = InstrumentStatus.FittedToUserSettings;
				// A new dictionary is created first; the clear-and-initialize call then fills it
				// with an empty list for LEFT_EAR and one for RIGHT_EAR.
				CachedPhysicalPropertiesFeatures = new Dictionary<EarSide, List<IFeature>>();
				ClearAndInitializePhysicalPropertiesCache();
				CachedUsingInSituCurves = new Dictionary<EarSide, bool>();
				MediaPlayerManager = new DomainSupport.MediaPlayerManager();
				_ApplyVentCorrections = false;
				// NO_EARS marks that no side is being recalculated.
				IsRecalculatingSide = EarSide.NO_EARS;
			}
		} // InitializeSession
		#endregion

		#region GetFrequentEnvironment
        /// <summary>
        /// The index is zero-based while the IDs are one-based: index 0 looks up
        /// "FrequentEnvironments1" and index 2 looks up "FrequentEnvironments3".
        /// </summary>
        public PreferenceEnum GetFrequentEnvironment(int index)
        {
            if (Preferences == null)
                return null;

            string myPreferenceId = FREQUENT_ENVIRONMENT_BASE + (index + 1).ToString();
            // First throws InvalidOperationException when no preference has that ID, so the index
            // must match an existing preference. A match that is not a PreferenceEnum returns
            // null.
            return Preferences.FindAll(p => p.ID == myPreferenceId).First() as PreferenceEnum;
        }

        /// <summary>
        /// The as-cast returns null when the preference is missing or has a different type.
        /// </summary>
        private PreferenceEnum GetPreferenceEnum(string prefID)
        {
            return this.FindPreference(prefID) as PreferenceEnum;
        } // GetPreferenceEnum
        #endregion

		#region ResetForSA
		/// <summary>
		/// Reset Session for SA
		/// </summary>
		private void ResetForSA()
		{
			// Subscribers are notified before any field is cleared, so they can still read the old
			// session state.
			RaiseSessionReset();

            // Here instance is this same object, so active products are cleared before
            // _ActiveProductsMap is set to null below.
            if (instance != null) instance.ClearActiveProducts();

			IsCompModeSelected = false;
			ActiveProgramName = string.Empty;
			BinauralCorrection = 0;
			IsCalibrating = false;
			IsDFSLogEnabled = false;
			IsGainsRecalculateSuspended = false;
			IsLoadingFromHost = false;
			IsMPORecalculateSuspended = false;
			IsReadingFromDevice = false;
			LoadFactoryPresets = false;
			IsDAISwappingInProgress = false;
			_NotesSubject = null;
			ProductFitOnActivate = true;
			ShowWirelessDisabledNotification = true;
			RemState = RemStates.NotAvailable;
			SpeechWeightedOffsets = null;
			TimestampHIDataLeft = null;
			TimestampHIDataRight = null;
			TimestampHostData = null;
			TimestampSave = null;
			_IsUILinkSuspended = false;
			_IsUILinked = false;

			//Set it to true it causes LinkInstrumentSides() call before the one sames the setting again we are 
			//not getting notification untill second time toggle
			WasUILinked = true;

			_ActiveProductsMap = null;
			_CommDevicePreference = null;
			_CouplerType = null;
			_HasWebConnection = false;
			_InstallVersion = null;
			IsTranslationModeEnabled = false;
			_Language = string.Empty;
			_Mode = FittingMode.Catalog;
			_NotesContent = null;
			_Patches = null;
			_RuleInfo = null;
			_StimulusType = null;
			_UseBoneConduction = null;
			_UseGainClamping = null;
			_UseUCL = null;
			_AutorelateSaveOption = null;
			IsProgramSyncInProgress = false;
			IsPasteInProgress = false;

			TargetPercentageValue = TargetPercentage.Hundred;

			// Reset IgnorePLCheck
			InitializeIgnorePLCheck();
			IsPinValidRight = false;
			IsPinValidLeft = false;
			_CanConnect = true;
			_IsOneSideConnectedOneSideDisconnected = false;
			// Detaching must come before FittingRuleProperties is set to null, or the toggle would
			// find nothing to unsubscribe from.
			ToggleFittingRulePropEventListeners(false);
			FittingRuleProperties = null;
			FittingRuleManager = new FittingRuleManager(this, _StringServiceManager);
			// Runs after the new FittingRuleManager is created and the stimulus-type field is set
			// to null.
			SetStimulusType();

			// irrespective of old set, new patient object will be created by default
			Patient = new Patient();
			Preferences = new Preferences();

			ReInitializeAudiograms();
			InitializeFeatureManagers();
			InitializeRealEarMeasurementData();
			HostFittingData = null;
			RightInstrumentStatus = InstrumentStatus.FittedToUserSettings;
			LeftInstrumentStatus = InstrumentStatus.FittedToUserSettings;
			_ApplyVentCorrections = false;
		}
		#endregion

		#region TogglePatientEventListeners
		/// <summary>
		/// Enables or Disables PropertyChanged event handler on the Patient object.
		/// </summary>
		/// <param name="benable"></param>
		private void TogglePatientEventListeners(bool benable)
		{
			// Removal with a new delegate works because delegates compare equal by target and
			// method. Each enable must be paired with one disable, since enabling twice registers
			// the handler twice.
			if (null == Patient) return;
			if (benable)
			{
				Patient.PropertyChanged += new PropertyChangedEventHandler(OnFittingRulePropertiesChanged);
			}
			else
			{
				Patient.PropertyChanged -= new PropertyChangedEventHandler(OnFittingRulePropertiesChanged);
			}
		}
		#endregion

		#region ToggleFittingRulePropEventListeners
		/// <summary>
		/// Enables or Disables PropertyChanged event handler on the FittingRuleProperties object.
		/// </summary>
		/// <param name="enable"></param>
		private void ToggleFittingRulePropEventListeners(bool enable)
		{
			// With no properties object both enabling and disabling are no-ops, so listeners must
			// be attached after FittingRuleProperties is assigned.
			if (null == FittingRuleProperties) return;
			if (enable)
			{
				FittingRuleProperties.PropertyChanged += new PropertyChangedEventHandler(OnFittingRulePropertiesChanged);
			}
			else
			{
				FittingRuleProperties.PropertyChanged -= new PropertyChangedEventHandler(OnFittingRulePropertiesChanged);
			}
		}
		#endregion

		#region SetRealEarMeasurementData
		/// <summary>
		/// Accepts only a single ear and a type other than MEDD; all other calls are silently
		/// ignored. Any type other than REDD is handled as REUG.
		/// </summary>
		public void SetRealEarMeasurementData(EarSide side, RemDataType dataType, RealEarMeasurementData data)
		{
            if (dataType != RemDataType.MEDD && side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                if (data == null)
                {
                    // Null data resets the slot: the old object is disposed and a fresh empty one
                    // takes its place, so the slot never stays null.
                    ClearRealEarMeasurementData(side, dataType);
                    InitializeRealEarMeasurementData(side, dataType);
                }
                else
                {
                    if (dataType == RemDataType.REDD)
                    {
                        if (side == EarSide.LEFT_EAR)
                        {
                            // Contents are copied into the session's own object instead of storing
                            // the argument, so the caller keeps ownership of data.
                            this.RECDLeft.CopyFrom(data);
                        }
                        else
                        {
                            this.RECDRight.CopyFrom(data);
                        }
                    }
                    else
                    {
                        if (side == EarSide.LEFT_EAR)
                        {
                            this.REUGLeft.CopyFrom(data);
                        }
                        else
                        {
                            this.REUGRight.CopyFrom(data);
                        }
                    }
                }
            }
        }
        #endregion

        #region ClearRealEarMeasurementData
        /// <summary>
        /// Disposes the stored objects and leaves their keys mapped to null; callers refill the
        /// slots through InitializeRealEarMeasurementData. For BOTH_EARS, a missing key or a null
        /// value on either side is skipped.
        /// </summary>
        private void ClearRealEarMeasurementData(EarSide side, RemDataType dataType)
		{
			if (dataType == RemDataType.MEDD || side == EarSide.NO_EARS) return;

			if (dataType == RemDataType.REDD)
			{
				if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
				{
					if (this.RECDMap.ContainsKey(EarSide.LEFT_EAR))
					{
						if (this.RECDMap[EarSide.LEFT_EAR] != null)
						{
							this.RECDMap[EarSide.LEFT_EAR].Dispose();
							this.RECDMap[EarSide.LEFT_EAR] = null;
						}
					}
				}
				if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
				{
					if (this.RECDMap.ContainsKey(EarSide.RIGHT_EAR))
					{
						if (this.RECDMap[EarSide.RIGHT_EAR] != null)
						{
							this.RECDMap[EarSide.RIGHT_EAR].Dispose();
							this.RECDMap[EarSide.RIGHT_EAR] = null;
						}
					}
				}
			}
			else
			{
				if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
				{
					if (this.REUGMap.ContainsKey(EarSide.LEFT_EAR))
					{
						if (this.REUGMap[EarSide.LEFT_EAR] != null)
						{
							this.REUGMap[EarSide.LEFT_EAR].Dispose();
							this.REUGMap[EarSide.LEFT_EAR] = null;
						}
					}
				}
				if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
				{
					if (this.REUGMap.ContainsKey(EarSide.RIGHT_EAR))
					{
						if (this.REUGMap[EarSide.RIGHT_EAR] != null)
						{
							this.REUGMap[EarSide.RIGHT_EAR].Dispose();
							this.REUGMap[EarSide.RIGHT_EAR] = null;
						}
					}
				}
			}
		}
		#endregion

		#region InitializeRealEarMeasurementData
		/// <summary>
		/// The indexer assignment either adds the key or replaces its value, so this works both on
		/// an empty map and after ClearRealEarMeasurementData.
		/// </summary>
		private void InitializeRealEarMeasurementData(EarSide side, RemDataType dataType)
		{
			if (side == EarSide.NO_EARS || dataType == RemDataType.MEDD) return;

			if (dataType == RemDataType.REDD)
			{
				if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
				{
					this.RECDMap[EarSide.LEFT_EAR] = new RealEarMeasurementData(EarSide.LEFT_EAR, RemDataType.REDD);
				}
				if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
				{
					this.RECDMap[EarSide.RIGHT_EAR] = new RealEarMeasurementData(EarSide.RIGHT_EAR, RemDataType.REDD);
				}
			}
			else
			{
				if (side == EarSide.BOTH_EARS || side == EarSide.LEFT_EAR)
				{
					this.REUGMap[EarSide.LEFT_EAR] = new RealEarMeasurementData(EarSide.LEFT_EAR, RemDataType.REUG);
				}
				if (side == EarSide.BOTH_EARS || side == EarSide.RIGHT_EAR)
				{
					this.REUGMap[EarSide.RIGHT_EAR] = new RealEarMeasurementData(EarSide.RIGHT_EAR, RemDataType.REUG);
				}
			}
		}
		#endregion

		#region InitializeRealEarMeasurementData
		private void InitializeRealEarMeasurementData()
		{
			// Clearing first disposes the old objects before they are replaced, then both ears of
			// both types get fresh objects.
			ClearRealEarMeasurementData(EarSide.BOTH_EARS, RemDataType.REDD);
			ClearRealEarMeasurementData(EarSide.BOTH_EARS, RemDataType.REUG);

			InitializeRealEarMeasurementData(EarSide.BOTH_EARS, RemDataType.REDD);
			InitializeRealEarMeasurementData(EarSide.BOTH_EARS, RemDataType.REUG);
		}
		#endregion

		#region HasValidTSEnabled
		/// <summary>
		/// True only when both products have a TSG.Enabled feature whose value is boolean true; a
		/// missing feature or a non-bool value in either product gives false.
		/// </summary>
		private bool HasValidTSGEnabled(ActiveProduct productInSession, ActiveProduct productAddedNew)
		{
			var tsg1 = productInSession.GetGlobalProgramFeature("TSG.Enabled");
			var tsg2 = productAddedNew.GetGlobalProgramFeature("TSG.Enabled");
			return ((tsg1 != null) && (tsg1.Value is bool) && ((bool)tsg1.Value) &&
					(tsg2 != null) && (tsg2.Value is bool) && ((bool)tsg2.Value));
		} // HasValidTSGEnabled
		#endregion

		#region Noah methods

		#region ReInitializeNoahAudiograms
		/// <summary>
		/// Reinitialize Noah audiograms
		/// </summary>
		public void ReInitializeNoahAudiograms()
		{
			// Both ears are hidden again, matching the empty audiograms added below.
			ShouldShowNoahAudiogramRight = false;
			ShouldShowNoahAudiogramLeft = false;
			// If the container is null, only the show flags are reset.
			if (NoahAudiograms != null)
			{
				if (NoahAudiograms.ContainsKey(EarSide.LEFT_EAR))
				{
					// Removing first keeps the Add calls below from meeting a key that is already
					// present.
					NoahAudiograms.Remove(EarSide.LEFT_EAR);
				}

				if (NoahAudiograms.ContainsKey(EarSide.RIGHT_EAR))
				{
					NoahAudiograms.Remove(EarSide.RIGHT_EAR);
				}

				NoahAudiograms.Add(EarSide.LEFT_EAR, new Audiogram(EarSide.LEFT_EAR));
				NoahAudiograms.Add(EarSide.RIGHT_EAR, new Audiogram(EarSide.RIGHT_EAR));
			}
		}
		#endregion

		#endregion

		#region Audiogram & Bone Conductor methods

		#region ReInitializeAudiograms
		/// <summary>
		/// Reinitialize Audiograms
		/// </summary>
		public void ReInitializeAudiograms()
		{
			// Audiograms and AudiogramsCorrected are refilled together, so each has exactly a
			// LEFT_EAR and a RIGHT_EAR entry afterwards.
			if (Audiograms.ContainsKey(EarSide.LEFT_EAR))
				Audiograms.Remove(EarSide.LEFT_EAR);
			if (AudiogramsCorrected.ContainsKey(EarSide.LEFT_EAR))
				AudiogramsCorrected.Remove(EarSide.LEFT_EAR);

			if (Audiograms.ContainsKey(EarSide.RIGHT_EAR))
				Audiograms.Remove(EarSide.RIGHT_EAR);
			if (AudiogramsCorrected.ContainsKey(EarSide.RIGHT_EAR))
				AudiogramsCorrected.Remove(EarSide.RIGHT_EAR);

			Audiograms.Add(EarSide.LEFT_EAR, new Audiogram(EarSide.LEFT_EAR));
			Audiograms.Add(EarSide.RIGHT_EAR, new Audiogram(EarSide.RIGHT_EAR));

			AudiogramsCorrected.Add(EarSide.LEFT_EAR, new Audiogram(EarSide.LEFT_EAR));
			AudiogramsCorrected.Add(EarSide.RIGHT_EAR, new Audiogram(EarSide.RIGHT_EAR));
		}
		#endregion

		#region IsZeroIntensityCurve
		/// <summary>
		/// Check intensities in all frequencies to be zero
		/// </summary>
		/// <param name="curve"></param>
		/// <returns></returns>
		private static bool IsZeroIntensityCurve(SysCurve curve)
		{
			// A curve with no assigned frequencies counts as zero. A NaN value is not equal to 0,
			// so a curve reset by ResetCurve is not treated as zero.
			if (curve.AssignedFrequencies.Count > 0)
			{
				// Iterates over a copy of the keys and reads each value through the curve indexer.
				var freqs = new List<double>(curve.Pairs.Keys);
				foreach (var freq in freqs)
				{
					if (curve[freq] != 0) return false;
				}
			}

			return true;
		}
		#endregion // IsZeroIntensityCurve

		#region ResetCurve
		// Set NaN to all pair values in the given curve
		private static void ResetCurve(SysCurve curve)
		{
			if (curve.AssignedFrequencies.Count > 0)
			{
				var freqs = new List<double>(curve.Pairs.Keys);
				foreach (var freq in freqs)
				{
					curve[freq] = Double.NaN;
				}
			}
		}
		#endregion

		#endregion

        #region OnFittingRulePropertiesChanged
        /// <summary>
        /// Event is raised when ever a Fitting Rule property is changed.  Raised mostly from Question Wzard UI
        /// to indicate that the user has answered the question.
        /// </summary>
        /// <param name="e"></param>
        private void OnFittingRulePropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            // Without a target rule nothing happens, including the BirthDate handling below.
            if (null == TargetRule) // no target rule
                return;
            bool bRegen = false;
            // An experience-level change regenerates only when it comes from a Patient whose level
            // has a non-empty ID.
            if (e.PropertyName.Equals("ExperienceLevel"))
            {
                var pat = sender as Patient; // experience lvl sent from class Patient only
                if (pat != null &&
                    !String.IsNullOrEmpty(pat.ExperienceLevel.ID)) // check exist
                    bRegen = true;
            }
            // A birth-date change re-derives the client fitting mode but does not regenerate
            // targets by itself.
            if (e.PropertyName.Equals("BirthDate"))
                InitializeClientFittingMode();
            // A Fitting change regenerates only when the fitting rule manager says binaural
            // correction applies to the current target rule.
            if (e.PropertyName.Equals("Fitting")) // should apply BCM then regen TG? for target related only
                if (FittingRuleManager.CanApplyBinauralCorrection(TargetRule))
                    bRegen = true;

            // Targets are regenerated at most once per notification, even if several conditions
            // were met.
            if (bRegen) // regenerate targets
                this.ReGenerateTargets(false, false, false);
        }
        #endregion
	}
	#endregion
}
