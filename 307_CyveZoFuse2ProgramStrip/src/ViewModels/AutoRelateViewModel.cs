/*
 * Copies fitting settings from one chosen source program to the chosen destination programs on the
 * right ear, the left ear or both, and backs the dialog that drives this. InitializeAsync captures
 * each ear's active product and decides which options can be offered. CreateProgramList then
 * builds one row per program position, and UpdateFrequencyLoweringEnabled runs last because it
 * reads the source row. FromCommand and the row flags pick the source and destinations.
 * AutoRelateCommand passes the source index and the destination indices per side to
 * ApplyAutoRelate, publishes AutoRelateEvent, and closes the dialog unless Save mode is set. For a
 * binaural run, compression limit values are cached in fields before either side is written and
 * restored afterwards, and ApplyAutoRelate reads them through GetSourceCompressionLimitValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.ComponentModel;
using Prism.Regions;
using Prism.Events;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.ProgramStrip.Support;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse2.Controls.Support;
using System.Windows.Input;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.ProgramStrip.ViewModels
{
    public class AutoRelateViewModel : BaseViewModel, INavigationAware
    {
        /// <summary>
        /// Display fragments used when building row labels: SPACE_PLUS_SPACE joins the TSG text and
        /// the environment name in GetEnvironmentName, and PROGRAMINDEX_FORMAT turns program index
        /// 3 into " 3: ".
        /// </summary>
        private const string SPACE_PLUS_SPACE = " + ";
        private const string PROGRAMINDEX_FORMAT = " {0}: ";
        /// <summary>
        /// Used only when the right and left environment names differ, giving "RightName |
        /// LeftName". Matching names are shown once instead.
        /// </summary>
        private const string BINAURAL_FORMAT = "{0} | {1}";

        /// <summary>
        /// Injected services. _Session supplies each side's active product plus the session rules
        /// (fitting type restrictions, TSG editing restriction, CanModifySession) that gate the
        /// command.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPIAutoRelateHandler _AutoRelateHandler;
        private readonly IFittingAPIFeaturesHandler _FeatureHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIGainHandler _GainHandler;
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Captured in InitializeAsync with an "as ActiveProduct" cast, so either one is null when
        /// that side has no product of that type. GetMaxPrograms, feature support checks and the
        /// per-side destination lists all depend on these fields.
        /// </summary>
        private ActiveProduct _RightProduct;
        private ActiveProduct _LeftProduct;
        /// <summary>
        /// Set in OnNavigatedTo from the "Mode" parameter. When true, the dialog is left open after
        /// an auto-relate run, including one that ended with an exception.
        /// </summary>
        private bool _IsInSave = false;
        /// <summary>
        /// Per-side compression limit values cached only for a binaural run while limit mode is
        /// enabled. They are taken before either side is written and cleared by
        /// RestoreValuesForCompressionLimit, so both sides copy and end with the values read before
        /// the run began.
        /// </summary>
        private FeatureValue _CachedCompressionLimitValueRight;
        private FeatureValue _CachedCompressionLimitValueLeft;
        /// <summary>
        /// One row per program position. Each row carries the source and destination flags and a
        /// per-side presence for its ProgramIndex. Sorted by ProgramIndex once built.
        /// </summary>
        private List<AutoRelateProgramViewModel> _AutoRelatePrograms;
        /// <summary>
        /// The parameter is the ear side to apply to. A binaural value runs right then left, and a
        /// null value is never executable.
        /// </summary>
        public DelegateCommand<EarSide?> AutoRelateCommand { get; private set; }
        public DelegateCommand<int?> FromCommand { get; private set; }
        public DelegateCommand<int?> ToCommand { get; private set; }
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Each option has two flags. "Enabled" means the option can be offered, and "Included"
        /// means the user ticked it. The public Included getters combine the two.
        /// </summary>
        private bool _IsCompressionModeEnabled;
        private bool _IsCompressionModeIncluded;
        private bool _IsCompressionLimitModeEnabled;
        private bool _IsCompressionLimitModeIncluded;
        /// <summary>
        /// Fixed in the constructor from the ShowSoundShaper preference and never changed
        /// afterwards.
        /// </summary>
        private readonly bool _IsFrequencyLoweringVisible;
        private bool _IsFrequencyLoweringEnabled;
        private bool _IsFrequencyLoweringIncluded;
        private string _ApplyFrequencyLoweringTooltip;
        private string _FrequencyLoweringFeatureTooltip;


        public List<AutoRelateProgramViewModel> AutoRelatePrograms
        {
            get => _AutoRelatePrograms;
            private set
            {
                SetProperty(ref _AutoRelatePrograms, value);
            }
        }

        /// <summary>
        /// Gains start included. Changing this flag copies its new value into IsMPOIncluded, so
        /// unticking gains also unticks MPO. MPO can still be re-ticked on its own afterwards.
        /// </summary>
        private bool _IsGainsIncluded = true;
        public bool IsGainsIncluded
        {
            get => _IsGainsIncluded;
            set
            {
                if (SetProperty(ref _IsGainsIncluded, value))
                {
                    IsMPOIncluded = _IsGainsIncluded;
                }
            }
        }

        private bool _IsMPOIncluded = true;
        public bool IsMPOIncluded
        {
            get => _IsMPOIncluded;
            set
            {
                SetProperty(ref _IsMPOIncluded, value);
            }
        }

        /// <summary>
        /// Overwritten in InitializeProperties with whether the session fitting type is CROS. The
        /// default true only holds until then.
        /// </summary>
        private bool _IsCrosFitting = true;
        public bool IsCrosFitting
        {
            get => _IsCrosFitting;
            set
            {
                SetProperty(ref _IsCrosFitting, value);
            }
        }

        public bool IsCompressionModeEnabled
        {
            get => _IsCompressionModeEnabled;
            set
            {
                // IsCompressionModeIncluded is computed from this flag, so its change is raised
                // here too. This keeps bound checkboxes in step.
                if (SetProperty(ref _IsCompressionModeEnabled, value))
                {
                    RaisePropertyChanged("IsCompressionModeIncluded");
                }
            }
        }

        /// <summary>
        /// Reads false while the option is disabled, without touching the stored choice. Example:
        /// the field is true and the option is disabled, so the getter gives false; once the option
        /// is enabled again it gives true.
        /// </summary>
        public bool IsCompressionModeIncluded
        {
            get => IsCompressionModeEnabled && _IsCompressionModeIncluded;
            set
            {
                SetProperty(ref _IsCompressionModeIncluded, value);
            }
        }

        public bool IsCompressionLimitModeEnabled
        {
            get => _IsCompressionLimitModeEnabled;
            set
            {
                // Enabled only while the source program is in linear compression, as decided by
                // IsProgramSlotInLinearCompressionMode after the list is built and after each
                // FromCommand.
                if (SetProperty(ref _IsCompressionLimitModeEnabled, value))
                {
                    RaisePropertyChanged("IsCompressionLimitModeIncluded");
                }
            }
        }

        public bool IsCompressionLimitModeIncluded
        {
            get => IsCompressionLimitModeEnabled && _IsCompressionLimitModeIncluded;
            set
            {
                SetProperty(ref _IsCompressionLimitModeIncluded, value);
            }
        }

        public bool IsFrequencyLoweringVisible => _IsFrequencyLoweringVisible;

        public bool IsFrequencyLoweringEnabled
        {
            get => _IsFrequencyLoweringEnabled;
            set
            {
                // The Included getter depends on this value, so its change notification is raised
                // as well.
                if (SetProperty(ref _IsFrequencyLoweringEnabled, value))
                {
                    RaisePropertyChanged("IsFrequencyLoweringIncluded");
                }
            }
        }

        public bool IsFrequencyLoweringIncluded
        {
            // ApplyAutoRelate checks this combined value, so a disabled option never copies
            // frequency lowering even if the stored choice is true.
            get => IsFrequencyLoweringEnabled && _IsFrequencyLoweringIncluded;
            set
            {
                SetProperty(ref _IsFrequencyLoweringIncluded, value);
            }
        }

        /// <summary>
        /// Holds the explanation shown when frequency lowering is blocked by TSG on a destination.
        /// UpdateFrequencyLoweringEnabled resets it to null whenever the option is not blocked.
        /// </summary>
        public string ApplyFrequencyLoweringTooltip 
        {
            get => _ApplyFrequencyLoweringTooltip;
            set
            {
                SetProperty(ref _ApplyFrequencyLoweringTooltip, value);
            }
        }

        public bool IsInSave
        {
            get => _IsInSave;
            set
            {
                SetProperty(ref _IsInSave, value);
            }
        }

        /// <summary>
        /// Built lazily from the display name of the source program's FreqLow.Level feature, taking
        /// the right side first and then the left. It stays null, and is retried on each read,
        /// until such a feature is found. Once built it is reused even after the source row
        /// changes.
        /// </summary>
        private string FrequencyLoweringFeatureTooltip
        {
            get
            {
                if (string.IsNullOrEmpty(_FrequencyLoweringFeatureTooltip))
                {
                    var feature = SourceProgramFrequencyLoweringFeature(EarSide.Right) ?? SourceProgramFrequencyLoweringFeature(EarSide.Left);
                    if (feature != null)
                    {
                        _FrequencyLoweringFeatureTooltip = $"Cannot include {GetString(feature.FeatureStringId).StringValue} when\u00A0AutoRelating settings\u00A0because it will change TSG settings on one of the AutoRelated\u00A0programs. Please AutoRelate {GetString(feature.FeatureStringId).StringValue} settings\u00A0in an office visit with the patient present.";
                    }
                }
                return _FrequencyLoweringFeatureTooltip;
            }
        }

        /// <summary>
        /// Finds the source row, then the program with the same ProgramIndex on the given side, and
        /// returns that program's FreqLow.Level feature. Returns null when the side has no product,
        /// no row is marked as source, the program is missing or is not a Program, or the feature
        /// is absent.
        /// </summary>
        private Feature SourceProgramFrequencyLoweringFeature(EarSide side)
        {
            Feature feature = null;
            var session = (side == EarSide.Right) ? _Session.RightActiveProduct : _Session.LeftActiveProduct;
            var sourceProgram = AutoRelatePrograms?.FirstOrDefault(p => p.IsSourceProgram);

            if (session != null && sourceProgram != null)
            {
                int sourceProgramIndex = sourceProgram.ProgramIndex;
                var selectedSourceProgram = session.AllPrograms.FirstOrDefault(s => s.ProgramIndex == sourceProgramIndex) as Program;
                feature = selectedSourceProgram?.Features?.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
            }
            return feature;
        }

        /// <summary>
        /// Returns false only when the side has a product, the source program's frequency lowering
        /// is on, and at least one destination row maps to a program on this side with TSG turned
        /// on. It returns true when the side has no product. Example: the source is at a
        /// non-"LevelOff" level and destination 2 has TSG on, so the result is false.
        /// </summary>
        private bool CanApplyFrequencyLowering(EarSide side)
        {
            bool result = true;
            var product = side == EarSide.Right ? _Session.RightActiveProduct : _Session.LeftActiveProduct;
            if (product != null)
            {
                var sourceProgramFeature = SourceProgramFrequencyLoweringFeature(side);
                FeatureValue frequencyLoweringValue = sourceProgramFeature?.FeatureValue as FeatureValue;
                if (IsFrequencyLoweringOn(frequencyLoweringValue) && AutoRelatePrograms.Any(p =>
                {
                    bool hasTSG = false;
                    // Only destination rows are checked. The row's ProgramIndex is looked up on
                    // this side's product, and a missing program counts as TSG off through
                    // IsTSGOn's null check.
                    if (p?.IsDestinationProgram == true)
                    {
                        int targetProgramIndex = p.ProgramIndex;
                        var targetProgram = product.AllPrograms.FirstOrDefault(t => t.ProgramIndex == targetProgramIndex) as Program;
                        hasTSG = IsTSGOn(targetProgram);
                    }
                    return hasTSG;
                }))
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// True only when the program declares TSG.Enabled and the feature handler returns a boxed
        /// bool that is true. Any other value type, or a null value, reads as off.
        /// </summary>
        private bool IsTSGOn(Program targetProgram)
        {
            if (targetProgram == null || !targetProgram.HasFeature("TSG.Enabled"))
            {
                return false;
            }
            var tsgValue = _FeatureHandler.GetProgramFeatureById(targetProgram.Side, "TSG.Enabled", targetProgram.ProgramIndex);

            return tsgValue != null && tsgValue.FeatureValue != null && tsgValue.FeatureValue is bool && (bool)tsgValue.FeatureValue == true;
        }

        /// <summary>
        /// Recomputes whether frequency lowering can be included. It is supported when either
        /// product supports FreqLow.Level. Under a TSG editing restriction it is blocked if either
        /// side fails CanApplyFrequencyLowering. Runs at the end of InitializeAsync and again
        /// whenever a row's source or destination flag changes.
        /// </summary>
        private async Task UpdateFrequencyLoweringEnabled()
        {
            string tooltip = null;
            bool isfrequencyLoweringEnabled =
                await DoesProductSupportThisFeature(_RightProduct, "FreqLow.Level") ||
                await DoesProductSupportThisFeature(_LeftProduct, "FreqLow.Level");

            if (isfrequencyLoweringEnabled && _Session.IsTsgEditingRestricted())
            {
                // Both sides are checked. A side without a product passes, so only sides that have
                // a product can block the option.
                if (!CanApplyFrequencyLowering(EarSide.Left) || !CanApplyFrequencyLowering(EarSide.Right))
                {
                    isfrequencyLoweringEnabled = false;
                    tooltip = FrequencyLoweringFeatureTooltip;
                }
            }

            IsFrequencyLoweringEnabled = isfrequencyLoweringEnabled;
            // Clearing the stored choice when the option is turned off means re-enabling it later
            // does not bring back an earlier tick.
            if (isfrequencyLoweringEnabled == false)
            {
                IsFrequencyLoweringIncluded = false;
            }

            ApplyFrequencyLoweringTooltip = tooltip;
        }

        /// <summary>
        /// First asks the feature handler for the advanced features of that ear's current program.
        /// If the feature is not there, it scans every program of the product. Returns false for a
        /// null product.
        /// </summary>
        private async Task<bool> DoesProductSupportThisFeature(ActiveProduct activeProduct, string featureId)
        {
            var hasFeature = false;
            if (activeProduct != null)
            {
                var capabilities = await _FeatureHandler.GetCurrentProgramFeatures(activeProduct.EarSide, UICategories.AdvancedFeature, false);
                if (capabilities?.FirstOrDefault(x => x.FeatureID == featureId) != null)
                {
                    hasFeature = true;
                }
                else
                {
                    foreach (Program program in activeProduct.AllPrograms)
                    {
                        if (program.HasFeature(featureId))
                        {
                            hasFeature = true;
                            break;
                        }
                    }
                }
            }
            return hasFeature;
        }

        /// <summary>
        /// Any connection status change, on either side, cancels the dialog through CancelCommand.
        /// That publishes AutoRelateEvent(false) and then closes.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            CancelCommand?.Execute(null);
        }

        /// <summary>
        /// IsFromToolBarMenu defaults to true and is cleared here, so it stays true only when the
        /// view model is shown without going through this dialog-open path.
        /// </summary>
        public override async Task OnDialogOpened(IDialogParameters parameters)
        {
            await base.OnDialogOpened(parameters);

            IsFromToolBarMenu = false;
        }

        private bool _IsFromToolBarMenu = true;
        public bool IsFromToolBarMenu
        {
            get => _IsFromToolBarMenu;
            set
            {
                SetProperty(ref _IsFromToolBarMenu, value);
            }
        }

        /// <summary>
        /// Only stores services, fixes frequency lowering visibility and builds the commands.
        /// Products and rows are loaded later in InitializeAsync.
        /// </summary>
        public AutoRelateViewModel(
            IFittingAPISessionPropertiesHandler session,
            IStringServiceManager stringService,
            CyveZo.Fuse3.Dialogs.Interfaces.ICyveZoDialogService cyvezoDialogService,
            IFittingAPIProgramsHandler programsHandler,
            IFittingAPIAutoRelateHandler autoRelateHandler,
            IFittingAPIFeaturesHandler featureHandler,
            IEventAggregator eventAggregator,
            ICyveZoLogger logger,
            IRegionManager regionManager,
            IFittingAPIGainHandler gainHandler,
            IPreferenceService preferenceService) : base(stringService, cyvezoDialogService)
        {
            _Session = session;
            _ProgramsHandler = programsHandler;
            _AutoRelateHandler = autoRelateHandler;
            _FeatureHandler = featureHandler;
            _Logger = logger;
            _RegionManager = regionManager;
            _GainHandler = gainHandler;
            _EventAggregator = eventAggregator;
            var showSoundShaperPref = preferenceService.GetPreference("ShowSoundShaper");
            var showSoundShaper = preferenceService.GetValue<bool>("ShowSoundShaper");
            // Example: with no ShowSoundShaper preference stored, the option is visible whatever
            // GetValue returns. With the preference stored and false, it is hidden.
            _IsFrequencyLoweringVisible = showSoundShaper || showSoundShaperPref == null;    // if there is a preference then let the FeatureStrip handle the show/hide for TSG
            InitializeCommands();
        }

        public override void Initialize()
        {
            base.Initialize();
            // Registers the string ids in RunTimeStringIDs so GetString can resolve them for
            // labels and tooltips.
            AddStrings(typeof(RunTimeStringIDs));
        }

        /// <summary>
        /// The order matters. Products must be captured before CreateProgramList, because
        /// GetMaxPrograms reads the fields. Rows must exist before UpdateFrequencyLoweringEnabled,
        /// which looks up the source row, and the TSG restriction is applied only in that final
        /// step.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Raised because strings were added in Initialize after bindings may already have read
            // them.
            RaisePropertyChanged("Strings");
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChanged);

            _RightProduct = _Session?.RightActiveProduct as ActiveProduct;
            _LeftProduct = _Session?.LeftActiveProduct as ActiveProduct;

            await InitializeProperties();
            await CreateProgramList();
            await UpdateFrequencyLoweringEnabled();
        }

        public override async Task OnDialogShown()
        {
            await base.OnDialogShown();
            // Re-evaluates the command once the dialog is visible, so the buttons reflect the
            // state loaded during initialization.
            AutoRelateCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Every property change on this view model re-evaluates AutoRelateCommand, so ticking or
        /// unticking an option immediately enables or disables the apply buttons.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            AutoRelateCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets option availability from product support only. Compression mode is offered when
        /// either product supports more than one compression mode. Compression limit mode starts
        /// off and is decided in CreateProgramList once the source row is known.
        /// </summary>
        private async Task InitializeProperties()
        {
            IsCrosFitting = _Session.FittingType == FittingTypes.CROS;

            var isFrequencyLoweringEnabled = 
                await DoesProductSupportThisFeature(_RightProduct, "FreqLow.Level") ||
                await DoesProductSupportThisFeature(_LeftProduct, "FreqLow.Level");
            IsFrequencyLoweringEnabled = isFrequencyLoweringEnabled;
            IsCompressionModeEnabled = (_RightProduct?.SupportsMultipleCompressionModesInCurrentConfiguration ?? false) ||
                _LeftProduct?.SupportsMultipleCompressionModesInCurrentConfiguration == true;
            IsCompressionLimitModeEnabled = false;     // initialize this always to false
        }

        private void InitializeCommands()
        {
            // The async handlers are run through the Await extension. FromCommand and ToCommand
            // have no CanExecute predicate, so they can always execute.
            AutoRelateCommand = new DelegateCommand<EarSide?>((c) => OnAutoRelateCommandExecuted(c).Await(), AutoRelateCommandCanExecute);
            FromCommand = new DelegateCommand<int?>(OnFromCommandExecute);
            ToCommand = new DelegateCommand<int?>(OnToCommandExecute);
            CancelCommand = new DelegateCommand(() => OnCancelCommandExecuted().Await());
        }

        /// <summary>
        /// Collects destination indices per side, applies them side by side, and publishes
        /// AutoRelateEvent(true) only if nothing throws. Any exception is logged as a warning and
        /// rethrown. The finally block still closes the dialog unless IsInSave is set. A null side
        /// becomes EarSide.None.
        /// </summary>
        private async Task OnAutoRelateCommandExecuted(EarSide? side)
        {
            var usableSide = side.HasValue ? side.Value : EarSide.None;
            try
            {
                if (AutoRelatePrograms != null)
                {
                    var sourceProgram = AutoRelatePrograms.FirstOrDefault(p => p.IsSourceProgram);

                    // With no source row there is nothing to copy from. The exception reaches the
                    // catch below, is logged and rethrown, and the dialog still closes.
                    if (sourceProgram == null) { throw new ApplicationException("STOP THE MADNESS - NO ORIGIN PROGRAM FOUND FOR AUTO RELATE!!!"); }

                    int sourceIndex = sourceProgram.ProgramIndex;
                    var programsToRelate = AutoRelatePrograms.Where(t => t.IsDestinationProgram);

                    var availableProgramSlotsLeft = new List<int>();
                    var availableProgramSlotsRight = new List<int>();

                    // The same indices go into both lists, gated only by whether that side has a
                    // product, not by the row's per-side presence. Example: destinations 2 and 3
                    // with both products present give [2, 3] for each side.
                    foreach (var program in programsToRelate)
                    {
                        if (program.IsDestinationProgram)
                        {
                            if (_RightProduct != null) { availableProgramSlotsRight.Add(program.ProgramIndex); }
                            if (_LeftProduct != null) { availableProgramSlotsLeft.Add(program.ProgramIndex); }
                        }
                    }

                    // Caching happens before either side is written, and restoring happens after
                    // both, so the second side copies the same limit values as the first.
                    if (usableSide.IsBinaural() && IsCompressionLimitModeEnabled)
                    {
                        CacheOriginalValuesForCompressionLimit(sourceIndex);
                    }

                    // Right is applied before left. A failure on the right side therefore leaves
                    // the left side untouched.
                    if (usableSide.ContainsSide(EarSide.Right))
                    {
                        await ApplyAutoRelate(EarSide.Right, sourceIndex, availableProgramSlotsRight);
                    }
                    if (usableSide.ContainsSide(EarSide.Left))
                    {
                        await ApplyAutoRelate(EarSide.Left, sourceIndex, availableProgramSlotsLeft);
                    }

                    if (usableSide.IsBinaural() && IsCompressionLimitModeEnabled)
                    {
                        await RestoreValuesForCompressionLimit(sourceIndex);
                    }

                    _EventAggregator.GetEvent<AutoRelateEvent>().Publish(true);
                }
            }
            catch
            {
                _Logger.Log($"AutoRelate - OnAutoRelateCommandExecuted() exception", Category.Warn);
                throw;
            }
            finally
            {
                // In Save mode the dialog is left open here, whether the run succeeded or threw.
                if (!IsInSave)
                {
                    await RaiseRequestClose(null);
                }
            }
        }

        /// <summary>
        /// Reads left then right. Each side needs an active product and a program with sourceIndex,
        /// because First throws when no program matches.
        /// </summary>
        private void CacheOriginalValuesForCompressionLimit(int sourceIndex)
        {
            CacheOriginalValuesForCompressionLimit(EarSide.Left, sourceIndex);
            CacheOriginalValuesForCompressionLimit(EarSide.Right, sourceIndex);
        }

        private void CacheOriginalValuesForCompressionLimit(EarSide side, int sourceIndex)
        {
            var product = side == EarSide.Right ? _Session.RightActiveProduct : _Session.LeftActiveProduct;

            var sourceProgram = product.AllPrograms.First(sp => sp.ProgramIndex == sourceIndex) as Program;
            if (side == EarSide.Left)
            {
                // Read from the program's in-memory feature list. The value is null when the
                // program lacks CompressionLimitMode.
                _CachedCompressionLimitValueLeft = GetProgramFeatureValue(sourceProgram, "CompressionLimitMode");
            }
            else if (side == EarSide.Right)
            {
                _CachedCompressionLimitValueRight = GetProgramFeatureValue(sourceProgram, "CompressionLimitMode");
            }
        }

        /// <summary>
        /// Clearing both caches afterwards makes later monaural runs read live values in
        /// GetSourceCompressionLimitValue instead of stale ones.
        /// </summary>
        private async Task RestoreValuesForCompressionLimit(int sourceIndex)
        {
            await RestoreValuesForCompressionLimit(EarSide.Left, sourceIndex);
            await RestoreValuesForCompressionLimit(EarSide.Right, sourceIndex);
            _CachedCompressionLimitValueLeft = null;
            _CachedCompressionLimitValueRight = null;
        }

        private async Task RestoreValuesForCompressionLimit(EarSide side, int sourceIndex)
        {
            var product = side == EarSide.Right ? _Session.RightActiveProduct : _Session.LeftActiveProduct;

            var sourceProgram = product.AllPrograms.First(sp => sp.ProgramIndex == sourceIndex) as Program;
            if (sourceProgram != null)
            {
                // A null cached value writes nothing, and SetProgramFeatureValue also skips
                // programs without the feature.
                var sourceFeatureValue = side == EarSide.Left ? _CachedCompressionLimitValueLeft : _CachedCompressionLimitValueRight;
                if (sourceFeatureValue != null)
                {
                    await SetProgramFeatureValue(sourceProgram, "CompressionLimitMode", sourceFeatureValue);
                }
            }
        }

        /// <summary>
        /// A binaural side is executable only if both single sides are. A single side must be one
        /// of the session's active sides, not restricted by fitting type, have options selected,
        /// have consistent source and target rows, and be in a modifiable session. A value that is
        /// neither binaural nor monaural falls through and returns true.
        /// </summary>
        private bool AutoRelateCommandCanExecute(EarSide? side)
        {
            if (side == null) { return false; }

            var usableSide = side.HasValue ? side.Value : EarSide.None;

            if (side.HasValue == true)
            {
                if (side.Value.IsBinaural())
                {
                    return AutoRelateCommandCanExecute(EarSide.Right) && AutoRelateCommandCanExecute(EarSide.Left);
                }
                else if (side.Value.IsMonaural())
                {
                    var currentSide = _Session.GetActiveProductSide();
                    return currentSide.ContainsSide(usableSide) &&
                           SideAvailableForAutoRelate(usableSide) && 
                           OptionsAreSelected() && 
                           ValidateSourceAndTargets(usableSide) && 
                           _Session.CanModifySession;
                }
            }
            return side.HasValue;
        }

        /// <summary>
        /// A side blocked by the fitting type, for example by the CROS arrangement, is never
        /// offered.
        /// </summary>
        private bool SideAvailableForAutoRelate(EarSide side)
        {
            return !_Session.IsSideRestrictedByFittingType(side);
        }

        /// <summary>
        /// Changes no selection. It only re-evaluates the apply command after a destination choice
        /// changes.
        /// </summary>
        private void OnToCommandExecute(int? index)
        {
            AutoRelateCommand?.RaiseCanExecuteChanged();
        }

        private void OnFromCommandExecute(int? index)
        {
            // The index is a row's DisplayIndex. A null or negative index does nothing, because a
            // lifted comparison with null is false.
            if(index >= 0)
            {
                // Example: for rows with DisplayIndex 0, 1 and 2 and index 2, rows 0 and 1 become
                // destinations and row 2 does not. IsSourceProgram is not changed here.
                AutoRelatePrograms.ForEach(p => p.IsDestinationProgram = (p.DisplayIndex != index));
                // Re-checked because the compression limit option depends on the compression mode
                // of the source row.
                IsCompressionLimitModeEnabled = IsProgramSlotInLinearCompressionMode();
                AutoRelateCommand?.RaiseCanExecuteChanged();
            }
        }

        private Task OnCancelCommandExecuted()
        {
            // Publishing false lets listeners tell a cancel apart from a completed run, which
            // publishes true.
            _EventAggregator.GetEvent<AutoRelateEvent>().Publish(false);
            return RaiseRequestClose(null);
        }

        /// <summary>
        /// Needs at least one destination that is not the source, plus gains, frequency lowering or
        /// compression mode included. MPO or compression limit mode alone do not make the command
        /// executable.
        /// </summary>
        private bool OptionsAreSelected()
        {
            return (AutoRelatePrograms?.Any(p => p.IsDestinationProgram && !p.IsSourceProgram) ?? false)
                && (IsGainsIncluded || IsFrequencyLoweringIncluded || IsCompressionModeIncluded);
        }

        /// <summary>
        /// Only single sides are validated. The result is true when a source row exists and every
        /// non-source row has a program on this side exactly when the source does. Example: the
        /// source has a right program but row 3 lacks one, so Right is invalid.
        /// </summary>
        private bool ValidateSourceAndTargets(EarSide side)
        {
            bool result = false;
            if (side.IsMonaural())
            {
                var sourceProgram = AutoRelatePrograms?.FirstOrDefault(prog => prog.IsSourceProgram);
                if (sourceProgram != null)
                {
                    result = true;
                    bool sourceHasProgram = sourceProgram.HasProgram(side);
                    if (AutoRelatePrograms.Any(dest => !(dest.IsSourceProgram) && (dest.HasProgram(side) != sourceHasProgram))) { result = false; }
                }
            }
            return result;
        }

        /// <summary>
        /// Applies to one side, or to right then left for EarSide.Both with the same index list.
        /// EarSide.None does nothing. A missing product on the side throws ArgumentNullException.
        /// </summary>
        private async Task ApplyAutoRelate(EarSide side, int sourceProgramIndex, List<int> targetProgramIndices)
        {
            if (side == EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await ApplyAutoRelate(EarSide.Right, sourceProgramIndex, targetProgramIndices);
                await ApplyAutoRelate(EarSide.Left, sourceProgramIndex, targetProgramIndices);
                return;
            }

            var currentProduct = (side == EarSide.Right) ? _Session.RightActiveProduct : _Session.LeftActiveProduct;
            if (currentProduct == null)
            {
                throw new ArgumentNullException("ApplyAutoRelate: No Active Product on Requested Side [" + side.ToString() + "]");
            }

            // get the source program 
            var sourceProgram = currentProduct.AllPrograms.First(sp => sp.ProgramIndex == sourceProgramIndex) as Program;
            if (sourceProgram != null)
            {
                // capture some stuff reused later
                DomainCurve sourceMPO = Utils.Clone(sourceProgram.MPO) as DomainCurve;
                FeatureValue sourceFreqLoweringValue = GetProgramFeatureValue(sourceProgram, "FreqLow.Level");
                FeatureValue sourceCompressionModeValue = GetProgramFeatureValue(sourceProgram, "JALLERIX.CompressionMode");
                FeatureValue sourceCompressionLimitValue = GetSourceCompressionLimitValue(sourceProgram);

                // Force the source program to Linear
                await SetProgramCompression(sourceProgram, CurveCompressionMode.Linear);

                // Get the gains for this program
                var sourceGainsDelta = _AutoRelateHandler.GetProgramGainsDelta(side, sourceProgramIndex, false);
                var sourceSatisfyDelta = _AutoRelateHandler.GetProgramGainsDelta(side, sourceProgramIndex, true);

                foreach (var targetProgramIndex in targetProgramIndices)
                {
                    // The source index is skipped if it appears among the targets, so the source
                    // is never related onto itself.
                    if (sourceProgramIndex != targetProgramIndex)
                    {
                        var targetProgram = currentProduct.AllPrograms.First(tp => tp.ProgramIndex == targetProgramIndex) as Program;
                        if (targetProgram != null)
                        {
                            // capture some stuff reused later
                            FeatureValue targetCompressionModeValue = GetProgramFeatureValue(targetProgram, "JALLERIX.CompressionMode");

                            // Force the target to Linear
                            await SetProgramCompression(targetProgram, CurveCompressionMode.Linear);

                            // Force the gains for this program
                            if (IsGainsIncluded)
                            {
                                await _AutoRelateHandler.ApplyGainChange(targetProgram, sourceGainsDelta, sourceSatisfyDelta, currentProduct.IsSatisfyEnabled, CurveCompressionMode.Linear);
                            }

                            // Force the MPO for this program
                            if (IsMPOIncluded)
                            {
                                _AutoRelateHandler.AutoRelateProgramMPO(targetProgram, sourceMPO);
                            }

                            // Force the Frequency Lowering for this program
                            if (IsFrequencyLoweringIncluded)
                            {
                                await ApplyFrequencyLoweringChange(sourceProgram, targetProgram, sourceFreqLoweringValue);
                            }

                            // Force the compression mode for this target program
                            if (IsCompressionModeIncluded)
                            {
                                await SetProgramCompression(targetProgram, sourceCompressionModeValue);
                            }
                            else
                            {
                                await SetProgramCompression(targetProgram, targetCompressionModeValue);
                            }

                            // The value comes from the binaural cache when present, otherwise from
                            // the source program as read above.
                            if (IsCompressionLimitModeIncluded)
                            {
                                await SetProgramFeatureValue(targetProgram, "CompressionLimitMode", sourceCompressionLimitValue);
                            }

                            // Flags the target as related even if every option was skipped for it.
                            targetProgram.IsAutorelated = true;
                        }
                    }
                }

                // restore the source program's compression mode
                await SetProgramCompression(sourceProgram, sourceCompressionModeValue);
                await SetProgramFeatureValue(sourceProgram, "CompressionLimitMode", sourceCompressionLimitValue);

                //make sure this got set
                sourceProgram.IsAutorelated = true;
            }
        }

        /// <summary>
        /// Prefers the cached value for the program's side over the live feature value. Returns
        /// null for a null program.
        /// </summary>
        private FeatureValue GetSourceCompressionLimitValue(Program sourceProgram)
        {
            if (sourceProgram == null) { return null; }
            var cachedValue = sourceProgram.Side == EarSide.Left ? _CachedCompressionLimitValueLeft : _CachedCompressionLimitValueRight;

            return cachedValue ?? GetProgramFeatureValue(sourceProgram, "CompressionLimitMode");
        }

        private async Task SetProgramCompression(Program program, FeatureValue compressionValue)
        {
            // Programs without JALLERIX.CompressionMode are left alone. The feature value id must name
            // a CurveCompressionMode member for the parse.
            if (program != null && program.HasFeature("JALLERIX.CompressionMode"))
            {
                // this is to satisfy the IF.
                CurveCompressionMode compressionMode = (CurveCompressionMode)Enum.Parse(typeof(CurveCompressionMode), compressionValue.FeatureValueId);
                await SetProgramCompression(program, compressionMode);
            }
        }

        /// <summary>
        /// Writes through the gain handler only when the program has the compression-mode feature
        /// and its current mode differs. Example: a current mode of Linear with Linear requested
        /// makes no call.
        /// </summary>
        private async Task SetProgramCompression(Program program, CurveCompressionMode compressionMode)
        {
            if (program != null && program.HasFeature("JALLERIX.CompressionMode"))
            {
                FeatureValue currentProgramCompressionMode = GetProgramFeatureValue(program, "JALLERIX.CompressionMode");
                CurveCompressionMode programMode = (CurveCompressionMode)Enum.Parse(typeof(CurveCompressionMode), currentProgramCompressionMode.FeatureValueId);

                if (currentProgramCompressionMode?.FeatureValueId != null && programMode != compressionMode)
                {
                    await _GainHandler.SetProgramCompressionMode(program.Side, program.ProgramIndex, compressionMode);
                }
            }
        }

        /// <summary>
        /// Skips the copy when the target lacks FreqLow.Level or the source value is null. When the
        /// source level is on, conflicting target features are turned off first, each with a
        /// notification, and then the level itself is written.
        /// </summary>
        private async Task ApplyFrequencyLoweringChange(Program sourceProgram, Program targetProgram, FeatureValue sourceFreqLoweringValue)
        {
            if (sourceProgram == null || targetProgram == null || !targetProgram.HasFeature("FreqLow.Level"))
            {
                return;
            }

            if (sourceFreqLoweringValue == null)
            {
                return;
            }

            var isFrequencyLoweringOn = IsFrequencyLoweringOn(sourceFreqLoweringValue);
            if (isFrequencyLoweringOn)
            {
                // Both results come from IsFeatureOn, which returns false when the target lacks
                // TSG.Enabled, for either feature id.
                var isTsgOn = IsFeatureOn(targetProgram, "TSG.Enabled");
                var isAfxdfOn = IsFeatureOn(targetProgram, "AfxdfsInitFree");
                if (isTsgOn && isAfxdfOn)
                {
                    await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "TSG.Enabled", false, true);
                    await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "AfxdfsInitFree", false, true);
                    _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish("8246");   //TSG and IF_AFXDFs have been turned off.
                }
                else if (isTsgOn)
                {
                    await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "TSG.Enabled", false, true);
                    // When only TSG was on, the source's EVFT enabled state is copied to the
                    // target. Its gain depths are copied only when they are present and non-empty.
                    object sourceetvtEnabled = _FeatureHandler.GetProgramFeatureValue(sourceProgram.Side, sourceProgram.ProgramIndex, "JALLERIX.EVFT.Enabled");
                    if(sourceetvtEnabled != null)
                    {
                        await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "JALLERIX.EVFT.Enabled", sourceetvtEnabled, true);
                        int[] sGainDepths = _FeatureHandler.GetProgramFeatureValue(sourceProgram.Side, sourceProgram.ProgramIndex, "EVFT.Volume.GainDepths") as int[];

                        if (sGainDepths != null && sGainDepths.Length > 0)
                        {
                            // ToArray gives the target its own array rather than the array read
                            // from the source.
                            var tGainDepts = new List<int>(sGainDepths);
                            await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "EVFT.Volume.GainDepths", tGainDepts.ToArray(), true);
                        }
                    }
                    // Publish notification 
                    _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish("10068");  // TSG has been turned off, Streaming will turn of the MIC
                    _FeatureHandler.HandleTSGOnMicOff(targetProgram.Side, false);
                }
                else if (isAfxdfOn)
                {
                    await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "AfxdfsInitFree", false, true);
                    _EventAggregator.GetEvent<DisplayFittingNotificationEvent>().Publish("8204");   //AfxdfsInitFree is turned off.

                }
            }

            // Written whether the level is on or off, so an off source turns the target's
            // frequency lowering off as well.
            await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, "FreqLow.Level", sourceFreqLoweringValue, false);
        }

        /// <summary>
        /// An empty or null value id counts as off, as does exactly "LevelOff". The comparison is
        /// ordinal, so "levelOff" counts as on, as does any other id.
        /// </summary>
        private bool IsFrequencyLoweringOn(FeatureValue value)
        {
            if (value == null || string.IsNullOrEmpty(value.FeatureValueId))
            {
                return false;
            }
            if (value.FeatureValueId.Equals("LevelOff", StringComparison.Ordinal))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false for a program without the TSG.Enabled feature, whatever featureId is
        /// asked. Otherwise a feature is on only when the handler returns a boxed bool that is
        /// true.
        /// </summary>
        private bool IsFeatureOn(Program targetProgram, string featureId)
        {
            if (targetProgram == null || !targetProgram.HasFeature("TSG.Enabled"))
            {
                return false;
            }
            var featureValue = _FeatureHandler.GetProgramFeatureById(targetProgram.Side, featureId, targetProgram.ProgramIndex);

            return featureValue != null && featureValue.FeatureValue != null && featureValue.FeatureValue is bool && (bool)featureValue.FeatureValue == true;
        }

        /// <summary>
        /// Reads the program's in-memory feature list, not the feature handler. Returns null when
        /// the feature is missing or its value is not a FeatureValue.
        /// </summary>
        private FeatureValue GetProgramFeatureValue(Program sourceProgram, string featureID)
        {
            var feature = sourceProgram?.Features?.FirstOrDefault(f => f.FeatureID == featureID);
            return (feature?.FeatureValue) as FeatureValue;
        }

        /// <summary>
        /// A null value or a program lacking the feature leaves the program unchanged, so a missing
        /// source value never clears a target setting.
        /// </summary>
        private async Task SetProgramFeatureValue(Program targetProgram, string featureID, FeatureValue sourceFeatureValue)
        {
            if (targetProgram == null || !targetProgram.HasFeature(featureID))
            {
                return;
            }

            if (sourceFeatureValue == null)
            {
                return;
            }
            await _FeatureHandler.SetFeatureOnProgram(targetProgram.Side, targetProgram.ProgramIndex, featureID, sourceFeatureValue, true);
        }

        /// <summary>
        /// Walks program positions across both sides, first available programs and then accessory
        /// programs. A row is made when either side has a program there, and the current UI program
        /// becomes the source. Throws when the current program cannot be determined for a kept row.
        /// Ends by sorting the rows and deciding compression limit availability.
        /// </summary>
        private async Task CreateProgramList()
        {
            var rightProduct = _Session.GetActiveProduct(EarSide.Right) as ActiveProduct;
            var leftProduct = _Session.GetActiveProduct(EarSide.Left) as ActiveProduct;

            var rightSideProgramSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Right);
            var leftSideProgramSlots = await _ProgramsHandler.GetProgramSlots(EarSide.Left);
            var programList = new List<AutoRelateProgramViewModel>();

            int maxPrograms, maxAvailablePrograms, maxAccessoryPrograms;
            maxPrograms = maxAvailablePrograms = maxAccessoryPrograms = 0;
            // Example: right has 4 available and 1 accessory program, left has 3 and 2. That gives
            // maxAvailablePrograms 4, maxAccessoryPrograms 2 and maxPrograms 6, so x runs over 0–3
            // for available programs and 4–5 for accessory programs.
            GetMaxPrograms(ref maxPrograms, ref maxAvailablePrograms, ref maxAccessoryPrograms);

            // Counts only kept rows, in x order, so ProgramArrayIndex is the row's position before
            // the final sort by ProgramIndex.
            int programArrayIndex = 0;

            for (int x = 0; x < maxPrograms; x++)
            {
                bool programTypeIsAccessory = false;
                // Null means the source status is not yet known. The right side decides first, and
                // the left is consulted only when the right gave no answer.
                bool? programIsCurrentProgram = null;
                int currentProgramIndex = int.MinValue;
                var rightProgram = GetProgramIfAvailable(rightProduct, x, maxAvailablePrograms);
                var leftProgram = GetProgramIfAvailable(leftProduct, x, maxAvailablePrograms);
                bool hasRightProgram = rightProgram != null;
                bool hasLeftProgram = leftProgram != null;

                //is this a program or an accessory
                if (hasRightProgram) { programTypeIsAccessory = rightProduct.AccessoryPrograms.Contains(rightProgram); }
                if (!programTypeIsAccessory && hasLeftProgram) { programTypeIsAccessory = leftProduct.AccessoryPrograms.Contains(leftProgram); }

                //Mix In Streaming supported PH's cannot attack accessory programs
                if (rightProgram?.ProgramIndex == 5 && rightProduct?.ProductStore?.IsMixInStreamingSupported == true) { hasRightProgram = false; }
                if (leftProgram?.ProgramIndex == 5 && leftProduct?.ProductStore?.IsMixInStreamingSupported == true) { hasLeftProgram = false; }

                //is the row needed
                if (hasRightProgram || hasLeftProgram)
                {
                    if (hasRightProgram)
                    {
                        currentProgramIndex = rightProgram.ProgramIndex;

                        var currentRightProgram = _ProgramsHandler.GetCurrentUIProgram(EarSide.Right);
                        if (currentRightProgram != null)
                        {
                            // A non-null right current program settles the answer, true or false.
                            // The left side is then not consulted, and the row keeps the right
                            // program's index.
                            programIsCurrentProgram = currentRightProgram.Side == EarSide.Right && currentRightProgram.ProgramIndex == rightProgram.ProgramIndex;
                        }
                    }
                    if (programIsCurrentProgram == null && hasLeftProgram == true)
                    {
                        currentProgramIndex = leftProgram.ProgramIndex;

                        var currentLeftProgram = _ProgramsHandler.GetCurrentUIProgram(EarSide.Left);
                        if (currentLeftProgram != null)
                        {
                            programIsCurrentProgram = currentLeftProgram.Side == EarSide.Left && currentLeftProgram.ProgramIndex == leftProgram.ProgramIndex;
                        }
                    }
                    if (programIsCurrentProgram == null)
                    {
                        // Reached when neither side with a program here could report its current
                        // UI program. The exception stops the whole list from being built.
                        throw new ArgumentNullException("Current Program Not Found in AutoRelateViewModel");
                    }

                    var programVM = new AutoRelateProgramViewModel
                    {
                        IsSourceProgram = programIsCurrentProgram.Value,
                        IsDestinationProgram = !programIsCurrentProgram.Value,
                        IsProgram = !programTypeIsAccessory,
                        DisplayIndex = x,
                        ProgramIndex = currentProgramIndex,
                        ProgramArrayIndex = programArrayIndex++,
                        HasRightProgram = hasRightProgram,
                        HasLeftProgram = hasLeftProgram,
                    };
                    programVM.PropertyChanged += OnAutoRelateProgramViewModelPropertyChanged;

                    IUIProgramSlot rightProgramSlot = null;
                    IUIProgramSlot leftProgramSlot = null;

                    // Slots are looked up by position equal to the ProgramIndex, and only when the
                    // slot list is long enough. Otherwise the slot stays null and phone detection
                    // below treats that side as not a phone slot.
                    if (hasRightProgram && rightSideProgramSlots != null && rightSideProgramSlots.Count > currentProgramIndex)
                    { rightProgramSlot = rightSideProgramSlots[currentProgramIndex]; }
                    if (hasLeftProgram && leftSideProgramSlots != null && leftSideProgramSlots.Count > currentProgramIndex)
                    { leftProgramSlot = leftSideProgramSlots[currentProgramIndex]; }

                    // A side without a program gets environment id 0 and its name is never looked
                    // up.
                    short rightEnvironmentId = (short)(hasRightProgram ? rightProgram.EnvironmentId : 0);
                    short leftEnvironmentId = (short)(hasLeftProgram ? leftProgram.EnvironmentId : 0);

                    // Applies only when both sides have a program on this row with different
                    // indexes. If every zipped slot pair shares an environment id, both sides use
                    // the environment of the program whose index the row carries. Otherwise each
                    // side uses the slot found by the row's ProgramIndex.
                    if (hasRightProgram && hasLeftProgram && rightProgram.ProgramIndex != leftProgram.ProgramIndex && leftSideProgramSlots != null && rightSideProgramSlots != null)
                    {
                        if (!leftSideProgramSlots.Zip(rightSideProgramSlots, (l, r) => l.EnvironmentId != r.EnvironmentId).Any(differs => differs))
                        {
                            if (rightProgram.ProgramIndex == programVM.ProgramIndex)
                            {
                                rightEnvironmentId = leftEnvironmentId = rightProgram.EnvironmentId;
                            }
                            else if (leftProgram.ProgramIndex == programVM.ProgramIndex)
                            {
                                rightEnvironmentId = leftEnvironmentId = leftProgram.EnvironmentId;
                            }
                        }
                        else
                        {
                            rightEnvironmentId = rightSideProgramSlots.Find(p => p.ProgramIndex == programVM.ProgramIndex).EnvironmentId;
                            leftEnvironmentId = leftSideProgramSlots.Find(p => p.ProgramIndex == programVM.ProgramIndex).EnvironmentId;
                        }
                    }

                    //PT 89752 - Program names should always default to phone now when applicable
                    var rightEnvironmentName = hasRightProgram ? GetEnvironmentName(rightProduct, rightEnvironmentId) : null;

                    var leftEnvironmentName = hasLeftProgram ? GetEnvironmentName(leftProduct, leftEnvironmentId) : null;

                    // && binds tighter than ||, so this is true when either side has a filled slot
                    // of type Phone. Only accessory rows use it, to choose the phone label.
                    bool isPhoneMagnet = hasRightProgram && rightProgramSlot != null && rightProgramSlot.HasProgramOnSlot && rightProgramSlot.SlotType == UIProgramSlotType.Phone ||
                        hasLeftProgram && leftProgramSlot != null && leftProgramSlot.HasProgramOnSlot && leftProgramSlot.SlotType == UIProgramSlotType.Phone;

                    SetProgramName(programVM, rightEnvironmentName, leftEnvironmentName, isPhoneMagnet);

                    programList.Add(programVM);
                }
            }

            // Sorted by ProgramIndex for display. DisplayIndex still holds the loop position that
            // FromCommand compares against.
            AutoRelatePrograms = programList.OrderBy(p=>p.ProgramIndex).ToList();
            // Runs after the list is assigned, because it looks up the source row in
            // AutoRelatePrograms.
            IsCompressionLimitModeEnabled = IsProgramSlotInLinearCompressionMode();
        }

        /// <summary>
        /// Only source or destination changes matter here, since they decide whether a TSG conflict
        /// blocks frequency lowering. The update is awaited synchronously through the Await
        /// extension.
        /// </summary>
        private void OnAutoRelateProgramViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDestinationProgram" || e.PropertyName == "IsSourceProgram")
            {
                UpdateFrequencyLoweringEnabled().Await();
            }
        }

        /// <summary>
        /// Uses the products captured in InitializeAsync. A missing side counts as zero programs of
        /// each kind.
        /// </summary>
        private void GetMaxPrograms(ref int maxPrograms, ref int maxAvailablePrograms, ref int maxAccessoryPrograms)
        {
            var numRightAvailablePrograms = _RightProduct?.AvailablePrograms.Count ?? 0;
            var numLeftAvailablePrograms = _LeftProduct?.AvailablePrograms.Count ?? 0;
            var numRightAccessPrograms = _RightProduct?.AccessoryPrograms.Count ?? 0;
            var numLeftAccessPrograms = _LeftProduct?.AccessoryPrograms.Count ?? 0;

            maxAvailablePrograms = Math.Max(numRightAvailablePrograms, numLeftAvailablePrograms);
            maxAccessoryPrograms = Math.Max(numRightAccessPrograms, numLeftAccessPrograms);
            maxPrograms = maxAvailablePrograms + maxAccessoryPrograms;
        }

        /// <summary>
        /// Positions below maxAvailablePrograms map to available programs, and the rest map to
        /// accessory programs offset by maxAvailablePrograms. Example: with maxAvailablePrograms 4,
        /// a product with 3 available and 2 accessory programs gives null at index 3 and accessory
        /// 0 at index 4, leaving a gap rather than shifting accessories up.
        /// </summary>
        private IProgram GetProgramIfAvailable(ActiveProduct product, int index, int maxAvailablePrograms)
        {
            IProgram program = product != null && product.AvailablePrograms.Count > index ? product.AvailablePrograms[index] : null;
            if (program == null && index - maxAvailablePrograms >= 0)
            {
                program = product != null && product.AccessoryPrograms.Count > index - maxAvailablePrograms ? product.AccessoryPrograms[index - maxAvailablePrograms] : null;
            }
            return program;
        }

        /// <summary>
        /// Returns an empty string when the product is not an ActiveProduct or envId is
        /// short.MinValue. An unknown environment id gives the NONE string. With TSG on, it gives
        /// the TSG text, followed by " + " and the environment name when the microphone is also
        /// enabled.
        /// </summary>
        private string GetEnvironmentName(IActiveProduct iActiveProduct, short envId)
        {
            var strBldr = new StringBuilder();
            var activeProduct = iActiveProduct as ActiveProduct;
            if (activeProduct != null && envId != short.MinValue)
            {
                var environment = activeProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == envId);
                if (environment != null)
                {
                    // Casts each matching FeatureValue straight to bool, so these two features are
                    // expected to hold booleans. The mic flag is read only when TSG is on.
                    bool tsgEnabled = environment.Features?.Any(f => f?.FeatureID == "TSG.Enabled" && (bool)f.FeatureValue) ?? false;
                    bool micEnabled = tsgEnabled && environment.Features.Any(f => f?.FeatureID == "TSG.MicEnabled" && (bool)f.FeatureValue);

                    if (tsgEnabled)
                    {
                        strBldr.Append(GetString(RunTimeStringIDs.TSG).StringValue);
                        if (micEnabled)
                        {
                            strBldr.Append(SPACE_PLUS_SPACE);
                            strBldr.Append(environment.EnvironmentName.StringValue);
                        }
                    }
                    else
                    {
                        strBldr.Append(environment.EnvironmentName.StringValue);
                    }
                }
                else
                {
                    strBldr.Append(GetString(RunTimeStringIDs.NONE).StringValue);
                }
            }

            return strBldr.ToString();
        }

        /// <summary>
        /// Builds the row label as a list of parts. First comes the program, phone or accessory
        /// text, then the index fragment, then zero or one environment part. Example: ProgramIndex
        /// 2 with right name A and left name B gives the label, " 2: " and "A | B". Matching names
        /// add only one part, and no names leave two parts.
        /// </summary>
        private void SetProgramName(AutoRelateProgramViewModel programVM, string rightEnvironmentName, string leftEnvironmentName, bool isAutoPhoneMagnet)
        {
            var programNameBldr = new List<object>();  //had to use a list because DataTemplate with <MultiBinding Converter={StaticResource ListBoxItemToStringConverter} and Binding Path=ProgramName
            if (programVM.IsProgram)
            {
                //build the Program Name
                programNameBldr.Add(GetString(RunTimeStringIDs.PROGRAM));
            }
            else
            {
                // For accessory rows, a phone slot on either side picks PHONE_NOW; otherwise
                // ACCESSORIES is used.
                programNameBldr.Add(GetString(isAutoPhoneMagnet ? RunTimeStringIDs.PHONE_NOW : RunTimeStringIDs.ACCESSORIES));
            }
            programNameBldr.Add(string.Format(PROGRAMINDEX_FORMAT, programVM.ProgramIndex));
            //environment name
            bool hasRightName = !string.IsNullOrEmpty(rightEnvironmentName);
            bool hasLeftName = !string.IsNullOrEmpty(leftEnvironmentName);
            if (hasRightName && hasLeftName)
            {
                if (string.CompareOrdinal(rightEnvironmentName, leftEnvironmentName) != 0)
                {
                    programNameBldr.Add(string.Format(BINAURAL_FORMAT, rightEnvironmentName, leftEnvironmentName));
                }
                else
                {
                    programNameBldr.Add(rightEnvironmentName);
                }
            }
            else if (hasRightName)
            {
                //right
                programNameBldr.Add(rightEnvironmentName);
            }
            else if (hasLeftName)
            {
                //left
                programNameBldr.Add(leftEnvironmentName);
            }
            programVM.ProgramName = programNameBldr;
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // True only when the "Mode" parameter is the string "Save". A missing parameter or a
            // non-string value gives false.
            IsInSave = navigationContext.Parameters["Mode"] as string == "Save";
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Always true, so navigation reuses this instance rather than creating a new one.
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// Finds the source row and asks for the compression mode of each side that has a program
        /// there, passing EarSide.None for a side without one. The result is true if either mode
        /// has the Linear flag. As a side effect it clears IsCompressionLimitModeIncluded whenever
        /// a source row exists, so each source change needs the option ticked again.
        /// </summary>
        private bool IsProgramSlotInLinearCompressionMode()
        {
            bool result = false;
            var program = AutoRelatePrograms.ToList().Where(p => p.IsSourceProgram).FirstOrDefault();
            if(program != null)
            {
                var rightProgramCompressionMode = _ProgramsHandler.CurrentProgramCompressionMode(program.HasRightProgram ? EarSide.Right : EarSide.None, program.ProgramIndex);
                var leftProgramCompressionMode = _ProgramsHandler.CurrentProgramCompressionMode(program.HasLeftProgram ? EarSide.Left : EarSide.None, program.ProgramIndex);
                result = rightProgramCompressionMode.HasFlag(CurveCompressionMode.Linear) || leftProgramCompressionMode.HasFlag(CurveCompressionMode.Linear);

                if (IsCompressionLimitModeIncluded)
                {
                    IsCompressionLimitModeIncluded = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Unsubscribes from the connection event and detaches the row handlers before clearing the
        /// list, so rows no longer reach this view model after disposal.
        /// </summary>
        public override void Dispose()
        {
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChanged);
            AutoRelatePrograms?.ToList().ForEach(p => p.PropertyChanged -= OnAutoRelateProgramViewModelPropertyChanged);
            AutoRelatePrograms?.Clear();
            base.Dispose();
        }

        /// <summary>
        /// String ids resolved through the string service, registered in Initialize. Some serve as
        /// notification ids published by ApplyFrequencyLoweringChange.
        /// </summary>
        static class RunTimeStringIDs
        {
            public const string FullScreenTitle = "9653";   //Auto-Relate
            public const string RIGHT_ONLY = "2905";
            public const string LEFT_ONLY = "2906";
            public const string BOTH_EARS = "2904";
            public const string SKIP = "7513";
            public const string CANCEL = "2190";
            public const string INCLUDE_GAIN = "8028";
            public const string INCLUDE_MPO = "2903";
            public const string INCLUDE_FREQUENCY = "8029";
            public const string INCLUDE_COMPRESSION_MODE = "8942";          //Compression Mode
            public const string INCLUDE_COMPRESSION_LIMIT_MODE = "8908";    //Compression Limit Mode
            public const string TSG = "5765";
            public const string APPLY_GAIN_CHANGES_FROM = "2902";           //;APPLY GAIN CHANGES FROM;
            public const string TO_THE_FOLLOWING_PROGRAMS = "5254";         //TO THE FOLLOWING PROGRAMS:

            public const string TSG_INITFREE_OFF = "8246";      // TSG and Afxdfs_Init_Free have been turned off.
            public const string INITFREE_OFF = "8204";          // Afxdfs_Init_Free has been turned off.
            public const string TSG_OFF = "10068";              // TSG has been turned off, Streaming will turn off the MIC.

            public const string PROGRAM = "2908";               //enter-disable
            public const string PHONE_NOW = "6968";             //phone now
            public const string ACCESSORIES = "3787";           //accessory
            public const string NONE = "232";           //None
        }
    }
}
