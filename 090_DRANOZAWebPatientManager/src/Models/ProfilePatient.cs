/*
 * Wraps an IPatient for form editing. Every property forwards to the wrapped patient and carries
 * data-annotation rules whose error messages come from FittingLanguage resources. Nothing is
 * copied, so edits land on Patient directly, and Patient must be set before any property other
 * than PatientId is read or written. Some accessors normalize values on the way through: an empty
 * home phone or email becomes null, and a next-visit date in the past reads as null.
 */
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;
using DRANOZA.Web.Localization.Resources;
using System.ComponentModel.DataAnnotations;
using DataType = System.ComponentModel.DataAnnotations.DataType;

namespace DRANOZA.Web.PatientManager.Models;

public class ProfilePatient
{
    /// <summary>
    /// This flag is only stored here; nothing in this class sets it when a property changes.
    /// </summary>
    public bool IsDirty { get; set; }
    /// <summary>
    /// Uses ?. so it yields null rather than throwing when no patient is wrapped.
    /// </summary>
    public string PatientId => Patient?.PatientId;
    public IPatient Patient { get; set; }

    /// <summary>
    /// Passing null still leaves PatientId readable, but every other property then throws a
    /// NullReferenceException.
    /// </summary>
    public ProfilePatient(IPatient patient)
    {
        Patient = patient;
    }

    /// <summary>
    /// Required, with a 100-character limit; all three name fields share the same length message
    /// key.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(FittingLanguage._9743), ErrorMessageResourceType = typeof(FittingLanguage))]
    [StringLength(100, ErrorMessageResourceName = nameof(FittingLanguage._11178), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string FirstName { get => Patient.FirstName; set => Patient.FirstName = value; }

    [Required(ErrorMessageResourceName = nameof(FittingLanguage._9744), ErrorMessageResourceType = typeof(FittingLanguage))]
    [StringLength(100, ErrorMessageResourceName = nameof(FittingLanguage._11178), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string LastName { get => Patient.LastName; set => Patient.LastName = value; }

    [StringLength(100, ErrorMessageResourceName = nameof(FittingLanguage._11178), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string MiddleName { get => Patient.MiddleName; set => Patient.MiddleName = value; }

    public string PatientNumber { get => Patient.PatientNumber; set => Patient.PatientNumber = value; }

    public GenderEnum Gender { get => Patient.Gender; set => Patient.Gender = value; }

    public DateTime CreateDate { get => Patient.CreateDate; set => Patient.CreateDate = value; }

    /// <summary>
    /// Accepts dates from the given minimum up to today as of the attribute's construction, so a
    /// future birth date fails validation.
    /// </summary>
    [DataType(DataType.DateTime, ErrorMessageResourceName = nameof(FittingLanguage._11185), ErrorMessageResourceType = typeof(FittingLanguage))]
    [DateRange("1/1/1900", ErrorMessageResourceName = nameof(FittingLanguage._11185), ErrorMessageResourceType = typeof(FittingLanguage))]
    public DateTime? BirthDate { get => Patient.BirthDate; set => Patient.BirthDate = value; }

    /// <summary>
    /// The address fields pass through with no validation.
    /// </summary>
    public string Address1 { get => Patient.Address1; set => Patient.Address1 = value; }
    public string Address2 { get => Patient.Address2; set => Patient.Address2 = value; }
    public string Address3 { get => Patient.Address3; set => Patient.Address3 = value; }
    public string Province { get => Patient.Province; set => Patient.Province = value; }
    public string PostalCode { get => Patient.PostalCode; set => Patient.PostalCode = value; }
    public string City { get => Patient.City; set => Patient.City = value; }

    /// <summary>
    /// The setter stores null for an empty string, unlike PhoneWork and PhoneCell, which pass the
    /// value through.
    /// </summary>
    [Phone(ErrorMessageResourceName = nameof(FittingLanguage._11180), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string PhoneHome { get => Patient.PhoneHome; set => Patient.PhoneHome = string.IsNullOrEmpty(value) ? null : value; }

    [Phone(ErrorMessageResourceName = nameof(FittingLanguage._11180), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string PhoneWork { get => Patient.PhoneWork; set => Patient.PhoneWork = value; }

    [Phone(ErrorMessageResourceName = nameof(FittingLanguage._11180), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string PhoneCell { get => Patient.PhoneCell; set => Patient.PhoneCell = value; }

    public string MedicalHistory { get => Patient.MedicalHistory; set => Patient.MedicalHistory = value; }
    public string InsuranceNumber { get => Patient.InsuranceNumber; set => Patient.InsuranceNumber = value; }
    public string InsuranceCompany { get => Patient.InsuranceCompany; set => Patient.InsuranceCompany = value; }
    public string Audiologist { get => Patient.Audiologist; set => Patient.Audiologist = value; }
    public Guid? Guid { get => Patient.Guid; set => Patient.Guid = value; }
    public byte[] Picture { get => Patient.Picture; set => Patient.Picture = value; }

    /// <summary>
    /// As with PhoneHome, an empty string is stored as null.
    /// </summary>
    [EmailAddress(ErrorMessageResourceName = nameof(FittingLanguage._11181), ErrorMessageResourceType = typeof(FittingLanguage))]
    public string Email { get => Patient.Email; set => Patient.Email = string.IsNullOrEmpty(value) ? null : value; }

    /// <summary>
    /// Validation allows dates from today up to DateTime.MaxValue. The getter returns null for any
    /// stored date before today, so an overdue visit shows as empty while the wrapped patient still
    /// keeps the date.
    /// </summary>
    [DataType(DataType.DateTime, ErrorMessageResourceName = nameof(FittingLanguage._11185), ErrorMessageResourceType = typeof(FittingLanguage))]
    [DateRange(ErrorMessageResourceName = nameof(FittingLanguage._11185), ErrorMessageResourceType = typeof(FittingLanguage))]
    public DateTime? NextVisitDate { get => Patient.NextVisitDate < DateTime.Today ? null : Patient.NextVisitDate; set => Patient.NextVisitDate = value; }

    /// <summary>
    /// The level and its name are stored separately; nothing here keeps them in step.
    /// </summary>
    public ExperienceLevels ExperienceLevel { get => Patient.ExperienceLevel; set => Patient.ExperienceLevel = value; }

    public string ExperienceLevelName { get => Patient.ExperienceLevelName; set => Patient.ExperienceLevelName = value; }

    public DateTime LastVisitDate { get => Patient.LastVisitDate; set => Patient.LastVisitDate = value; }
    public string Notes { get => Patient.Notes; set => Patient.Notes = value; }
}
