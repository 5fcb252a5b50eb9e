using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    /// <summary>
    /// Patients of the stand-alone database.
    /// </summary>
    public interface IPatientRepository
    {
        Task<long> CreatePatient(Patient patient, DateTime creationDate);
        Task<Patient> GetPatient(long patientId);
        Task<IEnumerable<SimplePatient>> GetPatients();
        Task<bool> UpdatePatient(Patient patient);
    }
}
