/*
 * Explicit values Host 0 and Instrument 1; an unset field reads Host.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum AudiogramOptionType
    {
        Host = 0,
        Instrument = 1
    }
}
