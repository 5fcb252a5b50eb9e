using DRANOZA.DataPlatform.Anonymizer.Models;
using Xunit;

namespace DRANOZA.Tests
{
    /// <summary>
    /// Anonymized patient ids: salted hashes, the same for any case of one id, distinct per kind.
    /// </summary>
    public class AnonymizerTests
    {
        [Fact]
        public void PatientIdsAreSaltedHashesIgnoringCase()
        {
            var upper = new PatientAnonymized { IxdetorPatientId = "Patient-7A", JallerixPatientId = "Patient-7A", ExtendedInfo = new PatientExtendedInfoAnonymized { LeftHIID = "HI-1" } };
            var lower = new PatientAnonymized { IxdetorPatientId = "patient-7a", JallerixPatientId = "patient-7a" };

            Assert.Equal(64, upper.IxdetorPatientId.Length);
            Assert.Equal(lower.IxdetorPatientId, upper.IxdetorPatientId);
            Assert.NotEqual(upper.IxdetorPatientId, upper.JallerixPatientId);
            Assert.Null(upper.ExtendedInfo.RightHIID);
            Assert.NotEqual("hi-1", upper.ExtendedInfo.LeftHIID);
        }
    }
}
