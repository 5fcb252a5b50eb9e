/*
 * Serializable extended patient info. PatientSerializable's full constructor fills it by
 * deserializing a JSON string into this class.
 */
using System;
using CyveZo.XPlatform.PatientDataSerializable.Interfaces;

namespace CyveZo.XPlatform.PatientDataSerializable
{
    [Serializable]
    public class PatientExtendedInfoSerializable : IPatientExtendedInfoSerializable
    {
        public uint LastFittedId { get; set; }

        public string LeftHIID { get; set; }

        public string RightHIID { get; set; }

        public string LeftBtAddress { get; set; }

        public string RightBtAddress { get; set; }
    }
}
