/*
 * Explicit values SNR 0 and WR 1; unset fields read SNR.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum SpeechType
    {
        SNR = 0,
        WR = 1
    }
}
