using Newtonsoft.Json;

using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Contains all the patient info properties
    /// </summary>
    public class PatientInfoModel
    {
        /// <summary>
        /// Gets or sets the patient id
        /// </summary>
        public int PatientId { get; set; }

        /// <summary>
        /// Gets or sets patient GUID
        /// </summary>
        public string? PatientGuid { get; set; }

        /// <summary>
        /// Gets or sets the cloud patient id
        /// </summary>
        public string? CloudPatientID { get; set; }

        /// <summary>
        /// Gets or sets the patient Left Audiogram
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeConverter<Audiogram>))]
        public IAudiogram? LeftAudiogram { get; set; }

        /// <summary>
        /// Gets or sets the patient Right Audiogram
        /// </summary>
        [JsonConverter(typeof(ConcreteTypeConverter<Audiogram>))]
        public IAudiogram? RightAudiogram { get; set; }
        
        /// <summary>
        /// Unlike the other fields this one is a non-nullable uint, so it serialises as 0 when
        /// unset.
        /// </summary>
        public uint LastFittedID { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this is a Noah Patient
        /// </summary>
        public bool IsNoahPatient { get; set; }
    }
}
