/*
 * Runs a real-ear measurement adjustment loop for one ear's instrument program. RemProgram gets
 * per-ear targets through RemCurveHandler and keeps two curve sets: speech-weighted targets for
 * comparing measured responses, and normalized targets that become the starting gains written to
 * the instrument's "CompressorGain" property. Each ApplyResponse reads the current gains back
 * through "ReadCompressorGain", adds the target-minus-response offset to every curve, and writes
 * them back. The same offset is added to a running delta curve, which GetRemOffsets expands into
 * one curve per input level. Gains and features are written during construction before the program
 * is started, and both gain properties are checked only after it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.RealEarMeasurement
{
    /// <summary>
    /// Holds the session and the input levels, and does the curve arithmetic for RemProgram; apart
    /// from those stored values, its methods keep no state between calls.
    /// </summary>
    public class RemCurveHandler
    {
        #region Private Members

        /// <summary>
        /// Tolerance, in the curves' intensity units, for a variance at a test frequency. For
        /// example, 4.9 and -4.9 pass, while 5.0 and -5.0 fail.
        /// </summary>
        private const double _AcceptableIntensityVariance = 5;

        /// <summary>
        /// Used only to reach the fitting rule manager in GetRemTargets.
        /// </summary>
        protected ISession _Session;
        /// <summary>
        /// The only frequencies EvaluateCurveResult checks. They are matched by exact double
        /// equality through Contains, so a variance point at 1000.5 is not checked.
        /// </summary>
        private readonly List<double> _TestFrequencies = new List<double> { 750, 1000, 2000, 4000 };

        private readonly ArgumentValidator _validator = new ArgumentValidator();

        #endregion

        #region Constructor

        /// <summary>
        /// The fittingRuleLevels list is stored by reference; GetRemTargets passes a fresh copy of
        /// it on each call.
        /// </summary>
        public RemCurveHandler(ISession session, InputLevels testInputLevel, IList<InputLevels> fittingRuleLevels)
        {
            _validator.VerifyNonNull(session, "RemCurveHandler.Constructor: Session can't be null");
            _validator.VerifyNonNull(fittingRuleLevels, "RemCurveHandler.Consturctor: fittingRuleLevels can't be null");
            _Session = session;
            TestInputLevel = testInputLevel;
            FittingRuleInputLevels = fittingRuleLevels;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies every offset point into five new curves for 50, 65, 70, 80 and 90 dB, so the same
        /// offset applies at every level. Each curve gets its own SysCurvePoint objects, so a later
        /// change to one level's points leaves the others alone. A null curve or null Pairs returns
        /// null instead of throwing.
        /// </summary>
        public virtual CurveCollection ExpandOffsetToOffsetCollection(SysCurve curveOffset)
        {
            if (curveOffset == null || curveOffset.Pairs == null)
            {
                return null;
            }
            var curve50 = new SysCurve(CurveTypes.UCL, InputLevels.DB50);
            var curve65 = new SysCurve(CurveTypes.UCL, InputLevels.DB65);
            var curve70 = new SysCurve(CurveTypes.UCL, InputLevels.DB70);
            var curve80 = new SysCurve(CurveTypes.UCL, InputLevels.DB80);
            var curve90 = new SysCurve(CurveTypes.UCL, InputLevels.DB90);
            foreach (var scp in curveOffset.Pairs.Values)
            {
                curve50.Pairs.Add(scp.Frequency, new SysCurvePoint(scp.Frequency, scp.Intensity));
                curve65.Pairs.Add(scp.Frequency, new SysCurvePoint(scp.Frequency, scp.Intensity));
                curve70.Pairs.Add(scp.Frequency, new SysCurvePoint(scp.Frequency, scp.Intensity));
                curve80.Pairs.Add(scp.Frequency, new SysCurvePoint(scp.Frequency, scp.Intensity));
                curve90.Pairs.Add(scp.Frequency, new SysCurvePoint(scp.Frequency, scp.Intensity));

            }
            var curveCollection = new CurveCollection
                {
                    curve50, 
                    curve65, 
                    curve70, 
                    curve80, 
                    curve90
                };
            return curveCollection;
        }

        /// <summary>
        /// Works in place on the given collection, so the caller's gains object loses curves. A
        /// null collection is ignored.
        /// </summary>
        public virtual void ConvertGainsToInstrumentGains(CurveCollection gains, PowerBands powerBands)
        {
            if (gains == null)
            {
                return;
            }
            // Each power band configuration keeps only the input level curves it uses and removes
            // the rest in place. For example, OnePowerBand_50 keeps only DB50, and ThreePowerBands_507090 keeps DB50, DB70 and
            // DB90. A value not listed here leaves the collection unchanged.
            switch (powerBands)
            {
                case PowerBands.OnePowerBand_50:
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB80);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
                case PowerBands.OnePowerBand_65:
                    RemoveCurveByInputLevel(gains, InputLevels.DB50);
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB80);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
                case PowerBands.OnePowerBand_70:
                    RemoveCurveByInputLevel(gains, InputLevels.DB50);
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB80);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
                case PowerBands.OnePowerBand_80:
                    RemoveCurveByInputLevel(gains, InputLevels.DB50);
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
                case PowerBands.OnePowerBand_90:
                    RemoveCurveByInputLevel(gains, InputLevels.DB50);
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB80);
                    break;
                case PowerBands.TwoPowerBands_5080:
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
                case PowerBands.ThreePowerBands_507090:
                    RemoveCurveByInputLevel(gains, InputLevels.DB65);
                    RemoveCurveByInputLevel(gains, InputLevels.DB80);
                    break;
                case PowerBands.ThreePowerBands_506580:
                    RemoveCurveByInputLevel(gains, InputLevels.DB70);
                    RemoveCurveByInputLevel(gains, InputLevels.DB90);
                    break;
            }
        }

        /// <summary>
        /// A level with no curve is skipped, so removing an absent level more than once is
        /// harmless.
        /// </summary>
        private void RemoveCurveByInputLevel(CurveCollection gains, InputLevels inputLevel)
        {
            if (gains == null)
            {
                return;
            }
            var curve = gains.GetCurveByInputLevel(inputLevel);
            if (curve != null)
            {
                gains.Remove(curve);
            }
        }

        /// <summary>
        /// Returns target minus actual as a new curve and leaves the target untouched by working on
        /// a clone. For example, a target of 30 and an actual of 27 at 1000 Hz give an offset of 3,
        /// so a positive value means the response is below target.
        /// </summary>
        public virtual SysCurve GetSysCurveOffset(SysCurve targetCurve, SysCurve actualCurve)
        {
            if (targetCurve == null || targetCurve.Pairs == null || actualCurve == null || actualCurve.Pairs == null)
            {
                throw new DFuseException("RemCurveHandler.GetSysCurveOffset: null initialCurve or finalCurve.", ExceptionSeverity.Intermediate);
            }
            var curveOffset = targetCurve.Clone();
            curveOffset.Subtract(actualCurve);
            return curveOffset;
        }

        /// <summary>
        /// Clamps a clone with Domain.Program.MakeGainsWithinCR, so the caller's display targets
        /// keep their original values. The null check catches a Clone result that is not a
        /// CurveCollection.
        /// </summary>
        public virtual CurveCollection GetNormalizedTargets(CurveCollection displayTargets)
        {
            if (displayTargets == null)
            {
                throw new ArgumentNullException("displayTargets", "RemCurveHandler.GetNormalizedTargets: has null displayTargets.");
            }
            CurveCollection normalizedTargets = displayTargets.Clone() as CurveCollection;
            if (normalizedTargets == null)
            {
                throw new DFuseException("RemCurveHandler.GetNormalizedTargets: normalizedTargets clone is null",
                                                                ExceptionSeverity.Intermediate);
            }
            Domain.Program.MakeGainsWithinCR(ref normalizedTargets);
            return normalizedTargets;
        }
        
        /// <summary>
        /// Besides nulls, this also rejects a delta with fewer than two points. For each point of
        /// each curve, it adds the delta value found at that point's frequency.
        /// </summary>
        public virtual CurveCollection ApplyOffsetToGains(CurveCollection gains, SysCurve curveDelta)
        {
            if (gains == null || curveDelta == null || curveDelta.Pairs.Count < 2)
            {
                throw new DFuseException("RemCurveHandler.ApplyOffsetToGains: gains or curveDelta is null.", ExceptionSeverity.Intermediate);
            }
            // The additions work on a clone, so the caller's collection is not changed.
            var outputGains = gains.Clone() as CurveCollection;
            foreach (var curve in outputGains)
            {
                foreach (var pair in curve.Pairs.Values)
                {
                    pair.Intensity = pair.Intensity + curveDelta[pair.Frequency];
                }
                // The floor is applied after all of a curve's points have been shifted. For
                // example, a gain of 12 with a delta of -15 becomes -3, then 0.
                curve.ApplyMinLimit(0);
            }
            return outputGains;
        }

        /// <summary>
        /// Returns false at the first test-frequency point outside the open range -5 to 5, and true
        /// otherwise. A curve with no points, or with none at the test frequencies, therefore
        /// passes.
        /// </summary>
        public virtual bool EvaluateCurveResult(SysCurve variance)
        {
            if (variance == null || variance.Pairs == null)
            {
                throw new DFuseException("RemCurveHandler.EvaluateCurveResult: variance curve null or empty.", ExceptionSeverity.Intermediate);
            }
            foreach (var scp in variance.Pairs.Values)
            {
                if (_TestFrequencies.Contains(scp.Frequency))
                {
                    if (scp.Intensity >= _AcceptableIntensityVariance || scp.Intensity <= -_AcceptableIntensityVariance)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
     
        public virtual CurveCollection GetRemTargets(EarSide side)
        {
            // Targets come per ear, so neither the "none" value nor the "both" value can select a
            // curve set.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                throw new DFuseException("RemCurveHandler.GetRemTargets: Ear side can't be none or both.", ExceptionSeverity.Intermediate);
            }
            // Passes a copy of the levels list, so the stored list cannot be changed through the
            // manager.
            return _Session.FittingRuleManager.GetTargets(side, new List<InputLevels>(FittingRuleInputLevels));
        }

        #endregion

        #region Properties

        public virtual InputLevels TestInputLevel { get; private set; }

        public virtual IList<InputLevels> FittingRuleInputLevels { get; private set; }

        #endregion

    }

    /// <summary>
    /// Owns one instrument program for the product's ear. Dispose deletes that program, so callers
    /// must dispose the object when the measurement ends.
    /// </summary>
    public sealed class RemProgram : IDisposable, IRemProgram
    {
        #region Private members

        /// <summary>
        /// Compared with the end of a value's runtime type name in GetFeatureValueObject.
        /// </summary>
        const string FeatureValueString = "FeatureValue";

        private readonly IRatatoskProgram _InstrumentProgram;
        private readonly PowerBands _PowerBands;
        private readonly IActiveProduct _ActiveProduct;
        private readonly RemCurveHandler _CurveHandler;

        private SysCurve _NormalizedTarget;
        /// <summary>
        /// Starting gains, which ResetToInitialGains writes back to the instrument.
        /// </summary>
        private CurveCollection _NormalizedTargets;
        /// <summary>
        /// Running sum of all applied offsets at the test level. It starts at zero and is zeroed
        /// again on reset.
        /// </summary>
        private SysCurve _Delta;
        private CurveCollection _SpeechTargets;
        /// <summary>
        /// Speech-weighted target at the test level. Every measured response is compared against
        /// it.
        /// </summary>
        private SysCurve _SpeechTarget;
        #endregion

        #region constructor
        public RemProgram(IActiveProduct activeProduct, RemCurveHandler curveHandler)
        {
            if (activeProduct == null || activeProduct.FrameWorkController == null)
            {
                throw new ArgumentNullException("activeProduct", "RemProgram.constructor: Instrument can't be null.");
            }
            if (curveHandler == null)
            {
                throw new ArgumentNullException("curveHandler", "RemProgram.constructor: curve handler can't be null.");
            }

            _ActiveProduct = activeProduct;
            EarSide = activeProduct.EarSide;
            _CurveHandler = curveHandler;
            // Read once. It is used to trim curves before writing and to select curves after
            // reading.
            _PowerBands = activeProduct.GetCurveConfiguration();
            _InstrumentProgram = activeProduct.FrameWorkController.CreateInstrumentProgram(activeProduct.EarSide);

            if (_InstrumentProgram == null)
            { 
                throw new InvalidOperationException("RemProgram.Constructor: The instrument program was not created as expected");
            }
            // InitializeCurves already writes gains and synchronizes before Start.
            // InitializeFeatures deletes the program and throws NotSupportedException when the
            // product has no "REMTest" features.
            InitializeCurves(activeProduct);
            InitializeFeatures(activeProduct);

            // On a failed start, the program is deleted before throwing so the instrument does not
            // keep it.
            if (_InstrumentProgram.Start() != CommunicationStatusMessage.Success)
            {
                _InstrumentProgram.Delete();
                throw new InvalidOperationException("RemProgram.Constructor: Could not start REM program");
            }
            // SetInsturmentGains and GetInstrumentGains depend on these two property names.
            if (!_InstrumentProgram.DoesPropertyExistOnProgram("CompressorGain") ||
                !_InstrumentProgram.DoesPropertyExistOnProgram("ReadCompressorGain")) 
            {
                throw new DFuseException("RemProgram.Constructor: Instrument does not support a necessary property", ExceptionSeverity.Intermediate);
            }
        }
        
        #endregion

        #region Public methods
        public event EventHandler<MuteEventArgs> MuteChanged;

        /// <summary>
        /// Throws for a null response. Otherwise returns whether target minus response stays within
        /// tolerance at every test frequency, logging each step.
        /// </summary>
        public bool IsResponseInRange(SysCurve response)
        {
            if (response == null || response.Pairs == null)
            {
                throw new DFuseException("RemProgram.IsResponseInRange: Response gains or targetsCurve is null", ExceptionSeverity.Intermediate);
            }

            Logger.LogDebugData("RemProgram.IsResponseInRange:", false);
            Logger.LogDebugData("Response: " + response.ToString(), false);
            Logger.LogDebugData("Speech Target: " + _SpeechTarget.ToString(), false);
            // The offset is target minus response.
            var variance = _CurveHandler.GetSysCurveOffset(_SpeechTarget, response);

            if (variance == null || variance.Pairs == null)
            {
                throw new DFuseException("RemProgram.IsResponseInRange: variance curve null or empty.", ExceptionSeverity.Intermediate);
            }

            Logger.LogDebugData("Varainces: " + variance.ToString(), false);
            var result = _CurveHandler.EvaluateCurveResult(variance);
            Logger.LogDebugData("Passed: " + result.ToString(), false);
            return result;
        }

        /// <summary>
        /// One adjustment step. It computes the offset, adds it to the running delta, reads the
        /// instrument's current gains, shifts and floors them, then writes them back. The error
        /// message reuses the IsResponseInRange name.
        /// </summary>
        public void ApplyResponse(SysCurve response)
        {
            if (response == null || response.Pairs == null)
            {
                throw new DFuseException("RemProgram.IsResponseInRange: Response gains or targetsCurve is null", ExceptionSeverity.Intermediate);
            }

            Logger.LogDebugData("RemProgram.ApplyResponse:", false);
            var curveOffset = _CurveHandler.GetSysCurveOffset(_SpeechTarget, response);
            // Accumulates offsets across calls. For example, +3 and then -1 at 1000 Hz leave the
            // delta at +2.
            _Delta.Add(curveOffset);
            // Reads what the instrument holds now, so each offset builds on the gains from the
            // previous step.
            var instrumentGains = GetInstrumentGains();
            var updatedGains = _CurveHandler.ApplyOffsetToGains(instrumentGains, curveOffset);
            SetInsturmentGains(updatedGains);
            Logger.LogDebugData("Response: " + response.ToString(), false);
            Logger.LogDebugData("TargetCurve: " + _SpeechTarget.ToString(), false);
            Logger.LogDebugData("Offset: " + curveOffset.ToString(), false);
            Logger.LogDebugData("Delta: " + _Delta.ToString(), false);
        }

        /// <summary>
        /// Expands the running delta into one identical curve per input level.
        /// </summary>
        public CurveCollection GetRemOffsets()
        {
            return _CurveHandler.ExpandOffsetToOffsetCollection(_Delta);
        }

        /// <summary>
        /// Writes the normalized starting gains again and zeroes the delta in place, so
        /// GetRemOffsets then reports no adjustment.
        /// </summary>
        public void ResetToInitialGains()
        {
            SetInsturmentGains(_NormalizedTargets);
            foreach (var scp in _Delta.Pairs.Values)
            {
                scp.Intensity = 0;
            }
        }

        /// <summary>
        /// Recomputes targets from the fitting rule manager on each call and adds the
        /// speech-weighted offsets, so it does not use or change the cached _SpeechTargets. It
        /// returns a clone, and returns null when the ear side is none or both.
        /// </summary>
        public SysCurve GetTargetCurve(InputLevels inputLevel)
        {
            SysCurve targetCurve = null;
            if (_ActiveProduct != null && EarSide != EarSide.NO_EARS && EarSide != EarSide.BOTH_EARS)
            {
                var targets = _CurveHandler.GetRemTargets(EarSide);
                var curveConfiguration = Domain.Program.GetCurveConfiguration(targets);
                _ActiveProduct.ApplySpeechWeightedOffsets(targets, curveConfiguration);
                targetCurve = targets.GetCurveByInputLevel(inputLevel).Clone();
            }
            return targetCurve;
        }
    
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Deletes the instrument program created in the constructor.
        /// </summary>
        public void Dispose()
        {
            _InstrumentProgram.Delete();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Clamps a clone with MakeGainsWithinCR and trims it to the power band configuration, so
        /// the caller's collection (for example _NormalizedTargets) keeps every level. It then
        /// converts the clone, sets "CompressorGain" and synchronizes. A null input or a failed
        /// clone makes this a silent no-op.
        /// </summary>
        private void SetInsturmentGains(CurveCollection gains)
        {
            if (gains == null)
            {
                return;
            }

            var clonedGains = gains.Clone() as CurveCollection;
            if (clonedGains == null)
            {
                return;
            }
            Domain.Program.MakeGainsWithinCR(ref clonedGains);
            _CurveHandler.ConvertGainsToInstrumentGains(clonedGains, _PowerBands);

            var algoGains = clonedGains.ToAlgoCurve();

            const string _layerName = "CompressorGain";
            var property = _InstrumentProgram.GetPropertyObject(_layerName);
            property.Set(algoGains);
            _InstrumentProgram.Synchronize();
        }
        
        private CurveCollection GetInstrumentGains()
        {
            const string _layerName = "ReadCompressorGain";
            // The cast yields null when the property value is not a Ratatosk.Numeric.Curve array,
            // and that case ends in the exception below.
            var curves = _InstrumentProgram.GetPropertyObject(_layerName).Get() as Ratatosk.Numeric.Curve[];

            if (curves != null)
            {
                var collection = curves.ToCurveCollection();
                // Filters the read curves by the same power band configuration used when writing.
                return collection.ApplyPowerBands(_PowerBands);
            }
            throw new DFuseException(
                "RemProgram.GetInstrumentGains: Did not get gains from the instrument.",
                                            ExceptionSeverity.Intermediate);
        }

        /// <summary>
        /// Builds both curve sets from one GetRemTargets result. The clone gets the speech-weighted
        /// offsets, while the unweighted original is what gets normalized into starting gains.
        /// </summary>
        private void InitializeCurves(IActiveProduct product)
        {
            // initialize targetsCurve and running delta curve
            var targets = _CurveHandler.GetRemTargets(EarSide);

            _SpeechTargets = (CurveCollection)targets.Clone();
            var curveConfiguration = Domain.Program.GetCurveConfiguration(_SpeechTargets);
            product.ApplySpeechWeightedOffsets(_SpeechTargets, curveConfiguration);
            var displayTarget = _SpeechTargets.GetCurveByInputLevel(TestInputLevel);
            if (displayTarget == null)
            {
                throw new DFuseException("RemProgram.InitializeCurves: system curve can't be null", ExceptionSeverity.Intermediate);
            }
            // A clone is exposed so outside edits cannot reach _SpeechTargets.
            DisplayTarget = displayTarget.Clone();
            var assignedFrequencies = displayTarget.AssignedFrequencies.ToArray();
            // The delta shares the display target's frequencies so later offsets line up point by
            // point. It uses the handler's test input level, and every point is set to zero next.
            _Delta = new SysCurve(assignedFrequencies, CurveTypes.UCL, _CurveHandler.TestInputLevel);
            foreach (var scp in _Delta.Pairs.Values)
            {
                scp.Intensity = 0;
            }

            _NormalizedTargets = _CurveHandler.GetNormalizedTargets(targets);
            if (_NormalizedTargets == null)
            {
                throw new DFuseException("RemProgram.InitializeCurves: Normalized Targets can not be null.", ExceptionSeverity.Intermediate);
            }
            _NormalizedTarget = _NormalizedTargets.GetCurveByInputLevel(TestInputLevel);
            if (_NormalizedTarget == null)
            {
                throw new DFuseException("RemProgram.InitializeCurves: Normalized Target SysCurve can not be null.", ExceptionSeverity.Intermediate);
            }
            if (_SpeechTargets == null)
            {
                throw new DFuseException("RemProgram.InitializeCurves: SpeechTargets Targets can not be null.", ExceptionSeverity.Intermediate);
            }
            _SpeechTarget = _SpeechTargets.GetCurveByInputLevel(TestInputLevel);
            if (_SpeechTarget == null)
            {
                throw new DFuseException("RemProgram.InitializeCurves: Normalized SpeechTarget SysCurve can not be null.", ExceptionSeverity.Intermediate);
            }
            // Writes the normalized targets as the instrument's starting gains.
            SetInsturmentGains(_NormalizedTargets);
        }

        /// <summary>
        /// For each "REMTest" feature, writes its default value to the program property with the
        /// same ID. Null features, missing properties, null values and disabled properties are
        /// skipped. Count() enumerates the sequence once just for the emptiness check.
        /// </summary>
        private void InitializeFeatures(IActiveProduct activeProduct)
        {
            IEnumerable<IFeature> features = activeProduct.GetFeatures("REMTest");
            if (features == null || features.Count() == 0)
            {
                // Deletes the instrument program before throwing, because the constructor will not
                // complete.
                Dispose();
                throw new NotSupportedException("RemProgram.InitializeFeatures: REM program is not supported for this product");
            }

            Logger.LogDebugData("----- Feature values being set for REM program:", false);

            foreach (IFeature currentFeature in features)
            {
                if (currentFeature != null && _InstrumentProgram.DoesPropertyExistOnProgram(currentFeature.RatatoskID))
                {
                    //we found the property in the program;what we need to do is set the action (which is a feature value) via the ratatoskid
                    var featureValue = GetFeatureValueObject(currentFeature.DefaultFeatureValue);
                    if (featureValue != null)
                    {
                        IRatatoskProperty featureProperty = _InstrumentProgram.GetPropertyObject(currentFeature.RatatoskID);

                        if (featureProperty != null && featureProperty.IsEnabled())
                        {
                            featureProperty.Set(featureValue);
                        }
                    }
                }
            }

            // A single synchronize sends all the feature values together.
            _InstrumentProgram.Synchronize();

            Logger.LogDebugData("----- Finished setting features values for REM program.", false);
        }

        /// <summary>
        /// Null passes through as null. A value whose runtime type name ends in "FeatureValue" is
        /// cast to FeatureValue and replaced by its RatatoskID; any other value is returned
        /// unchanged.
        /// </summary>
        private static object GetFeatureValueObject(object value)
        {
            if (value == null)
            {
                return null;
            }

            return value.GetType().Name.EndsWith(FeatureValueString) ? ((FeatureValue)value).RatatoskID : value;
        }

        #endregion

        #region Events
        /// <summary>
        /// Raises MuteChanged with the new state, and only when there are subscribers.
        /// </summary>
        void RaiseMuteChangedEvent(bool isMuted)
        {
            MuteEventArgs args = new MuteEventArgs(isMuted);

            if (MuteChanged != null)
            {
                MuteChanged(this, args);
            }
        }
    
        #endregion

        #region Properties
        public EarSide EarSide { get; private set; }

        public InputLevels TestInputLevel 
        {
            get { return _CurveHandler.TestInputLevel; }
        }

        /// <summary>
        /// Mute state lives on the active product. The setter raises MuteChanged on every
        /// assignment, even when the value does not change.
        /// </summary>
        public bool Mute 
        {
            get
            {
                return _ActiveProduct.Mute;
            }
            set
            {
                _ActiveProduct.Mute = value;
                RaiseMuteChangedEvent(value);
            }
        }

        public SysCurve DisplayTarget { get; private set; }
        #endregion
        
    }

    /// <summary>
    /// Carries the mute state that was just set, for MuteChanged subscribers.
    /// </summary>
    public class MuteEventArgs : EventArgs
    {
        public bool IsMuted { get; private set; }

        public MuteEventArgs(bool isMuted)
        {
            IsMuted = isMuted;
        }
    }

    /// <summary>
    /// Public surface of a REM program: mute control, test level and display target, response
    /// checking and applying, reset, offsets and disposal.
    /// </summary>
    public interface IRemProgram
    {
        #region Events

        event EventHandler<MuteEventArgs> MuteChanged;

        #endregion

        #region Properties

        bool Mute { get; set; }

        EarSide EarSide { get; }

        InputLevels TestInputLevel { get; }

        SysCurve DisplayTarget { get; }

        #endregion

        #region Public Methods

        bool IsResponseInRange(SysCurve response);

        void ApplyResponse(SysCurve response);

        void ResetToInitialGains();

        CurveCollection GetRemOffsets();

        void Dispose();

        SysCurve GetTargetCurve(InputLevels inputLevel);

        #endregion
    }

}
