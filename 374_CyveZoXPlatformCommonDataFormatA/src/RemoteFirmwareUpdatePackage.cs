/*
 * Collects remote firmware update items and maps them onto the PackageBase layout. Each becomes a
 * PayloadAssignment holding its assignment values, container index and RfuType as a short
 * PayLoadType, and a PayloadData holding its PayLoadContent under the same index. DeSerializeData
 * validates through the base class and rebuilds the items from the assignments.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    public class RemoteFirmwareUpdatePackage : PackageBase, IRemoteFirmwarePackage
    {
        private List<RemoteFirmwareUpdatePackageData> _Data;
        /// <summary>
        /// Exposes the same list that PreparePackage reads, so it reflects both added and
        /// deserialized items.
        /// </summary>
        public List<RemoteFirmwareUpdatePackageData> PackageContents { get => _Data; }

        public RemoteFirmwareUpdatePackage() : this("Remote FirmwarData") { }

        public RemoteFirmwareUpdatePackage(string description) : base()
        {
            Metadata.PackageInformation.PackageType = PackageDataType.RemoteFirmwareUpdate;
            Metadata.PackageInformation.Description = description;
            _Data = new();
        }

        public void AddRemoteFirmwareData(RemoteFirmwareUpdatePackageData rftData)
        {
            if (rftData != null)
            {
                _Data.Add(rftData);
            }
        }

        protected override void PreparePackage()
        {
            if (_Data != null)
            {
                // Resets metadata, payloads and hashes so the rebuilt collections match the
                // current items one to one.
                ResetContent();
                int contentIndex = 0;
                foreach (var rftData in _Data)
                {
                    var assignment = new PayloadAssignment();
                    assignment.CopyFrom(rftData);
                    // For example, three items get ContainerIndex 0, 1 and 2 on both assignment
                    // and payload, since the counter advances only in the payload initializer.
                    assignment.ContainerIndex = contentIndex;
                    assignment.PayLoadType = (short)rftData.RfuType;

                    var payload = new PayloadData()
                    {
                        RawData = rftData.PayLoadContent,
                        ContainerIndex = contentIndex++
                    };

                    Metadata.PayloadAssignments.Add(assignment);
                    PayloadDataCollection.Add(payload);
                }

                if (Metadata.PackageInformation.CreationTime == DateTimeOffset.MinValue)
                {
                    Metadata.PackageInformation.CreationTime = DateTimeOffset.Now;
                }
            }
        }

        public override void DeSerializeData(string jsonPackageData)
        {
            base.DeSerializeData(jsonPackageData);
            // Deserialized items replace, rather than add to, any items already held.
            _Data?.Clear();
            if (_Data != null)
            {
                foreach (PayloadAssignment assignment in Metadata.PayloadAssignments)
                {
                    // Payload lookup uses the stored ContainerIndex, so JSON whose indices fall
                    // outside the payload list throws here.
                    PayloadData pData = PayloadDataCollection[assignment.ContainerIndex];
                    RemoteFirmwareUpdatePackageData data = new();
                    data.CopyFrom(assignment);
                    data.PayLoadContent = pData.RawData;
                    data.RfuType = (CloudCommonData.RemotePackageDataTypeRFU)assignment.PayLoadType;
                    _Data.Add(data);
                }
            }
        }
    }
}
