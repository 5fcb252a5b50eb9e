/*
 * Turns a patient record and its audiograms, or a single RFT setting, into data-platform request
 * models whose identifiers are hashed. Missing identifiers are first filled with fresh GUIDs on
 * the input objects, so the caller sees those objects changed. Each object is then mapped by
 * ObjectTypeConverterHelper into an anonymized model, serialized to JSON and deserialized into the
 * target model. Whatever the anonymized model's getters return, hashed or not, is what reaches the
 * output.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using DRANOZA.DataPlatform.Models;
using DRANOZA.DataPlatform.Models.Requests;
using CyveZo.XPlatform.PatientDataSerializable;

namespace DRANOZA.DataPlatform.Anonymizer {
    public class DataAnonymizer {
        /// <summary>
        /// Shared by every deserialization in this class. With NullValueHandling.Ignore, null JSON
        /// values are skipped and the target property keeps its default.
        /// </summary>
        JsonSerializerSettings settings = new JsonSerializerSettings();

        public DataAnonymizer()
        {
            settings.NullValueHandling = NullValueHandling.Ignore;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null patient or a null list; an empty list yields a
        /// request with an empty Audiograms list. Absent ids are replaced by GUIDs because the
        /// patient conversion lowercases PatientNumber and PatientCloudId without a null check, and
        /// a random id hashes to a digest that links to nothing.
        /// </summary>
        public PatientAudiogramRequest Anonymize(PatientSerializable patient, List<JallerixAudiogram> audiograms)
        {
            if (patient == null) {
                throw new ArgumentNullException(nameof(patient));
            }
            if (audiograms == null) {
                throw new ArgumentNullException(nameof(audiograms));
            }
            if (patient.PatientNumber == null || string.IsNullOrEmpty(patient.PatientNumber)) {
                patient.PatientNumber = Guid.NewGuid().ToString();
            }
            if (patient.PatientCloudId == null || string.IsNullOrEmpty(patient.PatientCloudId)) {
                patient.PatientCloudId = Guid.NewGuid().ToString();
            }
            // The audiograms are used to build ExtendedInfo only when it is null, and each
            // audiogram must then have a non-null PayLoadContent. If two audiograms are on the
            // same side the later one wins, and an audiogram on neither side sets nothing.
            if (patient.ExtendedInfo == null) {
                var info = new PatientExtendedInfoSerializable();
                foreach (var audigram in audiograms) {
                    if (string.IsNullOrEmpty(audigram.HearingInstrumentId))
                        audigram.HearingInstrumentId = Guid.NewGuid().ToString();
                    if (string.IsNullOrEmpty(audigram.BleAddress))
                        audigram.BleAddress = Guid.NewGuid().ToString();
                    if (audigram.PayLoadContent.Side == CyveZo.XPlatform.Common.EarSide.Right) {
                        info.RightHIID = audigram.HearingInstrumentId;
                        info.RightBtAddress = audigram.BleAddress;
                    }
                    if (audigram.PayLoadContent.Side == CyveZo.XPlatform.Common.EarSide.Left) {
                        info.LeftHIID = audigram.HearingInstrumentId;
                        info.LeftBtAddress = audigram.BleAddress;
                    }
                }
                patient.ExtendedInfo = info;
            }
            // Whether ExtendedInfo was built here or supplied, any value still empty gets a GUID,
            // so all four values are non-empty before conversion.
            if (string.IsNullOrEmpty(patient.ExtendedInfo.RightHIID)) {
                patient.ExtendedInfo.RightHIID = Guid.NewGuid().ToString();
            }
            if (string.IsNullOrEmpty(patient.ExtendedInfo.LeftHIID)) {
                patient.ExtendedInfo.LeftHIID = Guid.NewGuid().ToString();
            }
            if (string.IsNullOrEmpty(patient.ExtendedInfo.LeftBtAddress)) {
                patient.ExtendedInfo.LeftBtAddress = Guid.NewGuid().ToString();
            }
            if (string.IsNullOrEmpty(patient.ExtendedInfo.RightBtAddress)) {
                patient.ExtendedInfo.RightBtAddress = Guid.NewGuid().ToString();
            }
            var request = new PatientAudiogramRequest();
            request.Patient = AnonymizePatient(patient);
            request.Audiograms = new List<RftAudiogram>();
            foreach (var audiogram in audiograms) {
                var anonymized = AnonymizeAudiogram(audiogram);
                // The id copied from the source is replaced by a new GUID, so each call gives each
                // audiogram a different id.
                anonymized.RftAudiogramId = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(audiogram.HearingInstrumentId))
                    audiogram.HearingInstrumentId = Guid.NewGuid().ToString();
                if (string.IsNullOrEmpty(audiogram.BleAddress))
                    audiogram.BleAddress = Guid.NewGuid().ToString();
                request.Audiograms.Add(anonymized);
            }
            return request;
        }

        /// <summary>
        /// Requires a non-null setting and changes it in place by filling empty ids with GUIDs. It
        /// then takes the same JSON round trip as the patient, through RftSettingAnonymized.
        /// </summary>
        public RftSetting Anonymize(RftSetting rftSetting)
        {
            if (rftSetting.RftSettingsId == null || string.IsNullOrEmpty(rftSetting.RftSettingsId)) {
                rftSetting.RftSettingsId = Guid.NewGuid().ToString();
            }
            if (rftSetting.HearingInstrumentId == null || string.IsNullOrEmpty(rftSetting.HearingInstrumentId)) {
                rftSetting.HearingInstrumentId = Guid.NewGuid().ToString();
            }
            if (rftSetting.MobileDeviceId == null || string.IsNullOrEmpty(rftSetting.MobileDeviceId)) {
                rftSetting.MobileDeviceId = Guid.NewGuid().ToString();
            }
            var anonimized = ObjectTypeConverterHelper.Convert(rftSetting);
            string json = JsonConvert.SerializeObject(anonimized);
            return JsonConvert.DeserializeObject<RftSetting>(json, settings);
        }

        private Patient AnonymizePatient(PatientSerializable patient)
        {
            var serialized = ObjectTypeConverterHelper.Convert(patient);
            string json = JsonConvert.SerializeObject(serialized);
            return JsonConvert.DeserializeObject<Patient>(json, settings);
        }

        private RftAudiogram AnonymizeAudiogram(JallerixAudiogram jallerixAudiogram)
        {
            var anonimized = ObjectTypeConverterHelper.Convert(jallerixAudiogram);
            string json = JsonConvert.SerializeObject(anonimized);
            return JsonConvert.DeserializeObject<RftAudiogram>(json, settings);
        }
    }
}
