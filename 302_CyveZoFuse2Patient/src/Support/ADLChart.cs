/*
 * Chart kinds with implicit values 0 to 9 in declaration order, so UseTimePerEnv is 9.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum ADLChart
    {
        UseTimePerProgram,
        UseTimePerEnvP1,
        UseTimePerEnvP2,
        UseTimePerEnvP3,
        UseTimePerEnvP4,
        VolOverTime,
        VolPerProgram,
        VolPerEnv,
        HistogramOnTime,
        UseTimePerEnv
    }
}
