/*
 * Implicit values Request 0 and Processing 1; Request is the default.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum CloseRSRMode
    {
        Request,
        Processing,
    }
}
