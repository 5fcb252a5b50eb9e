/*
 * Holds the fields of a 102-byte fitting-block authentication package. The private enum gives each
 * field's start offset, and the distance to the next offset is its width. For example, HIID spans
 * bytes 12 to 32 (20 bytes), the Bluetooth address 32 to 38 (6 bytes), and each hash 32 bytes.
 */
using System;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    internal class RFTFittingBlockAuthenticationPackageDataModel
    {
        private enum RFTFittingBlockAuthenticationPackageDataModelOffset : int
        {
            PackageTypeOffset = 0,
            HSMTimeStampOffset = 2,
            RFTIDOffset = 8,
            HIIDOffset = 12,
            BlueToothAddressOffset = 32,
            MetadataHashOffset = 38,
            EncryptedFittingBlockHashOffset = 70,
            Size = 102
        }

        public RemoteFineTuningAuthPackageType Type { get; set; }
        public string HSMTimeStamp { get; set; }
        public int RFTID { get; set; }
        public string HIID { get; set; }
        public string BlueToothAddress { get; set; }
        public Int16 Filler { get; set; }
        public string MetadataHash { get; set; }
        public string EncryptedFittingBlockHash { get; set; }
    }
}
