/*
 * Send states with implicit values 0 to 3; Sending is the default.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum SendRFTMode
    {
        Sending,
        Succeeded,
        Failed,
        NoInternetConnection
    }
}
