using CyveZo.Fuse2.IStandAloneDataProvider.Support;
using CyveZo.Fuse2.IStandAloneDataProvider.Validation.CustomValidationAttributes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.IStandAloneDataProvider
{
    /// <summary>
    /// MedicalHistory is the stored form: free notes, optionally followed by the header, an
    /// ExtendedInfo payload and the footer at the very end.
    /// </summary>
    public static class PatientExtension
    {
        const string _ExtendedInfoHeader = "{ \"ExtendedInfo\": ";
        const string _ExtendedInfoFooter = " }";

        /// <summary>
        /// Splits MedicalHistory into Notes and ExtendedInfo. For example, "Tinnitus {
        /// \"ExtendedInfo\": abc }" gives Notes "Tinnitus" and ExtendedInfo "abc".
        /// </summary>
        public static void ParseMedicalHistory(this Patient patient)
        {
            if (string.IsNullOrEmpty(patient.MedicalHistory))
            {
                patient.Notes = null;
                patient.ExtendedInfo = null;
                return;
            }
            // The text is copied first because setting Notes below rewrites MedicalHistory through
            // UpdateMedicalHistory.
            string mh = patient.MedicalHistory;

            int idx = mh.IndexOf(_ExtendedInfoHeader, StringComparison.Ordinal);
            var idxExtLastFooter = mh.LastIndexOf(_ExtendedInfoFooter, StringComparison.Ordinal);

            // The footer must end the text. A header without that trailing footer leaves the whole
            // text as notes.
            if (idx >= 0 && idxExtLastFooter == mh.Length - _ExtendedInfoFooter.Length)
            {
                // Notes is set before ExtendedInfo so that the last rebuild sees both new values.
                // As a result, MedicalHistory ends up in normalized form, such as "Tinnitus{
                // \"ExtendedInfo\": abc }".
                patient.Notes = mh.Substring(0, idx).TrimEnd();
                int start = idx + _ExtendedInfoHeader.Length;
                // An empty payload gives 0 or -1 here, because the footer can overlap the header's
                // trailing space, and ExtendedInfo becomes null.
                int len = idxExtLastFooter - start;
                if (len > 0)
                    patient.ExtendedInfo = mh.Substring(start, len).Trim();
                else
                    patient.ExtendedInfo = null;
            }
            else
            {
                patient.Notes = mh;
                patient.ExtendedInfo = null;
            }
        }

        /// <summary>
        /// Inverse of ParseMedicalHistory. With no ExtendedInfo, MedicalHistory is just Notes, even
        /// when Notes is null.
        /// </summary>
        public static void UpdateMedicalHistory(this Patient patient)
        {
            patient.MedicalHistory = patient.ExtendedInfo == null ? patient.Notes : patient.Notes + _ExtendedInfoHeader + patient.ExtendedInfo + _ExtendedInfoFooter;
        }
    }


    /// <summary>
    /// Values are held in the store seeded by the constructor and read and written through GetValue
    /// and SetValue.
    /// </summary>
    public class Patient : Validation.DataValidation
    {
        public long ID { get { return GetValue(() => ID); } set { SetValue(() => ID, value); } }
        /// <summary>
        /// Guid and LastVisitDate are plain auto-properties kept outside that store.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// On a byte array, MaxLength limits the number of bytes, here to 64 KiB.
        /// </summary>
        [MaxLength(65536)]
        public byte[] Picture { get { return GetValue(() => Picture); } set { SetValue(() => Picture, value); } }
        [MaxLength(20)]
        public string PatientNumber { get { return GetValue(() => PatientNumber); } set { SetValue(() => PatientNumber, value); } }
        public DateTime? CreateDate { get { return GetValue(() => CreateDate); } set { SetValue(() => CreateDate, value); } }
        public DateTime? LastVisitDate { get; set; }
        [DataType(DataType.DateTime)]
        [NextVisitValidator()]
        public DateTime? NextVisitDate { get { return GetValue(() => NextVisitDate); } set { SetValue(() => NextVisitDate, value); } }
        [EnumDataType(typeof(GenderEnum))]
        public short? Gender { get { return GetValue(() => Gender); } set { SetValue(() => Gender, value); } }
        [DataType(DataType.DateTime)]
        [BirthDayValidator()]
        public DateTime? BirthDate { get { return GetValue(() => BirthDate); } set { SetValue(() => BirthDate, value); } }
        [EmailAddressAttribute()]
        [MaxLength(100)]
        public string Email { get { return GetValue(() => Email); } set { SetValue(() => Email, string.IsNullOrWhiteSpace(value) ? null : value); } }
        [EnumDataType(typeof(ExperienceLevels))]
        public short? ExperienceLevel { get { return GetValue(() => ExperienceLevel); } set { SetValue(() => ExperienceLevel, value); } }
        [Required]
        [MaxLength(100)]
        public string FirstName { get { return GetValue(() => FirstName); } set { SetValue(() => FirstName, value); } }
        [Required]
        [MaxLength(100)]
        public string LastName { get { return GetValue(() => LastName); } set { SetValue(() => LastName, value); } }
        [MaxLength(100)]
        public string MiddleName { get { return GetValue(() => MiddleName); } set { SetValue(() => MiddleName, value); } }
        [MaxLength(100)]
        public string Address1 { get { return GetValue(() => Address1); } set { SetValue(() => Address1, value); } }
        [MaxLength(100)]
        public string Address2 { get { return GetValue(() => Address2); } set { SetValue(() => Address2, value); } }
        [MaxLength(100)]
        public string Address3 { get { return GetValue(() => Address3); } set { SetValue(() => Address3, value); } }
        [MaxLength(60)]
        public string City { get { return GetValue(() => City); } set { SetValue(() => City, value); } }
        [MaxLength(30)]
        public string Province { get { return GetValue(() => Province); } set { SetValue(() => Province, value); } }
        [MaxLength(10)]
        public string PostalCode { get { return GetValue(() => PostalCode); } set { SetValue(() => PostalCode, value); } }
        [NullablePhone()]
        [MaxLength(45)]
        public string PhoneWork { get { return GetValue(() => PhoneWork); } set { SetValue(() => PhoneWork, value); } }
        [NullablePhone()]
        [MaxLength(45)]
        public string PhoneHome { get { return GetValue(() => PhoneHome); } set { SetValue(() => PhoneHome, value); } }
        [NullablePhone()]
        [MaxLength(45)]
        public string PhoneCell { get { return GetValue(() => PhoneCell); } set { SetValue(() => PhoneCell, value); } }
        [MaxLength(100)]
        public string Audiologist { get { return GetValue(() => Audiologist); } set { SetValue(() => Audiologist, value); } }
        [MaxLength(50)]
        public string InsuranceCompany { get { return GetValue(() => InsuranceCompany); } set { SetValue(() => InsuranceCompany, value); } }
        [MaxLength(50)]
        public string InsuranceNumber { get { return GetValue(() => InsuranceNumber); } set { SetValue(() => InsuranceNumber, value); } }
        public string MedicalHistory { get { return GetValue(() => MedicalHistory); } set { SetValue(() => MedicalHistory, value); } }

        /// <summary>
        /// Each change rebuilds MedicalHistory, so Notes and ExtendedInfo are the editable parts.
        /// </summary>
        public string Notes
        {
            get { return GetValue(() => Notes); }
            set
            {
                SetValue(() => Notes, value);
                PatientExtension.UpdateMedicalHistory(this);
            }
        }

        /// <summary>
        /// The limit covers the payload only. The header and footer add to the length of the stored
        /// MedicalHistory.
        /// </summary>
        [MaxLength(150)]
        public string ExtendedInfo
        {
            get { return GetValue(() => ExtendedInfo); }
            set
            {
                SetValue(() => ExtendedInfo, value);
                PatientExtension.UpdateMedicalHistory(this);
            }
        }

        /// <summary>
        /// There is one entry per stored property, keyed by its name. CreateDate defaults to
        /// construction time, and every other entry starts as null or 0.
        /// </summary>
        public Patient() : base(new Dictionary<string, object>()
        {
            { "ID", 0L },
            { "Picture", null },
            { "PatientNumber", null },
            { "CreateDate", DateTime.Now },
            { "Gender", null },
            { "BirthDate", null },
            { "NextVisitDate", null },
            { "Email", null },
            { "ExperienceLevel", null },
            { "FirstName", null },
            { "LastName", null },
            { "MiddleName", null },
            { "Address1", null },
            { "Address2", null },
            { "Address3", null },
            { "City", null },
            { "Province", null },
            { "PostalCode", null },
            { "PhoneWork", null },
            { "PhoneHome", null },
            { "PhoneCell", null },
            { "Audiologist", null },
            { "InsuranceCompany", null },
            { "InsuranceNumber", null },
            { "MedicalHistory", null },
            { "Notes", null },
            { "ExtendedInfo", null }
        })
        {
        }
    }
}
