using CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Fitting.LaunchPad.Models;

/// <summary>
/// Maps each form factor family to the device shapes it covers. A shape absent from every list
/// belongs to no family, and UNKNOWN falls under Custom.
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
                FormFactor.BTE,
                FormFactor.Slim_BTE,
                FormFactor.BTE_Right,
                FormFactor.BTE_Left
            }
        },
        {
            FormFactorGroup.RIE,
            new List<FormFactor>()
            {
                FormFactor.RIE,
                FormFactor.Bolt_Left,
                FormFactor.Bolt_Right
            }
        },
        {
            FormFactorGroup.MIH,
            new List<FormFactor>()
            {
                FormFactor.BOT_Left,
                FormFactor.Mini_BTE_Left,
                FormFactor.Mini_BTE_Right
            }
        },
        {
            FormFactorGroup.Custom,
            new List<FormFactor>()
            {
                FormFactor.CIC_Left,
                FormFactor.CIC_Right,
                FormFactor.ITE,
                FormFactor.UNKNOWN
            }
        }
    };
}
