/*
 * Stores an ActiveProductSerializable payload together with hearing-instrument identifiers, flags
 * and receiver metadata. Both constructors assign a fresh GUID string to RftSettingsId, so every
 * new instance starts with a filled [Required] id. The four-argument constructor also sets the
 * instrument id, BleAddress, serial number and payload.
 */
using CyveZo.XPlatform.FittingDataSerializable;
using System;
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DataPlatform.Models
{
    public class RftSetting
    {
        public RftSetting()
        {
            // Guid.ToString() gives the 36-character hyphenated form with groups of 8-4-4-4-12 hex
            // digits, so ids from separate instances are practically never equal.
            RftSettingsId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// FittingSessionId, CreatedDate and the other properties keep their defaults here.
        /// </summary>
        public RftSetting(string hearingInstrumentId, string bleAddress, string serialNumber, ActiveProductSerializable activeProduct)
        {
            RftSettingsId = Guid.NewGuid().ToString();
            HearingInstrumentId = hearingInstrumentId;
            BleAddress = bleAddress;
            SerialNumber = serialNumber;
            PayLoadContent = activeProduct;
        }

        /// <summary>
        /// The public setter lets callers replace the generated id, including with null, which then
        /// fails [Required] validation.
        /// </summary>
        [Required]
        public string RftSettingsId { get; set; }
        public string SerialNumber { get; set; }
        public string NetworkAddress { get; set; }
        public string OtherNetworkAddress { get; set; }
        public bool IsRFTEnabled { get; set; }
        public bool IsRFUEnabled { get; set; }
        public int PowerLevel { get; set; }
        public int RftType { get; set; }

        [Required]
        public string HearingInstrumentId { get; set; }
        public string BleAddress { get; set; }
        public string Description { get; set; }
        public ActiveProductSerializable PayLoadContent { get; set; }
        public string FittingSessionId { get; set; }
        public string MobileDeviceId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CDIVersion { get; set; }
        public string FDIVersion { get; set; }
        public string ReceiverSerialNumber { get; set; }
        public int ReceiverType { get; set; }
       
    }
}
