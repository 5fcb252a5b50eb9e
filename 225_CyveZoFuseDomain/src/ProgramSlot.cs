/*
 * Holds one numbered program slot of a product being fitted: the environments the slot may offer,
 * at most one Program, and the rules that choose that program's environment and reset its
 * features. SetProgram and ClearProgram swap the program, move this slot's event handlers onto it,
 * and raise ProgramChangedEvent, marshalled to the main thread when needed. Environment choice
 * goes through SetCurrentEnvironment, which falls back through an all-around ID, the default name,
 * an alternate and the first listed environment, then applies TSG rules. A validated environment
 * change on the program starts InitialFit, which resets features, initializes EVFT gains and picks
 * a compression mode, reading shared state from the Session singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using System.Threading;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// A slot is active only while it holds a program; the environments list outlives program swaps
    /// and is disposed only with the slot.
    /// </summary>
    public class ProgramSlot: DomainBase, IProgramSlot
    {
        /// <summary>
        /// Changed only through SetProgram and ClearProgram, so that handler wiring, change events
        /// and IsActive notifications stay in step with it.
        /// </summary>
        private Program _Program;
        /// <summary>
        /// Starts enabled; for auto programs SetProgram forces it to true and ClearProgram forces
        /// it to false.
        /// </summary>
        private bool _IsHIEnabled = true;
        private bool _IsAvailable = true;
        /// <summary>
        /// Raw flag; the IsUnavailableEnvironmentsAllowed getter also treats suspended program
        /// handling in the session as permission.
        /// </summary>
        private bool _IsUnavailableEnvironmentsAllowed = false;
        private ObservableList<Environment> _Environments;

        private readonly IFrameWorkController _FrameWorkController;
        /// <summary>
        /// May be null after the first and third constructors; InitialFit adopts the program's
        /// active product here when it is still unset. ClearProgram asks the framework controller
        /// to remove the program only when this is set.
        /// </summary>
        private ActiveProduct _Owner;

        public event EventHandler<EventArgs<Environment, Environment>> CurrentEnvironmentChanged;
        public event EventHandler<EventArgs<Program, Program>> ProgramChangedEvent;
        /// <summary>
        /// A public delegate field, not an event; it is invoked when an environment is assigned
        /// while the slot has no program, so a listener can create one.
        /// </summary>
        public EventHandler<EventArgs<Environment>> OnProgramRequest;

        private List<string> _EnvironmentExcludes = new List<string>();
        private List<string> _EnvironmentIncludes = new List<string>();

        /// <summary>
        /// Base constructor used by the others: it starts with an empty environment list and no
        /// program, so IsActive is false until SetProgram runs.
        /// </summary>
        public ProgramSlot(int slotIndex, IFrameWorkController frameWorkController)
        {
            this.Environments = new ObservableList<Environment>();
            _FrameWorkController = frameWorkController;
            this.SlotIndex = slotIndex;
        }

        /// <summary>
        /// Builds a fresh Program for the owner at this slot index and installs it. The environment
        /// list is still empty here, so any environment the new program carries is resolved against
        /// an empty list.
        /// </summary>
        public ProgramSlot(int slotIndex, ActiveProduct owner, IFrameWorkController frameWorkController) : this(slotIndex, frameWorkController)
        {
            _FrameWorkController = frameWorkController;
            _Owner = owner;
            var program = new Program(owner, Session.Instance, null, slotIndex);
            SetProgram(program);
        }

        /// <summary>
        /// Environments are added before SetProgram so that resolving the program's environment by
        /// ID can find them in this slot.
        /// </summary>
        public ProgramSlot(int slotIndex, IEnumerable<Environment> environments, Program program, IFrameWorkController frameWorkController) : this(slotIndex, frameWorkController)
        {
            this.Environments.AddRange(environments);
            SetProgram(program);
        }

        #region Properties

        [DataMember]
        public Program Program
        {
            get
            {
                return _Program;
            }
        }

        /// <summary>
        /// Reads through to the program's environment, so it is null whenever the slot has no
        /// program.
        /// </summary>
        [DataMember]
        public Environment CurrentEnvironment
        {
            get
            {
                if (_Program != null) return _Program.Environment;
                return null;
            }
            // Null assignments are ignored. Assigning the environment the program already has does
            // nothing; any other value is resolved by ID through SetCurrentEnvironment, which may
            // pick a different instance or a fallback.
            set
            {
                if (value != null)
                {
                    if (_Program == null)
                    {
                        // With no program there is nothing to change, so the request is handed to
                        // OnProgramRequest subscribers instead.
                        if (OnProgramRequest != null) OnProgramRequest(this, new EventArgs<Environment>(value));
                    }
                    else if (_Program.Environment != value)
                    {
                        SetCurrentEnvironment(value.ID);
                    }
                }
            }
        }

        [HIDataMember]
        public bool IsHIEnabled
        {
            get
            {
                return _IsHIEnabled;
            }
            set
            {
                _IsHIEnabled = value;
                NotifyChange("IsHIEnabled");
            }
        }

        public bool IsAvailable
        {
            get
            {
                return _IsAvailable;
            }
            set
            {
                _IsAvailable = value;
                NotifyChange("IsAvailable");
            }
        }

        public string AutoProgramType { get; set; }

        /// <summary>
        /// True for any non-empty AutoProgramType; SetProgram and ClearProgram use it to switch
        /// IsHIEnabled along with the program.
        /// </summary>
        public bool IsAutoProgram
        {
            get
            {
                return !String.IsNullOrEmpty(AutoProgramType);
            }
        }

        public bool IsActive
        {
            get
            {
                return _Program != null;
            }
        }

        public bool IsInvisibleEnvironmentsAllowed { get; set; }

        /// <summary>
        /// Consulted by EnvironmentsContains; while the session suspends program handling, hidden
        /// environments count as selectable even if the flag was never set.
        /// </summary>
        internal bool IsUnavailableEnvironmentsAllowed
        {
            get
            {
                return _IsUnavailableEnvironmentsAllowed || Session.Instance.IsProgramHandlingSuspended;
            }
            set
            {
                _IsUnavailableEnvironmentsAllowed = value;
            }
        }

        /// <summary>
        /// The list can be replaced, even with null; AddIncludesExcludes then skips adding excludes
        /// rather than failing.
        /// </summary>
        public List<string> EnvironmentExcludes
        {
            get
            {
                return _EnvironmentExcludes;
            }
            set
            {
                _EnvironmentExcludes = value;
            }
        }

        public List<string> EnvironmentIncludes
        {
            get { return _EnvironmentIncludes; }
            set { _EnvironmentIncludes = value; }
        }

        public string DefaultEnvironmentName { get; set; }

        /// <summary>
        /// Holds every environment known to the slot, visible or not; visibility is checked only by
        /// EnvironmentsContains.
        /// </summary>
        [DataMember]
        public ObservableList<Environment> Environments
        {
            get
            {
                return _Environments;
            }
            internal set
            {
                _Environments = value;
                NotifyChange("Environments");
            }
        }

        public int SlotIndex { get; set; }

        #endregion


        #region IDisposable

        /// <summary>
        /// The program is cleared first, while subscribers are still attached, so they receive the
        /// final ProgramChangedEvent and IsActive notification. Only after that are the
        /// environments disposed and all three handler references dropped.
        /// </summary>
        public override void Dispose()
        {
            ClearProgram();
            base.Dispose();
            Environments.ForEach(e => e.Dispose());
            Environments.Clear();
            CurrentEnvironmentChanged = null;
            ProgramChangedEvent = null;
            OnProgramRequest = null;
        }

        #endregion


        /// <summary>
        /// Selects DefaultEnvironmentName; if it is not selectable, the same fallback chain as any
        /// other missing environment applies. Without a program nothing changes.
        /// </summary>
        public void ResetEnvironment()
        {
            this.SetCurrentEnvironment(DefaultEnvironmentName);
        }


        #region Program

        /// <summary>
        /// Each handler is removed before it is added, so calling this twice leaves exactly one
        /// subscription per event rather than two.
        /// </summary>
        public void SetProgramBindings()
        {
            if (_Program == null) return;
            _Program.ValidateEnvironmentChanged -= Program_ValidateEnvironmentChanged;
            _Program.ValidateEnvironmentChanged += Program_ValidateEnvironmentChanged;
            _Program.EnvironmentChanged -= Program_EnvironmentChanged;
            _Program.EnvironmentChanged += Program_EnvironmentChanged;
            _Program.OnEnvironmentRequest -= Program_OnEnvironmentRequest;
            _Program.OnEnvironmentRequest += Program_OnEnvironmentRequest;
        }


        /// <summary>
        /// Must run before _Program is replaced, or the old program keeps calling this slot's
        /// handlers.
        /// </summary>
        public void ClearProgramBindings()
        {
            if (_Program == null) return;
            _Program.EnvironmentChanged -= Program_EnvironmentChanged;
            _Program.ValidateEnvironmentChanged -= Program_ValidateEnvironmentChanged;
            _Program.OnEnvironmentRequest -= Program_OnEnvironmentRequest;
        }

        /// <summary>
        /// Searches environments whose required features include "Tel". "TelecoilLoopMPlusT" wins
        /// when it is among them; otherwise the first match is returned. With no list or no match,
        /// the method still returns that same constant ID.
        /// </summary>
        public string GetTCoilEnvironmentID()
        {
            if (Environments != null)
            {
                var available = Environments.Where(e => e.RequiredFeatureNames != null && e.RequiredFeatureNames.Contains("Tel"));
                if (available.Any())
                {
                    // if still Telecoil is defined, return the Telecoil environment first ( usually Master Hearing)
                    var env = available.FirstOrDefault(e => e.ID == "TelecoilLoopMPlusT");
                    if (env != null)
                    {
                        return "TelecoilLoopMPlusT";
                    }
                    else
                    {
                        return available.First().ID;
                    }
                }
            }
            return "TelecoilLoopMPlusT";
        }

        /// <summary>
        /// Ends with a program environment chosen from this slot's list whenever possible. Example:
        /// "Basic" is requested but not selectable, the program already has an environment, and the
        /// product's AllAroundId names another ID, so that environment is used. If AllAroundId is
        /// "Basic" itself, the default name, then the requested ID's alternate, then the first
        /// listed environment are tried in turn.
        /// </summary>
        public void SetCurrentEnvironment(string environment)
        {
            if (Program != null)
            {
                // Visibility rules apply here: an existing but invisible environment is treated as
                // missing unless invisible or unavailable environments are allowed.
                if (EnvironmentsContains(environment))
                {
                    Program.Environment = GetEnvironment(environment);
                }
                else
                {
                    var isMappedToAllAround = false;
                    var product = Program.GetActiveProduct();
                    // The all-around remap happens only when the program already has an
                    // environment; on a first assignment the request goes straight to the
                    // default-name fallback.
                    if (product != null && this.CurrentEnvironment != null)
                    {
                        // Usecase: If you can't find the Environment we map to default levle 1 The is not mapping to that and causing issues
                        if (environment == "Basic" || environment == "NaturalDirectionality")
                        {
                            if (product.AllAroundId != environment)
                            {
                                Program.Environment = GetEnvironment(product.AllAroundId);
                                isMappedToAllAround = true;
                            }
                        }
                    }

                    if (!isMappedToAllAround)
                    {
                        if (EnvironmentsContains(DefaultEnvironmentName))
                        {
                            Program.Environment = GetEnvironment(DefaultEnvironmentName);
                        }
                        else if (GetAlternateEnvironment(environment) != null)
                        {
                            Program.Environment = GetAlternateEnvironment(environment);
                        }
                        else
                        {
                            Program.Environment = Environments[0];           // or whatever environment property is in the slot (may not be!!!) 
                        }
                    }

                    // The replacement is logged on each fallback path, including the all-around
                    // remap.
                    Logger.LogData(string.Format("The environment being set [{0}] to the slot is not available. Environment reset to {1}.", environment, Program.Environment), false);
                }
                // TSG rules run after both the direct and the fallback path. Feature values are
                // rewritten only outside device reads, host loads, reconfiguring and reordering,
                // so values loaded from those sources are kept; enable states are still adjusted.
                var enforceTsg = !(Session.Instance.IsReadingFromDevice || Session.Instance.IsLoadingFromHost || Session.Instance.IsReconfiguring || Session.Instance.IsReOrdering);
                EnforceTsgFeatureRules(enforceTsg);
            }
        }

        /// <summary>
        /// Merges IDs into the include or exclude list chosen by listType. A null input list does
        /// nothing, IDs already present are skipped, so repeated calls never duplicate, and a null
        /// target list silently drops the IDs.
        /// </summary>
        internal void AddIncludesExcludes(List<string> environmentIncludesExcludes, EnvironmentListType listType)
        {
            // Only add if there are some includes/excludes.
            if (environmentIncludesExcludes != null)
            {
                foreach (var environmentID in environmentIncludesExcludes)
                {
                    if (listType == EnvironmentListType.EXCLUDES)
                    {
                        if (this.EnvironmentExcludes != null && !this.EnvironmentExcludes.Contains(environmentID))
                        {
                            this.EnvironmentExcludes.Add(environmentID);
                        }
                    }
                    else
                    {
                        if (this.EnvironmentIncludes != null && !this.EnvironmentIncludes.Contains(environmentID))
                        {
                            this.EnvironmentIncludes.Add(environmentID);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Event arguments carry the new program first and the old second. Off the main thread the
        /// event is handed to the main thread's Invoke and this call returns without raising it
        /// directly, so subscribers run on the main thread only when
        /// ThreadManager.MainThread.Invoke dispatches there.
        /// </summary>
        private void OnProgramChanged(Program oldProgram)
        {
            if (ProgramChangedEvent != null)
            {
                if (Thread.CurrentThread != ThreadManager.MainThread.Thread)
                {
                    ThreadManager.MainThread.Invoke(this.ProgramChangedEvent, this, new EventArgs<Program, Program>(_Program, oldProgram));
                    return;
                }
                ProgramChangedEvent(this, new EventArgs<Program, Program>(_Program, oldProgram));
            }

        }

        /// <summary>
        /// Should set a program without fitting it. Fitting will be done only 
        /// if it is required from the Presentation level.
        /// </summary>
        /// <param name="program"></param>
        public void SetProgram(Program program, bool clearBindings = true)
        {
            // A null program means the slot is emptied, with the same effects as ClearProgram,
            // including disposal of the old program.
            if (program == null) 
            {
                ClearProgram();
                return;
            }

            Program oldProgram = _Program;
            // Passing false leaves the old program's handlers attached to this slot.
            if (clearBindings) 
            {
                ClearProgramBindings();
            }
            // The field is set before the environment is resolved because SetCurrentEnvironment
            // works on Program. Handlers are attached only afterwards, so events raised while the
            // environment is being set are not routed to this slot and do not start InitialFit.
            _Program = program;
            if (program.Environment != null) SetCurrentEnvironment(program.Environment.ID);
            SetProgramBindings();
            if (IsAutoProgram) IsHIEnabled = true;

            // Listeners are told after bindings and HI state are updated, so they see the slot in
            // its new state.
            OnProgramChanged(oldProgram);
            NotifyChange("IsActive");
        }

        /// <summary>
        /// Runs even when the slot is already empty, still raising ProgramChangedEvent with a null
        /// old program and notifying IsActive.
        /// </summary>
        public void ClearProgram()
        {
            Program oldProgram = _Program;
            if (_Program != null)
            {
                if (_FrameWorkController != null && _Owner != null)
                {
                    // While the owning product is being disposed the framework controller is not
                    // asked to remove the program; the program object itself is still disposed.
                    if (!_Owner.IsDisposing)
                    {
                        _FrameWorkController.RemoveProgram(_Program.Side, _Program.ProgramIndex);
                    }
                }
                _Program.Dispose();
            }
            _Program = null;
            this.NotifyChange("CurrentEnvironment");
            // An auto program slot is disabled when it loses its program, mirroring SetProgram
            // forcing it on.
            if (IsAutoProgram) IsHIEnabled = false;

            OnProgramChanged(oldProgram);
            NotifyChange("IsActive");
        }

        #endregion // Program

        #region Initial Fit

        /// <summary>
        /// Performs the initial fit for the program assigned to the slot.
        /// </summary>
        public void InitialFit()
        {
            // A slot with no current environment is not fitted here; it only gets its default
            // environment. Since CurrentEnvironment is derived from the program, a slot without a
            // program also ends in this branch.
            if (CurrentEnvironment == null)
            {
                ResetEnvironment();
                return;
            }

            if (Program == null)
            {
                return;
            }

            try
            {
                // Between setting IsFitting and the finally block, any exception, including the
                // null product case below, goes to ExceptionHandler, and the finally block still
                // clears both flags, synchronizes and raises the fitted event.
                this.ClearEnvironmentsSuffix();
                this.Program.IsFitting = true;
                this.Program.IsInitialFitInProgess = true;
                var product = Program.GetActiveProduct();
                if (product == null)
                {
                    throw new Exception("Active Prodcut is null in Program Slot Initial Fit Method.");
                }

                if (this._Owner == null)
                {
                    this._Owner = product;
                }

                // Read before OriginalCompressionMode is cleared further down; with no saved mode,
                // the patient's experience level decides, as in NextCompressionMode.
                var compressionMode = Program.OriginalCompressionMode ?? NextCompressionMode;

                // Order matters: off values for features the environment lacks are pushed first,
                // then the target rule, then per-feature defaults, and only then feature managers
                // and EVFT, which read the reset values.
                InitializeDefaultValuesForDefeaturedFeatures();

                Program.InitializeTargetRuleForInititalFit();

                AgeGroupDefaults defaultAgeGroup = null;
                // Pediatric defaults apply only in pediatric fitting mode with a concrete client
                // fitting mode; otherwise ResetFeaturesToDefaults receives null and uses factory
                // or model defaults.
                if (Session.Instance.IsInPediatricFittingMode && Session.Instance.ClientFittingMode != ClientFittingMode.None)
                {
                    defaultAgeGroup = Session.Instance.PediatricsPreferences.GetAgeGroupDefaults(Session.Instance.ClientFittingMode);
                }
                ResetFeaturesToDefaults(product, defaultAgeGroup);

                this.CurrentEnvironment.Features.ProcessFeatureManagers();

                var audiogram = Session.Instance.Audiograms[product.EarSide];

                InitializeEVFT(audiogram);

                // Mic-dependent features are explicitly enabled here rather than derived from
                // TSG.MicEnabled; later environment changes rerun the TSG rules, which re-derive
                // them.
                SetFeatureEnableForTsgMic(value: true);

                // Gains are forced only when the product has Satisfy enabled and the program holds
                // no Satisfy current gains yet.
                if (product.IsSatisfyEnabled) 
                { 
                    if (!this.Program.SatisfyCurrentGains.Any())
                    {
                        this.Program.ForceToReCalculateGains(SatisfyCurves.SatisfyEarGain);     // if crossing a Satisfy boundary in a fresh fitting, gains are needed for SatisfyCurrentGains
                    }
                }
                this.Program.OriginalCompressionMode = null;

                // Compression mode is left alone under factory presets or DSL5 pediatric age
                // correction. When this side, or both ears, is being recalculated, the current
                // mode is reassigned as is; otherwise the captured mode is applied only if
                // CanSetCompressionMode allows it.
                if (!Session.Instance.LoadFactoryPresets && !Session.Instance.ShouldApplyDSL5PediatricAgeCorrection())
                {
                    if (Session.Instance.IsRecalculatingSide == EarSide.BOTH_EARS || Session.Instance.IsRecalculatingSide == Program.Side)
                    {
                        this.Program.CurrentCompressionMode = Program.CurrentCompressionMode;
                    }
                    else
                    {
                        this.Program.CurrentCompressionMode = CanSetCompressionMode(compressionMode) ? compressionMode : Program.CurrentCompressionMode;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHandler.HandleException(exception);
            }
            finally
            {
                if (Program != null)
                {
                    Program.IsFitting = false;
                    Program.IsInitialFitInProgess = false;
                    Program.Synchronize();
                    Program.RaiseFittedEvent();
                }
            }
        }

        /// <summary>
        /// Check can be applied to change the compression mode
        /// </summary>
        /// <param name="cm"></param>
        /// <returns></returns>
        private bool CanSetCompressionMode(CurveCompressionMode cm)
        {
            // True only when the mode would change, the owner is already fitted, and the session
            // is neither reading from the device nor loading from the host, with no transfer in
            // progress. Any exception while evaluating yields false so fitting continues.
            bool result = false;
            try
            {
                var session = Session.Instance;
                result = this.Program.CurrentCompressionMode != cm &&
                              _Owner.IsFitted &&
                              !session.IsReadingFromDevice &&
                              !this.Program.FrameWorkController.IsTransferInProgress &&
                              !session.IsLoadingFromHost;
            }
            catch // Something is wrong and we don't want to know about it, but we don't want to stop fitting.
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Walks every feature of the current environment and picks a value per feature: skip,
        /// force off, delegate to the framework controller, or choose among factory, pediatric and
        /// model defaults. A continue inside the switch moves on to the next feature, not out of
        /// the switch.
        /// </summary>
        private void ResetFeaturesToDefaults(ActiveProduct ap, AgeGroupDefaults defaultAgeGroup)
        {
            var pref = Session.Instance.FindPreference("UseFactorySettings") as PreferenceBool;
            var useFactorySettingsOn = (pref != null) && pref.Value;
            foreach (var feature in this.CurrentEnvironment.Features)
            {
                var fv = feature.Value;
                if (fv == null) continue;

                // Removes binaural condition when fitting monaural
                if (ap.IsInitialFitInProgress && fv.NeedsBinaural && !Session.Instance.IsE2EEnabledFittingInProgress() && fv.DataType != "Enum")
                {
                    SetFeatureValueToItsOffValue(fv);
                    continue;
                }

                // DE50483 -For Tailor Made strategy, AFx Dfs Init Free is OFF and disabled but still has Init Free as default value. To fix this issue
                // setting AfxDfsInitFree to false if it is disabled(this api is called only when feature is None and not enabled by default).
                if (fv.ID == "AfxdfsInitFree" && fv.Value != null && fv.Enabled == false)
                {
                    continue;
                }

                // While any side is being recalculated the compression mode feature keeps its
                // value; InitialFit handles the mode separately.
                if (fv.ID == "JALLERIX.CompressionMode" && Session.Instance.IsRecalculatingSide != EarSide.NO_EARS)
                {
                    continue;
                }

                #region Reset To ClientFitting Default Values

                // Stays null unless pediatric defaults apply. NaturalDirectionality gets a
                // pediatric default only in the CyveZoGuideNaida client fitting mode.
                FeatureValue defaultValue = null;
                if (defaultAgeGroup != null)
                {
                    // Fix: DE28472 - EDIT: For Natural Directionality, default mode is OP for Pediatrics, hence effect value wasnt showing up. Fixed it.
                    if (fv.ID != "NaturalDirectionality" || Session.Instance.ClientFittingMode == ClientFittingMode.CyveZoGuideNaida)
                    {
                        defaultValue = Session.Instance.GetDefaultFeatureValueForPediatric(this.CurrentEnvironment.ID, feature.Key);
                    }
                }

                #endregion

                var featureId = feature.Key;
                switch (featureId)
                {
                    case "VolumeControl":
                        // While a temporary product is being created, VolumeControl keeps whatever
                        // value it has.
                        if (_FrameWorkController == null || !_FrameWorkController.IsTempProductCreationInProgress)
                        {
                            // On a refit, an enabled or disabled VC state is carried over as true
                            // or false; undefined or disabled state, and an initial fit, use the
                            // model default.
                            if (ap != null && !ap.IsInitialFitInProgress)       // Need to keep user's VC setting in Refit.
                            {
                                var state = ap.GetVCState();
                                if (state == VCState.Undefined || state == VCState.Disabled)
                                    fv.Value = fv.DefaultFeatureValue;          // Set the default value.
                                else
                                {
                                    var isOn = (state == VCState.Enabled);
                                    fv.Value = isOn;
                                }
                            }
                            else
                            {
                                fv.Value = fv.DefaultFeatureValue;          // Set the default value.
                            }
                        }
                        break;
                    case "DFS":
                        // DFS is reset by the framework controller for this program's side and
                        // index, with the pediatric default when present; without a controller it
                        // keeps its value.
                        if (_FrameWorkController == null)
                        {
                            continue;
                        }
                        _FrameWorkController.ResetAfxDFSFeatureToDefault(Program.Side, Program.ProgramIndex, defaultValue);
                        break;
                    case "EVFT.ReserveGain":
                        if (_FrameWorkController == null)
                        {
                            continue;
                        }
                        // The ideal reserve gain is read from the instrument for the product's
                        // ear; a null answer keeps the current value.
                        var idealGain = _FrameWorkController.GetInstrumentFeature(ap.EarSide, "EVFT.ReserveGain");
                        if (idealGain == null)
                        {
                            continue; // default value is set in model 
                        }
                        feature.Value.Value = idealGain;
                        break;
                    default:
                        // Factory values win only when the UseFactorySettings preference is on and
                        // the session is loading factory presets. A pediatric default is used only
                        // if its value ID exists in this feature's Values; otherwise the model
                        // default applies.
                        if (useFactorySettingsOn && Session.Instance.LoadFactoryPresets)
                        {
                            feature.Value.Value = feature.Value.DefaultFactoryFeatureValue;
                        }
                        else if (defaultValue != null && feature.Value.Values.ContainsKey(defaultValue.FeatureValueId))
                        {
                            feature.Value.Value = feature.Value.Values[defaultValue.FeatureValueId];
                        }
                        else
                        {
                            feature.Value.Value = feature.Value.DefaultFeatureValue;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// This function return the environment feature for the specified feature id
        /// IFeature is read-only and it will be overriden when it is in the Program.
        /// </summary>
        /// <param name="featureId">The feature id we are looking forwhich could be found in Environment.Features </param>
        /// <returns>returns the feature from Environment.Features if exist; otherwise, return null</returns>
        public IFeature GetEnvironmentFeatureById(string featureId)
        {
            // Returns null unless there is a current environment with a feature table holding the
            // ID, so callers only need a null check.
            if (this.CurrentEnvironment != null &&
                 this.CurrentEnvironment.Features != null &&
                  this.CurrentEnvironment.Features.ContainsKey(featureId))
            {
                return this.CurrentEnvironment.Features[featureId];
            }
            return null;
        }

        /// <summary>
        /// Returns the environment description
        /// </summary>
        /// <returns>returns the environment description</returns>
        public ObjectName GetEnvironmentDescription()
        {
            if (_Program != null)
            {
                if (_Program.Environment != null)
                {
                    return _Program.Environment.Description;
                }
            }
            return null;
        }

        /// <summary>
        /// Checks the slot just before the given index in the product's AvailablePrograms; index 2,
        /// for example, looks at slot 1. Index zero or below, a null product, or an empty previous
        /// slot all give false. The passed index is used, not this slot's SlotIndex.
        /// </summary>
        public bool IsPreviousProgramDAI(ActiveProduct product, int currentSlotIndex)
        {
            if (currentSlotIndex <= 0)
            {
                return false;
            }

            if (product == null)
            {
                return false;
            }

            var prevSlot = product.AvailablePrograms[currentSlotIndex - 1];

            return (prevSlot != null) && (prevSlot.Program != null) && (prevSlot.Program.IsDAIProgram);
        }
        #endregion

        // this method will reset the values of the available environemnts in the current program slot
        public void ResetAllFeaturesValue()
        {
            // Applies only to a program with an environment and a feature table; features with a
            // null value are skipped.
            if (this.Program == null || this.Program.Environment == null || this.Program.Environment.Features == null) return;
            ActiveProduct programActiveProduct = Program.GetActiveProduct();
            if (programActiveProduct != null)
            {
                foreach (KeyValuePair<string, Feature> kvpFeatureEntry in (from kp in this.Program.Environment.Features let fvalue = kp.Value where fvalue != null where fvalue.Value != null select kp))
                {
                    string featureOffValue = null;
                    // A stored off value counts only when the feature ID appears in both the
                    // product's off values and its full feature set; the first entry's value is
                    // taken.
                    if (programActiveProduct.ProgramFeaturesOffValues.ContainsKey(kvpFeatureEntry.Key) && programActiveProduct.AllFeatures.ContainsKey(kvpFeatureEntry.Key))
                    {
                        featureOffValue = programActiveProduct.ProgramFeaturesOffValues[kvpFeatureEntry.Key].ElementAt(0).Value;
                    }
                    // Fix for DesireI: parameter values are not correct after turning off (no effect) wind noise reduction
                    // Nothing to do if the _ProgramFeaturesOffValues has the feature name in it but the stored value it corresponds to a 
                    // value not in the current environment. This will happen with DesireI and WindNoiseReduction when the offValue is AdaptiveMild and the current
                    // environment is MultiMic
                    if (featureOffValue == null || (kvpFeatureEntry.Value.Values != null && kvpFeatureEntry.Value.Values.All(v => v.Value.RatatoskID != featureOffValue)))
                    {
                        featureOffValue = GetFeatureOffValue(kvpFeatureEntry.Value);
                    }
                    if (featureOffValue != null)
                    {
                        // Only features for which some off value was found are sent, addressed by
                        // the feature's RatatoskID on this program's side and index.
                        this._FrameWorkController.SetFeatureOnProgram(Program.Side, Program.ProgramIndex, kvpFeatureEntry.Value.RatatoskID, featureOffValue);
                    }
                }
            }
        }

        /// <summary>
        /// Built-in off values keyed by RatatoskID: "Afxdfs.Mode" and "DFS" map to their "Off"
        /// entry, "Expansion" to its "Mild" entry. Any other feature, a missing entry or missing
        /// values gives null.
        /// </summary>
        private string GetFeatureOffValue(Feature feature)
        {
            if (feature == null || string.IsNullOrWhiteSpace(feature.RatatoskID))
            {
                return null;
            }

            string offValue = null;
            switch (feature.RatatoskID)
            {
                case "Afxdfs.Mode":
                    //No break here
                case "DFS":
                    if (feature.Values == null)
                    {
                        break;
                    }
                    if (!feature.Values.ContainsKey("Off"))
                    {
                        break;
                    }
                    offValue = feature.Values["Off"].FeatureValueId;
                    break;

                case "Expansion":
                    if (feature.Values != null && feature.Values.ContainsKey("Mild"))
                    {
                        offValue = feature.Values["Mild"].FeatureValueId;
                    }
                    break;
                default:
                    break;
            }

            return offValue;
        }

        /// <summary>
        /// Takes the first entry of the product's off values for the feature's ID: its key must
        /// name a feature and its value the off value, and both must be non-empty. Nothing happens
        /// without a program, a current environment, a framework controller or an off-value entry.
        /// </summary>
        public void SetFeatureValueToItsOffValue(Feature feature)
        {
            if (this.Program == null || this.CurrentEnvironment == null || feature == null)
            {
                return;
            }
            ActiveProduct programActiveProduct = this.Program.GetActiveProduct();
            if (programActiveProduct != null && this._FrameWorkController != null && programActiveProduct.ProgramFeaturesOffValues.ContainsKey(feature.ID))
            {
                Dictionary<string, string> offValues = programActiveProduct.ProgramFeaturesOffValues[feature.ID];
                string featureID = offValues.ElementAt(0).Key;
                string featureOffValue = offValues.ElementAt(0).Value;

                if (string.IsNullOrEmpty(featureID) == false && string.IsNullOrEmpty(featureOffValue) == false)
                {
                    // A feature with a value list changes only if the off value is one of its
                    // keys; otherwise the value stays as it was.
                    if (feature.Values != null)
                    {
                        // An enumerated feature.
                        if (feature.Values.ContainsKey(featureOffValue) == true)
                        {
                            feature.Value = feature.Values[featureOffValue];
                        }
                    }
                    else
                    {
                        // A Boolean or int feature
                        if (feature.DataType == "Boolean")
                        {
                            feature.Value = Convert.ToBoolean(featureOffValue);
                        }
                        // This might be a int - such as ReverbFilterThreshold
                        else if (feature.DataType == "Int32")
                        {
                            feature.Value = Convert.ToInt32(featureOffValue);
                        }
                        else
                        {
                            feature.Value = featureOffValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each feature with a product off value, the off value is pushed to the framework
        /// controller only when the current environment lacks the feature, both by feature key and
        /// by the entry's RatatoskID. A matching RatatoskID alone is enough to skip it.
        /// </summary>
        internal void InitializeDefaultValuesForDefeaturedFeatures()
        {
            if (this.Program == null || this.CurrentEnvironment == null)
            {
                return;
            }
            ActiveProduct programActiveProduct = this.Program.GetActiveProduct();
            if (programActiveProduct != null && this._FrameWorkController != null)
            {
                // get the list of the ofFvalues
                foreach (KeyValuePair<string, Dictionary<string, string>> kvpEntry in programActiveProduct.ProgramFeaturesOffValues)
                {
                    bool isfvalueNeedToBeSet = !this.CurrentEnvironment.Features.ContainsKey(kvpEntry.Key);
                    var fExist = this.CurrentEnvironment.Features.Values.ToList().Exists(fv => fv.RatatoskID == kvpEntry.Value.ElementAt(0).Key);
                    // if the feature exists in the environment then we don't want to set a value
                    if (fExist)
                    {
                        continue;
                    }
                    // Check if is already existing in the model - need to be done instead of the feature
                    if (isfvalueNeedToBeSet)
                    {
                        this._FrameWorkController.SetFeatureOnProgram(programActiveProduct.EarSide, this.Program.ProgramIndex, kvpEntry.Value.ElementAt(0).Key, kvpEntry.Value.ElementAt(0).Value);
                    }
                }
            }
        }

        /// <summary>
        /// Both EVFT features are initialized and then pushed to the framework controller under
        /// their side, program index and RatatoskID when a controller is attached; a feature that
        /// is not an EVFT instance is skipped. The PNR one gets no audiogram. Syncing with PNR runs
        /// last, so it sees both results.
        /// </summary>
        public void InitializeEVFT(Audiogram audiogram)
        {
            if (CurrentEnvironment == null || CurrentEnvironment.Features == null)
            {
                return;
            }

            if (CurrentEnvironment.Features.ContainsKey("EVFT.Volume.GainDepths"))
            {
                var feature = this.CurrentEnvironment.Features["EVFT.Volume.GainDepths"];
                var feat = feature as CyveZo.Fuse.DomainFeatures.EVFT;
                if (feat != null)
                {
                    var loadInitial = false;
                    // The volume gains load their initial input during a client fitting mode or a
                    // factory preset load; the PNR gains below load it only for factory presets.
                    if (Session.Instance.ClientFittingMode != ClientFittingMode.None || Session.Instance.LoadFactoryPresets)
                    {
                        // Normal ReFit we need to load the input count from the Program prior to SmartFitStep recalculations from EnvironmentChange
                        // this is int the unit test that sets the environment
                        loadInitial = true;
                    }

                    feat.Initialize(audiogram, this.CurrentEnvironment.ID, this.CurrentEnvironment.Features, loadInitial);
                    if (feature.FrameWorkController != null)
                    {
                        feature.FrameWorkController.SetFeatureOnProgram(feature.Side, feature.ProgramIndex, feature.RatatoskID, feature.Value);
                    }
                }
            }

            if (CurrentEnvironment.Features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                var feature = this.CurrentEnvironment.Features["EVFT.PNR.GainDepths"];
                var feat = feature as CyveZo.Fuse.DomainFeatures.EVFT;
                if (feat != null)
                {
                    //we don't have a gain-freq chart for the PNR
                    feat.Initialize(null, this.CurrentEnvironment.ID, this.CurrentEnvironment.Features, Session.Instance.LoadFactoryPresets);
                    if (feature.FrameWorkController != null)
                    {
                        feature.FrameWorkController.SetFeatureOnProgram(feature.Side, feature.ProgramIndex, feature.RatatoskID, feature.Value);
                    }
                }
            }

            EVFT2AndPNRManager.SyncEVFTWithPNR(CurrentEnvironment, false);
        }

        /// <summary>
        /// The source environment is found regardless of visibility, but its alternate must pass
        /// the same selectable check as EnvironmentsContains; otherwise null.
        /// </summary>
        public Environment GetAlternateEnvironment(string id)
        {
            Environment environment = GetEnvironment(id);
            if (environment != null &&
                !string.IsNullOrEmpty(environment.AlternateEnviromentID) &&
                EnvironmentsContains(environment.AlternateEnviromentID))
            {
                return GetEnvironment(environment.AlternateEnviromentID);
            }
            return null;
        }

        /// <summary>
        /// Lookup by ID with no visibility filter, unlike EnvironmentsContains.
        /// </summary>
        public Environment GetEnvironment(string id)
        {
            return Environments.Find(e => e.ID == id);
        }

        /// <summary>
        /// An environment counts only if its ID matches and it is visible, or invisible
        /// environments are allowed, or unavailable ones are allowed, including while the session
        /// suspends program handling.
        /// </summary>
        private bool EnvironmentsContains(string id)
        {
            return Environments.Exists(e => e.ID == id &&
                                            (e.IsVisible || IsInvisibleEnvironmentsAllowed || IsUnavailableEnvironmentsAllowed));
        }

        private void ClearEnvironmentsSuffix()
        {
            Environments.ForEach(e => e.Suffix = string.Empty);
        }

        private void SetFeatureEnable(string featureId, bool enableOrDisable)
        {
            if (string.IsNullOrWhiteSpace(featureId)) return;
            var feature = GetEnvironmentFeatureById(featureId);
            if (feature != null)
            {
                feature.Enabled = enableOrDisable;
            }
        }

        /// <summary>
        /// Does nothing when the environment has no TSG.Enabled feature, including the
        /// mic-dependent enable sync at the end. With TSG on, TeleCoilNoiseReduction is disabled;
        /// with updateValues, Expansion goes to Mild if offered, else Off, EVFT.Mode to Volume,
        /// NoiseTracker to Off, and the volume gain depths are zeroed.
        /// </summary>
        public void EnforceTsgFeatureRules(bool updateValues = false)
        {
            var tsgEnable = GetEnvironmentFeatureById("TSG.Enabled");
            if (tsgEnable == null)
            {
                return;
            }
            if ((bool)tsgEnable.Value)
            {
                SetFeatureEnable("TeleCoilNoiseReduction", false);
                if (updateValues)
                {

                    var expansionMode = "Off";
                    var expansion = GetEnvironmentFeatureById("Expansion");
                    if (expansion != null && expansion.Values.ContainsKey("Mild"))
                    {
                        expansionMode = "Mild";
                    }
                    SetFeatureToOneOfItsValues("Expansion", expansionMode);
                    SetFeatureToOneOfItsValues("EVFT.Mode", "Volume");
                    SetFeatureToOneOfItsValues("NoiseTracker", "Off");
                    ZeroOutSmartGain();
                }
            }
            SetFeatureEnableForTsgMic();            // in case TSG enables or disables MicEnabled while already in the middle of a refit
        }

        /// <summary>
        /// An explicit value wins. Otherwise the state is taken from TSG.MicEnabled, but only if
        /// that feature exists and is enabled; if not, the five dependent features keep their
        /// enable state.
        /// </summary>
        public void SetFeatureEnableForTsgMic(bool? value = null)
        {
            if (!value.HasValue)
            {
                var tsgMic = GetEnvironmentFeatureById("TSG.MicEnabled");
                if (tsgMic != null && tsgMic.Enabled)
                {
                    value = (bool)tsgMic.Value;
                }
            }
            if (!value.HasValue) return;
            SetFeatureEnable("Expansion", value.Value);
            SetFeatureEnable("NoiseTracker", value.Value);
            SetFeatureEnable("BeamWidthLevel", value.Value);
            SetFeatureEnable("WindNoiseReduction.Mode", value.Value);
            SetFeatureEnable("EVFT.Volume.GainDepths", value.Value);
        }

        /// <summary>
        /// The volume gain depths value is replaced by a new array of zeros; without that feature
        /// nothing changes.
        /// </summary>
        private void ZeroOutSmartGain()
        {
            var evft = GetEnvironmentFeatureById("EVFT.Volume.GainDepths");
            if (evft == null)
            {
                return;
            }
            var zeros = new[] { 0, 0, 0, 0, 0, 0, 0 };
            evft.Value = zeros.ToArray();
        }

        /// <summary>
        /// A missing feature, or a value ID the feature does not offer, is ignored without error.
        /// </summary>
        public void SetFeatureToOneOfItsValues(string featureId, string featureValueId)
        {
            var feature = GetEnvironmentFeatureById(featureId);
            if (feature != null)
            {
                SetFeatureToOneOfItsValues(feature, featureValueId);
            }
        }

        private void SetFeatureToOneOfItsValues(IFeature feature, string featureValueId)
        {
            if (feature == null || !feature.Values.Keys.Contains(featureValueId))
            {
                return;
            }
            feature.Value = feature.Values[featureValueId];
        }

        /// <summary>
        /// False whenever the slot has no program or the program has no environment.
        /// </summary>
        public bool IsEnvironmentHasDirectionalitySetToBass()
        {
            var result = false;
            if (_Program != null && _Program.Environment != null)
            {
                return DataConversions.EnvironmentHasDirectionalitySetToBass(_Program.Environment);
            }

            return result;
        }

        public CurveCompressionMode NextCompressionMode
        {
            get
            {
                // Only the "ExperienceLinear" experience level maps to Linear; every other level
                // gives WDRC.
                return Session.Instance.Patient.ExperienceLevel.ID == "ExperienceLinear" ? CurveCompressionMode.Linear : CurveCompressionMode.WDRC;
            }
        }

        #region Private Event Handlers


        /// <summary>
        /// ValidateEnvironmentChanged triggers only the initial fitting. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Program_ValidateEnvironmentChanged(object sender, EventArgs<Environment, Environment> e)
        {
            // No fit starts without a framework controller, or while the owning product's own
            // initial fit is in progress; a slot without an owner is always fitted here.
            if (this._FrameWorkController != null)
            {
                // Fit only the stand alone slot Or Program is set before fitting
                if ((_Owner == null) || (_Owner != null && !_Owner.IsInitialFitInProgress))
                {
                    this.InitialFit();
                }
            }
        }

        /// <summary>
        /// This method is triggered from ValidateEnvironmentChanged.
        /// When this method called you are certain that the fitting is finished.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Program_EnvironmentChanged(object sender, EventArgs<Environment, Environment> e)
        {
            // The program's event arguments are forwarded unchanged, so listeners see the same old
            // and new environments the program reported.
            if (this.CurrentEnvironmentChanged != null)
            {
                this.CurrentEnvironmentChanged(this, e);
            }
            this.NotifyChange("CurrentEnvironment");
        }

        private void Program_OnEnvironmentRequest(object sender, EventArgs<Environment> e)
        {
            // Routed through the property setter, so a request for the environment the program
            // already has does nothing and any other is resolved by ID with fallbacks.
            this.CurrentEnvironment = e.Value;
        }

        #endregion
    }
}
