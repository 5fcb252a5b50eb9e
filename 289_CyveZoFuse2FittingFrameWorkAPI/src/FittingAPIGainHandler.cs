using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    #region class FittingAPIGainHandler

    /// <summary>
    /// Provides gain related tasks for the fitting session
    /// </summary>
    /// <seealso cref="CyveZo.Fuse2.FittingFrameWorkAPI.FittingAPIBase" />
    /// <seealso cref="CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPIGainHandler" />
    internal class FittingAPIGainHandler : FittingAPIBase, IFittingAPIGainHandler
    {
        /// <summary>
        /// The minimum difference between the gain at 250, 500, and 1000 and the
        /// gains at all of the other centre frequecies for Powerbands 50-80
        /// The UI sets input levels 65 and 50 to this value (+ the default fitting rule gain) when 
        /// 50 80 curves are identified as "flat"
        /// </summary>
        private const double POWERBAND_506580_INPUTLEVELS_GAIN_DIFF = 10;

        /// <summary>
        /// The minimum difference between the gain at 250, 500, and 1000 and the
        /// gains at all of the other centre frequecies for Powerbands 50-90
        /// The UI sets input levels 65 and 50 to this value (+ the default fitting rule gain) when 
        /// 50 90 curves are identified as "flat"
        /// </summary>
        private const double POWERBAND_507090_INPUTLEVELS_GAIN_DIFF = 15;

        /// <summary>
        /// UndoRedo service
        /// </summary>
        private readonly IUndoRedoService _UndoRedoService;

        /// <summary>
        /// Gets or sets the speech conversion offsets.
        /// </summary>
        /// <value>
        /// The speech conversion offsets.
        /// </value>
        private CurveCollection SpeechConversionOffsets { get; set; }

        /// <summary>
        /// The device session instance
        /// </summary>
        private IDeviceSession DeviceSession { get; set; }

        /// <summary>
        /// Gets or sets the device programs.
        /// </summary>
        /// <value>
        /// The device programs.
        /// </value>
        private IDevicePrograms DevicePrograms { get; set; }

        /// <summary>
        /// Gets or sets the device gains.
        /// </summary>
        /// <value>
        /// The device gains.
        /// </value>
        private IDeviceGains DeviceGains { get; set; }

        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Gets the session properties.
        /// </summary>
        /// <value>
        /// The session properties.
        /// </value>
        private FittingAPISessionPropertiesHandler SessionProperties => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;

        /// <summary>
        /// Gets the programs handler.
        /// </summary>
        /// <value>
        /// The programs handler.
        /// </value>
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;

        /// <summary>
        ///     Gets the features handler.
        /// </summary>
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;

        /// <summary>
        /// Gets the satisfy handler.
        /// </summary>
        /// <value>
        /// The satisfy handler.
        /// </value>
        private FittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy as FittingAPISatisfyHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingAPIGainHandler"/> class.
        /// </summary>
        /// <param name="fittingFrameworkAPI">The fitting frame work a p i.</param>
        internal FittingAPIGainHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            // Device services are fetched once at construction; later changes to DeviceManager do
            // not reach them.
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceGains = DeviceManager.Get<IDeviceGains>();
            _PreferenceService = preferenceService;
            // Can be null, so every use goes through the null-conditional operator.
            _UndoRedoService = FittingFramework?.UndoRedoService;
        }

        /// <summary>
        /// Gets the current program gains.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="eCurves">The e curves.</param>
        /// <returns>The gains of the instrument</returns>
        public CurveCollection GetCurrentProgramResponses(EarSide side, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            CurveCollection crvReturn = null;

            if (side.IsMonaural())
            {
                IActiveProduct ap = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;

                if (ap != null)
                {
                    // Matched by ProgramIndex, not list position.
                    var index = GetCurrentProgramIndex(side);
                    var program = ap.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == index);
                    if (program != null)
                    {
                        // A clone is returned, so callers cannot change the program's responses
                        // through it.
                        crvReturn = Utils.Clone(program.Responses) as CurveCollection;
                    }
                }
            }

            return crvReturn;
        }

        /// <summary>
        /// Sets the current program gain.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newGains">The new gains.</param>
        /// <param name="eCurves">The curve type to set</param>
        /// <returns>awaitable task</returns>
        public async Task SetCurrentProgramGain(EarSide side, CurveCollection newGains, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (side.IsMonaural() && newGains != null)
            {
                await SetGains(side, newGains, GetCurrentProgramIndex(side), eCurves);
            }
        }

        /// <summary>
        /// Gets the current compression mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>
        /// The curve compression mode that is currently set.
        /// </returns>
        public CurveCompressionMode GetCurrentProgramCompressionMode(EarSide side)
        {
            if (side.IsMonaural())
            {
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    var index = GetCurrentProgramIndex(side);
                    Program program = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == index) as Program;
                    if (program != null)
                    {
                        return program.CurrentCompressionMode;
                    }
                }
            }

            // WDRC is returned when the side, product or program cannot be found.
            return CurveCompressionMode.WDRC;
        }

        public CurveCompressionMode GetInitialFitCompressionMode(EarSide side)
        {
            CurveCompressionMode mode = CurveCompressionMode.WDRC;   // default that most users had before compression mode existed
            var supportsMultipleCompressionModesInCurrentConfiguration = (side == EarSide.Left
                    ? Session?.LeftActiveProduct?.SupportsMultipleCompressionModesInCurrentConfiguration
                    : Session?.RightActiveProduct?.SupportsMultipleCompressionModesInCurrentConfiguration) ??
                false;
            if (supportsMultipleCompressionModesInCurrentConfiguration)
            {
                Feature feature                  = FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.CompressionMode") as Feature;
                if (feature != null)
                {
                    // A feature value counts as available only if it is among the feature's
                    // values.
                    bool isCompressionModeLinearAvailable      = feature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == "Linear")     != null;
                    bool isCompressionModeSemiLinarAvailable   = feature.FeatureValues.FirstOrDefault(x => x.FeatureValueId == "SemiLinear") != null;

                    ExperienceLevels experienceLevels = Session.Patient.ExperienceLevel;
                    // Only wearers with earlier aid experience get Linear (or SemiLinear if Linear
                    // is missing). Everyone else, and products with a single mode, keep WDRC.
                    if (experienceLevels == ExperienceLevels.ExperienceLinear)
                    {
                        if (isCompressionModeLinearAvailable)
                        {
                            mode = CurveCompressionMode.Linear;
                        }
                        else if (isCompressionModeSemiLinarAvailable)
                        {
                            mode = CurveCompressionMode.SemiLinear;
                        }
                    }
                }
            }
            return mode;
        }
        /// <summary>
        /// Sets the compression mode
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="compressionMode">The compression mode.</param>
        public async Task SetCurrentProgramCompressionMode(EarSide side, CurveCompressionMode compressionMode, bool bInitialFit=false)
        {
            try
            {
                // Undo is suspended so that the SetGains calls inside a mode change record no undo
                // steps; Resume in finally runs even on exceptions.
                _UndoRedoService?.Suspend(true);

                if (side.IsMonaural())
                {
                    ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;

                    if (ap != null)
                    {
                        var index = GetCurrentProgramIndex(side);
                        Program program = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == index) as Program;
                        if (program != null)
                        {
                            // On initial fit the call goes through even when the mode looks
                            // unchanged. SetProgramCompressionMode still does nothing if the mode
                            // is equal.
                            if (bInitialFit || program.CurrentCompressionMode != compressionMode)
                            {
                                await SetProgramCompressionMode(side, index, compressionMode);
                            }
                        }
                    }
                }
            }
            finally
            {
                _UndoRedoService?.Resume();
            }
        }

        /// <summary>
        /// Sets the program compression mode.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Program Index.</param>
        /// <param name="compressionMode">The compression mode.</param>
        public async Task SetProgramCompressionMode(EarSide side, int programIndex, CurveCompressionMode compressionMode)
        {
            ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                Program currentProgram = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == programIndex) as Program;
                if (currentProgram != null)
                {
                    CurveCompressionMode previousComrpessionMode = currentProgram.CurrentCompressionMode;
                    if (previousComrpessionMode != compressionMode)
                    {
                        CurveCompressionMode newCompressionMode = compressionMode;

                        // Gains must be converted while CurrentCompressionMode still holds the
                        // previous mode; the mode is changed only on the next step.
                        CurveCollection gains = ChangeGainCompression(previousComrpessionMode, newCompressionMode, currentProgram);

                        currentProgram.CurrentCompressionMode = compressionMode;

                        // Set up initial gain and featurevalue here
                        currentProgram.SetupInitialGain(false);
                        await SetPeakClippingFeature(currentProgram);
                        await SetAGCIFeatureValue(currentProgram);

                        await SetGains(side, gains, programIndex);
                        currentProgram.InitializeDisplayTargets(true);

                        // The event is raised only for the program that is on view, as programs
                        // can be changed that are not.
                        if (programIndex == GetCurrentProgramIndex(side))
                        {
                            EventHandler?.RaiseCurrentCompressionModeChanged(this, new EventArgs<EarSide>(side));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the compression mode for all programs.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="compressionMode">The compression mode.</param>
        public async Task SetCompressionModeForAllPrograms(EarSide side, CurveCompressionMode compressionMode)
        {

            var program = ProgramsHandler?.GetCurrentUIProgram(side);
            if (program == null)
                return;

            List<IUIProgramSlot> programSlots = await ProgramsHandler.GetProgramSlots(side);
            // the programs are changed one after another
            await programSlots.ForEachSequentialAsync(async ps => await SetProgramCompressionMode(side, ps.ProgramIndex, compressionMode));
        }

        /// <summary>
        /// Changes the gain compression.
        /// It can be converted between the following types
        /// 1. WDRC -> Linear
        /// 2. WDRC -> SemiLinear
        /// 3. SemiLinear -> Linear
        /// 4. SemiLinear -> WDRC
        /// 5. Linear -> WDRC
        /// 6. Linear -> SemiLinear
        /// it works converting the previous gains to the new gains
        /// </summary>
        /// <param name="previousMode">The previous mode.</param>
        /// <param name="newMode">The new mode.</param>
        /// <param name="currentProgram">The gains.</param>
        /// <returns>return new gains after conversion</returns>
        private CurveCollection ChangeGainCompression(CurveCompressionMode previousMode, CurveCompressionMode newMode, Program currentProgram)
        {
            // Works on clones, so the program's gains change only when the caller passes the
            // result to SetGains.
            CurveCollection gains = Utils.Clone(currentProgram.Gains) as CurveCollection;

            CurveCollection compressionCurveStorage = Utils.Clone(currentProgram.CompressionCurveStorage) as CurveCollection;

            if (previousMode != newMode)
            {
                // Any change into Linear copies the mid curve to soft and loud. Only WDRC gains
                // are saved first; from SemiLinear, the stored copy is the one that
                // ConvertWDRCToSemiLinear saved earlier.
                if (newMode == CurveCompressionMode.Linear)
                {
                    if (previousMode == CurveCompressionMode.WDRC)
                    {
                        // Save the WDRC gains before the curves are made linear
                        currentProgram.CompressionCurveStorage = Utils.Clone(currentProgram.Gains) as CurveCollection;
                    }

                    // All Curves are copied from Mid
                    gains.CopyCurvesFromMidToLowAndHigh();
                }
                else if (previousMode == CurveCompressionMode.WDRC)
                {
                    // WDRC to Semilinear
                    gains = ConvertWDRCToSemiLinear(gains, currentProgram);
                }
                else if (previousMode == CurveCompressionMode.SemiLinear)
                {
                    // Semilinear to WDRC
                    gains = ConvertSemiLinearToWDRC(gains, currentProgram);
                }
                // Linear to WDRC or SemiLinear.
                else
                {
                    // Convert to WDRC then to the newMode.
                    gains = ConvertLinearToWDRC(gains, currentProgram);

                    // Convert to SemiLinear
                    if (newMode == CurveCompressionMode.SemiLinear)
                    {
                        gains = ConvertWDRCToSemiLinear(gains, currentProgram);
                    }
                }

            }
            return gains;
        }

        /// <summary>
        /// Converts the wdrc to semi linear.
        /// In semi-linear
        /// 50-target = 50-WDRC - SoftTarget-Coefficient * (50-WDRC - 65-WDRC);
        /// 65-target = 65-WDRC;
        /// 80-target = 80-WDRC + LoudTarget-Coefficient * (65-WDRC - 80-WDRC);
        /// </summary>
        /// <param name="wdrcValue">The WDRC value.</param>
        /// <param name="currentProgram">The current program</param>
        /// <returns>The gains of the instrument in semi linear</returns>
        private CurveCollection ConvertWDRCToSemiLinear(CurveCollection wdrcValue, Program currentProgram)
        {
            if (wdrcValue != null)
            {
                // The WDRC gains are stored before conversion so that the stored copy still holds
                // the unconverted curves.
                currentProgram.CompressionCurveStorage = Utils.Clone(wdrcValue) as CurveCollection;

                RulePrefValue fitRule = Session.FittingRuleManager.GetFittingRuleInfo(currentProgram.Side);

                CurveCollection curveCollection = Utils.Clone(wdrcValue) as CurveCollection;
                CurveCollection semiLinearCollection = new CurveCollection();
                // 50-target = 50-WDRC - SoftTarget-Coefficient * (50-WDRC - 65-WDRC);
                DomainCurve il50Curve = curveCollection.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;

                // 65-target = 65-WDRC;
                DomainCurve il65Curve = curveCollection.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

                // 80-target = 80-WDRC + LoudTarget-Coefficient * (65-WDRC - 80-WDRC);
                DomainCurve il80Curve = curveCollection.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                // Assumes the 50, 65 and 80 curves all exist; a missing one throws a
                // NullReferenceException here.
                foreach (var item in il50Curve.AssignedFrequencies)
                {
                    // Semi-linear pulls the soft curve toward mid by the soft coefficient.
                    // Example: 50-gain 30, 65-gain 20, coefficient 0.5 gives 30 - 0.5*10 = 25.
                    il50Curve[item] = il50Curve[item] - fitRule.SoftTargetCoefficient * (il50Curve[item] - il65Curve[item]);
                    // Loud curve is pulled toward mid by the loud coefficient. Example: 65-gain
                    // 20, 80-gain 10, coefficient 0.5 gives 10 + 0.5*10 = 15. The 65 curve is left
                    // as it is.
                    il80Curve[item] = il80Curve[item] + fitRule.LoudTargetCoefficient * (il65Curve[item] - il80Curve[item]);
                }

                semiLinearCollection.Add(il50Curve);
                semiLinearCollection.Add(il65Curve);
                semiLinearCollection.Add(il80Curve);
                return semiLinearCollection;
            }

            return wdrcValue;
        }

        /// <summary>
        /// Converts the semi linear gains to WDRC.
        /// </summary>
        /// <param name="semiLinearValue">The semi linear gains.</param>
        /// <param name="currentProgram">The current program</param>
        /// <returns>The gains of the instrument in WDRC</returns>
        private CurveCollection ConvertSemiLinearToWDRC(CurveCollection semiLinearValue, Program currentProgram)
        {
            if (semiLinearValue != null)
            {
                RulePrefValue fitRule = Session.FittingRuleManager.GetFittingRuleInfo(currentProgram.Side);

                // A coefficient of 1 would make the divisor (1 - coefficient) zero below, so it is
                // rejected with an ArgumentException instead.
                if (fitRule.SoftTargetCoefficient == 1 || fitRule.LoudTargetCoefficient == 1)
                {
                    throw new ArgumentException("Invalid Target Coefficient");
                }

                CurveCollection curveCollection = Utils.Clone(semiLinearValue) as CurveCollection;
                CurveCollection wdrcCollection = new CurveCollection();

                // 50-WDRC = (50-target - SoftTarget-Coefficient * 65-target) / (1 - SoftTarget-Coefficient)
                DomainCurve il50Curve = curveCollection.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;

                // 65-WDRC = 65-target
                DomainCurve il65Curve = curveCollection.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

                // 80-WDRC = (80-target - LoudTarget-Coefficient * 65-target) / (1 - LoudTarget-Coefficient)
                DomainCurve il80Curve = curveCollection.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

                foreach (var item in il50Curve.AssignedFrequencies)
                {
                    // Inverse of the semi-linear formula. Example: target 25, 65-gain 20,
                    // coefficient 0.5 gives (25 - 10) / 0.5 = 30, the original WDRC value.
                    il50Curve[item] = (il50Curve[item] - fitRule.SoftTargetCoefficient * il65Curve[item]) / (1 - fitRule.SoftTargetCoefficient);

                    // Inverse of the loud formula. Example: target 15, 65-gain 20, coefficient 0.5
                    // gives (15 - 10) / 0.5 = 10.
                    il80Curve[item] = (il80Curve[item] - fitRule.LoudTargetCoefficient * il65Curve[item]) / (1 - fitRule.LoudTargetCoefficient);
                }

                wdrcCollection.Add(il50Curve);
                wdrcCollection.Add(il65Curve);
                wdrcCollection.Add(il80Curve);
                // Once the curves are back in WDRC, the stored copy is cleared.
                currentProgram.CompressionCurveStorage = null;
                return wdrcCollection;
            }

            return semiLinearValue;
        }

        /// <summary>
        /// Converts the linear to WDRC.
        /// </summary>
        /// <param name="linearCurves">The linear curves.</param>
        /// <param name="currentProgram">The current program.</param>
        /// <returns></returns>
        private CurveCollection ConvertLinearToWDRC(CurveCollection linearCurves, Program currentProgram)
        {
            // With no stored WDRC curves, they are rebuilt from the fitting rule targets, shifted
            // to the current linear mid curve.
            if (currentProgram.CompressionCurveStorage == null)
            {
                GenerateWDRCCurveFromLinear(currentProgram);
            }

            DomainCurve il50Curve = currentProgram?.CompressionCurveStorage?.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            DomainCurve il65Curve = currentProgram?.CompressionCurveStorage?.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
            DomainCurve il80Curve = currentProgram?.CompressionCurveStorage?.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
            DomainCurve lin65Curve = linearCurves?.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

            if (il65Curve != null && lin65Curve != null)
            {
                // Shift the stored soft and loud curves by the change of the mid curve
                DomainCurve lin65Temp = Utils.Clone(lin65Curve) as DomainCurve;

                // Only the change of the mid curve since storage is carried over. Example: stored
                // 65-gain 20, linear 65-gain 23 gives +3 added to both the soft and loud stored
                // curves.
                lin65Temp.Subtract(il65Curve);
                il50Curve.Add(lin65Temp);
                il80Curve.Add(lin65Temp);
            }

            CurveCollection wdrcCollection = new CurveCollection();

            wdrcCollection.Add(il50Curve);
            // The linear mid curve itself becomes the new 65 curve, so the user's mid edits
            // survive.
            wdrcCollection.Add(lin65Curve);
            wdrcCollection.Add(il80Curve);
            // Storage is cleared only after its curves have been moved into the result.
            currentProgram.CompressionCurveStorage = null;
            return wdrcCollection;
        }

        /// <summary>
        /// Generates the WDRC curve from linear.
        /// </summary>
        /// <param name="currentProgram">The current program.</param>
        private void GenerateWDRCCurveFromLinear(Program currentProgram)
        {
            var linear = Utils.Clone(currentProgram.Gains) as CurveCollection;
            DomainCurve linearMid = linear.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
            DomainCurve linearMidClone = Utils.Clone(linearMid) as DomainCurve;
            CurveCollection targets = currentProgram.FittingRule.GetTargets();
            // Initial gains are created from the targets to supply the soft and loud shape around
            // the 65 curve.
            CurveCollection gainsOf80Level = currentProgram.CreateInitialGainsFromTargets(targets, true);
            DomainCurve il50Curve = gainsOf80Level.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
            DomainCurve il65Curve = gainsOf80Level.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
            DomainCurve il80Curve = gainsOf80Level.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;

            CurveCollection wdrcCollection = new CurveCollection();
            // linearMidClone now holds, per frequency, linear mid minus initial-fit mid. That
            // offset is added to the soft and loud curves below.
            linearMidClone.Subtract(il65Curve);
            foreach (var item in linearMidClone.AssignedFrequencies)
            {
                il50Curve[item] += linearMidClone[item];
                il80Curve[item] += linearMidClone[item];
            }

            wdrcCollection.Add(il50Curve);
            // The real linear mid curve is kept as the 65 curve, not the initial-fit mid.
            wdrcCollection.Add(linearMid);
            wdrcCollection.Add(il80Curve);
            currentProgram.CompressionCurveStorage = wdrcCollection;
        }

        /// <summary>
        /// Handles the compression mode monaural to binaural.
        /// </summary>
        /// <param name="addedSide">The side that was added.</param>
        internal async Task HandleCompressionModeMonauralToBinaural(EarSide addedSide)
        {
            if (!addedSide.IsMonaural())
            {
                return;
            }

            // Both ears must be present; otherwise there is nothing to copy from.
            if (Session.LeftActiveProduct == null || Session.RightActiveProduct == null)
            {
                return;
            }

            IActiveProduct knownProduct = addedSide == EarSide.Left ? Session.RightActiveProduct : Session.LeftActiveProduct;
            IActiveProduct addedProduct = addedSide == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;

            foreach (Program program in knownProduct.AllPrograms)
            {
                // The added ear copies the known ear's mode only where both programs offer
                // compression mode and the added product supports several modes.
                if (program != null && program.HasFeature("JALLERIX.CompressionMode"))
                {
                    int currentIndex = program.ProgramIndex;

                    // FIND ADDED PROGRAM WITH MATCHING PROGRAM INDEX
                    var addedProgram = addedProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == currentIndex) as Program;

                    if (addedProgram != null &&
                        addedProgram.HasFeature("JALLERIX.CompressionMode") && addedProduct.SupportsMultipleCompressionModesInCurrentConfiguration)
                    {
                        // SET THE SAME COMPRESSION MODE TO THIS PROGRAM
                        await SetProgramCompressionMode(addedSide, currentIndex, program.CurrentCompressionMode);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current program MPO.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newMPO">The new MPO.</param>
        public async Task SetCurrentProgramMPO(EarSide side, DomainCurve newMPO)
        {
            if (side.IsMonaural() && newMPO != null)
            {
                IActiveProduct ap = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
                if (ap != null)
                {
                    var index = GetCurrentProgramIndex(side);
                    SetMPOForProgramIndex(side, index, newMPO);
                    // The device is synchronised only here, not in SetMPOForProgramIndex, so
                    // callers of that method must synchronise themselves.
                    await SessionProperties.SynchronizeWithDevice();
                }
            }
        }

        /// <summary>
        /// Sets the MPO for program index.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Program Index.</param>
        /// <param name="newMPO">The new MPO.</param>
        public void SetMPOForProgramIndex(EarSide side, int programIndex, DomainCurve newMPO)
        {
            if (side.IsMonaural() && newMPO != null)
            {
                IActiveProduct ap = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
                if (ap != null)
                {
                    Program program = ap.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;
                    if (program != null && DevicePrograms != null)
                    {
                        // The MPO curve is capped at the product's maximum output before it is
                        // stored or sent.
                        ApplyMaxOutputLimit(ap, newMPO);
                        SetMPO(program, newMPO);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the current program MPO.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public DomainCurve GetCurrentProgramMPO(EarSide side)
        {
            DomainCurve crvReturn = null;
            if (side.IsMonaural())
            {
                IActiveProduct ap = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
                if (ap != null)
                {
                    var index = GetCurrentProgramIndex(side);
                    var program = ap.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == index);
                    if (program != null)
                    {
                        crvReturn = Utils.Clone(program.MPO) as DomainCurve;
                    }
                }
            }

            return crvReturn;
        }

        /// <summary>
        /// Applies the gain according percentage.
        /// </summary>
        /// <param name="percentage">The percentage.</param>
        /// <param name="side">The side.</param>
        /// <returns></returns>
        public async Task<bool> ApplyPercentageGain(TargetPercentage percentage, EarSide side = EarSide.Both)
        {
            try
            {
                _UndoRedoService?.Suspend(true);
                // The old percentage is read before the session value is overwritten, as the
                // multiplier is a ratio between old and new.
                TargetPercentage currentPercentage                = Session.TargetPercentageValue;
                Session.TargetPercentageValue                     = percentage;
                bool isOneSideConnectedAndTheOtherIsSimulated       = FittingFramework.SessionProperties.IsOneSideConnectedOneSideSimulated();

                // Right is handled before left; a side without a product is skipped.
                if (side.ContainsSide(EarSide.Right) && Session.RightActiveProduct != null)
                {
                    await ApplyPercentageGainAsync(Session.RightActiveProduct, currentPercentage, percentage);
                }

                if (side.ContainsSide(EarSide.Left) && Session.LeftActiveProduct != null)
                {
                    await ApplyPercentageGainAsync(Session.LeftActiveProduct, currentPercentage, percentage);
                }
            }
            finally
            {
                _UndoRedoService?.Resume();                     
            }

            // Always returns true; failures in one side are logged in ApplyPercentageGainAsync and
            // not passed on.
            return true;
        }

        /// <summary>
        /// Applies the percentage gain.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <param name="percentageCurrent">The percentage current.</param>
        /// <param name="percentageRequested">The percentage requested.</param>
        internal async Task ApplyPercentageGain(IActiveProduct ap, TargetPercentage percentageCurrent, TargetPercentage percentageRequested)
        {
            if (ap != null && percentageRequested != percentageCurrent)
            {
                double currentValue = GetPercentageValue(percentageCurrent);

                // Guards against division by zero. GetPercentageValue never returns 0 for the
                // values shown, but an unknown one gets 1.
                if (currentValue == 0)
                {
                    currentValue = 1;
                }

                // Example: from MinusTen (0.90) to Target (1.0) gives 1.0 / 0.90, about 1.111.
                double multiplier = GetPercentageValue(percentageRequested) / currentValue;

                await ap.AllPrograms.ForEachSequentialAsync(async p => await ApplyPercentageGainToOneProgram(ap.EarSide, p, multiplier));
            }
        }

        /// <summary>
        /// Applies the percentage gain to program and saves to DAL
        /// </summary>
        /// <param name="side">The instrument side.</param>
        /// <param name="program">The instrument program.</param>
        /// <param name="multiplier">The value used by the percent formula</param>
        internal Task ApplyPercentageGainToOneProgram(EarSide side, IProgram program, double multiplier)
        {
            CurveCollection gains = Utils.Clone(program.Gains) as CurveCollection;
            DomainCurve mid65Curve = gains.FirstOrDefault(c => c.SoundInputLevel == InputLevel.Medium) as DomainCurve;

            if (mid65Curve != null)
            {
                DomainCurve newLinearCurve = Utils.Clone(mid65Curve) as DomainCurve;

                if (newLinearCurve != null)
                {
                    // newLinearCurve becomes |mid * multiplier - mid|, the size of the change.
                    // Example: mid 20 dB, multiplier 0.9, gives |18 - 20| = 2.
                    newLinearCurve.Multiply(multiplier);
                    newLinearCurve.Subtract(mid65Curve);
                    // The absolute value is used, so the direction comes only from whether the
                    // multiplier is below 1.
                    newLinearCurve.CurvePoints.ToList().ForEach(p => { p.Intensity = Math.Abs(p.Intensity); });

                    // The same mid-derived shift moves every input level, so the gaps between
                    // levels stay as they were.
                    foreach (DomainCurve d in gains)
                    {
                        if (multiplier < 1)
                        {
                            d.Subtract(newLinearCurve);
                        }
                        else
                        {
                            d.Add(newLinearCurve);
                        }
                    }
                }
            }

            // Writing through SetGains means limits, clamping and first-fit offsets are applied to
            // the scaled gains too.
            return SetGains(side, gains, program.ProgramIndex);
        }

        #region APPLY TARGET PERCENTAGE TEST HELPER
        /// <summary>
        /// Applies the percentage gain asynchronous.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <param name="percentageCurrent">The percentage current.</param>
        /// <param name="percentageRequested">The percentage requested.</param>
        public async Task ApplyPercentageGainAsync(IActiveProduct ap, TargetPercentage percentageCurrent, TargetPercentage percentageRequested)
        {
            try
            {
                await ApplyPercentageGain(ap, percentageCurrent, percentageRequested);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so one ear's failure does not stop the
                // other.
                CyveZoLogger.Instance.LogException(e);
            }
        }
        #endregion

        /// <summary>
        /// Gets the percentage value.
        /// </summary>
        /// <param name="targetPercentage">The target percentage.</param>
        /// <returns>The double value </returns>
        internal double GetPercentageValue(TargetPercentage targetPercentage)
        {
            // Unlisted percentages are treated as 1, the same as Target.
            double retvalue = 1;

            switch (targetPercentage)
            {
                case TargetPercentage.P110:
                    retvalue = 1.10;
                    break;

                case TargetPercentage.P100:
                    retvalue = 1;
                    break;

                case TargetPercentage.P90:
                    retvalue = 0.90;
                    break;

                case TargetPercentage.P80:
                    retvalue = 0.80;
                    break;

                case TargetPercentage.P70:
                    retvalue = 0.70;
                    break;

                case TargetPercentage.P60:
                    retvalue = 0.60;
                    break;
            }

            return retvalue;
        }

        /// <summary>
        /// This Method Sets up the get Gain Offset For first fit
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="newGains">The new gains. It could be null, but The program will not be updated.</param>
        /// <param name="updateGains">The update gain flag.</param>
        internal void SetUpProgramLevelFirstFitOffsets(Program program, CurveCollection newGains, bool updateGains = false)
        {
            // Needs a non-empty gain set and a fitting rule that uses first-fit offsets; otherwise
            // nothing changes.
            if (program != null && newGains != null && newGains.Count > 0 && program.FittingRule != null && program.FittingRule.UseFirstFitOffsets)
            {
                IActiveProduct ap = Session.GetActiveProduct(program.Side);

                if (ap != null && ap.RecommendedFirstFitGainOffset != null)
                {
                    // Here update gain and calculates offsets
                    UpdateFirstFitGainChanges(program, ap.RecommendedFirstFitGainOffset, newGains, updateGains);

                    // save selected first fit Offsets to program property....
                    program.TRVProperties[TRV_CurveType.ProgramFirstFitGainOffsets] = program.FirstFitGainOffsets ?? new CurveCollection();
                }
            }
        }

        /// <summary>
        /// Gets the gains from program.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="programIndex">Program Index.</param>
        /// <param name="satisfyCurveType">The type of satisfy curve.</param>
        /// <returns>Gains based on satisfy curve type given</returns>
        internal CurveCollection GetGainsFromProgram(EarSide side, int programIndex, SatisfyCurves satisfyCurveType = SatisfyCurves.EndNone)
        {
            CurveCollection crv = null;

            if (side.IsMonaural())
            {
                // Unknown satisfy types leave the result null.
                Program p = ProgramsHandler.GetProgram(side, programIndex);
                switch (satisfyCurveType)
                {
                    case SatisfyCurves.Start:
                        crv = p?.SatisfyStartGains;
                        break;
                    case SatisfyCurves.Current:
                        crv = p?.SatisfyCurrentGains;
                        break;
                    case SatisfyCurves.EndNone:
                        crv = p?.Gains;
                        break;
                }
            }

            return crv;
        }

        /// <summary>
        /// Refresh current domain program programs.
        /// </summary>
        /// <param name="program">The Program.</param>
        /// <param name="readActualGains">The read actual gains.</param>
        /// <param name="eCurves">The e curves.</param>
        private async Task RefreshCurrentDomainProgramGainsAsync(IProgram program, CurveCollection readActualGains, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (program != null)
            {
                if (eCurves == SatisfyCurves.Start)
                {
                    // The program is written only if the value differs, which avoids change
                    // handling when nothing moved.
                    if (!program.SatisfyStartGains.Equals(readActualGains))
                    {
                        program.SatisfyStartGains = readActualGains;
                    }
                }
                else if (eCurves == SatisfyCurves.Current)
                {
                    if (!program.SatisfyCurrentGains.Equals(readActualGains))
                    {
                        program.SatisfyCurrentGains = readActualGains;
                    }
                }
                else
                {
                    if (!program.Gains.Equals(readActualGains))
                    {
                        program.Gains = readActualGains;
                    }

                    // Satisfy progress is committed only for plain gain writes, not for Start or
                    // Current curves.
                    if (SatisfyHandler.IsSatisfyEnabled(program.Side))
                    {
                        await SatisfyHandler.CommitSatisfyProgressAsync(program.Side, SatisfyHandler.GetSatisfyProgress(program.Side)).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Refresh satisfy start gains.
        /// </summary>
        /// <param name="program">The instrument program.</param>
        /// <param name="newGains">The new gains.</param>
        private void RefreshSatisfyStartGains(IProgram program, CurveCollection newGains)
        {
            IDeviceGains deviceGain = DeviceManager.Get<IDeviceGains>();
            var instrumentProgram = DevicePrograms.GetProgram(program.Side, program.ProgramIndex);
            if (instrumentProgram != null)
            {
                CurveCollection actualGains = deviceGain.GetActualGains(instrumentProgram, newGains, SatisfyCurves.Start);

                if (!program.SatisfyStartGains.Equals(actualGains))
                {
                    program.SatisfyStartGains = actualGains;
                }
            }
            else
            {
                CyveZoLogger.Instance.Log("instrumentProgram is null!", Category.Error);
            }
        }

        /// <summary>
        /// Sets the gains.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="newGains">The new gains.</param>
        /// <param name="programIndex">Program Index.</param>
        /// <param name="eCurves">The e curves.</param>
        /// <param name="shouldSynchronize">Passed on to the undo action.</param>
        public async Task SetGains(EarSide side, CurveCollection newGains, int programIndex, SatisfyCurves eCurves = SatisfyCurves.EndNone, bool shouldSynchronize = true)
        {
            if (side.IsMonaural() && newGains != null)
            {
                IActiveProduct ap = Session.GetActiveProduct(side);
                if (ap != null)
                {
                    // The culture is switched to invariant around the device write. It is restored
                    // only if no exception occurs before the end of this block.
                    var culture = System.Globalization.CultureInfo.CurrentCulture;
                    System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
                    Program program = ap.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;

                    if (program != null && DevicePrograms != null)
                    {
                        CurveCollection oldGains = program.Gains.Clone() as CurveCollection;

                        // Old diagnostic curves are cleared so that each write records only its
                        // own steps.
                        program.TRVProperties.Clear(TRV_CurveType.ProgramFirstFitGainOffsets);
                        program.TRVProperties.Clear(TRV_CurveType.ProgramGains);

                        program.TRVProperties[TRV_CurveType.UiDemandedGains] = newGains;

                        // The undo step is recorded before limits change newGains, so it holds the
                        // gains the UI asked for.
                        HandleUndoRedo(side, newGains, program, eCurves, shouldSynchronize);

                        // Limits act on newGains in place; the stored TRV entries below keep
                        // references to this same collection.
                        AdjustGainsForMaxMinLimit(ap, newGains);
                        program.TRVProperties[TRV_CurveType.ProgramGainLimit] = newGains;

                        if (program.IsGainClampingEnabled())
                        {
                            UpdateGainClamping(program, newGains);
                        }
                        program.TRVProperties[TRV_CurveType.ProgramGainClamped] = newGains;

                        // Make modify new gain as a linear my moving bin if
                        // Any bins has changed.if
                        if (program.IsTargetFittedToGain)
                        {
                            // program.Gains still holds the previous gains here, so comparing them
                            // with newGains shows which input level changed.
                            MakeCurveAsCurveLinear(program.Gains, newGains);
                            program.TRVProperties[TRV_CurveType.UiDemandedGainsWithMGC] = newGains;

                             // Apply the first fit offsets to the gains....
                            SetUpProgramLevelFirstFitOffsets(program, newGains, true);
                            program.TRVProperties[TRV_CurveType.ProgramGainsWithFirstFit] = newGains;
                        }
                        program.TRVProperties[TRV_CurveType.GainDemanded] = newGains;

                        // The device returns the gains it actually applied, which may differ from
                        // those sent.
                        CurveCollection actualGains = await DeviceGains.SetGains(side, newGains, programIndex, eCurves, null).ConfigureAwait(false);
                        program.TRVProperties[TRV_CurveType.GainsAcceptedByDevice] = actualGains;


                        // First-fit offsets are subtracted again only when the target is fitted to
                        // gain, matching the case where they were added above.
                        await AdjustGainsForFirstFitAndThirdPartyCouplerChangesAsync(program, actualGains, eCurves, adjustGainAndResponses: program.IsTargetFittedToGain).ConfigureAwait(false);


                        if (programIndex == GetCurrentProgramIndex(side))
                        {                            
                            EventHandler.RaiseGainChanged(this, new EventArgs<EarSide>(side));
                            EventHandler.RaiseCurrentProgramResponseChanged(this, new EventArgs<EarSide>(side));
                        }

                        await SessionProperties.SynchronizeWithDevice();

                        // The low-frequency check uses the stored gains after the device write,
                        // not the requested ones.
                        HandleLowFrequencyGainRestriction(side, program, oldGains, program.Gains);
                    }
                    // On a missing program, the culture is still restored because this line is
                    // outside the inner if.
                    System.Globalization.CultureInfo.CurrentCulture = culture;
                }
            }
        }

        /// <summary>
        /// Logs the gains.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="program">The program.</param>
        /// <param name="oldGains">The old gains.</param>
        /// <param name="newGains">The new gains.</param>
        /// <param name="actualGains">The actual gains.</param>
        [Conditional("DEBUG")]
        private void LogGains(EarSide side, Program program, CurveCollection oldGains, CurveCollection newGains, CurveCollection actualGains)
        {
            try
            {
                if (program != null && oldGains != null && newGains != null && actualGains != null)
                {
                    var str = new StringBuilder($"ChangeGains:: Gains for {side} Program {program.DisplayName}{Environment.NewLine}");

                    str.AppendLine("Old gains:");
                    foreach (IDomainCurve c in oldGains)
                    {
                        str.AppendLine($"{c.SoundInputLevel}\t{c}");
                    }
                    str.AppendLine("New gains:");
                    foreach (IDomainCurve c in newGains)
                    {
                        str.AppendLine($"{c.SoundInputLevel}\t{c}");
                    }
                    str.AppendLine("Accepted gains:");
                    foreach (IDomainCurve c in actualGains)
                    {
                        str.AppendLine($"{c.SoundInputLevel}\t{c}");
                    }
                    CyveZoLogger.Instance.Log(str.ToString(), Category.Debug);
                }
            }
            catch {
                // Swallow
            }
        }

        private void HandleUndoRedo(EarSide side, CurveCollection newGains, Program program, SatisfyCurves eCurves, bool shouldSynchronize)
        {
            if ((newGains != null) && (program != null) )
            {
                var programIndex = program.ProgramIndex;
                
                   if (_UndoRedoService?.IsActive ?? false)
                   {
                       // No new step is added while an undo or redo is running, which would
                       // otherwise record the replay itself.
                       if (!(_UndoRedoService?.IsExecuting ?? false))
                       {
                           // Gain undo steps are recorded only when the preference is enabled.
                           if (_PreferenceService?.GetValue<bool>("UndoredoGainsJallerix") ?? false)
                           {
                               var newResposne = newGains.Clone() as CurveCollection;
                               CurveCollection oldResponse = null;
                               switch (eCurves)
                               {
                                   case SatisfyCurves.Start:
                                       oldResponse = program.SatisfyStartGains.Clone() as CurveCollection;
                                       break;

                                   case SatisfyCurves.Current:
                                       oldResponse = program.SatisfyCurrentGains.Clone() as CurveCollection;
                                       break;

                                   case SatisfyCurves.EndNone:
                                       oldResponse = program.Gains.Clone() as CurveCollection;
                                       break;
                               }
                               // Unchanged gains add no undo step.
                               if (!(oldResponse.Equals(newResposne)))
                               {
                                   // With satisfy enabled, Start and Gain are swapped in the
                                   // stored action.
                                   SatisfyCurves satisfy = eCurves;
                                   if (SatisfyHandler.IsSatisfyEnabled(side))
                                   {
                                       if (eCurves == SatisfyCurves.Start)
                                       {
                                           satisfy = SatisfyCurves.EndNone;
                                       }
                                       else if (eCurves == SatisfyCurves.EndNone)
                                       {
                                           satisfy = SatisfyCurves.Start;
                                       }
                                   }
                                   var action = new UndoRedoChangeGainsAction(oldResponse, newResposne, side, programIndex, satisfy,
                                                                              shouldSynchronize, this);
                                   _UndoRedoService?.Add(action);
                               }
                           }
                       }
                   }
            }
        }

        /// <summary>
        /// Handles the low frequency gain restriction feature (LFGRF).
        /// </summary>
        /// <param name="side"><see cref="EarSide"/> the gains were changed for.</param>
        /// <param name="program"><see cref="IProgram"/> the gains were changed for.</param>
        /// <param name="oldGains"><see cref="CurveCollection"/> old gains (before the change).</param>
        /// <param name="newGains"><see cref="CurveCollection"/> new gains (after the change).</param>
        private void HandleLowFrequencyGainRestriction(EarSide side, IProgram program, CurveCollection oldGains, CurveCollection newGains)
        {
            if (((program != null) ? program.FittingRule : null) != null && oldGains != null && newGains != null)
            {
                CurveCollection targets = program.FittingRule.GetTargets();
                DomainCurve oldGain = oldGains.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve newGain = newGains.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                var oldRule = IsLowFrequencyGainRestrictionRuleSatisfied(oldGains, targets);
                var newRule = IsLowFrequencyGainRestrictionRuleSatisfied(newGains, targets);

                // LFGRF is triggered
                if (!oldRule && newRule)
                {
                    CyveZoLogger.Instance.Log($"ChangeGains:: LowFrequencyGainRestriction notifies about Gain change for {side} Program {program.DisplayName}", Category.Information);
                    EventHandler.RaiseLowFrequencyGainRestrictionTriggered(this, new EventArgs<EarSide>(side));
                }

                // LFGRF condition became unsatisfied
                if (oldRule && !newRule)
                {
                    CyveZoLogger.Instance.Log($"ChangeGains:: LowFrequencyGainRestriction is reset for {side} Program {program.DisplayName}", Category.Information);
                }
            }
        }

        /// <summary>
        /// Determines whether [is low frequency gain restriction rule satisfied].
        /// The rule is: for every input level that has a target curve, the gain at 250 Hz
        /// is at least the threshold above the target, and the gains at the frequencies
        /// above 1000 Hz stay within the threshold of the target.
        /// </summary>
        /// <param name="gains">The actual gains the program has (after the change).</param>
        /// <param name="targets">The current fitting rule targets.</param>
        /// <returns>True if the rule is satisfied. Otherwise false.</returns>
        private bool IsLowFrequencyGainRestrictionRuleSatisfied(CurveCollection gains, CurveCollection targets)
        {
            const short KEY_IL50_FREQUENCY = 250;

            bool result = false;

            IDomainCurve insertionGain = new DomainCurve();
            foreach (IDomainCurve gain in gains)
            {
                InputLevel inputLevel = gain.SoundInputLevel;
                IDomainCurve targetCurve = targets?.GetCurveByInputLevel(inputLevel);
                if (targetCurve != null)
                {
                    // The 10 dB threshold is always used, whatever the power band setup.
                    double threshold = POWERBAND_506580_INPUTLEVELS_GAIN_DIFF;

                    // Example: target 20 dB at 250 Hz needs gain of at least 30 dB.
                    if (gain[KEY_IL50_FREQUENCY] >= targetCurve[KEY_IL50_FREQUENCY] + threshold)
                    {
                        IEnumerable<short> freqs = gain.AllFrequencies.Where(f => f > 1000);

                        // Every frequency above 1000 Hz must be within ±threshold of its target;
                        // one miss fails the rule.
                        if (freqs.All(f => gain[f] <= targetCurve[f] + threshold) &&
                            freqs.All(f => gain[f] >= targetCurve[f] - threshold))
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }

            // Stays false if no gain curve has a target, so an empty set never meets the rule.
            return result;
        }

        /// <summary>
        /// Sets the MPO.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="newMPO">The new MPO.</param>
        internal void SetMPO(Program program, DomainCurve newMPO)
        {
            if (program != null && newMPO != null)
            {
                program.TRVProperties.Clear(TRV_CurveType.UiDemandedMPO);
                program.TRVProperties.Clear(TRV_CurveType.MPOAcceptedByDevice);

                IActiveProduct ap = (program.Side == EarSide.Left) ? Session.LeftActiveProduct : Session.RightActiveProduct;
                // The limit is applied again because SetMPO can be called directly, not through
                // SetMPOForProgramIndex.
                ApplyMaxOutputLimit(ap, newMPO);
                program.TRVProperties.AddCurve(TRV_CurveType.UiDemandedMPO, newMPO);

                DeviceGains.SetProgramMPO(program.Side, newMPO, program.ProgramIndex);

                // The value read back from the device is stored, not the one asked for, because
                // the device may change it.
                DomainCurve crvReturned = DeviceGains.GetProgramMPO(program.Side, program.ProgramIndex);
                SessionProperties.ProcessExtendedBandwidthCurve(program.Side, crvReturned);
                program.TRVProperties.AddCurve(TRV_CurveType.MPOAcceptedByDevice, crvReturned);

                program.MPO = crvReturned;
                EventHandler.RaiseCurrentProgramMPOChanged(this, new EventArgs<EarSide>(program.Side));
            }
        }

        /// <summary>
        /// Ares the curve equal.
        /// </summary>
        /// <param name="curveone">The curveone.</param>
        /// <param name="curveTwo">The curve two.</param>
        /// <returns></returns>
        private bool AreCurveEqual(DomainCurve curveone, DomainCurve curveTwo)
        {
            bool retval = true;

            if (curveone == null && curveTwo == null)
            {
                retval = true;
            }
            else if ((curveone == null && curveTwo != null) || (curveone != null && curveTwo == null))
            {
                retval = false;
            }
            else
            {
                // Curves are equal only with the same number of frequencies and equal values; a
                // null and a non-null curve differ.
                if (curveone.AssignedFrequencies.Count != curveTwo.AssignedFrequencies.Count)
                {
                    retval = false;
                }

                if (retval == true)
                {
                    foreach (short k in curveone.AssignedFrequencies)
                    {
                        retval = (curveone[k] == curveTwo[k]);
                        if (retval == false)
                        {
                            break;
                        }
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Makes the curve as linear.
        /// </summary>
        /// <param name="oldGains">The old gains.</param>
        /// <param name="newGains">The new gains.</param>
        private void MakeCurveAsCurveLinear(CurveCollection oldGains, CurveCollection newGains)
        {
            if (newGains != null && oldGains != null)
            {
                DomainCurve oldGain50 = oldGains.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve newGain50 = newGains.GetCurveByInputLevel(InputLevel.Soft) as DomainCurve;
                DomainCurve oldGain80 = oldGains.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                DomainCurve newGain80 = newGains.GetCurveByInputLevel(InputLevel.Loud) as DomainCurve;
                DomainCurve oldGain65 = oldGains.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;
                DomainCurve newGain65 = newGains.GetCurveByInputLevel(InputLevel.Medium) as DomainCurve;

                bool IL50Changed = !AreCurveEqual(oldGain50, newGain50);
                bool IL65Changed = !AreCurveEqual(oldGain65, newGain65);
                bool IL80Changed = !AreCurveEqual(oldGain80, newGain80);

                // If exactly one of the curves changes then move the other curves
                // so that the gains keep their order and the difference between
                // neighbouring input levels stays within the max tolerance.
                if (((IL50Changed && (!IL65Changed) && (!IL80Changed))
                    || ((!IL50Changed) && IL65Changed && (!IL80Changed))
                    || ((!IL50Changed) && (!IL65Changed) && IL80Changed)
                    ))
                {
                    if ((newGain80 != null) && (newGain65 != null) && (newGain50 != null))
                    {
                        // PB50to80 uses a 10 dB limit between neighbouring levels; any other setup
                        // uses 15 dB.
                        double MaxGainDifference = (Session.CurveConfiguration == PowerBands.TwoPowerBands_5080) ? POWERBAND_506580_INPUTLEVELS_GAIN_DIFF : POWERBAND_507090_INPUTLEVELS_GAIN_DIFF;
                        foreach (short freq in newGain80.AssignedFrequencies)
                        {
                            double gain80 = newGain80[freq];
                            double gain50 = newGain50[freq];
                            double gain65 = newGain65[freq];
                            double difference = 0;

                            if (IL50Changed)
                            {
                                difference = gain50 - gain65;

                                // Example with 10 dB limit: new 50-gain 40, 65-gain 25 gives a gap
                                // of 15, so 65 is raised by 5 to 30.
                                if (difference > MaxGainDifference)
                                {
                                    // New gain65 =
                                    gain65 = newGain65[freq] + (difference - MaxGainDifference);
                                    newGain65[freq] = gain65;
                                }
                                else if (gain50 < gain65)
                                {
                                    gain65 = newGain65[freq] + difference;
                                    newGain65[freq] = gain65;
                                }

                                // Uses the updated 65 gain, so the change runs on to 80.
                                difference = gain65 - gain80;
                                if (difference > MaxGainDifference)
                                {
                                    // New gain80 =
                                    gain80 = newGain80[freq] + (difference - MaxGainDifference);
                                    newGain80[freq] = gain80;
                                }
                                else if (gain65 < gain80)
                                {
                                    gain80 = newGain80[freq] + difference;
                                    newGain80[freq] = gain80;
                                }
                            }

                            // Conditionally check gains is the user enters in the 
                            // IL80, then make Il65 and IL50 according...
                            if (IL80Changed)
                            {
                                difference = gain80 - gain65;

                                // Loud above mid raises mid to match, keeping 50 ≥ 65 ≥ 80.
                                if (gain80 > gain65)
                                {
                                    // New gain65 =
                                    gain65 = newGain65[freq] + difference;
                                    newGain65[freq] = gain65;
                                }
                                else
                                {
                                    difference = gain65 - gain80;
                                    if (difference > MaxGainDifference)
                                    {
                                        // Example with 10 dB limit: 65-gain 30, new 80-gain 15
                                        // gives a gap of 15, so 65 drops by 5 to 25.
                                        gain65 = newGain65[freq] - (difference - MaxGainDifference);
                                        newGain65[freq] = gain65;
                                    }
                                }

                                if (gain65 > gain50)
                                {
                                    // New gain50 =
                                    difference = gain65 - gain50;
                                    gain50 = newGain50[freq] + difference;
                                    newGain50[freq] = gain50;
                                }
                                else
                                {
                                    difference = gain50 - gain65;
                                    if (difference > MaxGainDifference)
                                    {
                                        gain50 = newGain50[freq] - (difference - MaxGainDifference);
                                        newGain50[freq] = gain50;
                                    }
                                }

                            }

                            // Conditionally check gains is the user enters in the 
                            // IL65, Then make Il50 and IL80 according...
                            if (IL65Changed)
                            {
                                difference = gain65 - gain80;

                                if (difference > MaxGainDifference)
                                {
                                    // New gain80 =
                                    gain80 = newGain80[freq] + (difference - MaxGainDifference);
                                    newGain80[freq] = gain80;
                                }
                                else if (gain65 < gain80)
                                {
                                    gain80 = newGain80[freq] + difference;
                                    newGain80[freq] = gain80;
                                }

                                if (gain65 > gain50)
                                {
                                    // New gain50 =
                                    newGain50[freq] += gain65 - gain50;
                                }
                                else
                                {
                                    difference = gain50 - gain65;
                                    if (difference > MaxGainDifference)
                                    {
                                        gain50 = newGain50[freq] - (difference - MaxGainDifference);
                                        newGain50[freq] = gain50;
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function updates the Gain according the first fit.
        /// This function also updates the responses to be displayed according to the first fit.
        /// Usually, programs have assigned first fit offsets (Profound, Severe....) the gains need 
        /// to be subtracted by the first fit offsets. And based on this gains, responses are calculated.
        /// This function is called to do the same. Calculation in this function is reverse.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="readActualGains">The read actual gains.</param>
        /// <param name="eCurves">The curves.</param>
        /// <param name="adjustGainAndResponses"></param>
        internal async Task AdjustGainsForFirstFitAndThirdPartyCouplerChangesAsync(
                                                                                        Program program, 
                                                                                        CurveCollection readActualGains, 
                                                                                        SatisfyCurves eCurves = SatisfyCurves.EndNone,
                                                                                        bool adjustGainAndResponses = true
                                                                                    )
        {
            // Nothing is done for null or empty gain sets.
            if (program != null && readActualGains != null && readActualGains.Count > 0)
            {
                CurveCollection responses = DeviceGains.GetResponses(program.Side, program.ProgramIndex, eCurves);
                program.TRVProperties[TRV_CurveType.ActualResponsesAfterGainsDAL] = responses;

                // Firstly Update Here the Gain changes according to the first fits, and other adjustment...
                CurveCollection differences = GetDifferencesOfGainsAndResponsesForFirstFit(readActualGains, responses);
                program.TRVProperties[TRV_CurveType.ResponsesDiff] = differences;

                // update responses for First fit....
                if (adjustGainAndResponses)
                {
                    // Responses are corrected before they are stored on the program, so shown
                    // responses leave out first-fit offsets.
                    UpdateFirstFit(program, responses);
                    program.TRVProperties[TRV_CurveType.ResponsesWithFirstFit] = responses;
                }

                if (eCurves == SatisfyCurves.Start)
                {
                    program.SatisfyStartResponses = responses;
                }
                else if (eCurves == SatisfyCurves.Current)
                {
                    program.SatisfyCurrentResponses = responses;
                }
                else
                {
                    program.Responses = responses;
                }

                // Update gains for first fit....
                if (adjustGainAndResponses)
                {
                    // readActualGains is changed in place after the TRV entry for applied gains
                    // was stored, so that entry changes with it.
                    UpdateFirstFit(program, readActualGains);
                    program.TRVProperties[TRV_CurveType.GainsWithFirstFit] = readActualGains;
                }

                await RefreshCurrentDomainProgramGainsAsync(program, readActualGains, eCurves).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Adjusts the gains for max and minimum limit.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <param name="gainsOrResponses">The gains or responses.</param>
        private void AdjustGainsForMaxMinLimit(IActiveProduct ap, CurveCollection gainsOrResponses)
        {
            if (gainsOrResponses != null && gainsOrResponses.Any())
            {
                // When the product has no maximum gains, no limit is applied at all, minimum
                // included.
                if (ap?.MaximumGains?.Any() == true)
                {
                    foreach (DomainCurve gain in gainsOrResponses)
                    {
                        DomainCurve maxGain = ap.MaximumGains.GetCurveByInputLevel(gain.SoundInputLevel) as DomainCurve;
                        if (maxGain != null)
                        {
                            gain.ApplyMaxLimit(maxGain);
                        }
                        // Each curve is capped by its level's maximum, then by the product's
                        // overall maximum, then raised to the minimum.
                        ApplyMaxGainLimit(ap, gain);
                        gain.ApplyMinLimit(ap.MinimumGainLimit);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the differences of gains and responses for first fit.
        /// </summary>
        /// <param name="readActualGains">The read actual gains.</param>
        /// <param name="responses">The responses.</param>
        /// <returns></returns>
        private CurveCollection GetDifferencesOfGainsAndResponsesForFirstFit(CurveCollection readActualGains, CurveCollection responses)
        {
            // For first fit, we need to always follow - Gain and Response
            // The algorithm is, Gain = responses + offsets
            // That means Responses = Gain - offsets
            // Since we get gains form DAL, and readActualGains has offsets
            // We need to subtract these offsets to get correspondingresponses.
            return readActualGains.SubtractCollection(responses);
        }

        /// <summary>
        /// updates the first fit.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="gainOrReponses">The gain or reponses.</param>
        private void UpdateFirstFit(Program program, CurveCollection gainOrReponses)
        {
            // Offsets are subtracted only when the rule uses them and some exist.
            if (gainOrReponses != null && program != null && program.FirstFitGainOffsets != null && program.FirstFitGainOffsets.Count > 0 && program.FittingRule.UseFirstFitOffsets)
            {
                foreach (DomainCurve resGain in gainOrReponses)
                {
                    DomainCurve offset = program.FirstFitGainOffsets.GetCurveByInputLevel(resGain.SoundInputLevel) as DomainCurve;
                    if (offset != null)
                    {
                        resGain.Subtract(offset);
                    }
                }
            }
        }

        /// <summary>
        /// Adjusts to config correction offsets.
        /// </summary>
        /// <param name="gainsOrResponses">The gains or responses.</param>
        /// <param name="corfigCorrection">The corfig correction.</param>
        /// <param name="curveDiff">The curve difference without third party coupler settings.</param>
        /// <param name="add">if set to <c>true</c> [add].</param>
        private void AdjustToCorfigCorrectionOffsets(DomainCurve gainsOrResponses, DomainCurve corfigCorrection, DomainCurve curveDiff, bool add)
        {
            if (gainsOrResponses != null && corfigCorrection != null)
            {
                foreach (IPoint p in gainsOrResponses.CurvePoints)
                {
                    double correctionValue = corfigCorrection[p.Frequency];
                    double valueToAdd = Math.Abs(correctionValue);
                    // Only the part of the point above the correction's absolute size is added.
                    // Example: intensity 8, correction -3 gives 5.
                    double offset = valueToAdd != 0 && p.Intensity > valueToAdd ? p.Intensity - valueToAdd : 0;
                    double diffOffset = curveDiff != null ? curveDiff[p.Frequency] : 0;
                    gainsOrResponses[p.Frequency] = add ? gainsOrResponses[p.Frequency] + offset + diffOffset : gainsOrResponses[p.Frequency] - correctionValue - diffOffset;

                }
            }
        }

        /// <summary>
        /// Updates the first fit gain changes.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="recommendedOffset">The recommended offset.</param>
        /// <param name="gains">The gains.</param>
        /// <param name="updateGains">if set to <c>true</c> [update gains].</param>
        private void UpdateFirstFitGainChanges(Program program, DomainCurve recommendedOffset, CurveCollection gains, bool updateGains = false)
        {
            if (gains != null && program != null && recommendedOffset != null && recommendedOffset.CurvePoints != null)
            {
                // Only frequencies with a non-zero recommended offset are changed.
                List<IPoint> changedPoints = recommendedOffset.CurvePoints.Where(pt => pt.Intensity != 0.0).ToList();

                if (changedPoints != null && changedPoints.Count > 0)
                {
                    if (program.FirstFitGainOffsets == null)
                    {
                        program.FirstFitGainOffsets = new CurveCollection();
                    }

                    // Remove previous values....
                    program.FirstFitGainOffsets.Clear();

                    // Assumes an active product exists for the program's side.
                    IActiveProduct ap = Session.GetActiveProduct(program.Side);
                    double minLimit = ap.MinimumGainLimit;

                    // Get the delta for the changes on each input level....
                    // Calculated in Gain....
                    foreach (DomainCurve c in gains)
                    {
                        // For all input levels get changes....
                        DomainCurve firstFitOffsetCurve = Utils.Clone(c) as DomainCurve;

                        if (firstFitOffsetCurve != null)
                        {
                            // Clamping both ways to 0 turns the clone into an all-zero curve on
                            // the same frequencies.
                            firstFitOffsetCurve.ApplyMaxLimit(0);
                            firstFitOffsetCurve.ApplyMinLimit(0);
                        }

                        foreach (IPoint point in changedPoints)
                        {
                            double currentIntensity = c[point.Frequency];
                            double intensity = point.Intensity;
                            double newIntensity;

                            double newValue = currentIntensity + intensity;
                            if (newValue < minLimit)
                            {
                                // The offset is trimmed so the gain stops at the minimum. Example:
                                // gain 5, offset -10, minimum 0 gives -5.
                                newIntensity = (Math.Abs(currentIntensity - minLimit)) * -1;
                            }
                            else
                            {
                                newIntensity = intensity;
                            }

                            firstFitOffsetCurve[point.Frequency] = newIntensity;

                            if (updateGains)
                            {
                                // Gains move by the trimmed offset, not by the raw recommended
                                // value.
                                c[point.Frequency] += firstFitOffsetCurve[point.Frequency];
                            }
                        }

                        // Add this curve to curve colletion.....
                        program.FirstFitGainOffsets.Add(firstFitOffsetCurve);
                    }
                }
                else
                {
                    if (program.FirstFitGainOffsets != null)
                    {
                        program.FirstFitGainOffsets.Clear();
                    }

                    // With no non-zero offsets, the program holds no offset collection.
                    program.FirstFitGainOffsets = null;
                }
            }
        }

        /// <summary>
        /// Updates the gain clamping.
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="gains">The gains.</param>
        private void UpdateGainClamping(IProgram program, CurveCollection gains)
        {
            if (program != null && gains != null)
            {
                // Clamping is skipped when there is no clamping curve or it has no points.
                if ((program.MSGClampingCurve?.CurvePoints) != null)
                {
                    if (program.MSGClampingCurve.CurvePoints.Count > 0)
                    {
                        foreach (DomainCurve gainCurve in gains)
                        {
                            gainCurve.ApplyMaxLimit(program.MSGClampingCurve);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the median input level.
        /// Each point of the "mid" curve gets the average of the soft and loud curve at that frequency;
        /// if only one of them is set, its value is used, and if neither, the point stays as it is.
        /// </summary>
        /// <param name="curves">Curves to update.</param>
        public void SetMedianInputLevel(CurveCollection curves)
        {
            if (curves == null || curves.Count < 3)
            {
                return;
            }

            DomainCurve il50Curve = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevel.Soft) as DomainCurve;
            DomainCurve il65Curve = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevel.Medium) as DomainCurve;
            DomainCurve il80Curve = curves.FirstOrDefault(p => p.SoundInputLevel == InputLevel.Loud) as DomainCurve;

            if (il50Curve != null && il80Curve != null && il65Curve != null)
            {
                il65Curve.CurvePoints.ToList()
                    .ForEach(mediumPoint => {
                        // The soft (50) curve's point is named loud and the loud (80) curve's
                        // point soft. Both are treated the same way, so the average does not
                        // depend on which is which.
                        IPoint loudPoint = il50Curve?.CurvePoints.FirstOrDefault(p => p.Frequency == mediumPoint.Frequency);
                        IPoint softPoint = il80Curve?.CurvePoints.FirstOrDefault(p => p.Frequency == mediumPoint.Frequency);                        
                        // Zero counts as unset. Example: 50 at 30, 80 at 10 gives 20; 50 at 30, 80
                        // at 0 gives 30.
                        double midValue = (loudPoint != null && loudPoint.Intensity != 0)
                                              ? ((softPoint != null && softPoint.Intensity != 0) ? ((loudPoint.Intensity + softPoint.Intensity) / 2) : loudPoint.Intensity)
                                              : (softPoint?.Intensity ?? 0);
                        if (midValue == 0)
                        {
                            midValue = mediumPoint.Intensity;
                        }

                        mediumPoint.Intensity = midValue;
                    });
            }
        }

        /// <summary>
        /// Sets the peak clipping feature.
        /// </summary>
        /// <param name="program">The program</param>
        private async Task SetPeakClippingFeature(Program program)
        {
            if (program == null || !program.HasFeature("CompressionLimitMode"))
            {
                return;
            }

            CurveCompressionMode currentMode = program.CurrentCompressionMode;
            // First is safe because HasFeature was checked above.
            Feature clippingFeature = program.Features.First(f => f.FeatureID == "CompressionLimitMode");
            FeatureValue currentValue = clippingFeature.FeatureValue as FeatureValue;

            if (currentValue == null)
            {
                throw new ArgumentNullException("currentValue", string.Format("Error: {0} exists but does not have FeatureValue or DefaultFeature value!", "CompressionLimitMode"));
            }

            if (currentMode == CurveCompressionMode.Linear)
            {
                var fvSoftClipping = clippingFeature.FeatureValues.Where(v => v.FeatureValueId == "SoftPeakClipping").FirstOrDefault();
                var fvSemiHardClipping = clippingFeature.FeatureValues.Where(v => v.FeatureValueId == "SemiHardClipping").FirstOrDefault();
                bool bCurrentIsSoft = currentValue.FeatureValueId == "SoftPeakClipping";
                bool bCurrentIsSemiHard = currentValue.FeatureValueId == "SemiHardClipping";

                // In Linear, a value other than soft or semi-hard clipping becomes soft clipping.
                if (!bCurrentIsSoft && !bCurrentIsSemiHard)
                {
                    // Default to SoftPeakClipping.
                    await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "CompressionLimitMode", fvSoftClipping);
                }
                // ALREADY KEEP EITHER SOFT OR SEMI HARD CLIPPING. DON'T CHANGE CURRENT VALUE 
            }
            else
            {
                // The other modes always go back to the feature's default.
                FeatureValue defaultFeatureValue = clippingFeature.DefaultFeatureValue as FeatureValue;
                await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "CompressionLimitMode", defaultFeatureValue);
            }
        }

        /// <summary>
        /// Sets the AGCI feature value.
        /// </summary>
        /// <param name="currentProgram">The instrument program.</param>
        private async Task SetAGCIFeatureValue(Program currentProgram)
        {
            if (currentProgram != null && currentProgram.Features != null)
            {
                Feature agci = currentProgram.Features.FirstOrDefault(f => f.FeatureID == "AGCI");

                if (agci != null && agci.FeatureValues != null)
                {
                    if (currentProgram.CurrentCompressionMode == CurveCompressionMode.Linear)
                    {
                        // Linear sets AGCI to Fast; if that value is missing, null is passed on.
                        FeatureValue fv = agci.FeatureValues.FirstOrDefault(fv1 => fv1.FeatureValueId == "Fast");
                        await FeaturesHandler.SetFeatureOnProgram(currentProgram.Side, currentProgram.ProgramIndex, "AGCI", fv);
                    }
                    else if (currentProgram.CurrentCompressionMode == CurveCompressionMode.SemiLinear || currentProgram.CurrentCompressionMode == CurveCompressionMode.WDRC)
                    {
                        if (agci.DefaultFeatureValue != null && agci.DefaultFeatureValue is FeatureValue)
                        {
                            if (agci.DefaultFeatureValue is FeatureValue defaultAGCIValue)
                            {
                                // The default is matched by id among the listed values, and only
                                // set when found.
                                var newFeatureValue = agci.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == defaultAGCIValue.FeatureValueId);
                                if (newFeatureValue != null)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(currentProgram.Side, currentProgram.ProgramIndex, "AGCI", newFeatureValue);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
		/// This method will not test whether the curve has input levels that 
		/// are not handled, but will just add the curve to the collection,
		/// and set a minimum threshold on the curve so that it doesn't go negative
		/// </summary>
        /// <param name="destinationCurves">Destination collection where curves will be added</param>
        /// <param name="curve">Curve to add</param>
        /// <param name="logLabel">label used for logging</param>
        /// <param name="side">Side of instrument this applies to</param>
        public void AddCurve(ObservableCollection<ICurve> destinationCurves, ICurve curve, string logLabel, IUIProgram currentProgram, EarSide side)
        {
            if (curve != null)
            {
                // Don't allow NegativeThreshold to be added to this curve
                if (curve is IDomainCurve domCurve)
                {
                    // The curve is changed in place before it is added, so the caller's curve
                    // loses negative values too.
                    domCurve.ApplyMinLimit(0);
                }

                destinationCurves.Add(curve);

                if (curve is IDomainCurve doCurve)
                {
                    CyveZoLogger.Instance.Log(string.Format("{0} [{1}]: {2} {3} {4}", currentProgram?.DisplayName ?? "null", side.ToString(), doCurve.CurveType, doCurve.SoundInputLevel, curve.ToString()), Category.Debug);
                }
                else
                {
                    CyveZoLogger.Instance.Log(string.Format("{0} [{1}]: {2} {3}", currentProgram?.DisplayName ?? "null", side.ToString(), logLabel, curve.ToString()), Category.Debug);
                }
            }
            else
            {
                CyveZoLogger.Instance.Log(string.Format("{0} [{1}]: {2} curve is null", currentProgram?.DisplayName ?? "null", side.ToString(), logLabel), Category.Warning);
            }
        }

        /// <summary>
        /// Applies the maximum gain limit.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <param name="curve">The curve.</param>
        private void ApplyMaxGainLimit(IActiveProduct ap, DomainCurve curve)
        {
            // A non-numeric value gives no limit at all. TryParse uses the current culture, which
            // SetGains sets to invariant.
            if (ap != null && ap.MaxGainValue != null && curve != null && double.TryParse(ap.MaxGainValue, out double dblMaxValue))
            {
                curve.ApplyMaxLimit(dblMaxValue);
            }
        }

        /// <summary>
        /// Applies the maximum output limit.
        /// </summary>
        /// <param name="ap">The ap.</param>
        /// <param name="curve">The curve.</param>
        private void ApplyMaxOutputLimit(IActiveProduct ap, DomainCurve curve)
        {
            // As with gain, an unparseable maximum output means no cap.
            if (ap != null && ap.MaxOutputValue != null && curve != null && double.TryParse(ap.MaxOutputValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double dblMaxValue))
            {
                curve.ApplyMaxLimit(dblMaxValue);
            }
        }
    }

    #endregion
}
