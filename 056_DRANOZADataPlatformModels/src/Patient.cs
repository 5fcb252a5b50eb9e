/*
 * Describes a patient with two optional ids, a mandatory country code, gender, birth date,
 * experience level and per-ear instrument details.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using CyveZo.XPlatform.Common;
using System;
using System.ComponentModel.DataAnnotations;

namespace DRANOZA.DataPlatform.Models
{

    public enum GenderType
    {
        Unknown = -1,  // We dont know the persons gender
        Male = 1,
        Female = 2,
    }

    public class Patient
    {
        /// <summary>
        /// MinLength accepts null, so this id may be absent, but any given value needs at least 16
        /// characters.
        /// </summary>
        [MinLength(16)]
        public string IxdetorPatientId { get; set; }

        [MinLength(16)]
        public string JallerixPatientId { get; set; }

        /// <summary>
        /// Together with MinLength(2), this allows exactly two characters, for example "DK".
        /// </summary>
        [Required]
        [MinLength(2)]
        [MaxLength(2)]
        public string CountryCode { get; set; }

        /// <summary>
        /// The converter writes member names such as "Female" rather than 2.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public GenderType Gender { get; set; }

        public Nullable<DateTime> BirthDate { get; set; }

        public ExperienceLevels ExperienceLevel { get; set; }

        public PatientExtendedInfo ExtendedInfo { get; set; }

    }
}
