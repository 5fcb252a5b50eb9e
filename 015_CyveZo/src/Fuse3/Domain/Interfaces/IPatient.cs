using System;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Domain.Interfaces
{
    public interface IPatient
    {
        DateTime? BirthDate { get; set; }
        /// <summary>
        /// Database primary key. PatientCloudId is the separate identity used for cloud patients.
        /// </summary>
        Int64 PatientId { get; set; } //used on DataBase as PrimaryKey
        String PatientCloudId { get; set; } //used to open a cloud patient. It is the fppatientid attributte on the cloud
        /// <summary>
        /// Set while the cloud patient has never been checked for fittings.
        /// </summary>
        bool IsFreshCloudPatient { get; set; } //flag to know if the cloud patient has never been check for fittings before

        String PatientNumber { get; set; }
        String CloudProductInfoRight { get; set; }
        String CloudProductInfoLeft { get; set; }
        Guid Guid { get; set; }
        String CreatedBy { get; set; } // CUSTOMER_SEPARATION
        String FirstName { get; set; }
        String LastName { get; set; }
        String MiddleName { get; set; }
        String Address1 { get; set; }
        String Address2 { get; set; }
        String Address3 { get; set; }
        String City { get; set; }
        String Province { get; set; }
        String PostalCode { get; set; }
        /// <summary>
        /// Stored as Int16 codes, not an enum: 0 is Undefined, 1 Male, 2 Female.
        /// </summary>
        Int16 Gender { get; set; } // 0=Undefined, 1=Male, 2=Female
        /// <summary>
        /// -1 marks an unknown age, so check for it before doing date arithmetic.
        /// </summary>
        Int16 AgeInMonths { get; set; } // -1=Undefined
        String Age { get; }
        Double WRNLeft { get; set; }
        Double WRNRight { get; set; }
        Double SNRLeft { get; set; }
        Double SNRRight { get; set; }
        Boolean IsExperienceAutofited { get; set; }
        DateTime? NextVisitDate { get; set; }
        Boolean AllowRemoteFineTuning { get; set; }
        Boolean AllowRemoteFirmwareUpdate { get; set; }
        String PhoneNumber { get; set; }
        String Email { get; set; }
        String Note { get; set; }
        Byte[] Picture { get; set; }
        ExperienceLevels ExperienceLevel { get; set; }
        EarSide FocusEar { get; set; } //Original the surprised harsh one
        EarSide MonitorEar { get; set; } //Original the soft speech one
        String PassCode { get; set; }
        RemoteServiceRequestModel RemoteServiceRequest { get; set; }
        PatientType PatientType { get; set; }
        IPatientExtendedInfo ExtendedInfo { get; set; }

        LegalConsentState ConsentStatus { get; set; }

        IPatientExtendedInfo CreateExtendedInfo();
        void UndoHIExperience();
        /// <summary>
        /// Returns a nullable bool, so null is a third outcome besides true and false; check it
        /// before using the out values.
        /// </summary>
        bool? GetPatientAgeInYearsAndMonths(out int years, out short months);
        /// <summary>
        /// Derives AgeInMonths from BirthDate. With no BirthDate there is nothing to derive from,
        /// so the -1 value may remain.
        /// </summary>
        void SetAgeInMonthsFromBirthdate();

        bool HasCloudSession();
    }
}
