using NLog;
using CyveZo.Ratatosk.DeviceUpdate;
using CyveZo.Ratatosk.Helpers;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Environment;
using CyveZo.Ratatosk.Product.Specialized;
using CyveZo.Ratatosk.Product.Specialized.LayoutItems;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace CyveZo.Ratatosk.Production
{
	/// <summary>
	/// Helper for setup up a Hearing Instrument
	/// </summary>
	public static class HearingInstrumentHelper
	{
		/// <summary>
		/// The Logger
		/// </summary>
		private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Helpers");

		#region ProgressEvent

		/// <summary>
		/// EventArgs for events reporting the progress of the setup-process
		/// </summary>
		public class HearingInstrumentProgressEvent : EventArgs
		{
			/// <summary>
			/// What step are we on?
			/// </summary>
			public string Name
			{
				get; private set;
			}

			/// <summary>
			/// How many steps are there in total?
			/// </summary>
			public int Total
			{
				get; private set;
			}

			/// <summary>
			/// How many have been completed so far?
			/// </summary>
			public int Current
			{
				get; private set;
			}

			/// <summary>
			/// Creates a new event-information object
			/// </summary>
			internal HearingInstrumentProgressEvent(string stepName, int total, int current)
			{
				Name = stepName;
				Total = total;
				Current = current;
			}
		}

		/// <summary>
		/// When settings up the HI the events ProgressEventHandler will fire to signal the progress of the operation
		/// </summary>
		public static event EventHandler<HearingInstrumentProgressEvent> ProgressEventHandler;
		#endregion

		#region FinishedEvent

		/// <summary>
		/// Event-arguments for the finished event
		/// </summary>
		public class HearingInstrumentSetupDoneEvent : EventArgs
		{
			/// <summary>
			/// Where the programs set-up?
			/// </summary>
			public bool Programs
			{
				get; private set;
			}

			/// <summary>
			/// Was the features-data and environment data built?
			/// </summary>
			public bool Features
			{
				get; private set;
			}

			/// <summary>
			/// Was the environment data built?
			/// </summary>
			public bool Environment
			{
				get; private set;
			}

			/// <summary>
			/// Creates a new event-arguments structure
			/// </summary>
			internal HearingInstrumentSetupDoneEvent(bool programsCreated, bool featureBuilt, bool environmentBuilt)
			{
				Programs = programsCreated;
				Features = featureBuilt;
				Environment = environmentBuilt;
			}
		}

		/// <summary>
		/// The event HearingInstrumentHelper.FinishedEventHandler is fired whenever HearingInstrumentHelper.SetupProduct(...) is done
		/// </summary>
		public static event EventHandler<HearingInstrumentSetupDoneEvent> FinishedEventHandler;
		#endregion //FinishedEvent

		#region SetupConfiguration

		/// <summary>
		/// Configuration of the setup-process
		/// </summary>
		public class HearingInstrumentSetupConfiguration
		{
			private string _patientName;
			private const int MAX_PATIENT_NAME_LENGTH = 22;

			/// <summary>
			/// Creates a configuration with the default settings
			/// </summary>
			public HearingInstrumentSetupConfiguration()
			{
				DoCreatePrograms = true;
				DoFeatureBuilding = true;
				DoEnvironmentBuilding = true;
				DoAssignExternalStreamingMicToBTBandSAS = false;
				DoCreateFeatureDataLog = false;
				FeatureDataLogFileName = "FeatureDataDump.log";
				PerformPreFit = false;
				PerformPrePaired = false;
			}

			/// <summary>
			/// Should the programs be created?
			/// </summary>
			public bool DoCreatePrograms
			{
				get; set;
			}

			/// <summary>
			/// The patient name, cut to at most 22 characters
			/// </summary>
			public string PatientName
			{
				get
				{
					return _patientName;
				}
				set
				{
					// Names longer than 22 characters keep only their first 22 characters. Null
					// and shorter names are stored unchanged.
					_patientName = value != null && value.Length > MAX_PATIENT_NAME_LENGTH ? value.Substring(0, MAX_PATIENT_NAME_LENGTH) : value;
				}
			}

			/// <summary>
			/// Should the feature data be built?
			/// </summary>
			public bool DoFeatureBuilding
			{
				get; set;
			}

			/// <summary>
			/// Should the environment data be built?
			/// </summary>
			public bool DoEnvironmentBuilding
			{
				get; set;
			}

			/// <summary>
			/// Should the external streaming mic be assigned to the second and third auto program?
			/// </summary>
			public bool DoAssignExternalStreamingMicToBTBandSAS
			{
				get; set;
			}

			/// <summary>
			/// Should a log of the feature data be written?
			/// </summary>
			public bool DoCreateFeatureDataLog
			{
				get; set;
			}

			/// <summary>
			/// The file name of the feature data log
			/// </summary>
			public string FeatureDataLogFileName
			{
				get; set;
			}

			/// <summary>
			/// Should the HI be put in the PreFit-State?
			/// </summary>
			public bool PerformPreFit
			{
				get; set;
			}

			/// <summary>
			/// Should the HI be put in the PrePaired-State?
			/// </summary>
			public bool PerformPrePaired
			{
				get; set;
			}
		}
		#endregion //SetupConfiguration

		/// <summary>
		/// Creates a hearing-instrument using the information from a manifest
		/// </summary>
		[Obsolete]
		public static HearingInstrument CreateFromManifestFile(string hearingInstrumentManifestFile)
		{
			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace("HearingInstrumentHelper.CreateFromManifestFile:> hearingInstrumentManifestFile: " + hearingInstrumentManifestFile);
			}

			HearingInstrument retVal = CreateFromManifest(XElement.Load(hearingInstrumentManifestFile));
			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace($"{nameof(HearingInstrumentHelper)}.{nameof(CreateFromManifestFile)}:< hearinginstrument={retVal}");
			}
			return retVal;
		}

		/// <summary>
		/// Creates a hearing-instrument using the information from a manifest
		/// </summary>
		[Obsolete]
		public static HearingInstrument CreateFromManifest(XElement hearingInstrumentManifest)
		{
			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace("HearingInstrumentHelper.CreateFromManifest:> hearingInstrumentManifest: " + hearingInstrumentManifest?.ToString(SaveOptions.DisableFormatting));
			}

			if (hearingInstrumentManifest == null)
			{
				throw new ArgumentNullException("hearingInstrumentManifest", "The hearing instrument manifest cannot be null.");
			}

			var schemaSet = new XmlSchemaSet();
			schemaSet.Add("", XmlReader.Create(new StringReader(Properties.Resources.HiManifestSchema)));
			var doc = new XDocument();
			doc.Add(hearingInstrumentManifest);
			// Validation against the embedded schema runs before any attribute is read, so the
			// attribute lookups below can rely on the required attributes being present.
			doc.Validate(schemaSet, null);

			string hearingInstrumentName = hearingInstrumentManifest.Attribute("Name").Value;
			bool ignorePropertiesNotPresent = false;
			// The attribute is optional. When it is absent, unknown property names make the
			// manifest fail.
			if (hearingInstrumentManifest.Attribute("gnorePropertiesNotPresent") != null)
			{
				ignorePropertiesNotPresent = bool.Parse(hearingInstrumentManifest.Attribute("gnorePropertiesNotPresent").Value);
			}

			var device = Configuration.CreateInstance<HearingInstrument>(hearingInstrumentName);

			foreach (XElement program in hearingInstrumentManifest.Descendants("HearingInstrumentProgram"))
			{
				var presetType = (PresetType)Enum.Parse(typeof(PresetType), program.Attribute("PresetType").Value);
				var programType = (ProgramType)Enum.Parse(typeof(ProgramType), program.Attribute("ProgramType").Value);
				int presetNumber = int.Parse(program.Attribute("PresetNumber").Value);

				// A program entry with ProgramType Invalid writes its properties onto the
				// instrument's current program instead of creating a new one.
				HearingInstrumentProgram hiprogram = device.Program;

				if (programType != ProgramType.Invalid)
				{
					hiprogram = device.Programs.CreateProgram(programType);
					hiprogram.PresetType = presetType;
				}

				// Only the first HearingInstrumentProperties element of each program is read.
				foreach (var property in program.Descendants("HearingInstrumentProperties").ElementAt(0).Descendants("HearingInstumentProperty"))
				{
					// Read the property name
					string propertyName = property.Attribute("Name").Value;

					// Read the value
					string serializedValue = property.Value.Trim();

					// Is the property there?
					if (!hiprogram.Properties.Keys.Contains(propertyName))
					{
						if (!ignorePropertiesNotPresent)
						{
							throw new ArgumentException(string.Format("{0} not known on {1}", propertyName, programType));
						}
						continue;
					}

					//The property is there and ready for serialization
					var prop = hiprogram.Properties[propertyName];
					//Get the value-serializer for this kind of property
					var ser = ValueSerializer.CreateSerializer(prop.Type);
					//Deserialize the value and set it.
					prop.Value = ser.Deserialize(serializedValue);
				}
			}

			if (Logger != null && Logger.IsTraceEnabled)
			{
				Logger.Trace($"{nameof(HearingInstrumentHelper)}.{nameof(CreateFromManifest)}:< hearinginstrument={device}");
			}

			return device;
		}

		/// <summary>
		/// Manual presets 0 to 3 and non-manual presets 4 to 6 have fixed names. Any other
		/// combination gets placeholder names.
		/// </summary>
		private static string[] MapName(PresetType ptype, int number)
		{
			if (ptype != PresetType.NormalPreset)
			{
				switch (number)
				{
					case 4:
						return new string[] { "Auto Phone", "AP1", "AP2" };
					case 5:
						return new string[] { "Television", "Stereo", "Radio" };
					case 6:
						return new string[] { "Bluetooth", "Unknown", "Unknown" };
					default:
						break;
				}
				return new string[] { "UnknownA", "UA1", "UA2" };
			}

			switch (number)
			{
				case 0:
					return new string[] { "Normal", "Unknown", "Unknown" };
				case 1:
					return new string[] { "Restaurant", "Unknown", "Unknown" };
				case 2:
					return new string[] { "Music", "Unknown", "Unknown" };
				case 3:
					return new string[] { "Ambient", "Unknown", "Unknown" };
				default:
					break;
			}
			return new string[] { "Unknown", "Unknown", "Unknown" };
		}

		private static void FireProgressEvent(string message, int max, int completed)
		{
			// Progress outside 0..max is rejected with an exception, so callers must keep
			// completed within the budget computed for the enabled steps.
			if (completed < 0 || completed > max)
			{
				throw new ArgumentOutOfRangeException("completed");
			}
			// Both events are static, so every subscriber receives progress from every setup
			// running in the process. The sender is always null.
			if (ProgressEventHandler != null)
			{
				ProgressEventHandler(null, new HearingInstrumentProgressEvent(message, max, completed));
			}
		}

		/// <summary>
		/// Sets up everything on a HI, programs, features, everything.
		/// </summary>
		/// <param name="hearingInstrument">The HI to setup</param>
		[Obsolete("This method has been superseeded by HearingInstrumentHelper.SetUpProduct(HearingInstrument hearingInstrument, HearingInstrumentSetupConfiguration configuration)")]
		public static void SetUpProduct(
			HearingInstrument hearingInstrument,
			bool doCreatePrograms = true,
			bool doFeatureBuilding = true,
			bool doEnvironmentBuilding = true,
			bool doAssignExternalStreamingMicToBTBandSAS = false)
		{
			SetUpProduct(
				hearingInstrument,
				new HearingInstrumentSetupConfiguration()
				{
					DoCreatePrograms = doCreatePrograms,
					DoFeatureBuilding = doFeatureBuilding,
					DoEnvironmentBuilding = doEnvironmentBuilding,
					DoAssignExternalStreamingMicToBTBandSAS = doAssignExternalStreamingMicToBTBandSAS,
					DoCreateFeatureDataLog = false
				});
		}

		/// <summary>
		/// Sets up everything on a HI, programs, features, everything.
		/// </summary>
		/// <param name="hearingInstrument">The HI to setup</param>
		public static void SetUpProduct(
			HearingInstrument hearingInstrument)
		{
			SetUpProduct(
				hearingInstrument,
				new HearingInstrumentSetupConfiguration());
		}

		/// <summary>
		/// Sets up everything on a HI, programs, features, everything.
		/// </summary>
		/// <param name="hearingInstrument">The HI to setup</param>
		public static void SetUpProduct(
			HearingInstrument hearingInstrument,
			HearingInstrumentSetupConfiguration configuration)
		{
			SetUpProduct(hearingInstrument, configuration, null);
		}

		private static void SetUpProduct(
			HearingInstrument hearingInstrument,
			HearingInstrumentSetupConfiguration configuration,
			Action<IDeviceUpdatePackageUpdate> packageGenerationUpdates)
		{
			if (hearingInstrument == null)
			{
				throw new ArgumentNullException("hearingInstrument");
			}

			if (configuration == null)
			{
				throw new ArgumentNullException("configuration");
			}

			bool doFeatureBuilding = configuration.DoFeatureBuilding;
			bool doEnvironmentBuilding = configuration.DoEnvironmentBuilding;
			bool doCreatePrograms = configuration.DoCreatePrograms;
			string patientName = configuration.PatientName;
			bool performPreFit = configuration.PerformPreFit;
			bool performPrePaired = configuration.PerformPrePaired;

			// The progress budget is the sum of the enabled steps' weights: feature data 20,
			// environment data 10 and programs 70. With all three on it is 100; with only programs
			// on it is 70; with none on it is 0.
			int maxProgress = 20 * (doFeatureBuilding ? 1 : 0) + 10 * (doEnvironmentBuilding ? 1 : 0) + 70 * (doCreatePrograms ? 1 : 0);

			// Firmware locations are initialised for this instrument before any building step
			// runs.
			Configuration.InitFirmwareLocations(hearingInstrument.Name);

			int completed = 0;

			// Each optional step is preceded by an update callback. The callback is sent even when
			// the step itself is disabled.
			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforeFeatureDataBuilding,
						null));
			}

			if (doFeatureBuilding)
			{
				DoFeatureDataBuilding(hearingInstrument, configuration, ref completed, maxProgress);
			}

			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforeEnvironmentDataBuilding,
						null));
			}

			if (doEnvironmentBuilding)
			{
				DoEnvironmentDataBuilding(hearingInstrument, ref completed, maxProgress);
			}

			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforeCreateProgram,
						null));
			}

			if (doCreatePrograms)
			{
				SetupPrograms(hearingInstrument, configuration, ref completed, maxProgress, patientName);
			}

			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforePerformPreFit,
						null));
			}

			//Update GNLastFittedId in GattDatabase so the device will enter PreFit-State
			if (performPreFit)
			{
				PerformPreFit(hearingInstrument);
			}

			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforePerformPrePair,
						null));
			}

			//Generate new other bd address so the device will enter prepaired-state
			if (performPrePaired)
			{
				PerformPrePair(hearingInstrument);
			}

			if (packageGenerationUpdates != null)
			{
				packageGenerationUpdates(
					new DeviceUpdatePackageUpdate(
						hearingInstrument,
						DevicePackageUpdateStep.BeforeScenarioSelection,
						null));
			}

			//If all went well, fire finished with setup-status
			if (FinishedEventHandler != null)
			{
				FinishedEventHandler(null, new HearingInstrumentSetupDoneEvent(doCreatePrograms, doFeatureBuilding, doEnvironmentBuilding));
			}
		}

		public static DeviceUpdatePackage CreateDfuPackage(
			HearingInstrument hearingInstrument,
			Scenario scenario)
		{
			return CreateDfuPackage(hearingInstrument, scenario, null, null);
		}

		public static DeviceUpdatePackage CreateDfuPackage(
			HearingInstrument hearingInstrument,
			Scenario scenario,
			Action<IDeviceUpdatePackageUpdate> packageGenerationUpdates,
			HearingInstrumentSetupConfiguration hearingInstrumentSetupConfiguration = null)
		{
			if (hearingInstrument == null)
			{
				throw new ArgumentNullException("hearingInstrument");
			}

			// Outside the Production stage a package can only be built when the layout has a
			// GattDatabaseStatic item.
			if (hearingInstrument.StageEnum != Stages.Production && !hearingInstrument.StorageLayout.LayoutItems.ContainsKey("GattDatabaseStatic"))
			{
				throw new LayoutException("GattDatabaseStatic element is missing from the Storage Layout");
			}

			// This is the default certificate item. A scenario command that returns a non-empty
			// name replaces it.
			string certificateItemName = "DSPFlashCertificate";

			if (hearingInstrument.Program.Blackboard.Commands.ContainsKey("ScenarioConfiguration.GetDfuCertificateItemName"))
			{
				string certName = hearingInstrument.Program.Blackboard.Commands["ScenarioConfiguration.GetDfuCertificateItemName"].Invoke(scenario).ToString();
				if (!certName.IsNullOrEmpty())
				{
					certificateItemName = certName;
				}
			}

			if (!hearingInstrument.StorageLayout.LayoutItems.ContainsKey(certificateItemName))
			{
				throw new LayoutException("The storage layout do not contain a certificate layout item with this name: " + certificateItemName);
			}

			// The certificate from this item is paired below with the optional scenario-specific
			// item, which may be null.
			var chip = hearingInstrument.StorageLayout.LayoutItems[certificateItemName] as CertificateLayoutItem;

			if (chip == null)
			{
				throw new LayoutException("The storage layout item " + certificateItemName + " is not of type CertificateLayoutItem");
			}

			// This snapshot of the existing programs lets the finally block remove every program
			// this call adds. The package is built from the setup, but the instrument keeps only
			// the programs it had before.
			var before = hearingInstrument.Programs.ToList();

			try
			{
				SetUpProduct(
					hearingInstrument,
					hearingInstrumentSetupConfiguration ?? new HearingInstrumentSetupConfiguration(),
					packageGenerationUpdates);

				// The device image is taken only after the full setup, so it contains the freshly
				// built data and programs.
				var layoutItems = StorageLayoutDeviceImageBuilder.BuildDeviceImageAsLayoutItems(hearingInstrument, scenario, new XElement("Test")).ToList();

				if (packageGenerationUpdates != null)
				{
					packageGenerationUpdates(
						new DeviceUpdatePackageUpdate(
							hearingInstrument,
							DevicePackageUpdateStep.BeforeDevicePackageUpdateCreation,
							layoutItems));
				}

				CertificateLayoutItem certificateLayoutItem = GetDfuCertificateItem(hearingInstrument, scenario);



				return new DeviceUpdatePackage(
					new CertificateConfiguration(
						chip.Certificate,
						certificateLayoutItem),
						hearingInstrument.StorageLayout.Platform,
						layoutItems);
			}
			finally
			{
				// this hack is to ensure that no programs get left behind
				foreach(var prog in hearingInstrument.Programs.Except(before).ToList())
				{
					hearingInstrument.Programs.RemoveProgram(prog);
				}
			}
		}

		private static CertificateLayoutItem GetDfuCertificateItem(HearingInstrument hearingInstrument, Scenario scenario)
		{
			if(hearingInstrument.Program.Blackboard.Commands.ContainsKey("ScenarioConfiguration.GetDfuCertificateLayoutItem"))
			{
				return hearingInstrument.Program.Blackboard.Commands["ScenarioConfiguration.GetDfuCertificateLayoutItem"].Invoke(scenario) as CertificateLayoutItem;
			}

			return null;
		}

		private static void DoFeatureDataBuilding(HearingInstrument hearingInstrument, HearingInstrumentSetupConfiguration configuration, ref int completed, int maxCompleted)
		{
			//Limit the doing of the feature data buidling to Products where a FeatureTable and FeatureData LayoutItem is defined.
			if (!CanDoFeatureDataBuilding(hearingInstrument))
			{
				// An HDI image without feature items skips this step silently. Any other image
				// type must define the feature items.
				if (hearingInstrument.ProductImageType == ImageType.Hdi)
				{
					Logger.Trace(" Skip the feature data building for the HDI {0}",hearingInstrument.DeviceName);
					return;
				}

				throw new ConfigurationException("The given HI({0}) is not able to do the feature data building.", hearingInstrument.DeviceName);
			}

			//Create the feature data
			FireProgressEvent("Creating feature data", maxCompleted, completed);
			var collection = FeatureDataBuilder.CreateFeatureData(hearingInstrument, configuration.DoCreateFeatureDataLog, configuration.FeatureDataLogFileName);
			completed += 5;

			//Create the feature table
			FireProgressEvent("Creating feature data table", maxCompleted, completed);
			var fTableFData = collection.CreateTableAndData(hearingInstrument.StorageLayout);
			completed += 5;

			//If this product supports the dfsFeatureDataItem. It needs to create both telecoil and mic feature data tables
			if (hearingInstrument.StorageLayout.LayoutItems.Values.Any(li => (li is FeatureDataItem) && li.DisplayName.Equals("TeleCoilDfsFeatureData")))
			{
				//Create the Dfs feature data
				FireProgressEvent("Creating feature data for DFS features", maxCompleted, completed);

				//All other features that doesn't start with Tcdfs belongs in the first table and them plain telecoil features belongs in the second
				var dfsCollection = FeatureDataBuilder.CreateFeatureDataForProgramType(hearingInstrument, ProgramType.DfsInitialization, sf => !sf.Name.StartsWith("Tcdfs"));
				var tableAndDataDfs = dfsCollection.CreateTableAndDataSpecial(hearingInstrument.StorageLayout, "DfsFeatureData");
				completed += 5;
				FireProgressEvent("Creating feature data for TeleCoil DFS features", maxCompleted, completed);
				var tcDfsCollection = FeatureDataBuilder.CreateFeatureDataForProgramType(hearingInstrument, ProgramType.DfsInitialization, sf => sf.Name.StartsWith("Tcdfs"));
				var tableAndDataTcDfs = tcDfsCollection.CreateTableAndDataSpecial(hearingInstrument.StorageLayout, "TeleCoilDfsFeatureData");
				completed += 5;
				//Merge the two tables into the base feature table
				FeatureDataCollection.FeatureTableMerge(fTableFData.First, tableAndDataDfs.First, dfsCollection.CmdIds);
				FeatureDataCollection.FeatureTableMerge(fTableFData.First, tableAndDataTcDfs.First, tcDfsCollection.CmdIds);
			}
		}

		private static bool CanDoFeatureDataBuilding(HearingInstrument hearingInstrument)
		{
			// The FeatureData item must match by name, whereas any FeatureTableItem satisfies the
			// second check.
			if ((FeatureDataItem)hearingInstrument.StorageLayout.LayoutItems.Values.FirstOrDefault(li => (li is FeatureDataItem) && li.DisplayName == "FeatureData") == null)
			{
				Logger.Trace(" The storage layout for {0} did not define any FeatureDataItem named FeatureData.", hearingInstrument.DeviceName);
				return false;
			}

			if ((FeatureTableItem)hearingInstrument.StorageLayout.LayoutItems.Values.FirstOrDefault(li => (li is FeatureTableItem)) == null)
			{
				Logger.Trace(" The storage layout for {0} did not define any FeatureTableItem.", hearingInstrument.DeviceName);
				return false;
			}

			return true;
		}

		private static void DoEnvironmentDataBuilding(HearingInstrument hearingInstrument, ref int completed, int maxCompleted)
		{
			//Create the env. data
			FireProgressEvent("Creating environmental data", maxCompleted, completed);
			EnvironmentDataBuilder.BuildEnvironmentData(hearingInstrument);
			completed += 10;
		}

		private static void SetupPrograms(HearingInstrument hearingInstrument, HearingInstrumentSetupConfiguration configuration, ref int completed, int maxCompleted, string patientName)
		{
			int freeAutomatic = 0;
			int freeManual = 0;

			try
			{
				//Try and create all programs
				freeAutomatic = hearingInstrument.Programs.GetNumberOfFreePresetsOfPresetType(PresetType.AutoPreset);
				freeManual = hearingInstrument.Programs.GetNumberOfFreePresetsOfPresetType(PresetType.NormalPreset);
			}
			catch (Exception ex)
			{
				// For HDI images a failure to count free presets is only logged. Both counts then
				// stay 0, so no manual or automatic programs are created.
				if (hearingInstrument.ProductImageType == ImageType.Hdi)
				{
					Logger.Trace(" unable to get GetNumberOfFreePresetsOfPresetType for HDI: {0}, msg: {1}", hearingInstrument.DeviceName, ex.Message);
				}
				else
				{
					throw;
				}
			}

			// When there are no free presets, the loops are skipped and no progress is added for
			// them, but the remaining steps still run.
			if (freeAutomatic + freeManual > 0)
			{
				if (hearingInstrument.SupportedProgramTypes.Any(pt => ProgramType.SoundProcessing == pt))
				{
					// Fifty progress units are split evenly across all free presets, with the
					// result truncated. For example, 4 manual and 3 automatic presets give 50/7 =
					// 7 per program, so 49 units in total.
					int progressStep = (int)(50.0 / (freeAutomatic + freeManual));
					//Create manual programs
					for (int n = 0; n < freeManual; n++)
					{
						//Fire progress event, not necessarily useful
						completed += progressStep;
						FireProgressEvent(string.Format("Creating program {0}", n), maxCompleted, completed);
						//Create the program
						CreateProgram(hearingInstrument, ProgramType.SoundProcessing, PresetType.NormalPreset);
					}

					//Create auto programs
					for (int n = 0; n < freeAutomatic; n++)
					{
						//Fire progress event, not necessarily useful
						completed += progressStep;
						FireProgressEvent(string.Format("Creating auto program {0}", n), maxCompleted, completed);
						//Create the program
						var p = CreateProgram(hearingInstrument, ProgramType.SoundProcessing, PresetType.AutoPreset);
						//Input = EMic
						if (configuration.DoAssignExternalStreamingMicToBTBandSAS)
						{
							// The first condition selects the second and third automatic programs.
							// The input is changed only if the property allows the external
							// streaming mic value.
							if (n == 1 || n == 2)
							{
								var hiProp = p.Properties["InputMode"];
								if (hiProp.AllowedValues.Contains("ExternalStreamingMic1"))
								{
									hiProp.Value = "ExternalStreamingMic1";
								}
							}
						}
					}
				}
			}

			// Create all other preset.
			foreach (ProgramType programType in hearingInstrument.SupportedProgramTypes.Where(pt => pt != ProgramType.Invalid && !(pt == ProgramType.SoundProcessing)))
			{
				// Every other supported program type gets one program with no preset type.
				hearingInstrument.Programs.CreateProgram(programType).PresetType = PresetType.NoPreset;
			}

			// Configure DAI
			SetupDai(hearingInstrument, (short)(freeManual - 1));

			// Configure patient name
			SetupPatientName(hearingInstrument, patientName);

			//Update the program data
			hearingInstrument.Program.GetPresetData();
			// The final ten progress units cover the preset data refresh and the final
			// programming.
			completed += 10;

			//Fire event
			FireProgressEvent("Doing final programming", maxCompleted, completed);

			//Final programming
			hearingInstrument.FinalProgramming();
		}

		/// <summary>
		/// Set the preset to use when DAI is activated by a Hearing Aid Compatible telephone.
		/// </summary>
		/// <param name="hearingInstrument">The hearing-instrument to configure</param>
		/// <param name="daiPresetNumber">The preset number to activate on connection</param>
		private static void SetupDai(HearingInstrument hearingInstrument, Int16 daiPresetNumber)
		{
			// DAI is skipped only when the support flag exists and is false. A missing flag counts
			// as supported.
			if (hearingInstrument.Program.Blackboard.Properties.ContainsKey("Os.IsDaiPresetSupported") &&
				!((bool)hearingInstrument.Program.Blackboard.Properties["Os.IsDaiPresetSupported"].Value))
			{
				return;
			}

			if (hearingInstrument.Program.Properties.ContainsKey("Os.DaiPresetNumber"))
			{
				hearingInstrument.Program.Properties["Os.DaiPresetNumber"].Value = daiPresetNumber;
			}
		}

		private static void SetupPatientName(HearingInstrument hearingInstrument, string patientName)
		{
			// An empty or null name leaves the stored patient name untouched.
			if (!string.IsNullOrEmpty(patientName))
			{
				if (hearingInstrument.Program.Properties.ContainsKey("PatientName"))
				{
					hearingInstrument.Program.Properties["PatientName"].Value = patientName;
				}
			}
		}

		private static HearingInstrumentProgram CreateProgram(HearingInstrument hearingInstrument, ProgramType type, PresetType ptype)
		{
			var program = hearingInstrument.Programs.CreateProgram(type);
			program.PresetType = ptype;
			int presetNumber = program.PresetNumber;
			// Default program names are written only when the layout has no GATT database item.
			if (!hearingInstrument.StorageLayout.LayoutItems.Values.Any(i => (i is GattDatabaseLayoutItem) || "GattDatabase".Equals(i.DisplayName)))
			{
				if (program.Properties.ContainsKey("ProgramName"))
				{
					// MapName returns three strings, and the whole array is assigned as the
					// program name value.
					string[] names = MapName(ptype, presetNumber);
					program.Properties["ProgramName"].Value = names;
				}
			}
			if (program.Properties.ContainsKey("CurrentEnvironmentId"))
			{
				//Kick the program so it will fix an invalid enviroment id
				object value = program.Properties["CurrentEnvironmentId"].Value;
				program.Properties["CurrentEnvironmentId"].Value = (short)-1;
				program.Properties["CurrentEnvironmentId"].Value = value;
			}
			//Update the program data
			program.GetPresetData();
			return program;
		}

		///<summary>
		///Will read data from the DFS-FeatureDataTable out of the given Channel and write them to the hearing-instrument image.
		///</summary>
		public static void SaveDfsData(Channel channel, HearingInstrument hearingInstrument)
		{
			//Create the feature data
			var collection = FeatureDataBuilder.CreateFeatureDataForProgramType(hearingInstrument, ProgramType.DfsInitialization);
			//Create the Dfs feature data and Dfs feature data table
			var td = collection.CreateTableAndDataSpecial(hearingInstrument.StorageLayout);
			//Get the current telecoil feature data table and read it from the device
			var fTable = (FeatureTableItem)hearingInstrument.StorageLayout.LayoutItems.Values.FirstOrDefault(li => (li is FeatureTableItem));
			// The table is read from the device first, so the merge keeps the table entries that
			// already exist there.
			fTable.Read(channel);
			//Merge the data for the Dfs data into the original tele coil feature data table
			FeatureDataCollection.FeatureTableMerge(fTable, td.First, collection.CmdIds);
			//Write the merged feature-data table back to the device
			fTable.Write(channel);            
			//Write the dsp features data back to the device.
			td.Second.Write(channel);
		}

		/// <summary>
		/// Updates the GNLastFittedId entry on the HI GattDatabase so it will enter the PreFit-State
		/// </summary>
		/// <param name="hearingInstrument">The HI to update</param>
		public static void PerformPreFit(HearingInstrument hearingInstrument)
		{
			if (hearingInstrument == null)
			{
				throw new ArgumentNullException("hearingInstrument");
			}
			LayoutItem layoutItem;
			// PreFit needs a GattDatabase item containing a GNLastFittedID entry. If either is
			// missing, only a debug message is logged.
			if (!hearingInstrument.StorageLayout.LayoutItems.TryGetValue("GattDatabase", out layoutItem))
			{
				Logger.Debug("Could not set HI to PreFit as no GattDatabase LayoutItem was found on StorageLayout");
				return;
			}

			GattEntry gattEntry;
			if (!((GattDatabaseLayoutItem)layoutItem).TryGetGattEntry("GNLastFittedID", out gattEntry))
			{
				Logger.Debug("Could not set HI to PreFit as no GNLastFittedID entry was found in GattDatabase LayoutItem");
				return;
			}

			// The id is a random value from 1 up to int.MaxValue - 1, so it is never zero. Each
			// call gives the device a new last-fitted id.
			gattEntry.Value = (long)new Random().Next(1, int.MaxValue);
		}

		/// <summary>
		/// Updates the OtherNetworkAddress entry on the HI MiniIdentificationItem so it will enter the PrePaired-State
		/// </summary>
		/// <param name="hearingInstrument">The HI to update</param>
		public static void PerformPrePair(HearingInstrument hearingInstrument)
		{
			if (hearingInstrument == null)
			{
				throw new ArgumentNullException("hearingInstrument");
			}

			// Without a MiniIdentificationItem the instrument is left unchanged and only a debug
			// message is logged.
			if (hearingInstrument.StorageLayout.MiniIdentificationItem == null)
			{
				Logger.Debug("Could not set HI to PrePair as no MiniIdentificationItem LayoutItem was found on StorageLayout");
				return;
			}

			// A new random other-network address replaces any existing pairing address.
			hearingInstrument.StorageLayout.MiniIdentificationItem.OtherNetworkAddress = NetworkAddress.CreateRandomNetWorkAddress();
		}
	}
}
