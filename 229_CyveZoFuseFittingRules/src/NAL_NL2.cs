/*
 * Computes hearing-aid gain targets by loading fitting settings and audiogram values into a single
 * shared wrapper object, then reading gain and MPO curves back from it. Process runs a fixed
 * sequence. ApplySettings rebuilds one empty target curve per input level, and the audiograms are
 * loaded. Each target family (real-ear, 2cc coupler, ear simulator, satisfy, speech) then sets its
 * own TargetType, Selection and BandWidth on the wrapper, reapplies the common settings, and calls
 * GainAt once per input level. Because the wrapper keeps whatever was last written to it, every
 * step sets the fields it relies on before asking for gains. PostProcess applies offsets and
 * corrections and publishes the filled collections.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyveZo.Fuse.FittingRules
{
    #region NAL_NL2

    public class NAL_NL2 : FittingRule
    {
        NAL_NL2_Gender _Gender;
        AdultChild _ClientType;
        Vents _Vent;
        /// <summary>
        /// Defaults to thin tube; no shown code changes it, and ApplySettings forwards it to the
        /// wrapper as an int.
        /// </summary>
        NAL_NL2_Tubing _Tubing = NAL_NL2_Tubing.ThinTube;
        /// <summary>
        /// One wrapper instance is shared by every processing step and by SetCouplerType, so values
        /// written by an earlier step stay in effect until overwritten.
        /// </summary>
        NAL_NL2Wrapper _NL2wrapper = new NAL_NL2Wrapper();

        /// <summary>
        /// Copied unchanged into the wrapper on each ApplySettings call.
        /// </summary>
        int _WideBandCompressionThreshold = 52;
        /// <summary>
        /// Integer date in yyyyMMdd form. It is used as the date of birth when AgeInMonths is zero
        /// or negative.
        /// </summary>
        int _DefaultDateOfBirth = 19700101;
        /// <summary>
        /// Seeds the base Channels property at construction; ApplySettings later forwards Channels,
        /// not this field.
        /// </summary>
        int _Channels = 18;
        /// <summary>
        /// Starting age, 200 months (16 years 8 months). SetupClientsDateofBirth turns it into a
        /// birth date.
        /// </summary>
        int _AgeInMonths = 200;
        /// <summary>
        /// Written to the wrapper in ApplySettings, but each target step sets BandWidth again
        /// before calling GainAt.
        /// </summary>
        int _BandWidth = 1;

        #region constructors

        /// <summary>
        /// Leaves _ClientType at its enum default, as does the two-audiogram constructor.
        /// </summary>
        public NAL_NL2() : base()
        {
            InitializeNL2Params();
        }
        public NAL_NL2(Audiogram audiogram,  Audiogram otherSideAudiogram) : base(audiogram, otherSideAudiogram)
        {
            InitializeNL2Params();
        }
        /// <summary>
        /// This is the only constructor that sets _ClientType; ApplySettings and
        /// ApplySettingstoWrapper both forward it.
        /// </summary>
        public NAL_NL2(Audiogram audiogram, Audiogram otherSideAudiogram, AdultChild clientType) : base(audiogram, otherSideAudiogram)
        {
            _ClientType = clientType;
            InitializeNL2Params();
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Enables all three extra target kinds and sets the base age, aid quantity and channel
        /// count that Process later reads.
        /// </summary>
        private void InitializeNL2Params()
        {
            CanGenerateSpeechTargets = true;
            CanGenerateCouplerTargets = true;
            CanGenerateEarSimulatorTargets = true;

            AgeInMonths = _AgeInMonths;
            AidQuantity = AidQuantities.Unilateral;
            Channels = _Channels;
        }

        /// <summary>
        /// Resets every RECD/REDD/REUG type to Default, and the coupler and earpiece to HA2 with a
        /// foam tip, before looking at RECD and REUG. This stops measured settings from an earlier
        /// run carrying into this one.
        /// </summary>
        void ApplyPediatricRelatedParams()
        {
            _NL2wrapper.RECDtType = (int)RECDDataType.Default;
            _NL2wrapper.RECDhType = (int)RECDDataType.Default;
            _NL2wrapper.REDDType = (int)REDDDataType.Default;
            _NL2wrapper.REUGType = (int)REUGDataType.Default;
            _NL2wrapper.RECDmeasType = (int)RECDmeasType.Default;
            _NL2wrapper.EarPiece = (int)EarPiece.FoamTip;
            _NL2wrapper.RefCoupler = (int)RefCoupler.HA2;

            // When RECD is null the defaults stay: HA2 coupler, foam tip, no measured data.
            if (RECD != null)
            {
                // The transducer decides both the reference coupler and the earpiece: HA1 or HA2
                // gives the coupler, MOLD or TIP the earpiece.
                switch (RECD.Transducer)
                {
                    case Acoustic_Transform_Procedures.HA2_MOLD:
                    case Acoustic_Transform_Procedures.HA1_MOLD:
                        _NL2wrapper.RefCoupler = RECD.Transducer == Acoustic_Transform_Procedures.HA1_MOLD ? (int)RefCoupler.HA1 : (int)RefCoupler.HA2;
                        _NL2wrapper.EarPiece = (int)EarPiece.OwnMold;
                        break;
                    case Acoustic_Transform_Procedures.HA2_TIP:
                    case Acoustic_Transform_Procedures.HA1_TIP:
                        _NL2wrapper.RefCoupler = RECD.Transducer == Acoustic_Transform_Procedures.HA1_TIP ? (int)RefCoupler.HA1 : (int)RefCoupler.HA2;
                        _NL2wrapper.EarPiece = (int)EarPiece.FoamTip;
                        break;
                }

                // Measured RECD data is used only when flagged and non-empty. Setting both RECD
                // types to Measured makes ApplySettingstoWrapper skip its GetRECDtindiv9 and
                // GetRECDhindiv9 calls.
                if (RECD.UsingMeasured && RECD.Measured != null && RECD.Measured.AssignedFrequencies.Count > 0)
                {
                    _NL2wrapper.RECDtType = (int)RECDDataType.Measured;
                    _NL2wrapper.RECDmeasType = (int)RECDmeasType.Measured;
                    _NL2wrapper.RECDhType = (int)RECDDataType.Measured;
                    SetMeasuredCurveValues(RECD.Measured, RemDataType.RECD);
                }
            }

            // Same rule as RECD. A Measured REUG type makes ApplySettingstoWrapper skip
            // GetREURindiv9.
            if (REUG != null && REUG.UsingMeasured && REUG.Measured != null && REUG.Measured.AssignedFrequencies.Count > 0)
            {
                _NL2wrapper.REUGType = (int)REUGDataType.Measured;
                SetMeasuredCurveValues(REUG.Measured, RemDataType.REUG);
            }
        }
        /// <summary>
        /// Copies the base fitting properties into the wrapper, then rebuilds the target
        /// collections so that each has one empty curve per valid input level.
        /// </summary>
        void ApplySettings()
        {
            ApplyPediatricRelatedParams();

            _NL2wrapper.FittingDepth = (int)Depth;
            _NL2wrapper.Tubing = (int)_Tubing;
            _NL2wrapper.Vent = (int)_Vent;
            _NL2wrapper.Direction = (int)Orientation;
            _NL2wrapper.AidQuantity = (int)AidQuantity;
            _NL2wrapper.Limiting = (int)Limiting;
            _NL2wrapper.Channels = Channels;
            _NL2wrapper.BandWidth = _BandWidth;
            _NL2wrapper.WideBandCompressionThreshold = _WideBandCompressionThreshold;
            _NL2wrapper.Selection = (int)GainType;
            _NL2wrapper.Mic = (int)MicPosition;
            _NL2wrapper.AidType = (int)AidType;
            _NL2wrapper.AdultChild = (int)_ClientType;
            _NL2wrapper.TonalLanguage = (int)LanguageOption;

            // Undefined is taken out so no curve is made for it. Sorting makes the curves get
            // added in ascending level order.
            InputLevel.Remove(InputLevels.Undefined);
            InputLevel.Sort();

            // _EarSimulatorTargets is not cleared here, so its existing curves are kept and only
            // levels it lacks are added.
            _Targets.Clear();
            _CouplerTargets.Clear();
            _SpeechTargets.Clear();
            _CorfigCorrection.Clear();
            _SatisfyTargets.Clear();

            // The lookup before each Add means a level listed twice still gets only one curve per
            // collection.
            foreach (InputLevels input in InputLevel)
            {
                if(_Targets.GetCurveByInputLevel(input) == null)
                {
                    _Targets.Add(new SysCurve(CurveTypes.Target, input));
                }

                if (_SpeechTargets.GetCurveByInputLevel(input) == null)
                {
                    _SpeechTargets.Add(new SysCurve(CurveTypes.Target, input));
                }
                if (_CouplerTargets.GetCurveByInputLevel(input) == null)
                {
                    _CouplerTargets.Add(new SysCurve(CurveTypes.Target, input));
                }
                if (_EarSimulatorTargets.GetCurveByInputLevel(input) == null)
                {
                    _EarSimulatorTargets.Add(new SysCurve(CurveTypes.Target, input));
                }
                if (_CorfigCorrection.GetCurveByInputLevel(input) == null)
                {
                    _CorfigCorrection.Add(new SysCurve(CurveTypes.Target, input));
                }
                if (_SatisfyTargets.GetCurveByInputLevel(input) == null)
                {
                    _SatisfyTargets.Add(new SysCurve(CurveTypes.Target, input));
                }
            }

        }
        /// <summary>
        /// Returns null for any curve type other than air or bone conduction. Otherwise it returns
        /// a curve on the NAL input frequencies, pre-filled with 999. The code treats 999 as "no
        /// value".
        /// </summary>
        SysCurve GetAudiogramCurve(CurveTypes curveType, bool bUseOther)
        {
			SysCurve ret = null;
			if(curveType == CurveTypes.AirConduction || curveType == CurveTypes.BoneConduction)
			{

                ret = new SysCurve(FittingRuleConstants.NALInputFrequencies, curveType, InputLevels.Undefined, 999d);

                Audiogram audiogram = bUseOther ? OtherSideSource : Source;

                if (audiogram != null)
                {
                    SysCurve tmpAudiogram = (curveType == CurveTypes.AirConduction) ? audiogram.AirConduction : GetBoneConductionCurve(audiogram);

                    // Bone conduction is copied only when UseBoneConduction is set. Otherwise the
                    // curve stays all 999, and InititalizeAudiograms then keeps air conduction as
                    // the bone values.
                    if ((curveType == CurveTypes.BoneConduction && UseBoneConduction) || curveType == CurveTypes.AirConduction)
                    {
                        if (tmpAudiogram != null && tmpAudiogram.AssignedFrequencies.Count > 0)
                        {
                            foreach (double frequency in FittingRuleConstants.NALInputFrequencies)
                            {
                                if (tmpAudiogram.AssignedFrequencies.Contains(frequency))
                                {
                                    // Assigned thresholds are clamped to the range -10 to 130. For
                                    // example, 135 becomes 130 and -20 becomes -10.
                                    ret[frequency] = Math.Min(Math.Max(tmpAudiogram[frequency], -10d), 130d);
                                }
                                else if ( frequency <= 500d || frequency == 2000) //Only if NALInputFreqs
                                {
                                    // Unassigned frequencies at or below 500 Hz, or at 2000 Hz,
                                    // take whatever the source curve's indexer returns there,
                                    // without clamping. Other unassigned frequencies keep 999.
                                    ret[frequency] = tmpAudiogram[frequency];
                                }
                            }
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns true for a null or empty curve as well as for one whose every value is 999. A
        /// single real value makes it false.
        /// </summary>
        bool IsCurveContainsAllIntensityasNALUndefined(SysCurve curve)
        {
            bool bRet = true;
            if (curve != null && curve.AssignedFrequencies.Count > 0)
            {
                foreach (double freq in curve.AssignedFrequencies)
                {
                    if (curve[freq] != 999d)
                    {
                        bRet = false;
                        break;
                    }
                }
            }
            return bRet;
        }


        /// <summary>
        /// Fills the wrapper's air, bone and other-side air lists from GetAudiogramCurve.
        /// </summary>
        void InititalizeAudiograms()
        {
            SysCurve audiogramAirConductionCurve = GetAudiogramCurve(CurveTypes.AirConduction, false);
            SysCurve audiogramBoneConductionCurve = GetAudiogramCurve(CurveTypes.BoneConduction, false);
            SysCurve audiogramAirConductionOtherSideCurve = GetAudiogramCurve(CurveTypes.AirConduction, true);

            if (audiogramAirConductionCurve != null)
            {
                // Air conduction is also copied into BoneConduction, so bone defaults to the air
                // values unless a real bone curve replaces it below.
                _NL2wrapper.AirConduction = audiogramAirConductionCurve.GetIntensities().ToList();
                _NL2wrapper.BoneConduction = audiogramAirConductionCurve.GetIntensities().ToList();
            }

            if ( audiogramBoneConductionCurve != null && !IsCurveContainsAllIntensityasNALUndefined(audiogramBoneConductionCurve))
            {
                _NL2wrapper.BoneConduction = audiogramBoneConductionCurve.GetIntensities().ToList();
            }

            if (audiogramAirConductionOtherSideCurve != null)
            {
                _NL2wrapper.AirConductionOther = audiogramAirConductionOtherSideCurve.GetIntensities().ToList();
            }
        }

        /// <summary>
        /// The birth date is AgeInMonths months back from the current date, written as a yyyyMMdd
        /// integer. For example, 24 months gives the same month and day two years earlier. It is
        /// stored as year*10000 + month*100 + day.
        /// </summary>
        void SetupClientsDateofBirth()
        {
            _NL2wrapper.DateOfBirth = _DefaultDateOfBirth;
            if (AgeInMonths > 0)
            {
                DateTime dt = DateTime.Now.AddMonths(-AgeInMonths);
                string sDate = dt.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                if (!String.IsNullOrEmpty(sDate))
                {
                    _NL2wrapper.DateOfBirth = Int32.Parse(sDate, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Rebuilds the 2cc coupler MPO offsets as a curve of zeros on the DSL frequencies. It asks
        /// the wrapper for an SSPL curve under whatever settings the wrapper currently holds.
        /// </summary>
        void Process2ccCouplerMPO()
        {
            _CouplerMPOOffsets = null;
            _CouplerMPOOffsets = new SysCurve(FittingRuleConstants.DSLFrequencies, CurveTypes.Offset, InputLevels.Undefined,0);
            SysCurve mpo2cc = _NL2wrapper.GenerateMPO(MPO_Type.SSPL);
            if (mpo2cc != null && mpo2cc.AssignedFrequencies.Count > 0)
            {
                // For the TwoCCGain coupler the offsets become the rounded SSPL minus the stored
                // MPO; for example, SSPL 110 and MPO 105 give 5. For any other coupler type they
                // stay zero. This step reads MPO, so it must run after ProcessMPO.
                mpo2cc.ConvertToIntegers();
                if (_CouplerType == CouplerTypes.TwoCCGain)
                {
                    _CouplerMPOOffsets.Add(mpo2cc);
                    _CouplerMPOOffsets.Subtract(MPO);
                }
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// The steps share one wrapper, so their order matters. Each target step overwrites the
        /// wrapper's target type, selection and bandwidth before its GainAt calls.
        /// </summary>
        public override void Process()
        {
            InitializeCommonParams();
            // Pediatric Experience Related
            SetupClientsDateofBirth();

            // Must come before the target steps, because it creates the empty curves that their
            // loops look up and fill.
            ApplySettings();

            // Audiograms
            InititalizeAudiograms();

            // Real Ear
            ProcessRealEarInsertion();

            //Coupler Targets
            if (CanGenerateCouplerTargets)
            {
                // Runs only when the flag is set. InitializeNL2Params sets it to true.
                ProcessTwoCCCouplerTargets();
                ProcessOESCouplerTargets();
            }
	

            // Satisfy
            ProcessSatisfyRealEarInsertion();

            // Speech with Real Ear
            ProcessRealEarInsertionGainForSpeechTargets();

            // Primary Mpo
            ProcessMPO();

            // 2CC 
            Process2ccCouplerMPO();

            //Process Post
            PostProcess();
        }
        /// <summary>
        /// Recomputes the coupler MPO offsets and the REAR target offsets even when the coupler
        /// type is unchanged. Listeners are notified only on a change or a forced refresh.
        /// </summary>
        public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
        {
            bool change = (couplerType != _CouplerType) ? true : false;
            _CouplerType = couplerType;

            // Uses the wrapper as the last Process call left it, since the wrapper is not
            // reconfigured here.
            Process2ccCouplerMPO();
            InitializeRearTargetsOffsets();

            if (change || forceRefresh)
            {
                OnDisplayTargetUpdated();
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// Ear-simulator targets use the stimulus type as bandwidth and the ISTS selection. The
        /// experience value comes from ExperienceLevel.
        /// </summary>
        void ProcessOESCouplerTargets()
        {
            _NL2wrapper.BandWidth = (int)_StimulsType;
            _NL2wrapper.TargetType = (int)NalNl2TargetType.EarSimulator;
            _NL2wrapper.Selection = (int)TargetApproach.ISTS;
            ApplySettingstoWrapper();

            for (int iterate = 0; iterate < _EarSimulatorTargets.Count; iterate++)
            {
                InputLevels inputlevel = _EarSimulatorTargets[iterate].SoundInputLevel;
                _NL2wrapper.InputLevel = (int)inputlevel;
                // GainAt takes no level argument, so InputLevel must be written to the wrapper
                // just before each call.
                SysCurve earSimRetTargetsCurve = _NL2wrapper.GainAt();
                if (earSimRetTargetsCurve != null)
                {
                    SysCurve targetCurve = _EarSimulatorTargets.GetCurveByInputLevel(inputlevel);
                    CopyTargetCurveValuesFromNALGeneratedTargets(earSimRetTargetsCurve, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Samples the RESR MPO at the target frequencies into a new offset curve and stores a
        /// clone. If the wrapper returns null, the previous _MPO stays.
        /// </summary>
        void ProcessMPO()
        {
            SysCurve mpo = _NL2wrapper.GenerateMPO(MPO_Type.RESR);
            if (mpo != null)
            {
                SysCurve targetCurve = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.Offset);
                foreach (double freq in FittingRuleConstants.TargetFrequencies)
                {
                    targetCurve[freq] = mpo[freq];
                }
                _MPO = targetCurve.Clone();
            }
        }
        /// <summary>
        /// Coupler targets use the 2cc selection and the stimulus-type bandwidth. Each input
        /// level's curve is filled from its own GainAt call.
        /// </summary>
        void ProcessTwoCCCouplerTargets()
        {
            _NL2wrapper.TargetType = (int)NalNl2TargetType.Coupler;
            _NL2wrapper.Selection = (int)TargetApproach.TwoCC;
            _NL2wrapper.BandWidth = (int)_StimulsType;
            ApplySettingstoWrapper();

            for (int iterate = 0; iterate < _CouplerTargets.Count; iterate++)
            {
                InputLevels inputlevel = _CouplerTargets[iterate].SoundInputLevel;
                _NL2wrapper.InputLevel = (int)inputlevel;
                SysCurve TwoCCRetTargetsCurve = _NL2wrapper.GainAt();
                if (TwoCCRetTargetsCurve != null)
                {
                    SysCurve targetCurve = _CouplerTargets.GetCurveByInputLevel(inputlevel);
                    CopyTargetCurveValuesFromNALGeneratedTargets(TwoCCRetTargetsCurve, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Speech targets use real-ear settings with bandwidth 0, so they differ from the main
        /// real-ear targets, which use one-third bandwidth.
        /// </summary>
        void ProcessRealEarInsertionGainForSpeechTargets()
        {
            _NL2wrapper.TargetType = (int)NalNl2TargetType.RealEar;
            _NL2wrapper.Selection = (int)TargetApproach.RealEar;
            _NL2wrapper.BandWidth = 0;
            ApplySettingstoWrapper();

            for(int iterate = 0; iterate < _SpeechTargets.Count; iterate++)
            {
                InputLevels inputlevel = _SpeechTargets[iterate].SoundInputLevel;
                _NL2wrapper.InputLevel = (int)inputlevel;
                SysCurve realEarInsertionSpeechTargetsCurve = _NL2wrapper.GainAt();
                if (realEarInsertionSpeechTargetsCurve != null)
                {
                    SysCurve targetCurve = _SpeechTargets.GetCurveByInputLevel(inputlevel);
                    CopyTargetCurveValuesFromNALGeneratedTargets(realEarInsertionSpeechTargetsCurve, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Turns a measured RECD or REUG curve into a list of values at the target frequencies,
        /// which is stored on the wrapper. The clamping and fill rules match GetAudiogramCurve.
        /// </summary>
        void SetMeasuredCurveValues(SysCurve curveMeasured, RemDataType dataType)
        {
            if (curveMeasured == null)
            {
                return;
            }

            SysCurve airConductionCurve = curveMeasured.Clone();
            airConductionCurve.Type = CurveTypes.AirConduction; //Hack

            SysCurve targetCurve = new SysCurve(FittingRuleConstants.TargetFrequencies, CurveTypes.Undefined, InputLevels.Undefined);

            if (airConductionCurve != null && airConductionCurve.AssignedFrequencies.Count() > 0)
            {
                //Hack: Aligned with NAL DLL:  
                //Values above or below limits are hard set, other values are missing
                foreach (double frequency in FittingRuleConstants.TargetFrequencies)
                {
                    if (airConductionCurve.AssignedFrequencies.Contains(frequency))
                    {
                        targetCurve[frequency] = Math.Min(Math.Max(airConductionCurve[frequency], -10d), 130d);
                    }
                    else if (frequency <= 500d || frequency == 2000) //Only if NALInputFreqs
                    {
                        targetCurve[frequency] = airConductionCurve[frequency];
                    }
                }

                targetCurve.Prepare();
            }

            // If no frequency got a value, the wrapper gets 999 at every target frequency instead
            // of an empty list.
            if (targetCurve.AssignedFrequencies.Count == 0)
            {
                targetCurve = new SysCurve(FittingRuleConstants.TargetFrequencies,
                    CurveTypes.Undefined, InputLevels.Undefined, 999d);
            }

            if (dataType == RemDataType.RECD)
            {
                _NL2wrapper.MeasuredRECD = new List<double>(targetCurve.GetIntensities());
            }
            else
            {
                _NL2wrapper.MeasuredREUG = new List<double>(targetCurve.GetIntensities());
            }
        }

        /// <summary>
        /// An argument of -1 derives Experience from ExperienceLevel: first-time and comfort users
        /// give 1, and linear and non-linear experienced users give 0. Any other level leaves
        /// Experience as it was. A non-negative argument is used directly.
        /// </summary>
        void ApplySettingstoWrapper(int nOverideExperience = -1)
        {
            _NL2wrapper.AdultChild = (int)_ClientType;

            if (nOverideExperience == -1)
            {
                switch (ExperienceLevel)
                {
                    case Common.ExperienceLevels.FirstTimeUser:
                    case Common.ExperienceLevels.ComfortUser:
                        _NL2wrapper.Experience = 1;
                        break;

                    case Common.ExperienceLevels.ExperienceLinear:
                    case Common.ExperienceLevels.ExperienceNonLinear:
                        _NL2wrapper.Experience = 0;
                        break;
                }
            }
            else
            {
                _NL2wrapper.Experience = nOverideExperience;
            }


            // Compression speed is always set to Fast here, whatever the fitting settings say.
            _NL2wrapper.CompSpeed = (int)CompressionSpeed.Fast;

            _NL2wrapper.Gender = (int)_Gender;

            // The wrapper calls run in a fixed order, ending with CompressionThreshold. Each
            // Get...indiv9 call for RECD and REUG is skipped when ApplyPediatricRelatedParams
            // marked that data Measured. The matching Set call runs either way.
            _NL2wrapper.CrossOverFrequencies();
            _NL2wrapper.SetBWC();
            _NL2wrapper.GetREDDindiv9();
            _NL2wrapper.SetREDDindiv9();
            if (_NL2wrapper.RECDtType != (int)RECDDataType.Measured)
            {
                _NL2wrapper.GetRECDtindiv9();
            }
            _NL2wrapper.SetRECDtindiv9();
            if (_NL2wrapper.RECDhType != (int)RECDDataType.Measured)
            {
                _NL2wrapper.GetRECDhindiv9();
            }
            _NL2wrapper.SetRECDhindiv9();
            if (_NL2wrapper.REUGType != (int)REUGDataType.Measured)
            {
                _NL2wrapper.GetREURindiv9();
            }
            _NL2wrapper.SetREURindiv9();
            _NL2wrapper.CompressionThreshold();
        }

        /// <summary>
        /// Replaces the target curve's points with exactly one point per target frequency, read
        /// from the wrapper's curve. The curve is changed in place. If either curve is null,
        /// nothing changes.
        /// </summary>
        void CopyTargetCurveValuesFromNALGeneratedTargets(SysCurve curveNalNl2, ref SysCurve targetCurve)
        {
            if (targetCurve != null && curveNalNl2 != null)
            {
                targetCurve.Pairs.Clear();
                foreach (double freq in FittingRuleConstants.TargetFrequencies)
                {
                    double targetValue = curveNalNl2[freq];
                    targetCurve.Pairs.Add(freq, new SysCurvePoint(freq, targetValue));
                }
            }
        }


        /// <summary>
        /// Satisfy targets use the real-ear, one-third-bandwidth setup. Unlike
        /// ProcessRealEarInsertion, they pass an explicit experience value of 1.
        /// </summary>
        void ProcessSatisfyRealEarInsertion()
        {
            _NL2wrapper.TargetType = (int)NalNl2TargetType.RealEar;
            _NL2wrapper.Target = (int)NalNl2TargetType.RealEar;
            _NL2wrapper.Selection = (int)TargetApproach.RealEar;
            _NL2wrapper.BandWidth = (int)BandwidthType.OneThird;
            ApplySettingstoWrapper(1); // the wrapper's new-user experience, as the switch sets it

            for (int iterate = 0; iterate < _SatisfyTargets.Count; iterate++)
            {
                InputLevels inputlevel = _SatisfyTargets[iterate].SoundInputLevel;
                _NL2wrapper.InputLevel = (int)inputlevel;
                SysCurve realEarInsertionSatisfyTargetsCurve = _NL2wrapper.GainAt();
                if (realEarInsertionSatisfyTargetsCurve != null)
                {
                    SysCurve targetCurve = _SatisfyTargets.GetCurveByInputLevel(inputlevel);
                    CopyTargetCurveValuesFromNALGeneratedTargets(realEarInsertionSatisfyTargetsCurve, ref targetCurve);
                }
            }
        }

        /// <summary>
        /// Main real-ear insertion targets. The experience value comes from ExperienceLevel, and
        /// one GainAt call is made per curve in _Targets.
        /// </summary>
        void ProcessRealEarInsertion()
        {
            _NL2wrapper.TargetType = (int)NalNl2TargetType.RealEar;
            _NL2wrapper.Target = (int)NalNl2TargetType.RealEar;
            _NL2wrapper.Selection = (int)TargetApproach.RealEar;
            _NL2wrapper.BandWidth = (int)BandwidthType.OneThird;
            ApplySettingstoWrapper();

            for (int iterate = 0; iterate < _Targets.Count; iterate++)
            {
                InputLevels inputlevel = _Targets[iterate].SoundInputLevel;
                _NL2wrapper.InputLevel = (int)inputlevel;
                SysCurve realEarInsertionTargetsCurve = _NL2wrapper.GainAt();
                if (realEarInsertionTargetsCurve != null)
                {
                    SysCurve targetCurve = _Targets.GetCurveByInputLevel(inputlevel);
                    CopyTargetCurveValuesFromNALGeneratedTargets(realEarInsertionTargetsCurve, ref targetCurve);
                }
            }
        }

        protected override void PostProcess()
        {
            // Satisfy targets are published after their custom offsets but before
            // ApplyTargetPercentage and the correction steps below.
            ApplyCustomOffsets(_SatisfyTargets);
            SatisfyTargets = _SatisfyTargets;

            ApplyCustomOffsets(_Targets);
            ApplyTargetPercentage();
            
            // These steps run on the filled collections before they are assigned to the public
            // properties.
            InitializeRearTargetsOffsets();
            ProcessExperienceCorrections();
            InitializeTargetTo2CCCouplerDifferences();
            GenerateLinearsTargets();
            
            SpeechTargets = _SpeechTargets;
            CouplerTargets = _CouplerTargets;
            Targets = _Targets;

            // The input levels are sorted again, and every final target curve is written to the
            // debug log.
            InputLevel.Sort();
            foreach (SysCurve curve in _Targets)
            {
                Support.Logger.LogDebugData("FittingRule PostProcess(" + GetType().Name + ") :" + curve.ToString(), false);
            }
        }
        #endregion

    }
    #endregion
}
