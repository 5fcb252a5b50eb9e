using System;

namespace CyveZo.XPlatform.CloudCommonData.ModelData
{
    /// <summary>
    /// SNR record with no featureID and featureValue, This data would be serialized to save to FPL
    /// </summary>
    public class SNRRecordModel
    {
        /// <summary>
        /// Written to FPL as serialized data, so renaming these properties changes the stored
        /// format.
        /// </summary>
        public Guid RecordID { get; set; }
        public DateTimeOffset ServiceDate { get; set; }
        public SNRRecordStatus Status { get; set; }
        public string PackageData { get; set; }
    }
}
