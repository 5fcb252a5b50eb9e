/*
 * Holds one patient record, filled either through its property setters or from a data reader row.
 * Notes is not stored separately: reading it returns the text before the ExtendedInfo block in
 * MedicalHistory, and writing it rebuilds MedicalHistory around that block. Equality and hashing
 * use only PatientId.
 */
using System.Data;
using DRANOZA.Patients.Interfaces;
using DRANOZA.Patients.StandAlone.SQL;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace DRANOZA.Patients.StandAlone
{
    public class Patient : IPatient
    {
        private MedicalHistoryBlobHelper _MedicalHistoryBlobHelper = new();

        /// <summary>
        /// New patients carry the id "0" until one is assigned, so Equals treats any two such
        /// patients as the same.
        /// </summary>
        public string PatientId { get; set; } = "0";
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string PatientNumber { get; set; }
        public GenderEnum Gender { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? BirthDate { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string PhoneHome { get; set; }
        public string PhoneWork { get; set; }
        public string PhoneCell { get; set; }
        public string MedicalHistory { get; set; }
        public string InsuranceNumber { get; set; }
        public string InsuranceCompany { get; set; }
        public string Audiologist { get; set; }
        public Guid? Guid { get; set; }
        public byte[] Picture { get; set; }
        public string Email { get; set; }
        public DateTime? NextVisitDate { get; set; }
        public ExperienceLevels ExperienceLevel { get; set; }
        public string ExperienceLevelName { get; set; }
        public DateTime LastVisitDate { get; set; }

        public string Notes
        {
            get
            {
                return _MedicalHistoryBlobHelper.GetNotes(MedicalHistory);
            }
            // The setter reads the current MedicalHistory to keep its ExtendedInfo block, then
            // replaces the whole string; with no block, MedicalHistory becomes just the new notes.
            set
            {
                MedicalHistory = _MedicalHistoryBlobHelper.SetNotesInMedicalHistory(value, MedicalHistory);
            }
        }

        public override bool Equals(object obj)
        {
            // A null or non-Patient argument yields null on the left, so it is equal only when
            // this PatientId is also null.
            return (obj as Patient)?.PatientId == PatientId;
        }

        public override int GetHashCode()
        {
            // Hashes the same single field that Equals compares, so equal patients land in the
            // same hash bucket.
            return HashCode.Combine(PatientId);
        }

        public Patient()
        {

        }

        public Patient(IDataReader reader)
        {
            // Each column is looked up by name through ValueOf; most string columns use ?. so that
            // a null value stays null.
            PatientId = reader.ValueOf("ID").ToString();
            PatientNumber = reader.ValueOf("PatientNumber")?.ToString();
            CreateDate = reader.ValueOf("CreateDate").ToUniversalDateTime();
            FirstName = reader.ValueOf("FirstName")?.ToString();
            LastName = reader.ValueOf("LastName")?.ToString();
            MiddleName = reader.ValueOf("MiddleName")?.ToString();
            // Convert.ToInt16 turns a null into 0, so a null value maps to the enum's zero value.
            Gender = (GenderEnum)Convert.ToInt16(reader.ValueOf("Gender"));
            BirthDate = reader.ValueOf("BirthDate") == null ? null : reader.ValueOf("BirthDate").ToUniversalDateTime();
            Address1 = reader.ValueOf("Address1")?.ToString();
            Address2 = reader.ValueOf("Address2")?.ToString();
            Address3 = reader.ValueOf("Address3")?.ToString();
            Province = reader.ValueOf("Province")?.ToString();
            PostalCode = reader.ValueOf("PostalCode")?.ToString();
            City = reader.ValueOf("City")?.ToString();
            PhoneHome = reader.ValueOf("PhoneHome")?.ToString();
            PhoneWork = reader.ValueOf("PhoneWork")?.ToString();
            PhoneCell = reader.ValueOf("PhoneCell")?.ToString();
            MedicalHistory = reader.ValueOf("MedicalHistory")?.ToString();
            InsuranceCompany = reader.ValueOf("InsuranceCompany")?.ToString();
            InsuranceNumber = reader.ValueOf("InsuranceNumber")?.ToString();
            Audiologist = reader.ValueOf("Audiologist")?.ToString();
            // Picture and Guid check for DBNull by ordinal on the reader itself; a Picture value
            // that is not a byte array also becomes null.
            Picture = reader.IsDBNull(reader.GetOrdinal("Picture")) ? null : reader["Picture"] as byte[];
            Email = reader.ValueOf("Email")?.ToString();
            Guid = reader.IsDBNull(reader.GetOrdinal("Guid")) ? null : reader.GetGuid(reader.GetOrdinal("Guid"));
            NextVisitDate = reader.ValueOf("NextVisitDate") == null ? null : reader.ValueOf("NextVisitDate").ToUniversalDateTime();
            // The last visit comes from LastModifiedDate and falls back to CreateDate when that
            // value is null.
            LastVisitDate = (reader.ValueOf("LastModifiedDate") ?? reader.ValueOf("CreateDate")).ToUniversalDateTime();
        }
    }
}
