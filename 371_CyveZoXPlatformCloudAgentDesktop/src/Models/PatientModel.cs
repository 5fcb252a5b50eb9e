/*
 * Holds patient details, consent, hearing instruments and per-ear numeric values in settable
 * properties. Mode is read-only outside the assembly and changes only through internal SetMode.
 * The constructor starts Mode at UpdateType.Status and Gender at GenderType.UnKnown.
 */
using System;
using System.Collections.Generic;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.CloudAgentDesktop.Models
{
    public class PatientModel
    {
        public PatientModel()
        {
            _Mode = UpdateType.Status;
            Gender = GenderType.UnKnown;
        }

        public string PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string LanguageCode { get; set; }
        public ConsentModel Consent { get; set; }
        public string StoreID { get; set; }
        /// <summary>
        /// Null until assigned, because the constructor creates no list.
        /// </summary>
        public List<HearingInstrumentDataModel> HearingInstruments { get; set; }
        private UpdateType _Mode;
        public UpdateType Mode { get { return _Mode; } } 
        public GenderType Gender { get; set; }
        /// <summary>
        /// Left unset, it holds default(DateTimeOffset), which is 0001-01-01 with zero offset, not
        /// null.
        /// </summary>
        public DateTimeOffset DateOfBirth { get; set; }
        
        public ExperienceLevels UserExperienceLevel { get; set; }

        public double SNRLeft { get; set; }
        public double SNRRight { get; set; }
        public double WRNLeft { get; set; }
        public double WRNRight { get; set; }
        
        internal void SetMode(UpdateType mode)
        {
            _Mode = mode;
        }
    }
}
