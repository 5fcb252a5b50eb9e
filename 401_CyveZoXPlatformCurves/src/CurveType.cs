namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// What the values of a domain curve are.
    /// </summary>
    public enum CurveType
    {
        Unknown = 0,
        Standard,
        Target,
        Prescriptive,
        Offset,
        Gain,
        PureToneGain,
        InsertionGain,
        REAG,
        HL,
        SPL,
        OUT,
        LDL,
        MPO,
        Mpo,
        OSPL90,
        Coupler2cc,
        TCC,
        EarSimulator,
        EarSimulatorOffsets,
        CouplerMPOOffsets,
        RearTargetOffsets,
        RECD,
        Recd,
        RecdEarOffset,
        REUR,
        EstimatedReug,
        TubeCorrection,
        ExpansionThresholds,
        AirConduction,
        IdealPia,
        DFS,
        VStream,
        CompressionRatio,
        MaxMPO,
        DisplayMPO,
        DisplayTargetMPO,
        TsgCurve,
        FittingMethodOffset,
        DisplayResponses,
        CalculatedUncomittedGains
    }
}
