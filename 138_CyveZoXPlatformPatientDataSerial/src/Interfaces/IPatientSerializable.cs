/*
 * Contract for the patient record that PatientSerializable implements. It covers identity, contact
 * details, age, per-ear SNR and WRN values, experience and ear choices, and remote-service data.
 * Age has only a getter, so implementers compute it; PatientSerializable derives it from
 * BirthDate. Nested members are typed as concrete serializable classes rather than interfaces,
 * which XmlSerializer needs in order to create them.
 */
using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.PatientDataSerializable.Interfaces
{
    public interface IPatientSerializable
    {
        DateTime? BirthDate { get; set; }
        /// <summary>
        /// PatientSerializable defaults this to -1 until an id is given.
        /// </summary>
        int PatientId { get; set; }
        string PatientCloudId { get; set; }
        bool IsFreshCloudPatient { get; set; }
        string PatientNumber { get; set; }
        string CloudProductInfoRight { get; set; }
        string CloudProductInfoLeft { get; set; }
        Guid Guid { get; set; }
        string CreatedBy { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }
        string Address1 { get; set; }
        string Address2 { get; set; }
        string Address3 { get; set; }
        string City { get; set; }
        string Province { get; set; }
        string PostalCode { get; set; }
        short Gender { get; set; }
        short AgeInMonths { get; set; }
        /// <summary>
        /// Read-only text. PatientSerializable returns whole years since BirthDate, or "0" without
        /// one.
        /// </summary>
        string Age { get; }
        /// <summary>
        /// All four SNR and WRN values default to NaN in PatientSerializable, not 0.
        /// </summary>
        double WRNLeft { get; set; }
        double WRNRight { get; set; }
        double SNRLeft { get; set; }
        double SNRRight { get; set; }
        bool IsExperienceAutofited { get; set; }
        DateTime? NextAppointmentDate { get; set; }
        bool AllowRemoteFineTuning { get; set; }
        bool AllowRemoteFirmwareUpdate { get; set; }
        string PhoneNumber { get; set; }
        string Email { get; set; }
        string Note { get; set; }
        byte[] Picture { get; set; }
        ExperienceLevels ExperienceLevel { get; set; }
        EarSide FocusEar { get; set; }
        EarSide MonitorEar { get; set; }
        string PassCode { get; set; }
        RemoteServiceRequestModelSerializable RemoteServiceRequest { get; set; }

        PatientType PatientType { get; set; }

        PatientExtendedInfoSerializable ExtendedInfo { get; set; }
    }
}
