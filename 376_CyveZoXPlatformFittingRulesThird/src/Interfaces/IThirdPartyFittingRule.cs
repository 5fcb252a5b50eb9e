using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces
{
    /// <summary>
    /// A fitting rule whose prescription comes from an external formula library.
    /// </summary>
    public interface IThirdPartyFittingRule : IFittingRule
    {
    }
}
