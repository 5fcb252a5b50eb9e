/*
 * Cloud call outcomes with implicit values from 0; an unassigned status reads Completed.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum CloudResponseStatus
    {
        Completed,
        Failed,
        CloudServicesDown,
        SignInRequired,
        CloudServicesDisabled,
        BusyLoading,
        NoInternetConnection,
        ProductROSDisabled,
    }
}
