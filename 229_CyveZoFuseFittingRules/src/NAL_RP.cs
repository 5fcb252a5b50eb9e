/*
 * Computes NAL-RP targets directly from the air-conduction audiogram. It takes the three-frequency
 * average T of 500, 1000 and 2000 Hz to get a common term, then adds 0.31 times each frequency's
 * threshold plus two table offsets. The second of these offsets is chosen by the 2000 Hz
 * threshold. Every input level receives the same curve, floored at 0, and the MPO comes from
 * SafeMPOCalculator when it returns one.
 */
using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.FittingRules;

public class NAL_RP : FittingRule
{
    #region Ctor

    public NAL_RP()
    {
    }

    public NAL_RP(Audiogram audiogram)
        : base(audiogram)
    {
    }


    #endregion

    #region Public Methods

    public override void Process()
    {
        InitializeCommonParams();

        InputLevel.Sort();

        _Targets.Clear();

        //AddMissingCurves
        foreach (var sys_predefined_input_level in InputLevel)
        if (_Targets.GetCurveByInputLevel(sys_predefined_input_level) == null)
            _Targets.Add(new SysCurve(CurveTypes.Target, sys_predefined_input_level));

        // The working audiogram covers NAL_RP_Frequencies plus any extra source frequencies, which
        // are added as empty points before the source values are copied in.
        var tempAudiogram = new Audiogram(Source.EarSide, FittingRuleConstants.NAL_RP_Frequencies);

        //Interpolated Audiogram
        foreach (var sys_predefined_frequency in Source.AirConduction.Pairs.Keys)
            if (!tempAudiogram.AirConduction.Pairs.Keys.Contains(sys_predefined_frequency))
                tempAudiogram.AirConduction.Pairs.Add(sys_predefined_frequency,
                    new SysCurvePoint(sys_predefined_frequency));

        tempAudiogram.CopyAudiogramValues(Source);
        tempAudiogram.BoneConduction = GetBoneConductionCurve(Source);

        var PTA = new SysCurve(FittingRuleConstants.NAL_RP_Frequencies);

        var PC = tempAudiogram.AirConduction[2000];
        // For example, AC values of 50, 70 and 90 give T = 70, so First_Part = 0.15·70 + 0.2·10 =
        // 12.5; the second term applies only above 60.
        var T = (tempAudiogram.AirConduction[500] + tempAudiogram.AirConduction[1000] +
                 tempAudiogram.AirConduction[2000]) / 3.0;
        var First_Part = 0.0;

        if (T <= 60.0)
            First_Part = 0.15 * T;
        else
            First_Part = 0.15 * T + 0.2 * (T - 60);

        // For each frequency, value = First_Part + 0.31·threshold + table offset + PC offset. A 60
        // dB threshold contributes 18.6.
        foreach (var freq in tempAudiogram.AirConduction.Pairs.Keys)
        {
            var OffsetTable = 0;
            // Frequencies missing from NAL_RP_Offsets get no table offset.
            if (FittingRuleConstants.NAL_RP_Offsets.ContainsKey((int)freq))
                OffsetTable = FittingRuleConstants.NAL_RP_Offsets[(int)freq];

            var PCIndex = 0;

            //Find PC Index
            for (var _iIdx = 0; _iIdx < FittingRuleConstants.NAL_RP_PC_Ranges.Count(); _iIdx++)
                if (PC <= FittingRuleConstants.NAL_RP_PC_Ranges[_iIdx])
                {
                    PCIndex = Convert.ToInt32(_iIdx);
                    break;
                }

            //Find Freq Index
            var FreqIndex = -1;

            // No break here, so the last matching key wins; an unmatched frequency gets no correction.
            for (var _iIdx = 0; _iIdx < FittingRuleConstants.NAL_RP_Offsets.Count; _iIdx++)
                if (FittingRuleConstants.NAL_RP_Offsets.Keys.ElementAt(_iIdx) == (int)freq)
                    FreqIndex = _iIdx;

            var OffsetPC = FreqIndex < 0 ? 0 : FittingRuleConstants.NAL_RP_PC_Offsets[PCIndex][FreqIndex];
            var value = First_Part + 0.31 * tempAudiogram.AirConduction[freq] + OffsetTable + OffsetPC;
            PTA[freq] = value;
        }

        // Negative results are raised to 0 before the curve is copied to every level.
        PTA.ApplyMinLimit(0);

        for (var _iIdx = 0; _iIdx < _Targets.Count; _iIdx++)
        {
            var soundInputLevel = _Targets[_iIdx].SoundInputLevel;
            _Targets.GetCurveByInputLevel(soundInputLevel).CopyPairs(PTA);
            _Targets.GetCurveByInputLevel(soundInputLevel).Prepare();
        }

        // The snapshot is taken before MPO and PostProcess, so later changes to _Targets do not
        // reach it.
        _SatisfyTargets = _Targets.Clone() as CurveCollection;

        var mpoCalc = SafeMPOCalculator.GetSafeMPOCurve(tempAudiogram);

        // A null result leaves the existing MPO unchanged.
        if (mpoCalc != null) MPO = mpoCalc;

        PostProcess();
    }

    #endregion
}
