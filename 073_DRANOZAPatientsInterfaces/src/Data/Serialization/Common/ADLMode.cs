/*
 * Enums whose member names serve as the ADL mode and reset-mode attribute text.
 */
namespace DRANOZA.Patients.Interfaces.Data.Serialization.Common
{
    public enum ADLMode
    {
        On,
        Off,
        Update,
        Reset,
    }
    public enum ADLResetMode
    {
        None,
        BASS,
        All
    }
}
