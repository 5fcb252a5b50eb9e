/*
 * Contract for the last fitted id and the per-ear identifiers and Bluetooth addresses of a
 * patient.
 */
namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces
{
    public interface IPatientExtendedInfoSerializable
    {
        uint LastFittedId { get; set; }
        string LeftHIID { get; set; }
        string RightHIID { get; set; }
        string LeftBtAddress { get; set; }
        string RightBtAddress { get; set; }
    }
}
