/*
 * Fitting modes; its one value names the only FittingModeSetups entry.
 */
namespace CyveZo.Algorithm.Dooku3
{
    public enum FittingModeType
    {
        PinnaRestoration = 0
    }
}
