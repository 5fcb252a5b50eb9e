/*
 * Collects remote fine-tuning items and maps them onto the PackageBase layout. Each item yields a
 * PayloadAssignment with its assignment values, a container index and its RftType stored as a
 * short PayLoadType. It also yields a PayloadData holding its PayLoadContent together with its
 * initial and final authentication packages. DeSerializeData lets the base validate the JSON and
 * then rebuilds the items, restoring the authentication packages from the matching PayloadData.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    public class RemoteFineTuningPackage : PackageBase, IRemoteFineTuningPackage
    {
        private List<RemoteFineTuningPackageData> _Data;
        public List<RemoteFineTuningPackageData> PackageContents { get => _Data; }

        public RemoteFineTuningPackage() : this("Remote Fine Tuning Data") { }

        public RemoteFineTuningPackage(string description) : base()
        {
            Metadata.PackageInformation.PackageType = PackageDataType.RemoteFineTuning;
            Metadata.PackageInformation.Description = description;
            _Data = new();
        }

        /// <summary>
        /// Null items are ignored silently; duplicates are kept, and each becomes its own
        /// assignment and payload.
        /// </summary>
        public void AddRemoteFineTuningData(RemoteFineTuningPackageData rftData)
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
                // Clearing first makes PreparePackage rebuild from the current item list on every
                // SerializeData call instead of appending to earlier output.
                ResetContent();
                int contentIndex = 0;
                foreach (var rftData in _Data)
                {
                    var assignment = new PayloadAssignment();
                    assignment.CopyFrom(rftData);
                    assignment.ContainerIndex = contentIndex;
                    // The enum is narrowed to short for storage and cast back to
                    // RemotePackageDataTypeRFT on deserialization.
                    assignment.PayLoadType = (short)rftData.RftType;

                    // The authentication packages travel in PayloadData rather than in the
                    // assignment, so they are written and read alongside RawData.
                    var payload = new PayloadData()
                    {
                        RFTInitialAuthenticationPackage = rftData.RFTInitialAuthenticationPackage,
                        RFTFinalAuthenticationPackage = rftData.RFTFinalAuthenticationPackage,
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
            // Base deserialization throws on a bad type, mismatched counts or a hash mismatch
            // before the item list is touched, so a failure leaves the previous items in place.
            base.DeSerializeData(jsonPackageData);
            _Data?.Clear();
            if (_Data != null)
            {
                foreach (PayloadAssignment assignment in Metadata.PayloadAssignments)
                {
                    PayloadData pData = PayloadDataCollection[assignment.ContainerIndex];
                    RemoteFineTuningPackageData data = new();
                    data.CopyFrom(assignment);
                    data.PayLoadContent = pData.RawData;
                    data.RFTInitialAuthenticationPackage = pData.RFTInitialAuthenticationPackage;
                    data.RFTFinalAuthenticationPackage = pData.RFTFinalAuthenticationPackage;
                    data.RftType = (CloudCommonData.RemotePackageDataTypeRFT)assignment.PayLoadType;
                    _Data.Add(data);
                }
            }
        }
    }
}
