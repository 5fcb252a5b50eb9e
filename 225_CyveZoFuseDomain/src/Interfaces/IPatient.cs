using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Fuse.Domain.Interfaces
{
    /// <summary>
    /// Interface used internally (in the Domain layer) for accessing
    /// patient data in the Session.
    /// 
    /// Thread Safe : NO
    /// </summary>
    public interface IPatient
    {
        /// <summary>
        /// Nullable, so an unknown birth date is null rather than a default date.
        /// </summary>
        DateTime? BirthDate { get; set; }
        /// <summary>
        /// Access to the persisted patient ID.
        /// </summary>
        int PatientID { get; set; }
        
        /// <summary>
        /// Access to the patients ClientNumber. This is not always guaranteed to be unique
        /// int the database.
        /// </summary>
        string ClientNumber { get; set; }

        string CreatedBy { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string MiddleName { get; set; }

        string Address1 { get; set; }
        string Address2 { get; set; }
        string City { get; set; }
        string Province { get; set; }
        string PostalCode{ get; set; }

        short Gender { get; set; }
        short AgeInMonths { get; set; }
        PreferenceValue ExperienceLevel { get; set; }

        /// <summary>
        /// Read-only, so only BirthDate or AgeInMonths can be set.
        /// </summary>
        short Age { get; }

        /// <summary>
        /// Side-specific values are kept as separate left and right properties, not indexed by ear
        /// side.
        /// </summary>
        double WRNLeft { get; set; }
        double WRNRight { get; set; }
        double SNRLeft { get; set; }
        double SNRRight { get; set; }
        // Speech Test Preference
        PreferenceEnum SpeechTestPreference { get; }

        PreferenceValue Lifestyle { get; set;}
        PreferenceValue HIExperience { get; set; }
        PreferenceValue CircuitType { get; set; }
        /// <summary>
        /// The "before autofit" values keep the earlier choices so that UndoHIExperience can
        /// restore them.
        /// </summary>
        PreferenceValue CircuitTypeBeforeAutofit { get; set; }
        PreferenceValue HIExperienceBeforeAutofit { get; set; }
        /// <summary>
        /// Marks whether autofit has changed the experience values.
        /// </summary>
        Boolean IsExperienceAutofited { get; set; }
        System.Collections.Generic.List<PreferenceValue> FrequentEnvironments { get; set; }

        /// <summary>
        /// Next Appointment Date for Scheduling features
        /// </summary>
        /// <remarks>
        /// None return a null
        /// </remarks>
        DateTime? NextAppointmentDate { get; set; }

        /// <summary>
        /// Sets HI Experience to HIExperienceBeforeAutofit
        /// </summary>
        void UndoHIExperience();
    }
}
