namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// What an audiogram curve holds.
    /// </summary>
    public enum AudiogramCurveType
    {
        AirConduction = 0,
        BoneConduction,
        UCL,
        Ear,
        EstimatedUCL,
        AC_insitu,
        UCL_insitu,
        AdjustedThresholds,
        MostComfortable,
        Output = MostComfortable + 1,
        None,
        WRCurveRight = None + 1,
        AdultEquivalentConventional,
        AdultEquivalentInsitu,
        AdultEquivalentUncomfortableLevel,
        AdultEquivalentInsituUnComfortableLevel,
        HearingArea,
    }
}
