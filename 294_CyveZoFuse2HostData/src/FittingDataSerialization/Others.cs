namespace CyveZo.Fuse2.HostData.FittingDataSerialization
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	using global::CyveZo.Fuse3.DomainSupport;
	using global::CyveZo.Fuse3.Shared.Common;
	using global::CyveZo.XPlatform.Common;
	using global::CyveZo.XPlatform.FittingRules.Interfaces;

	using AccessoryData = global::DRANOZA.Patients.Interfaces.Data.Serialization.Others.AccessoryData;
	using AudiogramMeasurement = global::DRANOZA.Patients.Interfaces.Data.Serialization.Others.AudiogramMeasurement;
	using CloudPatientData = global::DRANOZA.Patients.Interfaces.Data.Serialization.Others.CloudPatientData;
	using FittingRuleParameterData = global::DRANOZA.Patients.Interfaces.Data.Serialization.Product.FittingRuleParameterData;
	using InsituSettings = global::DRANOZA.Patients.Interfaces.Data.Serialization.Others.InsituSettings;

	/// <summary>
	/// Class to define the Others part of the FittingData object model: what the session holds
	/// besides the products and the questions.
	/// </summary>
	[Serializable]
	[XmlRoot("Others")]
	public class Others
	{
		/// <summary>
		/// Gets or sets the accessories.
		/// </summary>
		[XmlArray("Accessories")]
		[XmlArrayItem("Accessory")]
		public ObservableCollection<AccessoryData> Accessories { get; set; }

		/// <summary>
		/// Gets or sets the left replacement program data.
		/// </summary>
		[XmlElement("LeftDummyProgramData")]
		public DummyProgramData LeftDummyProgramData { get; set; }

		/// <summary>
		/// Gets or sets the right replacement program data.
		/// </summary>
		[XmlElement("RightDummyProgramData")]
		public DummyProgramData RightDummyProgramData { get; set; }

		/// <summary>
		/// Gets or sets the fitting rule parameters.
		/// </summary>
		[XmlArray("FittingRule")]
		[XmlArrayItem("FittingRuleParameter")]
		public ObservableCollection<FittingRuleParameterData> FittingRules { get; set; }

		/// <summary>
		/// Gets or sets the in-situ settings.
		/// </summary>
		[XmlElement("InSituSettings")]
		public ObservableCollection<InsituSettings> InSituSettings { get; set; }

		/// <summary>
		/// Gets or sets the measurement data.
		/// </summary>
		[XmlElement("MeasurementData")]
		public MeasurementData MeasurementData { get; set; }

		/// <summary>
		/// Gets or sets the ADLs.
		/// </summary>
		[XmlElement("ADLs")]
		public ObservableCollection<ADL> ADLs { get; set; }

		/// <summary>
		/// Gets or sets the cloud patient data.
		/// </summary>
		[XmlElement("CloudPatientData")]
		public CloudPatientData CloudData { get; set; }

		/// <summary>
		/// Gets or sets the next visit date.
		/// </summary>
		[XmlElement("NextVisitDate")]
		public DateTime? NextVisitDate { get; set; }

		/// <summary>
		/// Gets or sets the fitting type.
		/// </summary>
		[XmlElement("FittingType")]
		public FittingTypes FittingType { get; set; }

		/// <summary>
		/// Gets or sets the right CROS/BiCROS mode.
		/// </summary>
		[XmlElement("RightCrosBiCrosMode")]
		public CrosBiCrosModes RightCrosBiCrosMode { get; set; }

		/// <summary>
		/// Gets or sets the left CROS/BiCROS mode.
		/// </summary>
		[XmlElement("LeftCrosBiCrosMode")]
		public CrosBiCrosModes LeftCrosBiCrosMode { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether speech in noise is enabled on the right.
		/// </summary>
		[XmlElement("RightIsSpeechInNoiseEnabled")]
		public bool RightIsSpeechInNoiseEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether speech in noise is enabled on the left.
		/// </summary>
		[XmlElement("LeftIsSpeechInNoiseEnabled")]
		public bool LeftIsSpeechInNoiseEnabled { get; set; }

		/// <summary>
		/// Gets or sets the coupler type.
		/// </summary>
		[XmlAttribute("CouplerConfig")]
		public CouplerTypes CouplerType { get; set; }

		/// <summary>
		/// Gets or sets the fitting rules of each side.
		/// </summary>
		[XmlArray("FittingRules")]
		[XmlArrayItem("FittingRuleData")]
		public ObservableCollection<DataFittingRule> FittingRulesData { get; set; }

		/// <summary>
		/// Gets or sets the stimulus type.
		/// </summary>
		[XmlAttribute("StimulusType1")]
		public StimulusTypes StimulusType { get; set; }

		/// <summary>
		/// Gets or sets the left audiogram XML.
		/// </summary>
		[XmlElement("AudiogramLeft")]
		public string AudiogramLeft { get; set; }

		/// <summary>
		/// Gets or sets the right audiogram XML.
		/// </summary>
		[XmlElement("AudiogramRight")]
		public string AudiogramRight { get; set; }

		/// <summary>
		/// Gets or sets the right lock count.
		/// </summary>
		[XmlElement("LockCountRight")]
		public sbyte LockCountRight { get; set; }

		/// <summary>
		/// Gets or sets the right PIN code trial saved date.
		/// </summary>
		[XmlElement("PinCodeTrialSavedDateRight")]
		public uint PinCodeTrialSavedDateRight { get; set; }

		/// <summary>
		/// Gets or sets the left lock count.
		/// </summary>
		[XmlElement("LockCountLeft")]
		public sbyte LockCountLeft { get; set; }

		/// <summary>
		/// Gets or sets the left PIN code trial saved date.
		/// </summary>
		[XmlElement("PinCodeTrialSavedDateLeft")]
		public uint PinCodeTrialSavedDateLeft { get; set; }

		/// <summary>
		/// Gets or sets the left receiver data.
		/// </summary>
		[XmlElement("LeftReceiverData")]
		public DetectableReceiverData LeftReceiverData { get; set; }

		/// <summary>
		/// Gets or sets the right receiver data.
		/// </summary>
		[XmlElement("RightReceiverData")]
		public DetectableReceiverData RightReceiverData { get; set; }

		/// <summary>
		/// Gets or sets the communication device type.
		/// </summary>
		[XmlAttribute("CommunicationDeviceType")]
		public CommunicationDeviceTypes CommunicationDeviceType { get; set; }

		/// <summary>
		/// Gets or sets the gain clamping flag ("0" or "1").
		/// </summary>
		[XmlAttribute("UseGainClamping")]
		public string UseGainClamping { get; set; }

		/// <summary>
		/// Gets or sets the binaural correction.
		/// </summary>
		[XmlAttribute("BinauralCorrection")]
		public short BinauralCorrection { get; set; }

		/// <summary>
		/// Gets or sets the session notes.
		/// </summary>
		[XmlAttribute("SessionNotes")]
		public string SessionNotes { get; set; }

		/// <summary>
		/// Gets or sets the session notes subject.
		/// </summary>
		[XmlAttribute("SessionNotesSubject")]
		public string SessionNotesSubject { get; set; }

		/// <summary>
		/// Gets or sets the target percentage.
		/// </summary>
		[XmlAttribute("TargetPercentage")]
		public TargetPercentage TargetPercentageValue { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether UCL is used.
		/// </summary>
		[XmlAttribute("UseUCL")]
		public bool UseUCL { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether bone conduction is used.
		/// </summary>
		[XmlAttribute("UseBoneConduction")]
		public bool UseBoneConduction { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the RECD snackbar is not shown.
		/// </summary>
		[XmlAttribute("DoNotShowRECDSnackbar")]
		public bool DoNotShowRECDSnackbar { get; set; }

		/// <summary>
		/// Initializes a new instance of the Others class.
		/// </summary>
		public Others()
		{
			this.MeasurementData = new MeasurementData();
			this.FittingRulesData = new ObservableCollection<DataFittingRule>();
		}
	}

	/// <summary>
	/// Class to define the data of a replacement program.
	/// </summary>
	[Serializable]
	public class DummyProgramData
	{
		/// <summary>
		/// Gets or sets the features.
		/// </summary>
		[XmlElement("Features")]
		public List<Feature> Features { get; set; }

		/// <summary>
		/// Gets or sets the responses.
		/// </summary>
		[XmlElement("Gains")]
		public Gains Responses { get; set; }

		/// <summary>
		/// Gets or sets the ear side.
		/// </summary>
		[XmlAttribute("EarSide")]
		public EarSide Side { get; set; }

		/// <summary>
		/// Gets or sets the program index.
		/// </summary>
		[XmlAttribute("Location")]
		public int ProgramIndex { get; set; }

		/// <summary>
		/// Gets or sets the environment ID.
		/// </summary>
		[XmlAttribute("EnvironmentId")]
		public int EnvironmentId { get; set; }
	}

	/// <summary>
	/// Class to define the measurement data.
	/// </summary>
	[Serializable]
	public class MeasurementData
	{
		/// <summary>
		/// Gets or sets the audiogram measurement.
		/// </summary>
		[XmlElement("AudiogramMeasurement")]
		public AudiogramMeasurement AudiogramMeasurement { get; set; }

		/// <summary>
		/// Gets or sets the RECDs.
		/// </summary>
		[XmlElement("RECD")]
		public ObservableCollection<RECDREUG> RECDs { get; set; }

		/// <summary>
		/// Gets or sets the REUGs.
		/// </summary>
		[XmlElement("REUG")]
		public ObservableCollection<RECDREUG> REUGs { get; set; }

		/// <summary>
		/// Initializes a new instance of the MeasurementData class.
		/// </summary>
		public MeasurementData()
		{
			this.RECDs = new ObservableCollection<RECDREUG>();
			this.REUGs = new ObservableCollection<RECDREUG>();
		}
	}

	/// <summary>
	/// Class to define one RECD or REUG curve.
	/// </summary>
	[Serializable]
	public class RECDREUG
	{
		/// <summary>
		/// Gets or sets the measured curve.
		/// </summary>
		[XmlElement("Pair")]
		public ObservableCollection<Pair> MeasuredCurve { get; set; }

		/// <summary>
		/// Gets or sets the ear side.
		/// </summary>
		[XmlAttribute("EarSide")]
		public EarSide EarSide { get; set; }

		/// <summary>
		/// Gets or sets the transducer.
		/// </summary>
		[XmlAttribute("Transducer")]
		public string Transducer { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the measured curve is used.
		/// </summary>
		[XmlAttribute("UsingMeasured")]
		public bool UsingMeasured { get; set; }

		/// <summary>
		/// Gets or sets the creation date.
		/// </summary>
		[XmlAttribute("CreationDate")]
		public string CreationDate { get; set; }
	}

	/// <summary>
	/// Class to define the fitting rule of one side.
	/// </summary>
	[Serializable]
	public class DataFittingRule
	{
		/// <summary>
		/// Gets or sets the ear side.
		/// </summary>
		[XmlAttribute("Side")]
		public EarSide Side { get; set; }

		/// <summary>
		/// Gets or sets the fitting rule ID.
		/// </summary>
		[XmlAttribute("ID")]
		public string ID { get; set; }

		/// <summary>
		/// Gets or sets the rule's base type.
		/// </summary>
		[XmlAttribute("BaseTypeId")]
		public FittingRuleTypes BaseTypeId { get; set; }

		/// <summary>
		/// Gets or sets the offsets of a custom rule.
		/// </summary>
		[XmlArray("Offsets")]
		[XmlArrayItem("SoundInputLevel")]
		public List<SoundInputLevel> Offsets { get; set; }

		/// <summary>
		/// Initializes a new instance of the DataFittingRule class.
		/// </summary>
		public DataFittingRule()
		{
		}

		/// <summary>
		/// Initializes a new instance of the DataFittingRule class.
		/// </summary>
		/// <param name="id">The fitting rule ID.</param>
		/// <param name="baseTypeId">The rule's base type.</param>
		public DataFittingRule(string id, FittingRuleTypes baseTypeId)
		{
			this.ID = id;
			this.BaseTypeId = baseTypeId;
		}
	}

}
