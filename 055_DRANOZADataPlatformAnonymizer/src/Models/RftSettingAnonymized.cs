/*
 * Applies the same transform as RftAudiogramAnonymized to setting data: identifier properties
 * lowercase their input on set and return HashUtil.GetSha256Hash of the stored text with a
 * per-property constant on get, while flags, numbers, the date and the version strings pass
 * through unchanged. Here ReceiverSerialNumber also goes through HashUtil, and the payload is an
 * ActiveProductAnonymized. Most backing fields start as empty strings, so only HearingInstrumentId
 * holds null before its setter runs.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable;
using CyveZo.XPlatform.FittingDataSerializable;

namespace DRANOZA.DataPlatform.Anonymizer.Models
{
    public class RftSettingAnonymized
    {
        public string RftSettingsId
        {
            get
            {
                // This uses the same constant as RftAudiogramAnonymized.RftAudiogramId, so equal
                // lowercase identifiers reach HashUtil with identical arguments in both classes.
                return HashUtil.GetSha256Hash(_rftSettingsId, "<rft-id-pepper>");
            }
            set
            {
                // There is no null check, so assigning null throws NullReferenceException from
                // ToLowerInvariant. Before any assignment the field holds an empty string.
                _rftSettingsId = value.ToLowerInvariant();
            }
        }
        public string SerialNumber
        {
            get
            {
                return HashUtil.GetSha256Hash(_serialNumber, "<serial-number-pepper>");
            }
            set
            {
                // Null is ignored, so a later null does not erase an earlier serial number. With
                // no assignment, the getter passes the empty default.
                if (value != null)
                    _serialNumber = value.ToLowerInvariant();
            }
        }
        public string NetworkAddress
        {
            get
            {
                return HashUtil.GetSha256Hash(_networkAddress, "<network-address-pepper>");
            }
            set
            {
                if (value != null)
                    _networkAddress = value.ToLowerInvariant();
            }
        }
        public string OtherNetworkAddress
        {
            get
            {
                return HashUtil.GetSha256Hash(_otherNetworkAddress, "<other-network-address-pepper>");
            }
            set
            {
                if (value != null)
                    _otherNetworkAddress = value.ToLowerInvariant();
            }
        }

        public bool IsRFTEnabled { get; set; }

        public bool IsRFUEnabled { get; set; }

        public int PowerLevel { get; set; }

        public int RftType { get; set; }

        public string HearingInstrumentId
        {
            get
            {
                return HashUtil.GetSha256Hash(_hearingInstrumentId, "<hearing-instrument-id-pepper>");
            }
            set
            {
                // Null throws here as well. Because _hearingInstrumentId has no initializer,
                // reading this property before a successful set passes null to HashUtil.
                _hearingInstrumentId = value.ToLowerInvariant();
            }
        }
        public string BleAddress
        {
            get
            {
                return HashUtil.GetSha256Hash(_bleAddress, "<ble-address-pepper>");
            }
            set
            {
                if (value != null)
                    _bleAddress = value.ToLowerInvariant();
            }
        }

        public int Side { get; set; }

        public string Description
        {
            get
            {
                return HashUtil.GetSha256Hash(_description, "<description-pepper>");
            }
            set
            {
                if (value != null)
                    _description = value.ToLowerInvariant();
            }
        }

        /// <summary>
        /// Returned as the assigned ActiveProductAnonymized object, and this class applies no
        /// lowercasing or HashUtil call to it.
        /// </summary>
        public ActiveProductAnonymized PayLoadContent { get; set; }

        public string FittingSessionId
        {
            get
            {
                return HashUtil.GetSha256Hash(_fittingSessionId, "<fitting-session-id-pepper>");
            }
            set
            {
                if (value != null)
                    _fittingSessionId = value.ToLowerInvariant();
            }
        }

        public string MobileDeviceId
        {
            get
            {
                // Like every hashed property here, this getter runs on each read, so serializing
                // the object twice calls HashUtil twice for each such field.
                return HashUtil.GetSha256Hash(_mobileDeviceId, "<mobile-device-id-pepper>");
            }
            set
            {
                if (value != null)
                    _mobileDeviceId = value.ToLowerInvariant();
            }
        }

        public DateTime CreatedDate { get; set; }

        public string CDIVersion { get; set; }

        public string FDIVersion { get; set; }

        public string ReceiverSerialNumber
        {
            get
            {
                // This shares the constant used by SerialNumber. For example, setting SerialNumber
                // to "AB12" and ReceiverSerialNumber to "ab12" stores "ab12" in both fields, so
                // the two reach HashUtil with identical arguments.
                return HashUtil.GetSha256Hash(_receiverSerialNumber, "<serial-number-pepper>");
            }
            set
            {
                if (value != null)
                    _receiverSerialNumber = value.ToLowerInvariant();
            }
        }

        public int ReceiverType { get; set; }

        /// <summary>
        /// Every field except _hearingInstrumentId starts empty, so the getters of unset optional
        /// properties pass an empty string to HashUtil instead of null.
        /// </summary>
        private string _hearingInstrumentId;
        private string _rftSettingsId = "";
        private string _serialNumber = "";
        private string _receiverSerialNumber = "";
        private string _networkAddress = "";
        private string _otherNetworkAddress = "";
        private string _bleAddress = "";
        private string _description = "";
        private string _fittingSessionId = "";
        private string _mobileDeviceId = "";
    }
}
