/*
 * Backs an editing grid for the nHL-to-eHL correction curve. Initialize builds one header cell and
 * one value cell per frequency from the fitting-rule handler, and seeds the values from the saved
 * pediatric preference curve or, failing that, the handler's default. Each value cell's Content
 * change recomputes IsDirty by comparing the cells' curve with that same baseline, and IsDirty in
 * turn enables SaveCommand. Save writes the curve into the pediatric preferences and persists
 * them; when opened from preferences it then closes, otherwise it shows a recalculation dialog and
 * pushes the curve into the handler before targets are regenerated. Dispose unhooks the cell
 * handlers and clears IsInitialized so a later Initialize rebuilds the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Pediatrics.Support;
using CyveZo.Fuse2.Pediatrics.ViewModels.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.DataModels;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.CurveAdjustmentControl;
using CyveZo.XPlatform.Curves;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.Pediatrics.ViewModels
{
    public class DSLv5ABRCorrectionsViewModel : BaseViewModel, IDSLv5ABRCorrectionsViewModel
    {
        /// <summary>
        /// Whole-number text the view may accept: 0 through 120 without leading zeros, -1 through
        /// -10, or a lone minus sign so that a negative value can be typed one character at a time.
        /// </summary>
        private const string VALIDATION_PATTERN = "^((-10)|(0)|(120)|((-)|(-)[1-9])|([1-9]\\d{0,1})|((1)[0-1][0-9]))$";
        /// <summary>
        /// ChildCell_PropertyChanged filters on this name so that only value edits, and no other
        /// cell property change, trigger a dirty check.
        /// </summary>
        private const string CONTENT_PROPERTY_NAME = "Content";

        #region RunTimeStringIDs Subclasses

        /// <summary>
        /// All Run-Time StringIDs for this ViewModel
        /// </summary>
        public static class RunTimeStringIDs
        {
            public static readonly string ABRTitle = "6762";
            public static readonly string Reset = "10133";
            public static readonly string Save = "2184";
            public static readonly string Close = "2874";
            public static readonly string DSLv5About = "10138";
            public static readonly string DSLv5AboutTitle = "9748";
            public static readonly string RecalculateTitle = "10196";
            public static readonly string Ok = "2197";
        }


        #endregion

        #region Fields

        /// <summary>
        /// All three services can be null, since the parameterless constructor passes nulls, so
        /// every use below goes through null-conditional access or an explicit check.
        /// </summary>
        private readonly IFittingAPIFittingRuleHandler _FittingRuleHandler;
        private readonly IPreferenceService _PreferenceService;
        private readonly IUndoRedoService _UndoRedoService;
        /// <summary>
        /// Created in Save and handed to the recalculation dialog, then read back in Recalculate
        /// once that dialog has closed.
        /// </summary>
        private FittingRuleParameterRecalculateDialogContext _RecalculateDialogContext;
        private int _Columns;
        private int _Rows;
        private bool _IsDirty;

        #endregion

        /// <summary>
        /// Null when no dialog context is set or it is of another type, so every caller checks
        /// before use.
        /// </summary>
        private TargetRuleParameterDlgContext Context => DialogContext as TargetRuleParameterDlgContext;
        public ObservableCollection<ICurveCell> Cells { get; private set; }
        /// <summary>
        /// Set once in Initialize; it decides whether Save closes directly or goes through the
        /// recalculation dialog.
        /// </summary>
        public bool IsPreferenceDialog { get; private set; }

        public ICommand AboutCommand { get; }
        public ICommand ResetCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand CloseCommand { get; }

        public string ValidationPattern => VALIDATION_PATTERN;

        public int Columns
        {
            get => _Columns;
            private set => SetProperty(ref _Columns, value);
        }

        public int Rows
        {
            get => _Rows;
            private set => SetProperty(ref _Rows, value);
        }

        public bool IsDirty
        {
            get => _IsDirty;
            private set => SetProperty(ref _IsDirty, value);
        }

        #region Constructor and Dispose/Initialize

        /// <summary>
        /// Default constructor - required for Unity Resolver when used with the IoC Container.
        /// </summary>
        public DSLv5ABRCorrectionsViewModel()
            : this(null, null, null, null, null)
        {
        }

        /// <summary>
        /// Constructor that initializes the settings dialog.
        /// </summary>
        /// <param name="preferenceService">(INJECTED) The preference service.</param>
        public DSLv5ABRCorrectionsViewModel(IStringServiceManager stringServiceManager,
            IPreferenceService preferenceService,
            ICyveZoDialogService cyvezoDialogService,
            IFittingAPIFittingRuleHandler fittingRuleHandler,
            IUndoRedoService undoRedoService)
            : base(stringServiceManager, cyvezoDialogService)
        {
            _PreferenceService = preferenceService;
            _FittingRuleHandler = fittingRuleHandler;
            _UndoRedoService = undoRedoService;

            AboutCommand = new DelegateCommand(() => About().Await());
            ResetCommand = new DelegateCommand(Reset);
            // ObservesProperty re-queries CanSave whenever IsDirty raises a change, so the Save
            // button follows the dirty state without manual notification.
            SaveCommand = new DelegateCommand(() => Save().Await(), CanSave).ObservesProperty(() => IsDirty);
            CloseCommand = new DelegateCommand(() => Close().Await());
            Cells = new ObservableCollection<ICurveCell>();
        }

        /// <summary>
        /// The View's Loaded (Appear) event calls this method. Any one-time init behavior can occur here.
        /// </summary>
        public override void Initialize()
        {
            // Repeated Loaded events do nothing until Dispose clears the flag.
            if (!IsInitialized)
            {
                base.Initialize();

                AddStrings(typeof(RunTimeStringIDs));

                IsPreferenceDialog = Context?.FromSource == TargetRuleLaunchFromOption.Preferences;

                // Row 0 holds the frequency headers and row 1 the editable values.
                Rows = 2;
                // Columns must be set before InitializeCurveAdjustCells, whose loop is bounded by
                // it; with no handler or no frequencies it is 0 and no cells are built.
                Columns = _FittingRuleHandler?.GetDSLv5Frequencies()?.Length ?? 0;
                InitializeCurveAdjustCells();

                IsInitialized = true;
            }
        }

        /// <summary>
        /// The View's Unloaded (Disappear) event calls this method. Some UI Views/Windows persist after hidden.
        /// Unhook events, dispose of members, and reset state/flags to return to an
        ///  initial startup state when this View (and its ViewModel) will be garbage collected.
        /// </summary>
        public override void Dispose()
        {
            // Header cells were never subscribed, so only the value cells need unhooking.
            DisposeCells();

            base.Dispose();

            // Clearing the flag lets the next Initialize rebuild the cells and reread the
            // preferences.
            IsInitialized = false;
        }

        #endregion

        #region Private Functions
        private Task About()
        {
            var p = new DialogParameters
            {
                { "Title", GetString(RunTimeStringIDs.DSLv5AboutTitle) },
            };

            // With no dialog service a completed task is returned, so the command finishes without
            // showing anything.
            return CyveZoDialogService?.ShowDialogAsync("DSLv5AboutDialog", p, true) ?? Task.CompletedTask;
        }

        private void Reset()
        {
            // This restores the handler's default curve, not the saved preference curve. Each
            // changed cell raises Content, so IsDirty is recomputed against the saved baseline and
            // can become true after a reset.
            ResetCurveAdjustCells();
        }

        private bool CanSave()
        {
            return IsDirty;
        }

        private async Task Save()
        {
            // The curve comes from the current cell contents; if the preferences object is absent,
            // nothing is persisted, but the close or recalculate step below still runs.
            var curve = Cells.GetDomainCurveFromCurveCells();
            var prefCurve = curve?.ConvertToPreferenceCurve();
            if (_PreferenceService?.PediatricsPreferences != null)
            {
                _PreferenceService.PediatricsPreferences.NHLToEHLCurve = prefCurve;
                await _PreferenceService.SavePediatricPreferences();
            }

            // Opened from preferences, no targets are regenerated; the caller learns of the save
            // through Context.IsSaved and the IsModified flag.
            if (IsPreferenceDialog)
            {
                if (Context != null)
                {
                    Context.IsSaved = true;
                }
                if (_PreferenceService?.PediatricsPreferences != null)
                {
                    _PreferenceService.PediatricsPreferences.IsModified = true;
                }
                await RaiseRequestClose();
            }
            else
            {
                // The option is preset to TargetsAndGains, and Recalculate reads it back from this
                // same object after the dialog closes.
                _RecalculateDialogContext = new FittingRuleParameterRecalculateDialogContext
                {
                    RecalculateOption = FittingRuleParameterRecalculateOption.TargetsAndGains
                };
                var p = new DialogParameters
                    {
                        { "Title", GetString(RunTimeStringIDs.RecalculateTitle) },
                        { "DialogContext", _RecalculateDialogContext }
                    };

                // Without a dialog service a None result is used and the flow continues straight
                // to Recalculate.
                var result = await (CyveZoDialogService?.ShowDialogAsync("FittingRuleParameterRecalculateView", p, true) ??
                    Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
                // Recalculate does not read this result; what it does depends only on the option
                // held in the shared context.
                await Recalculate(result);
            }
        }

        private Task Close()
        {
            return RaiseRequestClose();
        }

        private Task Recalculate(IDialogResult dialogResult)
        {
            bool resetUndoRedo = false;
            // Only the TargetsAndGains option clears the undo history and also tells the
            // regeneration to reset undo/redo.
            if (_RecalculateDialogContext?.RecalculateOption == FittingRuleParameterRecalculateOption.TargetsAndGains)
            {
                _UndoRedoService?.Clear();
                resetUndoRedo = true;
            }

            if (_FittingRuleHandler != null)
            {
                // The curve is rebuilt from the cells, so the handler receives exactly what the
                // grid shows.
                var curve = Cells.GetDomainCurveFromCurveCells();
                _FittingRuleHandler.UpdateDSLv5Parameters(curve);
                // Targets are regenerated for both ears before the view closes.
                _FittingRuleHandler.RegenerateTargetsAsync(EarSide.Both, resetUndoRedo);
            }

            return Close();
        }

        private void ChildCell_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e?.PropertyName == CONTENT_PROPERTY_NAME)
            {
                IsDirty = CheckIfIsDirty();
            }
        }

        private void InitializeCurveAdjustCells()
        {
            if (Cells?.Any() == true)
            {
                Cells.Clear();
            }

            //Get the dsl v5 abr corrections curve
            List<ICurveCell> cells = null;
            if(_FittingRuleHandler != null)
            {
                var frequencies = _FittingRuleHandler.GetDSLv5Frequencies();

                if (frequencies != null)
                {
                    // The baseline is the saved preference curve if present, else the handler
                    // default; CheckIfIsDirty uses the same order, so a freshly built grid starts
                    // clean.
                    var nhlToEhlCurve = (_PreferenceService?.PediatricsPreferences?.NHLToEHLCurve)?.ConvertToDomainCurve() ?? _FittingRuleHandler.DefaultCurvenHLToeHL;
                    cells = new List<ICurveCell>();

                    for (int i = 0; i < Columns; i++)
                    {
                        if (i < frequencies.Length)
                        {
                            var frequency = frequencies[i];
                            // A frequency with no matching point on the curve gets empty content.
                            var childCell = new CurveCellViewModel
                            {
                                Content = nhlToEhlCurve?.CurvePoints?.FirstOrDefault(p => p?.Frequency == frequency)?.Intensity.ToString() ?? string.Empty,
                                Column = i,
                                Row = 1
                            };
                            childCell.PropertyChanged += ChildCell_PropertyChanged;

                            // Tag keeps the raw frequency while Content shows the formatted
                            // header, and ResetCurveAdjustCells matches headers by that formatted
                            // text.
                            var parentCell = new CurveCellViewModel
                            {
                                Tag = frequency,
                                Content = frequency.GetHeaderTitleFromFrequency(),
                                Column = i,
                                Children = new List<ICurveCell>() { childCell },
                                IsHeader = true,
                                Row = 0
                            };

                            // Headers are inserted at index i, ahead of every value cell, and
                            // value cells are appended, so all headers come first and then all
                            // values. For two frequencies: after i=0 the list is [H0, C0]; at i=1,
                            // H1 goes to index 1 and C1 to the end, giving [H0, H1, C0, C1].
                            if (cells.Count == 0)
                            {
                                cells.Add(parentCell);
                                cells.Add(childCell);
                            }
                            else
                            {
                                cells.Insert(i, parentCell);
                                cells.Insert(cells.Count, childCell);
                            }
                        }
                    }
                }
            }

            Cells.AddRange(cells);
        }

        private void ResetCurveAdjustCells()
        {
            // An empty grid is rebuilt from scratch, which seeds it from the preferences rather
            // than from the default.
            if (Cells?.Any() != true)
            {
                InitializeCurveAdjustCells();
            }
            else if (_FittingRuleHandler != null)
            {
                var nhealCurve = _FittingRuleHandler.DefaultCurvenHLToeHL;

                if (nhealCurve?.CurvePoints != null)
                {
                    var frequencies = _FittingRuleHandler.GetDSLv5Frequencies();
                    if (frequencies != null)
                    {
                        for (int i = 0; i < frequencies.Length; i++)
                        {
                            // A frequency missing from the default curve leaves its cells
                            // unchanged.
                            var point = nhealCurve.CurvePoints.FirstOrDefault(p => p?.Frequency == frequencies[i]);
                            if (point != null)
                            {
                                foreach (var parentCell in Cells)
                                {
                                    // Only header cells with children qualify; value cells are
                                    // reached through their header's Children list.
                                    if (parentCell?.Content != null && parentCell.IsHeader
                                        && parentCell.Children != null && parentCell.Children.Count > 0)
                                    {
                                        var headerTitle = point.Frequency.GetHeaderTitleFromFrequency();
                                        if (string.Equals(headerTitle, parentCell.Content.ToString(), StringComparison.OrdinalIgnoreCase))
                                        {
                                            foreach (var childCell in parentCell.Children)
                                            {
                                                if (childCell != null)
                                                {
                                                    childCell.Content = point.Intensity.ToString();
                                                }
                                            }
                                            // Stops at the first header that matches this
                                            // frequency.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private void DisposeCells()
        {
            if (Cells != null)
            {
                foreach(var cell in Cells)
                {
                    // These are the only cells that were subscribed in InitializeCurveAdjustCells.
                    if (cell != null && !cell.IsHeader && cell is CurveCellViewModel c)
                    {
                        c.PropertyChanged -= ChildCell_PropertyChanged;
                    }
                }
            }
        }

        private bool CheckIfIsDirty()
        {
            bool result = false;
            var pNHLToEHLCurve = (_PreferenceService?.PediatricsPreferences?.NHLToEHLCurve)?.ConvertToDomainCurve() 
                ?? _FittingRuleHandler?.DefaultCurvenHLToeHL;
            if (pNHLToEHLCurve != null)
            {
                var domCurve = Cells.GetDomainCurveFromCurveCells() as DomainCurve;
                // Any difference between the cells and the baseline marks the grid dirty; with no
                // baseline curve at all the result stays false.
                result = !pNHLToEHLCurve.Equals(domCurve);
            }

            return result;
        }

        #endregion
    }
}
