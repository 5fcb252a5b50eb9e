/*
 * Runs a per-ear gradual gain feature (called Satisfy): turning it on and off, scaling gain curves
 * by a percentage, tracking and committing progress, and checking for completion. The state lives
 * on each side's active product in the features "Satisfy.Enabled", "Satisfy.Progress",
 * "Satisfy.Duration" and "Satisfy.RemainingDuration". Public methods take an EarSide, split Both
 * into Right then Left, and look up the ActiveProduct from the session. Progress goes to the
 * instrument through IDeviceSession when that side is connected, and into the
 * "DataLogging.SatisfyProgressPercentage" feature when it is not. Gain changes go through the
 * gain, programs and ear-to-ear handlers, and most entry points end with
 * SessionProperties.SynchronizeWithDevice. The simulation methods share two gain snapshots and
 * must be called in the order InitializeSatisfySimulation, SimulateSatisfyChangeByPercentage,
 * EndSatisfySimulation.
 */
#region Using Directives
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using TRV_CurveType = CyveZo.Fuse2.Domain.TRV_CurveType;
#endregion

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// API for Satisfy
    /// </summary>
    internal class FittingAPISatisfyHandler : FittingAPIBase, IFittingAPISatisfyHandler
    {
        #region Consts
        /// <summary>
        /// Serves as both the completion threshold (progress of 100 or more counts as done) and the
        /// default gain percentage returned when a side has no product.
        /// </summary>
        public const int SATISFY_COMPLETED_PROGRESS = 100;
        /// <summary>
        /// Fallback returned by GetSatisfyDuration when no duration feature exists, and the default
        /// duration argument of EnableSatisfyAsync.
        /// </summary>
        private const int DEFAULT_DURATION_PERIOD = 28;
        /// <summary>
        /// Hours per day written to product.SatisfyPerDay on enable and disable; also multiplied
        /// into the "Satisfy.Duration" feature on enable.
        /// </summary>
        private const int DEFAULT_PERDAY_HOURS = 8;
        /// <summary>
        /// Passed as the programIndex default to mean "use the side's current program"; the getters
        /// resolve it through GetCurrentProgramIndex before looking the program up.
        /// </summary>
        private const int INVALID_INDEX = -1;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        internal FittingAPISatisfyHandler(FittingFrameWorkAPI fittingFrameworkAPI) : base(fittingFrameworkAPI)
        {
            // The four device services are resolved once, here, and kept for the object's
            // lifetime, while the handler properties below re-read FittingFramework on every
            // access.
            DeviceConnect = DeviceManager.Get<IDeviceConnect>();
            DeviceInfoSpace = DeviceManager.Get<IDeviceInfoSpace>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceDetect = DeviceManager.Get<IDeviceDetect>();
        }


        #region Private properties

        /// <summary>
        /// Each of these casts FittingFramework's member to a concrete handler type, so a different
        /// implementation behind that member would raise an InvalidCastException on first use.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler => (FittingAPIFeaturesHandler)FittingFramework?.Features;
        private IFittingAPIEarToEarHandler EarToEarHandler => (FittingAPIEarToEarHandler)FittingFramework?.EarToEar;
        private FittingAPIGainHandler GainHandler => (FittingAPIGainHandler)FittingFramework?.Gain;
        /// <summary>
        /// Frequency in Hz at and above which curve points are removed when non-Satisfy curves are
        /// trimmed for display.
        /// </summary>
        private const short _FREQ_8k = 8000;
        /// <summary>
        /// Snapshots of the current-program gains taken by InitializeSatisfySimulation; each
        /// simulation step starts from a Clone of them, and EndSatisfySimulation writes them back
        /// and sets them to null.
        /// </summary>
        private CyveZo.XPlatform.Curves.CurveCollection _LeftSideOriginalGains = null;
        private CyveZo.XPlatform.Curves.CurveCollection _RightSideOriginalGains = null;

        /// <summary>
        /// Unlike the handlers above, these two use no null-conditional access, so a null
        /// FittingFramework gives a NullReferenceException here.
        /// </summary>
        private FittingAPIProgramsHandler ProgramsHandler => (FittingAPIProgramsHandler)FittingFramework.Programs;
        private IFittingAPISessionPropertiesHandler SessionProperties => (FittingAPISessionPropertiesHandler)FittingFramework.SessionProperties;
        private IDeviceConnect DeviceConnect { get; }
        private IDeviceInfoSpace DeviceInfoSpace { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceDetect DeviceDetect { get; set; }
        #endregion

        #region IFittingAPISatisfyHandler Members

        /// <summary>
        /// Returns the sides that has been successfully fitted with Satisfy in this session
        /// </summary>
        public EarSide SatisfyCompletedSide { get; private set; }

        /// <summary>
        /// Exposes the day count as a short so it can be written straight into the
        /// "Satisfy.Duration" feature when Satisfy is disabled.
        /// </summary>
        public short DefaultDurationPeriod => (short)DEFAULT_DURATION_PERIOD;
        public short DefaultPerDayHours => DEFAULT_PERDAY_HOURS;


        /// <summary>
        /// Filled from SessionProperties.IsBinaural on every call of the per-side
        /// EnableSatisfyAsync; until then IsBinauralReplacement asks the host for a saved binaural
        /// fitting instead. Nothing in this class clears it.
        /// </summary>
        private bool? _CachedIsBinauralState;
        public bool IsMonauralToBinauralSatisfy()
        {
            // Stays false for IOS fitting types and whenever the session conditions below are not
            // met.
            bool result = false;
            if (FittingFramework.Session.FittingType != FittingTypes.IOS)
            {
                // Goes on only for a monaural-to-binaural session that is not a binaural
                // replacement, or when the host reports a saved fitting of the kind
                // HasCrosSavedFitting checks.
                if ((FittingFramework.SessionProperties.IsMonauralToBinaural && !IsBinauralReplacement()) || HostHandler.HasCrosSavedFitting())
                {
                    // True when exactly one side has Satisfy on and the opposite side has an
                    // active product. For example, Left enabled, Right disabled and a Right
                    // product present gives true; both enabled gives false.
                    result = (Session?.RightActiveProduct != null && IsSatisfyEnabled(EarSide.Left) && !IsSatisfyEnabled(EarSide.Right)) ||
                             (Session?.LeftActiveProduct != null && !IsSatisfyEnabled(EarSide.Left) && IsSatisfyEnabled(EarSide.Right));
                }
            }
            return result;
        }
        private bool IsBinauralReplacement()
        {
            // Once EnableSatisfyAsync has run, the session's binaural flag captured at that time
            // decides, not the host's saved fitting.
            if (_CachedIsBinauralState.HasValue)
            {
                return _CachedIsBinauralState.Value;
            }
            return HostHandler.HasBinauralSavedFitting();
        }

        /// <summary>
        /// Returns the max possible gain allowed for the given side
        /// </summary>
        /// <param name="side">Side to check</param>
        /// <returns>Max gain Collections for the given side</returns>
        public CurveCollection GetMaximumGains(EarSide side)
        {
            // Returns null when the side has no active product or its current program cannot be
            // found by index.
            CurveCollection curves = null;

            ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
            if (product != null)
            {
                // The maximum gains always come from the current program; this method takes no
                // program index.
                int programIndex = GetCurrentProgramIndex(side);
                Program currentProgram = product.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                if (currentProgram != null)
                {
                    // Always show the max gain from the fitting range.
                    curves = currentProgram.DisplayMaximumGains.Clone() as CurveCollection;
                }
            }

            return curves;
        }

        /// <summary>
        /// Get satisfy Gain Curves for the given ear side and program index
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="satisfyCurveType">SatifyCurves</param>
        /// <param name="programIndex">int program</param>
        /// <returns>Satisfy gain CurveCollection</returns>
        public CurveCollection GetSatifyGains(EarSide side, SatisfyCurves satisfyCurveType, int programIndex = INVALID_INDEX)
        {
            // Returns null for non-monaural sides, a missing product, an unresolved program index
            // or a missing program. Otherwise it picks the curves by whether Satisfy is on for the
            // side.
            CurveCollection curves = null;
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    // INVALID_INDEX (-1) is replaced by the current program index, and the check
                    // below still stops when that lookup also yields -1.
                    if (programIndex == INVALID_INDEX)
                        programIndex = GetCurrentProgramIndex(side);
                    if (programIndex != -1)
                    {
                        Program program = product.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                        if (program != null)
                        {
                            // With Satisfy on, the requested start, current or end curves are
                            // returned. With it off, the program's gains are returned whatever
                            // satisfyCurveType asks for.
                            if (IsSatisfyEnabled(side))
                            {
                                switch (satisfyCurveType)
                                {
                                    case SatisfyCurves.Start:
                                        curves = program.SatisfyStartGains.Clone() as CurveCollection;
                                        break;
                                    case SatisfyCurves.Current:
                                        curves = program.SatisfyCurrentGains.Clone() as CurveCollection;
                                        break;
                                    case SatisfyCurves.EndNone:
                                        // For 9 band, TRV_CurveType.Gain and TRV_CurveType.TargetGain are pretty much the same since we removed the Trim controls.
                                        // So program.Gains is equal to program.TargetedGains besides
                                        curves = program.Gains.Clone() as CurveCollection;
                                        break;
                                }
                            }
                            else
                            {
                                // When the product store lacks the IntegratedControlOriginalGains
                                // frequency set, the plain program gains are trimmed at 8 kHz;
                                // otherwise they are returned whole.
                                if (!(product.ProductStore?.HasFrequencySet(FrequencySet.IntegratedControlOriginalGains) ?? false))
                                {
                                    var gainCurves = program.Gains.Clone() as CurveCollection;

                                    //Trim curve points to 8K
                                    foreach (var curve in gainCurves)
                                    {
                                        if (curve.AssignedFrequencies.Any())
                                        {
                                              // Points at or above 8000 Hz are removed from curves
                                              // that have assigned frequencies. A curve with
                                              // points at 6000, 8000 and 10000 keeps only 6000.
                                              var curvePointsAbove8K = curve.CurvePoints?.Where(p => p.Frequency >= _FREQ_8k).ToList();
                                                // The points are collected with ToList first because
                                                // removing them while still enumerating the Where
                                                // query over the same list would throw.
                                                curvePointsAbove8K?.ForEach(p => curve.CurvePoints.Remove(p));
                                        }

                                        curves = gainCurves;
                                    }
                                }
                                else
                                {
                                    // This branch returns the gains with all points, including
                                    // those at and above 8 kHz.
                                    curves = program.Gains.Clone() as CurveCollection;
                                }
                            }
                        }
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Get satisfy response Curves for the given ear side and program index
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="satisfyCurveType">SatifyCurves</param>
        /// <param name="programIndex">int program</param>
        /// <returns>Satisfy gain CurveCollection</returns>
        public CurveCollection GetSatifyResponses(EarSide side, SatisfyCurves satisfyCurveType, int programIndex = INVALID_INDEX)
        {
            // Follows the same lookup and branching as GetSatifyGains but reads response curves,
            // and ends by reducing the result to the fixed display frequencies.
            CurveCollection curves = null;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    if (programIndex == INVALID_INDEX)
                        programIndex = GetCurrentProgramIndex(side);
                    if (programIndex != -1)
                    {
                        Program program = product.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                        if (program != null)
                        {
                            // When Satisfy is off, the program's Responses are returned whatever
                            // satisfyCurveType asks for.
                            if (IsSatisfyEnabled(side))
                            {
                                switch (satisfyCurveType)
                                {
                                    case SatisfyCurves.Start:
                                        curves = program.SatisfyStartResponses.Clone() as CurveCollection;
                                        break;
                                    case SatisfyCurves.Current:
                                        curves = program.SatisfyCurrentResponses.Clone() as CurveCollection;
                                        break;
                                    case SatisfyCurves.EndNone:
                                        curves = program.Responses.Clone() as CurveCollection;
                                        break;
                                }
                            }
                            else
                            {
                                // Here the 8 kHz trim runs when the product store does have the
                                // FullBandwidth frequency set, so 8000 Hz and higher are removed
                                // before the fixed-frequency reduction.
                                if (product.ProductStore?.HasFrequencySet(XPlatform.Common.FrequencySet.FullBandwidth) ?? false)
                                {
                                    var responseCurves = program.Responses.Clone() as CurveCollection;

                                    //Trim curve points to 8K
                                    foreach (var curve in responseCurves)
                                    {
                                        if (curve.AssignedFrequencies.Any())
                                        {
                                            // ToList takes a copy so that removing points from
                                            // CurvePoints does not change the sequence being
                                            // enumerated.
                                            var curvePointsAbove8K = curve.CurvePoints?.Where(p => p.Frequency >= _FREQ_8k).ToList();
                                            curvePointsAbove8K?.ForEach(p => curve.CurvePoints.Remove(p));
                                        }

                                        curves = responseCurves;
                                    }
                                }
                                else
                                {
                                    curves = program.Responses.Clone() as CurveCollection;
                                }
                            }

                            // This runs on every path that found the program. A null curve set
                            // becomes an empty collection, so callers get null only when the
                            // program was never reached.
                            curves = TrimToDefaultFrequencies(curves);

                        }
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Get calculated Display (CurrentResponse) Curves for the given ear side and program index, without Gain Offsets
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="programIndex">int program</param>
        /// <returns>Display-Response CurveCollection without Gains Offsets</returns>
        public CurveCollection GetCalculatedDisplayResponsesToGainsOffsets(EarSide side, int programIndex = INVALID_INDEX)
        {
            // Returns null for non-monaural sides, a missing product, an unresolved index or a
            // program without Responses; otherwise it returns a Clone of the program's
            // CalculatedDisplayResponsesToGainsOffsets, which may itself be null.
            CurveCollection curves = null;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    if (programIndex == INVALID_INDEX)
                    {
                        programIndex = GetCurrentProgramIndex(side);
                    }

                    if (programIndex != -1)
                    {
                        Program program = product.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;

                        // The program must have Responses even though the value returned comes
                        // from a different property.
                        if (program?.Responses != null)
                        {
                            curves = program.CalculatedDisplayResponsesToGainsOffsets?.Clone() as CurveCollection;
                        }
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Builds a new curve with the same type and input level, holding only the points whose
        /// frequency exactly matches an entry of _DefaultFrequencies, in that array's order.
        /// </summary>
        private DomainCurve TrimToDefaultFrequencies(DomainCurve curve)
        {
            // A null input gives an empty DomainCurve made with the parameterless constructor, so
            // it carries no curve type or input level.
            var result = new DomainCurve();
            if (curve != null)
            {
                result = new DomainCurve(curve.CurveType, curve.SoundInputLevel);

                foreach (var frequency in _DefaultFrequencies)
                {
                    // A frequency the source curve lacks is skipped rather than filled, so a curve
                    // with points only at 500 and 7000 Hz comes out with the single point 500.
                    var point = curve.CurvePoints.FirstOrDefault(p => p.Frequency == frequency);
                    if (point != null)
                    {
                        // The kept point is built anew from frequency and intensity instead of
                        // being shared with the source curve.
                        point = new DomainPoint(frequency, point.Intensity);
                        result.CurvePoints.Add(point);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// The ten display frequencies in Hz that TrimToDefaultFrequencies keeps; any other point
        /// in a response curve is dropped.
        /// </summary>
        private readonly short[] _DefaultFrequencies = new short[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        /// <summary>
        /// Trims each curve of the collection in turn and returns a new collection; a null input
        /// yields an empty collection, never null.
        /// </summary>
        private CurveCollection TrimToDefaultFrequencies(CurveCollection curves)
        {
            var result = new CurveCollection();
            if (curves != null)
            {
                foreach (DomainCurve curve in curves)
                {
                    var trimmedCurve = TrimToDefaultFrequencies(curve);

                    result.Add(trimmedCurve);
                }
            }

            return result;
        }

        /// <summary>
        /// Applies Percentage change to Satisfy Start Gains
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="percentage">Percentage to apply</param>
        /// <param name="programIndex">Program to apply</param>
        /// <returns>Percentage Changed Gain SatifyStart Curves</returns>
        public CurveCollection ApplySatisfyStartGainPercentage(EarSide side, short percentage, int programIndex = INVALID_INDEX)
        {
            // Runs only on a monaural side whose product is present and has Satisfy off; in every
            // other case it returns null and changes nothing.
            CurveCollection curves = null;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // Because Satisfy must be off here, GetSatifyGains below takes its not-enabled
                // branch, so the curves scaled are the program's gains, possibly trimmed at 8 kHz.
                if (product != null && !IsSatisfyEnabled(product))
                {
                    // Get the current satisfy gains
                    curves = GetSatifyGains(side, SatisfyCurves.Current, programIndex);
                    if (curves != null)
                    {
                        // Percentages up to 100 set the direction to StartToCurrent and anything
                        // higher sets None. For example, 80 gives StartToCurrent and 120 gives
                        // None.
                        product.SatisfyDirection = percentage <= SATISFY_COMPLETED_PROGRESS ? SatisfyDirection.StartToCurrent : SatisfyDirection.None;

                        // The product's stored percentage is written only when it differs from the
                        // new value.
                        if (product.SatisfyGainPercentage != percentage)
                            product.SatisfyGainPercentage = percentage;

                        // Calculate differential multiplier from 100%
                        double multiplier = (percentage / 100.0);

                        // Set the multiplier values
                        foreach (DomainCurve curve in curves)
                        {
                            // Each intensity is scaled and then rounded to whole values, so a
                            // point at 15 with 50% gives 7.5 before ConvertToIntegers is applied.
                            curve.Multiply(multiplier);
                            curve.ConvertToIntegers();
                        }
                    }
                }
            }

            return curves;
        }

        /// <summary>
        /// Applies Percentage change to Satisfy Targeted Gains
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <param name="percentage">Percentage to apply</param>
        /// <param name="programIndex">Program to apply</param>
        /// <returns>Percentage Changed Gain SatifyStart Curves</returns>
        public CurveCollection ApplySatisfyTargetedGainsPercentage(EarSide side, short percentage, int programIndex = INVALID_INDEX)
        {
            // Behaves like ApplySatisfyStartGainPercentage but reads the EndNone curves and always
            // sets the direction to None.
            CurveCollection curves = null;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null && !IsSatisfyEnabled(product))
                {
                    // Get the current satisfy gains
                    curves = GetSatifyGains(side, SatisfyCurves.EndNone, programIndex);
                    if (curves != null)
                    {
                        // None is written regardless of the percentage, unlike the start variant,
                        // which can set StartToCurrent.
                        product.SatisfyDirection = SatisfyDirection.None;

                        if (product.SatisfyGainPercentage != percentage)
                            product.SatisfyGainPercentage = percentage;

                        // Calculate differential multiplier from 100%
                        double multiplier = (percentage / 100.0);

                        // Set the multiplier values
                        foreach (DomainCurve curve in curves)
                        {
                            curve.Multiply(multiplier);
                            curve.ConvertToIntegers();
                        }
                    }
                }
            }

            return curves;
        }

        /// <summary>
        /// Get the current Satisfy Direction setting for Monaural side
        /// </summary>
        public SatisfyDirection GetSatisfyDirection(EarSide side)
        {
            // Non-monaural sides and sides without a product report SatisfyDirection.None.
            SatisfyDirection result = SatisfyDirection.None;
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    result = product.SatisfyDirection;
                }
            }

            return result;
        }

        /// <summary>
        /// Get the current Percentage setting for Monaural side
        /// </summary>
        public short GetSatisfyGainPercentage(EarSide side)
        {
            // Defaults to 100 when the side is not monaural or has no product, so a caller sees
            // "full gain" rather than zero.
            short result = SATISFY_COMPLETED_PROGRESS;
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    result = product.SatisfyGainPercentage;
                }
            }

            return result;
        }

        /// <summary>
        /// Enable Satisfy on both Ear Sides
        /// </summary>
        /// <param name="duration">Satisfy duration</param>
        /// <param name="satisfyProgress">Satisfy progress</param>
        /// <param name="satisfyDirection">Turn on or off Satisfy</param>
        public async Task EnableSatisfyAsync(int duration = DEFAULT_DURATION_PERIOD,
            short satisfyProgress = 0, SatisfyDirection satisfyDirection = SatisfyDirection.None)
        {

            // Right is enabled before Left; each call resets progress, sets features and scales
            // the gains for its own side.
            await EnableSatisfyAsync(EarSide.Right, duration, satisfyProgress, satisfyDirection).ConfigureAwait(false);
            await EnableSatisfyAsync(EarSide.Left, duration, satisfyProgress, satisfyDirection).ConfigureAwait(false);

            //Gains that we sat in the enable above, will be updated here.
            await EarToEarHandler.SetSatisfy();
            // The session is synchronized with the device only after both sides and the ear-to-ear
            // update have finished.
            await SessionProperties.SynchronizeWithDevice();
        }

        /// <summary>
        /// Enable's Satisfy for a side
        /// </summary>
        /// <param name="side"></param> 
        /// <param name="duration">Satisfy duration</param>
        /// <param name="satisfyProgress">Satisfy progress</param>
        /// <param name="satisfyDirection">Turn on or off Satisfy</param>
        public async Task EnableSatisfyAsync(EarSide side, int duration = DEFAULT_DURATION_PERIOD,
            short satisfyProgress = 0, SatisfyDirection satisfyDirection = SatisfyDirection.None)
        {
            // Records the binaural state for IsBinauralReplacement before any checks, so even a
            // call that enables nothing updates the cache.
            _CachedIsBinauralState = SessionProperties.IsBinaural;
            // Satisfy needs a monaural side, the "Satisfy.Enabled" feature on a product that the
            // fitting type does not restrict, and compression mode "WDRC" on every program that
            // has a compression mode value.
            if (side.IsMonaural() && IsSatisfyAvailable(side) && CompressionModeValueSupportsSatisfy(side))
            {
                // Progress is committed as 0 before the product is changed. At this point Satisfy
                // is not yet enabled, so the gain refresh inside that commit does nothing.
                await ResetSatisfyProgressAsync(side).ConfigureAwait(false);

                // Ensure the product if not already enabled
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // An already enabled product is left as it is and only a warning is logged, so
                // calling this twice does not reset its duration or gains.
                if (product != null && !product.IsSatisfyEnabled)
                {
                    product.SatisfyPerDay = DEFAULT_PERDAY_HOURS;
                    product.SatisfyDurationPeriod = (short)duration;
                    product.SatisfyDirection = satisfyDirection;

                    product.SatisfyGainPercentage = satisfyProgress;
                    
                    // Calculate differential multiplier from 100%
                    double multiplier = (product.SatisfyGainPercentage / 100.0);

                    // Programs are handled one at a time. Each gets its Satisfy gains scaled by
                    // multiplier, which for the default progress 0 is 0.0 and for 50 is 0.5.
                    await product.AllPrograms.ForEachSequentialAsync(async p =>
                    {
                        await ProgramsHandler.EnableSatisfyGainsOnProgram(p, multiplier, product.SatisfyDirection);
                        
                    });
                    
                    // The duration feature is stored in hours: the default 28 days at 8 hours per
                    // day gives 224.
                    FeaturesHandler.SetInstrumentFeature(side, "Satisfy.Duration", (short)(DEFAULT_PERDAY_HOURS * duration));
                    FeaturesHandler.SetInstrumentFeature(side, "Satisfy.Enabled", true);
                    // This second commit runs after "Satisfy.Enabled" is true, so
                    // RefreshAllCurrentGains now pulls the current gains from the device for every
                    // program.
                    await CommitSatisfyProgressAsync(side, 0).ConfigureAwait(false);
                }
                else
                    CyveZoLogger.Instance.Log("Satisfy:: No Active Product or Satisfy already enabled", Category.Warn);
            }
        }

        /// <summary>
        /// Ends Satisfy
        /// </summary>
        public async Task DisableSatisfyAsync(SatisfyCurves satisfyCurveType = SatisfyCurves.EndNone)
        {
            // Right is disabled before Left, and the device is synchronized once after both.
            await DisableSatisfyBySideAsync(EarSide.Right, satisfyCurveType).ConfigureAwait(false);
            await DisableSatisfyBySideAsync(EarSide.Left, satisfyCurveType).ConfigureAwait(false);
            await SessionProperties.SynchronizeWithDevice();
        }

        /// <summary>
        /// Every step after the null-product check runs even when Satisfy was already off, so the
        /// duration, per-day and sync features are still reset and both events still fire.
        /// </summary>
        private async Task DisableSatisfyBySideAsync(EarSide side, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product == null)
                {
                    CyveZoLogger.Instance.Log("Satisfy:: No Active Product on "+ side.ToString(), Category.Warn);
                    return;
                }
                
                // Only a product with Satisfy on has its current curves cleared and its gains
                // written back; the enabled feature is set to false before ResetGains runs.
                if (IsSatisfyEnabled(product))
                {
                    foreach (Program p in product.AllPrograms)
                    {
                        // Only the TRV copies are cleared here; the programs' SatisfyCurrentGains
                        // properties are kept, because ResetGains reads them next.
                        p.TRVProperties.Clear(TRV_CurveType.SatisfyCurrentGains);
                        p.TRVProperties.Clear(TRV_CurveType.SatisfyCurrentResponses);
                    }
                    FeaturesHandler.SetInstrumentFeature(side, "Satisfy.Enabled", false);
                    await ResetGains(product, eCurves);
                }
                // The duration feature goes back to DefaultDurationPeriod (28), not to the
                // 224-hour form written on enable.
                product.SatisfyPerDay = DEFAULT_PERDAY_HOURS;
                FeaturesHandler.SetInstrumentFeature(side, "Satisfy.Duration", DefaultDurationPeriod);
                FeaturesHandler.SetInstrumentFeature(side, "Satisfy.SyncEnabled", false);

                // Committing progress 0 after "Satisfy.Enabled" is false resets the progress
                // feature and the instrument or data logging value, while the gain refresh inside
                // skips this product.
                await ResetSatisfyProgressAsync(side).ConfigureAwait(false);

                // Both events fire for the side whether or not Satisfy had been on.
                EventHandler.RaiseCurrentProgramResponseChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                EventHandler.RaiseSatisfyEnabledChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));

            }
        }

        public async Task DisableSatisfyAsync(EarSide side, SatisfyCurves satisfyCurveType = SatisfyCurves.EndNone)
        {
            // Both takes the two-sided path, which synchronizes once after both sides; any other
            // value goes to the single-side path followed by its own synchronization.
            if (side == EarSide.Both)
            {
                await DisableSatisfyAsync(satisfyCurveType).ConfigureAwait(false);
            }
            else
            {
                await DisableSatisfyBySideAsync(side, satisfyCurveType).ConfigureAwait(false);
                await SessionProperties.SynchronizeWithDevice();
            }
        }




        /// <summary>
        /// Set Satisfy Progress on both side
        /// </summary>
        /// <param name="side"></param>
        /// <param name="progress">Progress percentage (0-100)</param>
        /// <param name="isPreview">If set to true, only refresh the display. Do not commit the progress</param>
        public async Task CommitSatisfyProgressAsync(EarSide side, int progress, bool isPreview = false)
        {
            // A binaural side is split into Right then Left, each committed with the same progress
            // and preview flag.
            if (side.IsBinaural())
            {
                await CommitSatisfyProgressAsync(EarSide.Right, progress, isPreview);
                await CommitSatisfyProgressAsync(EarSide.Left, progress, isPreview);
            }
            else
            {
                // Set the feature
                if (side.IsMonaural())
                {
                    // Any exception in the single-side commit is logged and swallowed, so callers
                    // such as EnableSatisfyAsync keep going even when the device command fails.
                    try
                    {
                        ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                        // A product without the "Satisfy.Enabled" feature is skipped entirely: no
                        // feature write, no device command and no event.
                        if (product != null && IsSatisfyAvailable(product))
                        {
                            // The progress feature is written on preview too; isPreview only
                            // decides whether the value goes to the instrument or data logging.
                            FeaturesHandler.SetInstrumentFeature(side, "Satisfy.Progress", progress);
                            if (!isPreview)
                            {
                                //If on device simply send progress to safe house without affecting the gains
                                if (DeviceConnect.ConnectedSide.ContainsSide(side))
                                {
                                    CyveZoLogger.Instance.Log("Satisfy:: Commiting Satisfy progress to instrument. Progress: " + progress, Category.Debug);
                                    // When the side is connected, the progress is sent by the
                                    // device-session command with data-logging reload and commit
                                    // both turned off.
                                    await CommitProgressOnInstrumentAsync(side, reloadDataLogging: false, commitDataLogging: false).ConfigureAwait(false);
                                }
                                else
                                {
                                    //When not connected, write progress property directly to ADL
                                    CyveZoLogger.Instance.Log("Satisfy:: Setting DataLogging.SatisfyProgressPercentage. Progress: " + progress, Category.Debug);
                                    //Hack in the value into ADL feature
                                    SetADLProgressProperties(side, progress);
                                }

                                // After a real commit, the remaining duration reported through the
                                // Ratatosk feature is copied into the product's
                                // "Satisfy.RemainingDuration" feature. Convert.ToInt32 throws for
                                // a value it cannot convert, and the catch below logs it.
                                var atValue = FeaturesHandler.GetRatatoskInstrumentFeature(side, "Satisfy.RemainingDuration");
                                if (atValue != null)
                                {
                                    SatisfyRemainingDuration(side, Convert.ToInt32(atValue));
                                }
                            }
                            // Gains are refreshed on preview as well; with isPreview true only the
                            // current program is refreshed and no gain events are raised.
                            RefreshAllCurrentGains(side, isPreview);

                            EventHandler.RaiseSatisfyProgressChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<bool, EarSide>(isPreview, side));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging here stands in for rethrowing, so this Task completes normally
                        // even when the commit failed part of the way through.
                        CyveZoLogger.Instance.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Refresh all current gains on both sides
        /// </summary>
        /// <param name="side"></param>
        /// <param name="isPreview"></param>
        public void RefreshAllCurrentGains(EarSide side, bool isPreview = false)
        {
            // A binaural side refreshes Right then Left with the same preview flag.
            if (side.IsBinaural())
            {
                RefreshAllCurrentGains(EarSide.Right, isPreview);
                RefreshAllCurrentGains(EarSide.Left, isPreview);
            }
            else if (side.IsMonaural())
            {
                // In case there are other programs now after changing the mapped ear side, get the current program gains
                int programIndex = GetCurrentProgramIndex(side);

                // Set the feature
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // Nothing is read from the device unless Satisfy is on for this product, which is
                // why commits made while disabling or before enabling leave the gains alone.
                if (product != null && IsSatisfyEnabled(product))
                {
                    // IDeviceGains is looked up on each refresh rather than cached in the
                    // constructor like the other device services.
                    IDeviceGains gains = DeviceManager.Get<IDeviceGains>();
                    foreach (Program p in product.AllPrograms)
                    {
                        // In preview only the current program is refreshed; otherwise every
                        // program is, so switching programs later finds up-to-date curves.
                        if (!isPreview || p.ProgramIndex == programIndex)
                        {
                            CurveCollection currentGains = gains.GetProgramSatisfyCurrentGains(p.Side, p.ProgramIndex);
                            CurveCollection currentResponses = gains.GetResponses(p.Side, p.ProgramIndex, SatisfyCurves.Current);
                            // First-fit offsets are removed from the responses before they are
                            // stored, so the stored current responses exclude those offsets.
                            UpdateFirstFitResponseChanges(p, currentResponses);

                            p.SatisfyCurrentGains = currentGains;
                            p.SatisfyCurrentResponses = currentResponses;
                            p.TRVProperties[TRV_CurveType.SatisfyCurrentGains] = currentGains;
                            p.TRVProperties[TRV_CurveType.SatisfyCurrentResponses] = currentResponses;
                            // CalculateCR is run only after both the properties and the TRV
                            // entries hold the new curves.
                            p.CalculateCR(SatisfyCurves.Current);
                            // Update display
                            if (!isPreview && p.ProgramIndex == programIndex)
                            {
                                // Events are raised for the current program only and never in
                                // preview; other programs are updated without notification.
                                EventHandler.RaiseGainChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                                EventHandler.RaiseCurrentProgramResponseChanged(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the program's first-fit gain offsets from the given responses in place,
        /// matching curves by sound input level. This happens only when offsets exist and the
        /// fitting rule enables them.
        /// </summary>
        private void UpdateFirstFitResponseChanges(Program program, CurveCollection satisfyCurrentResponses)
        {
            if (satisfyCurrentResponses != null && program?.FirstFitGainOffsets != null &&
                program.FirstFitGainOffsets.Count > 0 && program.FittingRule.UseFirstFitOffsets)
            {
                foreach (DomainCurve currentResponsesCurve in satisfyCurrentResponses)
                {
                    // A response curve whose input level has no offset curve is left unchanged.
                    var gainOffsetcurve = program.FirstFitGainOffsets.GetCurveByInputLevel(currentResponsesCurve.SoundInputLevel) as DomainCurve;
                    if (gainOffsetcurve != null)
                    {
                        currentResponsesCurve.Subtract(gainOffsetcurve);
                    }
                }
            }
        }

        /// <summary>
        /// Checks if Satisfy is Available for the given Side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public bool IsSatisfyAvailable(EarSide side)
        {
            // Satisfy is not always supported
            bool result = false;
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // Availability also needs the session to leave this side unrestricted by fitting
                // type; a non-monaural side gives false.
                result = product != null && IsSatisfyAvailable(product) && (SessionProperties.IsSideRestrictedByFittingType(side) == false);

            }

            return result;
        }

        /// <summary>
        /// Checks if Satisfy is Enabled for the given side
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public bool IsSatisfyEnabled(EarSide side)
        {
            bool result = false;
            // Both means either side: one enabled side is enough for true.
            if (side == EarSide.Both)
            {
                return IsSatisfyEnabled(EarSide.Right) || IsSatisfyEnabled(EarSide.Left);
            }
            // Sides other than Both that are not monaural, and monaural sides without a product,
            // return false.
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                result = IsSatisfyEnabled(product);
            }
            return result;
        }

        /// <summary>
        /// Checks if satisfy completed
        /// </summary>
        /// <param name="side">Side to check</param>
        /// <returns>if satisfy completed</returns>
        public bool IsSatisfyComplete(EarSide side)
        {

            // Both means both sides; each side must be enabled with progress at 100 or more.
            if (side == EarSide.Both)
            {
                return IsSatisfyComplete(EarSide.Right) && IsSatisfyComplete(EarSide.Left);
            }
            else if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // A missing product throws instead of returning false, so a caller checking Both
                // with only one fitted side gets an exception.
                if (product == null)
                    throw new Exception("No ActiveProduct found on " + side.ToString());
                // Progress 100 on an enabled side returns true, 99 returns false, and a disabled
                // side returns false whatever its progress.
                return (IsSatisfyEnabled(product) && GetSatisfyProgress(side) >= SATISFY_COMPLETED_PROGRESS);
            }
            else throw new Exception("Only single Side is allowed");
        }

        /// <summary>
        /// Gets the Remaining duration
        /// </summary>
        /// <param name="side">EarSide</param>      
        /// <returns>If enabled returns the Satisfy Remaining Duration</returns>
        public int GetSatisfyRemainingDuration(EarSide side)
        {
            // Returns 0 unless the side has a product whose IsSatisfyEnabled property is true and
            // that has the remaining-duration feature.
            int result = 0;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // This checks the product's own IsSatisfyEnabled property, not the
                // "Satisfy.Enabled" feature that IsSatisfyEnabled(ActiveProduct) reads.
                if (product != null && product.IsSatisfyEnabled && product.HasFeature("Satisfy.RemainingDuration"))
                {
                    // Get the value
                    var feature = product.Features.FirstOrDefault(f => f.FeatureID == "Satisfy.RemainingDuration");
                    if (feature != null)
                    {
                        result = (int)feature.FeatureValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the Remaining duration
        /// </summary>
        /// <param name="side">EarSide</param>      
        /// <param name="remainingDuration">Satisfy Remaining Duration</param>
        public void SatisfyRemainingDuration(EarSide side, int remainingDuration)
        {

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                // The value is written only under the same conditions as the getter; otherwise the
                // call does nothing.
                if (product != null && product.IsSatisfyEnabled && product.HasFeature("Satisfy.RemainingDuration"))
                {
                    // Set the new value
                    var feature = product.Features.FirstOrDefault(f => f.FeatureID == "Satisfy.RemainingDuration");
                    if (feature != null)
                    {
                        feature.FeatureValue = remainingDuration;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the target duration for satisfy
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        public int GetSatisfyTargetDuration(EarSide side)
        {
            // Multiplies the "Satisfy.Duration" feature value (or 28 when absent) by the product's
            // per-day hours (or 8).
            return GetSatisfyDuration(side) * GetSatisfyPerDayHours(side);
        }
        /// <summary>
        /// Get the value from domain instead
        /// </summary>
        /// <returns></returns>
        public int GetSatisfyDuration(EarSide side)
        {
            // Falls back to 28 when the side is not monaural, has no product or has no duration
            // feature with a value.
            int result = DEFAULT_DURATION_PERIOD;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null && product.HasFeature("Satisfy.Duration"))
                {
                    // Get the value
                    var feature = product.Features.FirstOrDefault(f => f.FeatureID == "Satisfy.Duration");
                    if (feature != null && feature.FeatureValue != null)
                    {
                        // The value is parsed from its text form, so a non-integer text such as
                        // "22.5" throws a FormatException to the caller.
                        result = int.Parse(feature.FeatureValue.ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get the Satisfy Progress
        /// </summary>
        /// <param name="side">EarSide</param>      
        /// <returns>If enabled returns the Satisfy Progress</returns>
        public int GetSatisfyProgress(EarSide side)
        {
            // Returns 0 when there is no progress feature value, and IsSatisfyComplete treats that
            // as not complete.
            int result = 0;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null && product.HasFeature("Satisfy.Progress"))
                {
                    // Get the value
                    var feature = product.Features.FirstOrDefault(f => f.FeatureID == "Satisfy.Progress");
                    if (feature != null && feature.FeatureValue != null)
                    {
                        result = int.Parse(feature.FeatureValue.ToString());
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Get the current Satisfy per day setting for given Side
        /// </summary>
        public short GetSatisfyPerDayHours(EarSide side)
        {
            // Reads SatisfyPerDay straight from the product interface; 8 is returned only when
            // there is no monaural product.
            short result = DEFAULT_PERDAY_HOURS;
            if (side.IsMonaural())
            {
                var product = Session?.GetActiveProduct(side);
                if (product != null)
                {
                    result = product.SatisfyPerDay;
                }
            }

            return result;
        }

        /// <summary>
        /// Check if the satisfy can be enabled for the  Compression-Mode selected for any program on the given side product.
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <returns></returns>
        public bool CompressionModeValueSupportsSatisfy(EarSide side)
        {
            // Starts true, so a side without a product is reported as supporting Satisfy.
            var result = true;

            var product = Session?.GetActiveProduct(side);
            if (product != null)
            {
                //Check if compression mode supports satisfy on any programs of the product
                foreach (var p in product.AllPrograms)
                {
                    // Programs whose compression mode value is missing or not an IFeatureValue are
                    // passed over and do not block Satisfy.
                    var cm = FeaturesHandler.GetProgramFeatureValue(side, p.ProgramIndex, "JALLERIX.CompressionMode") as IFeatureValue;
                    // The first program with a value other than "WDRC" makes the result false, and
                    // the loop stops after logging it.
                    if (cm != null && cm.FeatureValueId != "WDRC")
                    {
                        result = false;
                        CyveZoLogger.Instance.Log("Satisfy:: Program " + p.DisplayName + " compression mode not set to WDRC", Category.Info);
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Check if the satisfy is enabled on DeviceInfoSpace(Infospace) for the given side product.
        /// </summary>
        /// <param name="side">EarSide</param>
        /// <returns></returns>
        public bool? GetDeviceInfoSpaceSatisfyEnabled(EarSide side)
        {
            // Returns null when the info space holds no storage for the side.
            var storage = DeviceInfoSpace.GetInfoSpaceDataStorage(side);
            return storage?.SatisfyEnabled;
        }
        
        /// <summary>
        /// Disable the Satisfy settings on the given active product.
        /// </summary>
        /// <param name="product">Active product</param>
        private async Task ResetGains(IActiveProduct product, SatisfyCurves endSatisfyOption)
        {
            // Programs are processed one after another, and only those whose SatisfyCurrentGains
            // hold at least one curve are touched.
            if (product != null)
            {
                //Store new gains to program gains.
                //This calls set gains as well.
                await product.AllPrograms.ForEachSequentialAsync(async p =>
                {
                    if (p.SatisfyCurrentGains != null && p.SatisfyCurrentGains.Count > 0)
                    {
                        if (p.FirstFitGainOffsets != null && product.FittingRule.UseFirstFitOffsets)
                        {
                            // Devie the gains with the "difference" at 65 and 80 if it exists
                            p.SatisfyCurrentGains = p.SatisfyCurrentGains.SubtractCollection(p.FirstFitGainOffsets);
                        }

                        // Start puts back the initial start gains and Current keeps the current
                        // gains. EndNone and any other option leave p.Gains as they are, but they
                        // are still written out below.
                        switch (endSatisfyOption)
                        {
                            case SatisfyCurves.Start:
                                p.Gains = p.SatisfyInitialStartGains.Clone() as CurveCollection;
                                break;
                            case SatisfyCurves.Current:
                                p.Gains = p.SatisfyCurrentGains.Clone() as CurveCollection;
                                break;
                            default:
                                //For other SatisfyCurves options we currently don't update the gains.
                                break;
                        }
                        // SetGains always gets EndNone and the program's own index here, so the
                        // device receives the final gains for every touched program.
                        await GainHandler.SetGains(product.EarSide, p.Gains, p.ProgramIndex, SatisfyCurves.EndNone, true);
                    }
                });
            }
        }

        /// <summary>
        /// Reset the satisfy progress.
        /// </summary>
        /// <param name="side">Ear side.</param>
        private async Task ResetSatisfyProgressAsync(EarSide side)
        {
            // Set the new value
            if (side.IsMonaural())
            {
                // Does nothing when there is no product; otherwise commits progress 0 without
                // preview.
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    // Set the feature
                    await CommitSatisfyProgressAsync(side, 0).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sync the satisfy with instrument.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <returns></returns>
        private async Task<bool> IsSatisfySynched(EarSide side)
        {
            // Reads the current program's Satisfy features and returns the "Satisfy.SyncEnabled"
            // value. It returns false when the feature is absent or its value is not a bool.
            var features = await FeaturesHandler.GetCurrentProgramFeatures(side, UICategories.Satisfy, true);
            if (features != null)
            {
                var feature = features.FirstOrDefault(f => f.FeatureID == "Satisfy.SyncEnabled");
                if (feature != null && feature.FeatureValue is bool)
                    return (bool)feature.FeatureValue;
            }
            return false;
        }

        /// <summary>
        /// Check if command id exists on the instrument.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="commandId">Command id.</param>
        /// <returns></returns>
        private bool CheckCommandExistsOnDevice(EarSide side, string commandId)
        {
            // Looks only at the side's main program and returns false when the device service or
            // that program is missing.
            var dev = DeviceManager.Get<IDevicePrograms>();
            if (dev != null)
            {
                var prog = dev.GetMainProgram(side);
                if (prog != null)
                    return prog.CommandExist(commandId);
            }
            return false;
        }

        /// <summary>
        /// Execute a command for side and command id on the instrument.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="commandId">Command id.</param>

        private async Task ExecuteCommandOnInstrumentAsync(EarSide side, string commandId)
        {
            // Silently does nothing when the device service or the side's main program is missing.
            var dev = DeviceManager.Get<IDevicePrograms>();
            if (dev != null)
            {
                var prog = dev.GetMainProgram(side);
                if (prog != null)
                    await prog.ExecuteCommandAsync(commandId);
            }
        }

        /// <summary>
        /// Commit the satisfy progress by sending commands to instrument.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="reloadDataLogging">Reload data logging.</param>
        /// <param name="commitDataLogging">Commit data logging.</param>
        public Task CommitProgressOnInstrumentAsync(EarSide side, bool reloadDataLogging, bool commitDataLogging)
        {
            // Without an IDeviceSession this returns a completed task, so awaiting callers never
            // receive null.
            var deviceSessionHandler = DeviceManager.Get<IDeviceSession>();
            return deviceSessionHandler?.RunSatisfyProgressCommand(side, reloadDataLogging, commitDataLogging) ?? Task.CompletedTask;
        }

        /// <summary>
        /// Check if the given curve collections are same or not.
        /// </summary>
        /// <returns></returns>
        private bool AreCurvesSame(CurveCollection curves1, CurveCollection curves2)
        {
            // Compares only the Soft, Medium and Loud curves. A missing curve at any of those
            // levels makes the sets unequal, and curves at other input levels are ignored.
            if (curves1 == null || curves2 == null)
                return false;
            return (AreCurvesSame(curves1.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve, curves2.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve) &&
                    AreCurvesSame(curves1.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve, curves2.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve) &&
                    AreCurvesSame(curves1.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve, curves2.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve));
        }

        /// <summary>
        /// Check if the given curves are the same and return as a bool.
        /// </summary>
        /// <returns></returns>
        private bool AreCurvesSame(DomainCurve curve1, DomainCurve curve2)
        {
            // Two curves are equal only when both exist, both have points, they have the same
            // point count, and every point of the first has an equal intensity at the same
            // frequency in the second.
            if (curve1 == null || curve2 == null)
                return false;
            if (curve1.CurvePoints == null || curve2.CurvePoints == null)
                return false;

            if (curve1.CurvePoints.Count != curve2.CurvePoints.Count)
                return false;

            foreach (IPoint p1 in curve1.CurvePoints)
            {
                // Points are matched by frequency, not by position, so two curves holding the same
                // points in a different order compare as equal.
                IPoint p2 = GetPointByFrequency(curve2, p1.Frequency);
                if (p1.Intensity != p2.Intensity)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Get the point of the curve at the given frequency.
        /// </summary>
        /// <param name="curve">Curve to search.</param>
        /// <param name="frequency">Frequency of the point.</param>
        private IPoint GetPointByFrequency(DomainCurve curve, int frequency)
        {
            // Returns the first point at the exact frequency, or null when none matches or the
            // curve is null.
            IPoint result = null;
            if (curve != null)
            {
                foreach (IPoint p in curve.CurvePoints)
                {
                    if (p.Frequency == frequency)
                    {
                        result = p;
                        break;
                    }
                }
            }
            return result;
        }

        public async Task<CommunicationStatusMessage> SatisfyCompletionCheck(EarSide side)
        {
            // NoResponse is returned on success as well; only an exception that escapes the checks
            // changes it to Error.
            CommunicationStatusMessage retVal = CommunicationStatusMessage.NoResponse;
            try
            {
                // The completed side is cleared on every call, so it reflects only the sides found
                // complete by this check.
                SatisfyCompletedSide = 0;
                //Check right side if right side is one of the parameters
                if (side.ContainsSide(EarSide.Right))
                {
                    await DoSatisfyCompletionCheck(EarSide.Right);
                }
                //Check left side if left side is one of the parameters
                if (side.ContainsSide(EarSide.Left))
                {
                    await DoSatisfyCompletionCheck(EarSide.Left);
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
                retVal = CommunicationStatusMessage.Error;
            }
            // Errors inside DoSatisfyCompletionCheck are logged there and do not reach this catch.
            return retVal;
        }
        /// <summary>
        /// Does the completions check for satisfy on a particular side.
        /// </summary>
        private async Task DoSatisfyCompletionCheck(EarSide side)
        {
            try
            {
                // Both and None are refused by throwing inside this try, so the exception is only
                // logged.
                if (side == EarSide.Both || side == EarSide.None)
                    throw new Exception("Only single Side is allowed");
                if (IsSatisfyComplete(side))
                {

                    // A completed side is disabled with EndNone, which writes back the gains the
                    // program already holds. The first completed side is then stored, and a second
                    // makes Both: Right alone gives Right, Right then Left gives Both.
                    await DisableSatisfyAsync(side, SatisfyCurves.EndNone);
                    //Set the combined value
                    SatisfyCompletedSide = (SatisfyCompletedSide == EarSide.None ? side : EarSide.Both);
                    EventHandler.RaiseSatisfyProgressCompleted(this, new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
                }

            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }
        /// <summary>
        /// Sets the progress property for a side to be input to ADL. This does not commit the progress to ADL
        /// </summary>
        /// <param name="side">Ear Side</param>
        /// <param name="nProgress">Progress include 0-100</param>
        public void SetADLProgressProperties(EarSide side, int nProgress)
        {
            try
            {
                // The exception for Both or None is caught just below and logged, so callers see
                // no exception.
                if ((side == EarSide.Both || side == EarSide.None))
                    throw new Exception("Only single Side is allowed with SetADLProgressProperties");
                // A connected side is skipped without any message, since its progress goes to the
                // instrument through CommitProgressOnInstrumentAsync instead.
                if (!DeviceConnect.ConnectedSide.ContainsSide(side))
                {
                    // The feature takes two equal fractions rather than a percentage: progress 40
                    // is written as {0.4, 0.4}.
                    double[]  progress = new double[2] { nProgress / 100.0, nProgress / 100.0 };
                    FeaturesHandler.SetInstrumentFeature(side, "DataLogging.SatisfyProgressPercentage", progress);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Get a feature value for side and feature id on the instrument.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="featureId">Feature id.</param>
        private object GetInstrumentFeature(EarSide side, string featureId)
        {
            // Reads a property of the side's main program and returns its value.
            IDevicePrograms devPrograms = DeviceManager.Get<IDevicePrograms>();
            IProgramWrapper wrapper = devPrograms.GetMainProgram(side);
            if (wrapper != null && wrapper.PropertyExist(featureId))
                return wrapper.GetProperty(featureId).Get();
            // A missing property is logged as an exception but not thrown, and null is returned; a
            // caller casting to bool? then sees false.
            CyveZoLogger.Instance.LogException(new Exception("Can't retireve instrument value for property: " + featureId));
            return null;
        }

        /// <summary>
        /// Synchronize the satisfy progress by comparing the value on instrument with device and then using ratatosk API to commit to the device.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="satisfyUseSessionSide">Satisfy use session side.</param>
        /// <param name="lastSavedProgress">Last saved progress.</param>
        private async Task SynchronizeSatisfyProgressAsync(EarSide side, EarSide satisfyUseSessionSide, int lastSavedProgress = -1)
        {
            // Brings the session's progress into line with the instrument's. Every exception,
            // including a failed cast of the instrument value, is logged rather than passed on.
            try
            {
                CyveZoLogger.Instance.Log("Satisfy:: SynchronizeSatisfyProgress, side is "+ side.ToString(), Category.Info);

                // Only a single side can be synchronized; anything else is logged and returned
                // early.
                if (!side.IsMonaural())
                {
                    CyveZoLogger.Instance.LogException(new Exception("Invalid EarSide value"));
                    return;
                }
                //Check if there is connected Device
                //If not abort, we can't get instrument data.
                if (!DeviceConnect.ConnectedSide.ContainsSide(side))
                {
                    // Without a connection there is nothing to compare against, so the stored
                    // progress is left as it is.
                    CyveZoLogger.Instance.Log("Satisfy:: No connected Device", Category.Error);
                    return;
                }

                //Get stuff from the instrument.
                bool satisfyEnabledOnInstrument = (bool?)GetInstrumentFeature(side, "Satisfy.Enabled") ?? false;
                //Reloads progress on everything on the instrument: Data-Logging, satisfy_enabled and Satisfy_progress  
                
                var deviceSessionHandler = DeviceManager.Get<IDeviceSession>();
                // The enabled flag is read before this reload command; the progress values below
                // are read after it.
                if (deviceSessionHandler != null)
                    await deviceSessionHandler.RunSatisfyReloadCommandAsync(side).ConfigureAwait(false);

                //Get the progress from Device
                var savedProgress = GetSatisfyProgress(side);
                CyveZoLogger.Instance.Log("Satisfy:: Progress from domain: " + savedProgress, Category.Debug);
                //Get the progress from instrument
                var progress = (int)FeaturesHandler.GetRatatoskInstrumentFeature(side, "Satisfy.Progress");
                CyveZoLogger.Instance.Log("Satisfy:: Progress from instrument: " + progress, Category.Debug);

                // Both progress values are in hand: savedProgress comes from the domain feature,
                // and progress from the Ratatosk instrument feature.
                if (satisfyEnabledOnInstrument)
                {
                    //case where we are going into satisfy from Database. We have saved the last progress to db, and want to set that.
                    if (lastSavedProgress != -1)
                    {
                        // A last-saved progress other than -1 wins over both the domain and the
                        // instrument values.
                        await CommitSatisfyProgressAsync(side, lastSavedProgress).ConfigureAwait(false);
                    }
                    //if saved progress is not the same as instrument, we need to save the instrument value in ADL before continuing.
                    else if (savedProgress != progress)
                    {
                        // The domain value is kept only when the session side includes this side
                        // and the detected serial differs from the fitted one. For example, with
                        // saved 30 and instrument 55, a different serial gives 30 and the same
                        // serial gives 55.
                        int valueToUse = (satisfyUseSessionSide.ContainsSide(side) && SessionSerialDifferentFromDetected(side)) ? savedProgress : progress;
                        await CommitSatisfyProgressAsync(side, valueToUse).ConfigureAwait(false);
                    }
                }
                else
                {
                    if (satisfyUseSessionSide.ContainsSide(side))
                    {
                        if ((savedProgress != progress) & satisfyEnabledOnInstrument && IsSatisfyEnabled(side))
                        {
                            //we are converting from non-data logging to data logging where we should use satisfy progress from db.
                            //will be overridden if we are using session details.
                            await CommitSatisfyProgressAsync(side, savedProgress).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // When the instrument has Satisfy off and the session side does not
                        // include this side, progress is committed as 0.
                        CyveZoLogger.Instance.Log("Satisfy:: Satisfy is not enabled on instrument. Setting progress to 0", Category.Debug);
                        await CommitSatisfyProgressAsync(side, 0).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Check if session serial is different from detected.
        /// </summary>
        /// <param name="side">Ear side.</param>
        private bool SessionSerialDifferentFromDetected(EarSide side)
        {
            // Only Right and Left have detected device information; any other side leaves
            // detectedDevice null and returns false.
            IDeviceInformation detectedDevice = null;
            switch (side)
            {
                case EarSide.Right:
                    detectedDevice = DeviceDetect.RightDeviceInformation;
                    break;
                case EarSide.Left:
                    detectedDevice = DeviceDetect.LeftDeviceInformation;
                    break;
            }

            // An empty or missing detected serial counts as "not different", so no detected device
            // never forces the session's saved progress.
            if (!string.IsNullOrEmpty(detectedDevice?.SerialNumber))
                return detectedDevice?.SerialNumber != HostHandler.GetFittedSerialNumber(side);

            return false;
        }

        /// <summary>
        /// Set duration period for given side.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="value">Satisfy duration.</param>
        public void SetSatisfyDurationPeriod(EarSide side, short value)
        {
            // Changes only the product property; the "Satisfy.Duration" feature keeps its value.
            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    product.SatisfyDurationPeriod = value;
                }
            }
        }

        /// <summary>
        /// Get the current Satisfy Duration setting for Monaural side
        /// </summary>
        public short GetSatisfyDurationPeriod(EarSide side)
        {
            // Returns 0, not the default 28, when the side is not monaural or has no product.
            short result = 0;

            if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;
                if (product != null)
                {
                    result = product.SatisfyDurationPeriod;
                }
            }

            return result;
        }

        /// <summary>
        /// If Satisfy is Enabled for the given Product
        /// </summary>
        /// <param name="ap"> Product</param>
        /// <returns></returns>
        private bool IsSatisfyEnabled(ActiveProduct ap)
        {
            // False when the feature is missing. When the feature's value is not a bool, the flag
            // also stays false.
            bool isEnabled = false;
            if (IsSatisfyAvailable(ap))
            {
                var feature = ap.Features.FirstOrDefault(f => f.FeatureID == "Satisfy.Enabled");
                if (feature.FeatureValue is bool)
                    isEnabled = (bool)feature.FeatureValue;
            }

            return isEnabled;
        }

        /// <summary>
        /// If Satisfy is Avaialble for the given Product
        /// </summary>
        /// <param name="ap"> Product</param>
        /// <returns></returns>
        private bool IsSatisfyAvailable(ActiveProduct ap)
        {
            // Availability means only that the product exposes the "Satisfy.Enabled" feature;
            // whether it is on is checked separately.
            return ap != null && ap.HasFeature("Satisfy.Enabled");
        }

        /// <summary>
        /// Refreshes all the gains on program for satisfy.
        /// </summary>
        /// <param name="side">Ear side.</param>
        /// <param name="online">If online.</param>
        /// <param name="satisfyUseSessionSide">Satisfy session side.</param>
        /// <param name="satisfyUseLastSavedProgress">If use last saved progress</param>
        public async Task RefreshGainsAsync(EarSide side, bool online = false, EarSide satisfyUseSessionSide = EarSide.None, bool satisfyUseLastSavedProgress = false)
        {
            // None returns at once, Both runs Right then Left, and a monaural side with Satisfy on
            // pushes its start gains and commits its progress.
            if (side == EarSide.None)
            {
                return;
            }
            if (side == EarSide.Both)
            {
                await RefreshGainsAsync(EarSide.Right, online, satisfyUseSessionSide, satisfyUseLastSavedProgress).ConfigureAwait(true);
                await RefreshGainsAsync(EarSide.Left, online, satisfyUseSessionSide, satisfyUseLastSavedProgress).ConfigureAwait(true);
            }
            else if (side.IsMonaural())
            {
                ActiveProduct product = Session?.GetActiveProduct(side) as ActiveProduct;

                // Sides without a product or with Satisfy off are left untouched, even when
                // online.
                if (product != null && IsSatisfyEnabled(product))
                {
                    // Satisfy must be running.
                    if (online)
                    {
                        // -1 tells SynchronizeSatisfyProgressAsync that there is no saved
                        // progress. With satisfyUseLastSavedProgress, Left reads the left value
                        // and every other side reads the right value.
                        int lastSavedProgress = -1;
                        if (satisfyUseLastSavedProgress && side == EarSide.Left)
                        {
                            lastSavedProgress = SessionProperties.SavedLeftSatisfyProgress;
                        }
                        else if (satisfyUseLastSavedProgress)
                        {
                            lastSavedProgress = SessionProperties.SavedRightSatisfyProgress;
                        }
                        // This will force ADL to become colored again if there was a BLE disconnect. It will colored even when instrument was not color
                        await SynchronizeSatisfyProgressAsync(side, satisfyUseSessionSide, lastSavedProgress).ConfigureAwait(false);
                    }

                    foreach (IProgram p in product.AllPrograms)
                    {
                        // Update gain
                        if (p.SatisfyStartGains != null && p.SatisfyStartGains.Any())
                        {
                            // Only programs with at least one start gain curve are written, using
                            // the Start curve type.
                            await GainHandler.SetGains(side, p.SatisfyStartGains, p.ProgramIndex, SatisfyCurves.Start, true).ConfigureAwait(false);
                        }
                    }
                    // Committing the side's current progress ends in RefreshAllCurrentGains, so
                    // the current curves match the start gains just written.
                    await CommitSatisfyProgressAsync(side, GetSatisfyProgress(side)).ConfigureAwait(true);
                }
            }
        }
        public void InitializeSatisfySimulation()
        {
            // Takes each side's current program gains as the baseline for later simulated
            // percentages; this must run before SimulateSatisfyChangeByPercentage, which otherwise
            // finds null snapshots and does nothing.
            _LeftSideOriginalGains = GainHandler.GetGainsFromProgram(EarSide.Left, FittingAPIBase.CurrentLeftProgramIndex, SatisfyCurves.EndNone);
            _RightSideOriginalGains = GainHandler.GetGainsFromProgram(EarSide.Right, FittingAPIBase.CurrentRightProgramIndex, SatisfyCurves.EndNone);
        }
        public async Task SimulateSatisfyChangeByPercentage(EarSide side, int percentage)
        {
            // Each call starts from a Clone of the snapshot, so percentages are applied to the
            // baseline instead of compounding. Two calls with 80 both give 80% of the original,
            // not 64%.
            if (side.ContainsSide(EarSide.Left) && _LeftSideOriginalGains != null)
            {
                CurveCollection curves = (CurveCollection)_LeftSideOriginalGains.Clone();
                await SetSimulatedGainsForSide(EarSide.Left, curves, percentage);
            }
            if (side.ContainsSide(EarSide.Right) && _RightSideOriginalGains != null)
            {
                CurveCollection curves = (CurveCollection)_RightSideOriginalGains.Clone();
                await SetSimulatedGainsForSide(EarSide.Right, curves, percentage);
            }
            await SessionProperties.SynchronizeWithDevice();
        }
        private async Task SetSimulatedGainsForSide(EarSide side, CurveCollection gains, int percentage)
        {
            if (gains != null)
            {
                // The percentage becomes a multiplier such as 80 → 0.8, which
                // ApplyMultiplierChangeToCurves turns into a 20% reduction of each point's
                // intensity.
                double multiplier = (percentage / 100.0);

                ApplyMultiplierChangeToCurves(gains, multiplier);
                // The scaled curves go to the current program of the side, and the device is
                // synchronized right away.
                await GainHandler.SetCurrentProgramGain(side, gains, SatisfyCurves.EndNone);
                await SessionProperties.SynchronizeWithDevice();
            }
        }
        public async Task EndSatisfySimulation()
        {
            // Each side whose snapshot exists gets its baseline gains back, and its snapshot is
            // then set to null, so a later simulation needs InitializeSatisfySimulation again.
            if (_LeftSideOriginalGains != null)
            {
                await GainHandler.SetCurrentProgramGain(EarSide.Left, _LeftSideOriginalGains, SatisfyCurves.EndNone);
                _LeftSideOriginalGains = null;
            }
            if (_RightSideOriginalGains != null)
            {
                await GainHandler.SetCurrentProgramGain(EarSide.Right, _RightSideOriginalGains, SatisfyCurves.EndNone);
                _RightSideOriginalGains = null;
            }
            await SessionProperties.SynchronizeWithDevice();
        }
        public EarSide GetSatisfyEnabledSide()
        {
            // Starts at None and becomes Left when Left has Satisfy on; Left is checked before
            // Right.
            EarSide enabledSide = EarSide.None;
            if (IsSatisfyEnabled(EarSide.Left))
            {
                enabledSide = EarSide.Left;
            }
            if (IsSatisfyEnabled(EarSide.Right))
            {
                enabledSide.Include(EarSide.Right);
            }
            return enabledSide;
        }
        public void ApplyMultiplierChangeToCurves(CurveCollection curves, double multiplier)
        {
            //Allows negative amounts
            bool increase = true;
            // A multiplier up to 1.0 turns into a reduction fraction (0.8 → 0.2); above 1.0 it
            // turns into an increase fraction (1.5 → 0.5).
            if (multiplier <= 1.0)
            {
                multiplier = 1.0 - multiplier;
                increase = false;
            }
            else
            {
                multiplier--;
                increase = true;
            }
            foreach (IDomainCurve curve in curves)
            {
                foreach (IPoint p in curve.CurvePoints)
                {
                    // The change uses the absolute value of the intensity, so a reduction of 0.2
                    // turns 20 into 16 but turns -20 into -24. An increase of 0.5 turns 20 into
                    // 30.
                    double change = Math.Abs(multiplier * p.Intensity);
                    if (increase)
                    {
                        p.Intensity += change;
                    }
                    else
                    {
                        p.Intensity -= change;
                    }
                }
            }
        }
        #endregion

        
    }
}
