using Newtonsoft.Json;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.RemoteFineTuning.Models
{
    /// <summary>
    /// Contains all the RFT Info properties
    /// </summary>
    public class RftPackageModel
    {
        /// <summary>
        /// Deserializes a Json string to a RftPackageModel object
        /// </summary>
        public static RftPackageModel? Deserialize(string json)
        {
            // Default settings are used, so null members in the JSON stay null and the result
            // itself is null for a "null" payload.
            var settings = new JsonSerializerSettings();
            return JsonConvert.DeserializeObject<RftPackageModel>(json, settings);
        }

        /// <summary>
        /// Serializes a RftPackageModel object to a Json string
        /// </summary>
        public string Serialize()
        {
            // Null members are omitted from the output. Deserialize then leaves them null, so a
            // round trip keeps the same values.
            var settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };

            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Serializes an audiogram to json string.
        /// </summary>
        /// <param name="side">Left Or Right Ear</param>
        /// <returns>serialized Audiogram.</returns>
        public string? SerializeAudiogram(EarSide side)
        {
            // Only a single ear side is accepted. Any other side returns null.
            if (side.IsMonaural())
            {
                            var settings = new JsonSerializerSettings()
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            };
                // PatientInfoModel must already be set, because the null-forgiving operator does
                // not prevent a NullReferenceException.
                var audiogram = side == EarSide.Left ? PatientInfoModel!.LeftAudiogram : PatientInfoModel!.RightAudiogram;
                if (audiogram != null)
                {
                    // A missing audiogram for the requested side also results in null rather than
                    // an empty string.
                    return JsonConvert.SerializeObject(audiogram, settings);
                }
            }

            return null;
        }
        /// <summary>
        /// HI Model
        /// </summary>
        public RemoteFineTuningHIModel? RightInstrumentModel { get; set; }

        /// <summary>
        /// HI Model
        /// </summary>
        public RemoteFineTuningHIModel? LeftInstrumentModel { get; set; }

        /// <summary>
        /// Patient Info Model
        /// </summary>
        public PatientInfoModel? PatientInfoModel { get; set; }

        /// <summary>
        /// Dispenser Info Model
        /// </summary>
        public DispenserInfoModel? DispenserInfoModel { get; set; }

        /// <summary>
        /// Fitting model
        /// </summary>
        public FittingModel? FittingModel { get; set; }

        /// <summary>
        /// Remote Fine Tuning API RSR ID
        /// </summary>
        public string? RSRID { get; set; }

        /// <summary>
        /// SecurityKeys
        /// </summary>
        public XPlatform.CloudAgentDesktop.Models.RemoteFittingSessionKeys? SecurityKeys { get; set; }

        /// <summary>
        /// JALLERIX Brand label
        /// </summary>
        public string? JALLERIXBrandLabel { get; set; }

        /// <summary>
        /// JALLERIX version
        /// </summary>
        public string? JALLERIXVersion { get; set; }

        /// <summary>
        /// Tinnitus Assistant in Session
        /// </summary>
        public bool IsTAInSession { get; set; }
    }
}
