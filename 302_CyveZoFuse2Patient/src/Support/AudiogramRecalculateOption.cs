/*
 * Implicit values 0 and 1, so unset fields read GainsAndMPOOnly.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum AudiogramRecalculateOption
    {
        GainsAndMPOOnly,
        FineTuning
    }
}
