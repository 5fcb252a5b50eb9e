/*
 * Data carriers for a remote firmware update. A record holds a single hearing instrument, the
 * targeted and current firmware versions and its status history. There is also a collection
 * wrapper whose RFUs member is a public field, and audit entries that pair an RFUStatus with its
 * change time.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteFirmwareUpdateDataModel
    {
        public string RFUID { get; set; }
        public RemotePackageDataTypeRFU RFUType { get; set; }
        public RFUStatus Status { get; set; }
        public HearingInstrumentDataModel HearingInstrument { get; set; }        
        public string TargetedFirmwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public List<RFUAuditHistory> AuditHistory { get; set; }
        public string PackageData { get; set; }                                   
    }

    public class RemoteFirmwareUpdateDataModelCollection
    {
        /// <summary>
        /// A public field rather than a property. It stays null until assigned.
        /// </summary>
        public List<RemoteFirmwareUpdateDataModel> RFUs;
    }

    public class RFUAuditHistory
    {
        public RFUStatus RFUStatus { get; set; }
        public DateTimeOffset StatusChangeDate { get; set; }
    }
}
