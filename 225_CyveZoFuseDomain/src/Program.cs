/*
 * Represents one instrument program for one ear side. It holds the gain, response,
 * compression-ratio, MPO, MSG and TSG curves and an Environment of features, builds display and
 * output curves from them, and mirrors changes to the device through the framework controller.
 * Assigning a gain set runs SetGain, which corrects and clamps the curves, pushes them to the
 * controller and calls CalculateCR. ReloadResponses pulls responses from the controller through
 * SetResponses and then recomputes CR the same way. The main, Satisfy start and Satisfy current
 * sets share these paths, selected by a SatisfyCurves value. Fitting-rule target events and
 * environment changes rebuild display targets, initial gains and MPO, and text wizard solutions
 * apply feature changes and curve offsets.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DataStorage;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.TextBaseWizard;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace CyveZo.Fuse.Domain
{
    public class Program : DomainBase, IProgram
    {
        #region Field
        /// <summary>
        /// Resource key for the string service. UpdateProgramDisplayName uses the string it returns
        /// as the format passed to GetDisplayNameFromLocation.
        /// </summary>
        private const string ProgramPrefix = "4985";

        private readonly IFrameWorkController _FrameWorkController;
        private readonly ISession _Session;
        /// <summary>
        /// Backing field for Environment. The setter attaches the framework controller and program
        /// index to the environment's Features and detaches them from the previous one, so
        /// assignments should go through the property.
        /// </summary>
        private Environment _Environment;
        private readonly EarSide _Side;
        private ActiveProduct _Product;
        /// <summary>
        /// When true, the MPO setter and SetGain accept a value equal to the current one, and
        /// ApplyDSL5PedAdjustments may return true. PrevComprMode, ForceToReCalculateGains and
        /// SetCurrentProgramInRatatosk set it; the CurrentCompressionMode setter and the finally
        /// blocks of the other two clear it.
        /// </summary>
        private bool _IsForcedUpdate = false;
        private bool _IsInitialFitInProgress = false;
        private readonly IStringServiceManager _StringServiceManager;

        /// <summary>
        /// Largest gain drop in dB that MakeGainsWithinCR allows between adjacent input-level
        /// curves in the 50/70/90 layout.
        /// </summary>
        private const double POWERBAND_507080_INPUTLEVELS_GAIN_DIFF = 15;
        /// <summary>
        /// Gain-drop limit for the 50/80 layout in MakeGainsWithinCR. It is also the flat cap for
        /// LIN20 factory gains.
        /// </summary>
        private const double POWERBAND_5080_INPUTLEVELS_GAIN_DIFF = 20;
        /// <summary>
        /// Gain-drop limit for the 50/65/80 layout in MakeGainsWithinCR. It is also the flat cap
        /// for LIN10 factory gains.
        /// </summary>
        private const double POWERBAND_506580_INPUTLEVELS_GAIN_DIFF = 10;
        /// <summary>
        /// Index into DomainConstants.FeedbackCalculationCurve of the curve that
        /// SetupTsgOutputCurve subtracts from the TSG curve.
        /// </summary>
        private const int FEEDBACK_CALC_INDEX = 0;
        /// <summary>
        /// dB removed from the converted TSG curve before the INTENSITY_MIN floor. A converted
        /// point of 5 ends at -7, and a point of 0 drops to -12 and is then raised to -10.
        /// </summary>
        private const int TSG_DECREMENT = 12;
        private const int INTENSITY_MAX = 120;
        private const int INTENSITY_MIN = -10;
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor that sets only the session. _Product and _FrameWorkController stay null and
        /// _Side keeps its default value, so the curve and device methods that use them cannot work
        /// on an instance built this way.
        /// </summary>
        public Program(ISession session)
        {
            // Every other member uses the session without a null check, so a missing session is
            // rejected here.
            if (session == null)
            {
                throw new ArgumentNullException("session", "Session can not be null");
            }
            _Session = session;
            TsgEnabledDuringInitialFit = false;
        }

        /// <summary>
        /// Full constructor. It chains to the session constructor, stores product, side and
        /// controller, and registers a program slot for this index on the controller.
        /// </summary>
        public Program(ActiveProduct product, ISession session, IFrameWorkController frameworkController, int programIndex)
            : this(session)
        {
            ProgramIndex = programIndex;
            _Product = product;
            _Side = _Product.EarSide;
            _FrameWorkController = frameworkController;
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
            if (_FrameWorkController != null && _Product != null)
            {
                // Creates the matching program slot on the instrument side. It is skipped when the
                // controller or product is null, so such a Program exists only in memory.
                _FrameWorkController.CreateInstrumentProgram(_Side, programIndex);
            }
            TsgEnabledDuringInitialFit = false;
            // Clock ticks plus a random non-negative int. It gives an identity that differs
            // between programs created with the same index, including clones.
            _UniqueID = DateTime.Now.Ticks + new Random().Next();
        }

        #endregion Constructor

        #region Events
        public event EventHandler<EventArgs<Environment, Environment>> EnvironmentChanged;
        /// <summary>
        /// Copy invokes this with the source program's environment. Copy itself never assigns
        /// Environment, so whatever environment the program has afterwards comes from the handler.
        /// </summary>
        internal EventHandler<EventArgs<Environment>> OnEnvironmentRequest;
        /// <summary>
        /// OnValidateEnvironmentChanged invokes this on every assignment of a different, non-null
        /// environment instance, before EnvironmentChanged. It fires even when the new environment
        /// has the same ID.
        /// </summary>
        internal EventHandler<EventArgs<Environment, Environment>> ValidateEnvironmentChanged;
        public event EventHandler FittedEventHandler;
        #endregion Events

        #region Property(Public)

        public EarSide Side { get { return _Side; } }

        public short AuralMode { get; set; }

        public IFrameWorkController FrameWorkController { get { return _FrameWorkController; } }

        public bool TsgEnabledDuringInitialFit { get; set; }

        /// <summary>
        /// True only while SetCurrentProgramInRatatosk re-sends stored values to the framework for
        /// an unconnected product.
        /// </summary>
        public bool IsReloading { get; private set; }

        public short Limits { get; set; }

        public short Linked { get; set; }

        public ushort Location { get; set; }

        public short ScreenLinked { get; set; }
        private int _ProgramIndex;

        /// <summary>
        /// The setter pushes a new index into Environment.Features so feature writes target the
        /// right slot. Assigning the same value does nothing.
        /// </summary>
        public int ProgramIndex
        {
            get { return _ProgramIndex; }
            set
            {
                if (_ProgramIndex != value)
                {
                    _ProgramIndex = value;
                    OnProgramIndexChanged();
                }
            }
        }

        /// <summary>
        /// Maximum characters kept from each ';'-separated part of DisplayName: 10 by default and
        /// 27 for BLE or MFi products. Changing it does not re-truncate a name that is already
        /// stored.
        /// </summary>
        private int _ProgramDisplayNameLength = 10;

        public int ProgramDisplayNameLength
        {
            get { return _ProgramDisplayNameLength; }
            set
            {
                if (_ProgramDisplayNameLength != value)
                {
                    _ProgramDisplayNameLength = value;
                    this.NotifyChange("ProgramDisplayNameLength");
                }
            }
        }

        /// <summary>
        /// Last compression mode seen. A null value means none has been recorded yet, and then the
        /// next CurrentCompressionMode assignment does not force outputs to be recalculated.
        /// </summary>
        private CurveCompressionMode? _prevComprMode = null;
        /// <summary>
        /// Write-only. It rebuilds InitialGains for the given mode and raises _IsForcedUpdate,
        /// which stays raised until the next CurrentCompressionMode assignment clears it, so the
        /// two are meant to be set in that order.
        /// </summary>
        public CurveCompressionMode PrevComprMode
        {
            set
            {
                _prevComprMode = value;
                SetupInitialGain(_prevComprMode.Value);
                _IsForcedUpdate = true;
            }
        }

        public CurveCompressionMode CurrentCompressionMode
        {
            get { return CompressionModeManager.GetCompressionMode(this); }
            set
            {
                try
                {
                    // Outputs are forced to recalculate only when a previous mode is known and
                    // differs from the new one. For example, a previous mode A and a new mode B
                    // gives true, while no previous mode gives false.
                    bool forceRecalcOutputs = _prevComprMode.HasValue ? _prevComprMode.Value != value : false;
                    CompressionModeManager manager = new CompressionModeManager(this, _Session);
                    manager.SetCompressionMode(value, forceRecalcOutputs);
                    NotifyChange("CurrentCompressionMode");
                    // Reads the mode back through the getter, so the mode recorded is the one
                    // CompressionModeManager reports, not necessarily the value that was
                    // requested.
                    _prevComprMode = CurrentCompressionMode;
                }
                finally
                {
                    // Clears the forced flag even if SetCompressionMode throws, which ends the
                    // forced window opened by PrevComprMode.
                    _IsForcedUpdate = false;
                }
            }
        }
        /// <summary>
        /// The Environment setter fills this once, from NextCompressionMode, the first time any
        /// environment change happens while it is still null.
        /// </summary>
        public CurveCompressionMode? OriginalCompressionMode { get; set; }

        public bool IsDisabledAccessoryProgram { get; set; }

        /// <summary>
        /// Forcibly sets the MPO curves to the max instrument MPO values
        /// </summary>
        public void SetMPOToMax()
        {
            // Clearing MPO first makes the MPO setter see a difference from the clone of the
            // product maximum, so the curve is always re-sent. Without loaded maximum values the
            // method throws instead of leaving MPO unchanged.
            if (_Product != null && _Product.MaxMPOValues.Count > 0)
            {
                MPO.Clear();
                MPO = _Product.MaxMPOValues.Clone() as CurveCollection;
            }
            else
            {
                throw new DFuseException("SetMPOToMax: Active Product PopulateMaxMpo Values was not loaded properly.", ExceptionSeverity.Intermediate, -1);
            }
        }

        /// <summary>
        /// Returns a clone of the first product maximum-MPO curve, or null when the product is
        /// missing or has no such curves.
        /// </summary>
        private SysCurve GetMaximumPowerOutput()
        {
            SysCurve maxPowerMPOCurve = null;

            if (_Product != null && _Product.MaxMPOValues.Count > 0)
            {
                maxPowerMPOCurve = _Product.MaxMPOValues[0].Clone();
            }

            return maxPowerMPOCurve;
        }

        /// <summary>
        /// Starting MPO taken from the fitting rule by SetupInitialMPO. It is the base for
        /// InitializeMPO and DisplayTargetMPO, and because it is readonly it is cleared and
        /// refilled in place.
        /// </summary>
        private readonly CurveCollection _InitialMPO = new CurveCollection();
        private CurveCollection _MPO = new CurveCollection();
        /// <summary>
        /// The setter keeps only the MPOGain curve of the incoming collection and sends it to the
        /// controller. It runs when the value differs or an update is forced, but raises a change
        /// notification only for a real difference.
        /// </summary>
        [DataMember]
        public CurveCollection MPO
        {
            get { return _MPO; }
            set
            {
                bool isChanged = !_MPO.Equals(value);

                if (_MPO == null || isChanged || _IsForcedUpdate)
                {
                    _MPO.Clear();
                    SysCurve mposcurve = value.GetCurveByType(CurveTypes.MPOGain);

                    if (mposcurve != null)
                    {
                        // A curve with fewer points than the default gain frequencies is placed on
                        // the full default frequency grid and its values are copied in. Fuller
                        // curves are stored with their own frequency pairs.
                        if (mposcurve.AssignedFrequencies.Count < FittingRuleConstants.DefaultGainFrequencies.Count())
                        {
                            SysCurve _mposcurve = new SysCurve(FittingRuleConstants.DefaultGainFrequencies, CurveTypes.MPOGain);
                            _mposcurve.CopyValues(mposcurve);
                            _MPO.Add(_mposcurve);
                        }
                        else
                        {
                            _MPO.Add(new SysCurve(mposcurve.Pairs, CurveTypes.MPOGain));
                        }

                        // The device write is skipped while a temporary product is being built, so
                        // such programs only hold the curve in memory.
                        if (_FrameWorkController != null && !_FrameWorkController.IsTempProductCreationInProgress)
                        {
                            _FrameWorkController.SetMPO(_Side, ProgramIndex, _MPO);
                        }
                    }
                    if (isChanged)
                    {
                        NotifyChange("MPO");
                    }
                }
            }
        }

        /// <summary>
        /// The setter copies each incoming curve as a CR-typed curve into the existing collection,
        /// so the field keeps the same instance across assignments.
        /// </summary>
        private CurveCollection _CR = new CurveCollection();
        public CurveCollection CR
        {
            get { return _CR; }
            set
            {
                SetCR(_CR, value);
                NotifyChange("CR");
            }
        }

        private CurveCollection _SatisfyStartCR = new CurveCollection();
        public CurveCollection SatisfyStartCR
        {
            get { return _SatisfyStartCR; }
            private set
            {
                SetCR(_SatisfyStartCR, value);
                NotifyChange("SatisfyStartCR");
            }
        }

        private CurveCollection _SatisfyCurrentCR = new CurveCollection();
        public CurveCollection SatisfyCurrentCR
        {
            get { return _SatisfyCurrentCR; }
            private set
            {
                SetCR(_SatisfyCurrentCR, value);
                NotifyChange("SatisfyCurrentCR");
            }
        }

        /// <summary>
        /// Empties the target collection and refills it with CR-typed copies built from each source
        /// curve's pairs. The instance that callers hold keeps its identity.
        /// </summary>
        private void SetCR(CurveCollection cr, CurveCollection newCr)
        {
            cr.Clear();
            foreach (SysCurve cur in newCr)
            {
                cr.Add(new SysCurve(cur.Pairs, CurveTypes.CR));
            }
        }

        private CurveCollection _InitialGains = new CurveCollection();
        public CurveCollection InitialGains
        {
            get { return _InitialGains; }
            // The old collection is emptied before it is replaced by a clone. A null value
            // therefore leaves an empty collection rather than null.
            private set
            {
                _InitialGains.Clear();
                if (value != null)
                {
                    _InitialGains = value.Clone() as CurveCollection;
                }
                NotifyChange("InitialGains");
            }
        }

        private CurveCollection _SatisfyInitialStartGains = new CurveCollection();
        public CurveCollection SatisfyInitialStartGains
        {
            get { return _SatisfyInitialStartGains; }
            // Same replace-by-clone pattern as InitialGains. It does not go through SetGain, so
            // nothing is sent to the device and CR is not recalculated.
            set
            {
                _SatisfyInitialStartGains.Clear();
                if (value != null)
                {
                    _SatisfyInitialStartGains = value.Clone() as CurveCollection;
                }
                NotifyChange("SatisfyInitialStartGains");
            }
        }

        CurveCollection _Gains = new CurveCollection();
        /// <summary>
        /// Main gain set. Assignment goes through SetGain with EndNone, which corrects the curves,
        /// writes them to the device and recalculates CR. Change notification is raised only when
        /// SetGain reports that it stored the value.
        /// </summary>
        [DataMember]
        public CurveCollection Gains
        {
            get
            {
                return _Gains;
            }
            set
            {
                if (SetGain(ref _Gains, value, SatisfyCurves.EndNone))
                {
                    NotifyChange("Gains");
                }
            }
        }

        
        CurveCollection _SatisfyStartGains = new CurveCollection();
        /// <summary>
        /// Satisfy start gain set. SetGain writes it to the device with the Start identifier and
        /// recalculates SatisfyStartCR.
        /// </summary>
        [DataMember]
        public CurveCollection SatisfyStartGains
        {
            get
            {
                return _SatisfyStartGains;
            }
            set
            {
                if (SetGain(ref _SatisfyStartGains, value, SatisfyCurves.Start))
                {
                    NotifyChange("SatisfyStartGains");
                }
            }
        }
        CurveCollection _SatisfyCurrentGains = new CurveCollection();
        /// <summary>
        /// Satisfy current gains. SetGain stores them and recalculates SatisfyCurrentCR but never
        /// sends them to the controller; ForceToReCalculateGains fills them from the device.
        /// </summary>
        public CurveCollection SatisfyCurrentGains
        {
            get
            {
                return _SatisfyCurrentGains;
            }
            set
            {
                if (SetGain(ref _SatisfyCurrentGains, value, SatisfyCurves.Current))
                {
                    NotifyChange("SatisfyCurrentGains");
                }
            }
        }

        private CurveCollection _SpeechToPureTuneInitialFitOffsets = new CurveCollection();
        #endregion Property

        /// <summary>
        /// Sets the selected gain curve into a memory and in the instrument if the sound source is not an accessory
        /// </summary>
        /// <param name="gain">Selected gain curve</param>
        /// <param name="newGain">New Gain Curve</param>
        /// <param name="eCurves">Identifier in order to get the specific gain curve from application side</param>
        /// <returns>true or false depending if the new gain curve was set in the instrument</returns>
        private bool SetGain(ref CurveCollection gain, CurveCollection newGain, SatisfyCurves eCurves, bool shouldReapplyDSL5Offsets = false)
        {
            // Runs only when the value differs, the stored set is null, or an update is forced.
            // Within that, nothing happens while the session is reading from the device, and the
            // method returns false so callers skip notification.
            bool status = false;
            CurveCollection pCurvesToApply = new CurveCollection();
            if (gain == null || !gain.Equals(newGain) || _IsForcedUpdate)
            {
                if (!_Session.IsReadingFromDevice)
                {
                    CurveCollection newTempGain = new CurveCollection();
                    CurveCollection currentGain = gain.Clone();
                    // DSL v5 pediatric path, used only for a real change with forced or requested
                    // reapply. It trims to DSL frequencies, converts the curves between speech and
                    // pure tone, and subtracts the 2cc calibration offsets.
                    if (!gain.Equals(newGain) && ApplyDSL5PedAdjustments(shouldReapplyDSL5Offsets))
                    {
                        RemoveUnUsedFrequenciesFromCurve(ref newGain, FittingRuleConstants.DSLFrequencies);
                        //convert pure tone to speech for CNG3D
                        ConvertToPureToneFromSpeechCurveForPediatric(ref newGain);
                        AdjustDeviceCorfigFromCurve(ref newGain, true);
                    }
                    // Only Gain-typed curves survive; any other curve type in the incoming set is
                    // dropped from the stored result.
                    foreach (SysCurve curve in newGain.Where(c => c.Type == CurveTypes.Gain).ToList())
                    {
                        SysCurve correctedCurve = new SysCurve(curve.Pairs, curve.Type, curve.SoundInputLevel);
                        // Under pediatric correction, each gain curve is capped by the product
                        // maximum gain minus the correction curve for its input level.
                        GetCorrectedCurveForPediatrics(ref correctedCurve);

                        if (IsGainClampingEnabled())
                        {
                            correctedCurve.ApplyMaxLimit(_Product.MSGClampingCurve);
                        }

                        // Order matters here: clamp first, then round, then floor at 0. A value of
                        // 12.6 becomes 13, and a value of -3 becomes 0.
                        correctedCurve.ConvertToIntegers();
                        correctedCurve.ApplyMinLimit(0);
                        newTempGain.Add(correctedCurve);
                    }
                    // Replaces the caller's reference, for example the _Gains field, with a new
                    // collection. Code that kept the old collection instance does not see the new
                    // values.
                    gain = newTempGain;
                    // Current curves come from the device, so they are never written back. An
                    // empty result is not sent either.
                    if (_FrameWorkController != null && !_FrameWorkController.IsTempProductCreationInProgress && newTempGain.Any() && eCurves != SatisfyCurves.Current)
                    {
                        _FrameWorkController.SetGain(_Side, ProgramIndex, newTempGain, eCurves);
                    }
                    // Recomputes the CR set that matches eCurves from the new gains or the stored
                    // responses.
                    CalculateCR(eCurves);
                    status = true;
                }

            }
            return status;
        }

        /// <summary>
        /// Drops every point whose frequency is not in UsedFrequencies. It modifies the curves in
        /// place and does nothing for a null or empty collection or list.
        /// </summary>
        private void RemoveUnUsedFrequenciesFromCurve(ref CurveCollection OriginalCurve, double[] UsedFrequencies)
        {
            if (OriginalCurve == null || OriginalCurve.Count() < 1 || UsedFrequencies == null || UsedFrequencies.Count() < 1)
                return;

            foreach (var curve in OriginalCurve)
            {
                foreach (var freq in curve.AssignedFrequencies)
                {
                    if (!UsedFrequencies.Contains(freq))
                        curve.Pairs.Remove(freq);
                }
            }
        }

        /// <summary>
        /// If device is 2CC, Adjust the values to device calibration curves
        /// </summary>
        /// <param name="inputCurve"></param>
        private void AdjustDeviceCorfigFromCurve(ref CurveCollection inputCurve, bool isGainAdjust)
        {
            // Looks up the device calibration feature's ID and asks the controller for the
            // matching 2cc coupler offset curve. It then subtracts those offsets from gains, or
            // adds them to responses, at each PartialCorfigFrequencies point.
            string corfigName = string.Empty;

            if (_Product.HIFeatures.ContainsKey("DeviceCalibrationSetup") && _Product.HIFeatures["DeviceCalibrationSetup"].Value is FeatureValue)
            {
                corfigName = (_Product.HIFeatures["DeviceCalibrationSetup"].Value as FeatureValue).RatatoskID;
            }

            // Without an offset curve for this side and calibration, the input collection is left
            // untouched.
            SysCurve twoCorfig = _FrameWorkController.GetTwoCCCouplerOffsetCurve(_Side, corfigName);

            if (twoCorfig == null)
                return;

            CurveCollection calibratedNewCurves = new CurveCollection();
            foreach (var curve in inputCurve)
            {
                SysCurve calibratedNewCurve = new SysCurve(curve.Pairs, curve.Type, curve.SoundInputLevel);
                for (int i = 0; i < PartialCorfigFrequencies.Count(); i++)
                {
                    int freqCount = 0;
                    // Each frequency is turned into an int key. For example, 1500.0 becomes "1500"
                    // and then 1500, which indexes both the curve and the offset curve.
                    if (int.TryParse(PartialCorfigFrequencies[i].ToString(), out freqCount))
                    {
                        // Gains lose the coupler offset and responses gain it, so a gain that goes
                        // out and a response that comes back stay consistent. With an offset of 3
                        // at 1000, a gain of 20 becomes 17 and a response of 90 becomes 93.
                        if (isGainAdjust)
                            calibratedNewCurve[freqCount] -= twoCorfig[freqCount];
                        else
                            calibratedNewCurve[freqCount] += twoCorfig[freqCount];
                    }
                }
                calibratedNewCurves.Add(calibratedNewCurve);
            }
            inputCurve = calibratedNewCurves;
        }

        /// <summary>
        /// Calls the rule's speech/pure-tone conversion with direction 1 only under DSL v5
        /// pediatric correction; otherwise it returns an empty collection. Callers ignore the
        /// return value and use only whatever the call leaves in the ref argument.
        /// </summary>
        private CurveCollection ConvertToPureToneFromSpeechCurveForPediatric(ref CurveCollection curves)
        {
            CurveCollection convertedCurves = new CurveCollection();
            if (_FittingRule != null && _FittingRule.CorfigCorrection != null && _Session.ShouldApplyDSL5PediatricAgeCorrection())
            {
                convertedCurves = _FittingRule.ConvertSpeechAndPureTone(ref curves,
                    _Session.FittingRuleManager.DefaultPowerBandConfiguration, 1);
            }
            return convertedCurves;
        }

        /// <summary>
        /// Reverse direction, -1, for responses. A null or empty input returns null before any
        /// checks.
        /// </summary>
        private CurveCollection ConvertToSpeechFromPureToneResponseForPediatric(ref CurveCollection originalCollection)
        {
            if (originalCollection == null || originalCollection.Count() < 1)
                return null;

            CurveCollection convertedCurves = new CurveCollection();
            if (_FittingRule != null && _FittingRule.CorfigCorrection != null && _Session.ShouldApplyDSL5PediatricAgeCorrection())
            {
                convertedCurves = _FittingRule.ConvertSpeechAndPureTone(ref originalCollection,
                    _Session.FittingRuleManager.DefaultPowerBandConfiguration, -1);
            }
            return convertedCurves;
        }

        /// <summary>
        /// With a correction curve for the curve's input level, gain curves are capped by maximum
        /// gain minus the correction, and all other curve types get the correction added. Without
        /// pediatric correction the curve is unchanged.
        /// </summary>
        private void GetCorrectedCurveForPediatrics(ref SysCurve curveCorrected)
        {
            if (_FittingRule != null && _FittingRule.CorfigCorrection != null && _Session.ShouldApplyPediatricAgeCorrection(false))
            {
                SysCurve corfigCurve = _FittingRule.CorfigCorrection.GetCurveByInputLevel(curveCorrected.SoundInputLevel);

                if (corfigCurve != null)
                {
                    if (curveCorrected.Type == CurveTypes.Gain)
                    {
                        SysCurve maximumGain = _Product.MaximumGains.GetCurveByInputLevel(curveCorrected.SoundInputLevel);
                        if (maximumGain != null)
                        {
                            SysCurve correctedMaximumGain = maximumGain.Clone();
                            correctedMaximumGain.Subtract(corfigCurve);
                            curveCorrected.ApplyMaxLimit(correctedMaximumGain);
                        }
                    }
                    else
                    {
                        curveCorrected.Add(corfigCurve);
                    }
                }
            }
        }

        /// <summary>
        /// Main response set. The private setter runs SetResponses, which corrects and clamps
        /// incoming curves, and keeps the same collection instance.
        /// </summary>
        private CurveCollection _Responses = new CurveCollection();
        public CurveCollection Responses
        {
            get
            {
                return _Responses;
            }
            private set
            {
                SetResponses(_Responses, value);
                NotifyChange("Responses");
            }
        }

        private CurveCollection _SatisfyStartResponses = new CurveCollection();
        public CurveCollection SatisfyStartResponses
        {
            get
            {
                return _SatisfyStartResponses;
            }
            private set
            {
                SetResponses(_SatisfyStartResponses, value);
                NotifyChange("SatisfyStartResponses");
            }
        }

        private CurveCollection _SatisfyCurrentResponses = new CurveCollection();
        public CurveCollection SatisfyCurrentResponses
        {
            get
            {
                return _SatisfyCurrentResponses;
            }
            private set
            {
                SetResponses(_SatisfyCurrentResponses, value);
                NotifyChange("SatisfyCurrentResponses");
            }
        }

        /// <summary>
        /// Refills the given collection in place with corrected OE86db copies of newResponses.
        /// shouldReapplyDSL5Offsets can enable the DSL v5 pediatric conversion even without a
        /// forced update.
        /// </summary>
        private void SetResponses(CurveCollection responses, CurveCollection newResponses, bool shouldReapplyDSL5Offsets = false)
        {
            responses.Clear();
            foreach (var response in newResponses)
            {
                // Removes the 125, 7000 and 8000 Hz points from the incoming curves themselves, so
                // callers see these points gone from the collection they passed.
                if (response.Pairs.ContainsKey(125))
                    response.Pairs.Remove(125);

                if (response.Pairs.ContainsKey(7000))
                    response.Pairs.Remove(7000);

                if (response.Pairs.ContainsKey(8000))
                    response.Pairs.Remove(8000);
            }

            // The DSL path here runs in the opposite order to SetGain: convert speech/pure tone
            // with direction -1, add the 2cc offsets, and only then trim to DSL frequencies.
            if (!responses.Equals(newResponses) && ApplyDSL5PedAdjustments(shouldReapplyDSL5Offsets))
            {
                ConvertToSpeechFromPureToneResponseForPediatric(ref newResponses);
                AdjustDeviceCorfigFromCurve(ref newResponses, false);
                RemoveUnUsedFrequenciesFromCurve(ref newResponses, FittingRuleConstants.DSLFrequencies);
            }

            foreach (SysCurve curve in newResponses)
            {
                // Every stored response is re-typed OE86db, whatever type it came in with.
                SysCurve correctedCurve = new SysCurve(curve.Pairs, CurveTypes.OE86db, curve.SoundInputLevel);
                GetCorrectedCurveForPediatrics(ref correctedCurve);

                if (_Product != null && _Product.DisplayMaximumGains != null)
                {
                    // When gain clamping is on, the product's display clamping curve is the limit;
                    // otherwise the limit is the display maximum gain at the curve's input level.
                    // Rounding to integers happens only when such a limit exists.
                    SysCurve appliedMSG = IsGainClampingEnabled() ? _Product.DisplayMSGClampingCurve : _Product.DisplayMaximumGains.GetCurveByInputLevel(curve.SoundInputLevel);

                    if (appliedMSG != null)
                    {
                        // The limit is copied onto this curve's own frequencies so ApplyMaxLimit
                        // compares like points. Prepare is called on it before use.
                        SysCurve clonedMSGCurve = new SysCurve(curve.AssignedFrequencies.ToArray(), CurveTypes.OE86db);
                        clonedMSGCurve.CopyAssignedValues(appliedMSG);
                        clonedMSGCurve.Prepare();
                        correctedCurve.ApplyMaxLimit(clonedMSGCurve);
                        correctedCurve.ConvertToIntegers();
                    }
                }

                // Only with the HardCase coupler are responses floored at 0; other couplers keep
                // negative values.
                if (_Session.CouplerType != null)
                {
                    if (_Session.CouplerType.ID == CouplerTypes.HardCase.ToString())
                    {
                        correctedCurve.ApplyMinLimit(0);
                    }
                }
                responses.Add(correctedCurve);
            }
        }

        /// <summary>
        /// True only for a DSLv5 rule with the session's DSL v5 pediatric correction active, and
        /// only when the update is forced or the caller asks for a reapply.
        /// </summary>
        private bool ApplyDSL5PedAdjustments(bool shouldReapplyDSL5Offsets = false)
        {
            return _FittingRule is DSLv5 && _Session.ShouldApplyDSL5PediatricAgeCorrection()
                    && (_IsForcedUpdate || shouldReapplyDSL5Offsets);

        }

        #region Display Target Correction
        /// <summary>
        /// Built fresh on each read: clones of _InitialMPO with the rule's coupler MPO offsets
        /// added when the offsets have points, re-typed TargetMPO. It is empty before
        /// SetupInitialMPO has run.
        /// </summary>
        public CurveCollection DisplayTargetMPO
        {
            get
            {
                CurveCollection mpoCurvesToApply = new CurveCollection();

                if (_InitialMPO != null && _InitialMPO.Count > 0)
                {
                    foreach (SysCurve curve in _InitialMPO)
                    {
                        SysCurve mpoCurve = curve.Clone();
                        if (FittingRule != null && FittingRule.CouplerMPOOffsets != null &&
                            FittingRule.CouplerMPOOffsets.AssignedFrequencies.Count > 0)
                        {
                            mpoCurve.Add(FittingRule.CouplerMPOOffsets);
                        }
                        mpoCurve.Type = CurveTypes.TargetMPO;
                        mpoCurvesToApply.Add(mpoCurve);
                    }
                }
                return mpoCurvesToApply;
            }
        }

        /// <summary>
        /// Reads the boolean value of the environment's TSG.Enabled feature. Returns false when
        /// there is no environment or no such feature.
        /// </summary>
        public bool IsTsgEnabled()
        {
            bool tsgFeatureFlagEnabled = false;
            if (Environment != null)
            {
                IFeature tsgEnabledFeature = Environment.Features.Values.FirstOrDefault(x => x.ID == "TSG.Enabled");
                if (tsgEnabledFeature != null)
                {
                    tsgFeatureFlagEnabled = (bool)tsgEnabledFeature.Value;
                }
            }

            return tsgFeatureFlagEnabled;
        }
        #endregion

        #region DisplayMaxMPO

        /// <summary>
        /// Same construction as DisplayTargetMPO, but from the product maximum-MPO curves. It is
        /// empty when the product or its values are missing.
        /// </summary>
        public CurveCollection DisplayMaxMPO
        {
            get
            {
                CurveCollection MaxMPOCurvesToApply = new CurveCollection();
                if (_Product != null && _Product.MaxMPOValues.Count > 0)
                {
                    foreach (var curve in _Product.MaxMPOValues)
                    {
                        SysCurve mpoCurve = curve.Clone();
                        if (FittingRule != null && FittingRule.CouplerMPOOffsets != null &&
                            FittingRule.CouplerMPOOffsets.AssignedFrequencies.Count > 0)
                        {
                            mpoCurve.Add(FittingRule.CouplerMPOOffsets);
                        }
                        mpoCurve.Type = CurveTypes.TargetMPO;
                        MaxMPOCurvesToApply.Add(mpoCurve);
                    }
                }
                return MaxMPOCurvesToApply;
            }
        }
        #endregion

        #region DisplayMPO

        /// <summary>
        /// Current MPO shown with coupler MPO offsets, re-typed TargetMPO. A new collection is
        /// built on each read, so edits to it do not reach MPO.
        /// </summary>
        public CurveCollection DisplayMPO
        {
            get
            {
                CurveCollection MPOCurvesToApply = new CurveCollection();
                foreach (var curve in MPO)
                {
                    SysCurve mpoCurve = curve.Clone();
                    if (FittingRule != null && FittingRule.CouplerMPOOffsets != null &&
                        FittingRule.CouplerMPOOffsets.AssignedFrequencies.Count > 0)
                    {
                        mpoCurve.Add(FittingRule.CouplerMPOOffsets);
                    }
                    mpoCurve.Type = CurveTypes.TargetMPO;
                    MPOCurvesToApply.Add(mpoCurve);
                }
                return MPOCurvesToApply;
            }
        }
        #endregion
        #region Display Output Target

        /// <summary>
        /// Display targets converted to output level and typed Gain. When a target cannot be
        /// converted it is added unchanged, keeping one entry per target.
        /// </summary>
        public CurveCollection OutPutDisplayTargets
        {
            get
            {
                CurveCollection dataToReturn = new CurveCollection();
                if (DisplayTargets != null)
                {
                    foreach (SysCurve curve in this.DisplayTargets)
                    {
                        SysCurve addableCurve = ConvertToOutputCurve(curve);
                        if (addableCurve != null)
                        {
                            addableCurve.SoundInputLevel = curve.SoundInputLevel;
                            addableCurve.Type = CurveTypes.Gain;
                            dataToReturn.Add(addableCurve);
                        }
                        else
                        {
                            dataToReturn.Add(curve);
                        }
                    }
                }
                return dataToReturn;
            }
        }
        #endregion Display Output Target

        #region Ouput

        /// <summary>
        /// Provides Output Response of the instrument (iBFO Gain + Compressionmode RAU value - Coupler delay) 
        /// Returns response on adding Hiaids with Overall Correction factor
        ///  </summary>
        public CurveCollection Outputs
        {
            // Recomputed on every read from Responses; nothing is cached.
            get
            {
                return GetOutputs(Responses);
            }
        }

        /// <summary>
        /// Outputs for the Satisfy current responses, built the same way as Outputs.
        /// </summary>
        public CurveCollection SatisfyCurrentOutputs
        {
            get
            {
                return GetOutputs(SatisfyCurrentResponses);
            }
        }

        /// <summary>
        /// Converts each response with ConvertToOutputCurve and types the result OE86db. The
        /// original curve is kept when conversion returns null, which happens only without a
        /// fitting rule.
        /// </summary>
        private CurveCollection GetOutputs(CurveCollection responses)
        {
            CurveCollection outputs = new CurveCollection();
            foreach (SysCurve curve in responses)
            {
                SysCurve addableOutput = ConvertToOutputCurve(curve);
                if (addableOutput != null)
                {
                    outputs.Add(addableOutput);
                    // The level and type are set after Add; the collection holds the same curve
                    // object, so these changes still appear in the result.
                    addableOutput.SoundInputLevel = curve.SoundInputLevel;
                    addableOutput.Type = CurveTypes.OE86db;
                }
                else
                {
                    outputs.Add(curve);
                }
            }

            return outputs;
        }
        #endregion Output

        #region TsgOutPutCurveInDBSPL
        SysCurve _TsgOutPutCurveInDBSPL = null;
        /// <summary>
        /// Raw TSG curve in dB SPL as passed to SetupTsgOutputCurve. It can be set only internally
        /// or by Copy and Clone.
        /// </summary>
        public SysCurve TsgOutPutCurveInDBSPL
        {
            get { return _TsgOutPutCurveInDBSPL; }
            private set
            {
                _TsgOutPutCurveInDBSPL = value;
                NotifyChange("TsgOutPutCurveInDBSPL");
            }

        }

        /// <summary>
        /// Stores a clone of the TSG curve. It then derives the HL version by subtracting the
        /// feedback calculation curve, lowering by TSG_DECREMENT and flooring at INTENSITY_MIN. A
        /// null curve changes neither property.
        /// </summary>
        public void SetupTsgOutputCurve(SysCurve tsgCurve)
        {
            if (tsgCurve != null)
            {
                TsgOutPutCurveInDBSPL = tsgCurve.Clone();
                SysCurve tsgCurveInHL = tsgCurve.Clone();
                if (tsgCurveInHL != null)
                {
                    //Convert TSG(dBSPL) to HL and apply defaultcurvedecrement
                    tsgCurveInHL.Subtract(DomainConstants.FeedbackCalculationCurve[FEEDBACK_CALC_INDEX]);
                    tsgCurveInHL.Decrement(TSG_DECREMENT);
                    tsgCurveInHL.ApplyMinLimit(INTENSITY_MIN);
                    TsgOutputCurveInHL = tsgCurveInHL;
                }
            }
        }

        #endregion TsgOutPutCurveInDBSPL

        #region TsgOutputCurveInHL
        SysCurve _TsgOutputCurveInHL = null;
        /// <summary>
        /// HL form of the TSG curve produced by SetupTsgOutputCurve. Copy and Clone can also set
        /// it.
        /// </summary>
        public SysCurve TsgOutputCurveInHL
        {
            get
            {
                return _TsgOutputCurveInHL;
            }

            private set
            {
                _TsgOutputCurveInHL = value;
                NotifyChange("TsgOutputCurveInHL");
            }

        }
        #endregion
        #region MSGCurve
        private SysCurve _MSGCurve;
        /// <summary>
        /// Measured maximum stable gain curve. Its presence, together with the DFS feature, drives
        /// ShowMSGCurve and gain clamping. OnEnvironmentChanged loads it through the product.
        /// </summary>
        public SysCurve MSGCurve
        {
            get { return _MSGCurve; }
            set
            {
                _MSGCurve = value;
                NotifyChange("MSGCurve");
            }
        }
        /// <summary>
        /// Builds a display copy of MSGCurve on each read: coupler correction for non-HardCase
        /// couplers, speech-weighted offsets for speech stimulus, then rounding. It is null when no
        /// MSG curve is loaded.
        /// </summary>
        public SysCurve DisplayMSGCurve
        {
            get
            {
                SysCurve m2cCoupler = null;

                if (_MSGCurve != null)
                {
                    m2cCoupler = _MSGCurve.Clone();

                    if (m2cCoupler != null && _Product != null)
                    {
                        // This branch uses the Session singleton's coupler type, while the
                        // stimulus check below uses the injected session.
                        if (Session.Instance.CouplerType != null)
                        {
                            if (Session.Instance.CouplerType.ID != CouplerTypes.HardCase.ToString())
                            {
                                SysCurve appliablecurve = _Product.CouplerCorfig;

                                if (appliablecurve != null)
                                {
                                    m2cCoupler.Add(appliablecurve);
                                }
                            }
                        }

                        if (_Session.StimulusType == StimulusTypes.Speech)
                        {
                            _Product.ApplySpeechWeightedOffsetsToMsg(ref m2cCoupler);
                        }

                        if (m2cCoupler != null)
                        {
                            m2cCoupler.ConvertToIntegers();
                        }
                    }
                }
                return m2cCoupler;
                
            }
        }
        #endregion MSGCurve

        #region Display Name

        private string _DisplayName;
        /// <summary>
        /// The setter cuts each ';'-separated part to ProgramDisplayNameLength characters and keeps
        /// empty parts as empty slots. A null or empty value stores an empty string.
        /// </summary>
        [DataMember]
        public string DisplayName
        {
            get { return _DisplayName; }
            set
            {
                string localResult = string.Empty;
                if (!string.IsNullOrEmpty(value))
                {
                    List<string> list = value.Split(';').ToList();
                    string[] arrTmp = new string[list.Count];
                    int index = 0;
                    foreach (string item in list)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            // With the default length of 10, "ABCDEFGHIJKL;Quiet" becomes
                            // "ABCDEFGHIJ;Quiet".
                            arrTmp[index] = item.Length <= ProgramDisplayNameLength ? item : item.Substring(0, ProgramDisplayNameLength);
                        }
                        index++;

                    }
                    // Slots left null for empty parts join as empty text, so "a;;b" keeps both
                    // separators.
                    localResult = string.Join(";", arrTmp.ToArray());
                }
                // Notifies only on a real change, so assigning the same text is silent.
                if (_DisplayName != localResult)
                {
                    _DisplayName = localResult;
                    NotifyChange("DisplayName");
                }
            }
        }

        /// <summary>
        /// Same splitting and joining as the DisplayName setter, but without truncation to
        /// ProgramDisplayNameLength. It writes the field directly.
        /// </summary>
        public void SetProgramDisplayNameFromNoah(string programName)
        {
            string localResult = string.Empty;
            if (!string.IsNullOrEmpty(programName))
            {
                List<string> list = programName.Split(';').ToList();
                string[] arrTmp = new string[list.Count];
                int index = 0;
                foreach (string item in list)
                {
                    if (!string.IsNullOrEmpty(item))
                    {
                        arrTmp[index] = item;
                    }
                    index++;

                }
                localResult = string.Join(";", arrTmp.ToArray());
            }
            if (_DisplayName != localResult)
            {
                _DisplayName = localResult;
                NotifyChange("DisplayName");
            }
        }
        /// <summary>
        /// Gets the name of the program in display format.
        /// This would be either "Program 1", or other program names in "Program 2",...
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        public string GetDisplayNameFromLocation(string format)
        {
            // Formats Location into the given format and drops one trailing colon. For example,
            // "Program {0}:" with Location 2 gives "Program 2". A null or empty format returns an
            // empty string.
            if (string.IsNullOrEmpty(format))
            {
                return string.Empty;
            }

            string displayName = string.Format(format, Location);
            if (displayName.EndsWith(":"))
            {
                displayName = displayName.Remove(displayName.Length - 1);
            }

            return displayName;
        }
        #endregion Display Name

        #region InInitialFitProgram

        /// <summary>
        /// Plain flag with no change notification. Synchronize skips the device sync while it is
        /// set on the product's current program, and UpdateTargetDependentProperties initializes
        /// gains while it is set.
        /// </summary>
        public bool IsInitialFitInProgess
        {
            get { return _IsInitialFitInProgress; }
            set
            {
                if (_IsInitialFitInProgress != value)
                {
                    _IsInitialFitInProgress = value;
                }
            }
        }
        #endregion InInitialFitProgram

        #region DisplayTargets

        /// <summary>
        /// Rebuilt only by InitializeDisplayTargets, except that SetCurrentProgramInRatatosk
        /// reassigns a clone to refresh bindings.
        /// </summary>
        public CurveCollection DisplayTargets { get; private set; }

        #endregion DisplayTargets

        #region Environment
        /// <summary>
        /// Re-assigning the same instance only refreshes init-free data. A different instance is
        /// wired to this program, may mute the device, raises the validation and change events,
        /// updates the display name and sends it to the device.
        /// </summary>
        [DataMember]
        public Environment Environment
        {
            get { return _Environment; }
            set
            {
                // The same environment object counts as no change, but init-free settings are
                // still refreshed because they depend on whether an MSG curve exists.
                if ((_Environment != null && value != null) && _Environment == value)
                {
                    if (_Product != null && _Product.InitFreeManager != null)
                    {
                        DataConversions.SetInitFree(Environment, _Product, MSGCurve != null);
                    }
                    return;
                }

                // Detaches the previous environment's features from the controller so later
                // feature writes on it stop reaching the device.
                if (_Environment != null)
                {
                    _Environment.Features.FrameWorkController = null;
                }

                Environment oldEnvironment = _Environment;

                // The first environment change records the product's next compression mode as this
                // program's original one.
                if (!OriginalCompressionMode.HasValue)
                {
                    OriginalCompressionMode = NextCompressionMode;
                }

                _Environment = value;

                if (value != null)
                {
                    // Program index and controller must be set on the features before any event
                    // handler below reads or writes them.
                    _Environment.Features.ProgramIndex = ProgramIndex;
                    _Environment.Features.FrameWorkController = _FrameWorkController;
                    // For an input mode with wireless disabled while the product is running, the
                    // product is muted as soon as the environment is applied.
                    if (IsWirelessDisabled())
                    {
                        Mute();
                    }
                    // Validation always fires for a new instance, but EnvironmentChanged only when
                    // there was no previous environment or the ID differs.
                    OnValidateEnvironmentChanged(oldEnvironment);
                    if (oldEnvironment == null || oldEnvironment.ID != value.ID)
                    {
                        OnEnvironmentChanged(oldEnvironment);
                    }

                    if (_Session.IsProgramHandlingSuspended == false)
                    {
                        _Product.CheckAndNotifyWirelessDisabledPopUp();
                    }

                    UpdateProgramDisplayName(_Product);

                    //Set the program name in Instrument
                    if (_FrameWorkController != null)
                    {
                        // The remote-control app name is what the instrument stores as the
                        // program's display name.
                        _FrameWorkController.SetProgramDisplayName(Side, ProgramIndex, _Environment.RemoteControlAppName.ToString());
                    }
                }

                //Insert Only
                if (_Product != null && _Product.InitFreeManager != null && Environment != null)
                {
                    // Runs for every new non-null environment, including the first one.
                    DataConversions.SetInitFree(Environment, _Product, MSGCurve != null);
                }

                // ShowMSGCurve and DisplayName depend on the environment, so their bindings are
                // refreshed along with Environment itself.
                NotifyChange("ShowMSGCurve");
                NotifyChange("DisplayName");
                NotifyChange("Environment");
            }
        }
        #endregion Environment

        #region FittingRule

        private FittingRule _FittingRule;
        /// <summary>
        /// On a change, target events are unsubscribed from the session's fitting rule manager. A
        /// non-null new rule is then subscribed and display targets, initial gains, MPO and
        /// compensation gains are rebuilt. Setting null only unsubscribes and raises no
        /// notification.
        /// </summary>
        [DataMember]
        public FittingRule FittingRule
        {
            get { return _FittingRule; }
            set
            {
                if (_FittingRule != value)
                {
                    ToggleFittingRuleEventListeners(false);
                    _FittingRule = value;

                    if (_FittingRule != null)
                    {
                        // Unsubscribing again right before subscribing leaves exactly one handler
                        // of each kind attached, even if an earlier subscription is still present.
                        ToggleFittingRuleEventListeners(false);
                        ToggleFittingRuleEventListeners(true);
                        UpdateTargetDependentProperties(true);
                        NotifyChange("FittingRule");
                    }
                }
            }
        }

        /// <summary>
        /// Rule information the session's fitting rule manager holds for this side, or null without
        /// product or session. InitializeTargetRuleForInititalFit compares it with the session's
        /// target rule.
        /// </summary>
        public RulePreferenceValue RuleInfo
        {
            get
            {
                if (_Product != null && _Session != null)
                {
                    return _Session.FittingRuleManager.GetFittingRuleInfo(_Side);
                }
                return null;
            }
        }
        #endregion FittingRule

        #region Autorelated
        private bool _IsAutorelated;
        public bool IsAutorelated
        {
            get { return _IsAutorelated; }
            set
            {
                if (_IsAutorelated != value)
                {
                    _IsAutorelated = value;
                    NotifyChange("IsAutorelated");
                }
            }
        }
        #endregion Autorelated

        #region ShowMSGCurve
        /// <summary>
        /// True only when the environment has an enabled DFS feature and an MSG curve is loaded. It
        /// gates absolute DFS changes and gain clamping.
        /// </summary>
        public bool ShowMSGCurve
        {
            get
            {
                return Environment != null && Environment.Features.ContainsKey("DFS") && Environment.Features["DFS"].Enabled && MSGCurve != null;
            }
        }
        #endregion ShowMSGCurve

        #region Is DAI Program
        public bool IsDAIProgram
        {
            get
            {
                // Checks only that a DAI feature exists, not its value.
                return (Environment != null && Environment.Features.ContainsKey("DAI"));
            }
        }
        #endregion

        /// <summary>
        /// Externally settable state flag; nothing in this class reads it.
        /// </summary>
        public bool IsFitting
        {
            get;
            internal set;
        }

        /// <summary>
        /// Set by Copy and Clone while many properties are assigned, so Synchronize does not sync
        /// the program with the device part way through.
        /// </summary>
        private bool IsSynchronizeSuspended { get; set; }

        public bool IsDaiProgram
        {
            get
            {
                // Same check as IsDAIProgram, with an added null check on Features.
                return (Environment != null)
                    && (Environment.Features != null)
                    && Environment.Features.ContainsKey("DAI");
            }
        }


        private long _UniqueID;
        public long UniqueID
        {
            get { return _UniqueID; }
        }

        /// <summary>
        /// Frequencies at which AdjustDeviceCorfigFromCurve applies the 2cc calibration offsets;
        /// all other points stay unchanged.
        /// </summary>
        public static readonly double[] PartialCorfigFrequencies = new double[] { 250, 500, 750, 1000, 1500, 2000, 3000, 4000 };

        /// <summary>
        /// Property names used for change notifications; only Environment is used in this class,
        /// the other places pass literal strings.
        /// </summary>
        public static class PropertyNameKeys
        {
            public const string MPO = "MPO";
            public const string Gains = "Gains";
            public const string Environment = "Environment";
            public const string Responses = "Responses";
            public const string CR = "CR";
            public const string MSGCurve = "MSGCurve";
            public const string DisplayTargets = "DisplayTargets";
            public const string IsAutorelated = "IsAutorelated";
            public const string Outputs = "Outputs";
            public const string SatisfyCurrentResponses = "SatisfyCurrentResponses";
            public const string SatisfyCurrentOutputs = "SatisfyCurrentOutputs";
            public const string SatisfyCurrentCR = "SatisfyCurrentCR";
            public const string CurrentCompressionMode = "CurrentCompressionMode";
            public const string SatisfyStartResponses = "SatisfyStartResponses";
        }

        #region IProgram Members

        /// <summary>
        /// Get the Active Product
        /// </summary>
        public ActiveProduct GetActiveProduct()
        {
            return _Product;
        }

        #endregion IProgram Members

        #region IDisposable Members

        /// <summary>
        /// Unsubscribes from fitting rule events and drops all handler lists before clearing
        /// Environment, so the setter's final notifications reach no local event subscribers.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribe events
            base.Dispose();
            ToggleFittingRuleEventListeners(false);
            ValidateEnvironmentChanged = null;
            EnvironmentChanged = null;
            OnEnvironmentRequest = null;
            FittedEventHandler = null;
            // Going through the setter detaches the controller from the current environment's
            // features.
            Environment = null;
        }
        #endregion IDisposable Members

        #region Instrument

        public void ApplySolution(TextWizardSolution solution)
        {
            // Features are applied before offsets, so a compression mode change in the solution is
            // in place before gain and MPO offsets are added.
            ApplyFeatures(solution.FeatureChanges);
            ApplyOffsets(solution.Offsets);
        }

        /// <summary>
        /// Called by fitting session after it has decrypted and unzipped a text wizard solution.
        /// </summary>
        /// <param name="FeatureChanges"></param>
        public void ApplyFeatures(TextWizardSolutionFeatureChanges FeatureChanges)
        {
            // Any exception is passed to ExceptionHandler and stops the remaining changes. Changes
            // for IDs that this environment lacks are skipped.
            try
            {
                if (FeatureChanges != null)
                {
                    foreach (FeatureChange fc in FeatureChanges.Values)
                    {
                        if (Environment.Features.ContainsKey(fc.ID))
                        {
                            // EVFT features hold arrays and take their own per-element path; all
                            // others use the list-based handlers by change type.
                            if (Environment.Features[fc.ID].DataType == "EVFT")
                            {
                                ApplyEVFTFeature(fc);
                            }
                            else
                                ApplyFeatureChangeBasedOnType(Environment.Features[fc.ID], fc);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        private void ApplyFeatureChangeBasedOnType(IFeature feature, FeatureChange featureChange)
        {
            if (feature != null && featureChange != null)
            {
                int? featureChangeLimits = null;
                // The limit is an index into the feature's value list, parsed with invariant
                // culture; an empty string means no limit.
                if (!String.IsNullOrEmpty(featureChange.Limit))
                {
                    featureChangeLimits = int.Parse(featureChange.Limit, CultureInfo.InvariantCulture);
                }

                switch (featureChange.Type)
                {
                    case FeatureChangeType.Relative:
                        ApplyRelativeFeatureChange(feature, featureChange, featureChangeLimits);
                        break;
                    case FeatureChangeType.Absolute:
                        ApplyAbsoluteFeatureChange(feature, featureChange);
                        break;
                    case FeatureChangeType.Extreme:
                        ApplyExtremeFeatureChange(feature, featureChange, featureChangeLimits);
                        break;
                    default:
                        throw new DFuseException("Unknown feature change type: " + featureChange.Type.ToString(), ExceptionSeverity.Intermediate);
                }
            }
        }

        /// <summary>
        /// Moves the feature's value by a number of positions in its value list. For example, from
        /// index 2 with +3 and limit 4, the result is index 4. An index that is still outside the
        /// list leaves the value unchanged.
        /// </summary>
        private void ApplyRelativeFeatureChange(IFeature feature, FeatureChange featureChange, int? featureChangeLimit)
        {
            if (feature != null && featureChange != null)
            {
                FeatureValue fv = feature.Value as FeatureValue;
                // If the current value is not in the list, IndexOf gives -1 and the move starts
                // from there.
                int index = feature.Values.Values.ToList().IndexOf(fv);

                int relChange = Convert.ToInt16(featureChange.Value, CultureInfo.InvariantCulture);
                index += relChange;

                if (featureChangeLimit != null)
                {
                    // Upward moves are capped at the limit index; downward moves are only floored
                    // at 0 and ignore the limit.
                    if (relChange > 0)
                    {
                        index = Math.Min(index, featureChangeLimit.Value);
                    }
                    else
                    {
                        index = Math.Max(0, index); //Limits: Min->Max up->down
                    }
                }

                if (index >= 0 && index < feature.Values.Keys.Count)
                {
                    feature.Value = feature.Values.Values.ToList()[index];
                }

                // Enabling frequency lowering or wind noise reduction can conflict with other
                // features, so WNRAndTSGManager checks those cases after each relative change.
                ProcessFeatureRestrictions(feature);
            }
        }

        /// <summary>
        /// Runs WNRAndTSGManager checks only when FreqLow.Level moves off "LevelOff" or
        /// WindNoiseReduction.Mode moves off "Off"; other features are ignored.
        /// </summary>
        private void ProcessFeatureRestrictions(IFeature feature)
        {
            if (feature != null && feature.Value != null)
            {
                var objValue = feature.Value as FeatureValue;

                if (objValue != null)
                {
                    //Changing FreqLow level, since TextWizard has the high priority on the features, Freqlow Turn off will apply first and the FreqLow Level On will apply lastly;
                    if (feature.ID == "FreqLow.Level" && !objValue.FeatureValueId.Equals("LevelOff"))
                    {
                        WNRAndTSGManager.ProcessRestrictionsInFrequencyLowering(_Session, this);
                    }
                    else if (feature.ID == "WindNoiseReduction.Mode" && !objValue.FeatureValueId.Equals("Off"))
                    {
                        WNRAndTSGManager.CheckForErrorInWNR(_Session, feature.Side);
                    }
                }
            }
        }

        private void ApplyAbsoluteFeatureChange(IFeature feature, FeatureChange featureChange)
        {
            if (feature != null && featureChange != null)
            {
                if (feature.ID == "JALLERIX.CompressionMode")
                {
                    CurveCompressionMode comprMode;
                    // If the text does not parse, comprMode keeps the enum's default value and
                    // that mode is still applied through CurrentCompressionMode.
                    Enum.TryParse<CurveCompressionMode>(featureChange.Value, out comprMode);
                    CurrentCompressionMode = comprMode;
                }
                else if (feature.ID == "DFS")
                {
                    //the old motherboards might not support DFS, so we only want to set
                    //the value if 1) DFS is supported by checking MSGCurve, and 2) if the
                    //desired value is supported.
                    if (ShowMSGCurve && feature.Values.ContainsKey(featureChange.Value))
                    {
                        feature.Value = feature.Values[featureChange.Value];
                    }
                }
                else
                {
                    feature.Value = feature.Values[featureChange.Value];
                }
            }
        }

        /// <summary>
        /// "MAX" selects the last value or the limit index, whichever is lower; "MIN" selects index
        /// 0 or the limit index, whichever is higher. For example, six values with limit 3 under
        /// MAX give index 3. Other keywords change nothing.
        /// </summary>
        private void ApplyExtremeFeatureChange(IFeature feature, FeatureChange featureChange, int? featureChangeLimits)
        {
            if (feature != null && featureChange != null)
            {
                string upperValue = featureChange.Value.ToUpper(CultureInfo.InvariantCulture);
                switch (upperValue)
                {
                    case "MAX":
                        if (featureChangeLimits != null)
                        {
                            feature.Value = feature.Values.Values.ToList()[Math.Min(feature.Values.Count() - 1, featureChangeLimits.Value)];
                        }
                        else
                        {
                            feature.Value = feature.Values.Values.ToList()[feature.Values.Count() - 1];
                        }
                        break;
                    case "MIN":
                        if (featureChangeLimits != null)
                        {
                            feature.Value = feature.Values.Values.ToList()[Math.Max(0, featureChangeLimits.Value)];
                        }
                        else
                        {
                            feature.Value = feature.Values.Values.ToList()[0];
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Changes chosen elements of an EVFT array feature: all of them or a comma-separated index
        /// list. Each element is changed relatively, absolutely or to an extreme and clamped to the
        /// feature's MinLevel and MaxLevel.
        /// </summary>
        public void ApplyEVFTFeature(FeatureChange featureChange)
        {
            try
            {
                EVFT evft = Environment.Features[featureChange.ID] as EVFT; //For FeatureChangeType.Extreme "Max" and "Min" keywords, the featureChange.Value property holds the extreme values, therefor it is not relevant here.

                int[] indexes = null;

                if (String.IsNullOrEmpty(featureChange.Indexes))
                {
                    throw new DFuseException("feature change indexes is missing or empty", ExceptionSeverity.Intermediate);
                }

                if (featureChange.Indexes == "All")
                {
                    // "All" expands to every index of the current array, for example 0,1,2,3 for a
                    // four-element array.
                    indexes = new int[(evft.Value as Array).Length];
                    for (int i = 0; i < (evft.Value as Array).Length; i++)
                    {
                        indexes[i] = i;
                    }
                }
                else
                {
                    // An explicit list such as "0,2,5" is parsed with invariant culture; an index
                    // outside the array throws before any element is changed.
                    string[] strIndexes = featureChange.Indexes.Split(',');

                    if (strIndexes.Length == 0)
                    {
                        throw new DFuseException("feature change indexes is invalid", ExceptionSeverity.Intermediate);
                    }

                    indexes = new int[strIndexes.Length];

                    for (int i = 0; i < strIndexes.Length; i++)
                    {
                        indexes[i] = Int32.Parse(strIndexes[i], CultureInfo.InvariantCulture);
                        if (indexes[i] < 0 || indexes[i] >= ((int[])evft.Value).Length)
                        {
                            throw new DFuseException("feature change index is out of range ", ExceptionSeverity.Intermediate);
                        }
                    }
                }

                // Works on a clone and assigns it in one step, so the feature sees a single
                // combined update instead of one per element.
                Array tmpArray = (Array)(evft.Value as Array).Clone();

                for (int i = 0; i < indexes.Length; i++)
                {
                    int index = indexes[i];
                    int val = (int)tmpArray.GetValue(index);

                    switch (featureChange.Type)
                    {
                        case FeatureChangeType.Relative:
                            int changeValue = Convert.ToInt16(featureChange.Value, CultureInfo.InvariantCulture);

                            val += changeValue;

                            // Clamping follows the change's direction: +4 on 18 with MaxLevel 20
                            // gives 20, and -4 on 2 with MinLevel 0 gives 0.
                            if (changeValue > 0)
                            {
                                val = Math.Min(val, evft.MaxLevel);
                            }
                            else
                            {
                                val = Math.Max(val, evft.MinLevel);
                            }
                            break;
                        case FeatureChangeType.Absolute:
                            // "Default" restores the element from the feature's default array at
                            // the same index; other values are parsed and clamped to MinLevel and
                            // MaxLevel.
                            if (featureChange.Value == "Default")
                            {
                                val = (int)(evft.DefaultFeatureValue as Array).GetValue(index);
                            }
                            else
                            {
                                val = Convert.ToInt16(featureChange.Value, CultureInfo.InvariantCulture);
                                val = Math.Max(Math.Min(val, evft.MaxLevel), evft.MinLevel);
                            }
                            break;
                        case FeatureChangeType.Extreme:
                            switch (featureChange.Value.ToUpper(CultureInfo.InvariantCulture))
                            {
                                case "MAX":
                                    val = evft.MaxLevel;
                                    break;
                                case "MIN":
                                    val = evft.MinLevel;
                                    break;
                            }
                            break;
                        default:
                            throw new DFuseException("Unknown feature change type: " + featureChange.Type.ToString(), ExceptionSeverity.Intermediate);
                    }

                    tmpArray.SetValue(val, index);
                }
                // Classifiers are flagged as receiving a combined value only for the single
                // assignment and then reset.
                evft.Classifiers.ForEach(classifier => classifier.IsCombinedEVFTValueChanging = true);
                evft.Value = tmpArray;
                evft.Classifiers.ForEach(classifier => classifier.IsCombinedEVFTValueChanging = false);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

        }

        #endregion Instrument

        #region Framework

        /// <summary>
        /// Syncs with the device only when the session allows it, no Copy or Clone is in progress,
        /// a controller exists, the Framework boot flag is set, and this is the product's current
        /// program while no initial fit runs.
        /// </summary>
        internal void Synchronize()
        {
            if (_Session.CanSynchronize && !IsSynchronizeSuspended && _FrameWorkController != null && GetActiveProduct().GetIsDoNotBootFlag(FuseDoNotBootFlag.Framework)
                && _Product.CurrentProgram == this
                && !_Product.CurrentProgram.IsInitialFitInProgess)
                _FrameWorkController.SynchronizeProgram(_Side, ProgramIndex);
        }
        #endregion Framework

        /// <summary>
        /// Adds offset curves to the current gains and MPO, matched by input level. Offsets for
        /// levels without a matching curve are ignored.
        /// </summary>
        public void ApplyOffsets(CurveCollection Offsets)
        {
            if (Offsets != null)
            {
                // With Satisfy enabled, gain offsets go to the start gains first and then to the
                // main gains, each through its own property setter.
                if (Offsets.FirstOrDefault(c => c.Type == CurveTypes.Gain) != null)
                {
                    if (_Product != null && _Product.IsSatisfyEnabled)
                    {
                        ApplyGainsOffsets(Offsets, SatisfyCurves.Start);
                    }
                    ApplyGainsOffsets(Offsets, SatisfyCurves.EndNone);
                }

                if (Offsets.FirstOrDefault(c => c.Type == CurveTypes.MPOGain) != null)
                {
                    CurveCollection convertedCurves = new CurveCollection();
                    foreach (SysCurve curve in MPO)
                    {
                        //BUG_11687 Data was not copied in MPO before changing the type
                        SysCurve convertedCurve = new SysCurve(curve.Pairs, CurveTypes.MPOGain, curve.SoundInputLevel);
                        convertedCurves.Add(convertedCurve);
                    }
                    {
                        foreach (SysCurve curve in Offsets.Where(c => c.Type == CurveTypes.MPOGain))
                        {
                            // The MPO offset is added to the copied curve with the same input
                            // level, and the sum is then assigned through the MPO setter.
                            if (convertedCurves.GetCurveByType(CurveTypes.MPOGain, curve.SoundInputLevel) != null)
                                convertedCurves.GetCurveByType(CurveTypes.MPOGain, curve.SoundInputLevel).Add(curve);
                        }
                        MPO = convertedCurves;

                    }
                }
            }
        }

        /// <summary>
        /// Adds gain offsets to a Gain-typed copy of the chosen set and assigns it back through the
        /// property, so SetGain clamps the sums and sends them to the device. The Current set is
        /// reported and refused.
        /// </summary>
        private void ApplyGainsOffsets(CurveCollection offsets, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (eCurves == SatisfyCurves.Current)
            {
                ExceptionHandler.HandleException(new Exception("ApplyGainsOffsets called with Current option"));
                return;
            }
            CurveCollection offsetApppliedGains;
            if (eCurves == SatisfyCurves.Start)
            {
                offsetApppliedGains = SatisfyStartGains.Clone() as CurveCollection;
            }
            else
            {
                offsetApppliedGains = Gains.Clone() as CurveCollection;
            }
            CurveCollection convertedCurves = new CurveCollection();
            foreach (SysCurve curve in offsetApppliedGains)
            {
                SysCurve convertedCurve = new SysCurve(curve.Pairs, CurveTypes.Gain, curve.SoundInputLevel);
                convertedCurves.Add(convertedCurve);
            }
            if (convertedCurves != null)
            {
                foreach (SysCurve curve in offsets.Where(c => c.Type == CurveTypes.Gain))
                {
                    if (convertedCurves.GetCurveByType(CurveTypes.Gain, curve.SoundInputLevel) != null)
                        convertedCurves.GetCurveByType(CurveTypes.Gain, curve.SoundInputLevel).Add(curve);
                }

                // Assigning through the property, not the field, is what makes SetGain apply
                // clamping, device writes and CR recalculation.
                if (eCurves == SatisfyCurves.Start)
                {
                    SatisfyStartGains = convertedCurves;
                }
                else
                {
                    Gains = convertedCurves;
                }
            }
        }
        /// <summary>
        /// Raises FittedEventHandler on the main thread, marshalling the call when it comes from
        /// another thread.
        /// </summary>
        internal void RaiseFittedEvent()
        {
            if (FittedEventHandler != null)
            {
                if (ThreadManager.MainThread != null && !ThreadManager.MainThread.CheckAccess())
                {
                    ThreadManager.MainThread.Invoke(FittedEventHandler, new object[] { this, new EventArgs() });
                }
                else
                {
                    FittedEventHandler(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Compression ratio per frequency, averaged over adjacent pairs of input-level curves. The
        /// preference CalculateCRUsingCompGains chooses between gain curves and response curves as
        /// the source. An empty source leaves the CR set as it is.
        /// </summary>
        public void CalculateCR(SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            Preference pref = _Session.FindPreference("CalculateCRUsingCompGains");

            bool usingCompGains = false;

            if (pref != null)
            {
                usingCompGains = (bool)pref.Value;
            }

            CurveCollection crCurveCollection;
            if (eCurves == SatisfyCurves.Start)
            {
                if (usingCompGains)
                {
                    if (SatisfyStartGains == null || !SatisfyStartGains.Any())
                        return;
                }
                else
                {
                    if (SatisfyStartResponses == null || !SatisfyStartResponses.Any())
                        return;
                }

                crCurveCollection = usingCompGains ? SatisfyStartGains : SatisfyStartResponses;
            }
            else if (eCurves == SatisfyCurves.Current)
            {
                if (usingCompGains)
                {
                    if (SatisfyCurrentGains == null || !SatisfyCurrentGains.Any())
                        return;
                }
                else
                {
                    if (SatisfyCurrentResponses == null || !SatisfyCurrentResponses.Any())
                        return;
                }

                crCurveCollection = usingCompGains ? SatisfyCurrentGains : SatisfyCurrentResponses;
            }
            else
            {
                if (usingCompGains)
                {
                    if (Gains == null || !Gains.Any())
                        return;
                }
                else
                {
                    if (Responses == null || !Responses.Any())
                        return;
                }

                crCurveCollection = usingCompGains ? Gains : Responses;
            }

            // Frequencies come from the first curve; each starts with a running sum of 0.
            SortedList<double, SysCurvePoint> intensitiesPerFreq = new SortedList<double, SysCurvePoint>();
            CurveCollection compentsationRatios = new CurveCollection(new SysCurve(CurveTypes.CR));
            foreach (double freq in new List<double>(crCurveCollection[0].Pairs.Keys))
            {
                intensitiesPerFreq[freq] = new SysCurvePoint(freq, 0);
                compentsationRatios.GetCurveByType(CurveTypes.CR)
                    .Pairs.Add(freq, new SysCurvePoint(freq, 1));
            }

            //store temp constants
            int curveCount = crCurveCollection.Count;
            int pointCount = crCurveCollection[0].Pairs.Values.Count;

            // Pairs are taken in collection order. Points are read by position j, so the curves
            // are assumed to share the same frequencies in the same order.
            for (int i = 0; i < curveCount - 1; i++)
            {
                InputLevels TestLevel1 = crCurveCollection[i].SoundInputLevel;
                InputLevels TestLevel2 = crCurveCollection[i + 1].SoundInputLevel;

                SysCurve Point1 = crCurveCollection.GetCurveByType(usingCompGains ? CurveTypes.Gain : CurveTypes.OE86db, TestLevel1);
                SysCurve Point2 = crCurveCollection.GetCurveByType(usingCompGains ? CurveTypes.Gain : CurveTypes.OE86db, TestLevel2);

                for (int j = 0; j < pointCount; j++)
                {
                    double freq = Point1.Pairs.Keys[j];
                    if (intensitiesPerFreq.ContainsKey(freq))
                    {
                        double point1Intensity = Point1.Pairs.Values[j].Intensity;
                        double point2Intensity = Point2.Pairs.Values[j].Intensity;

                        // Example with 50 and 80 dB curves at one frequency holding 30 and 20:
                        // level difference 30, intensity difference 20 - 30 + 30 = 20, ratio 30/20
                        // = 1.5.
                        double differenceInSoundFieldInputLevels = (int)TestLevel2 - (int)TestLevel1;
                        double differenceInPointIntensities = point2Intensity - point1Intensity + differenceInSoundFieldInputLevels;

                        //in instances where there is a 0dB gain difference between points, the level
                        //isn't actually changing with environmental transition, so the CR should be
                        //equal to the difference which will be the numerator in this case.
                        if (differenceInPointIntensities < 1)
                        {
                            // An output rise under 1 dB is raised to 1, which keeps the ratio
                            // finite. For example, a 30 dB level step then gives at most 30.
                            differenceInPointIntensities = 1;
                        }
                        double curveCompensationRatio = differenceInSoundFieldInputLevels / (double)differenceInPointIntensities;

                        // Each pair adds its share; three curves give two pairs, so each pair adds
                        // half of its ratio.
                        intensitiesPerFreq[freq].Intensity += curveCompensationRatio / (curveCount - 1);
                    }
                }
            }
            //sum of all the prev created curves
            compentsationRatios.Clear();


            compentsationRatios.Add(new SysCurve(intensitiesPerFreq, CurveTypes.CR));

            if (eCurves == SatisfyCurves.Start)
            {
                SatisfyStartCR = compentsationRatios;
            }
            else if (eCurves == SatisfyCurves.Current)
            {
                SatisfyCurrentCR = compentsationRatios;
            }
            else
            {
                CR = compentsationRatios;
            }
        }


        /// <summary>
        /// Copies curves, settings and feature values from another program with device sync
        /// suspended, then syncs once at the end. It returns false on a handled exception and
        /// throws only when the source is null.
        /// </summary>
        public bool Copy(Program program)
        {

            if (program == null)
            {
                throw new Exception("No data available in the program");
            }

            try
            {
                //suspend sync until program is copied.
                IsSynchronizeSuspended = true;

                Limits = program.Limits;
                Linked = program.Linked;
                ScreenLinked = program.ScreenLinked;
                AuralMode = program.AuralMode;
                if (FittingRule == null)
                {
                    // The product's rule is adopted before any curves are copied; the rule setter
                    // rebuilds targets and gains, and the copied values then overwrite them.
                    FittingRule = _Product.FittingRule;
                }
                if (OnEnvironmentRequest != null)
                {
                    OnEnvironmentRequest(this, new EventArgs<Environment>(program.Environment));
                }

                // Each curve is assigned only when it differs, which avoids repeated device writes
                // and notifications for values that match already.
                if (SatisfyInitialStartGains == null || !SatisfyInitialStartGains.Equals(program.SatisfyInitialStartGains))
                {
                    SatisfyInitialStartGains = program.SatisfyInitialStartGains;
                }

                if (SatisfyStartGains == null || !SatisfyStartGains.Equals(program.SatisfyStartGains))
                {
                    SatisfyStartGains = program.SatisfyStartGains;
                }

                if (SatisfyStartResponses == null || !SatisfyStartResponses.Equals(program.SatisfyStartResponses))
                {
                    SatisfyStartResponses = program.SatisfyStartResponses;
                }

                if (SatisfyStartCR == null || !SatisfyStartCR.Equals(program.SatisfyStartCR))
                {
                    SatisfyStartCR = program.SatisfyStartCR;
                }

                if (InitialGains == null || !InitialGains.Equals(program.InitialGains))
                {
                    InitialGains = program.InitialGains;
                }

                if (Gains == null || !Gains.Equals(program.Gains))
                {
                    Gains = program.Gains;
                }

                if (Responses == null || !Responses.Equals(program.Responses))
                {
                    Responses = program.Responses;
                }

                if (CR == null || !CR.Equals(program.CR))
                {
                    CR = program.CR;
                }

                if (MPO == null || !MPO.Equals(program.MPO))
                {
                    MPO = program.MPO;
                }

                if (MSGCurve == null || !MSGCurve.Equals(program.MSGCurve))
                {
                    MSGCurve = program.MSGCurve;
                }

                if (TsgOutPutCurveInDBSPL == null || !TsgOutPutCurveInDBSPL.Equals(program.TsgOutPutCurveInDBSPL))
                {
                    TsgOutPutCurveInDBSPL = program.TsgOutPutCurveInDBSPL;
                }

                if (TsgOutputCurveInHL == null || !TsgOutputCurveInHL.Equals(program.TsgOutputCurveInHL))
                {
                    TsgOutputCurveInHL = program.TsgOutputCurveInHL;
                }

                if (CurrentCompressionMode != program.CurrentCompressionMode)
                {
                    CurrentCompressionMode = program.CurrentCompressionMode;
                }

                // Feature values are copied after the curves so compression and gain settings come
                // from the source program.
                Environment.Features.Copy(program.Environment.Features);

            }
            catch (Exception ex)
            {
                // Assignments made before the failure are kept; nothing is rolled back.
                ExceptionHandler.HandleException(ex);
                return false;
            }
            finally
            {
                // The finally block resumes sync and runs one Synchronize even when copying
                // failed.
                IsSynchronizeSuspended = false;
                Synchronize();
            }

            return true;
        }

        /// <summary>
        /// Copy plus display name and autorelated flag, set only after Copy succeeds.
        /// </summary>
        internal bool CopyAll(Program program)
        {
            if (Copy(program))
            {
                DisplayName = program.DisplayName;
                IsAutorelated = program.IsAutorelated;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a new Program for the same product, session, controller and index, which also
        /// registers a program slot on the controller. Settings, a cloned environment and all curve
        /// sets are then copied with sync suspended.
        /// </summary>
        public override object Clone()
        {
            Program program = new Program(_Product, _Session, _FrameWorkController, ProgramIndex);

            try
            {
                //suspend sync until program is copied.
                program.IsSynchronizeSuspended = true;

                program.Limits = Limits;
                program.Linked = Linked;
                program.ScreenLinked = ScreenLinked;
                program.AuralMode = AuralMode;
                program.DisplayName = DisplayName;
                program.IsAutorelated = IsAutorelated;
                program.Location = Location;
                program.Environment = Environment.Clone() as Environment;

                // Feature values are copied explicitly after cloning the environment.
                program.Environment.Features.CopyValues(Environment.Features);
                // Setting the rule rebuilds targets and default gains on the clone; the gain
                // assignments below then replace them with this program's values.
                program.FittingRule = _Product.FittingRule;

                program.Gains = Gains;
                program.Responses = Responses;
                program.CR = CR;
                program.MPO = MPO;
                program.TsgOutPutCurveInDBSPL = TsgOutPutCurveInDBSPL;
                program.TsgOutputCurveInHL = TsgOutputCurveInHL;
                program.SatisfyStartGains = SatisfyStartGains;
                program.SatisfyInitialStartGains = SatisfyInitialStartGains;
                program.SatisfyCurrentCR = SatisfyCurrentCR;
                program.SatisfyCurrentGains = SatisfyCurrentGains;
                program.SatisfyCurrentResponses = SatisfyCurrentResponses;
                program.SatisfyStartCR = SatisfyStartCR;
                program.SatisfyStartResponses = SatisfyStartResponses;
            }

            finally
            {
                //Resume sync operation
                program.IsSynchronizeSuspended = false;
                program.Synchronize();
            }
            return program;
        }

        /// <summary>
        /// Re-runs the gain pipeline with the forced flag so equal values still reach the device.
        /// Current fetches fresh values from the device, Start is refused with a reported
        /// exception, and EndNone re-assigns the current gains.
        /// </summary>
        public void ForceToReCalculateGains(SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            try
            {
                _IsForcedUpdate = true;

                if (eCurves == SatisfyCurves.Current)
                {
                    if (_FrameWorkController == null)
                    {
                        ExceptionHandler.HandleException(new Exception("ForceToReCalculateGains: _FrameWorkController is null"));
                        return;
                    }
                    // Asks the device for the Satisfy current gains at the input levels of the
                    // main gains; an empty or equal result is not stored.
                    CurveCollection latestSatisfyCurrentGains =
                        _FrameWorkController.GetProgramSatisfyCurrentGains(_Side, ProgramIndex, Gains.GetInputLevels());

                    if (!latestSatisfyCurrentGains.Equals(SatisfyCurrentGains) && latestSatisfyCurrentGains.Any())
                    {
                        SatisfyCurrentGains = latestSatisfyCurrentGains;
                    }
                }
                else if (eCurves == SatisfyCurves.Start)
                {
                    ExceptionHandler.HandleException(new Exception("ForceToReCalculateGains called with Start option"));
                }
                else
                {
                    // A clone is equal to the current gains, so the forced flag is what lets
                    // SetGain process it again.
                    Gains = Gains.Clone() as CurveCollection;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                _IsForcedUpdate = false;
            }
        }

        /// <summary>
        /// Makes this the running program on the device. A connected product is started, muted
        /// first if wireless is disabled. For an unconnected product, stored values are re-sent to
        /// the framework unless an initial fit is running.
        /// </summary>
        internal void SetCurrentProgramInRatatosk()
        {
            if (_Product == null)
                throw new NullReferenceException("The product for this program is null");

            // The dirty state before the call is remembered so that flags raised only by this
            // reload can be cleared at the end.
            bool isFrameworkDirty = GetIsDirty(DirtyFlag.Framework);

            if (_FrameWorkController != null)
            {
                _FrameWorkController.SetCurrentRunningProgram(Side, ProgramIndex);
            }

            if (_Product.IsConnected)
            {
                if (IsWirelessDisabled())
                    _Product.SetMute(true);

                Start();
            }
            else
            {
                #region SetProgramValuesInFramework
                try
                {
                    _IsForcedUpdate = true;
                    IsReloading = true;

                    // We want to do this only when CurrentRunningProgram is being updated 
                    // as part of the ActiveProduct.CurrentProgram change and we avoid it 
                    // for other calls, as this may result in updating the CurrentRunningProgram
                    // after the user is done with fitting. 
                    // Plus initial fitting has to generate its own target curves, which may be different then what is available.
                    if (!_Product.IsInitialFitInProgress)
                    {
                        // Re-assigning clones with the forced flag set pushes MPO and gains
                        // through their setters even though the values are equal.
                        if (MPO != null)
                        {
                            MPO = MPO.Clone() as CurveCollection;
                        }

                        if (Gains != null)
                        {
                            Gains = Gains.Clone() as CurveCollection;
                        }

                        //Force feature panel to set values
                        if (DisplayTargets != null)
                        {
                            DisplayTargets = DisplayTargets.Clone() as CurveCollection;
                        }

                        if (Environment != null)
                        {
                            //Suppress the UI link for Distinct Voice and LevelRange Feature.
                            _Session.IsUILinkSuspended = true;

                            // Copying the features onto themselves re-sends every value. UI links
                            // are suspended so linked features do not trigger each other during
                            // the copy.
                            Environment.Features.CopyValues(Environment.Features, true);
                        }

                        ReloadTsgOutputCurve();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    // Flags are reset even if the reload threw, so later setters are not forced
                    // and UI links work again.
                    _Session.IsUILinkSuspended = false;
                    _IsForcedUpdate = false;
                    IsReloading = false;
                }
                #endregion SetProgramValuesInFramework
            }

            #region Resetting Dirty Flags
            // If only this call dirtied the framework state, those flags are cleared; flags that
            // were already set before the call stay.
            if (!isFrameworkDirty && GetIsDirty(DirtyFlag.Framework))
            {
                // Clear the current framework dirty flags.
                ClearCurrentDirtyFlags(DirtyFlag.Framework);
            }
            #endregion
        }

        /// <summary>
        /// Copies the fitting rule's MPO curve into _InitialMPO. A missing rule or an empty curve
        /// leaves the previous contents in place.
        /// </summary>
        private void SetupInitialMPO()
        {
            if (_FittingRule != null)
            {
                SysCurve gainsCurve = _FittingRule.MPO;
                if (gainsCurve != null && gainsCurve.AssignedFrequencies.Count > 0)
                {
                    _InitialMPO.Clear();
                    _InitialMPO.Add(gainsCurve.Clone());
                }
            }
        }

        /// <summary>
        /// Sets the MPO to the maximum and applies the product's fitting rule, or refreshes the target dependent curves.
        /// </summary>
        public void InitializeTargetRuleForInititalFit()
        {
            // Sets MPO to the product maximum, which throws without maximum values. Then either
            // adopts the product's rule, when none is set or the rule info differs from the
            // session target rule, or rebuilds target-dependent curves for the current rule.
            if (_Product != null && _Session != null)
            {
                SetMPOToMax();

                if (FittingRule == null ||
                    (RuleInfo != null && ((PreferenceValue)RuleInfo).ID != ((PreferenceValue)_Session.TargetRule).ID))
                {
                    FittingRule = _Product.FittingRule;
                }
                else
                {
                    UpdateTargetDependentProperties(true);
                }
            }
        }
        /// <summary>
        /// Rebuilds display targets, initial gains and initial MPO. When asked, or during an
        /// initial fit, and not while reading from the device, it also resets the compensation
        /// gains: factory presets, or rule-based gains with MPO and responses.
        /// </summary>
        private void UpdateTargetDependentProperties(bool initializeGains)
        {

            InitializeDisplayTargets();
            // Initial gains must be rebuilt before InitializeCompGains, which copies them into
            // Gains; the same holds for SetupInitialMPO before InitializeMPO.
            SetupInitialGain();
            SetupInitialMPO();

            if (initializeGains || IsInitialFitInProgess)
            {
                if (_Session.IsReadingFromDevice == false)
                {
                    if (_Session.LoadFactoryPresets)
                    {
                        InitializeCompGainsForFactorySettings();
                    }
                    else
                    {
                        InitializeCompGains();
                        //Capacity UAT: MPO gain input levels changes affects target and Audibility as hardcoded values present
                        InitializeMPO(); 
                        ReloadResponses();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds InitialGains for the mode CompressionModeManager currently reports.
        /// </summary>
        public void SetupInitialGain()
        {
            SetupInitialGain(CurrentCompressionMode);
        }

        /// <summary>
        /// Compression mode the product's program slots hand out next, or the enum value 0 when
        /// there are no slots.
        /// </summary>
        public CurveCompressionMode NextCompressionMode
        {
            get
            {
                CurveCompressionMode nextMode = (CurveCompressionMode)0;
                ProgramSlots slots = _Product.AvailablePrograms;
                if (slots == null || slots.Count == 0)
                {
                    return nextMode;
                }


                return slots.NextCompressionMode;
            }
        }

        private bool IsCurrentCouplerTwoCC()
        {
            if (_Session.CouplerType != null)
            {
                return _Session.CouplerType.ID == CouplerTypes.TwoCC2553.ToString();
            }
            return false;
        }

        /// <summary>
        /// HardCase or no coupler: no correction. 2cc: correction unless the target rule supports
        /// pediatric fits and pediatric correction applies. Any other coupler: correction.
        /// </summary>
        private bool ShouldApplyCouplerCorrections()
        {
            bool corrections = false;
            if (_Session.CouplerType != null)
            {
                if (_Session.CouplerType.ID == CouplerTypes.HardCase.ToString())
                {
                    corrections = false;
                }
                else if (IsCurrentCouplerTwoCC())
                {
                    if (_Session.TargetRule != null)
                    {
                        corrections = !(
                            _Session.TargetRule.IsPediatricFitSupported && _Session.ShouldApplyPediatricAgeCorrection(true)
                        );
                    }
                }
                else
                {
                    corrections = true;
                }
            }
            return corrections;
        }

        /// <summary>
        /// Re-sends the current TSG.Enabled value to the device program.
        /// </summary>
        private void ReloadTsgOutputCurve()
        {
            if (Environment != null && Environment.Features.ContainsKey("TSG.Enabled") && _FrameWorkController != null)
            {
                Feature feature = Environment.Features["TSG.Enabled"];
                if (feature != null)
                {
                    _FrameWorkController.SetFeatureOnProgram(
                        _Side,
                        ProgramIndex,
                        feature.RatatoskID,
                        feature.Value);
                }
            }
        }

        /// <summary>
        /// Walks the product input levels in ascending order and caps each curve by the curve of
        /// the previous level. For example, 30 at 50 dB and 32 at 65 dB becomes 30 and 30. On error
        /// or missing data the input is returned unchanged.
        /// </summary>
        private CurveCollection MakeCurvesAsCurveLinear(CurveCollection curves)
        {
            List<InputLevels> inputLevels = _Product.InputLevels;
            if (curves != null && curves.Count > 0 && inputLevels != null)
            {
                lock (this)
                {
                    try
                    {
                        // clone sorted input level list
                        List<InputLevels> orderedLevelList = new List<InputLevels>(inputLevels);
                        CurveCollection resultCollection = new CurveCollection();
                        orderedLevelList.Sort();

                        foreach (InputLevels level in orderedLevelList)
                        {
                            SysCurve currCurve = curves.GetCurveByInputLevel(level);
                            if (currCurve != null)
                            {
                                // apply current value as max limit to previously processed curve
                                if (resultCollection.Count > 0)
                                {
                                    // The limit is applied to the curve object returned by the
                                    // lookup, so the caller's collection is changed along with the
                                    // result.
                                    currCurve.ApplyMaxLimit(resultCollection.Last());
                                }
                                resultCollection.Add(currCurve);
                            }
                        }
                        return resultCollection;

                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                        return curves;
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// Pulls responses for the chosen set from the device and stores them only when the
        /// matching gains exist. They get coupler correction, speech offsets and the non-rising
        /// limit. CR for that set is recalculated even when nothing new arrives.
        /// </summary>
        public void ReloadResponses(SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (_FrameWorkController == null || _FrameWorkController.IsTempProductCreationInProgress)
            {
                return;
            }
            CurveCollection responses = _FrameWorkController.GetProgramResponses(_Side, ProgramIndex, _Product.InputLevels, eCurves);
            if (responses.Any())
            {
                if ((eCurves == SatisfyCurves.EndNone && Gains.Any())
                        || (eCurves == SatisfyCurves.Start && SatisfyStartGains.Any())
                        || (eCurves == SatisfyCurves.Current && SatisfyCurrentGains.Any()))
                {
                    if (ShouldApplyCouplerCorrections() && _Product.CouplerCorfig != null)
                    {
                        _Session.FittingRuleManager.ApplyCouplerCorrection(_Side, ref responses, _Product.CouplerCorfig);
                    }

                    // Add Speech Weight Offsets from Device Applicable for only Satisfy V2 Logic
                    if (_Session.StimulusType == StimulusTypes.Speech)
                    {
                        _Session.FittingRuleManager.ApplySpeechWeightedNoiseOffsets(_Side, ref responses);
                    }

                    // Stored with shouldReapplyDSL5Offsets set, so device responses get the DSL v5
                    // pediatric conversion without a forced update.
                    CurveCollection newResponses = MakeCurvesAsCurveLinear(responses);
                    if (eCurves == SatisfyCurves.Start)
                    {
                        SetResponses(SatisfyStartResponses, newResponses, true);
                        NotifyChange("SatisfyStartResponses");
                    }
                    else if (eCurves == SatisfyCurves.Current)
                    {
                        SetResponses(SatisfyCurrentResponses, newResponses, true);
                        NotifyChange("SatisfyCurrentResponses");
                    }
                    else
                    {
                        SetResponses(Responses, newResponses, true);
                        NotifyChange("Responses");
                    }
                }
            }
            CalculateCR(eCurves);
        }

        /// <summary>
        /// Gains copied from the product maximum gains and optionally raised by intensityOffset,
        /// for example max 40 with offset -10 gives 30. MPO is then set to the product maximum.
        /// </summary>
        public void SetGainsForFactorySettings(int? intensityOffset = null)
        {
            CurveCollection newGains = new CurveCollection();
            CurveCollection maximumGain = _Product.MaximumGains.Clone() as CurveCollection;
            if (maximumGain != null)
            {
                foreach (SysCurve curve in maximumGain)
                {
                    SysCurve newCurve = new SysCurve(curve.Pairs, CurveTypes.Gain, curve.SoundInputLevel);

                    if (intensityOffset != null)
                    {
                        newCurve.Increment(intensityOffset.Value);
                    }

                    newGains.Add(newCurve);
                }

                if (newGains.Count > 0)
                {
                    Gains = newGains;
                }
                else
                {
                    // If the maximum gains produce no curves, the rule-based compensation gains
                    // are used instead.
                    InitializeCompGains();
                }
            }
            SetMaxMPO();
        }

        /// <summary>
        /// Copies the product maximum MPO into MPO through its setter; it does nothing when no
        /// maximum values are loaded.
        /// </summary>
        private void SetMaxMPO()
        {
            if (_Product.MaxMPOValues != null && _Product.MaxMPOValues.Count > 0)
            {
                CurveCollection newMPO = new CurveCollection();
                foreach (var curve in _Product.MaxMPOValues.Clone() as CurveCollection)
                {
                    newMPO.Add(curve);
                }

                MPO = newMPO;
            }
        }
        /// <summary>
        /// Builds factory gains from the product maximum gains according to the environment's
        /// factory gain type. An unknown type, or a type that yields no curves, falls back to the
        /// rule-based compensation gains.
        /// </summary>
        private void InitializeCompGainsForFactorySettings()
        {
            if (Environment.FactoryGainType == FactoryGainTypes.UnKnown)
            {
                InitializeCompGains();
                return;
            }
            CurveCollection newGains = new CurveCollection();
            CurveCollection maximumGain = _Product.MaximumGains.Clone() as CurveCollection;
            if (maximumGain != null)
            {
                FactoryGainTypes gainsCurveType = Environment.FactoryGainType;

                // Use NFG +OLO+ MP for accessory features. NFG+OLO for non-accessory features.
                if (Environment.ID == "AcousticTelephone" && !_Product.IsAccessory(this))
                {
                    // The acoustic telephone environment of a non-accessory program always uses
                    // the NFGOLOMP type, whatever the environment specifies.
                    gainsCurveType = FactoryGainTypes.NFGOLOMP;
                }
                foreach (SysCurve curve in maximumGain)
                {
                    SysCurve newCurve = new SysCurve(curve.Pairs, CurveTypes.Gain, curve.SoundInputLevel);

                    switch (gainsCurveType)
                    {
                        case FactoryGainTypes.NFGOLO:
                            {
                                // Adds a copy capped at -14 to the curve: a maximum of 30 becomes
                                // 30 + (-14) = 16, and -20 becomes -40. NFGOLOMP below does the
                                // same with -7, so 30 becomes 23.
                                SysCurve outputcurve = newCurve.Clone();
                                outputcurve.ApplyMaxLimit(-14);
                                newCurve.Add(outputcurve);
                                break;
                            }
                        case FactoryGainTypes.NFGOLOMP:
                            {
                                SysCurve outputcurve = newCurve.Clone();
                                outputcurve.ApplyMaxLimit(-7);
                                newCurve.Add(outputcurve);
                                break;
                            }
                        case FactoryGainTypes.LIN18:
                            {
                                // Linear types only cap the maximum gain at a flat value: 18 here,
                                // 10 for LIN10 and 20 for LIN20.
                                newCurve.ApplyMaxLimit(18);
                                break;
                            }
                        case FactoryGainTypes.LIN10:
                            {
                                newCurve.ApplyMaxLimit(POWERBAND_506580_INPUTLEVELS_GAIN_DIFF);
                                break;
                            }
                        case FactoryGainTypes.LIN20:
                            {
                                newCurve.ApplyMaxLimit(POWERBAND_5080_INPUTLEVELS_GAIN_DIFF);
                                break;
                            }
                        case FactoryGainTypes.UnKnown:
                            {
                                break;
                            }
                    }

                    newGains.Add(newCurve);
                }

                if (newGains.Count > 0)
                {
                    Gains = newGains;
                }
                else
                {
                    InitializeCompGains();
                }
            }
        }

        /// <summary>
        /// Combines one bit per input level, 50, 65, 70, 80 or 90, into a PowerBands value; that
        /// value is returned only if it is a defined member, otherwise Unknown. A duplicate or
        /// unsupported level throws, and a null or empty collection returns Unknown.
        /// </summary>
        public static PowerBands GetCurveConfiguration(CurveCollection curves)
        {
            PowerBands eBand = PowerBands.Unknown;
            int bandId = 0;
            if (curves != null && curves.Any())
            {
                for (int i = 0; i < curves.Count; i++)
                {
                    switch (curves[i].SoundInputLevel)
                    {
                        case InputLevels.DB50:
                            {
                                if ((bandId & (int)PowerBands.OnePowerBand_50) == 0)
                                {
                                    bandId |= (int)PowerBands.OnePowerBand_50;
                                }
                                else
                                {
                                    throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with duplicate curve collection IL:DB50 - index : " + i.ToString(), ExceptionSeverity.Critical);
                                }
                                break;
                            }
                        case InputLevels.DB65:
                            {
                                if ((bandId & (int)PowerBands.OnePowerBand_65) == 0)
                                {
                                    bandId |= (int)PowerBands.OnePowerBand_65;
                                }
                                else
                                {
                                    throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with duplicate curve collection IL:DB65 - index : " + i.ToString(), ExceptionSeverity.Critical);
                                }
                                break;
                            }
                        case InputLevels.DB70:
                            {
                                if ((bandId & (int)PowerBands.OnePowerBand_70) == 0)
                                {
                                    bandId |= (int)PowerBands.OnePowerBand_70;
                                }
                                else
                                {
                                    throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with duplicate curve collection IL:DB70 - index : " + i.ToString(), ExceptionSeverity.Critical);
                                }
                                break;
                            }
                        case InputLevels.DB80:
                            {
                                if ((bandId & (int)PowerBands.OnePowerBand_80) == 0)
                                {
                                    bandId |= (int)PowerBands.OnePowerBand_80;
                                }
                                else
                                {
                                    throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with duplicate curve collection IL:DB80 - index : " + i.ToString(), ExceptionSeverity.Critical);
                                }
                                break;
                            }
                        case InputLevels.DB90:
                            {
                                if ((bandId & (int)PowerBands.OnePowerBand_90) == 0)
                                {
                                    bandId |= (int)PowerBands.OnePowerBand_90;
                                }
                                else
                                {
                                    throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with duplicate curve collection IL:DB90 - index : " + i.ToString(), ExceptionSeverity.Critical);
                                }
                                break;
                            }
                        default:
                            {
                                throw new DFuseException("Fuse.Program.GetCurveConfiguration was called with a curve wit unknown IL - index : " + i.ToString(), ExceptionSeverity.Critical);
                            }
                    }
                }

                if (Enum.IsDefined(typeof(PowerBands), (PowerBands)bandId))
                {
                    eBand = (PowerBands)bandId;
                }
                else
                {
                    eBand = PowerBands.Unknown;
                }
            }
            return eBand;
        }

        /// <summary>
        /// Raises higher-level gain curves in place so the gain drop between adjacent levels at
        /// each frequency is at most the band layout's limit. Layouts without a rule, including
        /// 65/70 and 70/80/90, are left unchanged.
        /// </summary>
        public static void MakeGainsWithinCR(ref CurveCollection curves)
        {
            if (curves != null && curves.Any())
            {
                SysCurve curveMinIL = null;
                SysCurve curveMidIL = null;
                SysCurve curveMaxIL = null;
                double intensityDifference = 0.0f;
                PowerBands eBand = GetCurveConfiguration(curves);
                switch (eBand)
                {
                    case PowerBands._6_7: // 65/70
                        {
                            break;
                        }
                    case PowerBands._7_8_9: // 70/80/90
                        {
                            break;
                        }
                    case PowerBands.TwoPowerBands_5080: // 50/80
                        {
                            curveMinIL = curves.GetCurveByInputLevel(InputLevels.DB50);
                            curveMaxIL = curves.GetCurveByInputLevel(InputLevels.DB80);
                            intensityDifference = POWERBAND_5080_INPUTLEVELS_GAIN_DIFF;
                            curveMidIL = null;
                            break;
                        }
                    case PowerBands.ThreePowerBands_506580: // 50/65/80
                        {
                            curveMinIL = curves.GetCurveByInputLevel(InputLevels.DB50);
                            curveMidIL = curves.GetCurveByInputLevel(InputLevels.DB65);
                            curveMaxIL = curves.GetCurveByInputLevel(InputLevels.DB80);
                            intensityDifference = POWERBAND_506580_INPUTLEVELS_GAIN_DIFF;
                            break;
                        }
                    case PowerBands.ThreePowerBands_507090: // 50/70/90
                        {
                            curveMinIL = curves.GetCurveByInputLevel(InputLevels.DB50);
                            curveMidIL = curves.GetCurveByInputLevel(InputLevels.DB70);
                            curveMaxIL = curves.GetCurveByInputLevel(InputLevels.DB90);
                            // The 50/70/90 layout uses the 15 dB limit.
                            intensityDifference = POWERBAND_507080_INPUTLEVELS_GAIN_DIFF;
                            break;
                        }
                    default:
                        {
                            // do nothing
                            break;
                        }
                }

                if (curveMinIL != null && curveMaxIL != null)
                {
                    if (intensityDifference != 0.0f)
                    {
                        double maxIL = 0.0f;
                        double minIL = 0.0f;
                        double midIL = 0.0f;
                        double intensityDiffInPairs = 0.0f;
                        // Frequencies come from the highest-level curve; the other curves are read
                        // at the same frequencies.
                        foreach (double freq in curveMaxIL.Pairs.Keys)
                        {
                            maxIL = (double)curveMaxIL[freq];
                            minIL = (double)curveMinIL[freq];
                            if (curveMidIL != null)
                            {
                                //3 band circuit
                                midIL = (double)curveMidIL[freq];
                                // Three-band example with limit 10: 40, 25 and 15 give a drop of
                                // 15 to the middle, so middle becomes 30. The drop from 30 to 15
                                // is then 15, so the top becomes 20.
                                intensityDiffInPairs = minIL - midIL;
                                if (intensityDiffInPairs > intensityDifference)
                                {
                                    midIL = curveMidIL.Pairs[freq].Intensity + (intensityDiffInPairs - intensityDifference);
                                    curveMidIL.Pairs[freq].Intensity = midIL;
                                }

                                intensityDiffInPairs = midIL - maxIL;
                                if (intensityDiffInPairs > intensityDifference)
                                {
                                    curveMaxIL.Pairs[freq].Intensity += intensityDiffInPairs - intensityDifference;
                                }
                            }
                            else
                            {
                                // two band circuit
                                intensityDiffInPairs = minIL - maxIL;
                                // Two-band example with limit 20: 40 and 15 give a drop of 25, so
                                // the 80 dB curve rises by 5 to 20.
                                if (intensityDiffInPairs > intensityDifference)
                                {
                                    // increase intensity
                                    curveMaxIL.Pairs[freq].Intensity += intensityDiffInPairs - intensityDifference;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds InitialGains for each product input level from the rule targets, adds environment
        /// offsets, then caps by the lower level's gain and by the maximum gain. MakeGainsWithinCR
        /// then limits the drops. The result is checked by ValidateCurves, which may set Responses
        /// or reload them.
        /// </summary>
        private void SetupInitialGain(CurveCompressionMode compressionMode)
        {
            if (_Product == null)
            {
                return;
            }
            CurveCollection newInitialGains = new CurveCollection();

            List<InputLevels> levels = _Product.InputLevels;

            CurveCollection targets = null;
            // Satisfy targets take precedence. Otherwise coupler targets are used under pediatric
            // correction, or the rule targets for the given compression mode.
            if (_Product.IsSatisfyEnabled && FittingRule != null)
            {
                targets = FittingRule.SatisfyTargets;
            }
            else if (FittingRule != null && _Session != null)
            {
                // use couplervalues
                targets = _Session.ShouldApplyPediatricAgeCorrection(true) ? FittingRule.CouplerTargets : FittingRule.GetTargets(compressionMode);
            }

            if (levels != null && targets != null)
            {
                // Sorts the product's own input level list in place, ascending, so each curve
                // below is capped by the lower level's curve.
                levels.Sort();

                foreach (InputLevels level in levels)
                {
                    // The target is copied onto the default gain frequencies, so every initial
                    // curve has the same frequency points.
                    SysCurve defaultCurve = new SysCurve(FittingRuleConstants.DefaultGainFrequencies, CurveTypes.Gain, level);
                    defaultCurve.CopyValues(targets.GetCurveByInputLevel(level));

                    SysCurve offsetEnvCurve = null;
                    if (Environment != null
                        && Environment.EnvironmentOffsetGroups.Count > 0
                        && Environment.EnvironmentOffsetGroups[0].Offsets != null)
                    {
                        offsetEnvCurve = Environment.EnvironmentOffsetGroups[0].Offsets.GetCurveByInputLevel(level);
                    }

                    if (offsetEnvCurve != null)
                    {
                        defaultCurve.Add(offsetEnvCurve);
                        defaultCurve.ConvertToIntegers();
                    }
                   
                    defaultCurve.ApplyMinLimit(0);
                    
                    // Gain may not grow with input level: 25 at 50 dB and 28 at 65 dB gives 25 at
                    // 65 dB.
                    if (newInitialGains.Count > 0)
                    {
                        defaultCurve.ApplyMaxLimit(newInitialGains.Last());
                    }

                    SysCurve maxgaincurve = _Product.MaximumGains.GetCurveByInputLevel(level);

                    if (maxgaincurve != null)
                    {
                        defaultCurve.ApplyMaxLimit(maxgaincurve);
                    }

                    // Initially setting with Input Levels Too, Since it considered in DLL
                    defaultCurve.SoundInputLevel = level;
                    newInitialGains.Add(defaultCurve);
                }
            }
            if (newInitialGains.Count > 0)
            {
                MakeGainsWithinCR(ref newInitialGains);
                InitialGains = newInitialGains;
                ValidateCurves(newInitialGains);
            }
        }

        /// <summary>
        /// Resets Gains from InitialGains through SetGain with DSL v5 reapply. Clearing _Gains
        /// first makes the comparison report a change, so the curves are always processed and sent.
        /// It does nothing when InitialGains is empty.
        /// </summary>
        public void InitializeCompGains()
        {
            if (InitialGains != null
                && InitialGains.Any()
                && (InitialGains.Clone() as CurveCollection).Any())
            {
                _Gains.Clear();
                SetGain(ref _Gains, InitialGains, SatisfyCurves.EndNone, shouldReapplyDSL5Offsets: true);
            }
        }


        /// <summary>
        /// If the new curves and the current responses both contain only zeros, the curves become
        /// the responses, padded with 0 at missing default frequencies, and CR is computed from
        /// them. Otherwise responses are reloaded from the device.
        /// </summary>
        private void ValidateCurves(CurveCollection curves)
        {
            bool hasData = false;

            foreach (var curve in curves)
            {
                if (HasNonZeroPoints(curve))
                {
                    hasData = true;
                    break;
                }
            }

            bool hasRespData = false;

            foreach (var curve in Responses)
            {
                if (HasNonZeroPoints(curve))
                {
                    hasRespData = true;
                    break;
                }
            }

            if (!hasData && !hasRespData)
            {

                Responses = curves;
                foreach (var curve in Responses)
                {
                    foreach (double freq in FittingRuleConstants.DefaultGainFrequencies)
                    {
                        if (!curve.Pairs.Keys.Contains(freq))
                            curve.Pairs.Add(freq, new SysCurvePoint(freq, 0));
                    }
                }
                CalculateCR();
            }
            else
            {
                ReloadResponses();
            }
        }

        /// <summary>
        /// True when the curve has at least one point whose value is not 0.
        /// </summary>
        private bool HasNonZeroPoints(SysCurve curve)
        {
            SysCurve c = new SysCurve(curve.Pairs);
            foreach (var freq in c.Pairs.Keys)
            {
                if (curve[freq] != 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets MPO to a clone of _InitialMPO with the environment's MPOGain offset added to each
        /// curve. It does nothing before SetupInitialMPO has filled _InitialMPO.
        /// </summary>
        public void InitializeMPO()
        {
            if (_InitialMPO != null && _InitialMPO.Count > 0)
            {
                CurveCollection mpos = _InitialMPO.Clone() as CurveCollection;

                if (_Environment != null && _Environment.EnvironmentOffsetGroups.Count > 0 && _Environment.EnvironmentOffsetGroups[0].Offsets.Count > 0)
                {
                    SysCurve curve = _Environment.EnvironmentOffsetGroups[0].Offsets.GetCurveByType(CurveTypes.MPOGain);
                    if (curve != null)
                    {
                        foreach (SysCurve mpoCurve in mpos)
                        {
                            mpoCurve.Add(curve);
                        }
                    }
                }

                MPO = mpos;
            }
        }        

        public CommunicationStatusMessage Start()
        {
            CommunicationStatusMessage returnValue = CommunicationStatusMessage.Success;

            {
                // Returns Success without contacting the device when the product is not connected,
                // the Framework boot flag is not set, or the session is reading from the device.
                // With no controller the result is also Success.
                if (GetActiveProduct().IsConnected == false ||
                    GetActiveProduct().GetIsDoNotBootFlag(FuseDoNotBootFlag.Framework) == false ||
                    Session.Instance.IsReadingFromDevice == true)
                {
                    returnValue = CommunicationStatusMessage.Success;
                }
                else if (_FrameWorkController != null)
                {
                    returnValue = _FrameWorkController.StartProgram(_Side, ProgramIndex);
                }

            }

            return returnValue;
        }

        #region Ratatosk commands

        #region IInstrumentAppCommands
        /// <summary> 
        /// This methods executes the provided command and if there are parameters to the command, 
        /// we can send it through the params[] below, it also returns the outcome of the
        /// command call from ratatosk. 
        /// </summary>
        /// <param name="commandKey">command key that is of type ProgramCommandType </param>
        /// <param name="parameters">This has the relevant parameters to pass to the Ratatosk command</param>
        /// <returns>arbitrary object sent from the Ratatosk command</returns>
        public object ExecuteCommandOnInstrument(string commandKey, params object[] parameters)
        {
            // Returns null when there is no controller or when the command throws; the exception
            // goes to ExceptionHandler and is not rethrown.
            object returnValue = null;
            try
            {

                if (_FrameWorkController != null)
                {

                    returnValue = _FrameWorkController.ExecuteCommandOnProgram(_Side, ProgramIndex, commandKey, parameters);
                }
            }
            catch (Exception exception)
            {
                returnValue = null;
                ExceptionHandler.HandleException(exception);
            }

            return returnValue;
        }
        /// <summary>
        /// Load the MSG curve data from the current program
        /// </summary>
        /// <returns>The MSG curve data object</returns>
        public SysCurve LoadMsgCurve()
        {
            // Only returns the device's curve and does not store it in MSGCurve; null without a
            // controller.
            SysCurve MsgCurve = null;

            if (_FrameWorkController != null)
            {
                MsgCurve = _FrameWorkController.GetMaxStableGain(_Side, ProgramIndex);
            }

            return MsgCurve;
        }
        #endregion IInstrumentAppCommands  
        #endregion Ratatosk Commands

        /// <summary>
        /// True only for a wireless product in run mode, not reading from the device, whose device
        /// program has the IsWirelessDisabled feature, with an input mode of DAI, telecoil or
        /// external streaming (with or without Mic1).
        /// </summary>
        public bool IsWirelessDisabled()
        {
            bool isDisabled = false;

            if ((_FrameWorkController != null) && (_Product != null) && (_Session != null) && (_Environment != null) &&
                _Product.IsWireless && !_Session.IsReadingFromDevice && (_Session.Mode == FittingMode.Run) && (_FrameWorkController.HasFeatureOnProgram(_Side, "IsWirelessDisabled", ProgramIndex)))
            {
                Feature inputMode = _Environment.Features.Values.FirstOrDefault(p => p.RatatoskID == "InputMode");

                if ((inputMode != null) && (inputMode.Value is FeatureValue))
                {
                    var value = inputMode.Value as FeatureValue;
                    if (value != null)
                    {
                        string InputModeId = value.RatatoskID;

                        if (InputModeId == "DAI" || InputModeId == "DAIMic1" || InputModeId == "Telecoil" || InputModeId == "TelecoilMic1" || InputModeId == "ExternalStreaming" || InputModeId == "ExternalStreamingMic1")
                        {
                            isDisabled = true;
                        }
                    }
                }
            }

            return isDisabled;
        }

        /// <summary>
        /// Function mutes when the wireless is disabled
        /// </summary>
        private void Mute()
        {
            // Asks the product to mute; called when the environment is applied and wireless is
            // disabled.
            if (_Product != null)
            {
                _Product.SetMute(true);
            }
        }

        /// <summary>
        /// BLE and MFi products always take the environment's remote-control app name, up to 27
        /// characters. Other products keep an existing name; an empty one gets the location-based
        /// default, or stays empty for accessory programs.
        /// </summary>
        private void UpdateProgramDisplayName(ActiveProduct activeProduct)
        {
            if ((activeProduct == null) || (activeProduct.ProductStore == null))
            {
                return;
            }
            if (activeProduct.IsBLEDevice || activeProduct.IsMFISupported)
            {
                ProgramDisplayNameLength = 27;
                DisplayName = Environment.RemoteControlAppName.ToString();
            }
            else
            {
                if (String.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = (!activeProduct.IsAccessory(this) ?
                            GetDisplayNameFromLocation(_StringServiceManager.GetString(ProgramPrefix).StringValue) : string.Empty);
                }
            }
        }
        /// <summary>
        /// Keeps the features' program index equal to this program's index so feature writes reach
        /// the right device slot.
        /// </summary>
        private void OnProgramIndexChanged()
        {
            if ((Environment != null) && (Environment.Features != null))
            {
                Environment.Features.ProgramIndex = ProgramIndex;
            }
        }


        /// <summary>
        /// Attaches or detaches target and display-target handlers on the fitting rule manager for
        /// this side; any side other than left uses the right-ear events. Without a product nothing
        /// is changed.
        /// </summary>
        private void ToggleFittingRuleEventListeners(bool bEnable)
        {
            if (_Product != null)
            {
                if (bEnable)
                {
                    if (_Side == EarSide.LEFT_EAR)
                    {
                        _Session.FittingRuleManager.TargetLeftUpdated += OnFittingRuleTargetUpdated;
                        _Session.FittingRuleManager.DisplayTargetLeftUpdated += OnFittingRuleDisplayTargetUpdated;
                    }
                    else
                    {
                        _Session.FittingRuleManager.TargetRightUpdated += OnFittingRuleTargetUpdated;
                        _Session.FittingRuleManager.DisplayTargetRightUpdated += OnFittingRuleDisplayTargetUpdated;
                    }
                }
                else
                {
                    if (_Side == EarSide.LEFT_EAR)
                    {
                        _Session.FittingRuleManager.TargetLeftUpdated -= OnFittingRuleTargetUpdated;
                        _Session.FittingRuleManager.DisplayTargetLeftUpdated -= OnFittingRuleDisplayTargetUpdated;
                    }
                    else
                    {
                        _Session.FittingRuleManager.TargetRightUpdated -= OnFittingRuleTargetUpdated;
                        _Session.FittingRuleManager.DisplayTargetRightUpdated -= OnFittingRuleDisplayTargetUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// A target update rebuilds the derived curves but resets gains only during an initial fit.
        /// </summary>
        private void OnFittingRuleTargetUpdated(object sender, EventArgs e)
        {
            UpdateTargetDependentProperties(false);
        }

        /// <summary>
        /// A display-target update rebuilds display targets and reloads responses, and also the
        /// Satisfy current responses when Satisfy is enabled.
        /// </summary>
        private void OnFittingRuleDisplayTargetUpdated(object sender, EventArgs e)
        {
            InitializeDisplayTargets();
            ReloadResponses();
            if (_Product != null && _Product.IsSatisfyEnabled)
            {
                ReloadResponses(SatisfyCurves.Current);
            }
        }

        /// <summary>
        /// Builds display targets for the current compression mode at each product input level.
        /// Environment offsets are added when the preference asks for them, then coupler and speech
        /// corrections. Each level is floored at 0 and capped by the previous level.
        /// </summary>
        public void InitializeDisplayTargets()
        {
            CurveCollection targets = new CurveCollection();

            if (_FittingRule != null && _Product != null)
            {
                bool applyOffsets = false;
                Preference offsetPref = _Session.FindPreference("ApplyEnvOffsetsToTarget");
                if (offsetPref != null)
                {
                    applyOffsets = (bool)offsetPref.Value;
                }

                CurveCollection displayTargets = _FittingRule.GetTargets(CurrentCompressionMode);

                foreach (InputLevels level in _Product.InputLevels)
                {
                    SysCurve targetCurve = displayTargets.GetCurveByInputLevel(level).Clone();

                    if (applyOffsets && _Environment != null
                        && _Environment.EnvironmentOffsetGroups.Count > 0
                        && _Environment.EnvironmentOffsetGroups[0].Offsets.Count > 0)
                    {
                        // A level without offset data is reported and left out, so DisplayTargets
                        // can hold fewer curves than there are input levels.
                        if (_Environment.EnvironmentOffsetGroups[0].Offsets.GetCurveByInputLevel(level) == null)
                        {
                            ExceptionHandler.HandleException(new DFuseException(String.Format(CultureInfo.InvariantCulture, "Offset data for input level {0} is missing from the {1} environment offsets", level, _Environment.Name), ExceptionSeverity.Critical));
                            continue;
                        }

                        targetCurve.Add(_Environment.EnvironmentOffsetGroups[0].Offsets.GetCurveByInputLevel(level));
                    }

                    targets.Add(targetCurve);
                }

                if (_Session.CouplerType != null)
                {
                    if (_Session.CouplerType.ID != CouplerTypes.HardCase.ToString())
                    {
                        if (_Product.CouplerCorfig != null)
                        {
                            _Session.FittingRuleManager.ApplyCouplerCorrection(_Side, ref targets, _Product.CouplerCorfig);
                        }
                    }
                }

                // Responses measured in Speech Weighted when the stimulus type is Speech
                if (_Session.StimulusType == StimulusTypes.Speech)
                {
                    _Session.FittingRuleManager.ApplySpeechWeightedNoiseOffsets(_Side, ref targets);
                }
            }
            DisplayTargets = targets;
            // Caps follow list order: with 30 at 50 dB and 33 at 65 dB, the second becomes 30.
            for (int i = 0; i < DisplayTargets.Count; i++)
            {
                DisplayTargets[i].ApplyMinLimit(0);
                if (i > 0)
                {
                    DisplayTargets[i].ApplyMaxLimit(DisplayTargets[i - 1]);
                }
            }

            NotifyChange("DisplayTargets");
        }

        /// <summary>
        /// Adds the rule's rear/OSPL offsets for the curve's input level, and speech-weighted
        /// offsets for non-DSLv5 rules with speech stimulus. Response curves are then capped at the
        /// displayed MPO. Without a rule offset for that level, an unmodified clone is returned.
        /// </summary>
        private SysCurve ConvertToOutputCurve(SysCurve curveToCorrect)
        {
            SysCurve outputEstimation = null;
            if (FittingRule != null && curveToCorrect != null)
            {
                outputEstimation = curveToCorrect.Clone();
                SysCurve rearOff = FittingRule.RearOrOSPLTargetsOffsets.GetCurveByInputLevel(curveToCorrect.SoundInputLevel);
                if (rearOff != null)
                {
                    SysCurve offsetClone = rearOff.Clone();

                    // Missing frequencies are added to the offset copy so Add covers every point
                    // of the curve being corrected.
                    foreach (double freq in curveToCorrect.Pairs.Keys)
                    {
                        if (!offsetClone.Pairs.ContainsKey(freq))
                        {
                            offsetClone.Pairs.Add(freq, new SysCurvePoint(freq));
                        }
                    }

                    if (_Session.StimulusType == StimulusTypes.Speech && !(_FittingRule is DSLv5))
                    {
                        SysCurve speechOffset = null;
                        if (_FittingRule != null
                            && _FittingRule.SpeechWeightedOffsets != null
                            && _FittingRule.SpeechWeightedOffsets.SpeechWeightedNoise != null
                            && _FittingRule.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets != null
                            )
                        {
                            speechOffset = _FittingRule.SpeechWeightedOffsets.SpeechWeightedNoise.Offsets.GetCurveByInputLevel(curveToCorrect.SoundInputLevel);
                        }

                        if (speechOffset != null)
                        {
                            offsetClone.Add(speechOffset);
                        }
                    }

                    offsetClone.Prepare();
                    outputEstimation.Add(offsetClone);

                    // Only OE86db responses are capped, at the first DisplayMPO curve projected
                    // onto their frequencies; display targets typed otherwise are not capped.
                    if (curveToCorrect.Type == CurveTypes.OE86db)
                    {
                        SysCurve maxIntensity = DisplayMPO[0];
                        if (maxIntensity != null)
                        {
                            SysCurve clonedMPOCurve = new SysCurve(outputEstimation.AssignedFrequencies.ToArray(), CurveTypes.OE86db);
                            clonedMPOCurve.CopyAssignedValues(maxIntensity);
                            clonedMPOCurve.Prepare();
                            outputEstimation.ApplyMaxLimit(clonedMPOCurve);
                        }
                    }
                }
            }
            return outputEstimation;
        }

        #region GainClamping NOAH-8902
        /// <summary>
        /// This method does not tell you if the gain clamping curve is actually applied to the 
        /// currently running prorgam.  It can be that the prorgam gain did not exceed the MSG values.
        /// Use this check when you want to know if the user has it enabled and the product supports it.
        /// </summary>
        /// <returns>boolean indicating if the gain clamping curve would be applied if the app called Gains.AppsMSGLimitTotalResponse(p.MSGClampingCurve, false)</returns>
        public bool IsGainClampingEnabled()
        {
            // True when ShowMSGCurve holds, the product has a clamping curve and the session
            // enables gain clamping. SetGain and SetResponses use it to pick the clamping limit.
            bool applyGainClampingCurve = false;

            if (
                    ShowMSGCurve
                 && (_Product.MSGClampingCurve != null)
                 && Session.Instance.UseGainClamping
               )
            {
                applyGainClampingCurve = true;
            }

            return applyGainClampingCurve;
        }
        #endregion GainClamping NOAH-8902

        #region Event Triggers
        /// <summary>
        /// Invokes ValidateEnvironmentChanged with the new and old environment, marshalled to the
        /// main thread when called from another thread.
        /// </summary>
        internal void OnValidateEnvironmentChanged(Environment oldEnvironment)
        {
            if (ValidateEnvironmentChanged != null)
            {
                var eventArgs = new EventArgs<Environment, Environment>(_Environment, oldEnvironment);
                if (ValidateEnvironmentChanged != null)
                {
                    if (!ThreadManager.MainThread.CheckAccess())
                    {
                        ThreadManager.MainThread.Invoke(ValidateEnvironmentChanged, this, eventArgs);
                    }
                    else
                    {
                        ValidateEnvironmentChanged(this, eventArgs);
                    }
                }
            }
        }
        /// <summary>
        /// Raises EnvironmentChanged, except while a temporary product is being created. It then
        /// loads the MSG curve when needed, notifies Environment and rebuilds display targets.
        /// </summary>
        internal void OnEnvironmentChanged(Environment oldEnvironment)
        {
            if (EnvironmentChanged != null)
            {
                //The "Set" methods in ActiveProduct suppress the Framework communication when it is null, but this was suppressed for the event as well.
                //We actually amy need a different flag in the future to differentiate but for now this will work. The problem it fixes is when you remove 
                //a program that is not the current program and you get an index out of bounds coming from ratatosk when you later go to set one from 
                //the framework that is out of bounds.
                if (_FrameWorkController == null || !_FrameWorkController.IsTempProductCreationInProgress)
                {
                    var eventArgs = new EventArgs<Environment, Environment>(_Environment, oldEnvironment);
                    if (!ThreadManager.MainThread.CheckAccess())
                    {
                        ThreadManager.MainThread.Invoke(new EventHandler<EventArgs<Environment, Environment>>(EnvironmentChanged), this, eventArgs);
                    }
                    else
                    {
                        EnvironmentChanged(this, eventArgs);
                    }
                }
            }

            // Because && binds tighter than ||, this loads the MSG curve on the first environment,
            // or whenever no MSG curve is loaded yet.
            if (oldEnvironment == null && _Environment != null || MSGCurve == null)
            {
                _Product.LoadMSGCurve(this);
            }

            if (_Environment != null)
            {
                NotifyChange(PropertyNameKeys.Environment);
            }

            // Display targets depend on environment offsets, so they are rebuilt after every
            // environment change.
            InitializeDisplayTargets(); //This call is done becuase the the display Targets is updated for first setting of Linked program from the last program
            //and this call updates the offset values and the outputs are getting updated.
        }
        #endregion Event Triggers
    }
}
