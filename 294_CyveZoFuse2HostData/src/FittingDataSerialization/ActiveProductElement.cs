namespace CyveZo.Fuse2.HostData.FittingDataSerialization
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	using global::CyveZo.XPlatform.Common;

	using Environment = global::DRANOZA.Patients.Interfaces.Data.Serialization.Product.Environment;
	using LegacyFeature = global::DRANOZA.Patients.Interfaces.Data.Serialization.Product.LegacyFeature;

	/// <summary>
	/// Class to define the Product part of the FittingData object model: the fitted product of one ear.
	/// </summary>
	[Serializable]
	[XmlRoot("Product")]
	public class ActiveProductElement
	{
		/// <summary>
		/// Gets or sets the product ID.
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the ear side of the product.
		/// </summary>
		[XmlAttribute("EarSide")]
		public EarSide EarSide { get; set; }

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
		/// Gets or sets the serial number.
		/// </summary>
		[XmlAttribute("SerialNumber")]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Gets or sets the network address.
		/// </summary>
		[XmlAttribute("NetworkAddress")]
		public int NetworkAddress { get; set; }

		/// <summary>
		/// Gets or sets the network address of the other ear's product.
		/// </summary>
		[XmlAttribute("OtherNetworkAddress")]
		public int OtherNetworkAddress { get; set; }

		/// <summary>
		/// Gets or sets the number of Satisfy steps per day.
		/// </summary>
		[XmlAttribute("SatisfyPerDay")]
		public int SatisfyPerDay { get; set; }

		/// <summary>
		/// Gets or sets the Satisfy duration period.
		/// </summary>
		[XmlAttribute("SatisfyDurationPeriod")]
		public int SatisfyDurationPeriod { get; set; }

		/// <summary>
		/// Gets or sets the programs.
		/// </summary>
		[XmlArray("Programs")]
		[XmlArrayItem("Program")]
		public ObservableCollection<ProgramData> Programs { get; set; }

		/// <summary>
		/// Gets or sets the accessory programs.
		/// </summary>
		[XmlArray("AccessoryPrograms")]
		[XmlArrayItem("Program")]
		public ObservableCollection<ProgramData> AccessoryPrograms { get; set; }

		/// <summary>
		/// Gets or sets the hearing instrument features.
		/// </summary>
		[XmlArray("HIFeatures")]
		[XmlArrayItem("Feature")]
		public ObservableCollection<LegacyFeature> Features { get; set; }

		/// <summary>
		/// Initializes a new instance of the ActiveProductElement class.
		/// </summary>
		public ActiveProductElement()
		{
			this.Programs = new ObservableCollection<ProgramData>();
			this.AccessoryPrograms = new ObservableCollection<ProgramData>();
			this.Features = new ObservableCollection<LegacyFeature>();
		}
	}

	/// <summary>
	/// Class to define one program of a product.
	/// </summary>
	[Serializable]
	public class ProgramData
	{
		/// <summary>
		/// Gets or sets the environment of the program.
		/// </summary>
		[XmlElement("Environment")]
		public Environment Environment { get; set; }

		/// <summary>
		/// Gets or sets the fitting rule of the program.
		/// </summary>
		[XmlElement("FittingRule")]
		public FittingRuleData FittingRule { get; set; }

		/// <summary>
		/// Gets or sets the MPO points.
		/// </summary>
		[XmlArray("MPO")]
		[XmlArrayItem("Pair")]
		public ObservableCollection<Pair> MPO { get; set; }

		/// <summary>
		/// Gets or sets the gains.
		/// </summary>
		[XmlElement("Gains")]
		public Gains Gains { get; set; }

		/// <summary>
		/// Gets or sets the Satisfy start gains.
		/// </summary>
		[XmlElement("SatisfyStartGains")]
		public Gains SatisfyStartGains { get; set; }

		/// <summary>
		/// Gets or sets the program slot (Location).
		/// </summary>
		[XmlAttribute("Location")]
		public int ProgramIndex { get; set; }

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		[XmlAttribute("DisplayName")]
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets whether the program's gains follow the master program (auto relate).
		/// </summary>
		[XmlAttribute("AutoRelate")]
		public bool AutoRelate { get; set; }

		/// <summary>
		/// Initializes a new instance of the ProgramData class.
		/// </summary>
		public ProgramData()
		{
			this.MPO = new ObservableCollection<Pair>();
		}
	}

	/// <summary>
	/// Class to define the fitting rule of a program.
	/// </summary>
	[Serializable]
	public class FittingRuleData
	{
		/// <summary>
		/// Gets or sets the fitting rule ID.
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the ID of the rule's base type.
		/// </summary>
		[XmlAttribute("BaseTypeId")]
		public string BaseTypeId { get; set; }

		/// <summary>
		/// Gets or sets the offsets.
		/// </summary>
		[XmlElement("Offsets")]
		public Offsets Offsets { get; set; }
	}

	/// <summary>
	/// Class to define the fitting rule offsets, one DBLevel per input level.
	/// </summary>
	[Serializable]
	public class Offsets
	{
		/// <summary>
		/// Gets or sets the levels.
		/// </summary>
		[XmlElement("DBLevel")]
		public ObservableCollection<DBLevel> DBLevel { get; set; }

		/// <summary>
		/// Initializes a new instance of the Offsets class.
		/// </summary>
		public Offsets()
		{
			this.DBLevel = new ObservableCollection<DBLevel>();
		}
	}

	/// <summary>
	/// Class to define gains, one DBLevel per input level.
	/// </summary>
	[Serializable]
	public class Gains
	{
		/// <summary>
		/// Gets or sets the levels.
		/// </summary>
		[XmlElement("DBLevel")]
		public ObservableCollection<DBLevel> DBLevel { get; set; }

		/// <summary>
		/// Initializes a new instance of the Gains class.
		/// </summary>
		public Gains()
		{
			this.DBLevel = new ObservableCollection<DBLevel>();
		}
	}

	/// <summary>
	/// Class to define the frequency points of one input level.
	/// </summary>
	[Serializable]
	public class DBLevel
	{
		/// <summary>
		/// Gets or sets the input level name.
		/// </summary>
		[XmlAttribute("Level")]
		public string Level { get; set; }

		/// <summary>
		/// Gets or sets the points.
		/// </summary>
		[XmlElement("Pair")]
		public ObservableCollection<Pair> Pairs { get; set; }

		/// <summary>
		/// Initializes a new instance of the DBLevel class.
		/// </summary>
		public DBLevel()
			: this(string.Empty)
		{
		}

		/// <summary>
		/// Initializes a new instance of the DBLevel class.
		/// </summary>
		/// <param name="level">The input level name.</param>
		public DBLevel(string level)
		{
			this.Level = level;
			this.Pairs = new ObservableCollection<Pair>();
		}
	}

	/// <summary>
	/// Class to define one frequency point.
	/// </summary>
	[Serializable]
	public class Pair
	{
		/// <summary>
		/// Gets or sets the frequency.
		/// </summary>
		[XmlAttribute("Frequency")]
		public int Frequency { get; set; }

		/// <summary>
		/// Gets or sets the level in dB.
		/// </summary>
		[XmlAttribute("Db")]
		public double Db { get; set; }

		/// <summary>
		/// Initializes a new instance of the Pair class.
		/// </summary>
		public Pair()
		{
		}

		/// <summary>
		/// Initializes a new instance of the Pair class.
		/// </summary>
		/// <param name="frequency">The frequency.</param>
		/// <param name="db">The level in dB.</param>
		public Pair(int frequency, double db)
		{
			this.Frequency = frequency;
			this.Db = db;
		}
	}
}
