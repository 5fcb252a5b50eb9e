using System.Collections.Generic;
using System.Xml.Serialization;

namespace DRANOZA.Fitting.Preferences
{
	/// <summary>
	/// Defines the <see cref="PreferenceSource" />
	/// </summary>
	[XmlRoot("Root")]
	[XmlInclude(typeof(RulePrefValue))]
	public class PreferenceSource
	{
		/// <summary>
		/// Gets or sets the Version
		/// </summary>
		[XmlElement("Version")]
		public PrefVersion Version { get; set; } = new PrefVersion();

		/// <summary>
		/// Gets or sets the Preferences
		/// </summary>
		[XmlArray("Preferences"), XmlArrayItem(ElementName = "Pref")]
		public List<Preference> Preferences { get; set; } = new List<Preference>();
	}

	/// <summary>
	/// Defines the <see cref="PrefVersion" />
	/// </summary>
	public class PrefVersion
	{
		/// <summary>
		/// Gets or sets the Major
		/// </summary>
		[XmlAttribute("Major")]
		public int Major { get; set; }

		/// <summary>
		/// Gets or sets the Minor
		/// </summary>
		[XmlAttribute("Minor")]
		public int Minor
		{ get; set; }

		/// <summary>
		/// Gets or sets the DataVersion
		/// </summary>
		[XmlAttribute("DataVersion")]
		public int DataVersion
		{ get; set; }
	}
}
