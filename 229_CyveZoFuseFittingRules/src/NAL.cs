/*
 * Computes NAL hearing-aid fitting targets by filling one shared NAL wrapper with settings, client
 * age and audiogram data, then asking it for gain curves. Process runs the steps in a fixed order:
 * ApplySettings creates one empty target curve per input level, then each Process* step sets the
 * wrapper's Selection and BandWidth, recomputes it, and copies GainAt results into the matching
 * curve collection. The wrapper keeps its state between calls, so each step must set its own
 * Selection and BandWidth before recomputing. MPO is computed before the coupler MPO offsets,
 * which subtract it, and PostProcess then limits insertion-gain targets level by level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.FittingRules;

/// <summary>
/// Fitting rule whose targets come from the NAL wrapper and not from a formula in this class.
/// </summary>
public class NAL : FittingRule
{
    #region Fields

    private readonly int _DefaultDateOfBirth = 19700101;
    /// <summary>
    /// One wrapper instance serves every step and every later stimulus or coupler change, so
    /// settings left by one call carry into the next.
    /// </summary>
    private readonly NALWrapper _NALwrapper = new NALWrapper();
    private readonly int _Channels = 4;

    private readonly int WideBandCompressionThreshold = 52;

    #endregion

    #region Ctor

    /// <summary>
    /// Only sets defaults on the base properties. ApplySettings reads them later, so changes made
    /// before Process still take effect.
    /// </summary>
    public NAL(Audiogram source) : base(source)
    {
        Channels = _Channels;
        Tubing = Tubings._13;
        VentType = Vents.Open;
        MicPosition = MicPositions.HeadSurface;
        Orientation = Orientations._0;
        Limiting = Limits.WideBand;
        CanGenerateSpeechTargets = true;
        CanGenerateCouplerTargets = true;
        CanGenerateEarSimulatorTargets = true;
    }

    #endregion

    #region Helper

    /// <summary>
    /// Copies the current rule properties into the wrapper and rebuilds the empty target curves
    /// that the Process* methods fill.
    /// </summary>
    private void ApplySettings()
    {
        _NALwrapper.RealEarMeasurementType = 1; //Setting(Rye9)
        _NALwrapper.UseLevel = false; //True(Specified_level) ,False(ALL)

        //Wraper Settings
        _NALwrapper.RECDmeasType = 0; //Specified_interface
        _NALwrapper.MeasType = 0; //Specified_interface

        _NALwrapper.ValueUse = 0; //Is_measured

        _NALwrapper.Tubing = (int)Tubing;
        _NALwrapper.Vent = (int)VentType;
        _NALwrapper.Direction = (int)Orientation;
        _NALwrapper.Target = (int)TargetType;
        _NALwrapper.AidQuantity = (int)AidQuantity;
        _NALwrapper.Limiting = (int)Limiting;
        _NALwrapper.Channels = Channels;

        //Custom Settings
        _NALwrapper.BandWidth = (int)_StimulsType;
        _NALwrapper.WideBandCompressionThreshold = WideBandCompressionThreshold;
        _NALwrapper.Selection = (int)GainType;
        _NALwrapper.Mic = (int)MicPosition;
        _NALwrapper.AidType = (int)AidType;
        _NALwrapper.Level = 0;

        // Undefined is dropped and the list sorted so that curves are created in ascending level
        // order; PostProcess relies on _Targets[i] matching InputLevel[i].
        InputLevel.Remove(InputLevels.Undefined); //db SPL Allows to 45,65,85
        InputLevel.Sort(); //db SPL Allows to 45,65,85

        //Clear previous
        _Targets.Clear();
        _CouplerTargets.Clear();
        _SpeechTargets.Clear();

        #region Fill in Targets for All InputLevels

        // A curve is added only when none exists for that level, so ear-simulator curves that
        // survive from an earlier run are not duplicated.
        foreach (var inputLevel in InputLevel)
        {
            if (_Targets.GetCurveByInputLevel(inputLevel) == null)
                _Targets.Add(new SysCurve(CurveTypes.Target, inputLevel));

            if (_SpeechTargets.GetCurveByInputLevel(inputLevel) == null)
                _SpeechTargets.Add(new SysCurve(CurveTypes.Target, inputLevel));

            if (_CouplerTargets.GetCurveByInputLevel(inputLevel) == null)
                _CouplerTargets.Add(new SysCurve(CurveTypes.Target, inputLevel));

            if (_EarSimulatorTargets.GetCurveByInputLevel(inputLevel) == null)
                _EarSimulatorTargets.Add(new SysCurve(CurveTypes.Target, inputLevel));
        }

        #endregion
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// The order matters: the audiograms must be in the wrapper before it is recomputed, and
    /// Process2ccCouplerMPO comes after ProcessMPO, which refreshes _MPO.
    /// </summary>
    public override void Process()
    {
        InitializeCommonParams();

        SetupClientsDateofBirth();

        ApplySettings();

        InititalizeAudiograms();

        ApplySettingstoWrapper();

        ProcessRealEarInsertion();

        if (CanGenerateCouplerTargets)
        {
            ProcessTwoCCCouplerTargets();
            ProcessOESCouplerTargets();
        }

        if (_StimulsType == StimulusTypes.Speech)
            ProcessRealEarInsertionGainForSpeechTargets();

        ProcessMPO();

        Process2ccCouplerMPO();

        PostProcess();
    }

    /// <summary>
    /// Passes AC, BC and other-ear AC to the wrapper as integer lists. GetAudiogramCurve builds a
    /// new curve for both of these types, so the null checks are defensive only.
    /// </summary>
    private void InititalizeAudiograms()
    {
        #region Prepare Audiogram Data

        var curveAC = GetAudiogramCurve(CurveTypes.AirConduction);
        var curveBC = GetAudiogramCurve(CurveTypes.BoneConduction);
        var curveACOther = GetAudiogramCurve(CurveTypes.AirConduction, true);

        if (curveAC != null)
            _NALwrapper.AirConduction = curveAC.GetIntensitiesAsIntegers().ToList();

        if (curveBC != null)
            _NALwrapper.BoneConduction = curveBC.GetIntensitiesAsIntegers().ToList();

        if (curveACOther != null)
            _NALwrapper.AirConductionOther = curveACOther.GetIntensitiesAsIntegers().ToList();

        #endregion
    }

    /// <summary>
    /// Gives the wrapper a birth date as an eight-digit yyyyMMdd integer. With AgeInMonths of 30 it
    /// is today minus 30 months in that layout; at 0 or below the default is kept.
    /// </summary>
    private void SetupClientsDateofBirth()
    {
        _NALwrapper.DateOfBirth = _DefaultDateOfBirth;

        if (AgeInMonths > 0)
        {
            var dateTime = DateTime.Now.AddMonths(-1 * AgeInMonths);
            var str = dateTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(str)) _NALwrapper.DateOfBirth = int.Parse(str, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Replaces the target curve's points with the NAL curve's values at TargetFrequencies only, in
    /// place. If either curve is null, the target is left unchanged.
    /// </summary>
    private void CopyTargetCurveValuesFromNALGeneratedTargets(SysCurve curveNalNl, ref SysCurve targetCurve)
    {
        if (targetCurve != null && curveNalNl != null)
        {
            #region Fill in Targets for All Frequency combination

            targetCurve.Pairs.Clear();

            foreach (var targetFrequency in FittingRuleConstants.TargetFrequencies)
            {
                var value = curveNalNl[targetFrequency];

                targetCurve.Pairs.Add(targetFrequency, new SysCurvePoint(targetFrequency, value));
            }

            #endregion
        }
    }

    /// <summary>
    /// Asks the wrapper to recompute in a fixed sequence; each Get*indiv9 call comes before its
    /// Set*indiv9 call. Every step calls this after changing Selection or BandWidth, so GainAt
    /// reflects the new mode.
    /// </summary>
    private void ApplySettingstoWrapper()
    {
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

    /// <summary>
    /// Returns null for curve types other than AC or BC. Otherwise it returns a curve over
    /// NALInputFrequencies, which stays at its constructed values if the chosen audiogram is null
    /// or empty.
    /// </summary>
    private SysCurve GetAudiogramCurve(CurveTypes curveType, bool bUseOther = false)
    {
        SysCurve curve = null;

        if (curveType == CurveTypes.AirConduction || curveType == CurveTypes.BoneConduction)
        {
            curve = new SysCurve(FittingRuleConstants.NALInputFrequencies, curveType, InputLevels.Undefined, 999);
            var tempAudiogram = bUseOther ? OtherSideSource : Source;

            if (tempAudiogram != null)
            {
                SysCurve acCurve = tempAudiogram.AirConduction;

                // Without UseBoneConduction, or when no bone curve has points, the BC request is
                // answered from air conduction.
                if (curveType == CurveTypes.BoneConduction && UseBoneConduction)
                {
                    acCurve = GetBoneConductionCurve(tempAudiogram);

                    if (acCurve == null || acCurve.AssignedFrequencies.Count == 0)
                        acCurve = tempAudiogram.AirConduction;
                }

                // Measured thresholds are clamped to -10..130, so 135 becomes 130 and -20 becomes
                // -10. Frequencies that have no measured point are read from the source curve
                // unclamped, and only at 500 Hz and below, 1000, 2000 and 4000.
                if (acCurve != null && acCurve.AssignedFrequencies.Count > 0)
                    foreach (var frequency in FittingRuleConstants.NALInputFrequencies)
                        if (acCurve.AssignedFrequencies.Contains(frequency))
                            curve[frequency] = Math.Min(Math.Max(acCurve[frequency], -10), 130);
                        else if (frequency <= 500 || frequency == 1000 || frequency == 2000 || frequency == 4000)
                            curve[frequency] = acCurve[frequency];
            }
        }

        return curve;
    }

    /// <summary>
    /// Reads the RESR MPO from the wrapper at TargetFrequencies. If the wrapper returns null, _MPO
    /// keeps its previous value.
    /// </summary>
    private void ProcessMPO()
    {
        var nalnlMPO = _NALwrapper.GenerateMPO(MPO_Type.RESR); //REAR => NAL-NL2 MPO Curve

        var _MPOCurve = new SysCurve(CurveTypes.MPO);

        if (nalnlMPO != null)
        {
            foreach (var targetFrequency in FittingRuleConstants.TargetFrequencies)
            {
                var value = nalnlMPO[targetFrequency];
                _MPOCurve.Pairs.Add(targetFrequency, new SysCurvePoint(targetFrequency, value));
            }

            _MPO = _MPOCurve.Clone(); //Clone the curve as Original nal mpo should not be changed
        }
    }


    /// <summary>
    /// Fills insertion-gain targets for each level with BandWidth 1, whatever the stimulus type.
    /// </summary>
    private void ProcessRealEarInsertion()
    {
        _NALwrapper.Selection = 0; // Specified Interface
        _NALwrapper.BandWidth = 1; // Speech Narrow

        ApplySettingstoWrapper();

        for (var i = 0; i < _Targets.Count; i++)
        {
            var soundInputLevel = _Targets[i].SoundInputLevel;

            var curveNALNL = _NALwrapper.GainAt((int)soundInputLevel);
            var targetCurveGain = _Targets.GetCurveByInputLevel(soundInputLevel);

            if (curveNALNL != null)
            {
                CopyTargetCurveValuesFromNALGeneratedTargets(curveNALNL, ref targetCurveGain);
                targetCurveGain.ConvertToIntegers();
            }
        }
    }

    /// <summary>
    /// Fills speech targets with BandWidth 0 in the specified-interface mode. The level's curve is
    /// written only when both the NAL curve and the target curve exist.
    /// </summary>
    private void ProcessRealEarInsertionGainForSpeechTargets()
    {
        _NALwrapper.Selection = 0; // Specified Interface
        _NALwrapper.BandWidth = 0; // Speech Narrow

        ApplySettingstoWrapper();

        for (var i = 0; i < _SpeechTargets.Count; i++)
        {
            var soundInputLevel = _SpeechTargets[i].SoundInputLevel;

            var curveNALNL = _NALwrapper.GainAt((int)soundInputLevel);

            if (curveNALNL != null)
            {
                var targetCurveGain = _SpeechTargets.GetCurveByInputLevel(soundInputLevel);

                if (targetCurveGain != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNALNL, ref targetCurveGain);
                    targetCurveGain.ConvertToIntegers();
                }
            }
        }
    }

    /// <summary>
    /// Fills 2cc coupler targets. BandWidth follows the current stimulus, so the result changes
    /// when SetStimulusType changes it.
    /// </summary>
    private void ProcessTwoCCCouplerTargets()
    {
        _NALwrapper.Selection = 2; // 2cc Coupler
        _NALwrapper.BandWidth = (int)_StimulsType;

        ApplySettingstoWrapper();

        for (var i = 0; i < _CouplerTargets.Count; i++)
        {
            var soundInputLevel = _CouplerTargets[i].SoundInputLevel;

            var curveNALNL = _NALwrapper.GainAt((int)soundInputLevel);

            if (curveNALNL != null)
            {
                var targetCurveGain = _CouplerTargets.GetCurveByInputLevel(soundInputLevel);

                if (targetCurveGain != null)
                {
                    CopyTargetCurveValuesFromNALGeneratedTargets(curveNALNL, ref targetCurveGain);
                    targetCurveGain.ConvertToIntegers();
                }
            }
        }
    }

    /// <summary>
    /// Fills ear-simulator targets in OES mode. Unlike the other coupler steps, it does not round
    /// the values to integers.
    /// </summary>
    private void ProcessOESCouplerTargets()
    {
        _NALwrapper.BandWidth = (int)_StimulsType;
        _NALwrapper.Selection = 3; //OES - between LEG and REIG9

        ApplySettingstoWrapper();

        for (var i = 0; i < _EarSimulatorTargets.Count; i++)
        {
            var soundInputLevel = _EarSimulatorTargets[i].SoundInputLevel;

            var curveNALNL = _NALwrapper.GainAt((int)soundInputLevel);

            if (curveNALNL != null)
            {
                var targetCurveGain = _EarSimulatorTargets.GetCurveByInputLevel(soundInputLevel);
                CopyTargetCurveValuesFromNALGeneratedTargets(curveNALNL, ref targetCurveGain);
            }
        }
    }

    /// <summary>
    /// Offsets start at 0 over NALFrequencies. They are only set for TwoCCGain, where the rounded
    /// SSPL coupler curve is added and MPO subtracted; for other coupler types, or when the SSPL
    /// curve is empty, they stay zero.
    /// </summary>
    private void Process2ccCouplerMPO()
    {
        _CouplerMPOOffsets = null;
        _CouplerMPOOffsets = new SysCurve(FittingRuleConstants.NALFrequencies, CurveTypes.MPO, InputLevels.Undefined, 0);

        var couplerMPO = _NALwrapper.GenerateMPO(MPO_Type.SSPL);

        //process couple mpo
        if (couplerMPO != null && couplerMPO.AssignedFrequencies.Count > 0)
        {
            couplerMPO.ConvertToIntegers();

            if (_CouplerType == CouplerTypes.TwoCCGain)
            {
                _CouplerMPOOffsets.Add(couplerMPO);
                _CouplerMPOOffsets.Subtract(MPO);
            }
        }
    }

    /// <summary>
    /// Does nothing if the type is unchanged. _StimulsType is stored first because the coupler
    /// steps read it for BandWidth, and the wrapper is left in the 2cc coupler mode afterwards.
    /// </summary>
    public override void SetStimulusType(StimulusTypes type)
    {
        if (type != _StimulsType)
        {
            _StimulsType = type;

            if (type == StimulusTypes.Speech)
            {
                ProcessRealEarInsertionGainForSpeechTargets();
            }
            ProcessOESCouplerTargets();
            ProcessTwoCCCouplerTargets();

            OnDisplayTargetUpdated();
        }
    }

    /// <summary>
    /// The offsets are always recomputed, even for the same coupler type, but listeners are
    /// notified only on a real change or when forceRefresh is set.
    /// </summary>
    public override void SetCouplerType(CouplerTypes couplerType, bool forceRefresh = false)
    {
        var valueChanged = couplerType != _CouplerType;

        _CouplerType = couplerType;

        Process2ccCouplerMPO();

        InitializeRearTargetsOffsets();

        if (valueChanged || forceRefresh)
            OnDisplayTargetUpdated();
    }

    /// <summary>
    /// For insertion gain, each target is floored at 0, and from the second level on it is limited
    /// by the previous, lower-level curve. _SatisfyTargets takes its snapshot after this limiting
    /// but before base.PostProcess.
    /// </summary>
    protected override void PostProcess()
    {
        if (_CouplerType == CouplerTypes.InsertionGain)
        {
            InputLevel.Sort();

            for (var index = 0; index < InputLevel.Count; index++)
            {
                _Targets[index].ApplyMinLimit(0);
                if (index > 0) _Targets[index].ApplyMaxLimit(_Targets[index - 1]);
            }
        }

        _SatisfyTargets = _Targets.Clone() as CurveCollection;

        base.PostProcess();
    }

    #endregion
}
