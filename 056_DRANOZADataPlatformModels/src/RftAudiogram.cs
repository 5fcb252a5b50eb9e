/*
 * Stores an Audiogram curve for one hearing instrument, with the instrument's identifiers, flags,
 * power level, side, receiver details and version strings. RftAudiogramId and HearingInstrumentId
 * are the only properties marked [Required]. No constructor generates an id here, unlike
 * RftSetting, so callers must assign RftAudiogramId themselves.
 */
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingDataSerializable;
using System;
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DataPlatform.Models
{
    public class RftAudiogram 
    {
        /// <summary>
        /// Nothing fills this in automatically, so a new instance fails validation until a value is
        /// set.
        /// </summary>
        [Required]
        public string RftAudiogramId { get; set; }
        public string SerialNumber { get; set; }
        public string NetworkAddress { get; set; }
        public string OtherNetworkAddress { get; set; }
        /// <summary>
        /// This flag and IsRFUEnabled default to false when unset.
        /// </summary>
        public bool IsRFTEnabled { get; set; }
        public bool IsRFUEnabled { get; set; }
        public int PowerLevel { get; set; }
        public int RftType { get; set; }

        [Required]
        public string HearingInstrumentId { get; set; }
        public string BleAddress { get; set; }
        public int Side { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Carries the same curve type as JallerixAudiogram.PayLoadContent.
        /// </summary>
        public Audiogram PayLoadContent { get; set; }
        public string FittingSessionId { get; set; } 
        public string MobileDeviceId { get; set; }
        /// <summary>
        /// This is a non-nullable DateTime, so an unset value holds DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public string CDIVersion { get; set; }
        public string FDIVersion { get; set; }
        public string ReceiverSerialNumber { get; set; }
        public int ReceiverType { get; set; }
    }      
}
