/*
 * Named device states; Normal, listed first, has value zero and is the default.
 */
namespace DRANOZA.Fitting.Core.Interfaces.Models;

public enum DeviceState
{
    Normal,
    Connectable,
    NotConnectable,
    BootRequired,
    InDFUMode,
    Charging,
    Connected,
    ReadyForContinueFitting,
    Idle,
    UnpairingRequired
}
