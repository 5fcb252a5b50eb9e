/*
 * Declares the asynchronous patient store: paged, searched and counted patient lookups, session
 * and audiogram loading, adding, updating and deleting records, and bulk import and export through
 * streams, along with the sort orders used for paging.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.Interfaces.Data;

using CyveZo.XPlatform.Curves;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DRANOZA.Patients.StandAlone
{
    /// <summary>
    /// Extends IDisposable, so whoever creates an implementation is responsible for disposing it.
    /// </summary>
    public interface IPatientManager : IDisposable
    {
        /// <summary>
        /// With the defaults, the call asks for patients from index 0 with a count of int.MaxValue,
        /// ordered by LastVisitDescending.
        /// </summary>
        Task<IEnumerable<IPatient>> GetPatients(int startIndex = 0, int count = int.MaxValue, PatientsSortOrder sortOrder = PatientsSortOrder.LastVisitDescending);
        Task<IEnumerable<IPatient>> GetPatients(string searchTerm);
        Task<IPatient> GetPatient(string patientId);
        Task<long> CountPatients();


        /// <summary>
        /// By default this includes fitting info and removes duplicates, whereas GetLatestSession
        /// defaults to leaving fitting info out.
        /// </summary>
        Task<IEnumerable<Session>> LoadSessions(string patientId, bool includeFittingInfo = true, bool isRemoveDuplicates = true);
        Task<Audiograms> LoadAudiograms(string patientId, string sessionId);
        Task<Audiograms> LoadLatestAudiograms(string patientId);

        Task<string> AddNewPatient(IPatient patient);
        Task UpdatePatient(IPatient patient);
        Task CreateAudiograms(IEnumerable<Audiogram> audiograms, string patientId);
        Task<Session> GetLatestSession(string patientId, bool includeFittingInfo = false);

        Task DeletePatient(string patientId);
        Task DeleteAudiograms(IEnumerable<string> audiogramIds);
        Task DeleteSession(string sessionId);
        Task<int> ImportPatients(Stream fileStream);
        Task<Stream> ExportPatients(IEnumerable<string> patientIds);

        Task DeleteFittingItems(IEnumerable<FittingItem> fittingItems);
    }

    /// <summary>
    /// All values are explicit; Unsorted is 0, which is also the enum's default value.
    /// </summary>
    public enum PatientsSortOrder
    {
        Unsorted = 0,
        LastNameAscending = 1,
        LastNameDescending = 2,
        FirstNameAscending = 3,
        FirstNameDescending = 4,
        LastVisitAscending = 5,
        LastVisitDescending = 6
    }
}
