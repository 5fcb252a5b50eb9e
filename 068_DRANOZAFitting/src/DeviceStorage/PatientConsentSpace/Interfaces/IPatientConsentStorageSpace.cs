using DRANOZA.Fitting.DeviceStorage.Common;

namespace DRANOZA.Fitting.DeviceStorage.PatientConsentSpace.Interfaces
{
    /// <summary>
    /// The patient consent area of a hearing instrument's storage.
    /// </summary>
    public interface IPatientConsentStorageSpace
    {
        HcpIdType HcpIdType { get; set; }

        string HcpId { get; set; }

        string StoreId { get; set; }

        string PatientGuid { get; set; }

        string CountryCode { get; set; }

        bool IsNoahPatient { get; set; }

        long PatientId { get; set; }

        void ResetToDefault();

        byte[] GetConsentDataByteArray();

        void LoadPatientConsentData(byte[] data);
    }
}
