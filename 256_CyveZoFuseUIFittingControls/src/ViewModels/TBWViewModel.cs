/*
 * Drives a wizard panel where the user picks a category, then a problem, then a solution, and
 * applies that solution to the current program of the left ear, the right ear or both. Loaded
 * builds a sorted category list from both active products, merging entries present for both ears.
 * It also adds a search results category under key 0, subscribes to product and session changes,
 * and creates the commands. Any product or program change runs Refresh, which disposes everything
 * and loads again, so the lists are rebuilt against the new program's filters. Applying passes
 * checks on compression mode changes and curve consistency, then records gains and feature values
 * for undo before the program changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.UI.FittingControls.Common;
using CyveZo.Fuse.UI.FittingControls.TBW.Models;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    public class TBWViewModel : BaseNotifyViewModel
    {
        #region Fields

        /// <summary>
        /// Source of both active products, the input level display flag, the pediatric mode flag
        /// and change notifications; the load, check and apply steps all read it.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// Used only when a product has no category data, to load that data from configuration.
        /// </summary>
        private readonly IConfigMan _ConfigManager;
        /// <summary>
        /// Set once in the constructor; Loaded reads it on every run, so each refresh recreates the
        /// bass boost view models too.
        /// </summary>
        private readonly bool _CreateLowFrequencyBassBoostViewModel;
        /// <summary>
        /// Synthetic category stored under key 0 of Categories; Search fills its problem list and
        /// Clear empties it, and AddData makes a new one on each load.
        /// </summary>
        private TBWCategory _SearchResultsCategory;
        private LowFrequencyBassBoostViewModel _RightLowFrequencyBassBoostViewModel;
        private LowFrequencyBassBoostViewModel _LeftLowFrequencyBassBoostViewModel;
        private DelegateCommand<EarSide> _ApplyCommand;
        private DelegateCommand _ClearCommand;
        private DelegateCommand _SearchCommand;
        private DelegateCommand<KeyEventArgs> _SearchKeyDownCommand;
        /// <summary>
        /// Keyed by category ID, so the view sees categories in ID order; key 0 holds the search
        /// results category.
        /// </summary>
        private SortedList<long, TBWCategory> _Categories;
        private string _SearchText;
        private TBWCategory _SelectedCategory;
        private TBWProblem _SelectedProblem;
        private TBWSolution _SelectedSolution;
        private bool _IsRightSideVisible;
        private bool _IsLeftSideVisible;

        #endregion Fields

        #region Properties

        public DelegateCommand<EarSide> ApplyCommand
        {
            get
            {
                return _ApplyCommand;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _ApplyCommand, value, () => ApplyCommand);
            }
        }

        public DelegateCommand ClearCommand
        {
            get
            {
                return _ClearCommand;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _ClearCommand, value, () => ClearCommand);
            }
        }

        public DelegateCommand SearchCommand
        {
            get
            {
                return _SearchCommand;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SearchCommand, value, () => SearchCommand);
            }
        }

        public DelegateCommand<KeyEventArgs> SearchKeyDownCommand
        {
            get
            {
                return _SearchKeyDownCommand;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SearchKeyDownCommand, value, () => SearchKeyDownCommand);
            }
        }

        public SortedList<long, TBWCategory> Categories
        {
            get
            {
                return _Categories;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _Categories, value, () => Categories);
            }
        }

        public string SearchText
        {
            get
            {
                return _SearchText;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SearchText, value, () => SearchText);
            }
        }

        public TBWCategory SelectedCategory
        {
            get
            {
                return _SelectedCategory;
            }

            set
            {
                // Changing the category drops the chosen problem, which in turn drops the chosen
                // solution, so a solution from another category can't stay selected. Nothing
                // cascades when the setter reports no change.
                if (this.ChangeAndNotifyPropertyChanged(ref _SelectedCategory, value, () => SelectedCategory))
                {
                    this.SelectedProblem = null;
                }
            }
        }

        public TBWProblem SelectedProblem
        {
            get
            {
                return _SelectedProblem;
            }

            set
            {
                // Clearing or changing the problem resets the solution by the same rule.
                if (this.ChangeAndNotifyPropertyChanged(ref _SelectedProblem, value, () => SelectedProblem))
                {
                    this.SelectedSolution = null;
                }
            }
        }

        public TBWSolution SelectedSolution
        {
            get
            {
                return _SelectedSolution;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _SelectedSolution, value, () => SelectedSolution);
            }
        }

        /// <summary>
        /// Set by CanApply rather than by the data load, so it is updated whenever the Apply
        /// command's state is checked.
        /// </summary>
        public bool IsRightSideVisible
        {
            get
            {
                return _IsRightSideVisible;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _IsRightSideVisible, value, () => IsRightSideVisible);
            }
        }

        public bool IsLeftSideVisible
        {
            get
            {
                return _IsLeftSideVisible;
            }

            set
            {
                this.ChangeAndNotifyPropertyChanged(ref _IsLeftSideVisible, value, () => IsLeftSideVisible);
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Chains with no session, string service or config manager, and with no bass boost view
        /// models.
        /// </summary>
        public TBWViewModel()
            : this(null, null, null, false)
        {
        }

        public TBWViewModel(
            ISession session,
            IStringServiceManager stringService,
            IConfigMan configManager,
            bool createLowFrequencyBassBoostViewModel = false)
                : base(stringService)
        {
            _Session = session;
            _ConfigManager = configManager;
            _CreateLowFrequencyBassBoostViewModel = createLowFrequencyBassBoostViewModel;

            // Design mode registers fixed fallback names instead of the run-time string IDs;
            // AddData picks the search results name by the same test.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Tears down subscriptions, data, selections and commands, then rebuilds them all. Dispose
        /// must come first so that Loaded does not subscribe to the same products a second time.
        /// </summary>
        private void Refresh()
        {
            Dispose();
            Loaded();
        }

        private void CreateCommands()
        {
            // The command parameter is the target side; CanApply with that same side decides
            // whether the command can run.
            ApplyCommand = new DelegateCommand<EarSide>((EarSide c) => Apply(c), (EarSide c) => CanApply(c));
            ClearCommand = new DelegateCommand((c) => Clear());
            SearchCommand = new DelegateCommand((c) => Search());
            SearchKeyDownCommand = new DelegateCommand<KeyEventArgs>((KeyEventArgs c) => SearchKeyDown(c));
        }

        /// <summary>
        /// Entry point when the view appears, and the rebuild half of Refresh. Each run makes new
        /// categories, subscriptions and commands, so running it twice expects a Dispose in
        /// between.
        /// </summary>
        public void Loaded()
        {
            AddData();

            SubscribeToEvents(EarSide.BOTH_EARS);

            if (_Session != null)
            {
                _Session.PropertyChanged += Session_PropertyChanged;
            }

            CreateCommands();
            // The bass boost view models are made only for ears whose current program has the
            // JALLERIX.LFBassboost feature. A missing product or program leaves that ear without one.
            if (_CreateLowFrequencyBassBoostViewModel)
            {
                CreateLowFrequencyBassBoostViewModel(EarSide.BOTH_EARS);
            }
        }

        /// <summary>
        /// BOTH_EARS recurses into right, then left. Each single-side call overwrites that side's
        /// field and leaves the field untouched when the feature is absent, which after Dispose
        /// means null.
        /// </summary>
        private void CreateLowFrequencyBassBoostViewModel(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                CreateLowFrequencyBassBoostViewModel(EarSide.RIGHT_EAR);
                CreateLowFrequencyBassBoostViewModel(EarSide.LEFT_EAR);
            }
            else
            {
                ActiveProduct activeProduct = null;

                if (side == EarSide.RIGHT_EAR)
                {
                    activeProduct = _Session.ActiveProductRight;
                }
                else
                {
                    activeProduct = _Session.ActiveProductLeft;
                }

                if (activeProduct != null
                    && activeProduct.CurrentProgram != null
                    && activeProduct.CurrentProgram.Environment != null
                    && activeProduct.CurrentProgram.Environment.Features != null
                    && activeProduct.CurrentProgram.Environment.Features.ContainsKey("JALLERIX.LFBassboost"))
                {
                    IFeature feature = activeProduct.CurrentProgram.Environment.Features["JALLERIX.LFBassboost"];

                    if (side == EarSide.RIGHT_EAR)
                    {
                        _RightLowFrequencyBassBoostViewModel = new LowFrequencyBassBoostViewModel(feature, activeProduct.CurrentProgram, _Session, side);
                    }
                    else
                    {
                        _LeftLowFrequencyBassBoostViewModel = new LowFrequencyBassBoostViewModel(feature, activeProduct.CurrentProgram, _Session, side);
                    }
                }
            }
        }

        public void Unloaded()
        {
            Dispose();
        }

        /// <summary>
        /// BOTH_EARS recurses into left, then right, and a side without an active product is
        /// skipped. UnsubscribeToEvents mirrors this on whatever products the session returns at
        /// that moment.
        /// </summary>
        private void SubscribeToEvents(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                SubscribeToEvents(EarSide.LEFT_EAR);
                SubscribeToEvents(EarSide.RIGHT_EAR);
            }
            else
            {
                var activeProduct = _Session.GetActiveProduct(side);

                if (activeProduct != null)
                {
                    activeProduct.CurrentProgramChanged += CurrentProgramChanged;
                }
            }
        }

        private void UnsubscribeToEvents(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                UnsubscribeToEvents(EarSide.LEFT_EAR);
                UnsubscribeToEvents(EarSide.RIGHT_EAR);
            }
            else
            {
                var activeProduct = _Session.GetActiveProduct(side);

                if (activeProduct != null)
                {
                    activeProduct.CurrentProgramChanged -= CurrentProgramChanged;
                }
            }
        }

        private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // New product and program objects may replace the existing ones after this view model is created.
            // Respond to PropertyChanged notification in a manner similar to CurrentProgramChanged notification.
            if (e.PropertyName == "ActiveProductLeft" || e.PropertyName == "ActiveProductRight")
            {
                Refresh();
            }
        }

        /// <summary>
        /// A program switch changes the compression mode and the features that Filter and the bass
        /// boost view models depend on, so the whole panel is rebuilt.
        /// </summary>
        private void CurrentProgramChanged(object sender, CyveZo.Fuse.Common.EventArgs<Program, Program> e)
        {
            Refresh();
        }

        private void SearchKeyDown(KeyEventArgs key)
        {
            // Only Enter starts a search; other keys leave the results as they are.
            if (key.Key == Key.Return)
            {
                Search();
            }
        }

        private void Search()
        {
            // Deselecting first clears problem and solution through the property cascade, before
            // the result list changes under them.
            SelectedCategory = null;
            _SearchResultsCategory.Problems.Clear();

            // Blank or whitespace text leaves the search results empty and nothing selected.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                foreach (var category in Categories.Values)
                {
                    foreach (var problem in category.Problems.Values)
                    {
                        // Matching is a case-insensitive substring test on the problem's display
                        // name, so for example 'LOUD' matches 'Too loud'. The ID check keeps a
                        // single entry when the same problem sits in several categories.
                        if (problem.FuseProblem.Name.StringValue.ToLower().Contains(SearchText.ToLower())
                            && !_SearchResultsCategory.Problems.ContainsKey(problem.FuseProblem.ID))
                        {
                            _SearchResultsCategory.Problems.Add(problem.FuseProblem.ID, problem);
                        }
                    }
                }

                // Values[0] is the entry with the smallest key. The search results category sits
                // under key 0, so it is that entry when no category ID is negative, and selecting
                // it shows the matches.
                SelectedCategory = Categories.Values[0];
            }
        }

        private void Clear()
        {
            // Empties the text and the matches but keeps the selection unless the results category
            // is the one open.
            SearchText = string.Empty;
            _SearchResultsCategory.Problems.Clear();

            // When the results category is already shown, setting null and back forces change
            // notifications so the view drops the old matches; the null step also clears problem
            // and solution.
            if (SelectedCategory == Categories.Values[0])
            {
                SelectedCategory = null;
                SelectedCategory = Categories.Values[0];
            }
        }

        /// <summary>
        /// Serves as the Apply command's can-execute check and also updates the side visibility
        /// flags, so visibility follows each re-evaluation of the command.
        /// </summary>
        private bool CanApply(EarSide side)
        {
            var activeProduct = _Session.GetActiveProduct(side);

            if (side == EarSide.NO_EARS)
            {
                return false;
            }
            else if (side == EarSide.BOTH_EARS)
            {
                // Both ears need both single-side checks to pass; a solution marked RIGHT_EAR only
                // fails here even though its right-ear check succeeds.
                return CanApply(EarSide.RIGHT_EAR) && CanApply(EarSide.LEFT_EAR);
            }
            else
            {
                if (side == EarSide.LEFT_EAR)
                {
                    IsLeftSideVisible = IsSideAvailable(activeProduct);
                }
                else if (side == EarSide.RIGHT_EAR)
                {
                    IsRightSideVisible = IsSideAvailable(activeProduct);
                }

                if (SelectedSolution != null)
                {
                    if (SelectedSolution.FuseSolution != null)
                    {
                        // A solution with neither offsets nor feature changes has nothing to apply
                        // and falls through to false.
                        if (SelectedSolution.FuseSolution.Offsets != null || SelectedSolution.FuseSolution.FeatureChanges != null)
                        {
                            // The solution's Side must report that it contains this side, and the
                            // current program's filter rules must not exclude the solution.
                            return SelectedSolution.Side.ContainsSide(side) && Filter(activeProduct, SelectedSolution.FuseSolution) == false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// One call, both ears included, forms a single undo transaction named after the side.
        /// </summary>
        private void Apply(EarSide side)
        {
            if (CanApplySolution())
            {
                // The flag StartTransaction returns is handed back to EndTransaction unchanged.
                var wasTransactionStarter = UndoRedo.StartTransaction("Apply Solution " + side);

                ApplySolution(side);

                UndoRedo.EndTransaction(wasTransactionStarter);
            }
        }

        /// <summary>
        /// Blocks applying only when the solution's 65 dB curve would stay hidden and can't be
        /// rebuilt from the 50 and 80 dB curves. Solutions without offsets pass.
        /// </summary>
        private bool CanApplySolution()
        {
            var offsets = SelectedSolution?.FuseSolution?.Offsets;

            if (offsets == null)
            {
                return true;
            }

            // Return true unless
            //   the offsets contains a curve with input level = 65
            //   AND the show input level curve is off
            //   AND the set of input level curves are not consistent with a two-curve solution.

            IEnumerable<SysCurve> validOffsets = offsets.Where(o => o.Pairs.Values.Any(p => p.Intensity != 0));

            // Curves whose intensities are all zero were dropped first. A flat 65 dB curve
            // therefore doesn't count here, and a flat 50 or 80 dB curve counts as missing in the
            // two-curve check.
            var curve65 = validOffsets.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB65);

            // The 65 dB curve matters only while it is hidden; with ShowInputLevel65 on, any
            // offsets pass.
            if (curve65 != null && _Session.ShowInputLevel65 == false)
            {
                if (CanOffsetsBeUsedForATwoCurveSolution(validOffsets) == false)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Applies the solution.
        /// </summary>
        /// <param name="side">The side</param>
        private void ApplySolution(EarSide side)
        {
            // With no selected solution nothing happens, BOTH_EARS included.
            if (SelectedSolution != null)
            {
                switch (side)
                {
                    case EarSide.BOTH_EARS:
                        // Both sides are checked before either changes, so a refused compression
                        // change on one ear leaves both ears as they were.
                        if (IsSolutionPossible(EarSide.RIGHT_EAR) && IsSolutionPossible(EarSide.LEFT_EAR))
                        {
                            ApplySolution(EarSide.RIGHT_EAR);
                            ApplySolution(EarSide.LEFT_EAR);
                        }
                        break;
                    case EarSide.LEFT_EAR:
                    case EarSide.RIGHT_EAR:
                        if (IsSolutionPossible(side))
                        {
                            var activeProduct = _Session.GetActiveProduct(side);
                            if (activeProduct != null)
                            {
                                var program = activeProduct.CurrentProgram;
                                var solution = SelectedSolution.FuseSolution;

                                if (program != null && solution != null)
                                {
                                    // Gains and every feature value are recorded before the
                                    // program changes, so undoing this transaction can restore
                                    // them; recording after ApplySolution would capture only the
                                    // new values.
                                    UndoRedo.Record(program, nameof(Program.Gains));
                                    if (program.Environment != null && program.Environment.Features != null)
                                    {
                                        foreach (var feature in program.Environment.Features.Values)
                                        {
                                            UndoRedo.Record(feature, nameof(feature.Value));
                                        }
                                    }

                                    program.ApplySolution(solution);
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Determines whether should solution possible.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns> Return true, if should solution can apply else false
        /// </returns>
        private bool IsSolutionPossible(EarSide side)
        {
            // Defaults to possible; only a compression mode change to something other than WDRC
            // needs the validator's consent.
            bool result = true;
            TextWizardSolution fuseSolution = SelectedSolution.FuseSolution;
            if (fuseSolution != null && (fuseSolution.FeatureChanges != null))
            {
                // Only the first feature change is inspected. With an empty FeatureChanges,
                // FirstOrDefault yields a default pair whose Value is null, so the result stays
                // true.
                FeatureChange featureChange = fuseSolution.FeatureChanges.FirstOrDefault().Value;
                if (featureChange != null
                    && featureChange.Value != null
                    && featureChange.FeatureID != null
                    && featureChange.FeatureID == "JALLERIX.CompressionMode"
                    && featureChange.Value != "WDRC")
                {
                    // A new validator is made on each call for the given side and answers whether
                    // that side can switch compression.
                    CompressionChangeValidator compressionChangeValidator =
                    new CompressionChangeValidator(_Session, side, StringService);
                    result = compressionChangeValidator.IsCompressionChangePossible();
                }
            }

            return result;
        }

        /// <summary>
        /// Checks if the existing curves can be used for two curve frequency shaping algorithm
        /// </summary>
        private bool CanOffsetsBeUsedForATwoCurveSolution(IEnumerable<SysCurve> offsets)
        {
            // Receives only curves with at least one nonzero intensity, so these lookups see only
            // curves that are not flat.
            SysCurve curve50 = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB50);
            SysCurve curve65 = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB65);
            SysCurve curve80 = offsets.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB80);

            // All three curves must exist.
            if (curve50 == null || curve65 == null || curve80 == null)
            {
                // Without all three curves, the 65 dB curve can't be derived from the outer two.
                return false;
            }

            // None of the curves should be empty.
            if (curve50.AssignedFrequencies == null || curve65.AssignedFrequencies == null || curve80.AssignedFrequencies == null)
            {
                return false;
            }

            // number of points in each curve should be equal
            if (curve65.AssignedFrequencies.Count != curve50.AssignedFrequencies.Count
                || curve80.AssignedFrequencies.Count != curve50.AssignedFrequencies.Count)
            {
                // Differing point counts rule out a shared frequency grid.
                return false;
            }

            // each frequency in each curve should be same
            foreach (var frequency in curve50.AssignedFrequencies)
            {
                if (!curve65.AssignedFrequencies.Contains(frequency))
                {
                    return false;
                }

                if (!curve80.AssignedFrequencies.Contains(frequency))
                {
                    return false;
                }

                // check to confirm mid curve is an average of lower and higher curves
                if (((curve50[frequency] + curve80[frequency]) * 0.5) != curve65[frequency])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Initializes all the data.
        /// </summary>
        private void AddData()
        {
            // Categories is null after Dispose; the clear branch covers a load that no Dispose
            // preceded.
            if (Categories == null)
            {
                Categories = new SortedList<long, TBWCategory>();
            }
            else
            {
                Categories.Clear();
            }

            // Left goes first, so an entry found for both ears is first tagged LEFT_EAR and then
            // promoted to BOTH_EARS when the right product lists the same ID.
            AddCategories(_Session.ActiveProductLeft, EarSide.LEFT_EAR);
            AddCategories(_Session.ActiveProductRight, EarSide.RIGHT_EAR);

            _SearchResultsCategory = new TBWCategory();
            _SearchResultsCategory.FuseCategory = new TextWizardCategory();

            if (IsInDesignMode)
            {
                _SearchResultsCategory.FuseCategory.Name = DesignTimeStringIDs.SearchResults.Item2;
            }
            else
            {
                _SearchResultsCategory.FuseCategory.Name = GetString(RunTimeStringIDs.SearchResults);
            }

            // No product category may use key 0, since SortedList.Add throws on a duplicate key.
            Categories.Add(0, _SearchResultsCategory);
        }

        /// <summary>
        /// No product means no categories from that side.
        /// </summary>
        private void AddCategories(IActiveProduct activeProduct, EarSide side)
        {
            if(activeProduct != null)
            {
                var productAsObject = activeProduct as object;

                if (activeProduct.TBWCategories == null ||
                    (activeProduct.TBWCategories!= null && activeProduct.TBWCategories.Count == 0))
                {
                    // If there is no categories for the product, add them from the configurations
                    _ConfigManager.LoadTBWCategoryData(ref productAsObject);
                }

                // Re-read after the configuration load, which may still leave it null.
                if (activeProduct.TBWCategories != null)
                {
                    foreach (var fuseCategory in activeProduct.TBWCategories.Values)
                    {
                        // An excluded category is skipped whole, so its problems and solutions
                        // never appear for that side.
                        if (Filter(activeProduct, fuseCategory) == false)
                        {
                            TBWCategory category;
                            if (!Categories.ContainsKey(fuseCategory.ID))
                            {
                                category = new TBWCategory();
                                category.Side = side;
                                category.FuseCategory = fuseCategory;

                                Categories.Add(fuseCategory.ID, category);
                            }
                            else
                            {
                                category = Categories[fuseCategory.ID];
                                category.Side = EarSide.BOTH_EARS;
                            }

                            // Problems are merged even into an existing category, so each side
                            // adds its own problems to the shared entry.
                            AddProblems(activeProduct, fuseCategory, category, side);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the category merge one level down: a problem ID seen for the second side turns
        /// the entry to BOTH_EARS, while a problem listed for one side keeps that side. If left and
        /// right both list problem 7 in category 5, it becomes BOTH_EARS; problem 9 on the right
        /// alone stays RIGHT_EAR.
        /// </summary>
        private void AddProblems(IActiveProduct activeProduct, TextWizardCategory fuseCategory, TBWCategory category, EarSide side)
        {

            if (fuseCategory.Problems != null)
            {
                foreach (var fuseProblem in fuseCategory.Problems.Values)
                {
                    if (Filter(activeProduct, fuseProblem) == false)
                    {
                        TBWProblem problem;
                        if (!category.Problems.ContainsKey(fuseProblem.ID))
                        {
                            problem = new TBWProblem();
                            problem.Side = side;
                            problem.FuseProblem = fuseProblem;
                            category.Problems.Add(fuseProblem.ID, problem);
                        }
                        else
                        {
                            problem = category.Problems[fuseProblem.ID];
                            problem.Side = EarSide.BOTH_EARS;
                        }

                        AddSolutions(activeProduct, fuseProblem, problem, side);
                    }
                }
            }
        }

        /// <summary>
        /// Last level of the merge; the resulting solution Side later decides in CanApply which
        /// ears the Apply command accepts.
        /// </summary>
        private void AddSolutions(IActiveProduct activeProduct, TextWizardProblem fuseProblem, TBWProblem problem, EarSide side)
        {
            if (fuseProblem.Solutions != null)
            {
                foreach (var fuseSolution in fuseProblem.Solutions.Values)
                {
                    if (Filter(activeProduct, fuseSolution) == false)
                    {
                        TBWSolution solution;
                        if (!problem.Solutions.ContainsKey(fuseSolution.ID))
                        {
                            solution = new TBWSolution();
                            solution.Side = side;
                            solution.FuseSolution = fuseSolution;
                            problem.Solutions.Add(fuseSolution.ID, solution);
                        }
                        else
                        {
                            solution = problem.Solutions[fuseSolution.ID];
                            solution.Side = EarSide.BOTH_EARS;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Filters the specified TBW run time filter.
        /// </summary>
        /// <param name="activeProduct">The active product if any</param>
        /// <param name="filter">The TBW run time filter.</param>
        /// <returns> Return true, if fitter can remove the problem from display otherwise fails </returns>
        private bool Filter(IActiveProduct activeProduct, TextBaseWizardRunTimeFilter filter)
        {
            // Returns true when the item is to be hidden or refused; without a product, a program
            // or a filter, nothing is excluded.
            if (activeProduct != null && activeProduct.CurrentProgram != null && filter != null)
            {
                // Linear and semi-linear modes decide on their own, and pediatric mode is
                // consulted only for other compression modes. With linear mode and pediatric
                // fitting both on, only IsExcludedFromLinearMode counts.
                if (activeProduct.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear
                    || activeProduct.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.SemiLinear)
                {
                    return filter.IsExcludedFromLinearMode;
                }
                if ((_Session != null && _Session.IsPediatricFittingModeEnabled))
                {
                    return filter.IsExcludedFromPediatricMode;
                }
            }

            return false;
        }

        /// <summary>
        /// A side counts as available when it has an active product with a current program;
        /// CanApply turns this into the side's visibility flag.
        /// </summary>
        private bool IsSideAvailable(IActiveProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return false;
            }

            if (activeProduct.CurrentProgram == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribes from the products the session returns now, before the fields are reset.
            UnsubscribeToEvents(EarSide.BOTH_EARS);

            if (_Session != null)
            {
                _Session.PropertyChanged -= Session_PropertyChanged;
            }

            // Dispose is also the first half of Refresh, so afterwards the instance must go
            // through Loaded again before commands or categories are used.
            DisposeLowFrequencyBassBoostViewModels();
            DisposeFieldsAndProperties();
            DisposeCommands();
        }

        /// <summary>
        /// Each side's view model is disposed once and nulled, so a repeated Dispose does nothing
        /// more here.
        /// </summary>
        private void DisposeLowFrequencyBassBoostViewModels()
        {
            // Dispose every LowFrequencyBassBoostViewModels
            if (_RightLowFrequencyBassBoostViewModel != null)
            {
                _RightLowFrequencyBassBoostViewModel.Dispose();
                _RightLowFrequencyBassBoostViewModel = null;
            }
            if (_LeftLowFrequencyBassBoostViewModel != null)
            {
                _LeftLowFrequencyBassBoostViewModel.Dispose();
                _LeftLowFrequencyBassBoostViewModel = null;
            }
        }

        /// <summary>
        /// Selections are cleared from solution up to category, and SearchText becomes empty rather
        /// than null.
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
        /// Nulling the command properties raises change notifications, so bound controls lose their
        /// commands until Loaded creates new ones.
        /// </summary>
        private void DisposeCommands()
        {
            ApplyCommand = null;
            ClearCommand = null;
            SearchCommand = null;
            SearchKeyDownCommand = null;
        }

        #endregion Methods

        #region StringIDs

        /// <summary>
        /// Keys resolved through GetString at run time; the constructor registers this type with
        /// AddStrings outside design mode.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string ApplyLeft = "2812";
            public static readonly string ApplyRight = "2813";
            public static readonly string ApplyBoth = "2814";
            public static readonly string Search = "2815";
            public static readonly string Clear = "2816";
            public static readonly string SelectCategory = "2817";
            public static readonly string SelectProblem = "2818";
            public static readonly string ApplySolution = "2819";
            public static readonly string ApplyMessage = "3306";
            public static readonly string SearchResults = "5486";
        }

        /// <summary>
        /// Design-time pairs of a key and a fixed ObjectName with ID -1; AddData uses
        /// SearchResults.Item2 directly as the search category's name.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ApplyLeft = new Tuple<string, ObjectName>("ApplyLeft", new ObjectName(-1, "Apply Left"));
            public static readonly Tuple<string, ObjectName> ApplyRight = new Tuple<string, ObjectName>("ApplyRight", new ObjectName(-1, "Apply Right"));
            public static readonly Tuple<string, ObjectName> ApplyBoth = new Tuple<string, ObjectName>("ApplyBoth", new ObjectName(-1, "Apply to Both Ears"));
            public static readonly Tuple<string, ObjectName> Search = new Tuple<string, ObjectName>("Search =", new ObjectName(-1, "Search"));
            public static readonly Tuple<string, ObjectName> Clear = new Tuple<string, ObjectName>("Clear =", new ObjectName(-1, "Clear"));
            public static readonly Tuple<string, ObjectName> SelectCategory = new Tuple<string, ObjectName>("SelectCategory", new ObjectName(-1, "Select a Category"));
            public static readonly Tuple<string, ObjectName> SelectProblem = new Tuple<string, ObjectName>("SelectProblem", new ObjectName(-1, "Select a Problem"));
            public static readonly Tuple<string, ObjectName> ApplySolution = new Tuple<string, ObjectName>("ApplyMessage", new ObjectName(-1, "Apply a Solution"));
            public static readonly Tuple<string, ObjectName> ApplyMessage = new Tuple<string, ObjectName>("ApplyMessage", new ObjectName(-1, "To apply right/left separately, unlink hearing instruments."));
            public static readonly Tuple<string, ObjectName> SearchResults = new Tuple<string, ObjectName>("SearchResults", new ObjectName(-1, "Search Results"));
        }

        #endregion StringIDs
    }
}
