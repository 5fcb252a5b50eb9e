/*
 * Keeps one instrument id and one address string for each ear, left and right.
 */
namespace DRANOZA.DataPlatform.Models
{
    public class PatientExtendedInfo
    {

        public string LeftHIID { get; set; }

        public string RightHIID { get; set; } 

        public string LeftBtAddress { get; set; } 

        public string RightBtAddress { get; set; } 
    }
}
