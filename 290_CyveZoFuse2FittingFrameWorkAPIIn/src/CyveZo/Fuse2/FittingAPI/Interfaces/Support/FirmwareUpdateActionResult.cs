/*
 * Lists the choices for a firmware update prompt; Undefined is the first member and therefore the
 * enum's default value.
 */
namespace CyveZo.Fuse2.FittingAPI.Interfaces.Support
{
    public enum FirmwareUpdateActionResult
    {
        Undefined,
        ContinueToFitting,
        ForceUpdate,
        DenyUpdate,
        AllowUpdate,
        DFUModeWithoutUpdateError
    }
}
