/*
 * Defines the patient-side contracts: a patient record, connection settings, a per-ear session and
 * a service that loads them. The service exposes the current patient, asynchronous loaders for the
 * patient and the session, and a SessionReady event, with IsSessionReady for polling. A loaded
 * session is indexed by EarSide to reach each side's ISessionInfo, and it can also list all of
 * them.
 */
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRANOZA.Patients.Interfaces
{
    public interface IPatient
    {
        string PatientId { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
        string PatientNumber { get; set; }
        GenderEnum Gender { get; set; }
        DateTime CreateDate { get; set; }
        /// <summary>
        /// BirthDate and NextVisitDate may be null, whereas CreateDate and LastVisitDate are
        /// non-nullable and always carry a value.
        /// </summary>
        DateTime? BirthDate { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string Province { get; set; }
        string PostalCode { get; set; }
        string City { get; set; }
        string PhoneHome { get; set; }
        string PhoneWork { get; set; }
        string PhoneCell { get; set; }
        string MedicalHistory { get; set; }
        string InsuranceNumber { get; set; }
        string InsuranceCompany { get; set; }
        string Audiologist { get; set; }
        Guid? Guid { get; set; }
        byte[] Picture { get; set; }
        string Email { get; set; }
        DateTime? NextVisitDate { get; set; }
        DateTime LastVisitDate { get; set; }
        ExperienceLevels ExperienceLevel { get; set; }
        string ExperienceLevelName { get; set; }
        string Notes { get; set; }
    }

    /// <summary>
    /// Disposable, so whoever holds a configuration is responsible for its cleanup.
    /// </summary>
    public interface IPatientDataConfiguration : IDisposable
    {
        string ConnectionString { get; set; }
        CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Models.SQLiteEncryptionOptions SQLiteEncryptionOptions { get; set; }
    }

    public interface IPatientSession
    {
        ISessionInfo this[EarSide side] { get; }
        bool HasLegacyFittingData { get; }
        bool HasCloudFitting { get; }
        bool HasFittingData { get; }
        string CommunicationDeviceId { get; set; }
        IEnumerable<ISessionInfo> ToList();
    }

    public interface IPatientSessionService
    {
        /// <summary>
        /// Passes no data, so handlers must query the service for what became ready.
        /// </summary>
        event Action SessionReady;
        bool IsSessionReady { get; }
        IPatient GetCurrentPatient();
        Task<IPatient> LoadPatient();
        Task<IPatientSession> LoadPatientSession();
    }
}
