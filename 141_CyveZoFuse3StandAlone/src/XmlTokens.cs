/*
 * Named string constants covering audiograms and their points, masking and response flags, patient
 * names and birth date, product, session notes, version numbers and in-situ settings. As const
 * fields, their values are copied into each caller at compile time, so a changed value reaches
 * other assemblies only when they are recompiled.
 */
namespace CyveZo.Fuse3.StandAlone
{
    public static class XmlTokens
    {
        public const string XmlHost = "XmlHost";
        public const string Audiograms = "Audiograms";
        public const string Audiogram = "Audiogram";
        public const string MajorVersion = "MajorVersion";
        public const string MinorVersion = "MinorVersion";
        public const string Patient = "Patient";
        public const string FittingData = "FittingData";
        public const string EarSide = "EarSide";
        public const string AirConduction = "AirConduction";
        public const string InSituAirConduction = "InSituAirConduction";
        public const string BoneConduction = "BoneConduction";
        public const string LoudnessDiscomfort = "LoudnessDiscomfort";
        /// <summary>
        /// The value is spelled InSitueLoudnessDiscomfort, unlike the field name, and callers get
        /// the value as written.
        /// </summary>
        public const string InSituLoudnessDiscomfort = "InSitueLoudnessDiscomfort";
        public const string MostComfortable = "MostComfortable";
        public const string Point = "Point";
        public const string Frequency = "Frequency";
        public const string Intensity = "Intensity";
        public const string MaskingIntensity = "MaskingIntensity";
        public const string IsMasked = "IsMasked";
        public const string IsNoResponse = "IsNoResponse";
        public const string FirstName = "FirstName";
        public const string MiddleName = "MiddleName";
        public const string LastName = "LastName";
        public const string BirthDate = "BirthDate";
        /// <summary>
        /// The field is named ProductElementName but its value is "Product".
        /// </summary>
        public const string ProductElementName = "Product";
        public const string CreationDate = "CreationDate";
        public const string Others = "Others";
        public const string InSituSettings = "InSituSettings";
        public const string UsingInSituAC = "UsingInSituAC";
        public const string SessionNotes = "SessionNotes";
        public const string SessionNotesSubject = "SessionNotesSubject";
        public const string PatientNumber = "PatientNumber";
    }
}
