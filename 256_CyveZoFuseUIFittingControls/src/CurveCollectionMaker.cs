/*
 * Builds the curves a gain grid displays from a program. It first adds output or response curves
 * depending on the view, then CR and MPO curves, taking them from either the current-satisfy or
 * the regular program collections. The gathered curves are then cloned, and each clone gets a
 * point at every displayed frequency it lacks. The session only decides whether the DB65 curve is
 * kept.
 */
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain.Interfaces;

using Program = CyveZo.Fuse.Domain.Program;

namespace CyveZo.Fuse.UI.FittingControls
{
    internal class CurveCollectionMaker
    {
        #region Data Members

        private ISession _Session;
        private IProgram _Program;

        private ArgumentValidator _Validator = new ArgumentValidator();

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// Session and program are checked for null before being stored.
        /// </summary>
        internal CurveCollectionMaker(ISession session, IProgram program)
        {
            this._Validator.VerifyParamsNonNull(new object[] { session, program });
            
            this._Session = session;
            this._Program = program;
        }

        #endregion Constructors

        #region Getters

        /// <summary>
        /// Wraps the curves together with the satisfy flag. The callee takes the satisfy flag
        /// before the output flag, the reverse of this method's parameter order.
        /// </summary>
        internal CurvesSet GetInterpolatedCurveSet(List<double> displayedFrequencies, bool isOutputMode, bool isCurrentStatisfy)
        {
            return new CurvesSet
            {
                IsSatisfyCurrentCurve = isCurrentStatisfy,
                Curves = this.GetInterpolatedProgramCurveCollection(displayedFrequencies, isCurrentStatisfy, isOutputMode)
            };
        }

        /// <summary>
        /// Curves are gathered in a fixed order: levels first, then CR, then MPO. MPO curves come
        /// from DisplayMPO whether or not the satisfy flag is set.
        /// </summary>
        public CurveCollection GetInterpolatedProgramCurveCollection(List<double> displayedFrequencies, bool isCurrentStatisfy, bool isOutputMode)
        {
            CurveCollection curves = new CurveCollection();

            if (isOutputMode)
            {
                this.AddOutputCurves(curves, isCurrentStatisfy);
            }
            else
            {
                this.AddResponseCurves(curves, isCurrentStatisfy);
            }

            this.AddCRCurves(curves, isCurrentStatisfy);

            this.AddMPOCurves(curves);

            return this.GetClonedInterpolatedCurves(displayedFrequencies, curves);
        }

        private void AddOutputCurves(CurveCollection curves, bool isCurrentStatisfy)
        {
            if (this._Program != null && curves != null)
            {
                // With the satisfy flag the current-satisfy outputs are used; otherwise the
                // regular outputs.
                var chineCurveCollection = isCurrentStatisfy ? this._Program.SatisfyCurrentOutputs : this._Program.Outputs;

                if (chineCurveCollection != null)
                {
                    foreach (SysCurve curve in chineCurveCollection) curves.Add(curve);

                    // The medium (65) curve is hidden unless the session shows it.
                    if (!this._Session.ShowInputLevel65)
                    {
                        // Only the first curve at DB65 is removed.
                        curves.Remove(curves.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB65));
                    }
                }
            }
        }

        private void AddResponseCurves(CurveCollection curves, bool isCurrentStatisfy)
        {
            if (this._Program != null && curves != null)
            {
                CurveCollection chineCurveCollection = null;

                if (isCurrentStatisfy)
                {
                    // When there are no current-satisfy responses, the start responses are used
                    // instead.
                    chineCurveCollection = this._Program.SatisfyCurrentResponses.Any() ? this._Program.SatisfyCurrentResponses : _Program.SatisfyStartResponses;
                }
                else
                {
                    chineCurveCollection = this._Program.Responses;
                }

                if (chineCurveCollection != null)
                {
                    foreach (SysCurve curve in chineCurveCollection) curves.Add(curve);

                    if (!this._Session.ShowInputLevel65)
                    {
                        curves.Remove(curves.FirstOrDefault(c => c.SoundInputLevel == InputLevels.DB65));
                    }
                }
            }
        }

        private void AddCRCurves(CurveCollection curves, bool isCurrentStatisfy)
        {
            if (this._Program != null && curves != null)
            {
                var chineCurveCollection = isCurrentStatisfy ? this._Program.SatisfyCurrentCR : _Program.CR;

                if (chineCurveCollection != null)
                {
                    foreach (SysCurve curve in chineCurveCollection) curves.Add(curve);
                }
            }
        }

        private void AddMPOCurves(CurveCollection curves)
        {
            if (this._Program != null && curves != null)
            {
                foreach (SysCurve curve in this._Program.DisplayMPO) curves.Add(curve);
            }
        }

        /// <summary>
        /// The gathered curves reach the result only as clones, each padded by
        /// GetInterpolatedClonedCurve.
        /// </summary>
        private CurveCollection GetClonedInterpolatedCurves(List<double> displayedFrequencies, CurveCollection curves)
        {
            CurveCollection clonedCurves = new CurveCollection();

            if (curves != null)
            {
                foreach (SysCurve curve in curves)
                {
                    SysCurve clonedCurve = curve.Clone();

                    clonedCurves.Add(this.GetInterpolatedClonedCurve(displayedFrequencies, clonedCurve));
                }
            }

            return clonedCurves;
        }

        /// <summary>
        /// For each displayed frequency missing from the clone, adds a point whose value comes from
        /// the curve's indexer; existing points are kept. With no pairs or no frequency list, the
        /// clone is returned unchanged. Example: pairs at 500 and 1000 with displayed frequencies
        /// 500, 750 and 1000 add only 750.
        /// </summary>
        private SysCurve GetInterpolatedClonedCurve(List<double> displayedFrequencies, SysCurve clonedCurve)
        {
            if (clonedCurve != null)
            {
                if (clonedCurve.Pairs != null && displayedFrequencies != null)
                {
                    foreach (double frequency in displayedFrequencies)
                    {
                        if (!clonedCurve.Pairs.ContainsKey(frequency))
                        {
                            clonedCurve.Pairs.Add(frequency, new SysCurvePoint(frequency, clonedCurve[frequency]));
                        }
                    }
                }
            }

            return clonedCurve;
        }
        #endregion getters
    }
}
