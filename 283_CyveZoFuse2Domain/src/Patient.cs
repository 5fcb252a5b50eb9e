using System;
using System.Linq;
using System.Xml.Serialization;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using CyveZo.XPlatform.Curves;


namespace CyveZo.Fuse2.Domain
{
    /// <summary>
    /// Patient record. Age in years is derived on read from BirthDate, while AgeInMonths is stored
    /// and only refreshed by SetAgeInMonthsFromBirthdate.
    /// </summary>
    public class Patient : IPatient
    {
        public const int ADOLESCENT_AGE_IN_YEARS = 18;
        public const int ADOLESCENT_AGE_IN_MONTHS = ADOLESCENT_AGE_IN_YEARS * 12;
        #region IPatient

        /// <summary>
        /// Gets or sets the address1.
        /// </summary>
        /// <value>The address1.</value>
        public string Address1 { get; set; }

        /// <summary>
        /// Gets or sets the address2.
        /// </summary>
        /// <value>The address2.</value>
        public string Address2 { get; set; }

        /// <summary>
        /// Gets or sets the address3.
        /// </summary>
        /// <value>The address3.</value>
        public string Address3 { get; set; }

        /// <summary>
        /// Gets the age.
        /// </summary>
        /// <value>The age.</value>
        public string Age
        {
            get
            {
                if (BirthDate.HasValue)
                {
                    // Approximate whole years using 365.25 days per year, truncated; e.g. 3652
                    // days gives 9.998 and is reported as "9". A birth date in the future gives a
                    // negative age.
                    double age = (DateTime.Today - BirthDate)?.Days / 365.25 ?? 0.0;
                    return ((int)age).ToString();
                }
                // Without a birth date the age reads "0", not empty.
                return "0";
            }
        }

        public short AgeInMonths
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether [allow remote fine tuning].
        /// </summary>
        /// <value><c>true</c> if [allow remote fine tuning]; otherwise, <c>false</c>.</value>
        public bool AllowRemoteFineTuning { get; set; }

        public bool AllowRemoteFirmwareUpdate { get; set; }

        /// <summary>
        /// Gets or sets the birth date.
        /// </summary>
        /// <value>The birth date.</value>
        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// Gets or sets the city.
        /// </summary>
        /// <value>The city.</value>
        public string City { get; set; }

        /// <summary>
        /// Gets or sets the created by.
        /// </summary>
        /// <value>The created by.</value>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string Email { get; set; }

        /// <summary>
        /// Gets or sets the first name.
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get; set; }

