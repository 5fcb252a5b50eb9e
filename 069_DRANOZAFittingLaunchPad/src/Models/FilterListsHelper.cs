/*
 * Declares enumerations for product filter categories and form-factor groupings.
 */
namespace DRANOZA.Fitting.LaunchPad.Models
{
    public enum FilterType
    {
        Family,
        TechnologyLevel,
        Style,
        Other
    }

    public enum FormFactorGroup
    {
        BTE,
        RIE,
        Custom,
        MIH
    }
}
