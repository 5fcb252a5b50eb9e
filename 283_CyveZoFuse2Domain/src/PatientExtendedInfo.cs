/*
 * Holds a last fitted id plus left and right HIID and BtAddress strings, and ToJsonString turns
 * these public properties into JSON with Newtonsoft.Json default settings.
 */
using Newtonsoft.Json;
using CyveZo.Fuse3.Domain.Interfaces;

namespace CyveZo.Fuse2.Domain
{
    public class PatientExtendedInfo : IPatientExtendedInfo
    {
        public uint LastFittedId { get; set; }
        public string LeftHIID { get; set; }
        public string RightHIID { get; set; }
        public string LeftBtAddress { get; set; }
        public string RightBtAddress { get; set; }

        public string ToJsonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
