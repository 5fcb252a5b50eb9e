/*
 * Maps the XML record classes to the domain model and back. Patient conversion is two-way. Integer
 * IDs become the domain's string ids, and the GUID becomes a Guid?. Curve points and sessions map
 * only one way: curve points from the XML, sessions to the XML.
 */
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.Curves;

namespace DRANOZA.Patients.StandAlone.SQL;

internal static class ImportExportExtensions
{
    /// <summary>
    /// Converts an imported patient row; for example, ID 42 becomes PatientId "42".
    /// </summary>
    public static Patient ToPatient(this TPatient patient)
    {
        Guid.TryParse(patient.Guid, out Guid resultGuid);

        return new Patient
        {
            PatientId = patient.ID.ToString(),
            FirstName = patient.FirstName,
            LastName = patient.LastName,
            MiddleName = patient.MiddleName,
            PatientNumber = patient.PatientNumber,
            Gender = (CyveZo.XPlatform.FittingRules.Interfaces.GenderEnum)(short)patient.Gender,
            CreateDate = patient.CreateDate,
            BirthDate = patient.BirthDate,
            Address1 = patient.Address1,
            Address2 = patient.Address2,
            Address3 = patient.Address3,
            Province = patient.Province,
            PostalCode = patient.PostalCode,
            City = patient.City,
            PhoneHome = patient.PhoneHome,
            PhoneWork = patient.PhoneWork,
            PhoneCell = patient.PhoneCell,
            MedicalHistory = patient.MedicalHistory,
            InsuranceNumber = patient.InsuranceNumber,
            InsuranceCompany = patient.InsuranceCompany,
            Audiologist = patient.Audiologist,
            Guid = string.IsNullOrEmpty(patient.Guid) ? null : Guid.Parse(patient.Guid),
            Picture = patient.Picture,
            Email = patient.Email,
            NextVisitDate = patient.NextVisitDate,
            ExperienceLevel = patient.ExperienceLevel,
            ExperienceLevelName = patient.ExperienceLevelName,
            LastVisitDate = patient.LastVisitDate,
            Notes = patient.Notes
        };
    }

    /// <summary>
    /// Reverse of ToPatient; a round trip keeps the numeric ID, because PatientId is parsed back
    /// with int.Parse.
    /// </summary>
    public static TPatient ToTPatient(this Patient patient)
    {
        return new TPatient
        {
            ID = int.Parse(patient.PatientId),
            FirstName = patient.FirstName,
            LastName = patient.LastName,
            MiddleName = patient.MiddleName,
            PatientNumber = patient.PatientNumber,
            Gender = (int)patient.Gender,
            CreateDate = patient.CreateDate,
            BirthDate = patient.BirthDate,
            Address1 = patient.Address1,
            Address2 = patient.Address2,
            Address3 = patient.Address3,
            Province = patient.Province,
            PostalCode = patient.PostalCode,
            City = patient.City,
            PhoneHome = patient.PhoneHome,
            PhoneWork = patient.PhoneWork,
            PhoneCell = patient.PhoneCell,
            MedicalHistory = patient.MedicalHistory,
            InsuranceNumber = patient.InsuranceNumber,
            InsuranceCompany = patient.InsuranceCompany,
            Audiologist = patient.Audiologist,
            Guid = patient.Guid?.ToString(),
            Picture = patient.Picture,
            Email = patient.Email,
            NextVisitDate = patient.NextVisitDate,
            ExperienceLevel = patient.ExperienceLevel,
            ExperienceLevelName = patient.ExperienceLevelName,
            LastVisitDate = patient.LastVisitDate,
            Notes = patient.Notes
        };
    }

    /// <summary>
    /// Builds a domain point from one XML point; CurveID and ID are not carried over.
    /// </summary>
    public static AudiogramPoint ToCurvePoint(this TCurvePoint curvePoint)
    {
        return new AudiogramPoint
        {
            Intensity = curvePoint.HearingLevel,
            Frequency = curvePoint.Frequency,
            MaskingIntensity = curvePoint.Mask,
            IsNoResponse = curvePoint.NoResponse,
            IsMasked = curvePoint.MaskedPoint
        };
    }

    /// <summary>
    /// Only ids and dates are copied; NotesSubject and Notes stay unset on the result, and
    /// int.Parse throws on a non-numeric Id or PatientId.
    /// </summary>
    public static TSession ToTSession(this Session session)
    {
        return new TSession
        {
            ID = int.Parse(session.Id),
            AudiogramID = session.AudiogramId,
            PatientID = int.Parse(session.PatientId),
            CreateDate = session.CreateDate,
            LastModifiedDate = session.LastModifiedDate
        };
    }
}
