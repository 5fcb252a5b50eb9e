/*
 * Implicit values Patient 0 and Dispenser 1; unset fields read Patient.
 */
namespace CyveZo.Fuse2.Patient.Support
{
    public enum ChangedBy
    {
        Patient,
        Dispenser,
    }
}
