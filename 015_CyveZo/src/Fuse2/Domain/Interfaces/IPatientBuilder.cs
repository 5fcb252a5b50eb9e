using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using System;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    /// <summary>
    /// Builder pattern for use with Domain. Createing a single builder class to unify all the Property Sets into 
    /// a single call is not effective - with potential swap issues - this is solution instead - because of the
    /// strict rule that private stets may only be accessed by other members - at least as the compiler understands
    /// it. 
    /// </summary>
    public interface IPatientBuilder
    {
        /// <summary>
        /// Date of Birth of ths patient.
        /// </summary>
        IPatientBuilder SetBirthDate(DateTime? birthDate);
        /// <summary>
        /// Id of patient from the MES App DB.
        /// </summary>
        IPatientBuilder SetPatientId(long patientId);

        /// <summary>
        /// Id of patient from the MES App DB.
        /// </summary>
        IPatientBuilder SetPatientCloudId(string patientCloudId);

        /// <summary>
        /// Id of patient from the MES App DB.
        /// </summary>
        IPatientBuilder SetPatientNumber(string patientNumber);

        /// <summary>
        /// Globally unique ID for patient - assigned by the Host Application  - same domain.
        /// </summary>
        IPatientBuilder SetGuid(Guid guid);

        /// <summary>
        /// Who created this patient.
        /// </summary>
        IPatientBuilder SetCreatedBy(string createdBy);

        /// <summary>
        /// Patient's first name.
        /// </summary>
        IPatientBuilder SetFirstName(string firstName);

        /// <summary>
        /// Patient's last name.
        /// </summary>
        IPatientBuilder SetLastName(string lastName);

        /// <summary>
        /// Patient's middle name.
        /// </summary>
        IPatientBuilder SetMiddleName(string middleName);

        /// <summary>
        /// Patient's address line 1.
        /// </summary>
        IPatientBuilder SetAddress1(string address);

        /// <summary>
        /// Patient's address line 2.
        /// </summary>
        IPatientBuilder SetAddress2(string address);

        /// <summary>
        /// Patient's address line 3.
        /// </summary>
        IPatientBuilder SetAddress3(string address);

        /// <summary>
        /// Patient's city.
        /// </summary>
        IPatientBuilder SetCity(string city);

        /// <summary>
        /// Patient's province. Typically can be a state or currently something free text like NE if US.
        ///</summary>
        IPatientBuilder SetProvince(string province);

        /// <summary>
        /// Patient's postal code.
        /// </summary>
        IPatientBuilder SetPostalCode(string postalCode);

        /// <summary>
        /// Patient's gender.
        /// </summary>
        IPatientBuilder SetGender(short gender);

        /// <summary>
        /// Patient's phone number. Free text.
        /// </summary>
        IPatientBuilder SetPhoneNumber(string phoneNumber);

        /// <summary>
        /// Patient's email. Free text.
        /// </summary>
        IPatientBuilder SetEmail(string email);

        /// <summary>
        /// Any note about the patient - free text.
        /// </summary>
        IPatientBuilder SetNote(string note);

        /// <summary>
        /// Constructs a patient object when all properties have been set.
        /// </summary>
        IPatient Build();
    }
}
