/*
 * Holds audiogram data whose identifying strings change on the way out: each string property
 * backed by a private field lowercases its input with ToLowerInvariant on set and returns
 * HashUtil.GetSha256Hash of the stored text on get, with a different constant per property. Flags,
 * numbers, the date, the version strings, ReceiverSerialNumber and the Audiogram payload are
 * stored and returned as given. The work happens in the getters, so every read recomputes the
 * result from the stored lowercase text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.DataPlatform.Anonymizer.Models
{
    public class RftAudiogramAnonymized
    {
        [Required]
        public string RftAudiogramId
        {
            get
            {
                // The value read back is not the value assigned, so copying this getter into
                // another instance's setter stores the lowercased output, which HashUtil then
                // processes a second time.
                return HashUtil.GetSha256Hash(_rftAudiogramId, "<rft-id-pepper>");
            }
            set
            {
                // There is no null check, unlike the optional properties, so assigning null throws
                // NullReferenceException from ToLowerInvariant. Lowercasing makes "ABC" and "abc"
                // both reach HashUtil as "abc".
                _rftAudiogramId = value.ToLowerInvariant();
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
                // A null assignment is ignored and leaves the earlier value, which for this field
                // stays null until a non-null value is set.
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

        [Required]
        public string HearingInstrumentId
        {
            get
            {
                return HashUtil.GetSha256Hash(_hearingInstrumentId, "<hearing-instrument-id-pepper>");
            }
            set
            {
                // As with RftAudiogramId, there is no null check, so assigning null throws.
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
                // _bleAddress starts as an empty string, so an instance that never gets a value
                // passes HashUtil the empty string rather than null.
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
        /// Kept as the given Audiogram object, with none of the lowercasing or HashUtil handling
        /// applied to the identifier strings.
        /// </summary>
        public Audiogram PayLoadContent { get; set; }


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

        /// <summary>
        /// Stored and returned exactly as given, with no lowercasing or HashUtil call, unlike
        /// SerialNumber.
        /// </summary>
        public string ReceiverSerialNumber { get; set; }

        public int ReceiverType { get; set; }

        /// <summary>
        /// These fields hold lowercased input. The first five start null and the last four start as
        /// empty strings.
        /// </summary>
        private string _rftAudiogramId;
        private string _serialNumber;
        private string _networkAddress;
        private string _otherNetworkAddress;
        private string _hearingInstrumentId;
        private string _bleAddress = "";
        private string _description = "";
        private string _fittingSessionId = "";
        private string _mobileDeviceId = "";
    }

    
}
