/*
 * Fills one Patient2 step by step through chained calls. The constructor creates the patient, each
 * Set method writes one property on it and returns the same builder, and Build hands out that
 * object. Build returns the same instance each time rather than a copy, so Set calls made after
 * Build still change a patient already returned. No method validates its input. Properties without
 * a setter here, such as the ear measurements, consent status and remote-service settings, keep
 * their defaults unless set on the built patient.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using System;


namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// see in  Builder pattern
    /// </summary>
    public class PatientBuilder : IPatientBuilder
    {
        /// <summary>
        /// Created once per builder and shared by every setter and by Build, typed as the interface
        /// so only IPatient members are written.
        /// </summary>
        private IPatient _Patient;
        public PatientBuilder()
        {
            this._Patient = new Patient2();
        }
        /// <summary>
        /// Fields never set keep their defaults, such as null strings, 0 for numbers and
        /// Guid.Empty.
        /// </summary>
        public IPatient Build()
        {
            return this._Patient;
        }
        public IPatientBuilder SetAddress1 (string address)
        {
            this._Patient.Address1 = address;
            return this;
        }
        public IPatientBuilder SetAddress2(string address)
        {
            this._Patient.Address2 = address;
            return this;
        }
        public IPatientBuilder SetAddress3(string address)
        {
            this._Patient.Address3 = address;
            return this;
        }
        /// <summary>
        /// Passing null leaves the patient without a birth date, which both age calculations on
        /// Patient2 treat as absent.
        /// </summary>
        public IPatientBuilder SetBirthDate(DateTime? birthDate)
        {
            this._Patient.BirthDate = birthDate;
            return this;
        }
        public IPatientBuilder SetCity(string city)
        {
            this._Patient.City = city;
            return this;
        }
        public IPatientBuilder SetCreatedBy(string createdBy)
        {
            this._Patient.CreatedBy = createdBy;
            return this;
        }
        public IPatientBuilder SetEmail(string email)
        {
            this._Patient.Email = email;
            return this;
        }
        public IPatientBuilder SetFirstName(string firstName)
        {
            this._Patient.FirstName = firstName;
            return this;
        }
        /// <summary>
        /// Stored as given, with no check on which short values are allowed.
        /// </summary>
        public IPatientBuilder SetGender(short gender)
        {
            this._Patient.Gender = gender;
            return this;
        }
        public IPatientBuilder SetGuid(Guid guid)
        {
            this._Patient.Guid = guid;
            return this;
        }
        public IPatientBuilder SetLastName(string lastName)
        {
            this._Patient.LastName = lastName;
            return this;
        }
        public IPatientBuilder SetMiddleName(string middleName)
        {
            this._Patient.MiddleName = middleName;
            return this;
        }
        public IPatientBuilder SetNote(string note)
        {
            this._Patient.Note = note;
            return this;
        }
        public IPatientBuilder SetPatientCloudId(string patientCloudId)
        {
            this._Patient.PatientCloudId = patientCloudId;
            return this;
        }
        public IPatientBuilder SetPatientId(long patientId)
        {
            this._Patient.PatientId = patientId;
            return this;
        }
        public IPatientBuilder SetPatientNumber(string patientNumber)
        {
            this._Patient.PatientNumber = patientNumber;
            return this;
        }
        public IPatientBuilder SetPhoneNumber(string phoneNumber)
        {
            this._Patient.PhoneNumber = phoneNumber;
            return this;
        }
        public IPatientBuilder SetPostalCode(string postalCode)
        {
            this._Patient.PostalCode = postalCode;
            return this;
        }
        public IPatientBuilder SetProvince(string province)
        {
            this._Patient.Province = province;
            return this;
        }
        /// <summary>
        /// Last setter in the chain; any order of Set calls gives the same result because each
        /// writes a separate property.
        /// </summary>
        public IPatientBuilder SetPatientType(PatientType patientType)
        {
            this._Patient.PatientType = patientType;
            return this;
        }
    }
}
