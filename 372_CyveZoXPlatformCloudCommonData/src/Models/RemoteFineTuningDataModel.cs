/*
 * Data carriers for a remote fine-tuning record, a wrapper holding a list of records, and
 * per-status audit entries. A record links to its hearing instruments, its status history as
 * AuditHistory entries and an optional RemoteFineTuningRatingsModel. Aside from the collection
 * wrapper, these types hold only auto-properties.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    public class RemoteFineTuningDataModel
    {
        public string RFTID { get; set; }
        public RemotePackageDataTypeRFT RFTType { get; set; }
        public RFTSubType RFTSubType { get; set; }
        public RFTStatus RFTStatus { get; set; }        
        public string Description { get; set; }
        public string PackageData { get; set; }
        public DateTimeOffset ReceivedDate { get; set; }
        public uint LastFittedID { get; set; }		

        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        public List<AuditHistory> StatusChangeHistory { get; set; }		
        
        public string RSRID { get; set; }
        public string SessionNotes { get; set; }
        public string DispenserFirstName { get; set; }
        public string DispenserLastName { get; set; }

        public RemoteFineTuningRatingsModel RFTRating { get; set; }
    }

    public class RemoteFineTuningDataModelCollection
    {
        /// <summary>
        /// A public field, not a property. It stays null until assigned.
        /// </summary>
        public List<RemoteFineTuningDataModel> RFTs;
    }

    public class AuditHistory
    {
        /// <summary>
        /// Each entry pairs one RFTStatus with the time of the change and the first and last name
        /// of the user who made it.
        /// </summary>
        public RFTStatus RFTStatus { get; set; }
        public DateTimeOffset StatusChangeDate { get; set; }
        public string ModifiedUserFirstName { get; set; }
        public string ModifiedUserLastName { get; set; }
    }
}
