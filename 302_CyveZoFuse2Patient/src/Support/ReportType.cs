/*
 * Report kinds with implicit values 0 to 5, DataUse being 0.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum ReportType
    {
        DataUse,
        Chart,
        BarChart,
        Binaural,
        ObservationChart,
        Observations
    }
}
