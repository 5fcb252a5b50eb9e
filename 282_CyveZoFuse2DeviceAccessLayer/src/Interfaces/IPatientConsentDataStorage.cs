/*
 * Defines storage for patient consent data that loads from and serializes to a byte array and
 * exposes the identifiers as read-write properties.
 */
using CyveZo.Fuse2.DeviceAccessLayer.Common;

namespace CyveZo.Fuse2.DeviceAccessLayer.Interfaces
{
    public interface IPatientConsentDataStorage
    {
        void ResetToDefault();
        byte[] GetConsentDataByteArray();
        void LoadPatientConsentData(byte[] data);

        /// <summary>
        /// The version and byte counts are read-only.
        /// </summary>
        byte Version { get; }
        int BytesAvailable { get; }
        int BytesUsed { get; }
        HcpIdType HcpIdType { get; set; }
        string HcpId { get; set; }
        string StoreId { get; set; }
        string PatientGuid { get; set; }
        string CountryCode { get; set; }
        bool IsNoahPatient { get; set; }
        string JALLERIXPatientId { get; set; }
    }
}
