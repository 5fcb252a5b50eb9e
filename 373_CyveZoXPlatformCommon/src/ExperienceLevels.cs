namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// How experienced the patient is with hearing instruments.
    /// </summary>
    public enum ExperienceLevels
    {
        FirstTimeUser = 0,
        ComfortUser = 1,
        ExperienceLinear = 2,
        ExperienceNonLinear = 3,
        Unaided = 4,
        Standard = 5,
        None = -1,

        // Names the fitting rules use
        First_Time = 6,
        Returning = 7,
        Pro = 8,
        ExtensiveFittingExperience = 9,
        TypicalFittingExperience = 10,
        BasicFittingExperience = 11
    }
}
