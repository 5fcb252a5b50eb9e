/*
 * Three instrument states: none present, connected, or simulated.
 */
namespace CyveZo.Fuse2.Connection.ViewModels;

public enum InstrumentState
{
    NoInstrument,
    Connected,
    Simulated
}
