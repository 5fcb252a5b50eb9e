namespace CyveZo.Fuse2.HostData.FittingDataSerialization
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	#region DFSClasses

	/// <summary>
	/// Class to define an ADL datapoint in DFS.
	/// </summary>
	[Serializable]
	public class SerializableADLDataPoint
	{
		/// <summary>
		/// Gets or sets the HI position in the ADL datapoint.
		/// </summary>
		[XmlAttribute("HI")]
		public int HIPosition { get; set; }

		/// <summary>
		/// Gets or sets the Description of the ADL datapoint.
		/// </summary>
		[XmlAttribute("D")]
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the PointID of the ADL datapoint.
		/// </summary>
		[XmlAttribute("PT")]
		public string PointID { get; set; }

		/// <summary>
		/// Gets or sets the Y-value of the ADL datapoint.
		/// </summary>
		[XmlAttribute("Y")]
		public int YValue { get; set; }

		/// <summary>
		/// Initializes a new instance of the SerializableADLDataPoint class.
		/// </summary>
		public SerializableADLDataPoint()
		{
		}

		/// <summary>
		/// Initializes a new instance of the SerializableADLDataPoint class.
		/// </summary>
		/// <param name="hiPosition">The HI position of the datapoint.</param>
		/// <param name="description">The description of the datapoint.</param>
		/// <param name="adlDataPointId">The datapoint ID of the datapoint.</param>
		/// <param name="yVal">The Y-value of the datapoint.</param>
		public SerializableADLDataPoint(int hiPosition, string description, string adlDataPointId, int yVal)
		{
			HIPosition = hiPosition;
			Description = description;
			PointID = adlDataPointId;
			YValue = yVal;
		}
	}

	/// <summary>
	/// Class to define ADL parameters in DFS.
	/// </summary>
	[Serializable]
	public class SerializableADLParameter
	{
		/// <summary>
		/// Gets or sets the name of the ADL parameter.
		/// </summary>
		[XmlAttribute("Name")]
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the SerializableADLDataPoint collection.
		/// </summary>
		[XmlElement("D")]
		public ObservableCollection<SerializableADLDataPoint> ADLDataPoints { get; set; }

		/// <summary>
		/// Initializes a new instance of the SerializableADLParameter class.
		/// </summary>
		public SerializableADLParameter()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SerializableADLParameter class.
		/// </summary>
		/// <param name="name">The name of the ADL parameter.</param>
		public SerializableADLParameter(string name)
		{
			this.Name = name;
			// Non-null by default so callers can add points at once. Deserialization appends into
			// this collection.
			this.ADLDataPoints = new ObservableCollection<SerializableADLDataPoint>();
		}
	}
	#endregion

	/// <summary>
	/// Class to define the base FittingData object model.
	/// </summary>
	[Serializable]
	public class FittingData
	{
		/// <summary>
		/// Gets or sets the MajorVersion.
		/// </summary>
		[XmlAttribute("MajorVersion")]
		public double MajorVersion { get; set; }

		/// <summary>
		/// Gets or sets the MinorVersion.
		/// </summary>
		[XmlAttribute("MinorVersion")]
		public double MinorVersion { get; set; }

		/// <summary>
		/// Gets or sets the Active Products data.
		/// </summary>
		[XmlElement("Product")]
		public ObservableCollection<ActiveProductElement> ActiveProducts { get; set; }

		/// <summary>
		/// Gets or sets the Questions data.
		/// </summary>
		[XmlElement("Questions")]
		public Questions Questions { get; set; }

		/// <summary>
		/// Gets or sets the Others data.
		/// </summary>
		[XmlElement("Others")]
		public Others Others { get; set; }

		/// <summary>
		/// Initializes a new instance of the FittingData class.
		/// </summary>
		public FittingData()
		{
			// New instances always have a non-null products collection, Questions and Others.
			// Deserialization may overwrite them, and FittingDataFactory still null-checks
			// Questions and Others.
			this.ActiveProducts = new ObservableCollection<ActiveProductElement>();
			this.Questions = new Questions();
			this.Others = new Others();
		}
	}
}
