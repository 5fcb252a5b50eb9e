namespace DRANOZA.Fitting.Preferences
{
	using CyveZo.XPlatform.Common;
	using CyveZo.XPlatform.FittingRules.Interfaces;
	using System.Runtime.Serialization;

	/// <summary>
	/// Defines the <see cref="PreferenceTransducer" />
	/// </summary>
	[DataContract(Name = "PreferenceTransducer", Namespace = Constants.PEDIATRICS_NAMESPACE)]
	public class PreferenceTransducer : IPreferenceTransducer
	{
		/// <summary>
		/// Gets or sets the StringID
		/// </summary>
		[DataMember]
		public string StringID
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the Transducer
		/// </summary>
		[DataMember]
		public Transducer? Transducer
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the Name
		/// </summary>
		[IgnoreDataMember]
		public ObjectName Name
		{
			get; set;
		}
	}

	/// <summary>
	/// Defines the <see cref="PreferenceFilePaths" />
	/// </summary>
	public class PreferenceFilePaths
	{
		/// <summary>
		/// Gets or sets the Market
		/// </summary>
		public string Market
		{ get; set; }

		/// <summary>
		/// Gets or sets the User
		/// </summary>
		public string User
		{ get; set; }

		/// <summary>
		/// Gets or sets the Machine
		/// </summary>
		public string Machine
		{ get; set; }

		/// <summary>
		/// Gets or sets the Pediatrics
		/// </summary>
		public string Pediatrics
		{ get; set; }

		/// <summary>
		/// Gets or sets the Pediatrics2
		/// </summary>
		public string Pediatrics2
		{ get; set; }
	}
}
