/*
 * Patient record implementing IPatient with personal, contact, cloud, remote-service and per-ear
 * measurement fields, mostly as plain settable properties. The internal constructor means code
 * outside the assembly gets instances through Builder, which hands back a PatientBuilder that
 * fills a new Patient2. BirthDate drives two age calculations: one fills the out years and months
 * and reports adulthood, and the other stores a month count in AgeInMonths.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;

namespace CyveZo.Fuse2.Domain
{
    public class Patient2 : IPatient 
    {
        internal Patient2()
        {
            //default
        }
        /// <summary>
        /// Each read creates a new PatientBuilder wrapping a new Patient2, so chain all setters off
        /// one read; two reads produce two unrelated patients.
        /// </summary>
        public static IPatientBuilder Builder { get { return new PatientBuilder(); } }

        public DateTime? BirthDate { get; set; }
        public long PatientId { get; set; }
        public string PatientCloudId { get; set; }
        public bool IsFreshCloudPatient { get; set; }
        public string PatientNumber { get; set; }
        public string CloudProductInfoRight { get; set; }
        public string CloudProductInfoLeft { get; set; }
        public Guid Guid { get; set; }
        public string CreatedBy { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public short Gender { get; set; }
        public short AgeInMonths { get; set; }
        public string Age { get; private set; }
   
        public double WRNLeft { get; set; }
        public double WRNRight { get; set; }
        public double SNRLeft { get; set; }
        public double SNRRight { get; set; }
        public bool IsExperienceAutofited { get; set; }
        public DateTime? NextVisitDate { get; set; }
        public bool AllowRemoteFineTuning { get; set; }
        public bool AllowRemoteFirmwareUpdate { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string Note { get; set; }
        public byte[] Picture { get; set; }
        public ExperienceLevels ExperienceLevel { get; set; }
        public EarSide FocusEar { get; set; }
        public EarSide MonitorEar { get; set; }
        public string PassCode { get; set; }
        public RemoteServiceRequestModel RemoteServiceRequest { get; set; }
        public PatientType PatientType { get; set; }

        public IPatientExtendedInfo ExtendedInfo { get; set; }

        public IPatientExtendedInfo CreateExtendedInfo()
        {
            return null;
        }

        public LegalConsentState ConsentStatus { get; set; }

        /// <summary>
        /// Undoes the experience level set by the autofit.
        /// </summary>
        public void UndoHIExperience()
        {
            this.IsExperienceAutofited = false;
        }

        public bool HasCloudSession()
        {
            // Null and empty strings both count as absent, so one non-empty side is enough to
            // return true.
            return !string.IsNullOrEmpty(CloudProductInfoRight) || !string.IsNullOrEmpty(CloudProductInfoLeft);
        }

        [Obsolete("This method is redundant as it's purpose could be achieved with the Age property (years) and AgeInMonths property")]
        public bool? GetPatientAgeInYearsAndMonths(out int years, out short months)
        {
            // A null result means no usable birth date: BirthDate is null or equals
            // DateTime.MinValue, and years and months stay 0.
            bool? isAdult = null;
            years = 0;
            months = 0;
            if (BirthDate != null)
            {
                if (!BirthDate.Equals(DateTime.MinValue))
                {
                    DateTime today = DateTime.Now;
                    DateTime bday = BirthDate.Value;

                    // Example: current month 3 day 10, birth month 5 day 20, year difference 24
                    // gives months -2, then -3 because day 10 is before day 20, then years 23 and
                    // months 9.
                    months = (short)(today.Month - bday.Month);
                    years = today.Year - bday.Year;

                    // The birthday's day in this month has not come yet, so the current month is
                    // not complete.
                    if (today.Day < bday.Day)
                        months--;

                    // Allow for birthdays.
                    if (months < 0)
                    {
                        years--;
                        months += 12;
                    }

                    // Aleways round up.
                    if (years == 0 && months == 0)
                        months = 1;

                    // Set adult result.
                    isAdult = (years >= 18);
                }
            }
            return isAdult;
        }

        public void SetAgeInMonthsFromBirthdate()
        {
            if(BirthDate != null)
            { 
                // Math.Max keeps the stored value at least 1 month. When BirthDate is null nothing
                // is written and AgeInMonths keeps its earlier value.
                this.AgeInMonths = (short)Math.Max(Utils.MonthsBetween((DateTime)this.BirthDate, DateTime.Today), 1);
            }
        }
    }
}
