/*
 * Moves values in both directions between a gain grid and the domain program it shows.
 * ModifyDomainCurvesValues clones the program's gain or satisfy-gain curves together with its MPO
 * curves. It adds a change value at the points tied to the selected cells and at their mapped
 * frequencies. In Linear mode it keeps every gain level equal to the 50 level. It then assigns a
 * new Gains, SatisfyCurrentGains or MPO collection, choosing by the group of the first selected
 * cell and recording undo when a transaction is open. UpdateGridCurvesByDomain goes the other way:
 * it interpolates the program's curves at the grid frequencies and copies their intensities onto
 * the matching grid curves.
 */
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;
using System.Collections.Generic;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.UndoRedo;

namespace CyveZo.Fuse.UI.FittingControls
{
    /// <summary>
    /// Bound to one session, one program and one grid view model for its lifetime.
    /// </summary>
    internal class GridWithDomainSynchronizer
    {
        /// <summary>
        /// Property names passed to the undo recorder, plus the group names compared against a
        /// cell's AncestorsGroup once the side name is stripped.
        /// </summary>
        private static class LocalConstants
        {
            public const string MPO = "MPO";
            public const string Gains = "Gains";
            public const string SatisfyCurrentGains = "SatisfyCurrentGains";
            public const string GainGroup = "GainGroup";
            public const string CrMpoGroup = "CrMpoGroup";
        }

        private GainGridViewModel _GainGridVM;
        private ISession _Session;
        private IProgram _CurrentProgram;

        /// <summary>
        /// Read live from the grid each time. UpdateGainInDomain picks its target property from
        /// this, not from the isSatisfyMode argument of ModifyDomainCurvesValues.
        /// </summary>
        private bool _IsInSatisfyMode
        {
            get
            {
                this._Validator.VerifyParamsNonNull(this._GainGridVM);
                return this._GainGridVM.IsInSatisfyCurrentMode;
            }
        }

        private bool _IsInOutputMode
        {
            get
            {
                this._Validator.VerifyParamsNonNull(this._GainGridVM);
                return this._GainGridVM.IsInOutputMode;
            }
        }

        private ArgumentValidator _Validator = new ArgumentValidator();

        public GridWithDomainSynchronizer(ISession session, IProgram program, GainGridViewModel gridVM)
        {
            this._Validator.VerifyParamsNonNull(gridVM, session, program);
            this._Session = session;
            this._GainGridVM = gridVM;
            this._CurrentProgram = program;
        }

        public void ModifyDomainCurvesValues(double changeValue, bool isSatisfyMode)
        {
            CurveCollection programGainMpoClonedCurves = this.GetCurrentProgramClonedCurves(isSatisfyMode);
            // The input levels are captured before RemoveRedundantCurves runs, so the list still
            // holds the levels that Linear mode rebuilds afterwards.
            List<InputLevels> programInputLevels = programGainMpoClonedCurves.GetInputLevels();
            // In Linear mode only the 50 input level gain curve is edited; the other gain levels
            // are dropped and later copied from it.
            this.RemoveRedundantCurves(programGainMpoClonedCurves);
            this.ApplyRequestedChangeValueToClonedCollection(changeValue, programGainMpoClonedCurves, programInputLevels);
            this.UpdateCurvesInDomain(programGainMpoClonedCurves);
        }

        private void ApplyRequestedChangeValueToClonedCollection(double changeValue, CurveCollection programGainMpoClonedCurves, List<InputLevels> programInputLevels)
        {
            if (programGainMpoClonedCurves != null && programInputLevels != null)
            {
                // Each cloned curve, gain or MPO, receives the change at its own selected and
                // mapped points.
                foreach (SysCurve sourceCurve in programGainMpoClonedCurves)
                {
                    this.UpdateSysCurve(changeValue, sourceCurve);
                }
                if (_CurrentProgram != null && _CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear)
                {
                    // Every level removed earlier is rebuilt as a clone of the edited 50 curve, so
                    // all gain levels end equal in Linear mode.
                    this.CopyLowToMidAndHighLevels(programGainMpoClonedCurves, programInputLevels);
                }
            }
        }

        private void RemoveRedundantCurves(CurveCollection programGainMpoClonedCurves)
        {
            if (_CurrentProgram != null && _CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear)
            {
                // Only Gain curves are removed, so MPO curves survive whatever their input level.
                // ToList takes a snapshot so the collection is not changed while it is being
                // enumerated.
                var redundantCurves =
                    programGainMpoClonedCurves.Where(c => c.SoundInputLevel != InputLevels.DB50 &&
                                                          c.Type == CurveTypes.Gain).ToList();
                foreach (SysCurve curve in redundantCurves)
                {
                    programGainMpoClonedCurves.Remove(curve);
                }
            }
        }

