/*
 * Copies one grid's state onto a second grid so that two gain grids stay in step. The source and
 * target view models and the session are fixed at construction. Each internal Sync method copies
 * one aspect from source to target and is called on its own: compression mode, handle type,
 * selected cells, satisfy state and the CR/MPO display toggle. Compression mode is written on the
 * domain programs found through the session. The other aspects are written straight onto the
 * target view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.FittingControls
{
    class GainGridsSynchronizer
    {
        private GainGridViewModel _SourceGainGridVM;
        private GainGridViewModel _TargetGainGridVM;
        private ISession _Session;

        /// <summary>
        /// Used for the constructor's null checks and for the single-ear-side check in
        /// GetCurrentProgramOnSide.
        /// </summary>
        private ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Each argument goes through the validator's non-null check before it is stored.
        /// </summary>
        public GainGridsSynchronizer(GainGridViewModel sourceVM, GainGridViewModel targetVM, ISession session)
        {
            _Validator.VerifyNonNull(sourceVM);
            _Validator.VerifyNonNull(targetVM);
            _Validator.VerifyNonNull(session);
            _SourceGainGridVM = sourceVM;
            _TargetGainGridVM = targetVM;
            _Session = session;
        }

        internal void SyncCompressionMode()
        {
            if (_SourceGainGridVM != null && _TargetGainGridVM != null)
            {
                 IProgram sourceProgram = GetCurrentProgramOnSide(_SourceGainGridVM.Side);
                IProgram targetProgram = GetCurrentProgramOnSide(_TargetGainGridVM.Side);

                // If either side has no active product or no current program, nothing is written,
                // and the link flag keeps its old value too.
                if (sourceProgram != null && targetProgram != null)
                {
                    // The link flag is cleared around the write. It is then recomputed rather than
                    // restored, so afterwards the sides count as linked only when
                    // IsOnlyOneSideLinear is false, whatever the flag was before.
                    this._Session.IsUILinked = false;
                    targetProgram.CurrentCompressionMode = sourceProgram.CurrentCompressionMode;
                    this._Session.IsUILinked = !this._Session.IsOnlyOneSideLinear;
                }
            }
        }

        /// <summary>
        /// Returns the current program of the active product on the given side, or null when there
        /// is no session or no active product.
        /// </summary>
        private IProgram GetCurrentProgramOnSide(EarSide side)
        {
            _Validator.VerifySingleEarSide(side);
            IProgram program = null;

            if (_Session != null && _Session.GetActiveProduct(side) != null)
            {
                program = _Session.GetActiveProduct(side).CurrentProgram;
            }

            return program;
        }

        internal void SyncHandleType()
        {
            if (_TargetGainGridVM != null && _SourceGainGridVM != null)
            {
                GainHandleTypes sourceHandleType = _SourceGainGridVM.SelectedHandleType;
                _TargetGainGridVM.SetHandleByType(this.GetCorrespondigTypeForTarget(sourceHandleType));
            }
        }

        /// <summary>
        /// Picks the target handle type. If the target has the source's type, that type is kept.
        /// Otherwise it falls back: Mid goes to Max, or else Min; Max goes to Min, or else Mid; Min
        /// goes to Max, or else Mid. For example, a source on Mid with a target that lacks Mid and
        /// Max yields Min, even if the target also lacks Min.
        /// </summary>
        private GainHandleTypes GetCorrespondigTypeForTarget(GainHandleTypes sourceHandleType)
        {
            // Stays 0, the enum's default value, when the target or its HandlesSet is null, or
            // when the source type is none of the three handled cases.
            GainHandleTypes result = 0;
            if (_TargetGainGridVM != null && _TargetGainGridVM.HandlesSet != null)
            {
                if (_TargetGainGridVM.HandlesSet.ContainsKey(sourceHandleType))
                {
                    result = sourceHandleType;
                }
                else
                {
                    switch (sourceHandleType)
                    {
                        case GainHandleTypes.Mid:
                            result = _TargetGainGridVM.HandlesSet.ContainsKey(GainHandleTypes.Max) ? GainHandleTypes.Max : GainHandleTypes.Min;
                            break;
                        case GainHandleTypes.Max:
                            result = _TargetGainGridVM.HandlesSet.ContainsKey(GainHandleTypes.Min) ? GainHandleTypes.Min : GainHandleTypes.Mid;
                            break;
                        case GainHandleTypes.Min:
                            result = _TargetGainGridVM.HandlesSet.ContainsKey(GainHandleTypes.Max) ? GainHandleTypes.Max : GainHandleTypes.Mid;
                            break;
                    }
                }
            }
            return result;
        }

        internal void SyncSelectedCells()
        {
            if (_SourceGainGridVM.SelectedCells != null && _TargetGainGridVM != null)
            {
                // Clearing comes first because the select steps only ever set IsSelected to true.
                // If the source has no selection, the target ends up with none.
                this._TargetGainGridVM.ClearSelectedCells();

                if (_SourceGainGridVM.SelectedCells.Count > 0)
                {
                    this.SelectTargetsCell();
                    this._TargetGainGridVM.RefreshSelectedCellToHighlight();
                }
            }
        }

        private void SelectTargetsCell()
        {
            if (_SourceGainGridVM != null && _SourceGainGridVM.SelectedCells != null)
            {
                // An exact match on frequency and input level is used when the source selected one
                // frequency or both grids have the same columns. Otherwise the selection is mapped
                // by frequency range.
                if (_SourceGainGridVM.SelectedFrequencies.Count == 1 ||
                    _SourceGainGridVM.Columns == _TargetGainGridVM.Columns)
                {
                    this.SelectCellsBasedOnExactMatch();
                    return;
                }

                this.SelectCellsBasedOnRange();
            }
        }

        private void SelectCellsBasedOnExactMatch()
        {
            List<GainCellViewModel> source = _SourceGainGridVM.SelectedCells.ToList().ConvertAll(o => (GainCellViewModel) o);
            this.SelectTargetCellsBasedOnSourceList(this.GenerateSelectedCellTuple(source));
        }

        private void SelectCellsBasedOnRange()
        {
            // Example: the source selected 500 and 2000 in rows 1 and 3. Target cells in rows 1
            // and 3 whose bound frequency lies within 500 to 2000 inclusive become selected.
            double maxFreq = _SourceGainGridVM.SelectedFrequencies.Max();
            double minFreq = _SourceGainGridVM.SelectedFrequencies.Min();
            // Grouping by Row and taking each group's row gives the distinct selected row indices.
            List<int> selectedRows = _SourceGainGridVM.SelectedCells.GroupBy(c => c.Row)
                                                    .Select(g => g.First().Row).ToList();

            // Cells without a BoundPoint are skipped. The Join keeps only target cells whose row
            // was selected in the source.
            _TargetGainGridVM.GainCells.Cast<GainCellViewModel>().Where(c => c.BoundPoint != null &&
                                    c.BoundPoint.Frequency <= maxFreq && c.BoundPoint.Frequency >= minFreq)
                                    .Join(selectedRows, c => c.Row, r => r, (c, r) => c).ToList().ForEach(c => c.IsSelected = true);

        }

        private void SelectTargetCellsBasedOnSourceList(List<Tuple<double, InputLevels>> selectedCells)
        {
            if (selectedCells!=null)
            {
                // Tuple equality compares components by value, so a target cell matches when its
                // frequency and input level equal those of a selected source cell.
                this._TargetGainGridVM.GainCells.Cast<GainCellViewModel>().Where(tc => tc.BoundPoint != null &&
                    selectedCells.Contains(Tuple.Create(tc.BoundPoint.Frequency, tc.InputLevel))).ToList().ForEach(c => c.IsSelected = true);
            }
        }

        /// <summary>
        /// Header cells are left out. Every other cell's BoundPoint is read to form its (frequency,
        /// input level) key.
        /// </summary>
        private List<Tuple<double, InputLevels>> GenerateSelectedCellTuple(List<GainCellViewModel> sourceCells)
        {
            List<Tuple<double, InputLevels>> result = new List<Tuple<double, InputLevels>>();
            if (sourceCells != null)
            {
                foreach (GainCellViewModel cell in sourceCells)
                {
                    if (!cell.IsHeader)
                    {
                        result.Add(Tuple.Create(cell.BoundPoint.Frequency, cell.InputLevel));
                    }
                }
            }

            return result;
        }

        internal void SynchronizeSatisfy()
        {
            // Nothing is copied unless both grids have a satisfy view model and satisfy is enabled
            // on the target.
            if (_SourceGainGridVM.SatisfyVM != null && _TargetGainGridVM.SatisfyVM != null && 
                _TargetGainGridVM.SatisfyVM.IsSatisfyEnabled)
            {
                // The target's progress handler runs only when the value actually changes, so
                // repeated syncs with equal values do not trigger it.
                if (_SourceGainGridVM.SatisfyVM.SatisfyProgressValue != _TargetGainGridVM.SatisfyVM.SatisfyProgressValue)
                {
                    this._TargetGainGridVM.SatisfyVM.SatisfyProgressValue = _SourceGainGridVM.SatisfyVM.SatisfyProgressValue;
                    this._TargetGainGridVM.SatisfyVM.HandleSatisfyProgressChange();
                }

                if (!_TargetGainGridVM.SatisfyVM.SelectedSatisfyDisplay.Equals(_SourceGainGridVM.SatisfyVM.SelectedSatisfyDisplay))
                {
                    _TargetGainGridVM.SatisfyVM.SelectedSatisfyDisplay = _SourceGainGridVM.SatisfyVM.SelectedSatisfyDisplay;
                }

            }
        }

        internal void SynchronizeCrMpoToggle()
        {
            if (_SourceGainGridVM != null && _TargetGainGridVM.SatisfyVM != null)
            {
                // Both display flags are copied before RefreshData(true) so that the refresh sees
                // the final pair.
                _TargetGainGridVM.IsDisplayingCR = _SourceGainGridVM.IsDisplayingCR;
                _TargetGainGridVM.IsDisplayingMPO = _SourceGainGridVM.IsDisplayingMPO;
                this._TargetGainGridVM.RefreshData(true);
            }
        }
    }
}