        /// <summary>
        /// Gets or sets the gender.
        /// </summary>
        /// <value>The gender.</value>
        public Int16 Gender { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is experience autofited.
        /// </summary>
        /// <value><c>true</c> if this instance is experience autofited; otherwise, <c>false</c>.</value>
        public bool IsExperienceAutofited { get; set; }

        /// <summary>
        /// Gets or sets the name of the last.
        /// </summary>
        /// <value>The name of the last.</value>
        public string LastName { get; set; }

        /// <summary>
        /// Gets or sets the name of the middle.
        /// </summary>
        /// <value>The name of the middle.</value>
        public string MiddleName { get; set; }

        /// <summary>
        /// Gets or sets the next visit date.
        /// </summary>
        /// <value>The next visit date.</value>
        public DateTime? NextVisitDate { get; set; }

        /// <summary>
        /// Gets or sets the note.
        /// </summary>
        /// <value>The note.</value>
        public string Note { get; set; }

        /// <summary>
        /// Gets or sets the patient id.
        /// </summary>
        /// <value>The patient id.</value>
        public Int64 PatientId { get; set; }

        /// <summary>
        /// Gets or sets the patient uniqueId.
        /// </summary>
        /// <value>The patient uniqueId.</value>
        public Guid Guid { get; set; }

        /// <summary>
        /// The patient ID in the cloud.
        /// </summary>
        public string PatientCloudId { get; set; }
        
        /// <summary>
        /// The product information of the right side as it exists in the cloud.
        /// </summary>
        public string CloudProductInfoRight { get; set; }
        
        /// <summary>
        /// The product information of the left side as it exists in the cloud.
        /// </summary>
        public string CloudProductInfoLeft { get; set; }
        
        /// <summary>
        /// Indicates if this patient is a fresh cloud patient and has not been synchronized with the cloud.
        /// </summary>
        public bool IsFreshCloudPatient { get; set; }

        /// <summary>
        /// Gets or sets the patient number.
        /// </summary>
        /// <value>The patient number.</value>
        public string PatientNumber { get; set; }

        /// <summary>
        /// Gets or sets the phone number.
        /// </summary>
        /// <value>The phone number.</value>
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the picture.
        /// </summary>
        /// <value>The picture.</value>
        public Byte[] Picture { get; set; }

        /// <summary>
        /// Gets or sets the postal code.
        /// </summary>
        /// <value>The postal code.</value>
        public string PostalCode { get; set; }

        /// <summary>
        /// Gets or sets the province.
        /// </summary>
        /// <value>The province.</value>
        public string Province { get; set; }

        /// <summary>
        /// Gets or sets the SNL.
        /// </summary>
        /// <value>The SNL.</value>
        public double SNRLeft { get; set; }

        /// <summary>
        /// Gets or sets the SNR.
        /// </summary>
        /// <value>The SNR.</value>
        public double SNRRight { get; set; }

        /// <summary>
        /// Gets or sets the WR n_ left.
        /// </summary>
        /// <value>The WR n_ left.</value>
        public double WRNLeft { get; set; }

        /// <summary>
        /// Gets or sets the WR n_ right.
        /// </summary>
        /// <value>The WR n_ right.</value>
        public double WRNRight { get; set; }

        /// <summary>
        /// Gets or sets the experience level.
        /// </summary>
        /// <value>The experience level.</value>
        public ExperienceLevels ExperienceLevel { get; set; }

        /// <summary>
        /// Gets or sets the focus ear.
        /// </summary>
        /// <value>The focus ear.</value>
        public EarSide FocusEar { get; set; }

        /// <summary>
        /// Gets or sets the monitor ear.
        /// </summary>
        /// <value>The monitor ear.</value>
        public EarSide MonitorEar { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string PassCode { get; set; }

        /// <summary>
        /// Gets or sets the remote service request.
        /// </summary>
        /// <value>The remote service request.</value>
        public RemoteServiceRequestModel RemoteServiceRequest { get; set; }

        /// <summary>
        /// Gets or sets the patient type.
        /// </summary>
        /// <value>The patient type.</value>
        public PatientType PatientType { get; set; }

        /// <summary>
        /// Gets or sets the patient extended info.
        /// </summary>
        /// <value>The patient extended info.</value>
        public IPatientExtendedInfo ExtendedInfo { get; set; }

        /// <summary>
        /// Creates the extended info.
        /// </summary>
        /// <returns>IPatientExtendedInfo.</returns>
        public IPatientExtendedInfo CreateExtendedInfo()
        {
            return new PatientExtendedInfo();
        }

        /// <summary>
        /// Gets or sets the consent status.
        /// </summary>
        [field: NonSerialized]
        [XmlIgnore]
        public LegalConsentState ConsentStatus { get; set; }

        /// <summary>
        /// Undoes the hi experience.
        /// </summary>
        /// <exception cref="NotImplementedException"></exception>
        public void UndoHIExperience()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Checks whether the patient is cloud synced.
        /// </summary>
        /// <returns>True if the patient has left or right ear session data, otherwise false.</returns>
        public bool HasCloudSession()
        {
            // Either side having cloud product info counts as a cloud session.
            return !string.IsNullOrEmpty(CloudProductInfoRight) || !string.IsNullOrEmpty(CloudProductInfoLeft);
        }

        #endregion

        /// <summary>
        /// Computes the age in years and months of the patient from his birth date.
        /// </summary>
        /// <param name="years">The number of years.</param>
        /// <param name="months">The number of months.</param>
        /// <returns>True if age is greater or equal than 18 (Adolescent age), false if age is smaller (Child age) and NULL if birth date is not set or invalid.</returns>
        public bool? GetPatientAgeInYearsAndMonths(out int years, out short months)
        {
            // Null for an unset or MinValue birth date. Otherwise true from 18 whole years upward.
            bool? res = null; //NULL means error, not set/invalid DOB
            years = 0;
            months = 0;
            if (this.BirthDate != null)
            {
                if (!this.BirthDate.Equals(DateTime.MinValue))
                {
                    // Uses the current local time, while Age and SetAgeInMonthsFromBirthdate use
                    // Today; only the date parts are compared here, so the results agree.
                    DateTime today = DateTime.Now;
                    DateTime birthDate = this.BirthDate.Value;

                    months = (short)(today.Month - birthDate.Month);
                    years = today.Year - birthDate.Year;

                    // A month is not complete until the birth day of the month is reached; e.g.
                    // born 20 March, on 10 May this gives 1 month, not 2.
                    if (today.Day < birthDate.Day)
                    {
                        months--;
                    }

                    // Borrows a year when the month difference goes negative; e.g. born November,
                    // today February: 2 - 11 = -9, so it becomes 3 months and one year less.
                    if (months < 0)
                    {
                        years--;
                        months += 12;
                    }

                    // A newborn under a month is reported as 1 month, never 0.
                    if (years == 0 && months == 0)
                    {
                        months = 1;
                    }

                    res = years >= ADOLESCENT_AGE_IN_YEARS;
                }
            }

            return res;
        }

        /// <summary>
        /// Sets the age in months from the patient birth date.
        /// </summary>
        public void SetAgeInMonthsFromBirthdate()
        {
            if (this.BirthDate != null)
            {
                // At least 1 month, matching the rule above; the cast to Int16 assumes the month
                // count fits.
                this.AgeInMonths = (Int16)Math.Max(Utils.MonthsBetween(this.BirthDate.Value, DateTime.Today), 1);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Patient"/> class.
        /// </summary>
        public Patient()
        {
            PatientId = -1;
            BirthDate = null;
            FirstName = "-";
            MiddleName = String.Empty;
            LastName = "-";
            PatientType = PatientType.StandAlone;
            IsFreshCloudPatient = true;
            // NaN marks the SNR and WRN values as not measured.
            SNRLeft = Double.NaN;
            SNRRight = Double.NaN;
            WRNLeft = Double.NaN;
            WRNRight = Double.NaN;
            // Int16.MinValue marks the age in months as not yet set.
            AgeInMonths = Int16.MinValue;
            ConsentStatus = LegalConsentState.Unknown;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Patient"/> class.
        /// </summary>
        /// <param name="patientType">Type of the patient.</param>
        /// <param name="patientNumber">The patient number.</param>
        /// <param name="createdBy">The created by.</param>
        /// <param name="patientId">The patient id.</param>
        /// <param name="guid">The uniqueId.</param>
        /// <param name="firstName">The first name.</param>
        /// <param name="middleName">The middle name.</param>
        /// <param name="lastName">The last name.</param>
        /// <param name="address1">The address1.</param>
        /// <param name="address2">The address2.</param>
        /// <param name="address3">The address3.</param>
        /// <param name="city">The city.</param>
        /// <param name="province">The province.</param>
        /// <param name="postalCode">The postal code.</param>
        /// <param name="birthDate">The birth date.</param>
        /// <param name="gender">The gender.</param>
        /// <param name="picture">The picture.</param>
        /// <param name="email">The email.</param>
        /// <param name="phoneNumber">The phone number.</param>
        /// <param name="notes">The notes.</param>
        /// <param name="extendedInfo">The extended info, a JSON serialization of the patient extended info.</param>
        public Patient(PatientType patientType, string patientNumber, string createdBy, Int64 patientId, Guid guid, string firstName, string middleName, string lastName, string address1, string address2, string address3, string city, string province, string postalCode, DateTime? birthDate, Int16 gender, byte[] picture, string email, string phoneNumber, string notes, string extendedInfo)
            : this()
        {
            this.CreatedBy = createdBy;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.MiddleName = middleName;

            this.Address1 = address1;
            this.Address2 = address2;
            this.Address3 = address3;
            this.City = city;
            this.Province = province;
            this.PostalCode = postalCode;

            this.Gender = gender;
            this.BirthDate = birthDate;

            this.PatientType = patientType;
            this.PatientNumber = patientNumber;
            this.PatientId = patientId;
            this.Guid = guid;
            this.Picture = picture;
            this.Email = email;
            this.PhoneNumber = phoneNumber;
            this.Note = notes;
            // Empty or missing extended info leaves ExtendedInfo null; malformed JSON throws out
            // of the constructor.
            this.ExtendedInfo = String.IsNullOrEmpty(extendedInfo) ? null : JsonConvert.DeserializeObject<PatientExtendedInfo>(extendedInfo);
            this.ConsentStatus = LegalConsentState.Unknown;
            // Must run after BirthDate is assigned; with a null birth date AgeInMonths keeps its
            // unset marker.
            this.SetAgeInMonthsFromBirthdate();
        }
    }
}
