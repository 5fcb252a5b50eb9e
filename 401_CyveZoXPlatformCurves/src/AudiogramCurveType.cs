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
        UnComfortableLevel = UCL,
        BoneConductionVibrator = BoneConduction,
        Output = MostComfortable + 1,
        None,
        AirConductionThreshold = AirConduction,
        PTauditory = AirConduction,
        InSituAirConductionThreshold = AC_insitu,
        BoneConductionThreshold = BoneConduction,
        LoudnessDiscomfortLevel = UCL,
        LDL = UCL,
        InSituLoudnessDiscomfortLevel = UCL_insitu,
        MostComfortableLevel = MostComfortable,
        WRCurveRight = None + 1,
        Air = AirConduction,
        Bone = BoneConduction,
        InsituAir = AC_insitu,
        InsituUnComfortableLevel = UCL_insitu
    }
}
