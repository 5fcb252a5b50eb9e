using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// The program that holds the patient and the fitting sessions (an office system or an XML file):
    /// it is opened with InitializeHost and closed with TerminateHost.
    /// </summary>
    public interface IHost
    {
        event EventHandler HostClosing;
        event EventHandler AudiogramChanged;
        event EventHandler HostItemRemoved;

        string SessionNotesContent { get; }
        string SessionNotesSubject { get; }

        Task<bool> InitializeHost();
        Task TerminateHost();
        Task<bool> HasValidFittingSession();
        Task<bool> SelectTransparently(long patientId, long sessionId, Guid? guid, DateTimeOffset? dateTimeOffset);
        Task<IList<IAudiogram>> LoadAudiograms(IPatient patient = null);
        Task<IFittingDataFactory> LoadFittingDataFactory();
        Task<IFittingDataFactory> LoadFittingDataFactory(DateTimeOffset sessionDate);
        Task<IPatient> LoadPatient();
        Task<bool> Save(IPatient patient = null, IFittingDataFactory dataFactory = null,
            IAudiogram leftAudiogram = null, IAudiogram rightAudiogram = null,
            string leftProductName = null, string rightProductName = null,
            HostSaveType leftHostSaveType = HostSaveType.InOffice, HostSaveType rightHostSaveType = HostSaveType.InOffice,
            string noteSubject = null, string notes = null, string patientNotes = null,
            DateTimeOffset modificationDate = default(DateTimeOffset), string clinicianReportFile = null);
        Task<long> GetCurrentPatientId();
        void UseLatestSession();
        Task SetPatientExtendedInfo(IPatientExtendedInfo extendedInfo);
        Task<List<Audiograms>> LoadHostAudiograms(IPatient patient);
    }
}
