/*
 * String constants naming the XML parts of the Gemini file format: host, version, patient name and
 * birth date, product, and audiograms with their conduction, loudness and comfort curves made of
 * frequency and intensity points.
 */
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal static class XmlTokens
	{
		#region Gemini file format
		public const string XmlHost = "XmlHost";
		public const string CreationDate = "CreationDate";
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
		/// The string value, not the constant's name, is what appears in the XML, so matching names
		/// must be spelled exactly as given here.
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
        /// The written name is "Product"; the constant's name differs from its value.
        /// </summary>
        public const string ProductElementName = "Product";
		#endregion
	}
}
