/*
 * Holds one Audiogram curve together with the identifiers of the hearing instrument, device and
 * fitting session it belongs to. Only HearingInstrumentId carries [Required]. The parameterless
 * constructor leaves every property at its default. The five-argument constructor fills just the
 * instrument id, BleAddress, serial number, payload and session id.
 */
using CyveZo.XPlatform.Curves;
using System;
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DataPlatform.Models
{
    public class JallerixAudiogram
    {
        public JallerixAudiogram() { }

        /// <summary>
        /// Properties not passed here keep their defaults. CreatedDate stays DateTime.MinValue and
        /// ReceiverType stays 0 until they are set.
        /// </summary>
        public JallerixAudiogram(string hearingInstrumentId, string bleAddress, string serialNumber, Audiogram audiogram, string fittingSessionId)
        {
            HearingInstrumentId = hearingInstrumentId;
            BleAddress = bleAddress;
            SerialNumber = serialNumber;
            PayLoadContent = audiogram;
            FittingSessionId = fittingSessionId;
        }
        public string SerialNumber { get; set; }
        public string NetworkAddress { get; set; }
        public string OtherNetworkAddress { get; set; }

        /// <summary>
        /// [Required] is enforced only by annotation validation; neither constructor rejects a null
        /// id.
        /// </summary>
        [Required]
        public string HearingInstrumentId { get; set; }
        public string BleAddress { get; set; }
        public Audiogram PayLoadContent { get; set; }
        public string FittingSessionId { get; set; }
        public string MobileDeviceId { get; set; }
        public DateTime CreatedDate { get; set; }
        public string CDIVersion { get; set; }
        public string FDIVersion { get; set; }
        public string ReceiverSerialNumber { get; set; }
        public int ReceiverType { get; set; }
       
    }
}
