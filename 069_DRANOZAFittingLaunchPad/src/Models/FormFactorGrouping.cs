using CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Fitting.LaunchPad.Models;

/// <summary>
/// Maps each form factor family to the device shapes it covers. A shape absent from every list
/// belongs to no family, and Unknown falls under Custom.
/// </summary>
public static class FormFactorGrouping
{
    /// <summary>
    /// Returns the shared dictionary itself, so a caller that edits a list changes the grouping for
    /// every later caller.
    /// </summary>
    public static Dictionary<FormFactorGroup, List<FormFactor>> Items => _Items;

    private static Dictionary<FormFactorGroup, List<FormFactor>> _Items = new()
    {
        {
            FormFactorGroup.BTE,
            new List<FormFactor>()
            {
                FormFactor.BehindTheEar
            }
        },
        {
            FormFactorGroup.RIE,
            new List<FormFactor>()
            {
                FormFactor.RIE
            }
        },
        {
            FormFactorGroup.MIH,
            new List<FormFactor>()
            {
                FormFactor.MiniBehindTheEar
            }
        },
        {
            FormFactorGroup.Custom,
            new List<FormFactor>()
            {
                FormFactor.CompletelyInTheCanal,
                FormFactor.InTheEar,
                FormFactor.Unknown
            }
        }
    };
}
