/*
 * Fitting modes numbered from 0 in declared order, so SimulationMode is the default value.
 */
namespace CyveZo.Fuse3.Shared.Common
{
    public enum FittingMode
    {
        SimulationMode,
        ProgrammingMode,
        ToolMode,
        RemoteFineTuning,
        Remote,
        SelfFit,
        Normal,
        Counseling,
        New,
        Observation,
        Calibration,
    }
}
