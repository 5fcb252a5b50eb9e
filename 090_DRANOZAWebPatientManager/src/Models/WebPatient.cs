/*
 * Turns any IPatient into the stand-alone Patient type and adds a selection flag for the web view.
 * The constructor copies each listed field onto the base object once. Any base field not assigned
 * here keeps its default.
 */
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone;

namespace DRANOZA.Web.PatientManager.Models;

public class WebPatient : Patient
{
    /// <summary>
    /// This flag is not taken from the source patient, so every new wrapper starts unselected.
    /// </summary>
    public bool IsSelected { get; set; }

    /// <summary>
    /// The base parameterless constructor runs first, and each assignment then overwrites its
    /// default.
    /// </summary>
    public WebPatient(IPatient patient)
    {
        base.PatientId = patient.PatientId;
        base.FirstName = patient.FirstName;
        base.LastName = patient.LastName;
        base.MiddleName = patient.MiddleName;
        base.BirthDate = patient.BirthDate;
        base.PatientNumber = patient.PatientNumber;
        base.Gender = patient.Gender;
        base.CreateDate = patient.CreateDate;
        base.Address1 = patient.Address1;
        base.Address2 = patient.Address2;
        base.Address3 = patient.Address3;
        base.Province = patient.Province;
        base.PostalCode = patient.PostalCode;
        base.City = patient.City;
        base.PhoneHome = patient.PhoneHome;
        base.PhoneWork = patient.PhoneWork;
        base.PhoneCell = patient.PhoneCell;
        base.MedicalHistory = patient.MedicalHistory;
        base.InsuranceNumber = patient.InsuranceNumber;
        base.InsuranceCompany = patient.InsuranceCompany;
        base.Audiologist = patient.Audiologist;
        base.Guid = patient.Guid;
        base.Picture = patient.Picture;
        base.Email = patient.Email;
        base.NextVisitDate = patient.NextVisitDate;
        base.LastVisitDate = patient.LastVisitDate;
        base.ExperienceLevel = patient.ExperienceLevel;
        base.ExperienceLevelName = patient.ExperienceLevelName;
        base.Notes = patient.Notes;
    }
}
