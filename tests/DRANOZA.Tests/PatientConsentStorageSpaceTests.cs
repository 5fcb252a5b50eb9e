using System;
using DRANOZA.Fitting.DeviceStorage.Common;
using DRANOZA.Fitting.DeviceStorage.PatientConsentSpace;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// The consent area as it is written to and read back from an instrument: one block of bytes.
    /// </summary>
    public class PatientConsentStorageSpaceTests
    {
        [Fact]
        public void ConsentDataWrittenAsBytesReadsBackTheSame()
        {
            var hcp = Guid.NewGuid().ToString();
            var patient = Guid.NewGuid().ToString();
            var written = new PatientConsentStorageSpace();
            written.ResetToDefault();
            written.HcpIdType = HcpIdType.Guid;
            written.HcpId = hcp;
            written.StoreId = "0A1B2C3D4E5F6071";
            written.PatientGuid = patient;
            written.CountryCode = "DK";
            written.IsNoahPatient = true;
            written.PatientId = 42;

            var read = new PatientConsentStorageSpace();
            read.LoadPatientConsentData(written.GetConsentDataByteArray());

            Assert.Equal(96, written.GetConsentDataByteArray().Length);
            Assert.Equal((1, HcpIdType.Guid, hcp, "0A1B2C3D4E5F6071", patient, "DK", true, 42L),
                (read.Version, read.HcpIdType, read.HcpId, read.StoreId, read.PatientGuid, read.CountryCode, read.IsNoahPatient, read.PatientId));
        }

        [Fact]
        public void SsidHcpIdReadsAsHexAndTooLongCountryCodeIsRefused()
        {
            var space = new PatientConsentStorageSpace();
            space.HcpIdType = HcpIdType.Ssid;
            space.HcpId = "00112233AABBCCDD";

            Assert.Equal("00112233AABBCCDD", space.HcpId);
            Assert.Throws<ArgumentException>(() => space.CountryCode = "DNK");
        }
    }
}
