/*
 * Builds a searchable category, problem and solution tree for fitting adjustments and applies the
 * chosen solution to the left side, the right side or both, through the fitting framework's
 * feature handler. On navigation, Refresh runs Loaded, which reads the active products and
 * rebuilds the tree through AddData (AddCategories, AddProblems, AddSolutions, pruned by Filter
 * and FilterTsgEntries) before recreating the commands. Changing the category clears the problem,
 * which clears the solution, which re-queries ApplyCommand. CanApply checks each side against the
 * solution's content, Filter, the TSG rules and the connection state, and it also updates the side
 * visibility, the tooltips and the shared FittingContext. Apply checks the curve offsets and any
 * compression change, then unlinks the UI until a SolutionAppliedEvent restores the link.
 * Initialize must run to obtain the FittingContext and to subscribe to events, and Dispose(false)
 * unsubscribes them.
 */
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using Fitting = CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.Fuse2.Domain.Interfaces;
using System.Collections.Generic;
using CyveZo.Fuse2.TextBasedWizard.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Linq;
using CyveZo.Fuse2.TextBasedWizard.Views;
using System.Windows.Threading;
using System.ComponentModel;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    public class TBWViewModel : BaseViewModel, INavigationAware
    {
        #region Data fields
        /// <summary>
        /// Key of the category that IsTinnitusCategory compares against, and the key
        /// FilterTsgEntries removes outright when the session restricts TSG.
        /// </summary>
        private const long _TinnitusCategoryId = 6603;
        /// <summary>
        /// Substrings matched case-insensitively anywhere in a feature ID, so "tsg.enabled" and
        /// "XEvftMode" both count as TSG-affected.
        /// </summary>
        private const string _TSG = "Tsg";
        private const string _EVFT = "EVFT";
        /// <summary>
        /// Exact feature IDs that IsTsgAffectedFeature treats as TSG-affected even when they
        /// contain neither substring. The match is case-sensitive, unlike the substring tests.
        /// </summary>
        private readonly List<string> _TsgAffectedFeatures = new List<string>
        {
            "Expansion", "FreqLow.Level", "WindNoiseReduction.Mode", "NoiseTracker", "TSG.Enabled"

        };

        /// <summary>
        /// Pseudo-category that holds search hits. AddData recreates it and stores it under key 0
        /// of Categories, and Search and Clear reach it as Categories.Values[0].
        /// </summary>
        private TBWgCategory _SearchResultsCategory = null;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IFittingAPISessionPropertiesHandler _Session;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIProgramsHandler _ProgramHandler;
        /// <summary>
        /// Active products captured in Loaded. They are passed to Filter while the tree is built
        /// and read for IsConnected when deciding whether a side is enabled.
        /// </summary>
        private IActiveProduct _ActiveProductLeft;
        private IActiveProduct _ActiveProductRight;
        /// <summary>
        /// Set by SuspendUILink when it breaks an existing UI link, and read by RestoreUILink to
        /// decide whether to re-link.
        /// </summary>
        private bool _WasUIPreviouslyLinked;
        #endregion
        #region Binding fields

        private FittingContext _FittingContext;
        /// <summary>
        /// Context shared through the "MainSystemContent" region. CanApply writes IsGainAdjustment
        /// on it, and the apply path toggles IsUILinked.
        /// </summary>
        public FittingContext FittingContext
        {
            get
            {
                return _FittingContext;
            }
            set
            {
                SetProperty(ref _FittingContext, value);
            }
        }

        private DelegateCommand<EarSide?> _ApplyCommand;
        /// <summary>
        /// Takes a nullable side: Left, Right or Both. CanApply rejects a null or None parameter.
        /// </summary>
        public DelegateCommand<EarSide?> ApplyCommand
        {
            get
            {
                return _ApplyCommand;
            }
            set
            {
                SetProperty(ref _ApplyCommand, value);
            }
        }

        private AnalyticsDelegateCommand _ClearCommand;
        public AnalyticsDelegateCommand ClearCommand
        {
            get
            {
                return _ClearCommand;
            }
            set
            {
                SetProperty(ref _ClearCommand, value);
            }
        }

        private AnalyticsDelegateCommand _SearchCommand;
        public AnalyticsDelegateCommand SearchCommand
        {
            get
            {
                return _SearchCommand;
            }
            set
            {
                SetProperty(ref _SearchCommand, value);
            }
        }

        private DelegateCommand<KeyEventArgs> _SearchKeyDownCommand;
        public DelegateCommand<KeyEventArgs> SearchKeyDownCommand
        {
            get
            {
                return _SearchKeyDownCommand;
            }
            set
            {
                SetProperty(ref _SearchKeyDownCommand, value);
            }
        }

        private AnalyticsDelegateCommand _CloseCommand;
        public AnalyticsDelegateCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                SetProperty(ref _CloseCommand, value);
            }
        }

        private SortedList<long, TBWgCategory> _Categories;
        /// <summary>
        /// Keyed by the parsed StringID of each category, plus key 0 for the search results.
        /// SortedList orders by key, which is why the search category sits at index 0 when no other
        /// key is below 0.
        /// </summary>
        public SortedList<long, TBWgCategory> Categories
        {
            get
            {
                return _Categories;
            }
            set
            {
                SetProperty(ref _Categories, value);
            }
        }

        private string _SearchText;
        public string SearchText
        {
            get
            {
                return _SearchText;
            }
            set
            {
                SetProperty(ref _SearchText, value);
            }
        }

        private TBWgCategory _SelectedCategory;
        public TBWgCategory SelectedCategory
        {
            get
            {
                return _SelectedCategory;
            }
            // Cascading reset: moving to a different category clears the problem (and through it
            // the solution) and forgets the category remembered by the previous search. Assigning
            // the same value leaves the problem selected.
            set
            {
                if (_SelectedCategory != value)
                {
                    SelectedProblem = null;
                    _PreSearchCategory = null;
                }

                SetProperty(ref _SelectedCategory, value);
            }
        }

        /// <summary>
        /// Category that was selected before the last search. Search restores it so that a repeated
        /// search scopes to the original category instead of to the search-results category.
        /// </summary>
        private TBWgCategory _PreSearchCategory;

        private TBWgProblem _SelectedProblem;
        public TBWgProblem SelectedProblem
        {
            get
            {
                return _SelectedProblem;
            }
            // Choosing a different problem clears the solution, which in turn refreshes the Apply
            // buttons.
            set
            {
                if (_SelectedProblem != value)
                {
                    SelectedSolution = null;
                }

                SetProperty(ref _SelectedProblem, value);
            }
        }

        private TBWgSolution _SelectedSolution;
        public TBWgSolution SelectedSolution
        {
            get
            {
                return _SelectedSolution;
            }
            // The property is stored before the command is re-queried, so CanApply sees the new
            // solution.
            set
            {
                SetProperty(ref _SelectedSolution, value);

                // Manually execute CanExecute because multibinding doesn't work on commands.
                ApplyCommand?.RaiseCanExecuteChanged();
            }
        }

        private bool _IsRightSideVisible;
        public bool IsRightSideVisible
        {
            get { return _IsRightSideVisible; }
            set
            {
                SetProperty(ref _IsRightSideVisible, value);
            }
        }

        private bool _IsLeftSideVisible;
        public bool IsLeftSideVisible
        {
            get { return _IsLeftSideVisible; }
            set
            {
                SetProperty(ref _IsLeftSideVisible, value);
            }
        }

        private bool _IsRightSideEnabled;
        public bool IsRightSideEnabled
        {
            get { return _IsRightSideEnabled; }
            set
            {
                SetProperty(ref _IsRightSideEnabled, value);
            }
        }

        private bool _IsLeftSideEnabled;
        public bool IsLeftSideEnabled
        {
            get { return _IsLeftSideEnabled; }
            set
            {
                SetProperty(ref _IsLeftSideEnabled, value);
            }
        }
        #endregion

        #region Non-Binding fields
        /// <summary>
        /// The product stores last loaded. Loaded compares them with the session's current stores
        /// to decide whether the tree must be rebuilt, and SetApplyVisibility shows a side only
        /// when its store is non-null.
        /// </summary>
        internal IProduct ProductLeft { get; set; }

        internal IProduct ProductRight { get; set; }

        /// <summary>
        /// Overwritten by each AddCategories call, so during the left pass it holds the left side's
        /// mode and afterwards the right side's. Filter reads it to hide items excluded in linear
        /// or semi-linear mode.
        /// </summary>
        private CurveCompressionMode CurrentCompressionMode { get; set; }

        private string _RightSideTooltip;
        public string RightSideTooltip
        {
            get
            {
                return _RightSideTooltip;
            }
            set
            {
                if (SetProperty(ref _RightSideTooltip, value))
                {
                    RaisePropertyChanged(nameof(BothSidesTooltip));
                }
            }
        }

        private string _LeftSideTooltip;
        public string LeftSideTooltip
        {
            get
            {
                return _LeftSideTooltip;
            }
            set
            {
                if (SetProperty(ref _LeftSideTooltip, value))
                {
                    RaisePropertyChanged(nameof(BothSidesTooltip));
                }
            }
        }

        /// <summary>
        /// Single tooltip for the Both button: the right text unless it is null or empty, then the
        /// left text. The two setters above raise its change notification.
        /// </summary>
        public string BothSidesTooltip
        {
            get
            {
                return string.IsNullOrEmpty(RightSideTooltip) ? LeftSideTooltip : RightSideTooltip;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// The four handlers are taken from the framework API once. CanModify is read from the
        /// session here and checked first in CanApply.
        /// </summary>
        public TBWViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IFittingFrameWorkAPI fittingFrameWork, IRegionManager regionManager, IEventAggregator eventAggregator) : base(stringService, cyvezoDialogService)
        {
            _SatisfyHandler = fittingFrameWork?.Satisfy;
            _FittingApiFeaturesHandler = fittingFrameWork?.Features;
            _ProgramHandler = fittingFrameWork?.Programs;
            _Session = fittingFrameWork?.SessionProperties;
            _RegionManager = regionManager;
            _EventAggregator = eventAggregator;

            CanModify = _Session.CanModifySession;

            AddStrings(typeof(RunTimeStringIDs));
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Must run before the view is used. It resolves the shared FittingContext and subscribes
        /// the four event handlers that DisposeCommands later removes.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Reuses the context already attached to the region. If there is none, it creates one
            // and stores it back on the region so later lookups get the same instance. If the
            // region does not exist, FittingContext stays null.
            if (_RegionManager.Regions.ContainsRegionWithName("MainSystemContent"))
            {
                FittingContext = _RegionManager.Regions["MainSystemContent"].Context as FittingContext;
                if (FittingContext == null)
                {
                    FittingContext = new FittingContext();
                    _RegionManager.Regions["MainSystemContent"].Context = FittingContext;
                }
            }

            _EventAggregator.GetEvent<SolutionAppliedEvent>().Subscribe(OnSolutionApplied);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(OnConnectionStatusChanged);
            // Make sure that we update information on every program change.
            _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Subscribe(OnCurrentProgramChanged);

            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// A teleaudiology session event changes nothing here except prompting the Apply buttons to
        /// re-evaluate, since CanApply consults session restrictions.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel obj)
        {
            ApplyCommand?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The side argument is ignored. Both sides' enabled and visible states are recomputed.
        /// </summary>
        private void OnConnectionStatusChanged(EarSide obj)
        {
            UpdateSideEnabledStaus();

            return;
        }

        /// <summary>
        /// A null argument is ignored. Otherwise the whole tree is rebuilt for both sides,
        /// whichever side changed, which also clears the current selection.
        /// </summary>
        private void OnCurrentProgramChanged(EventArgs<EarSide> side)
        {
            if (side != null)
            {
                AddData(); // Updates the solutions and categories for both sides.
                ApplyCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Recomputes whether each side's Apply button is enabled and visible.
        /// </summary>
        private void UpdateSideEnabledStaus()
        {
            // Without a FittingContext the mixed connected/simulated case is taken as false, so
            // both sides stay enabled.
            bool bothSides = FittingContext?.IsOneSideSimulatedOneSideConnected ?? false;

            // In the mixed case a side is enabled only if its active product is connected.
            // Otherwise both sides are enabled.
            IsLeftSideEnabled = false == bothSides || _ActiveProductLeft.IsConnected;
            IsRightSideEnabled = false == bothSides || _ActiveProductRight.IsConnected;

            SetApplyVisibility(EarSide.Both); 
        }
        /// <summary>
        /// Runs on every navigation to the view. It captures the active products, rebuilds the tree
        /// when needed, recreates the commands and updates the side states.
        /// </summary>
        private void Loaded()
        {
            _ActiveProductRight = _Session.RightActiveProduct;
            IProduct newRight = _ActiveProductRight?.ProductStore;

            _ActiveProductLeft = _Session.LeftActiveProduct;
            IProduct newLeft = _ActiveProductLeft?.ProductStore;

            // Rebuilds when either stored product is null or differs from the session's current
            // store. Returning to the view with the same products keeps the current tree and
            // selection.
            if (ProductRight == null || ProductLeft == null || ProductRight != newRight || ProductLeft != newLeft)
            {
                ProductRight = newRight;
                ProductLeft = newLeft;

                AddData();
            }

            // Commands are recreated on every load, even when the tree is kept, so bindings
            // receive new command instances.
            CreateCommands();

            UpdateSideEnabledStaus();
        }

        /// <summary>
        /// Passing true makes Dispose return at once, so a refresh releases nothing and amounts to
        /// running Loaded again.
        /// </summary>
        private void Refresh()
        {
            Dispose(true);
            Loaded();
        }

        /// <summary>
        /// CanApply is the predicate of ApplyCommand. The command is re-queried through
        /// RaiseCanExecuteChanged whenever the solution, the program or the teleaudiology state
        /// changes.
        /// </summary>
        private void CreateCommands()
        {
            // The async Apply is started from the synchronous command delegate through the Await
            // extension.
            ApplyCommand = new DelegateCommand<EarSide?>((side) => Apply(side).Await(), CanApply);
            ClearCommand = new AnalyticsDelegateCommand(Clear, Fitting.TextBasedWizardAutomationIds.ClearAction);
            SearchCommand = new AnalyticsDelegateCommand(Search, Fitting.TextBasedWizardAutomationIds.SearchAction);
            SearchKeyDownCommand = new DelegateCommand<KeyEventArgs>(SearchKeyDown);
            CloseCommand = new AnalyticsDelegateCommand(() => Close(), CloseCanExecute, Fitting.TextBasedWizardAutomationIds.ClearAction, Category.Event);
        }

        /// <summary>
        /// Lets the Enter key in the search box run the same search as the Search button. Other
        /// keys do nothing.
        /// </summary>
        private void SearchKeyDown(KeyEventArgs key)
        {
            if (key.Key == Key.Enter)
            {
                Search();
            }
        }

        /// <summary>
        /// Fills the search-results category with problems whose names contain SearchText, ignoring
        /// case, then selects that category.
        /// </summary>
        private void Search()
        {
            // Writes the field directly to bypass the setter, which would clear _PreSearchCategory
            // and the selected problem before the scope is read.
            if (_PreSearchCategory != null)
            {
                _SelectedCategory = _PreSearchCategory;
            }

            IList<TBWgCategory> categories;
            // Saved so it can be remembered as the pre-search category after the results are
            // selected.
            TBWgCategory searchedCategory = SelectedCategory;

            // With no usable category selected, the search covers every category (including the
            // cleared search category itself). Otherwise it covers only the selected one. Example:
            // with category 42 selected, only its problems are scanned.
            if ((SelectedCategory == null) || (SelectedCategory.FuseCategory == null) || string.IsNullOrWhiteSpace(SelectedCategory.FuseCategory.StringID))
            {
                categories = Categories.Values;
            }
            else
            {
                categories = new List<TBWgCategory>() { SelectedCategory };
            }

            // Going through the setter here clears the selected problem, the solution and the
            // stored pre-search category before the results are rebuilt.
            SelectedCategory = null;
            _SearchResultsCategory.Problems.Clear();

            // Blank or whitespace text leaves the results empty and the selection null, with no
            // category selected.
            if (false == string.IsNullOrWhiteSpace(SearchText))
            {
                foreach (TBWgCategory category in categories)
                {
                    foreach (var problem in category.Problems.Values)
                    {
                        // Plain substring test on lowercased text: "wind" matches "Wind noise in
                        // car".
                        if (problem.FuseProblem.ProblemName.StringValue.ToLower().Contains(SearchText.ToLower()))
                        {
                            //this is a bit hacky way to exclude the problems that were created by
                            //the local fitting, they don't have proper string ids
                            long fuseProblemStringId = -1;
                            var isConvertible = long.TryParse(problem.FuseProblem.StringID, out fuseProblemStringId);
                            // A problem appearing in several categories under the same parsed ID
                            // is added once. Problems whose StringID is not a number are skipped.
                            if (isConvertible && !_SearchResultsCategory.Problems.ContainsKey(fuseProblemStringId))
                            {
                                _SearchResultsCategory.Problems.Add(fuseProblemStringId, problem);
                            }
                        }
                    }
                }

                // Selects the search category at index 0 even when nothing matched. This must
                // happen before the next line, because the setter resets _PreSearchCategory.
                SelectedCategory = Categories.Values[0];
                _PreSearchCategory = searchedCategory ?? null;
            }
        }

        /// <summary>
        /// Empties the search text and the results. The selection changes only when the search
        /// category is currently selected.
        /// </summary>
        private void Clear()
        {
            SearchText = string.Empty;
            _SearchResultsCategory.Problems.Clear();

            // When the search category is showing, it is set again and then set to null, so the
            // view leaves the emptied results list and no category remains selected.
            if (SelectedCategory == Categories.Values[0])
            {
                SelectedCategory.Problems.Clear();
                SelectedCategory = Categories.Values[0];
                SelectedCategory = null;
            }
        }

        /// <summary>
        /// Reads the current program's "TSG.Enabled" value for the side. A null value counts as
        /// off.
        /// </summary>
        private bool IsTsgOn(EarSide side)
        {
            var tsgOn = (bool?)_FittingApiFeaturesHandler.GetCurrentProgramFeatureValue(side, "TSG.Enabled");
            return tsgOn ?? false;
        }

        /// <summary>
        /// Compares the selected category's StringID text with the decimal form of the constant, so
        /// any other or missing category returns false.
        /// </summary>
        private bool IsTinnitusCategory()
        {
            return SelectedCategory?.FuseCategory?.StringID == _TinnitusCategoryId.ToString();
        }

        /// <summary>
        /// True if the feature is in the fixed list or its ID contains "EVFT" or "Tsg" in any case.
        /// A null ID is false.
        /// </summary>
        private bool IsTsgAffectedFeature(string feature)
        {
            bool isTsgAffected = false;
            if (feature != null)
            {
                isTsgAffected = _TsgAffectedFeatures.Contains(feature) ||
                    feature.IndexOf(_EVFT, StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                    feature.IndexOf(_TSG, StringComparison.InvariantCultureIgnoreCase) >= 0;
            }

            return isTsgAffected;
        }

        /// <summary>
        /// Decides whether TSG rules block the selected solution on the given side, and sets that
        /// side's tooltip as a side effect.
        /// </summary>
        private bool ValidateTsgRestrictions(EarSide side)
        {
            bool canApply = true;
            string tooltipMessage = null;

            // Only solutions in the tinnitus category that change a TSG-affected feature are
            // restricted. Everything else passes, and its tooltip is reset to null.
            if (IsTinnitusCategory())
            {
                if (SelectedSolution?.FuseSolution?.FeatureChanges?.Any(f => IsTsgAffectedFeature(f?.FeatureID)) == true)
                {
                    // With TSG off on the side, the solution is blocked without a tooltip. With
                    // TSG on, it is blocked only when the session restricts TSG editing, and then
                    // the explanatory text is shown.
                    if (!IsTsgOn(side))
                    {
                        canApply = false;
                    }
                    else
                    {
                        if (_Session.IsTsgEditingRestricted())
                        {
                            tooltipMessage = "This solution cannot be applied because it will change TSG settings. Please apply\u00A0this solution\u00A0in an office visit with the patient present.";
                            canApply = false;
                        }
                    }
                }
            }

            // Writes the result to the tooltip of each side that the argument covers. A Both
            // argument would set both. The tooltip is cleared when nothing blocks the solution.
            if (side.ContainsSide(EarSide.Left))
            {
                LeftSideTooltip = tooltipMessage;
            }

            if (side.ContainsSide(EarSide.Right))
            {
                RightSideTooltip = tooltipMessage;
            }

            return canApply;
        }

        /// <summary>
        /// When one side is connected and the other simulated, blocks a side whose active product
        /// exists but is not connected. A null product, or any other session state, passes.
        /// </summary>
        private bool ValidateOneConnetedOneSimulated(EarSide side)
        {
            if (_Session.IsOneSideConnectedOneSideSimulated())
            {
                // Any side other than Right, including Both, is checked against the left product.
                IActiveProduct sideProduct = side == EarSide.Right ? _Session.RightActiveProduct : _Session.LeftActiveProduct;

                if (sideProduct != null && !sideProduct.IsConnected)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Predicate of ApplyCommand. Besides returning the answer, it updates the gain-adjustment
        /// flag, the side visibility and the tooltips.
        /// </summary>
        private bool CanApply(EarSide? sideIN)
        {
            if (!CanModify)
            {
                return false;
            }

            // A solution with neither curve offsets nor feature changes has nothing to apply, so
            // every button is disabled.
            if (SelectedSolution?.FuseSolution == null || (!(SelectedSolution.FuseSolution.CurveOffsets?.Any() == true) && !(SelectedSolution.FuseSolution.FeatureChanges?.Any() == true)))
            {
                return false;
            }

            // A null parameter becomes None, which is rejected just below.
            EarSide side = sideIN ?? EarSide.None;

            if (side == EarSide.None)
            {
                return false;
            }

            if (_FittingContext != null)
            {
                // CanApply also sets the gain-adjustment flag on the shared context: true only
                // when the solution changes JALLERIX.CompressionMode.
                _FittingContext.IsGainAdjustment = false;
                if (SelectedSolution?.FuseSolution?.FeatureChanges?.Any() == true)
                {
                    _FittingContext.IsGainAdjustment = SelectedSolution.FuseSolution.FeatureChanges.Any(f => f?.FeatureID == "JALLERIX.CompressionMode");
                }
            }

            //Both Side Logic
            if (side == EarSide.Both && _FittingContext != null)
            {
                // Both requires UI link to be enabled and each single side to pass. The two
                // recursive calls also refresh each side's visibility and tooltip.
                return _FittingContext.IsUILinkEnabled && CanApply(EarSide.Right) && CanApply(EarSide.Left);
            }

            IActiveProduct activeProduct = null;

            // Also refreshes the button visibility for the side being checked and picks that
            // side's active product for Filter.
            if (side == EarSide.Left)
            {
                SetApplyVisibility(EarSide.Left);
                activeProduct = _ActiveProductLeft;
            }

            if (side == EarSide.Right)
            {
                SetApplyVisibility(EarSide.Right);
                activeProduct = _ActiveProductRight;
            }

            // All four tests must pass: the solution exists on this side, Filter keeps it for the
            // product, TSG rules allow it, and the side is not an unconnected product in a mixed
            // session. Evaluation short-circuits, so the tooltip is updated only when the first
            // two pass.
            return SelectedSolution.Side.ContainsSide(side) &&
                          !Filter(activeProduct, SelectedSolution.FuseSolution) &&
                          ValidateTsgRestrictions(side) &&
                          ValidateOneConnetedOneSimulated(side);
        }

        /// <summary>
        /// A side's button is shown when a product store is loaded for it. A Both argument updates
        /// both sides.
        /// </summary>
        private void SetApplyVisibility(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                IsRightSideVisible = IsSideAvailable(this.ProductRight);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                IsLeftSideVisible = IsSideAvailable(this.ProductLeft);
            }
        }

        /// <summary>
        /// Entry point of ApplyCommand: checks the curve offsets, records an analytics event for
        /// the pressed button, then applies.
        /// </summary>
        private async Task Apply(EarSide? side)
        {
            if (CanApplySolution())
            {
                // Right and Left get their own automation IDs. Both, and a null or None side, are
                // recorded as the Both action.
                EarSide validSide = side ?? EarSide.None;
                string automationId =
                    validSide switch
                    {
                        EarSide.Right => Fitting.TextBasedWizardAutomationIds.RightAction,
                        EarSide.Left => Fitting.TextBasedWizardAutomationIds.LeftAction,
                        _ => Fitting.TextBasedWizardAutomationIds.BothAction,
                    };
                AnalyticsDelegateCommand.ExecuteAnalytics(automationId);
                await ApplySolution(validSide);
            }
        }

        /// <summary>
        /// Returns false only when the solution carries curve offsets that do not fit the current
        /// curve configuration. Solutions without offsets pass.
        /// </summary>
        private bool CanApplySolution()
        {
            // Returns true for a missing solution, null Offsets or an empty CurveOffsets list, so
            // feature-only solutions are not blocked here.
            if (SelectedSolution?.FuseSolution == null || SelectedSolution.FuseSolution.Offsets == null || !(SelectedSolution.FuseSolution.CurveOffsets?.Any() == true))
            {
                return true;
            }

            // Offsets whose points are all zero intensity are dropped before the check, so a flat
            // offset for one level does not count as present.
            var filteredOffsets = SelectedSolution.FuseSolution.CurveOffsets
                .Where(o => o.CurvePoints.Any(p => p.Intensity != 0));
            // TwoPowerBands_5080 and Dual need no check. Every other configuration requires the
            // soft, medium and loud offsets to line up as tested by
            // CanOffsetsBeUsedForATwoCurveSolution.
            switch (_Session.GetCurveConfiguration())
            {
                case PowerBands.TwoPowerBands_5080:
                case PowerBands.Dual:
                    break;
                default:
                    if (!CanOffsetsBeUsedForATwoCurveSolution(filteredOffsets))
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Dispatches by side. Both is split into single-side applies after both sides pass
        /// IsSolutionPossible.
        /// </summary>
        private async Task ApplySolution(EarSide side)
        {
            if (SelectedSolution != null)
            {
                switch (side)
                {
                    case EarSide.None:
                        break;
                    case EarSide.Both:
                        // Both sides are checked before anything is applied, so a blocked side
                        // stops the whole apply. Each check may show its own warning dialog.
                        if (await IsSolutionPossible(EarSide.Right) && await IsSolutionPossible(EarSide.Left))
                        {
                            // For the directionality values listed in
                            // IsDirectionalityBinauralSolution, the solution is applied through
                            // the right side only. Other solutions are applied right first, then
                            // left.
                            if (IsDirectionalityBinauralSolution())
                            {
                                await ApplySolution(EarSide.Right);                           
                            }
                            else
                            {
                                await ApplySolution(EarSide.Right);
                                await ApplySolution(EarSide.Left);
                            }
                        }
                        break;
                    case EarSide.Right:
                    case EarSide.Left:
                        // The UI link is suspended before each single-side apply. In the Both case
                        // the second call finds the link already off and leaves the saved flag
                        // set.
                        if (await IsSolutionPossible(side))
                        {
                            SuspendUILink();
                            await _FittingApiFeaturesHandler.ApplySolution(side, _SelectedSolution.FuseSolution);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// True when the first feature change sets "Directionality" to one of the listed values.
        /// Later feature changes are not inspected.
        /// </summary>
        private bool IsDirectionalityBinauralSolution()
        {
            bool result = false;
            var solution = SelectedSolution.FuseSolution;
            if (solution != null && solution.FeatureChanges != null && solution.FeatureChanges.Count > 0)
            {
                var featureChange = solution.FeatureChanges.FirstOrDefault();
                if (featureChange != null && featureChange.Value != null && featureChange.FeatureID == "Directionality")
                {
                    result = featureChange.Value == "FocusEar" ||
                        featureChange.Value == "MonitorEar" ||
                        featureChange.Value == "FocusEar3" ||
                        featureChange.Value == "MonitorEar3" ||
                        featureChange.Value == "FocusEar4" ||
                        featureChange.Value == "MonitorEar4" ||
                        featureChange.Value == "FocusEar45" ||
                        featureChange.Value == "MonitorEar45" ||
                        featureChange.Value == "SpatialHearingLite";
                }
            }
            return result; 
        }

        /// <summary>
        /// Breaks the UI link and remembers that it was linked. If it is already unlinked, the
        /// saved flag keeps its previous value.
        /// </summary>
        private void SuspendUILink()
        {
            if (FittingContext?.IsUILinked == true)
            {
                _WasUIPreviouslyLinked = FittingContext.IsUILinked;
                FittingContext.IsUILinked = false;
            }
        }

        /// <summary>
        /// A SolutionAppliedEvent with a null, empty or whitespace OldValue triggers restoring the
        /// UI link. Other events leave it unlinked.
        /// </summary>
        private void OnSolutionApplied(EventArgs<EarSide, string> args)
        {
            var oldValue = args?.OldValue;
            if (string.IsNullOrWhiteSpace(oldValue))
            {
                RestoreUILink();
            }
        }

        /// <summary>
        /// Re-links on the UI thread through Dispatcher.BeginInvoke, so the change runs after the
        /// current work on the dispatcher. The flag is reset so the link is restored at most once
        /// per suspend.
        /// </summary>
        private void RestoreUILink()
        {
            if (FittingContext != null)
            {
                Dispatcher dispatcher = Application.Current.Dispatcher;
                dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_WasUIPreviouslyLinked)
                    {
                        FittingContext.IsUILinked = true;
                        _WasUIPreviouslyLinked = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Blocks a side only when the solution changes JALLERIX.CompressionMode to a non-WDRC
        /// value and IsCompressionChangePossible refuses.
        /// </summary>
        private async Task<bool> IsSolutionPossible(EarSide side)
        {
            // We have to check if the compression mode gets changed. This is much tricky.
            List<TBWFeatureChange> featureChanges = SelectedSolution?.FuseSolution?.FeatureChanges;
            bool isFeatureChangeAvailable = featureChanges?.Any() == true;

            // The compression check runs only for a change of JALLERIX.CompressionMode to something
            // other than WDRC; a switch to WDRC needs no check.
            if ((isFeatureChangeAvailable || SelectedSolution?.FuseSolution?.CurveOffsets?.Any() == true) && featureChanges?.Any(f => f?.FeatureID == "JALLERIX.CompressionMode" && f?.Value != "WDRC") == true)
            {
                if (!await IsCompressionChangePossible(side))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refuses the change, after showing a warning dialog, when Satisfy is active on this side,
        /// or when the UI is linked and Satisfy is active on the other side. The first case takes
        /// precedence.
        /// </summary>
        public async Task<bool> IsCompressionChangePossible(EarSide side)
        {
            ObjectName warningMessage = null;
            bool result = true;

            if (IsSatisfyInProgress(side))
            {
                warningMessage = GetString(RunTimeStringIDs.SatisfyOnWarningMessage);
            }
            else if (FittingContext.IsUILinked)
            {
                // Check the other side.
                EarSide otherSide = (side == EarSide.Right) ? EarSide.Left : EarSide.Right;

                if (IsSatisfyInProgress(otherSide))
                {
                    warningMessage = GetString(RunTimeStringIDs.AskToUnlinkMessage);
                }
            }

            // The result is false whenever a warning was chosen, even if no dialog service is
            // available and nothing is shown.
            if (warningMessage != null)
            {
                IMessageViewParameter msgViewParameter = new MessageViewParameter
                {
                    Message = warningMessage,
                    Thumbnail = ProgressStates.Error,
                    PositiveLabel = GetString("2197")
                };

                IDialogParameters viewParams = new DialogParameters
                {
                    { "Title", GetString(RunTimeStringIDs.Header) },
                    { "MessageViewParameter", msgViewParameter }
                };

                // Awaiting the dialog holds the apply until the message is closed. A null service
                // falls back to a completed task.
                await (CyveZoDialogService?.ShowDialogAsync("MessageView", viewParams) ?? Task.CompletedTask);

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Wraps the satisfy handler's per-side check.
        /// </summary>
        private bool IsSatisfyInProgress(EarSide side)
        {
            bool result = false;

            if (_SatisfyHandler.IsSatisfyEnabled(side))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// True only when soft, medium and loud offsets exist, have the same non-zero number of
        /// points, share every soft frequency, and each medium point's frequency equals the
        /// midpoint of the soft and loud points at the same index.
        /// </summary>
        private bool CanOffsetsBeUsedForATwoCurveSolution(IEnumerable<IDomainCurve> offsets)
        {
            var softOffset = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Soft);
            var moderateOffset = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Medium);
            var loudOffset = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Loud);

            // The first curve for each input level is used. Any level missing after the
            // zero-intensity filter fails the check.
            if (softOffset == null || moderateOffset == null || loudOffset == null)
            {
                return false;
            }

            if (softOffset.CurvePoints == null || softOffset.CurvePoints.Count == 0 ||
                moderateOffset.CurvePoints == null || moderateOffset.CurvePoints.Count == 0 ||
                loudOffset.CurvePoints == null || loudOffset.CurvePoints.Count == 0)
            {
                return false;
            }

            // Example: soft with 3 points and loud with 4 points fails here before any frequency
            // is compared.
            if (moderateOffset.CurvePoints.Count != softOffset.CurvePoints.Count ||
                loudOffset.CurvePoints.Count != softOffset.CurvePoints.Count)
            {
                return false;
            }

            // Index pairs the three lists position by position, while the two Any checks above
            // only test membership regardless of position.
            var index = 0;
            foreach (var pt in softOffset.CurvePoints)
            {
                var r = pt.Frequency;
                if (!moderateOffset.CurvePoints.Any(p => p.Frequency == r))
                {
                    return false;
                }

                if (!loudOffset.CurvePoints.Any(p => p.Frequency == r))
                {
                    return false;
                }

                // Example: soft 1000 Hz and loud 2000 Hz at the same index give 1500, so medium
                // must be 1500 there. When all three are 1000, the midpoint is 1000 and passes.
                var middleFrequency = (softOffset.CurvePoints[index].Frequency + loudOffset.CurvePoints[index].Frequency) * 0.5; // In the center of the frequencies
                if (middleFrequency != moderateOffset.CurvePoints[index].Frequency)
                {
                    return false;
                }

                index++;
            }

            return true;
        }

        /// <summary>
        /// True when the feature ID contains "Tsg" in any case. Null or empty IDs are false.
        /// </summary>
        private bool IsTsgFeature(TBWFeatureChange featureChange)
        {
            return !string.IsNullOrEmpty(featureChange?.FeatureID) && featureChange.FeatureID.IndexOf(_TSG, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Runs only when the session restricts TSG. Removes the tinnitus category, then prunes TSG
        /// solutions, then problems left without solutions, then categories left without problems.
        /// </summary>
        private void FilterTsgEntries()
        {
            if (_Session.IsTsgRestricted())
            {
                // Removing a missing key from a SortedList returns false rather than throwing, so
                // this is harmless when the category was never loaded.
                this.Categories.Remove(_TinnitusCategoryId);

                long fuseStringId;

                // Keys are collected first and removed after each loop, because changing a
                // SortedList while enumerating it throws.
                List<long> keysToRemoveCategory = new List<long>();
                foreach (var category in Categories.Values)
                {
                    List<long> keysToRemoveProblem = new List<long>();

                    foreach (var problem in category.Problems.Values)
                    {
                        List<long> keysToRemoveSolutions = new List<long>();
                        foreach (var solution in problem.Solutions.Values)
                        {
                            // A solution is pruned if any of its feature changes is a TSG feature.
                            // Solutions whose StringID does not parse are kept, since no key can
                            // be formed.
                            if (solution.FuseSolution?.FeatureChanges?.Any(f => IsTsgFeature(f) == true) == true && long.TryParse(solution.FuseSolution.StringID, out fuseStringId))
                            {
                                keysToRemoveSolutions.Add(fuseStringId);
                            }
                        }

                        foreach (var key in keysToRemoveSolutions)
                        {
                            problem.Solutions.Remove(key);
                        }

                        // A problem is dropped once it has no solutions, whether it was emptied
                        // here or had none before.
                        if (!problem.Solutions.Any() && long.TryParse(problem.FuseProblem.StringID, out fuseStringId))
                        {
                            keysToRemoveProblem.Add(fuseStringId);
                        }
                    }

                    foreach (var key in keysToRemoveProblem)
                    {
                        category.Problems.Remove(key);
                    }

                    // A category emptied of problems is dropped. This runs before the search
                    // category is added, so that empty placeholder is not pruned.
                    if (!category.Problems.Any() && long.TryParse(category.FuseCategory.StringID, out fuseStringId))
                    {
                        keysToRemoveCategory.Add(fuseStringId);
                    }
                }

                foreach (var key in keysToRemoveCategory)
                {
                    Categories.Remove(key);
                }
            }
        }

        /// <summary>
        /// Rebuilds the tree from scratch and clears the whole selection chain, so any previous
        /// selection or search is lost.
        /// </summary>
        private void AddData()
        {
            Categories = new SortedList<long, TBWgCategory>();
            SelectedCategory = null;
            SelectedProblem = null;
            SelectedSolution = null;

            // Left is loaded first. Any category, problem or solution whose ID also appears on the
            // right is then marked Both.
            AddCategories(_ActiveProductLeft, EarSide.Left);
            AddCategories(_ActiveProductRight, EarSide.Right);

            FilterTsgEntries();

            // A fresh search category is created on every rebuild, so Search and Clear work on the
            // instance held in the new Categories.
            _SearchResultsCategory = new TBWgCategory();
            _SearchResultsCategory.FuseCategory = new TBWCategory();
            _SearchResultsCategory.FuseCategory.CategoryName = GetString(RunTimeStringIDs.SearchResults);

            // we rely on a 0 at index 0 while using this categories in method Search
            Categories.Add(0, _SearchResultsCategory);
        }

        /// <summary>
        /// Merges one side's categories into Categories by parsed StringID. Categories with
        /// non-numeric IDs or rejected by Filter are skipped.
        /// </summary>
        private void AddCategories(IActiveProduct activeProduct, EarSide side)
        {
            List<TBWCategory> fuseCategories = _ProgramHandler.LoadTextBasedWizardSolutions(side);
            // Set before the loop so that Filter, called during this side's pass, sees this side's
            // compression mode.
            CurrentCompressionMode = _ProgramHandler.CurrentCompressionMode(side);

            if (fuseCategories != null)
            {
                foreach (TBWCategory fuseCategory in fuseCategories)
                {
                    var categoryStringId = -1L;
                    var isConvertible = long.TryParse(fuseCategory.StringID, out categoryStringId);
                    if (isConvertible && !Filter(activeProduct, fuseCategory))
                    {
                        TBWgCategory category;
                        // The first side to supply an ID creates the entry. A later side finds it
                        // and marks it Both, while keeping the first side's source object as
                        // FuseCategory.
                        if (!Categories.ContainsKey(categoryStringId))
                        {
                            category = new TBWgCategory();
                            category.Side = side;
                            category.FuseCategory = fuseCategory;
                            Categories.Add(categoryStringId, category);
                        }
                        else
                        {
                            category = Categories[categoryStringId];
                            category.Side = EarSide.Both;
                        }

                        AddProblems(activeProduct, fuseCategory, category, side);
                    }
                }
            }
        }

        /// <summary>
        /// Merges a category's problems by parsed StringID the same way, and removes a problem
        /// again when it ends up with no solutions.
        /// </summary>
        private void AddProblems(IActiveProduct activeProduct, TBWCategory fuseCategory, TBWgCategory category, EarSide side)
        {
            if (fuseCategory.Problems != null)
            {
                foreach (TBWProblem fuseProblem in fuseCategory.Problems)
                {
                    var fuseProblemStringId = -1L;
                    var isConvertible = long.TryParse(fuseProblem.StringID, out fuseProblemStringId);
                    if (isConvertible && !Filter(activeProduct, fuseProblem))
                    {
                        TBWgProblem problem;
                        if (!category.Problems.ContainsKey(fuseProblemStringId))
                        {
                            problem = new TBWgProblem();
                            problem.Side = side;
                            problem.FuseProblem = fuseProblem;
                            category.Problems.Add(fuseProblemStringId, problem);
                        }
                        else
                        {
                            problem = category.Problems[fuseProblemStringId];
                            problem.Side = EarSide.Both;
                        }

                        AddSolutions(activeProduct, fuseProblem, problem, side);

                        // Example: a problem first added on the right pass with all its solutions
                        // filtered out is removed. One already holding left-side solutions stays
                        // and becomes Both.
                        if (problem.Solutions == null || problem.Solutions.Count == 0)
                        {
                            category.Problems.Remove(fuseProblemStringId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges solutions by parsed StringID. A solution seen on both sides keeps the first
        /// side's object and is marked Both.
        /// </summary>
        private void AddSolutions(IActiveProduct activeProduct, TBWProblem fuseProblem, TBWgProblem problem, EarSide side)
        {
            if (fuseProblem.Solutions != null)
            {
                foreach (TBWSolution fuseSolotion in fuseProblem.Solutions)
                {
                    var fuseSolutionStringId = -1L;
                    var isConvertible = long.TryParse(fuseSolotion.StringID, out fuseSolutionStringId);
                    if (isConvertible && !Filter(activeProduct, fuseSolotion))
                    {
                        TBWgSolution solution;
                        if (!problem.Solutions.ContainsKey(fuseSolutionStringId))
                        {
                            solution = new TBWgSolution();
                            solution.Side = side;
                            solution.FuseSolution = fuseSolotion;
                            problem.Solutions.Add(fuseSolutionStringId, solution);
                        }
                        else
                        {
                            solution = problem.Solutions[fuseSolutionStringId];
                            solution.Side = EarSide.Both;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true to hide an item. With a null product or item nothing is hidden. Each check
        /// below can decide on its own, and the first matching branch sets the result.
        /// </summary>
        private bool Filter(IActiveProduct activeProduct, FilterSerializable filter)
        {
            bool filterOut = false;
            if (activeProduct != null && filter != null)
            {

                // In linear or semi-linear mode, items flagged as excluded from linear mode are
                // hidden at once. Unflagged items go on to the next checks.
                if (CurrentCompressionMode == CurveCompressionMode.Linear || CurrentCompressionMode == CurveCompressionMode.SemiLinear)
                {
                    if (filter.IsExcludedFromLinearMode)
                    {
                        filterOut = filter.IsExcludedFromLinearMode;
                        return filterOut;
                    }
                }

                // In any client mode other than Adult, the pediatric exclusion flag alone decides.
                // The solution-specific checks below run only for Adult.
                if (_Session != null && _Session.ClientFittingMode != ClientTypeFittingMode.Adult)
                {
                    filterOut = filter.IsExcludedFromPediatricMode;
                }
                else
                {
                    // The remaining checks apply only to solutions with exactly one feature
                    // change. Categories, problems and multi-change solutions are kept.
                    TBWSolution solution = filter as TBWSolution;
                    if (solution?.FeatureChanges?.Count == 1)
                    {
                        if (solution.FeatureChanges[0].FeatureID == "Directionality")
                        {
                            // Both sides must expose "Directionality" in their program, and the
                            // active product's current program must offer the requested value.
                            var isFeatureAvailable = _FittingApiFeaturesHandler.GetProgramFeatureById(EarSide.Right, "Directionality") != null &&
                                _FittingApiFeaturesHandler.GetProgramFeatureById(EarSide.Left, "Directionality") != null;
                            // ProgramIndex is used minus one as the index into AllPrograms.
                            // Example: program 1 reads AllPrograms[0].
                            var isProgramSupported = isFeatureAvailable && activeProduct?.AllPrograms[_ProgramHandler.GetCurrentUIProgram(activeProduct.EarSide).ProgramIndex - 1]?.HasFeatureWithValueAvailable("Directionality", solution.FeatureChanges[0].Value) == true;

                            filterOut = !(isFeatureAvailable && isProgramSupported);
                        }
                        else if (solution.FeatureChanges[0].Value == "WDRC")
                        {
                            // A change whose value is "WDRC" is hidden only when both sides
                            // already run WDRC. This branch tests the value, not the feature ID.
                            filterOut = _ProgramHandler.CurrentCompressionMode(EarSide.Right) == CurveCompressionMode.WDRC &&
                                _ProgramHandler.CurrentCompressionMode(EarSide.Left) == CurveCompressionMode.WDRC;
                        }
                        else if (solution.FeatureChanges[0].Value == "SemiLinear")
                        {
                            // Semi-linear needs a non-pediatric fitting and a product supporting
                            // several compression modes. Otherwise it is hidden, and it is also
                            // hidden when this side is already semi-linear.
                            bool supportsSemiLinearMode = _Session.IsPediatricFitting == false && activeProduct.SupportsMultipleCompressionModesInCurrentConfiguration;

                            if (false == supportsSemiLinearMode)
                            {
                                filterOut = true;
                            }
                            else
                            {
                                filterOut = _ProgramHandler.CurrentCompressionMode(activeProduct.EarSide) == CurveCompressionMode.SemiLinear;
                            }
                        }
                        else if (solution.FeatureChanges[0].FeatureID == "FreqLow.Level")
                        {
                            // A "FreqLow.Level" change is hidden when the side's current receiver
                            // type is CIC. Missing receiver data keeps it.
                            DetectableReceiverData receiverData = _Session.GetReceiverData(activeProduct.EarSide);
                            filterOut = receiverData?.CurrentReceiverData?.ReceiverType == ReceiverType.CIC;
                        }
                    }
                }
            }

            return filterOut;
        }

        /// <summary>
        /// A side counts as available when a product store is loaded for it.
        /// </summary>
        private bool IsSideAvailable(IProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Leaves the wizard by navigating, in order, ShellContent to MainView, MainSystemContent
        /// to MainSystemContentView, and MainContent to FittingPage.
        /// </summary>
        private void Close()
        {
            _RegionManager.NavigateTo("MainView")
            .In("ShellContent")
            .ThenTo("MainSystemContentView")
            .In("MainSystemContent")
            .ThenTo("FittingPage")
            .In("MainContent");
        }

        private bool CloseCanExecute()
        {
            return true;
        }

        #region IDisposable

        /// <summary>
        /// With true it returns without releasing anything. With the default false it clears the
        /// data and selection, drops the commands and unsubscribes the events.
        /// </summary>
        public void Dispose(bool bPartially = false)
        {
            if (bPartially)
            {
                return;
            }

            // Data is cleared before the commands are released, so the SelectedSolution reset can
            // still re-query ApplyCommand.
            DisposeFieldsAndProperties();
            DisposeCommands();

            return;
        }

        /// <summary>
        /// Clears the tree and the search state. Selections are reset from solution up to category.
        /// </summary>
        private void DisposeFieldsAndProperties()
        {
            _SearchResultsCategory = null;

            if (Categories != null)
            {
                Categories.Clear();
            }

            Categories = null;

            SearchText = string.Empty;

            SelectedSolution = null;
            SelectedProblem = null;
            SelectedCategory = null;
        }

        /// <summary>
        /// Releases the bound commands and removes the four subscriptions made in Initialize. After
        /// this, Initialize must run again for events to reach the view model.
        /// </summary>
        private void DisposeCommands()
        {
            ApplyCommand = null;
            ClearCommand = null;
            SearchCommand = null;
            SearchKeyDownCommand = null;
            _EventAggregator.GetEvent<SolutionAppliedEvent>().Unsubscribe(OnSolutionApplied);
            _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(OnConnectionStatusChanged);
            _EventAggregator.GetEvent<CurrentProgramChangedEvent>().Unsubscribe(OnCurrentProgramChanged);

            _EventAggregator.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
        }

        #endregion IDisposable
        #endregion
        #region INavigationAware Members

        /// <summary>
        /// Each navigation to the view reloads its products, tree and commands through Refresh.
        /// </summary>
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            Refresh();
        }

        /// <summary>
        /// Returning true tells Prism's region navigation to reuse this instance for every request
        /// instead of creating a new view.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        #endregion

        /// <summary>
        /// String IDs resolved through GetString. The constructor passes this type to AddStrings.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string ChangeConfigWarning = "7822";
            public const string RecalTubeTitle = "7823";
            public const string RecalTubeWarning = "7824";
            public const string ChangeConfigTitle = "7825";
            public const string ExitWithoutApplyingChangesTitle = "7879";
            public const string ExitWithoutApplyingChanges = "7878";
            public const string Done = "7771";
            public const string SaveClose = "7772";
            public const string Next = "7773";
            public const string Previous = "5769";
            public const string Cancel = "2190";
            public const string TOOLS = "2962";
            public const string TALRELIO_GUIDE = "2965";
            public const string OpenLeftEar = "2827";
            public const string OpenRightEar = "2828";
            public const string SatisfyOnWarningMessage = "8099";
            public const string AskToUnlinkMessage = "8100";
            public const string Header = "7933";
            public const string SoundShaperDecreaseLevel = "8068";
            public const string ApplyLeft = "2812";
            public const string ApplyRight = "2813";
            public const string ApplyBoth = "2814";
            public const string Search = "2815";
            public const string Clear = "2816";
            public const string SelectCategory = "2817";
            public const string SelectProblem = "2818";
            public const string ApplySolution = "2819";
            public const string ApplyMessage = "3306";
            public const string SearchResults = "5486";
            public const string CannotApply = "6296";
            public const string CannotApplyInstruction = "6297";
            public const string SmartFit_GUIDE = "9204";
            public const string ReCalibrateDFS_ID = "6594";
        }
    }
}
