/*
 * Fallback handler returned by CreateHandler for unmatched brands; loads the CyveZo environment
 * table when constructed.
 */
namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    internal sealed class DefaultEnvironmentHandler : EnvironmentIdMappingHandler
    {
        internal DefaultEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "CyveZo";
            SetMapping();
        }
    }
}
