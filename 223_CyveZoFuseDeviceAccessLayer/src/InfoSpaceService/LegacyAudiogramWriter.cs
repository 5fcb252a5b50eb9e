/*
 * Writes an audiogram's air conduction, bone conduction, LDL and MCL curves as separate
 * properties, either on an instrument object or by ear side through AlgoInfoSpace. Each Write
 * first looks for InfoSpace storage. If storage exists, Write passes the call to Next and writes
 * nothing itself. Otherwise it records the side in _Side and runs the four setters in order. For a
 * connected instrument, each instrument-based setter falls through to its side-based twin. Every
 * curve is converted to the numeric format with the points the curve does not report as assigned
 * set to 200.
 */
using System;
using System.Linq;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService
{
    public class LegacyAudiogramWriter : AudiogramWriterBase
    {

        /// <summary>
        /// Each Write sets this before any setter runs. The connected-instrument branches pass it
        /// on, and the air and bone conduction side-based setters read it instead of their own side
        /// argument.
        /// </summary>
        private EarSide _Side;

        internal override void Write(IRatatoskProduct instrument, Audiogram audiogram)
        {
            if (instrument == null || audiogram == null)
                return;

            // Exceptions go to the handler and are not rethrown. Curves written before a failure
            // stay written, and the ones after it are skipped.
            try
            {
                //check for version 1 audiogram properties
                if (InfoSpace.GetStorage(instrument) != null)
                {
                    //if version 1 properties exist, return to avoid overwriting new properties.
                    if (Next != null)
                        Next.Write(instrument, audiogram);
                    return;
                }

                //side doesn't change, so get it once
                _Side = instrument.GetSide();

                SysCurve AC = audiogram.GetConventionalACCurve();
                // Air and bone conduction go through GetAlgoCurves, so they may be split into
                // masked and unmasked curves. LDL and MCL always become a single curve.
                SetAirConductionCurves(instrument, AC);

                SysCurve BC = audiogram.BoneConduction;
                SetBoneConductionCurves(instrument, BC);

                SysCurve LDL = audiogram.GetConventionalLDLCurve();
                SetLDLCurve(instrument, LDL);

				SysCurve MCL = audiogram.MostComfortable;
				SetMCLCurve(instrument, MCL);

			}
			catch (Exception ex)
			{
				Support.ExceptionHandler.HandleException(ex);
			}
		}

		/// <summary>
		/// The audiogram is not null-checked in this overload. A null audiogram makes the first
		/// curve read throw inside the try, and that exception reaches the handler.
		/// </summary>
		internal override void Write(string serialnumber, EarSide side, Audiogram audiogram)
		{
			try
			{
				//check for version 1 audiogram properties
				if (InfoSpace.GetStorage(serialnumber) != null)
				{
					//if version 1 properties exist, return to avoid overwriting new properties.
					if (Next != null)
						Next.Write(serialnumber, side, audiogram);
					return;
				}

				//side doesn't change, so set it once
				_Side = side;

				SysCurve AC = audiogram.GetConventionalACCurve();
				SetAirConductionCurves(side, AC);

				SysCurve BC = audiogram.BoneConduction;
				SetBoneConductionCurves(side, BC);

				SysCurve LDL = audiogram.GetConventionalLDLCurve();
				SetLDLCurve(side, LDL);

				SysCurve MCL = audiogram.MostComfortable;
				SetMCLCurve(side, MCL);
			}
			catch (Exception ex)
			{
				Support.ExceptionHandler.HandleException(ex);
			}
		}


		/// <summary>
		/// A null curve leaves the stored property untouched rather than clearing it.
		/// </summary>
		private void SetAirConductionCurves(EarSide side, SysCurve curve)
		{
			if (curve == null)
				return;

			Ratatosk.Numeric.Curve[] curves = GetAlgoCurves(curve);
			AlgoInfoSpace.SetAudiogram(_Side, "FittingSoftwareData.AudiogramThr", curves);
		}

		/// <summary>
		/// Gives null for a null instrument or when the instrument has no property with that id.
		/// Callers then skip the write silently.
		/// </summary>
		private IRatatoskProperty GetPropertyObject(IRatatoskProduct instrument, string propertyid)
		{
			IRatatoskProperty property = null;

			if (instrument != null)
				property = instrument.GetPropertyObject(propertyid);

			return property;
		}

		private void SetAirConductionCurves(IRatatoskProduct instrument, SysCurve curve)
		{
			if (curve == null || instrument == null)
				return;

            // A connected instrument is written through AlgoInfoSpace by side. A disconnected one
            // is written by setting the named property object directly on the instrument.
            if (instrument.IsConnected)
            {
                SetAirConductionCurves(_Side, curve);
                return;
            }

            IRatatoskProperty property = GetPropertyObject(instrument, "FittingSoftwareData.AudiogramThr");
            if (property != null)
            {
                Ratatosk.Numeric.Curve[] curves = GetAlgoCurves(curve);
                property.Set(curves);
            }
        }

        private void SetBoneConductionCurves(EarSide side, SysCurve curve)
        {
            if (curve == null)
                return;

            Ratatosk.Numeric.Curve[] curves = GetAlgoCurves(curve);
            AlgoInfoSpace.SetAudiogram(_Side, "FittingSoftwareData.AudiogramBCL", curves);
        }

        private void SetBoneConductionCurves(IRatatoskProduct instrument, SysCurve curve)
        {
            if (curve == null || instrument == null)
                return;

            if (instrument.IsConnected)
            {
                SetBoneConductionCurves(_Side, curve);
                return;
            }

            IRatatoskProperty property = GetPropertyObject(instrument, "FittingSoftwareData.AudiogramBCL");
            if (property != null)
            {
                Ratatosk.Numeric.Curve[] curves = GetAlgoCurves(curve);
                property.Set(curves);
            }
        }

        private void SetLDLCurve(EarSide side, SysCurve curve)
        {
            if (curve == null)
                return;

            Ratatosk.Numeric.Curve[] curves = GetCurve(curve);
            AlgoInfoSpace.SetAudiogram(side, "FittingSoftwareData.AudiogramLDL", curves);
        }

        private void SetLDLCurve(IRatatoskProduct instrument, SysCurve curve)
        {
            if (curve == null || instrument == null)
                return;

            if (instrument.IsConnected)
            {
                SetLDLCurve(_Side, curve);
                return;
            }

            IRatatoskProperty property = GetPropertyObject(instrument, "FittingSoftwareData.AudiogramLDL");
            if (property != null)
            {
                var curves = GetCurve(curve);

                property.Set(curves);
            }
        }

		private void SetMCLCurve(EarSide side, SysCurve curve)
		{
			if (curve == null)
				return;

			Ratatosk.Numeric.Curve[] curves = GetCurve(curve);
			AlgoInfoSpace.SetAudiogram(side, "FittingSoftwareData.AudiogramMCL", curves);
		}

		private void SetMCLCurve(IRatatoskProduct instrument, SysCurve curve)
		{
			if (curve == null || instrument == null)
				return;

            if (instrument.IsConnected)
            {
                SetMCLCurve(_Side, curve);
                return;
            }

            IRatatoskProperty property = GetPropertyObject(instrument, "FittingSoftwareData.AudiogramMCL");
			if (property != null)
			{
				var curves = GetCurve(curve);

				property.Set(curves);
			}
		}

        /// <summary>
        /// Splits the points by IsMasked into two fresh curves over the standard audiogram
        /// frequencies: index 0 holds unmasked points and index 1 holds masked ones. A point whose
        /// frequency is not in the standard set is dropped by the ContainsKey check. Example:
        /// unmasked 40 at 500 Hz and masked 60 at 1000 Hz. Curve 0 keeps 40 at 500, and curve 1
        /// keeps 60 at 1000. Each curve's unassigned frequencies are then set to 200 by
        /// MarkInvalidPoints.
        /// </summary>
        private Ratatosk.Numeric.Curve[] GetMaskedCurves(SysCurve curve)
        {
            Ratatosk.Numeric.Curve[] curves = new Ratatosk.Numeric.Curve[2];

            SysCurve c1 = new SysCurve(FittingRuleConstants.AudiogramFrequencies);

            SysCurve c2 = new SysCurve(FittingRuleConstants.AudiogramFrequencies);

            foreach (var freq in curve.AssignedFrequencies)
            {
                var point = curve.Pairs[freq];
                var whichCurve = (point.IsMasked) ? c2 : c1;
                // Points are cloned, so later changes to the new curves do not reach the
                // audiogram's own points.
                if (whichCurve.Pairs.ContainsKey(freq))
                    whichCurve.Pairs[freq] = point.Clone();
            }

            MarkInvalidPoints(c1);
            MarkInvalidPoints(c2);

            var pairs1 = c1.Pairs.ToCurvePairs();
            curves[0] = new Ratatosk.Numeric.Curve(pairs1);

            var pairs2 = c2.Pairs.ToCurvePairs();
            curves[1] = new Ratatosk.Numeric.Curve(pairs2);

            return curves;
        }

		/// <summary>
		/// Always returns a one-element array. Assigned values are copied onto the standard
		/// frequency grid, and every other frequency is marked with 200.
		/// </summary>
		private Ratatosk.Numeric.Curve[] GetCurve(SysCurve curve)
		{
			Ratatosk.Numeric.Curve[] curves = new Ratatosk.Numeric.Curve[1];
			SysCurve c1 = new SysCurve(FittingRuleConstants.AudiogramFrequencies);
			c1.CopyAssignedValues(curve);
			MarkInvalidPoints(c1);
			var pairs1 = c1.Pairs.ToCurvePairs();
			curves[0] = new Ratatosk.Numeric.Curve(pairs1);
			return curves;
		}

		/// <summary>
		/// 200 is the marker for a missing point, and ToSysCurve turns it back into NaN when
		/// reading. An empty curve gets every standard frequency set to 200. Otherwise only
		/// existing frequencies that are not assigned are overwritten.
		/// </summary>
		private void MarkInvalidPoints(SysCurve curve)
		{
			if (curve == null)
				return;

			if (curve.Pairs.Count == 0)
			{
				foreach (var freq in FittingRuleConstants.AudiogramFrequencies)
					curve.Pairs.Add(freq, new SysCurvePoint(freq, 200d));
			}
			else
			{
				// The keys are copied to a list first because the indexer below writes into Pairs
				// while the loop runs.
				foreach (var freq in new System.Collections.Generic.List<double>(curve.Pairs.Keys))
				{
					if (!curve.AssignedFrequencies.Contains(freq))
						curve[freq] = 200d;
				}
			}
		}

		private Ratatosk.Numeric.Curve[] GetAlgoCurves(SysCurve curve)
		{
			// Null points and NaN intensities are ignored. A single masked point with a real
			// intensity is enough to produce two curves instead of one.
			var hasMaskedPoints = curve.Pairs.Values.Where(n => n != null).Where(n => !double.IsNaN(n.Intensity)).Where(n => n.IsMasked).Count() > 0;

			Ratatosk.Numeric.Curve[] curves = null;
			if (hasMaskedPoints)
				curves = GetMaskedCurves(curve);
			else
				curves = GetCurve(curve);

			return curves;
		}
	}
}
