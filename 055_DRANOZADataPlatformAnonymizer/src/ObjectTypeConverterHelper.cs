/*
 * Maps source models into the anonymized models whose getters hash identifiers. The audiogram and
 * RFT setting are copied by a JSON round trip that matches properties by name and skips nulls, so
 * the targets keep their defaults. The patient is mapped field by field.
 */
using Newtonsoft.Json;
using DRANOZA.DataPlatform.Anonymizer.Models;
using DRANOZA.DataPlatform.Models;
using CyveZo.XPlatform.PatientDataSerializable;

namespace DRANOZA.DataPlatform.Anonymizer {
    internal class ObjectTypeConverterHelper {
        public static RftAudiogramAnonymized Convert(JallerixAudiogram item)
         {
            var json = JsonConvert.SerializeObject(item);
            // Unlike in DataAnonymizer, these settings are built anew on each call.
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.DeserializeObject<RftAudiogramAnonymized>(json, settings);
        }

        public static RftSettingAnonymized Convert(RftSetting item)
        {
            var json = JsonConvert.SerializeObject(item);
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            return JsonConvert.DeserializeObject<RftSettingAnonymized>(json, settings);
        }

        /// <summary>
        /// Requires a non-null ExtendedInfo and a non-null PatientNumber and PatientCloudId, which
        /// DataAnonymizer guarantees. Gender is cast by numeric value, so both enums must number
        /// their members alike.
        /// </summary>
        public static PatientAnonymized Convert(PatientSerializable item)
        {
            return new PatientAnonymized {
                JallerixPatientId = item.PatientNumber,
                IxdetorPatientId = item.PatientCloudId,
                BirthDate = item.BirthDate,
                ExperienceLevel = item.ExperienceLevel,
                Gender = (GenderType)item.Gender,
                ExtendedInfo = new PatientExtendedInfoAnonymized {
                    LeftBtAddress = item.ExtendedInfo.LeftBtAddress,
                    LeftHIID = item.ExtendedInfo.LeftHIID,
                    RightBtAddress = item.ExtendedInfo.RightBtAddress,
                    RightHIID = item.ExtendedInfo.RightHIID
                }
            };
        }
    }
}
