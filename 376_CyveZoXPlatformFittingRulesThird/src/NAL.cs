using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using AidTypes = CyveZo.XPlatform.Common.AidTypes;
using CouplerTypes = CyveZo.XPlatform.Common.CouplerTypes;
using IDomainCurve = CyveZo.XPlatform.Curves.IDomainCurve;
using Tubings = CyveZo.XPlatform.FittingRules.Interfaces.Tubings;

namespace CyveZo.XPlatform.FittingRules.ThirdParty;

/// <summary>
/// NAL-NL1 fitting rule
/// 
/// </summary>
public class NAL : ThirdPartyFittingRule
{
    #region Fields

    private NALWrapper _NALwrapper;

    /// <summary>
    /// This threshold is sent to the wrapper unchanged on every ApplySettings call.
    /// </summary>
    private int WideBandCompressionThreshold = 52;
    private int _DefaultDateOfBirth = 19700101;
    private int _Channels = 4;

    #endregion

    public string DllPath { get; private set; }

    #region Constructor

    public NAL()
        : this(null, FrequencySet.Basic, "")
    {
    }

    public NAL(Audiogram source = null, FrequencySet frequencySet = FrequencySet.Basic, string path = "")
        : base(source, frequencySet)
    {
        _NALwrapper = new NALWrapper();

        Channels = _Channels;
        Tubing = Tubings.V13;
        VentType = Vents.Occluded;
        MicPosition = MicPositions.Front;
        Orientation = Orientations.Earpiece;
        Limiting = Limits.OfHearingAid;

        _CanGenerateSpeechTargets = true;
        _CanGenerateCouplerTargets = true;
        _CanGenerateEarSimulatorTargets = true;

        // An empty or blank path falls back to the application base directory.
        if (string.IsNullOrWhiteSpace(path)) path = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).FullName;

