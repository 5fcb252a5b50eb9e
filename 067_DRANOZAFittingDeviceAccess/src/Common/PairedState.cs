/*
 * Which ear a device is paired to, or neither yet.
 */
namespace DRANOZA.Fitting.DeviceAccess.Common;

public enum PairedState
{
    Right = 0,
    Left = 1,
    Unassigned = 2
}
