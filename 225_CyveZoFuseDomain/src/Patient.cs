using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The patient of the session: identity, age, speech test results and the answers that steer
    /// the fitting (experience, lifestyle, circuit, frequent environments). Unknown results are
    /// NaN and an unknown age is -1.
    /// </summary>
    public class Patient : DomainBase, IPatient
    {
        private DateTime? _BirthDate;
        private short _AgeInMonths = -1;
        private PreferenceValue _ExperienceLevel;
        private PreferenceEnum _SpeechTestPreference;

        public Patient()
        {
            WRNLeft = WRNRight = SNRLeft = SNRRight = double.NaN;
            FrequentEnvironments = new List<PreferenceValue>();
        }

        /// <summary>
        /// The experience levels the preferences offer.
        /// </summary>
        public static PreferenceEnum ExperienceLevels
        {
            get { return Session.Instance.FindPreference(PreferenceIDs.ExperienceLevel) as PreferenceEnum; }
        }

        public static List<PreferenceValue> ExperienceValues
        {
            get { return ExperienceLevels != null ? ExperienceLevels.Values : new List<PreferenceValue>(); }
        }

        /// <summary>
        /// The hearing-instrument experience values the preferences offer.
        /// </summary>
        public static List<PreferenceValue> HIExperienceValues
        {
            get
            {
                var experiences = Session.Instance.FindPreference(PreferenceIDs.HIExperience) as PreferenceEnum;
                return experiences != null ? experiences.Values : new List<PreferenceValue>();
            }
        }

        /// <summary>
        /// Takes a host's patient record.
        /// </summary>
        public void InitializePatientData(string createdBy, string clientNumber, string firstName, string middleName, string lastName,
            string address1, string address2, string city, string province, string postalCode, DateTime? birthDate, short gender)
        {
            CreatedBy = createdBy;
            ClientNumber = clientNumber;
            FirstName = firstName;
            MiddleName = middleName;
            LastName = lastName;
            Address1 = address1;
            Address2 = address2;
            City = city;
            Province = province;
            PostalCode = postalCode;
            BirthDate = birthDate;
            Gender = gender;
        }

        public int PatientID { get; set; }
        public string ClientNumber { get; set; }
        public string CreatedBy { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string PostalCode { get; set; }
        public short Gender { get; set; }
        public double WRNLeft { get; set; }
        public double WRNRight { get; set; }
        public double SNRLeft { get; set; }
        public double SNRRight { get; set; }
        public PreferenceValue Lifestyle { get; set; }
        public PreferenceValue HIExperience { get; set; }
        public PreferenceValue CircuitType { get; set; }
        public PreferenceValue CircuitTypeBeforeAutofit { get; set; }
        public PreferenceValue HIExperienceBeforeAutofit { get; set; }
        public bool IsExperienceAutofited { get; set; }
        public List<PreferenceValue> FrequentEnvironments { get; set; }
        public DateTime? NextAppointmentDate { get; set; }

        /// <summary>
        /// Tells the patient's listeners its frequent environments changed (its caller, 253's
        /// frequent-environments control, writes them into the list).
        /// </summary>
        public void UpdateFrequentEnvironments()
        {
            NotifyChange("FrequentEnvironments");
        }

        public DateTime? BirthDate
        {
            get { return _BirthDate; }
            set
            {
                _BirthDate = value;
                if (value.HasValue)
                {
                    DateTime today = DateTime.Today;
                    int months = (today.Year - value.Value.Year) * 12 + today.Month - value.Value.Month - (today.Day < value.Value.Day ? 1 : 0);
                    _AgeInMonths = (short)Math.Max(0, months);
                }
                NotifyChange("BirthDate");
            }
        }

        public short AgeInMonths
        {
            get { return _AgeInMonths; }
            set
            {
                _AgeInMonths = value;
                NotifyChange("AgeInMonths");
            }
        }

        /// <summary>
        /// Whole years of age, -1 while the age is unknown.
        /// </summary>
        public short Age
        {
            get { return (short)(_AgeInMonths < 0 ? -1 : _AgeInMonths / 12); }
        }

        public PreferenceValue ExperienceLevel
        {
            get { return _ExperienceLevel; }
            set
            {
                _ExperienceLevel = value;
                NotifyChange("ExperienceLevel");
            }
        }

        /// <summary>
        /// The patient's own choice of speech test, starting from the preference's.
        /// </summary>
        public PreferenceEnum SpeechTestPreference
        {
            get
            {
                if (_SpeechTestPreference == null)
                {
                    PreferenceEnum preference = Session.Instance.FindPreference(PreferenceIDs.SpeechTestPreference) as PreferenceEnum;
                    _SpeechTestPreference = new PreferenceEnum { ID = PreferenceIDs.SpeechTestPreference };
                    if (preference != null)
                    {
                        _SpeechTestPreference.Name = preference.Name;
                        _SpeechTestPreference.Values = new List<PreferenceValue>(preference.Values);
                        _SpeechTestPreference.DefaultValue = preference.DefaultValue;
                        _SpeechTestPreference.SetValue(preference.Value);
                    }
                }
                return _SpeechTestPreference;
            }
        }

        public void UndoHIExperience()
        {
            HIExperience = HIExperienceBeforeAutofit;
            CircuitType = CircuitTypeBeforeAutofit;
            IsExperienceAutofited = false;
        }

        /// <summary>
        /// Tells the bindings of the dates again (the values stay).
        /// </summary>
        public void UpdateDates()
        {
            NotifyChange("BirthDate");
            NotifyChange("NextAppointmentDate");
        }
    }
}