        SetDllPath(path);
    }

    #endregion

    #region Properties

    #endregion

    #region Private Methods

    private void ApplySettings()
    {
        _NALwrapper.GetVersion(DllPath);

        //We use the default, which is for EASY mode
        _NALwrapper.RealEarMeasurementType = 1;

        //This is always false for our purposes
        _NALwrapper.UseLevel = false;

        _NALwrapper.RECDmeasType = 0;
        _NALwrapper.MeasType = 0;
        _NALwrapper.ValueUse = 0;

        //15 mm by default
        _NALwrapper.Tubing = (int)Tubing;

        //Normal
        _NALwrapper.Vent = (int)VentType;

        //In the ear
        _NALwrapper.Direction = (int)Orientation;
        _NALwrapper.Target = (int)TargetType;

        _NALwrapper.AidQuantity = (int)AidQuantity;
        _NALwrapper.Limiting = (int)Limiting;

        //4 Channels
        _NALwrapper.Channels = Channels;

        _NALwrapper.BandWidth = (int)_StimulsType;

        _NALwrapper.WideBandCompressionThreshold = WideBandCompressionThreshold;
        _NALwrapper.Selection = (int)GainType;

        _NALwrapper.Mic = (int)MicPosition;


        SetHearingAidStyle();

        //Default is for user insertion. 
        _NALwrapper.Level = 0;

        //Initialize the instance variabkes for the curves.

        InitializeCurves();
    }

    private void SetHearingAidStyle()
    {
        AidTypes aidType = AidType;
        // A CIC style is sent to the wrapper as ITC; every other style is passed through
        // unchanged.
        if (AidType == AidTypes.CIC) aidType = AidTypes.ITC;

        _NALwrapper.AidType = (int)aidType;
    }

    /// <summary>
    /// Order matters: settings and audiograms must be set on the wrapper before any gain is
    /// requested. REIG is generated before the coupler targets, and the real-ear MPO before the
    /// coupler MPO, because the coupler MPO offsets subtract it.
    /// </summary>
    public override void Process()
    {
        InitializeCommonParams();
        SetupClientsDateofBirth();
        ApplySettings();

        //Process Audiogram data
        InititalizeAudiograms();

        // This must run after the audiograms and settings are assigned, because the crossover,
        // compression and individual RECD/REDD/REUR steps are derived from them.
        ApplySettingstoWrapper();

        ////// Process Real Ear Insertion Gain
        ProcessRealEarInsertion();

        //Process Coupler targets

        if (_CanGenerateCouplerTargets)
        {
            ProcessTwoCCCouplerTargets();
            ProcessOESCouplerTargets();

            ProcessTwoCCSpeechCouplerTargets();
            ProcessOESSpeechCouplerTargets();
        }

        //Process Speech targets
        ProcessRealEarInsertionGainForSpeechTargets();

        //Process the Aided Calculations
        GenerateAidedGainCurves();


        //Process the MPO targhets
        ProcessMPO();

        //Process coupler MPO targets
        Process2ccCouplerMPO();

        //Do the post calculations
        PostProcess();
    }

    private void InititalizeAudiograms()
    {
        AudiogramCurve airConduction = GetAudiogramCurve(AudiogramCurveType.AirConduction, false);
        AudiogramCurve boneConduction = GetAudiogramCurve(AudiogramCurveType.BoneConduction, false);

        AudiogramCurve airConductionOther = GetAudiogramCurve(AudiogramCurveType.AirConduction, true);

        if (airConduction != null) _NALwrapper.AirConduction = new List<int>(airConduction.GetIntensitiesAsIntegers());

        if (boneConduction != null) _NALwrapper.BoneConduction = new List<int>(boneConduction.GetIntensitiesAsIntegers());

        if (airConductionOther != null) _NALwrapper.AirConductionOther = new List<int>(airConductionOther.GetIntensitiesAsIntegers());
    }


    private void SetupClientsDateofBirth()
    {
        _NALwrapper.DateOfBirth = _DefaultDateOfBirth;

        // When AgeInMonths is zero or negative, the default birth date is kept. Otherwise the
        // birth date is moved back that many months from now and sent as a yyyyMMdd integer; for
        // example, 24 months before 2024-05-10 gives 20220510.
        if (AgeInMonths > 0)
        {
            //round it up to the closest month
            var agetobirthday = DateTime.Now.AddMonths(-AgeInMonths);

            string convertedstr = agetobirthday.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
            // The invariant culture keeps the parse independent of the machine's locale.
            if (!string.IsNullOrEmpty(convertedstr)) _NALwrapper.DateOfBirth = int.Parse(convertedstr, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The target curve is rebuilt with exactly the TargetFrequencies points. When either curve is
    /// null, the target is left untouched.
    /// </summary>
    private void CopyTargetCurveValuesFromNALGeneratedTargets(DomainCurve curveNalNl, ref DomainCurve targetCurve)
    {
        if (targetCurve != null && curveNalNl != null)
        {
            //Clear the points first

            targetCurve.CurvePoints.Clear();

            //copy the calculated gains
            foreach (short frequency in TargetFrequencies)
            {
                double adjustedvalue = curveNalNl[frequency];

                targetCurve.CurvePoints.Add(new DomainPoint(frequency, adjustedvalue));
            }
        }
    }

    private void ApplySettingstoWrapper()
    {
        // These calls are run in this sequence every time Selection or BandWidth changes, before
        // GainAt is called.
        _NALwrapper.CrossOverFrequencies();
        _NALwrapper.SetBWC();
        _NALwrapper.ResetCh();
        _NALwrapper.CompressionThreshold();
        _NALwrapper.GetRECDindiv9();
        _NALwrapper.SetRECDindiv9();
        _NALwrapper.GetREDDindiv9();
        _NALwrapper.SetREDDindiv9();
        _NALwrapper.GetREURindiv9();
        _NALwrapper.SetREURindiv9();
    }

    private AudiogramCurve GetAudiogramCurve(AudiogramCurveType curveType, bool bUseOther)
    {
        AudiogramCurve audiogramCurve = null;

        if (curveType == AudiogramCurveType.AirConduction || curveType == AudiogramCurveType.BoneConduction)
        {
            audiogramCurve = new AudiogramCurve(curveType, FittingRuleNALConstants.NALInputFrequencies, double.NaN);

            Audiogram audiogram = bUseOther ? OtherSideSource : Source;
            if (audiogram != null)
            {
                // Only checked in debug builds. In release builds a null AirConduction flows on
                // into sourceCurve, and the null check below then skips it.
                Debug.Assert(audiogram.AirConduction != null, "Source.AirConduction != null");

                var sourceCurve = audiogram.AirConduction;
                if (curveType == AudiogramCurveType.BoneConduction && UseBoneConduction)
                {
                    sourceCurve = GetBoneConductionCurve(audiogram);
                    // If bone conduction is requested but absent or empty, air conduction is used
                    // instead, so the bone curve is never left unfilled.
                    if (sourceCurve == null || sourceCurve.AssignedFrequencies.Count == 0) sourceCurve = audiogram.AirConduction;
                }

                if (sourceCurve != null && sourceCurve.AssignedFrequencies.Count > 0)
                {
                    foreach (short frequency in FittingRuleNALConstants.NALInputFrequencies)
                        if (sourceCurve.AssignedFrequencies.Contains(frequency))
                        {
                            // Measured thresholds are clamped to the range -10 to 130 dB before
                            // being passed on; for example, 140 becomes 130 and -20 becomes -10.
                            audiogramCurve[frequency] = Math.Min(Math.Max(sourceCurve[frequency], -10d), 130d);
                        }
                        else
                        {
                            // An unmeasured frequency is still filled in when it is at or below
                            // 500 Hz or is exactly 1000, 2000 or 4000 Hz, taking whatever the
                            // source curve returns there. Other unmeasured frequencies keep the
                            // NaN fill value.
                            if (frequency <= 500 || frequency == 1000 || frequency == 2000 || frequency == 4000)
                                audiogramCurve[frequency] = sourceCurve[frequency];
                        }
                }
            }
        }

        return audiogramCurve;
    }

    private void ProcessMPO()
    {

        //Generate the MPO 
        DomainCurve calculatedCurve = _NALwrapper.GenerateMPO(MPO_Type.RealEar);

        //Create a limiting curve 
        var mpoTargetCurve = new DomainCurve(CurveType.MPO);

        if (calculatedCurve != null)
        {
            //copy the points now
            foreach (short frequency in TargetFrequencies)
            {
                var valueSet = calculatedCurve[frequency];

                mpoTargetCurve.CurvePoints.Add(new DomainPoint(frequency, valueSet));
            }

            // _MPO keeps its previous value when the wrapper returns no curve.
            _MPO = Utils.Clone(mpoTargetCurve) as DomainCurve;
        }
    }

    private void ProcessRealEarInsertion()
    {
        // Selection and BandWidth are overwritten here, so the values set in ApplySettings for
        // them do not reach this pass.
        _NALwrapper.Selection = 0;
        _NALwrapper.BandWidth = 1;

        ApplySettingstoWrapper();

        //We had to do special handing of gains becasue CEG collection has 0 gain for all 
        //values of gains.

        //Replace the values in the global gain 

        var collectionSize = _PureToneTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputlevelDB = GetInputLevelDecibels(_PureToneTargets[i].SoundInputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);

            var targetCurve = _PureToneTargets.GetCurveByInputLevel(_PureToneTargets[i].SoundInputLevel) as DomainCurve;

            if (NalNlCurve != null)
            {
                CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);

                // A null targetCurve here would throw; the other passes check it first.
                targetCurve.ConvertToIntegers();
            }
        }
    }

    //In NAL, gain for Speech is calculated the same as gain for pure tones.
    private void ProcessRealEarInsertionGainForSpeechTargets()
    {
        _NALwrapper.Selection = 0; //First we need to process RED 
        _NALwrapper.BandWidth = 0; //Stimulus type doesn't matter

        ApplySettingstoWrapper();

        //Replace the values in the global gain 
        var collectionSize = _SpeechTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputlevelDB = GetInputLevelDecibels(_SpeechTargets[i].SoundInputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);

            if (NalNlCurve != null)
            {
                var targetCurve = _SpeechTargets.GetCurveByInputLevel(_SpeechTargets[i].SoundInputLevel) as DomainCurve;
                if (targetCurve != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);

                    targetCurve.ConvertToIntegers();
                }
            }
        }

        SpeechTargets = _SpeechTargets;

    }

    private void GenerateAidedGainCurves()
    {
        _NALwrapper.Selection = 1; //First we need to process RED 
        _NALwrapper.BandWidth = 0; //Stimulus type doesn't matter

        ApplySettingstoWrapper();

        //Aided Curves use Speech Mode for stimulus            

        //Replace the values in the Aided curve
        var collectionSize = _AidedGainCurves.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputlevelDB = GetInputLevelDecibels(_AidedGainCurves[i].SoundInputLevel);

            // Aided gain has to be computed for this input level before GainAt with REAG can
            // return it.
            _NALwrapper.RealEarAidedGain(inputlevelDB);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REAG);

            if (NalNlCurve != null)
            {
                var targetCurve = _AidedGainCurves.GetCurveByInputLevel(_AidedGainCurves[i].SoundInputLevel) as DomainCurve;

                if (targetCurve != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);
                }
            }
        }

        //Update the value in the Contour TWO
        AidedGainCurves = _AidedGainCurves;

    }


    private void ProcessTwoCCCouplerTargets()
    {
        //First we need to process RED 
        _NALwrapper.Selection = 2; //First we need to process RED 
        _NALwrapper.BandWidth = 1; //Narrow for cross battery EASY pure tone

        ApplySettingstoWrapper();

        //Replace the values in the global gain 

        var collectionSize = _Coupler2ccPureToneTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputLevel = _Coupler2ccPureToneTargets[i].SoundInputLevel;

            var inputlevelDB = GetInputLevelDecibels(inputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);

            if (NalNlCurve != null)
            {
                var targetCurve = _Coupler2ccPureToneTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;

                if (targetCurve != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);

                    targetCurve.ConvertToIntegers();
                }
            }
        }
    }

    private void ProcessTwoCCSpeechCouplerTargets()
    {
        //First we need to process RED 
        _NALwrapper.Selection = 2; //First we need to process RED 
        _NALwrapper.BandWidth = 0; //Broadband for cross battery

        ApplySettingstoWrapper();

        //Replace the values in the global gain 
        var collectionSize = _Coupler2ccSpeechTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputLevel = _Coupler2ccSpeechTargets[i].SoundInputLevel;

            var inputlevelDB = GetInputLevelDecibels(inputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);

            if (NalNlCurve != null)
            {
                var targetCurve = _Coupler2ccSpeechTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;

                if (targetCurve != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);

                    targetCurve.ConvertToIntegers();
                }
            }
        }
    }

    private void ProcessOESSpeechCouplerTargets()
    {
        _NALwrapper.BandWidth = 0; //Broadband for cross battery
        _NALwrapper.Selection = 3;

        ApplySettingstoWrapper();

        //Replace the values in the global gain 
        var collectionSize = _EarSimulatorSpeechTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputLevel = _EarSimulatorSpeechTargets[i].SoundInputLevel;

            var inputlevelDB = GetInputLevelDecibels(inputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);

            if (NalNlCurve != null)
            {
                var targetCurve = _EarSimulatorSpeechTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;

                // The target is not converted to integers here, unlike the 2cc targets.
                CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);
            }
        }
    }

    private void ProcessOESCouplerTargets()
    {
        _NALwrapper.BandWidth = 1; //Narrow for valid values for cross battery
        _NALwrapper.Selection = 3;

        ApplySettingstoWrapper();

        //Replace the values in the global gain 
        var collectionSize = _EarSimulatorTargets.Count;

        for (int i = 0; i < collectionSize; i++)
        {
            var inputLevel = _EarSimulatorTargets[i].SoundInputLevel;

            var inputlevelDB = GetInputLevelDecibels(inputLevel);

            DomainCurve NalNlCurve = _NALwrapper.GainAt(inputlevelDB, GainTypes.REIG);
            if (NalNlCurve != null)
            {
                var targetCurve = _EarSimulatorTargets.GetCurveByInputLevel(inputLevel) as DomainCurve;

                CopyTargetCurveValuesFromNALGeneratedTargets(NalNlCurve, ref targetCurve);
            }
        }
    }

    private void Process2ccCouplerMPO()
    {
        _CouplerMPOOffsets = null;

        // The offsets are reset to zero on every call, so a coupler type other than Flat_2cc
        // leaves all offsets at 0.
        _CouplerMPOOffsets = new DomainCurve(CurveType.MPO, FittingRuleNALConstants.NALFrequencies, default(InputLevel), value: 0);

        //Generate the MPO
        var calculatedMPOCurve = _NALwrapper.GenerateMPO(MPO_Type.Cpler2cc);

        if (calculatedMPOCurve != null && calculatedMPOCurve.AssignedFrequencies.Count > 0)
        {
            //We add all frequencies as is, for other frequencies we are limiting at 141dB, resulting in flat MPO
            calculatedMPOCurve.ConvertToIntegers();

            // Offsets are filled only for the flat coupler; the other coupler types keep the zero
            // curve.
            if (_CouplerType == CouplerTypes.Flat_2cc)
            {
                //For Flat Coupler, MPO is 90 dB lower than 2CC MPO
                //For NAL 2cc MPO < NAL MPO
                //e.g.,
                //500Hz: 2CC MPO=102.5; NAL MPO=110 => Offset[500Hz]=102.5-110=-7.5
                //1000Hz: 2CC MPO=121.9; NAL MPO=110 => Offset[1000Hz]=141-110=31

                _CouplerMPOOffsets.Add(calculatedMPOCurve);
                // The offset is the 2cc MPO minus the real-ear MPO, so ProcessMPO must run before
                // this, otherwise MPO is stale or unset. For example, 102.5 - 110 gives -7.5 at
                // 500 Hz.
                _CouplerMPOOffsets.Subtract(MPO); //Here we need to minus the standard MPO
            }
        }
    }

    public override void SetStimulusType(StimulusTypes type)
    {
        if (type != _StimulsType)
        {
            // The stimulus type is stored before the recalculation, although each pass sets its
            // own BandWidth.
            _StimulsType = type;

            //We need to recalculate REI last as RECD is not dependent on stimulus type
            if (type == StimulusTypes.Speech) ProcessRealEarInsertionGainForSpeechTargets();
            ProcessOESCouplerTargets();
            ProcessTwoCCCouplerTargets();

            // Custom offsets are reapplied because the recalculation overwrites the target points.
            ApplyCustomOffsets(_Coupler2ccPureToneTargets);
            ApplyCustomOffsets(_EarSimulatorTargets); //Apply Custom Offsets for Earsimulator

            if (type == StimulusTypes.Speech) ApplyCustomOffsets(_SpeechTargets);

            OnDisplayTargetUpdated();
        }
    }

    //if forceRefresh is true then raise DisplayTargetUpdated even though _CouplerType is not given new value
    //  ex. in case updating the underlying 3rd Party lib
    public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
    {
        var bCouplerTypeUpdated = couplerType != _CouplerType;
        _CouplerType = couplerType;

        // The coupler MPO offsets are rebuilt on every call, even when the type is unchanged.
        Process2ccCouplerMPO();

        InitializeRearTargetsOffsets(_CouplerType);

        // The display event is raised only when the type changed or forceRefresh is set.
        if (bCouplerTypeUpdated || forceRefresh) OnDisplayTargetUpdated();
    }

    protected override void PostProcess()
    {
        //For 2cc coupler, gain can't go below 0
        if (_CouplerType == CouplerTypes._2CC)
            for (var i = 0; i < _PureToneTargets.Count; i++)
            {
                // The floor is applied before the cap from the previous level, so the capped value
                // may still be raised to 0 only if the previous level was itself at 0 or above.
                _PureToneTargets[i].ApplyMinLimit(0);

                // Each input level is capped by the level before it, so gain never increases with
                // input level. This relies on _PureToneTargets being ordered by input level.
                if (i > 0) _PureToneTargets[i].ApplyMaxLimit(_PureToneTargets[i - 1]);
            }

        base.PostProcess();
    }

    public void SetDllPath(string path)
    {
        // Only the folder is taken from the caller; the file name is fixed.
        DllPath = Path.Combine(path, "Nalnl1.dll");
    }

    public override bool ShouldApply3rdPartyCORFIGOffset()
    {
        return CanGenerateCoupler2ccPureToneTargets;
    }

    #endregion
}
