/*
 * Serializable patient record whose XML root element is named "Patient". The parameterless
 * constructor sets placeholder defaults. The full constructor runs it first, overwrites the
 * defaults from its arguments, parses the extended info from JSON and derives AgeInMonths from the
 * birth date. Age is recomputed on each read and never stored; XmlSerializer skips it because it
 * has no setter.
 */
using Newtonsoft.Json;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces;
using System;
using System.Xml.Serialization;

namespace CyveZo.XPlatform.PatientDataSerializable
{
    [Serializable]
    [XmlRoot("Patient")]
    public class PatientSerializable : IPatientSerializable
    {
        /// <summary>
        /// The same threshold in two units; keep them in step, since 18 × 12 = 216.
        /// </summary>
        public const int ADOLESCENT_AGE_IN_YEARS = 18;
        public const int ADOLESCENT_AGE_IN_MONTHS = 216;

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        /// <summary>
        /// Days since BirthDate are divided by 365.25 to average in leap years, and the int cast
        /// truncates the result. For example, 3650 days gives 3650 / 365.25 ≈ 9.99, so "9". A null
        /// BirthDate gives "0".
        /// </summary>
        public string Age { get { return BirthDate != null ? ((int) ((DateTime.Today - BirthDate)?.Days / 365.25)).ToString() : "0"; } }

        public short AgeInMonths { get; set; }

        public bool AllowRemoteFineTuning { get; set; }

        public bool AllowRemoteFirmwareUpdate { get; set; }

        public DateTime? BirthDate { get; set; }

        public string City { get; set; }

        public string CreatedBy { get; set; }

        public string Email { get; set; }

        public string FirstName { get; set; }

        public short Gender { get; set; }

        public bool IsExperienceAutofited { get; set; }

        public string LastName { get; set; }

        public string MiddleName { get; set; }

        public DateTime? NextAppointmentDate { get; set; }

        public string Note { get; set; }

        public int PatientId { get; set; }

        public Guid Guid { get; set; }

        public string PatientCloudId { get; set; }

        public string CloudProductInfoRight { get; set; }

        public string CloudProductInfoLeft { get; set; }

        public bool IsFreshCloudPatient { get; set; }

        public string PatientNumber { get; set; }

        public string PhoneNumber { get; set; }

        public byte[] Picture { get; set; }

        public string PostalCode { get; set; }

        public string Province { get; set; }

        public double SNRLeft { get; set; }

        public double SNRRight { get; set; }

        public double WRNLeft { get; set; }

        public double WRNRight { get; set; }

        public ExperienceLevels ExperienceLevel { get; set; }

        public EarSide FocusEar { get; set; }

        public EarSide MonitorEar { get; set; }

        public string PassCode { get; set; }

        public RemoteServiceRequestModelSerializable RemoteServiceRequest { get; set; }

        public PatientType PatientType { get; set; }

        public PatientExtendedInfoSerializable ExtendedInfo { get; set; }

        /// <summary>
        /// Placeholder defaults: id -1, names "-", an empty middle name, no birth date, a TrialKit
        /// type, IsFreshCloudPatient set, and AgeInMonths at short.MinValue.
        /// </summary>
        public PatientSerializable()
        {
            PatientId = -1;
            BirthDate = null;
            FirstName = "-";
            MiddleName = string.Empty;
            LastName = "-";
            PatientType = PatientType.TrialKit;
            IsFreshCloudPatient = true;

            // NaN keeps an unset value apart from a measured 0. Test it with double.IsNaN, because
            // NaN == NaN is false.
            SNRLeft = Double.NaN;
            SNRRight = Double.NaN;
            WRNLeft = Double.NaN;
            WRNRight = Double.NaN;
            AgeInMonths = short.MinValue;
        }

        /// <summary>
        /// Fields this constructor does not take, such as SNR, WRN and IsFreshCloudPatient, keep
        /// the defaults from this(). Every argument overwrites its default, even when the argument
        /// is null.
        /// </summary>
        public PatientSerializable(PatientType patientType, string patientNumber, string createdBy, int patientId, Guid guid,
            string firstName, string middleName, string lastName, string address1, string address2, string address3, string city, string province, string postalCode,
            DateTime? birthDate, short gender, byte[] picture, string email, string phoneNumber, string notes, string extendedInfo) : this()
        {
            CreatedBy = createdBy;
            FirstName = firstName;
            LastName = lastName;
            MiddleName = middleName;
            Address1 = address1;
            Address2 = address2;
            Address3 = address3;
            City = city;
            Province = province;
            PostalCode = postalCode;
            Gender = gender;
            BirthDate = birthDate;
            PatientType = patientType;
            PatientNumber = patientNumber;
            PatientId = patientId;
            Guid = guid;
            Picture = picture;
            Email = email;
            PhoneNumber = phoneNumber;
            Note = notes;
            // A null or empty string leaves ExtendedInfo null. Otherwise the text must be JSON for
            // PatientExtendedInfoSerializable, and malformed text makes JsonConvert throw, which
            // aborts construction.
            ExtendedInfo = string.IsNullOrEmpty(extendedInfo) ? null : JsonConvert.DeserializeObject<PatientExtendedInfoSerializable>(extendedInfo);

            // Without a birth date, AgeInMonths keeps short.MinValue. With one, Math.Max raises
            // any result below 1 to 1.
            if (BirthDate != null)
            {
                AgeInMonths = (short)Math.Max(Utils.MonthsBetween((DateTime)BirthDate, DateTime.Today), 1);
            }
        }
    }
}
