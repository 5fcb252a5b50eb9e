/*
 * Collects remote content items and maps them onto the PackageBase layout. Each item becomes a
 * PayloadAssignment carrying its assignment values, a container index and its content type stored
 * as a short PayLoadType. It also becomes a PayloadData holding its PayLoadContent under the same
 * index. After base deserialization validates the JSON, DeSerializeData rebuilds the item list
 * from the assignments, looking up each payload by its container index.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    public class RemoteContentPackage : PackageBase, IRemoteContentPackage
    {
        private List<RemoteContentPackageData> _Data;
        /// <summary>
        /// Returns the live list, so items added or removed through it are included by the next
        /// SerializeData.
        /// </summary>
        public List<RemoteContentPackageData> PackageContents { get => _Data; }

        public RemoteContentPackage() : this("Remote Content Data") { }

        public RemoteContentPackage(string description) : base()
        {
            Metadata.PackageInformation.PackageType = PackageDataType.RemoteContent;
            Metadata.PackageInformation.Description = description;
            _Data = new();
        }

        public void AddRemoteContentData(RemoteContentPackageData rcData)
        {
            if (rcData != null)
            {
                _Data.Add(rcData);
            }
        }

        protected override void PreparePackage()
        {
            if (_Data != null)
            {
                ResetContent();
                // The post-increment in the payload initializer gives an assignment and its
                // payload the same index: the first item gets 0 on both, then the counter becomes
                // 1.
                int contentIndex = 0;
                foreach (var rcData in _Data)
                {
                    var assignment = new PayloadAssignment();
                    ((AssignmentData)assignment).CopyFrom(rcData);
                    assignment.ContainerIndex = contentIndex;
                    assignment.PayLoadType = (short)rcData.RemoteContentType;

                    var payload = new PayloadData()
                    {
                        RawData = rcData.PayLoadContent,
                        ContainerIndex = contentIndex++
                    };

                    Metadata.PayloadAssignments.Add(assignment);
                    PayloadDataCollection.Add(payload);
                }

                // CreationTime is set only while it is still at its default. Repeated
                // serialization therefore keeps the first timestamp, and a caller-set
                // PackageCreationTime is not overwritten.
                if (Metadata.PackageInformation.CreationTime == DateTimeOffset.MinValue)
                {
                    Metadata.PackageInformation.CreationTime = DateTimeOffset.Now;
                }
            }
        }

        public override void DeSerializeData(string jsonPackageData)
        {
            base.DeSerializeData(jsonPackageData);
            _Data?.Clear();
            if (_Data != null)
            {
                foreach (PayloadAssignment assignment in Metadata.PayloadAssignments)
                { 
                    // Looks up the payload by ContainerIndex rather than by position; an index
                    // outside the collection throws ArgumentOutOfRangeException.
                    PayloadData pData = PayloadDataCollection[assignment.ContainerIndex];
                    RemoteContentPackageData data = new();
                    data.CopyFrom(assignment);
                    data.PayLoadContent = pData.RawData;
                    data.RemoteContentType = (CloudCommonData.RemotePackageDataTypeContent)assignment.PayLoadType;
                    _Data.Add(data);
                }
            }
        }
    }
}
