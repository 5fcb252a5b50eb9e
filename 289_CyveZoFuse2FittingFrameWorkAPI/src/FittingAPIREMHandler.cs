/*
 * Runs a real ear measurement (REM) session for one ear at a time. It sets up a hearing-aid
 * program with REM target curves, writes gains to the instrument, and puts session and program
 * state back afterwards. CreateAndSetupRealEarMeasurementProgram does one of two things: it builds
 * a dedicated program in slot 8, or it borrows an existing program and saves that program's gains
 * in _CachedProgramData. In both cases the resulting IRemProgram and device program wrapper are
 * stored per side, and SetInstrumentGains, GetInstrumentGains and DeleteRealEarMeasurementProgram
 * read them from there. Stimulus and coupler types are saved before REM overrides them, and
 * CleanupRemProgram or RestoreGainsFromCachedProgram writes them back. Tolerances and applied
 * frequencies are copied into a new REM program only if InitializeRemPreference has already loaded
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.FittingHandlers.Support;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Ratatosk.Core;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using CyveZo.XPlatform.Logging.Interfaces;
using ResPreferences = DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using CyveZo.Fuse3.Configuration.Interfaces;
using SharedLib.Models;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// To handle Real Ear Measurement
    /// </summary>
    internal class FittingAPIREMHandler : FittingAPIBase, IFittingAPIREMHandler
    {
        private const int MUTE_WAIT_TIME = 250;
        /// <summary>
        /// Fixed program slot for the dedicated REM program. The same value is used to create the
        /// program, write its gains, start it, and find it again in CleanupRemProgram.
        /// </summary>
        private const int _RemProgramIndex = 8;

        /// <summary>
        /// Suffix compared against the runtime type name of a feature's default value in
        /// GetFeatureValueObject. A value whose type name ends with it is read as an IFeatureValue,
        /// and its RatatoskID is used.
        /// </summary>
        private const string FeatureValueString = "FeatureValue";

        /// <summary>
        /// Gains and program index of an existing program that was borrowed for REM.
        /// RestoreGainsFromCachedProgram writes them back, and SetInstrumentGains passes them to
        /// ResponseToApply. The parameterless constructor gives null gains and index -1.
        /// </summary>
        private class CachedProgramData
        {
            public int ProgramIndex { get; set; }
            public CurveCollection Gains { get; set; }

            public CachedProgramData() : this(null, -1)
            {
            }

            public CachedProgramData(CurveCollection gains, int programIndex)
            {
                this.Gains = gains;
                this.ProgramIndex = programIndex;
            }
        }

        /// <summary>
        /// Session stimulus and coupler types saved before REM overrides them; null means nothing
        /// is saved. Only the first capture is kept until a restore clears it, so a second ear's
        /// setup cannot overwrite the original values with REM values.
        /// </summary>
        StimulusTypes? _CachedStimulusType;
        CouplerTypes? _CachedCouplerType;

        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceGains DeviceGains { get; set; }

        private IProgramWrapper _InstrumentProgramRight;
        private IProgramWrapper _InstrumentProgramLeft;
        /// <summary>
        /// Keyed by ear. An entry exists only after the borrowed-program path has run for that
        /// side. Its value can be null when a repeated setup cleared it and no program with the
        /// requested index was found.
        /// </summary>
        private Dictionary<EarSide, CachedProgramData> _CachedProgramData = new Dictionary<EarSide, CachedProgramData>();

        /// <summary>
        /// Resolved through FittingFramework on every access, so it is null while FittingFramework
        /// is null.
        /// </summary>
        private IFittingAPIFeaturesHandler FeaturesHandler
        {
            get
            {
                return FittingFramework?.Features;
            }
        }

        private IFittingAPIProgramsHandler ProgramsHandler
        {
            get
            {
                return FittingFramework?.Programs;
            }
        }
        private ResPreferences.IPreferenceService _PreferenceService;
        /// <summary>
        /// Loaded from JSON preferences by InitializeCurvesFromPreferences and null until then.
        /// Each new RemProgram gets a reference to these same instances, not a copy.
        /// </summary>
        private List<int> _AppliedFrequencies;
        private Dictionary<short, MinMaxTolerance> _OpenTolerance;
        private Dictionary<short, MinMaxTolerance> _StandardTolerance;

        /// <summary>
        /// Memo flags for AnyRemModuleUpToDate. Only that method writes them, so once the set flag
        /// is true the result is reused for the life of this handler.
        /// </summary>
        private bool _IsRemModulesUpToDateSet = false;
        private bool _IsRemModulesUpToDate = false;

        public IRemProgram RemProgramRight { get; private set; }
        public IRemProgram RemProgramLeft { get; private set; }
        public int RemProgramIndex => _RemProgramIndex;

        public IAutoREMConfiguration AutoREMConfiguration { get; set; }

        /// <summary>
        /// Per-algorithm-package speech-weighted noise offsets held by the session.
        /// CalculateResponseTargets adds them on top of the input level in dB.
        /// </summary>
        public Dictionary<AlgoPackage, CurveCollection> SpeechWeightedNoiseOutputOffsets
        {
            get
            {
                return Session.SpeechWeightedOutputOffsets;
            }
        }

        /// <summary>
        /// Resolves the three device interfaces once from DeviceManager. Later calls reuse these
        /// instances instead of looking them up again.
        /// </summary>
        internal FittingAPIREMHandler(FittingFrameWorkAPI fittingFrameworkAPI, ResPreferences.IPreferenceService preferenceService)
            : base(fittingFrameworkAPI)
        {
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceGains = DeviceManager.Get<IDeviceGains>();
            _PreferenceService = preferenceService;
        }

        /// <summary>
        /// Returns the existing REM program for the side unchanged if there is one, so
        /// CleanupRemProgram or DeleteRealEarMeasurementProgram must run before the side can be set
        /// up again. Both, None or a missing active product give null. A programIndex of -1 builds
        /// a dedicated program in slot 8; any other index borrows that program and caches its gains
        /// for restoring later.
        /// </summary>
        public async Task<IRemProgram> CreateAndSetupRealEarMeasurementProgram(EarSide side, int programIndex = -1, bool usePureToneTargets = false, TargetTypes targetType = TargetTypes.Normal)
        {
            if (side == EarSide.None || side == EarSide.Both)
                return null;

            // -1 is the only value that selects the dedicated REM slot; every other index takes
            // the borrowed-program branch.
            bool useREMProgram = true;
            if (programIndex != -1) useREMProgram = false;

            IRemProgram sideProgram = side == EarSide.Right ? RemProgramRight : RemProgramLeft;
            if (sideProgram == null)
            {
                // Without an active product for the side nothing is created, and sideProgram stays
                // null.
                ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    CurveCollection origTargets = null;
                    CurveCollection targets = null;
                    CurveCollection speechTargets = null;
                    IProgramWrapper instrumentProgram = null;

                    if (useREMProgram == true)
                    {
                        CyveZoLogger.Instance.Log("useREMProgram = true.", Category.Info);

                        // Real Ear Measurement - target program mode
                        instrumentProgram = ProgramsHandler.CreateREMProgram(side, RemProgramIndex);
                        // A creation failure throws before the stimulus, coupler or gains have
                        // been changed.
                        if (instrumentProgram == null) throw new InvalidOperationException("FittingAPIREMHandler.CreateAndSetupRealEarMeasurementProgram: The instrument program was not created as expected");

                        // The test environment is set on the new program before its gains are
                        // written further down.
                        await ProgramsHandler.SetRemTestEnvironmentForRemProgram(side);

                        // Domain-side program at the REM slot. If it is missing, the REM program
                        // gets no targets or tolerances, and InitializeCurves below receives null
                        // target collections.
                        Program p = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == RemProgramIndex) as Program;
                        sideProgram = new RemProgram(side, GetCurveConfiguration(), null);
                        if (p != null)
                        {
                            // The current values are saved before the overrides. The coupler is
                            // always set to 2cc, and usePureToneTargets chooses between pure-tone
                            // and soft stimulus.
                            CacheStimulusAndCouplerTypes();
                            Session.CouplerType = CouplerTypes._2CC;
                            if (usePureToneTargets)
                                Session.StimulusType = StimulusTypes.PureTone;
                            else
                                Session.StimulusType = StimulusTypes.Soft;

                            targets = p.Gains;
                            // Choice of target source by rule type. AudiogramPlus and BAFA use the
                            // display targets shifted by the REAG measurement offsets. NAL_RP and
                            // DSL use the display targets as they are. Any other rule supplies its
                            // own aided gain curves. A null rule throws with ForceLogoff severity.
                            IFittingRule fittingRule = side == EarSide.Right ? FittingAPIBase.FittingRuleRight : FittingAPIBase.FittingRuleLeft;
                            if (fittingRule == null)
                                throw new DFuseException("Fitting rule cannot be null", ExceptionSeverity.ForceLogoff, (int)ExceptionOwner.FittingFramework);
                            if (fittingRule is AudiogramPlus || fittingRule is BAFA)
                                sideProgram.AidedGainTargetCurves = GenerateDisplayAidedGainCurves(p.DisplayTargets);
                            else if (fittingRule is NAL_RP || fittingRule is DSL)
                                sideProgram.AidedGainTargetCurves = p.DisplayTargets;
                            else
                                sideProgram.AidedGainTargetCurves = fittingRule.AidedGainCurves;

                            // Aided response target curves is gain target curves adding corresponding noise
                            sideProgram.AidedResponseTargetCurves = this.CalculateResponseTargets(sideProgram.AidedGainTargetCurves, ap);

                            origTargets = p.DisplayTargets;
                            sideProgram.TargetType = targetType;
                            // The handler's tolerance and frequency collections are shared by
                            // reference. They stay null unless InitializeRemPreference ran before
                            // this call.
                            sideProgram.OpenTolerance = _OpenTolerance;
                            sideProgram.StandardTolerance = _StandardTolerance;
                            sideProgram.AppliedFrequencies = _AppliedFrequencies;
                            sideProgram.InitializeCurves(origTargets, speechTargets);
                        }

                        // The curves returned here are the starting gains written to the REM slot.
                        // SatisfyCurves.EndNone and a null last argument are passed through to
                        // DeviceGains.
                        targets = sideProgram.InitializeCurves(origTargets, speechTargets);
                        CurveCollection gains = await DeviceGains.SetGains(side, targets, RemProgramIndex, SatisfyCurves.EndNone, null).ConfigureAwait(false);

                        // StartProgramsAsync reads CurrentRightProgramIndex and
                        // CurrentLeftProgramIndex, so this side's current index must point at the
                        // REM slot before the start. The other ear's current index is sent
                        // unchanged.
                        this.SetCurrentProgramIndex(side, RemProgramIndex);

                        bool result = await DevicePrograms.StartProgramsAsync(side, CurrentRightProgramIndex, CurrentLeftProgramIndex);

                        // On a failed start the new device program is removed before throwing, so
                        // the slot is not left in use.
                        if (!result)
                        {
                            ProgramsHandler.RemoveProgram(instrumentProgram);
                            throw new InvalidOperationException("RemProgram.Constructor: Could not start REM program");
                        }

                        // Verify that we have the properties that will be needed
                        if (!instrumentProgram.PropertyExist("CompressorGain") || !instrumentProgram.PropertyExist("ReadCompressorGain"))
                        {
                            throw new DFuseException("FittingAPIREMHandler.CreateAndSetupRealEarMeasurementProgram: Instrument does not support a necessary property", ExceptionSeverity.Major, (int)ExceptionOwner.FittingFramework);
                        }
                    }
                    else
                    {
                        // cache the gains of the current program & use these gains for REM
                        if (_CachedProgramData.ContainsKey(side))
                        {
                            _CachedProgramData.Remove(side);
                            _CachedProgramData.Add(side, null);
                        }

                        Program p = null;
                        p = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == programIndex) as Program;
                        // Unlike the dedicated path, the RemProgram here is built on the borrowed
                        // domain program itself.
                        sideProgram = new RemProgram(side, GetCurveConfiguration(), p);

                        // Wrapper of the device program that already exists at programIndex. It
                        // becomes the target of later SetInstrumentGains writes.
                        instrumentProgram = ProgramsHandler.GetDeviceProgram(side, programIndex);

                        if (p != null)
                        {
                            CacheStimulusAndCouplerTypes();
                            Session.CouplerType = CouplerTypes._2CC;
                            if (usePureToneTargets)
                                Session.StimulusType = StimulusTypes.PureTone;
                            else
                                Session.StimulusType = StimulusTypes.Soft;

                            targets = p.Gains;
                            origTargets = p.DisplayTargets;
                            IFittingRule fittingRule = side == EarSide.Right ? FittingAPIBase.FittingRuleRight : FittingAPIBase.FittingRuleLeft;
                            if (fittingRule == null)
                                throw new DFuseException("Fitting rule cannot be null", ExceptionSeverity.ForceLogoff, (int)ExceptionOwner.FittingFramework);
                            if (fittingRule is AudiogramPlus || fittingRule is BAFA)
                                sideProgram.AidedGainTargetCurves = GenerateDisplayAidedGainCurves(p.DisplayTargets);
                            else if (fittingRule is NAL_RP || fittingRule is DSL)
                                sideProgram.AidedGainTargetCurves = origTargets;
                            else
                                sideProgram.AidedGainTargetCurves = fittingRule.AidedGainCurves;

                            sideProgram.AidedResponseTargetCurves = this.CalculateResponseTargets(sideProgram.AidedGainTargetCurves, ap);
                            sideProgram.TargetType = targetType;
                            sideProgram.OpenTolerance = _OpenTolerance;
                            sideProgram.StandardTolerance = _StandardTolerance;
                            sideProgram.AppliedFrequencies = _AppliedFrequencies;
                            sideProgram.InitializeCurves(origTargets, speechTargets);

                            // Saves the program's gains as they were before any REM change,
                            // together with its index. Cleanup writes them back, and
                            // SetInstrumentGains uses them as the reference gains.
                            _CachedProgramData[side] = new CachedProgramData(targets, programIndex);
                            this.SetCurrentProgramIndex(side, programIndex);
                        }
                    }

                    await ProgramsHandler.SetActiveProgramIndexAsync(side, programIndex, false);
                    SetCurrentProgramIndex(side, RemProgramIndex);

                    // Stores the REM program and instrument wrapper per ear. This is what later
                    // calls such as SetInstrumentGains and GetInstrumentGains look up by side.
                    if (sideProgram != null)
                    {
                        if (side == EarSide.Right)
                        {
                            RemProgramRight = sideProgram;
                            _InstrumentProgramRight = instrumentProgram;
                        }

                        if (side == EarSide.Left)
                        {
                            RemProgramLeft = sideProgram;
                            _InstrumentProgramLeft = instrumentProgram;
                        }
                    }
                }
            }

            return sideProgram;
        }

        /// <summary>
        /// Both runs Right then Left. The first call restores stimulus and coupler and clears the
        /// saved values, so the second finds nothing to restore. If a device program exists in the
        /// REM slot, the dedicated path is assumed and that program is removed. Otherwise the
        /// borrowed program's cached gains are written back. The REM program reference for the side
        /// is then cleared.
        /// </summary>
        public async Task CleanupRemProgram(EarSide side)
        {
            if (side == EarSide.Both)
            {
                await CleanupRemProgram(EarSide.Right);
                await CleanupRemProgram(EarSide.Left);
                return;
            }

            RestoreStimulusAndCouplerTypes();

            var pws = ProgramsHandler.GetDeviceProgram(side, RemProgramIndex);

            if (pws != null)
            {
                ProgramsHandler.RemoveProgram(pws);
            }
            else
            {
                await RestoreGainsFromCachedProgram(side);
            }

            if (side.ContainsSide(EarSide.Right))
                RemProgramRight = null;

            if (side.ContainsSide(EarSide.Left))
                RemProgramLeft = null;
        }

        /// <summary>
        /// Gets the product's REMTest features for the side and applies each one's default value to
        /// the matching property of the given device program. A feature is skipped when it is null,
        /// when the program lacks its RatatoskID property, or when that property is missing or
        /// disabled. No features at all disposes the handler and throws NotSupportedException.
        /// </summary>
        public void InitializeFeatures(EarSide side, IProgramWrapper instrumentProgram)
        {
            // set features
            IEnumerable<IFeature> features = GetActiveProdFeaturesByID(side, "REMTest");
            if (features == null || !features.Any())
            {
                Dispose();
                throw new NotSupportedException("RemProgram.InitializeFeatures: REM program is not supported for this product");
            }

            // get the features of the current actual PWS program
            foreach (IFeature feature in features)
            {
                if (feature == null)
                    continue;

                if (!instrumentProgram.PropertyExist(feature.RatatoskID))
                    continue;

                string value = GetFeatureValueObject(feature.DefaultFeatureValue);
                // Example: an IFeatureValue default is written as its RatatoskID string. An int
                // default of 3 gives a null string, but its type is not object, so 3 is written. A
                // plain object instance, or a null default, is skipped.
                if (value != null ||
                    (feature.DefaultFeatureValue != null &&
                     feature.DefaultFeatureValue.GetType() != typeof(object)))
                {
                    IPropertyWrapper property = instrumentProgram.GetProperty(feature.RatatoskID);
                    if (property != null && property.IsEnabled())
                    {
                        bool bOk = property.Set(value == null
                            ? feature.DefaultFeatureValue
                            : value);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless _CachedProgramData has a key for the side. When the key exists,
        /// stimulus and coupler are restored even if the cached value is null. The cache entry is
        /// kept afterwards; RemoveCachedProgramData is what removes it.
        /// </summary>
        public async Task RestoreGainsFromCachedProgram(EarSide side)
        {
            CachedProgramData cachedProgramData = null;
            if (_CachedProgramData.ContainsKey(side))
            {
                RestoreStimulusAndCouplerTypes();

                _CachedProgramData.TryGetValue(side, out cachedProgramData);
                if (cachedProgramData != null)
                {
                    ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
                    if (ap != null)
                    {
                        Program p = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == cachedProgramData.ProgramIndex) as Program;

                        //Disable target fitted to gain during restoring gains
                        if (p != null)
                        {
                            // IsTargetFittedToGain is switched off only while the cached gains are
                            // written, then set back to its previous value.
                            var bis = p.IsTargetFittedToGain;
                            p.IsTargetFittedToGain = false;

                            // Set the PWS program to the last known gains
                            await FittingFramework.Gain.SetGains(side, cachedProgramData.Gains, cachedProgramData.ProgramIndex, SatisfyCurves.EndNone, true);
                            
                            p.IsTargetFittedToGain = bis;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For a single ear, finds the domain program at programIndex and re-applies each of its
        /// features to that same index. Each call is awaited in turn, and false is passed as the
        /// last argument.
        /// </summary>
        private async Task CopyFeatures(EarSide side, IProgramWrapper remProgram, int programIndex)
        {
            ActiveProduct ap = (side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct) as ActiveProduct;
            if (ap != null)
            {
                Program p = null;
                if (side.IsMonaural())
                {
                    p = ap.AllPrograms.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;
                }

                foreach (IFeature feature in p.Features)
                {
                    await FeaturesHandler.SetFeatureOnProgram(side,
                                        programIndex,
                                        feature.FeatureID,
                                        feature.FeatureValue,
                                        false);
                }
            }
        }

        /// <summary>
        /// Returns the RatatoskID when the value's runtime type name ends with "FeatureValue". Any
        /// other value, including null, gives null.
        /// </summary>
        private string GetFeatureValueObject(object value)
        {
            if (value == null)
                return null;

            string strValue = null;
            if (value.GetType().Name.EndsWith(FeatureValueString))
            {
                IFeatureValue featureValue = value as IFeatureValue;
                return featureValue.RatatoskID;
            }

            return strValue;
        }

        /// <summary>
        /// Reads the gains from the stored device wrapper, not from the domain program. They are
        /// put into a new collection, and power bands are applied using the session curve
        /// configuration. Both, None or no stored wrapper give null, and an empty read from the
        /// device throws with Major severity.
        /// </summary>
        public CyveZo.XPlatform.Curves.CurveCollection GetInstrumentGains(EarSide side)
        {
            if ((side == EarSide.Both) || (side == EarSide.None))
                return null;

            IProgramWrapper instrumentProgram = (side == EarSide.Right) ? _InstrumentProgramRight : _InstrumentProgramLeft;
            if (instrumentProgram == null)
                return null;

            CyveZo.XPlatform.Curves.CurveCollection gains = this.ProgramsHandler.GetInstrumentGains(instrumentProgram);

            if (gains != null)
            {
                CyveZo.XPlatform.Curves.CurveCollection gainsCopy = new CyveZo.XPlatform.Curves.CurveCollection();
                foreach (IDomainCurve curve in gains)
                {
                    gainsCopy.Add(curve);
                }

                return RemCurveHandler.ApplyPowerBands(gainsCopy, GetCurveConfiguration());
            }

            throw new DFuseException("RemProgram.GetInstrumentGains: Did not get gains from the instrument.", ExceptionSeverity.Major, (int)ExceptionOwner.FittingFramework);
        }

        /// <summary>
        /// Targets come from the session's fitting rule manager and only for a single ear. Any
        /// other side, or a missing manager, gives null.
        /// </summary>
        public CyveZo.XPlatform.Curves.CurveCollection GetRemTargets(EarSide side)
        {
            CyveZo.XPlatform.Curves.CurveCollection remTargets = null;

            if (side.IsMonaural() && this.Session.FittingRuleManager != null)
            {
                remTargets = this.Session.FittingRuleManager.GetTargets(side);
            }

            return remTargets;
        }

        /// <summary>
        /// Applies the active product's speech-weighted offsets to the REM targets, then picks the
        /// curve for the requested input level. A clone of that curve is returned, so callers can
        /// change it without touching the collection.
        /// </summary>
        public CyveZo.XPlatform.Curves.DomainCurve GetTargetCurve(EarSide side, CyveZo.XPlatform.Common.InputLevel inputLevel)
        {
            DomainCurve targetCurve = null;
            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    CurveCollection curves = GetRemTargets(side);
                    ap.ApplySpeechWeightedOffsets(curves);
                    DomainCurve clone = curves.GetCurveByInputLevel(inputLevel) as DomainCurve;
                    targetCurve = clone.Clone() as DomainCurve;
                }
            }

            return targetCurve;
        }

        public PowerBands GetCurveConfiguration()
        {
            return this.Session.CurveConfiguration;
        }

        /// <summary>
        /// Both directions go through overloads of PowerBandAndInputLevelToDecibels, using the
        /// session's current curve configuration.
        /// </summary>
        public int InputLevelToDecibels(CyveZo.XPlatform.Common.InputLevel inputLevel)
        {
            return PowerBandAndInputLevelToDecibels(this.Session.CurveConfiguration, inputLevel);
        }

        public InputLevel DecibelsToInputLevel(int decibels)
        {
            return PowerBandAndInputLevelToDecibels(this.Session.CurveConfiguration, decibels);
        }

        /// <summary>
        /// Single-level power bands map to a fixed dB whatever the input level; Moderate bands give
        /// 50/65/80 dB and ThreePowerBands_507090 50/70/90 dB for Soft/Medium/Loud. Unknown bands give 0.
        /// </summary>
        public int PowerBandAndInputLevelToDecibels(CyveZo.XPlatform.Common.PowerBands powerBand, InputLevel inputLevel)
        {
            int decibels = 0;
            switch (powerBand)
            {
                // Wl4Wi70_Class3 has no dB value and gives 0, the same as an unknown band.
                case PowerBands.Wl4Wi70_Class3:
                    decibels = 0;
                    break;
                case PowerBands.OnePowerBand_50:
                    decibels = 50;
                    break;
                case PowerBands.OnePowerBand_65:
                    decibels = 65;
                    break;
                case PowerBands.OnePowerBand_70:
                    decibels = 70;
                    break;
                case PowerBands.OnePowerBand_80:
                    decibels = 80;
                    break;
                // ThreePowerBands_506580 and Moderate2MP share the 50/65/80 mapping. Inside the
                // three-level bands, a level other than Soft, Medium or Loud gives 0.
                case PowerBands.ThreePowerBands_506580:
                    switch (inputLevel)
                    {
                        case InputLevel.Soft:
                            decibels = 50;
                            break;
                        case InputLevel.Medium:
                            decibels = 65;
                            break;
                        case InputLevel.Loud:
                            decibels = 80;
                            break;
                        default:
                            decibels = 0;
                            break;
                    }
                    break;
                case PowerBands.Moderate2MP:
                    switch (inputLevel)
                    {
                        case InputLevel.Soft:
                            decibels = 50;
                            break;
                        case InputLevel.Medium:
                            decibels = 65;
                            break;
                        case InputLevel.Loud:
                            decibels = 80;
                            break;
                        default:
                            decibels = 0;
                            break;
                    }
                    break;
                case PowerBands.OnePowerBand_90:
                    decibels = 90;
                    break;
                case PowerBands.ThreePowerBands_507090:
                    switch (inputLevel)
                    {
                        case InputLevel.Soft:
                            decibels = 50;
                            break;
                        case InputLevel.Medium:
                            decibels = 70;
                            break;
                        case InputLevel.Loud:
                            decibels = 90;
                            break;
                        default:
                            decibels = 0;
                            break;
                    }
                    break;
                default:
                    decibels = 0;
                    break;
            }

            return decibels;
        }

        /// <summary>
        /// Ignores powerBand and maps by dB alone: 50 gives Soft, 65 or 70 gives Medium, 80 or 90
        /// gives Loud, and anything else gives Unknown. Example: ThreePowerBands_507090 with Loud
        /// becomes 90, and 90 maps back to Loud. OnePowerBand_65 with any level becomes 65 and maps
        /// back to Medium, and 0 maps back to Unknown.
        /// </summary>
        public InputLevel PowerBandAndInputLevelToDecibels(CyveZo.XPlatform.Common.PowerBands powerBand, int decibels)
        {
            InputLevel level = InputLevel.Unknown;
            if (decibels == 50)
                level = InputLevel.Soft;
            else if (decibels == 65 || decibels == 70)
                level = InputLevel.Medium;
            else if (decibels == 80 || decibels == 90)
                level = InputLevel.Loud;

            return level;
        }

        /// <summary>
        /// Returns null for Both or None and for a null or empty id. Otherwise the features come
        /// from the features handler for that side.
        /// </summary>
        public IEnumerable<IFeature> GetActiveProdFeaturesByID(EarSide side, string id)
        {
            IEnumerable<IFeature> features = null;
            if (side.IsMonaural())
            {
                if (!String.IsNullOrEmpty(id))
                {
                    features = FeaturesHandler.GetFeatures(side, id);
                }
            }

            return features;
        }

        /// <summary>
        /// Returns false for Both or None, for a side that is not among the active product sides,
        /// or when the side has no active product. Otherwise the product applies its offsets to the
        /// collection passed in, and true is returned.
        /// </summary>
        public bool ApplySpeechWeightedOffsets(EarSide side, CyveZo.XPlatform.Curves.CurveCollection curve)
        {
            if (side == EarSide.Both || side == EarSide.None)
                return false;

            EarSide activeSide = FittingFramework.SessionProperties.GetActiveProductSide();
            if (!activeSide.ContainsSide(side))
                return false;

            IActiveProduct activeProd = Session.GetActiveProduct(side);
            if (activeProd == null)
                return false;

            activeProd.ApplySpeechWeightedOffsets(curve);

            return true;
        }

        /// <summary>
        /// A null input gives null. The offsets go onto a clone, so the caller's collection is not
        /// the one handed over. The clone is returned even when no offsets could be applied.
        /// </summary>
        public CyveZo.XPlatform.Curves.CurveCollection InitNApplySpeechWeightedOffsets(EarSide side, CyveZo.XPlatform.Curves.CurveCollection origTargets)
        {
            if (origTargets == null)
                return null;

            // Need to clone a copy of the original for REM
            CyveZo.XPlatform.Curves.CurveCollection targets = (CurveCollection)origTargets.Clone();

            ApplySpeechWeightedOffsets(side, targets);

            return targets;
        }

        /// <summary>
        /// Needs both the REM program and the device wrapper for the side, otherwise returns false.
        /// With bReset, Unknown and Medium go back to the initial gains, and Soft and Loud use the
        /// estimated medium curve, optionally clearing that level's estimation delta. Without
        /// bReset, a response is computed from the current device gains, and only when the side has
        /// a cache key. A null response gives false.
        /// </summary>
        public async Task<bool> SetInstrumentGains(EarSide side, IDomainCurve workingCurve, double minimumGainLimit, InputLevel inputLevel = InputLevel.Unknown, bool bReset = false, bool clearRemOffsets = true)
        {
            IRemProgram sideProgram = (side == EarSide.Right) ? RemProgramRight : RemProgramLeft;
            if (sideProgram == null)
                return false;

            IProgramWrapper instrumentProgram = (side == EarSide.Right) ? _InstrumentProgramRight : _InstrumentProgramLeft;
            if (instrumentProgram == null)
                return false;

            CyveZo.XPlatform.Curves.CurveCollection response = null;

            if (bReset)
            {
                // Input levels other than the four listed leave response null, so the method
                // returns false.
                switch (inputLevel)
                {
                    case InputLevel.Unknown:
                    case InputLevel.Medium:
                    {
                        response = sideProgram.ResetToInitialGains(clearRemOffsets);
                        break;
                    }

                    case InputLevel.Soft:
                    case InputLevel.Loud:
                    {
                        response = sideProgram.EstimatedMediumCurve;
                        if (clearRemOffsets == true)
                        {
                            // clear REM offsets
                            sideProgram.ResetEstimationDeltaCurve(inputLevel);
                        }

                        break;
                    }
                }
            }
            else
            {
                CyveZo.XPlatform.Curves.CurveCollection gains = GetInstrumentGains(side);
                if (gains == null)
                    return false;

                if (this._CachedProgramData?.ContainsKey(side) == true)
                {
                    // The cached value can be null, so null reference gains are passed in that
                    // case.
                    response = sideProgram.ResponseToApply(workingCurve as DomainCurve, gains,
                        _CachedProgramData[side]?.Gains, inputLevel, minimumGainLimit);
                }
            }

            if (response == null)
                return false;

            // Adjust gains to match starting point
            CurveCollection readGains = await SetInstrumentGainsMisc(side, response, instrumentProgram)
                .ConfigureAwait(false);

            // A fixed 111 ms pause after the write. Success means the write returned gains read
            // back from the device.
            await Task.Delay(111);

            return readGains != null;
        }

        /// <summary>
        /// Falls back to the stored wrapper when none is passed, and returns a completed null task
        /// for Both, None or no wrapper. The write always passes RemProgramIndex as the program
        /// index.
        /// </summary>
        private Task<CurveCollection> SetInstrumentGainsMisc(EarSide side, CurveCollection gains, IProgramWrapper sideProgram)
        {
            if (side == EarSide.Both || side == EarSide.None)
                return Task.FromResult<CurveCollection>(null);

            if (sideProgram == null)
                sideProgram = (side == EarSide.Right) ? _InstrumentProgramRight : _InstrumentProgramLeft;
            
            if (sideProgram == null)
                return Task.FromResult<CurveCollection>(null);

            return this.ProgramsHandler.SetGainsToInstrument(side, gains, sideProgram, RemProgramIndex);
        }

        /// <summary>
        /// Saves only when nothing is saved yet, so values captured before REM survive a second
        /// setup until RestoreStimulusAndCouplerTypes clears them.
        /// </summary>
        private void CacheStimulusAndCouplerTypes()
        {
            if (!_CachedStimulusType.HasValue)
                _CachedStimulusType = Session.StimulusType;

            if (!_CachedCouplerType.HasValue)
                _CachedCouplerType = Session.CouplerType;
        }

        /// <summary>
        /// Writes back each saved value and clears it, so a second call changes nothing.
        /// </summary>
        private void RestoreStimulusAndCouplerTypes()
        {
            if (_CachedStimulusType.HasValue)
            {
                Session.StimulusType = _CachedStimulusType.Value;
                _CachedStimulusType = null;
            }

            if (_CachedCouplerType.HasValue)
            {
                Session.CouplerType = _CachedCouplerType.Value;
                _CachedCouplerType = null;
            }
        }

        /// <summary>
        /// Works on a clone of the display targets. Frequencies are paired with REAG measurement
        /// offsets by position, and each curve point at an assigned frequency is raised by its
        /// offset. Example: if a frequency is paired with offset o, a point there at 20 dB becomes
        /// 20 + o. The offsets list must be at least as long as the frequency list.
        /// </summary>
        private CurveCollection GenerateDisplayAidedGainCurves(CurveCollection displayTargets)
        {
            CurveCollection curves = displayTargets.Clone() as CurveCollection;
            Dictionary<short, double> extendedFreqOffsets = new Dictionary<short, double>();
            int i = 0;
            foreach (short frequency in FittingRuleConstants.ExtendedTargetFrequencies)
            {
                extendedFreqOffsets.Add(frequency, FittingRuleConstants.REAGMeasurementOffsets[i++]);
            }

            foreach (DomainCurve curve in curves)
            {
                foreach (short frequency in extendedFreqOffsets.Keys)
                {
                    if (curve.CurvePoints != null && curve.AssignedFrequencies != null && curve.AssignedFrequencies.Contains(frequency))
                    {
                        IPoint point = curve.CurvePoints.FirstOrDefault(cp => cp.Frequency == frequency);
                        point.Intensity += extendedFreqOffsets[frequency];
                    }
                }
            }

            return curves;
        }

        /// <summary>
        /// Turns aided gain into aided response on a clone. Each point gains the input level in dB
        /// plus the speech-weighted offset at its frequency for the product's algorithm package.
        /// Without offsets for that package or level, only the dB is added. Example: a Medium curve
        /// under ThreePowerBands_506580, with a point at 20 dB and an offset of -3, gives 20 + 65 -
        /// 3 = 82.
        /// </summary>
        private CurveCollection CalculateResponseTargets(CurveCollection aidedGains, IActiveProduct activeProduct)
        {
            if (aidedGains == null || activeProduct == null)
                return null;

            CurveCollection responseCurves = aidedGains.Clone() as CurveCollection;
            foreach(IDomainCurve curve in responseCurves)
            {
                int decibel = InputLevelToDecibels(curve.SoundInputLevel);
                DomainCurve offsetCurve = SpeechWeightedNoiseOutputOffsets.GetValueOrDefault(
                    activeProduct.ProductStore.AlgoPackage)?.GetCurveByInputLevel(curve.SoundInputLevel) as DomainCurve;

                foreach (IPoint point in curve.CurvePoints)
                {
                    point.Intensity += offsetCurve != null ? (decibel + offsetCurve[point.Frequency]) : decibel;
                }
            }

            return responseCurves;
        }

        public bool IsDeviceMuted(EarSide side)
        {
            return FittingFramework.SessionProperties.GetIsMuted(side);
        }

        /// <summary>
        /// Removes the stored device program for the side and clears both of that side's
        /// references. The gain cache and the saved stimulus and coupler types are left as they
        /// are.
        /// </summary>
        public void DeleteRealEarMeasurementProgram(EarSide side)
        {
            if (side == EarSide.Both || side == EarSide.None)
                return;
            
            IProgramWrapper p = side == EarSide.Right ? _InstrumentProgramRight : _InstrumentProgramLeft;
            if (p == null)
                return;

            ProgramsHandler.RemoveProgram(p);

            if (side == EarSide.Right)
            {
                _InstrumentProgramRight = null;
                RemProgramRight = null;
            }
            else
            {
                _InstrumentProgramLeft = null;
                RemProgramLeft = null;
            }
        }

        private bool IsConnectedForRem(EarSide side)
        {
            // Counts as connected only when a connection exists, the connected ears overlap the
            // requested side, and the session is not one-side-connected with the other side
            // simulated.
            bool connected = FittingFramework?.Connection != null && 
                             !FittingFramework.Connection.ConnectedSide.ReturnIntersecting(side).IsNoEars() && 
                             !FittingFramework.SessionProperties.IsOneSideConnectedOneSideSimulated(); 

            if (!connected)
            {
                // Without a usable connection REM is allowed only if the "AutoremNoconnectionJallerix"
                // preference is true; a missing service or preference gives false.
                var value = FittingFramework?.PreferenceService?.GetValue<bool>("AutoremNoconnectionJallerix");
                return value.GetValueOrDefault();
            }

            return true;
        }

        public Task<bool> CanPerformRealEarMeasurement()
        {
            return CanPerformRealEarMeasurement(EarSide.Both);
        }

        /// <summary>
        /// True only when a host exists, the connection check passes, and the host is an IRemHost
        /// that reports REM as available. In every other case it returns false.
        /// </summary>
        public async Task<bool> CanPerformRealEarMeasurement(EarSide side)
        {
            bool canPerform = false;

            if (FittingFramework.HostHandler?.Host != null &&
                IsConnectedForRem(side))
            {
                if (FittingFramework.HostHandler.Host is IRemHost h)
                {
                    canPerform = await h.IsRemAvailable();
                }
            }

            return canPerform;
        }

        /// <summary>
        /// Expects a REM program to exist for each side included. Each side's offsets are applied
        /// to all of its programs, with true passed as the last argument.
        /// </summary>
        public async Task ApplyRemOffsetsToAllPrograms(EarSide side)
        {
            if (side.ContainsSide(EarSide.Right))
            {
                CurveCollection offsets = RemProgramRight.GetRemOffsets();
                IFittingAPIProgramsHandler programsHandler = ProgramsHandler;
                await programsHandler.ApplyRemOffsetsToAllPrograms(EarSide.Right, offsets, true);
            }

            if (side.ContainsSide(EarSide.Left))
            {
                CurveCollection offsets = RemProgramLeft.GetRemOffsets();
                IFittingAPIProgramsHandler programsHandler = ProgramsHandler;
                await programsHandler.ApplyRemOffsetsToAllPrograms(EarSide.Left, offsets, true);
            }
        }

        /// <summary>
        /// Sides without a REM program are skipped. Each included side's offsets go to the single
        /// given program index.
        /// </summary>
        public async Task ApplyRemOffsetsToProgram(EarSide side, int programIndex)
        {
            if (side.ContainsSide(EarSide.Right) && RemProgramRight != null)
            {
                CurveCollection offsets = RemProgramRight.GetRemOffsets();
                IFittingAPIProgramsHandler programsHandler = ProgramsHandler;
                await programsHandler.ApplRemOffsetsToProgram(EarSide.Right, offsets, programIndex, true);
            }

            if (side.ContainsSide(EarSide.Left) && RemProgramLeft != null)
            {
                CurveCollection offsets = RemProgramLeft.GetRemOffsets();
                IFittingAPIProgramsHandler programsHandler = ProgramsHandler;
                await programsHandler.ApplRemOffsetsToProgram(EarSide.Left, offsets, programIndex, true);
            }
        }

        /// <summary>
        /// Always false while Satisfy is enabled. A single ear needs an active product with
        /// non-empty REM offsets. Both needs at least one side with such offsets. After that, the
        /// answer is whatever CanPerformRealEarMeasurement returns for the same side.
        /// </summary>
        public Task<bool> CanResetToRealEarMeasurementCalculatedOffsets(EarSide side)
        {
            if (FittingFramework.Satisfy.IsSatisfyEnabled(EarSide.Both))
                return Task.FromResult(false);

            if (side.IsMonaural())
            {
                IActiveProduct activeProd = Session.GetActiveProduct(side);
                if (activeProd == null)
                    return Task.FromResult(false);

                if ((activeProd.RemOffsets == null) || (activeProd.RemOffsets.Count == 0))
                    return Task.FromResult(false);
            }
            else
            {
                var lsideActiveProduct = Session.GetActiveProduct(EarSide.Left);
                var rsideActiveProduct = Session.GetActiveProduct(EarSide.Right);
                if (lsideActiveProduct == null || lsideActiveProduct.RemOffsets == null || lsideActiveProduct.RemOffsets.Count == 0)
                {
                    if (rsideActiveProduct == null || rsideActiveProduct.RemOffsets == null || rsideActiveProduct.RemOffsets.Count == 0)
                        return Task.FromResult(false);
                }
            }

            return CanPerformRealEarMeasurement(side);
        }

        /// <summary>
        /// Both removes Left then Right and returns true if either side had an entry.
        /// </summary>
        public bool RemoveCachedProgramData(EarSide side)
        {
            bool removed = false;
            if (side == EarSide.Both)
            {
                removed = RemoveCachedProgramData(EarSide.Left);
                removed |= RemoveCachedProgramData(EarSide.Right);
                return removed;
            }

            removed = _CachedProgramData.Remove(side);
            return removed;
        }

        /// <summary>
        /// Loads tolerances and frequencies first. With module configurations and a RemDriverType
        /// preference present, it rebuilds the driver list from the connected modules that have a
        /// configuration and meet its minimum version. The current selection is kept if it is still
        /// listed; otherwise the first remaining driver is selected. With no host or no modules,
        /// the list and the selected value are cleared.
        /// </summary>
        public async Task InitializeRemPreference()
        {
            InitializeCurvesFromPreferences();
            var autoRemConfiguration = AutoREMConfiguration as AutoREMConfiguration;

            if (autoRemConfiguration?.ModuleConfigurations != null)
            {
                var driverConf = _PreferenceService?.GetPreference("RemDriverType");
                if (driverConf != null)
                {
                    var remHost = HostHandler?.Host as IRemHost;
                    var modules = remHost != null ? await remHost.GetImc2Modules() : null;
                    if (modules != null && modules.Any())
                    {
                        ResPreferences.PreferenceValue driverToUse = null;
                        var values = new List<ResPreferences.PreferenceValue>();
                        foreach (var module in modules)
                        {
                            if (string.IsNullOrWhiteSpace(module?.Name)) continue;

                            var moduleConfig = autoRemConfiguration?.ModuleConfigurations.FirstOrDefault(p => p?.Name == module.Name);
                            if (moduleConfig != null)
                            {
                                Version moduleMinVersion = null;
                                Version moduleVersion = null;

                                // Stays true when MinimumVersion is missing or cannot be parsed,
                                // so such modules are always listed.
                                bool versionOk = true;
                                try
                                {
                                    if (Version.TryParse(moduleConfig.MinimumVersion, out moduleMinVersion))
                                    {
                                        // Version is read through reflection from whatever runtime
                                        // type the module has. A null result makes the Split below
                                        // throw, and the catch then keeps the module.
                                        var version = module?.GetType()?.GetProperty("Version")?.GetValue(module, null)?.ToString();
                                        if (!Version.TryParse(version, out moduleVersion))
                                        {
                                            // Fallback, pick first number from version string. Some modules has extra text like "Modelname Version 0.1.2.5" 
                                            string[] splitValues = version.Split(' ');

                                            // It could also be X.Y.Z.V+, in this instance, treat the string as X.Y.Z.V, so call this to make it easier: X.Y.Z.0
                                            string[] split = splitValues[0].Split('.');
                                            int[] intSplit = new int[4]; // X.Y.Z.V
                                            for (int i = 0; i < Math.Min(split.Length, intSplit.Length); i++)
                                            {
                                                if (!int.TryParse(split[i], out int currNum))
                                                {
                                                    // Assume number ended
                                                    break;
                                                }

                                                intSplit[i] = currNum;
                                            }

                                            moduleVersion = new Version(intSplit[0], intSplit[1], intSplit[2], intSplit[3]);
                                        }

                                        // If a module reports a version that is less than x, we do not include it as selectable driver
                                        versionOk = moduleVersion.CompareTo(moduleMinVersion) >= 0;
                                    }
                                }
                                catch
                                {
                                    // Version control failed. Let the module be available
                                    versionOk = true;
                                }

                                if (versionOk)
                                {
                                    ResPreferences.PreferenceValue value = null;
                                    //Check config from client side
                                    if (module?.Name == driverConf.Value)
                                    {
                                        value = driverConf.GetPreferenceValue();
                                    }

                                    if ((module?.Name != driverConf.Value) || (value == null))
                                    {
                                        value = new ResPreferences.PreferenceValue
                                        {
                                            Id = module.Name,
                                            NameId = new ResPreferences.NameID
                                            {
                                                Id = module.Name
                                            }
                                        };
                                    }
                                    values.Add(value);
                                    // The first kept value whose Id equals the current selection
                                    // becomes the driver to keep.
                                    if (driverToUse == null && value.Id == driverConf.Value)
                                    {
                                        driverToUse = value;
                                    }
                                }
                            }
                        }

                        // The old choices are replaced in place. Initialize runs with the current
                        // value when it survived, or after switching to the first listed driver.
                        driverConf.Values.Clear();
                        driverConf.Values.AddRange(values);
                        if (driverToUse != null)
                        {
                            driverConf.Initialize();
                        }
                        else if (driverConf.Values != null && driverConf.Values.Count > 0)
                        {
                            driverConf.Value = driverConf.Values[0]?.Id;
                            driverConf.Initialize();
                        }
                    }
                    else
                    {
                        driverConf.Values?.Clear();
                        driverConf.Value = null;
                    }
                }
            }
        }

        // Checks whether any connected module meets its configured minimum version. The result is cached.
        public async Task<bool> AnyRemModuleUpToDate()
        {
            // A false result is cached too. The early return below for missing modules or
            // configuration sets no flag, so that case is checked again on the next call.
            if (_IsRemModulesUpToDateSet)
                return _IsRemModulesUpToDate;

            var remHost = HostHandler?.Host as IRemHost;
            IList<Module> modules = remHost != null ? await remHost.GetImc2Modules() : null;
            var autoRemConfiguration = AutoREMConfiguration as AutoREMConfiguration;
            if (modules == null || autoRemConfiguration?.ModuleConfigurations == null)
                return false;

            foreach (ModuleConfiguration config in autoRemConfiguration.ModuleConfigurations)
            {
                var module = modules.FirstOrDefault(m => m?.Name == config?.Name);
                if (module != null && 
                    !string.IsNullOrWhiteSpace(config.MinimumVersion) && 
                    Version.TryParse(config.MinimumVersion, out var version))
                {
                    // Run time dynamic .Version property because type is not known    
                    var moduleVersionValue = module.GetType().GetProperty("Version")?.GetValue(module, null)?.ToString();                    
                    if (!string.IsNullOrWhiteSpace(moduleVersionValue))
                    {
                        // Only the first space-separated word is parsed, and it must be a full
                        // version. Example: "2.4.1 build" gives 2.4.1 and can pass, while "3.x"
                        // fails and does not count.
                        var moduleVersion = moduleVersionValue.Split(' ').FirstOrDefault();
                        if (Version.TryParse(moduleVersion, out var currentModuleVersion) && 
                            currentModuleVersion.CompareTo(version) >= 0)
                        {
                            _IsRemModulesUpToDate = true;
                            _IsRemModulesUpToDateSet = true;
                            return true;
                        }
                    }
                }
            }

            _IsRemModulesUpToDate = false;
            _IsRemModulesUpToDateSet = true;
            return false;
        }

        /// <summary>
        /// Deserializes three JSON preferences into tolerance maps with short keys and a list of
        /// applied frequencies. A missing preference leaves the field's previous value, null on the
        /// first call.
        /// </summary>
        private void InitializeCurvesFromPreferences()
        {
            var openToleranceP = _PreferenceService.GetPreference("AutoREMOpenTolerance");
            if (openToleranceP != null)
            {
                _OpenTolerance = JsonConvert.DeserializeObject<Dictionary<short, MinMaxTolerance>>(openToleranceP.Value);
            }

            var standardToleranceP = _PreferenceService.GetPreference("AutoREMStandardTolerance");
            if (standardToleranceP != null)
            {
                _StandardTolerance = JsonConvert.DeserializeObject<Dictionary<short, MinMaxTolerance>>(standardToleranceP.Value);
            }

            var freqs = _PreferenceService.GetPreference("AutoREMAppliedFrequencies");
            if (freqs != null)
            {
                _AppliedFrequencies = JsonConvert.DeserializeObject<List<int>>(freqs.Value);
            }
        }
    }
}
