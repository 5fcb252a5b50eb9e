/*
 * Holds patient fields and per-ear instrument details whose identifiers are read only as salted
 * SHA-256 digests. Each setter stores the lowercased value, and each getter hashes it with a salt
 * from Constants.
 */
using CyveZo.XPlatform.Common;
using System;
using DRANOZA.DataPlatform.Models;

namespace DRANOZA.DataPlatform.Anonymizer.Models {
    public class PatientAnonymized {
        private string _ixdetorPatientId;
        public string IxdetorPatientId {
            get {
                return HashUtil.GetSha256Hash(_ixdetorPatientId, Constants.IxdetorPatientIdSalt);
            }
            set {
                // No null check here: assigning null throws NullReferenceException, which is why
                // DataAnonymizer fills PatientNumber and PatientCloudId before conversion.
                _ixdetorPatientId = value.ToLowerInvariant();
            }
        }
        private string _jallerixPatientId;
        public string JallerixPatientId {
            get {
                return HashUtil.GetSha256Hash(_jallerixPatientId, Constants.JallerixPatientIdSalt);
            }
            set {
                _jallerixPatientId = value.ToLowerInvariant();
            }
        }
        /// <summary>
        /// CountryCode, Gender, BirthDate and ExperienceLevel are returned unhashed.
        /// </summary>
        public string CountryCode { get ; set ; }
        public GenderType Gender { get; set; }
        public DateTime? BirthDate { get; set; }
        public ExperienceLevels ExperienceLevel { get; set; }
        public PatientExtendedInfoAnonymized ExtendedInfo { get; set; }
    }

    public class PatientExtendedInfoAnonymized {
        /// <summary>
        /// The fields start null. An ignored null assignment leaves them null, and the getter then
        /// returns null because GetSha256Hash passes null through.
        /// </summary>
        private string _leftHIID;
        /// <summary>
        /// Left and right share HearingInstrumentIdSalt, so one id on both ears gives equal
        /// digests; lowercasing makes the digest case-insensitive.
        /// </summary>
        public string LeftHIID {
            get {
                return HashUtil.GetSha256Hash(_leftHIID, Constants.HearingInstrumentIdSalt);
            }
            set {
                if(value != null) {
                    _leftHIID = value.ToLowerInvariant();
                }
            }
        }

        private string _rightHIID;
        public string RightHIID {
            get {
                return HashUtil.GetSha256Hash(_rightHIID, Constants.HearingInstrumentIdSalt);
            }
            set {
                if (value != null) {
                    _rightHIID = value.ToLowerInvariant();
                }
            }
        }

        private string _leftBtAddress;
        /// <summary>
        /// Same pattern with BleAddressSalt, so "AA:BB" and "aa:bb" hash alike.
        /// </summary>
        public string LeftBtAddress {
            get {
                return HashUtil.GetSha256Hash(_leftBtAddress, Constants.BleAddressSalt);
            }
            set {
                if (value != null) {
                    _leftBtAddress = value.ToLowerInvariant();
                }
            }
        }

        private string _rightBtAddress;
        public string RightBtAddress {
            get {
                return HashUtil.GetSha256Hash(_rightBtAddress, Constants.BleAddressSalt);
            }
            set {
                if (value != null) {
                    _rightBtAddress = value.ToLowerInvariant();
                }
            }
        }
    }
}
