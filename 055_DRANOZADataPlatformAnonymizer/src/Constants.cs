/*
 * Holds fixed values for the anonymizer: one age limit and a set of salt strings. Each salt is
 * passed as the second argument of HashUtil.GetSha256Hash, which appends it to the input before
 * hashing. So the same identifier hashed under two different salts gives unrelated digests that
 * cannot be matched across kinds of data.
 */
namespace DRANOZA.DataPlatform.Anonymizer {
    /// <summary>
    /// Only const members, so every value is fixed at compile time and cannot be changed by
    /// configuration at run time.
    /// </summary>
    internal class Constants {
        public const int DateOfBirthMaxAge = 90;
        /// <summary>
        /// Every salt is hashed exactly as written. Changing one changes every digest produced with
        /// it, so values hashed before and after the change no longer match each other.
        /// </summary>
        public const string AccountNumberSalt = "ACCOUNT_NUMBER_SALT_PLACEHOLDER";
        public const string ADLIdSalt = "ADL_ID_SALT_PLACEHOLDER";
        public const string DeviceIdSalt = "DEVICE_ID_SALT_PLACEHOLDER";
        public const string SqlHearingInstrumentIdSalt = "SQL_HEARING_INSTRUMENT_ID_SALT_PLACEHOLDER";
        public const string HearingInstrumentIdSalt = "HEARING_INSTRUMENT_ID_SALT_PLACEHOLDER";
        public const string HCPUserIdSalt = "HCP_USER_ID_SALT_PLACEHOLDER";
        public const string RFTIdSalt = "RFT_ID_SALT_PLACEHOLDER";
        /// <summary>
        /// The salt applied to PatientAnonymized.IxdetorPatientId; JallerixPatientIdSalt on the
        /// next line is applied to JallerixPatientId.
        /// </summary>
        public const string IxdetorPatientIdSalt = "CLOUD_PATIENT_ID_SALT_PLACEHOLDER";
        public const string JallerixPatientIdSalt = "JALLERIX_PATIENT_ID_SALT_PLACEHOLDER";
        public const string PatientConsentIdSalt = "PATIENT_CONSENT_ID_SALT_PLACEHOLDER";
        public const string PatientOptionalConsentIdSalt = "PATIENT_OPTIONAL_CONSENT_ID_SALT_PLACEHOLDER";
        public const string PatientHIMappingIdSalt = "MAPPING_ID_SALT_PLACEHOLDER";
        public const string PatientDeviceMappingIdSalt = "PATIENT_DEVICE_MAPPING_ID_SALT_PLACEHOLDER";
        public const string StoreIdSalt = "STORE_ID_SALT_PLACEHOLDER";
        public const string StoreNumberSalt = "STORE_NUMBER_SALT_PLACEHOLDER";
        public const string RSRIdSalt = "RSR_ID_SALT_PLACEHOLDER";
        public const string RFUIdSalt = "RFU_ID_SALT_PLACEHOLDER";
        public const string UserIdSalt = "USER_ID_SALT_PLACEHOLDER";
        /// <summary>
        /// PatientHIMappingIdSalt and UserStoreMappingIdSalt hold the same string, so an identical
        /// input gives an identical digest under both.
        /// </summary>
        public const string UserStoreMappingIdSalt = "MAPPING_ID_SALT_PLACEHOLDER";
        /// <summary>
        /// Used for both the left and right Bluetooth addresses in PatientExtendedInfoAnonymized,
        /// just as HearingInstrumentIdSalt is used for both instrument ids.
        /// </summary>
        public const string BleAddressSalt = "BLE_ADDRESS_SALT_PLACEHOLDER";
        public const string MobileDeviceIdSalt = "MOBILE_DEVICE_ID_SALT_PLACEHOLDER";
        public const string FittingSessionIdSalt = "FITTING_SESSION_ID_SALT_PLACEHOLDER";
        public const string DescriptionSalt = "DESCRIPTION_SALT_PLACEHOLDER";
        public const string ADLRawDataIdSalt = "ADL_RAW_DATA_ID_SALT_PLACEHOLDER";
        public const string RsrQuestionaireIdSalt = "RSR_QUESTIONAIRE_ID_SALT_PLACEHOLDER";
        public const string RsrSettingsIdSalt = "RSR_SETTINGS_ID_SALT_PLACEHOLDER";
        public const string RftSettingsIdSalt = "RFT_SETTINGS_ID_SALT_PLACEHOLDER";
        public const string NetworkAddressSalt = "NETWORK_ADDRESS_SALT_PLACEHOLDER";
        public const string OtherNetworkAddressSalt = "OTHER_NETWORK_ADDRESS_SALT_PLACEHOLDER";
        public const string SerialNumberSalt = "SERIAL_NUMBER_SALT_PLACEHOLDER";
        public const string RftAudiogramIdSalt = "RFT_AUDIOGRAM_ID_SALT_PLACEHOLDER";
        public const string FittingSessionKeySalt = "FITTING_SESSION_KEY_SALT_PLACEHOLDER";
        public const string ConnectionAuthenticationTokenSalt = "CONNECTION_AUTHENTICATION_TOKEN_SALT_PLACEHOLDER";
        public const string GattLeaOtherIdSalt = "GATT_LEA_OTHER_ID_SALT_PLACEHOLDER";
        public const string GattLeaOWNIdSalt = "GATT_LEA_OWN_ID_SALT_PLACEHOLDER";
        public const string AdlBlobIdSalt = "ADL_BLOB_ID_SALT_PLACEHOLDER";
        public const string RtfBlobIdSalt = "RTF_BLOB_ID_SALT_PLACEHOLDER";
        public const string RsrBlobIdSalt = "RSR_BLOB_ID_SALT_PLACEHOLDER";
    }
}
