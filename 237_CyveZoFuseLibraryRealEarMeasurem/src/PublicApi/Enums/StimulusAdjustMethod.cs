namespace CyveZo.Fuse.Library.RealEarMeasurement.PublicApi.Enums
{
    /// <summary>
    /// 0 (Pressure) / 1 (Substitution) / 2 (User defined pressure) / 
    /// 3 (User defined substitution) / 8 (Fixed attenuation) / 10 (User defined fixed attenuation)
    /// </summary>
    public enum StimulusAdjustMethod
    {
        /// <summary>
        /// The values are sent as raw codes; 4 to 7 and 9 are not defined.
        /// </summary>
        Pressure = 0,
        Substitution = 1,
        PressureUser = 2,
        SubstitutionUser = 3,
        FixedAttenuation = 8,
        FixedAttenuationUser = 10
    }
}
