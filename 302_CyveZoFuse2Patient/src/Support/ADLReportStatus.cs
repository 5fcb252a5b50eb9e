/*
 * Report outcome codes with fixed values; UNKNOWN, zero, is the default.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum ADLReportStatus
    {
        UNKNOWN = 0,
        SUCCESS = 1,
        CANCELLED = 2,
        ERROR = 3
    }
}
