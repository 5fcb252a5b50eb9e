using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    /// <summary>
    /// Sessions of a stand-alone patient, each with its fitting storages.
    /// </summary>
    public interface ISessionRepository
    {
        Task<long> CreateSession(Session session, DateTime creationDate);
        Task<Session> GetLatestSession(long patientId);
        Task<Session> GetLatestValidSession(long patientId);
        Task<Session> GetSession(long sessionId);
        Task<IEnumerable<Session>> GetSessions(long patientId);
        Task<Session> LoadPatientSession(long patientId, DateTime date);
        Task<bool> UpdateSession(Session session, DateTime modificationDate);
    }
}
