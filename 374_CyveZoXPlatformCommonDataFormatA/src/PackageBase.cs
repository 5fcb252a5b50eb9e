/*
 * Turns a package made of metadata assignments, matching payload entries and validation hashes
 * into one JSON string and back. SerializeData asks the derived class to rebuild Metadata and
 * PayloadDataCollection through PreparePackage and requires them to be non-empty. It then computes
 * one metadata hash and one payload hash per assignment and serializes all three parts together as
 * PackageData. DeSerializeData replaces the three parts from JSON, checks the package type and
 * that assignment and payload counts match, then recomputes each hash and throws on the first
 * mismatch. Derived classes fill the three protected parts before hashing and read them after
 * validation.
 */
using CyveZo.XPlatform.CommonDataFormatAPI.Interfaces;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Helpers;
using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI
{
    public abstract class PackageBase : IPackage
    {
        protected Metadata Metadata { get; set; }

        protected ValidationData ValidationData { get; set; }

        /// <summary>
        /// Payload entries are paired with Metadata.PayloadAssignments by list position for
        /// hashing, so the two lists must stay the same length.
        /// </summary>
        protected List<PayloadData> PayloadDataCollection { get; set; }

        public PackageBase()
        {
            Metadata = new Metadata();
            ValidationData = new ValidationData();
            PayloadDataCollection = new List<PayloadData>();
        }

        /// <summary>
        /// Empties all three parts in place, keeping the same object instances. Derived
        /// PreparePackage calls it before rebuilding, so repeated serialization does not duplicate
        /// entries.
        /// </summary>
        protected void ResetContent()
        {
            Metadata.ClearAssignments();
            ValidationData.ResetData();
            PayloadDataCollection.Clear();
        }

        /// <summary>
        /// Throws until assignments exist, for example after PreparePackage has run through
        /// SerializeData or after a successful DeSerializeData.
        /// </summary>
        protected string GetMetaDataContent()
        {
            if (Metadata.PayloadAssignments.Count == 0)
            {
                throw new Exception("Pacakge Data is Empty. Please call Prepare Package Method");
            }
            return Serializer.Serialize(Metadata);
        }

        protected string GetPayloadContent()
        {
            if (Metadata.PayloadAssignments.Count == 0)
            {
                throw new Exception("Pacakge Data is Empty. Please call Prepare Package Method");
            }
            return Serializer.Serialize(PayloadDataCollection);
        }

        public List<string> MetaDataHashes => ValidationData.MetadataHashes;

        public List<string> PayloadDataHashes => ValidationData.PayloadHashes;

        public string PackageDescription
        {
            get => Metadata.PackageInformation.Description;
            set => Metadata.PackageInformation.Description = value;
        }

        public DateTimeOffset PackageCreationTime
        {
            get => Metadata.PackageInformation.CreationTime;
            set => Metadata.PackageInformation.CreationTime = value;
        }

        /// <summary>
        /// Derived classes rebuild Metadata.PayloadAssignments and PayloadDataCollection here, with
        /// one entry in each per item. SerializeData calls it first on every run.
        /// </summary>
        protected abstract void PreparePackage();

        public virtual void DeSerializeData(string jsonPackageData)
        {
            var serialized = Serializer.Deserialize<PackageData>(jsonPackageData);
            // If the JSON yields null, the previous parts are kept and the checks below run on
            // them.
            if (serialized != null)
            {
                Metadata = serialized.Metadata;
                PayloadDataCollection = serialized.PayloadDataCollection;
                ValidationData = serialized.ValidationData;
            }

            if (Metadata.PackageInformation.PackageType == PackageDataType.Undefined)
            {
                throw new Exception("Invalid Package type found in the deserialized content");
            }

            if (Metadata.PayloadAssignments.Count != PayloadDataCollection.Count)
            {
                throw new Exception("Invalid number of Assignments and Payload data in the deserialized content");
            }

            // The count check above lets ValidateHashes index PayloadDataCollection in step with
            // the assignments.
            ValidateHashes();
        }

        public string SerializeData()
        {
            PreparePackage();

            // An empty item list leaves both collections empty, so serializing a package with no
            // items throws here.
            if (Metadata.PayloadAssignments.Count == 0 || PayloadDataCollection.Count == 0)
            {
                throw new Exception("Pacakge Data is Empty. Please call Prepare Package Method");
            }

            PrepareHashes();
            var compositeData = new PackageData()
            {
                Metadata = Metadata,
                PayloadDataCollection = PayloadDataCollection,
                ValidationData = ValidationData
            };

            return Serializer.Serialize(compositeData);
        }

        /// <summary>
        /// Rebuilds both hash lists from scratch. For example, an assignment with
        /// HearingInstrumentID "A1" and BleAddress "B2" and payload RawData "xyz" yields a metadata
        /// hash of "A1B2" and a payload hash of "A1B2xyz". The i-th assignment is paired with the
        /// i-th payload by position, not by ContainerIndex.
        /// </summary>
        private void PrepareHashes()
        {
            ValidationData.ResetData();
            ValidationData.MetadataHashes = new List<string>();
            ValidationData.PayloadHashes = new List<string>();

            if (Metadata.PayloadAssignments.Count != PayloadDataCollection.Count)
            {
                throw new Exception("Invalid Metadata Count and Payload Count in the  deserialized content");
            }

            var payloadIndex = 0;
            foreach (var assingment in Metadata.PayloadAssignments)
            {
                var rawContent = (assingment.HearingInstrumentID + assingment.BleAddress);
                ValidationData.MetadataHashes.Add(HashingHelper.GetHashValue(rawContent));

                rawContent += PayloadDataCollection[payloadIndex].RawData;
                ValidationData.PayloadHashes.Add(HashingHelper.GetHashValue(rawContent));

                payloadIndex++;
            }
        }

        /// <summary>
        /// Mirrors PrepareHashes: it recomputes both hashes per assignment from the deserialized
        /// values and compares them as strings. Any edit to an instrument ID, address or raw
        /// payload therefore throws. Hash list lengths are checked first, so indexing cannot run
        /// past them.
        /// </summary>
        private void ValidateHashes()
        {
            if (Metadata.PayloadAssignments.Count != ValidationData.MetadataHashes.Count)
            {
                throw new Exception("Invalid Metadata Hash in the  deserialized content");
            }

            if (Metadata.PayloadAssignments.Count != ValidationData.PayloadHashes.Count)
            {
                throw new Exception("Invalid Payload Hash in the  deserialized content");
            }

            var payloadIndex = 0;
            foreach (var assignment in Metadata.PayloadAssignments)
            {
                var rawContent = (assignment.HearingInstrumentID + assignment.BleAddress);
                var hashValue = HashingHelper.GetHashValue(rawContent);

                if (hashValue != ValidationData.MetadataHashes[payloadIndex])
                {
                    throw new Exception("Invalid Metadata Hash in the  deserialized content");
                }

                rawContent += PayloadDataCollection[payloadIndex].RawData;
                var hashValueWithPayload = HashingHelper.GetHashValue(rawContent);
                if (hashValueWithPayload != ValidationData.PayloadHashes[payloadIndex])
                {
                    throw new Exception("Invalid Payload Hash in the  deserialized content");
                }
                payloadIndex++;
            }
        }
    }
}