        private void CopyLowToMidAndHighLevels(CurveCollection programGainMpoClonedCurves, List<InputLevels> levels)
        {
            if (programGainMpoClonedCurves != null & levels != null)
            {
                // This runs after UpdateSysCurve, so the clones already carry the edit. Each
                // captured level missing from the collection gets its own clone of the edited 50
                // curve.
                SysCurve lowLevelCurve = programGainMpoClonedCurves.GetCurveByInputLevel(InputLevels.DB50);
                foreach (InputLevels newLevel in levels)
                {
                    // Should not re-add existing input levels
                    if (!programGainMpoClonedCurves.GetInputLevels().Contains(newLevel))
                    {
                        SysCurve newLevelCurve = lowLevelCurve.Clone();
                        newLevelCurve.SoundInputLevel = newLevel;
                        programGainMpoClonedCurves.Add(newLevelCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Adds changeValue to the curve's own point at each selected frequency that the curve has
        /// as a key. For example, a change of +2 on points at 1000 and 2000 holding 30 and 25
        /// leaves 32 and 27. Points whose frequency is not a key are skipped.
        /// </summary>
        private void UpdateSysCurve(double changeValue, SysCurve targetCurve)
        {
            var usedPoints = this.GetCorrespondingSelectedPoints(targetCurve);
            if (usedPoints != null && targetCurve != null && targetCurve.Pairs != null)
            {
                foreach (SysCurvePoint point in usedPoints)
                {
                    if (point != null && targetCurve.Pairs.Keys.Contains(point.Frequency))
                    {
                        targetCurve.Pairs[point.Frequency].Intensity += changeValue;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers into one collection the Clone() results of either SatisfyCurrentGains or Gains,
        /// followed by those of MPO. The program must be non-null.
        /// </summary>
        private CurveCollection GetCurrentProgramClonedCurves(bool isSatisfyMode)
        {
            _Validator.VerifyNonNull(_CurrentProgram);
            CurveCollection result = new CurveCollection();
            if (isSatisfyMode)
            {
                (_CurrentProgram.SatisfyCurrentGains.Clone() as CurveCollection).ToList().ForEach(result.Add);
            }
            else
            {
                (_CurrentProgram.Gains.Clone() as CurveCollection).ToList().ForEach(result.Add);
            }
            (_CurrentProgram.MPO.Clone() as CurveCollection).ToList().ForEach(result.Add);

            return result;
        }

        private SysCurve GetCorrespondingCurveFromColletion(SysCurve sourceCurve, CurveCollection targetCollection)
        {
            SysCurve result = null;
            if (sourceCurve != null && targetCollection != null)
            {
                // Returns the first curve with the same input level and type, or null if there is
                // none.
                result = targetCollection.Where(c => c.SoundInputLevel == sourceCurve.SoundInputLevel &&
                                                     c.Type == sourceCurve.Type).FirstOrDefault();
            }
            return result;
        }

        /// <summary>
        /// Gain curves take their points from selected Response cells, and MPOGain curves from
        /// selected MPO cells, at the same input level. Any other type returns null, so
        /// UpdateSysCurve leaves that curve unchanged.
        /// </summary>
        private List<SysCurvePoint> GetCorrespondingSelectedPoints(SysCurve targetCurve)
        {
            List<SysCurvePoint> result = null;
            if (targetCurve != null)
            {
                var sourceCurveType = this.GetSourceCurveType(targetCurve.Type);

                if (sourceCurveType != CurveTypes.Undefined)
                {
                    result = this._GainGridVM.SelectedCells.Cast<GainCellViewModel>().Where(c => c.CurveType ==
                        sourceCurveType && c.InputLevel == targetCurve.SoundInputLevel && c.BoundPoint != null)
                        .Select(c => c.BoundPoint).ToList();

                    this.AddMappedPoint(targetCurve, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Appends the curve's own points at the mapped frequencies that are not already present,
        /// changing the list in place. Nothing is added when no cell was selected for this curve,
        /// so mapping alone never pulls an unselected curve into an edit.
        /// </summary>
        private List<SysCurvePoint> AddMappedPoint(SysCurve targetCurve, List<SysCurvePoint> points)
        {
            if (targetCurve != null && this._GainGridVM != null && points != null && points.Any())
            {
                List<double> mappedFreqs = this.GetMappedSelectedFrequencies();

                if (mappedFreqs != null && mappedFreqs.Any())
                {
                    foreach (double freq in mappedFreqs)
                    {
                        if (targetCurve.Pairs.ContainsKey(freq) && !points.Any(p => p.Frequency == freq))
                        {
                            points.Add(targetCurve.Pairs[freq]);
                        }
                    }
                }
            }

            return points;
        }

        private List<double> GetMappedSelectedFrequencies()
        {
            List<double> result = new List<double>();
            if (this._GainGridVM != null && this._GainGridVM.SelectedFrequencies != null)
            {
                // SelectedHandleSize is cast to GainHandleSizes to look up the mapping entry. If
                // the size has no entry, the result stays empty.
                GainHandleSizes selectedHandlesType = (GainHandleSizes)this._GainGridVM.SelectedHandleSize;
                if (MappingMatrix.Matrix.ContainsKey(selectedHandlesType) && MappingMatrix.Matrix[selectedHandlesType].DisplayGainHandles != null)
                {
                    var grouping = MappingMatrix.Matrix[selectedHandlesType].DisplayGainHandles.Grouping;

                    // Each selected frequency expands to its group of frequencies. Duplicates
                    // across groups are added only once, so the result lists distinct frequencies.
                    foreach (var frequency in this._GainGridVM.SelectedFrequencies.ToList())
                    {
                        if (grouping != null && grouping.ContainsKey(frequency))
                        {
                            foreach (var freq in grouping[frequency])
                            {
                                if (!result.Contains(freq))
                                {
                                    result.Add(freq);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        private CurveTypes GetSourceCurveType(CurveTypes targetCurveType)
        {
            CurveTypes result = CurveTypes.Undefined;
            if (targetCurveType == CurveTypes.Gain)
            {
                result = CurveTypes.Response;
            }
            else if (targetCurveType == CurveTypes.MPOGain)
            {
                result = CurveTypes.MPO;
            }

            return result;
        }

        private void UpdateCurvesInDomain(CurveCollection curves)
        {
            if (this._GainGridVM != null && this._GainGridVM.SelectedCells != null)
            {
                var cell = this._GainGridVM.SelectedCells.FirstOrDefault();
                if (cell != null && !string.IsNullOrEmpty(cell.AncestorsGroup))
                {
                    // The side name is removed from the first selected cell's group so that the
                    // same constant matches on either side. Any other group matches no case, and
                    // the edited clones are then dropped without reaching the program.
                    switch (cell.AncestorsGroup.Replace(this._GainGridVM.Side.ToString(), ""))
                    {
                        case LocalConstants.GainGroup:
                            this.UpdateGainInDomain(curves);
                            break;
                        case LocalConstants.CrMpoGroup:
                            this.UpdateMpoInDomain(curves);
                            break;

                    }
                }
            }
        }

        private void UpdateMpoInDomain(CurveCollection sourceCurves)
        {
            if (this._CurrentProgram != null && sourceCurves != null)
            {
                // If there is no MPOGain curve, MPO is replaced with an empty collection. Only the
                // first MPOGain curve is kept.
                CurveCollection newCollection = new CurveCollection();
                SysCurve mpoCurve = sourceCurves.FirstOrDefault(c => c.Type == CurveTypes.MPOGain);
                if (mpoCurve != null && this._GainGridVM != null)
                {
                    // Interpolation is skipped only when the handle size equals the count of
                    // NineHandleFrequencies.
                    if (_GainGridVM.SelectedHandleSize != HandlesConstants.NineHandleFrequencies.Count())
                    {
                        this.InterpolateMPO(mpoCurve);
                    }
                    newCollection.Add(mpoCurve);
                }

                // The undo record is made before the assignment below.
                MakeUndoRedoRecord(_CurrentProgram, LocalConstants.MPO);

                this._CurrentProgram.MPO = newCollection;
            }
        }

        /// <summary>
        /// Rebuilds each assigned frequency that is neither on the grid nor selected as a fresh
        /// point. The point's value comes from the curve's indexer at that frequency.
        /// </summary>
        private void InterpolateMPO(SysCurve mpoCurve)
        {
            List<SysCurvePoint> selectedPoints = GetCorrespondingSelectedPoints(mpoCurve);
            if (mpoCurve != null && mpoCurve.AssignedFrequencies != null && mpoCurve.Pairs != null &&
                this._GainGridVM != null && this._GainGridVM.Frequencies != null && selectedPoints != null)
            {
                foreach (var freq in mpoCurve.AssignedFrequencies)
                {
                    if (!this._GainGridVM.Frequencies.Contains(freq) && !selectedPoints.Exists(point => (point.Frequency == freq)))
                    {
                        // The old entry is removed first so that Add does not meet an existing
                        // key.
                        mpoCurve.Pairs.Remove(freq);
                        mpoCurve.Pairs.Add(freq, new SysCurvePoint(freq, mpoCurve[freq]));
                    }
                }
            }
        }

        private void UpdateGainInDomain(CurveCollection sourceCurves)
        {
            if (sourceCurves != null)
            {
                CurveCollection newCollection = new CurveCollection();
                // Only Gain curves go into the new collection, so MPO curves in the clones are
                // left out here.
                foreach (var curve in sourceCurves)
                {
                    if (curve.Type == CurveTypes.Gain)
                    {
                        newCollection.Add(curve);
                    }
                }
                // SetMedianInputLevel is applied only when the 65 input level is hidden.
                if (!this._Session.ShowInputLevel65)
                {
                    newCollection.SetMedianInputLevel();
                }

                if (this._IsInSatisfyMode)
                {
                    MakeUndoRedoRecord(_CurrentProgram, LocalConstants.SatisfyCurrentGains);
                    this._CurrentProgram.SatisfyCurrentGains = newCollection;
                }
                else
                {
                    MakeUndoRedoRecord(_CurrentProgram, LocalConstants.Gains);
                    this._CurrentProgram.Gains = newCollection;
                }
            }
        }

        /// <summary>
        /// Nothing is recorded outside a current undo transaction.
        /// </summary>
        private void MakeUndoRedoRecord(object instance, string propertyName)
        {
            if (UndoRedo.HasCurrentTransaction)
            {
                UndoRedo.Record(instance, propertyName);
            }
        }

        /// <summary>
        /// Only the grid curves selected by propertyName are updated. Each one takes its
        /// intensities from the interpolated program curve with the same input level and type.
        /// Curves with no match are left as they are.
        /// </summary>
        public void UpdateGridCurvesByDomain(CurveCollection gaingridCurves, bool isInSatisfyMode, bool isInOutputMode, string propertyName)
        {
            CurveCollection targetCurves = this.GetCurvesFromCollection(gaingridCurves, propertyName);
            if (targetCurves != null && targetCurves.Any())
            {
                var maker = new CurveCollectionMaker(this._Session, this._CurrentProgram);
                CurveCollection interpolatedCollection = maker.GetInterpolatedProgramCurveCollection(
                    this._GainGridVM.Frequencies, isInSatisfyMode, isInOutputMode);
                
                foreach (SysCurve targetCurve in targetCurves)
                {
                    SysCurve correspondingCurve = this.GetCorrespondingCurveFromColletion(targetCurve, interpolatedCollection);
                    if (correspondingCurve != null)
                    {
                        UpdateCurveValue(targetCurve, correspondingCurve);
                    }
                }
            }
        }

        private CurveCollection GetCurvesFromCollection(CurveCollection gaingridCurves, string propertyName)
        {
            CurveCollection result = new CurveCollection();
            // Responses and Outputs, including their satisfy forms, all select Response curves. An
            // unlisted name yields an empty collection, and then nothing is updated.
            switch (propertyName)
            {
                case "Responses":
                case "SatisfyCurrentResponses":
                    result = this.GetCurveByType(gaingridCurves, CurveTypes.Response);
                    break;
                case "Outputs":
                case "SatisfyCurrentOutputs":
                    result = this.GetCurveByType(gaingridCurves, CurveTypes.Response);
                    break;
                case "MPO":
                    result.Add(gaingridCurves.GetCurveByType(CurveTypes.MPO));
                    break;
                case "CR":
                    result.Add(gaingridCurves.GetCurveByType(CurveTypes.CR));
                    break;
            }

            return result;
        }

        private CurveCollection GetCurveByType(CurveCollection gaingridCurves, CurveTypes curveType)
        {
            CurveCollection targetCurves = new CurveCollection();
            gaingridCurves.Where(c => c.Type == curveType).ToList().ForEach(c => targetCurves.Add(c));

            return targetCurves;
        }

        /// <summary>
        /// Intensity is copied only at frequencies present in both curves, and is written only when
        /// it differs.
        /// </summary>
        private void UpdateCurveValue(SysCurve targetCurve, SysCurve correspondingCurve)
        {
            foreach (KeyValuePair<double, SysCurvePoint> pair in targetCurve.Pairs)
            {
                if (pair.Value != null && correspondingCurve.Pairs != null &&
                    correspondingCurve.Pairs.Keys.Contains(pair.Key))
                {
                    var intensity = correspondingCurve.Pairs[pair.Key].Intensity;
                    if (pair.Value.Intensity != intensity)
                    {
                        pair.Value.Intensity = intensity;
                    }
                }
            }
        }
    }
}
