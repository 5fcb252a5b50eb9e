/*
 * Collects remote service request items and maps each onto a PayloadAssignment and a PayloadData
 * that share a container index, with the item's RsrType stored as a short PayLoadType.
 * DeSerializeData rebuilds the items from validated JSON. Three query methods report whether any
 * current item has the questionnaire, settings or message request type, so they reflect whatever
 * the item list holds after adding or deserializing.
 */
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    public class RemoteServicePackage : PackageBase, IRemoteServicePackage
    {
        private List<RemoteServiceRequestPackageData> _Data;
        public List<RemoteServiceRequestPackageData> PackageContents { get => _Data; }

        public RemoteServicePackage() : this("Remote Service Request Data") { }

        public RemoteServicePackage(string description) : base()
        {
            Metadata.PackageInformation.PackageType = PackageDataType.RemoteServiceRequest;
            Metadata.PackageInformation.Description = description;
            _Data = new();
        }

        /// <summary>
        /// Null requests are skipped; any number of requests of the same type may be added.
        /// </summary>
        public void AddRemoteServiceRequest(RemoteServiceRequestPackageData rsrData)
        {
            if (rsrData != null)
            {
                _Data.Add(rsrData);
            }
        }

        protected override void PreparePackage()
        {
            if (_Data != null)
            {
                ResetContent();
                int contentIndex = 0;
                foreach (var rsrData in _Data)
                {
                    var assignment = new PayloadAssignment();
                    ((AssignmentData)assignment).CopyFrom(rsrData);
                    assignment.ContainerIndex = contentIndex;
                    // Narrowed to short here and cast back to RemotePackageDataTypeRSR in
                    // DeSerializeData, which is how HasQuestionnaireData and the other checks see
                    // the type after a round trip.
                    assignment.PayLoadType = (short)rsrData.RsrType;

                    var payload = new PayloadData()
                    {
                        RawData = rsrData.PayLoadContent,
                        ContainerIndex = contentIndex++
                    };

                    Metadata.PayloadAssignments.Add(assignment);
                    PayloadDataCollection.Add(payload);
                }

                // Only a default CreationTime is replaced with the current local time and offset,
                // so an explicit PackageCreationTime survives.
                if (Metadata.PackageInformation.CreationTime == DateTimeOffset.MinValue)
                {
                    Metadata.PackageInformation.CreationTime = DateTimeOffset.Now;
                }
            }
        }

        public override void DeSerializeData(string jsonPackageData)
        {
            base.DeSerializeData(jsonPackageData);
            // Runs only after the base call returns, so failed validation keeps the earlier items.
            _Data?.Clear();
            if (_Data != null)
            {
                foreach (PayloadAssignment assignment in Metadata.PayloadAssignments)
                {
                    PayloadData pData = PayloadDataCollection[assignment.ContainerIndex];
                    RemoteServiceRequestPackageData data = new();
                    data.CopyFrom(assignment);
                    data.PayLoadContent = pData.RawData;
                    data.RsrType = (RemotePackageDataTypeRSR)assignment.PayLoadType;
                    _Data.Add(data);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one item has the RSRQuestionaire type; an empty list gives
        /// false.
        /// </summary>
        public bool HasQuestionnaireData()
        {
            if(_Data != null && _Data.Count > 0)
            {
                return _Data.Any(r => r.RsrType == RemotePackageDataTypeRSR.RSRQuestionaire);
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one item has the RSRSettings type; an empty list gives false.
        /// </summary>
        public bool HasHiSettingsData()
        {
            if (_Data != null && _Data.Count > 0)
            {
                return _Data.Any(r => r.RsrType == RemotePackageDataTypeRSR.RSRSettings);
            }
            return false;
        }

        /// <summary>
        /// Returns true when at least one item has the RSRMessage type; an empty list gives false.
        /// </summary>
        public bool HasMessageData()
        {
            if (_Data != null && _Data.Count > 0)
            {
                return _Data.Any(r => r.RsrType == RemotePackageDataTypeRSR.RSRMessage);
            }
            return false;
        }
    }
}
