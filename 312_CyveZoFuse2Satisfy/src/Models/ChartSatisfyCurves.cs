/*
 * Holds one ear's Satisfy chart curves. On construction it pulls the maximum, start, current and
 * target gain sets from the Satisfy handler, re-tags their curve types, and adds display-to-gain
 * offsets to the target set. Callers then read the properties or ask
 * GetSatisfyCurveWithPercentageChange for a scaled copy of the start, current or target set; the
 * multiplier is applied by the handler. Every handler call passes the ear side fixed in the
 * constructor, so one instance serves one ear. Dispose clears the stored collections.
 */
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Curves;
using System;
using System.Linq;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Satisfy.Models
{
    public class ChartSatisfyCurves : IDisposable
    {
        private readonly ICyveZoLogger _Logger;
        private readonly IFittingAPISatisfyHandler _SatisfyHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// This class represents Satisfy curves for a single ear for the Satisfy user
        /// interface.  It provides Get functions.
        ///
        /// Clients must be able to request:
        ///     - Max gain
        ///     - Original gain
        ///     - Current gain
        ///     - Target gain
        ///
        /// <param name="side">This convenience parameter is passed to all Satisfy APIs</param>
        /// <param name="logger">The event log</param>
        /// <param name="satisfyHandler">Satisfy API calls: for gathering TargetGain, OriginalGain, MaxGain,
        /// and the "drag" dimension</param>
        /// <param name="sessionHandler">Giving access to session properties</param>
        /// </summary>
        public ChartSatisfyCurves(EarSide side, ICyveZoLogger logger, IFittingAPISatisfyHandler satisfyHandler, IFittingAPISessionPropertiesHandler sessionHandler)
        {
            _SatisfyHandler = satisfyHandler;
            _SessionHandler = sessionHandler;

            _Logger = logger;
            EarSide = side;

            // The fields are assigned before this check so the logger can record the error. None
            // and Both are logged as exceptions and rejected with ArgumentException, so no
            // instance is returned.
            if (EarSide == EarSide.None || EarSide == EarSide.Both)
            {
                _Logger.Log("Wrong Ear Side is given to Satisfy Curves helper class", Category.Exception);
                throw new System.ArgumentException("You can only give Left or Right ear to the SatisfyCurves.cs");
            }

            // Loading happens inside the constructor, so the satisfy handler must already answer
            // queries for this ear when the object is created.
            LoadCurvesFromFramework();
        }
        public EarSide EarSide { get; private set; }

        public CurveCollection MaxGainCurve { get; private set; }
        /// <summary>
        /// These three sets have public setters, unlike MaxGainCurve, so they can be replaced after
        /// loading. Dispose clears whichever instance is held at that time.
        /// </summary>
        public CurveCollection SatisfyStartGain { get; set; }
        public CurveCollection SatisfyCurrentGain { get; set; }
        public CurveCollection SatisfyTargetedGains { get; set; }


        /// <summary>
        /// The integer percentage becomes a fraction (150 gives 1.5). It is applied to the object
        /// returned by Clone, not to the stored property instance. Returns null when the type maps
        /// to no stored set or that set is null.
        /// </summary>
        public CurveCollection GetSatisfyCurveWithPercentageChange(int percentage, SatisfyCurves curveType)
        {
            CurveCollection curvesCollection = GetCurvesByType(curveType)?.Clone() as CurveCollection;

            if (curvesCollection != null)
            {
                double multiplier = (double)percentage / 100.0;
                _SatisfyHandler.ApplyMultiplierChangeToCurves(curvesCollection, multiplier);
            }

            return curvesCollection;
        }


        #region Private Methods

        /// <summary>
        /// Only Start, Current and EndNone map to stored sets. Any other SatisfyCurves value yields
        /// null.
        /// </summary>
        private CurveCollection GetCurvesByType(SatisfyCurves curveType)
        {
            CurveCollection curves = null;
            switch (curveType)
            {
                case SatisfyCurves.Start:
                    curves = SatisfyStartGain;
                    break;

                case SatisfyCurves.Current:
                    curves = SatisfyCurrentGain;
                    break;

                case SatisfyCurves.EndNone:
                    curves = SatisfyTargetedGains;
                    break;
            }

            return curves;
        }

        private void LoadCurvesFromFramework() 
        {
            // Get max gain curves from framework
            CurveCollection response = GetMaxGainCurvesFromFramework();
            // Only the Medium input-level curve is kept as the maximum gain. When the handler
            // returns null or has no Medium curve, null is passed to the CurveCollection
            // constructor.
            MaxGainCurve = new CurveCollection(response?.FirstOrDefault(x => x.SoundInputLevel == InputLevel.Medium));

            // Get Satify gains curves from framework
            SatisfyStartGain = GetSatisfyResponseCurvesFromFramework(SatisfyCurves.Current, CurveType.SatisfyGains);
            // Start gains come from the responses call and current gains from the gains call. Both
            // are queried with SatisfyCurves.Current and both are re-tagged as SatisfyGains.
            SatisfyCurrentGain = GetSatisfyCurvesFromFramework(SatisfyCurves.Current, CurveType.SatisfyGains);
            SatisfyTargetedGains = GetSatisfyCurvesFromFramework(SatisfyCurves.EndNone, CurveType.SatisfyTargetGains);

            // Apply correct offsets to ensure gains sets the correct input netto basis
            CurveCollection offsets = GetCalculatedDisplayResponsesToGainsOffsetsFromFramework();
            // ApplyOffset returns null when either input is null. A missing offset set therefore
            // leaves SatisfyTargetedGains null rather than un-offset.
            SatisfyTargetedGains = ApplyOffset(SatisfyTargetedGains, offsets);
        }

        private CurveCollection GetMaxGainCurvesFromFramework()
        {
            return _SatisfyHandler.GetMaximumGains(EarSide);
        }

        private CurveCollection GetSatisfyCurvesFromFramework(SatisfyCurves curvesType, CurveType domainCurveType) 
        {
            // Every curve in the cloned set gets the domain CurveType, whatever type the handler
            // reported.
            var gainsCurves = _SatisfyHandler.GetSatifyGains(EarSide, curvesType)?.Clone() as CurveCollection;

            if (gainsCurves != null)
            {
                foreach (var curve in gainsCurves)
                {
                    curve.CurveType = domainCurveType;
                }
            }
            return gainsCurves;
        }

        private CurveCollection GetSatisfyResponseCurvesFromFramework(SatisfyCurves curvesType, CurveType domainCurveType)
        {
            var satisfyCurves = _SatisfyHandler.GetSatifyResponses(EarSide, curvesType)?.Clone() as CurveCollection;

            if (satisfyCurves != null)
            {
                foreach (var curve in satisfyCurves)
                {
                    curve.CurveType = domainCurveType;
                }
            }

            return satisfyCurves;
        }

        private CurveCollection GetCalculatedDisplayResponsesToGainsOffsetsFromFramework()
        {            
            return _SatisfyHandler.GetCalculatedDisplayResponsesToGainsOffsets(EarSide)?.Clone() as CurveCollection;
        }

        /// <summary>
        /// Delegates to the collection's AddCollection or SubtractCollection and returns its
        /// result. addOffset defaults to true, so subtraction happens only when a caller passes
        /// false.
        /// </summary>
        private CurveCollection ApplyOffset(CurveCollection curves, CurveCollection offsets, bool addOffset = true)
        {
            CurveCollection result = null;

            if (curves != null && offsets != null)
            {
                if (addOffset)
                {
                    result = curves.AddCollection(offsets);
                }
                else
                {
                    result = curves.SubtractCollection(offsets);
                }
            }

            return result;
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Null checks let this run even when some sets failed to load. The handlers and logger are
        /// not touched.
        /// </summary>
        public void Dispose()
        {
            MaxGainCurve?.Clear();
            SatisfyCurrentGain?.Clear();
            SatisfyTargetedGains?.Clear();
            SatisfyStartGain?.Clear();
        }

        #endregion
    }
}
