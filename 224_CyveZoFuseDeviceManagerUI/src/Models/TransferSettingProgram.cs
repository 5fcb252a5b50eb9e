/*
 * Builds a comparison of one program on a source device against one on a target device, as a list
 * of child TransferSetting rows, each with a localized label and a source and target display
 * string. LoadChildren is the entry point. It fills Features in a fixed order: remote-control
 * name, advanced features, compression settings, gain and MPO rows, then TSG. It then replaces
 * Features with a copy sorted by name. Either program may be null, and the missing side then shows
 * an empty or default value. Features is never cleared, so calling LoadChildren twice adds every
 * row again.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.Adapters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse.DeviceManager.UI.Models
{
	public class TransferSettingProgram : TransferSetting
	{
		#region Local String ID's
		/// <summary>
		/// Identifiers passed to the string service to fetch localized labels and values. They are
		/// lookup keys, not display text.
		/// </summary>
		public static class LocalStringIDs
		{
			public const string On = "2883";
			public const string Off = "2882";
			public const string RemoteControlName = "7660";
			public const string Valid = "7661";
			public const string HigherThanAllowed = "7662";
			public const string GainHandles = "7663";
			public const string GainInputLevels = "7664";
			public const string MPOLimits = "7665";
			public const string NeedReCalibarte = "7666";
            public const string CompMode = "7933";
            public const string Linear = "7934";
            public const string SemiLinear = "7935";
            public const string WDRC = "7936";
            public const string CompLimiting = "7920";
            public const string TimeConstants = "5370";
            public const string Tsg = "5765";
            public const string StandardTSG = "8611";
            public const string NaturalSounds = "8612";
        }
		#endregion

		#region Local Members

		/// <summary>
		/// Created in Initialize with the same string service. It is used only by GetAllFeatures,
		/// and only when a Tel.TelBalance feature is present.
		/// </summary>
		private DAIRenamer _DaiRenamer;

		#endregion

		/// <summary>
		/// The setter is private because LoadChildren assigns a new, sorted collection. Anyone
		/// holding the earlier instance keeps the unsorted one.
		/// </summary>
		public ObservableCollection<TransferSetting> Features { get; private set; }

		/// <summary>
		/// Evaluated on every read against the current Features, so it returns false while the list
		/// is empty.
		/// </summary>
		public bool HasMismatch
		{
			get
			{
				return Features.Any(t => t.State == TransferSettingStates.Mismatch);
			}
		}	
	
		public TransferSettingProgram(IStringServiceManager stringSvcManager, string name, SettingOrigin settingOrigin, string value = "", string details = null)
			: base(stringSvcManager, name, settingOrigin, value, details)
		{
			// Initialize must run in both constructors, because every Load method adds to Features
			// and GetAllFeatures uses _DaiRenamer.
			Initialize(stringSvcManager);
		}

		public TransferSettingProgram(IStringServiceManager stringSvcManager, string name, string sourceValue = "", string targetValue = "", string details = null)
			: base(stringSvcManager, name, sourceValue, targetValue, details)
		{
			Initialize(stringSvcManager);
		}

		#region Event Handlers

		private void Initialize(IStringServiceManager stringSvcManager)
		{
			Features = new ObservableCollection<TransferSetting>();
			_DaiRenamer = new DAIRenamer(stringSvcManager);
		}

		#endregion

		#region Private

		/// <summary>
		/// Adds the remote control program names of both devices.
		/// </summary>
		/// <param name="sourceProgram"></param>
		/// <param name="targetProgram"></param>
		private void LoadRemoteControl(Program sourceProgram, Program targetProgram)
		{
            // With both programs null no row is added. With only one null, the row still appears
            // and that side stays empty.
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }
            var sourceProgramName = string.Empty;
            if (sourceProgram != null)
            {
                sourceProgramName = sourceProgram.DisplayName;
                // Only wireless products show a name. For example, a wireless source with a wired
                // target gives the row the source DisplayName and an empty target.
                if (!sourceProgram.GetActiveProduct().IsWireless)
                    sourceProgramName = string.Empty;
            }
            var targetProgramName = string.Empty;
            if (targetProgram != null)
            {
                targetProgramName = targetProgram.DisplayName;
                if (!targetProgram.GetActiveProduct().IsWireless)
                    targetProgramName = string.Empty;
            }
			// The row is added even when both names end up empty, such as when both products are
			// wired.
			Features.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.RemoteControlName), sourceProgramName, targetProgramName));
		}

        /// <summary>
        /// Determine what their existing TSG Featurees Looks like on Device 
        /// </summary>
        /// <param name="sourceProgram"></param>
        /// <param name="targetProgram"></param>
        private void LoadTSGFeatures(Program sourceProgram, Program targetProgram)
        {
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }

            IFeature sourceTsgFeature = null;
            var sourceTsgFeatureName = string.Empty;
            if (sourceProgram != null)
            {
                sourceTsgFeature = sourceProgram.Environment.Features.Values.Where(f => f.ID == "TSG.Enabled").FirstOrDefault();

                // The cast assumes TSG.Enabled holds a boxed bool; any other value type throws
                // InvalidCastException. A missing feature or false leaves the name empty.
                if ((sourceTsgFeature != null) && (bool)sourceTsgFeature.Value)
                {
                    sourceTsgFeatureName = _StringSvcManager.GetStringValueByID(LocalStringIDs.StandardTSG);

                    // Natural Sounds is appended only when the feature exists and is not Off.
                    var sourceNaturalSound = sourceProgram.Environment.Features.Values.Where(f => f.ID == "TSG.NaturalSound").FirstOrDefault();
                    // A missing NaturalSound feature, or a value that is not an IFeatureValue,
                    // keeps only the standard TSG label.
                    if (sourceNaturalSound?.Value is IFeatureValue sourceNaturalSoundValue && sourceNaturalSoundValue.FeatureValueId != "Off")
                    {
                        sourceTsgFeatureName = sourceTsgFeatureName + " + " + _StringSvcManager.GetStringValueByID(LocalStringIDs.NaturalSounds);
                    }
                }
            }
            var targetTsgFeatureName = string.Empty;
            if (targetProgram != null)
            {
                sourceTsgFeature = targetProgram.Environment.Features.Values.Where(f => f.ID == "TSG.Enabled").FirstOrDefault();

                if ((sourceTsgFeature != null) && (bool)sourceTsgFeature.Value)
                {
                    targetTsgFeatureName = _StringSvcManager.GetStringValueByID(LocalStringIDs.StandardTSG);

                    var targetNaturalSound = targetProgram.Environment.Features.Values.Where(f => f.ID == "TSG.NaturalSound").FirstOrDefault();
                    if (targetNaturalSound?.Value is IFeatureValue targetNaturalSoundValue && targetNaturalSoundValue.FeatureValueId != "Off")
                    {
                        targetTsgFeatureName = targetTsgFeatureName + " + " + _StringSvcManager.GetStringValueByID(LocalStringIDs.NaturalSounds);
                    }
                }
            }
            // The TSG row is added only when at least one side has TSG enabled.
            if (sourceTsgFeatureName == string.Empty && targetTsgFeatureName == string.Empty)
            {
                return;
            }
            Features.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.Tsg), sourceTsgFeatureName, targetTsgFeatureName));
        }

        private void LoadAvancedFeatures(Program sourceProgram, Program targetProgram)
		{
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }
            // A null program becomes a null environment, which GetAllFeatures treats as having no
            // features.
            IEnvironment sourceEnvironment = null;
            if (sourceProgram != null)
            {
                sourceEnvironment = sourceProgram.Environment;
            }

            IEnvironment targetEnvironment = null;
            if (targetProgram != null)
            {
                targetEnvironment = targetProgram.Environment;
            }
            
			var features = GetFeatures(sourceEnvironment, targetEnvironment);

			//Add the features we got to the features.
			foreach (var feature in features.Values)
				Features.Add(feature);
		}

		private void LoadSuperPowerFeatures(Program sourceProgram, Program targetProgram)
		{
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }
            // The compression-mode row is always added when either program exists. A null program
            // leaves its side empty instead of falling back to the WDRC label.
            var sourceCompMode = string.Empty;
            if (sourceProgram != null)
                sourceCompMode = GetCompressionMode(sourceProgram);
            var targetCompMode = string.Empty;
            if (targetProgram != null)
                targetCompMode = GetCompressionMode(targetProgram);
            Features.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.CompMode), sourceCompMode, targetCompMode));

            // Both helpers accept null programs. Limiting is read only from WDRC programs and time
            // constants only from non-WDRC ones. A WDRC source with a non-WDRC target can
            // therefore produce both rows, each with one side empty.
            var sourceProgramCL = GetCompressionLimiting(sourceProgram);
            var targetProgramCL = GetCompressionLimiting(targetProgram);
            if ((sourceProgramCL.Length > 0) || (targetProgramCL.Length > 0))
            {
                Features.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.CompLimiting), sourceProgramCL, targetProgramCL));
            }

            var sourceProgramTC = GetTimeConstants(sourceProgram);
            var targetProgramTC = GetTimeConstants(targetProgram);
            if ((sourceProgramTC.Length > 0) || (targetProgramTC.Length > 0))
            {
                Features.Add(new TransferSetting(_StringSvcManager, _StringSvcManager.GetStringValueByID(LocalStringIDs.TimeConstants), sourceProgramTC, targetProgramTC));
            }
        }

        /// <summary>
        /// Returns empty for a null program, a WDRC program, a missing environment, a missing AGCI
        /// feature, or an AGCI feature whose UICategory is "None". Otherwise it returns AGCI's
        /// display value.
        /// </summary>
        private static string GetTimeConstants(Program pgm)
        {
            var currentString = string.Empty;
            if (pgm != null && pgm.CurrentCompressionMode != CurveCompressionMode.WDRC)
            {
                var environment = pgm.Environment;
                if (pgm.Environment != null)
                {
                    if (environment.ContainsFeatureWithId("AGCI"))
                    {
                        var feature = environment.Features["AGCI"];
                        if (feature.UICategory != "None")
                        {
                            currentString = feature.DisplayValue.ToString();
                        }
                    }
                }
            }
            return currentString;
        }

        /// <summary>
        /// The counterpart of GetTimeConstants. It returns the CompressionLimitMode display value
        /// only for WDRC programs whose environment contains that feature, and an empty string
        /// otherwise.
        /// </summary>
        private static string GetCompressionLimiting(Program pgm)
        {
            var currentString = string.Empty;
            if (pgm != null && pgm.CurrentCompressionMode == CurveCompressionMode.WDRC)
            {
                var environment = pgm.Environment;
                if (environment != null)
                {
                    if (environment.ContainsFeatureWithId("CompressionLimitMode"))
                    {
                        currentString = environment.Features["CompressionLimitMode"].DisplayValue.ToString();
                    }
                }
            }
            return currentString;
        }

        /// <summary>
        /// Falls back to the localized WDRC label when the environment or the compression-mode
        /// feature is missing. The program itself must not be null; LoadSuperPowerFeatures checks
        /// this before calling.
        /// </summary>
        private string GetCompressionMode(Program pgm)
        {
            var currentMode = _StringSvcManager.GetStringValueByID(LocalStringIDs.WDRC);
            if (pgm.Environment != null)
            {
                if(pgm.Environment.ContainsFeatureWithId("JALLERIX.CompressionMode"))
                {
                    currentMode = pgm.Environment.Features["JALLERIX.CompressionMode"].DisplayValue.ToString();
                }
            }
            return currentMode;
        }

        private static string GetGainHandles(Program program)
        {
            // A missing program reports the numeric value of GainHandleSizes.Undefined, not an empty
            // string.
            var result = Convert.ToInt32(GainHandleSizes.Undefined);
            if (program != null)
            {
                result = Convert.ToInt32(program.GetActiveProduct().ProductStore.GainHandleMax);
            }

            // Both sides are shown as integer text, so this row compares numbers rather than
            // names.
            return result.ToString();
        }

		private static string GetInputLevelCount(Program program)
		{
			// An empty string here, unlike GetGainHandles, marks a missing program or missing
			// gains.
			if (program == null || program.Gains == null)
				return string.Empty;
			// The session flag is a nullable bool. Only an explicit false forces "2" for every
			// program, while null (unknown) falls through to the program's real input-level count.
			if (Session.Instance.DidInitialPreferenceHas65InputLevel != null && Session.Instance.DidInitialPreferenceHas65InputLevel == false)
				return "2";
			return program.Gains.GetInputLevels().Count.ToString();
		}
        
		private string GetTargetMPOState(Program sourceProgram, Program targetProgram)
		{
			// The result stays Valid unless both programs and both MPO curves exist and some
			// source point exceeds the target's maximum MPO curve.
			var result = _StringSvcManager.GetStringValueByID(LocalStringIDs.Valid);

			if (sourceProgram == null || targetProgram == null)
				return result;

			//get the mpo source and target curves
			var sourceMPOCurve = sourceProgram.DisplayMaxMPO.GetCurveByType(CurveTypes.MPO);
			var targetMPOCurve = targetProgram.DisplayMaxMPO.GetCurveByType(CurveTypes.MPO);

			if (sourceMPOCurve == null || targetMPOCurve == null)
				return result;

			//check if any point in the source MPO is higher than a corresponding target device max mpo.
			if (sourceMPOCurve.AnyGreaterThan(targetMPOCurve))
				result = _StringSvcManager.GetStringValueByID(LocalStringIDs.HigherThanAllowed);

			return result;
		}

		private void LoadGainMPO(Program sourceProgram, Program targetProgram)
		{
            if (sourceProgram == null && targetProgram == null)
            {
                return;
            }
            Features.Add(new TransferSetting(_StringSvcManager,
											 _StringSvcManager.GetStringValueByID(LocalStringIDs.GainHandles),
											 GetGainHandles(sourceProgram),
											 GetGainHandles(targetProgram)));

			Features.Add(new TransferSetting(_StringSvcManager,
											 _StringSvcManager.GetStringValueByID(LocalStringIDs.GainInputLevels),
											 GetInputLevelCount(sourceProgram),
											 GetInputLevelCount(targetProgram)));

			// The source side of the MPO row is always the Valid label, so this row differs
			// between sides only when GetTargetMPOState reports HigherThanAllowed.
			Features.Add(new TransferSetting(_StringSvcManager,
											 _StringSvcManager.GetStringValueByID(LocalStringIDs.MPOLimits),
											 _StringSvcManager.GetStringValueByID(LocalStringIDs.Valid),
											 GetTargetMPOState(sourceProgram, targetProgram)));
		}

		/// <summary>
        /// This method creates a dictionary of transfer settings based on the sourceEnvironment. Sets
        /// a complimentary 'target' value, based on the targetEnvironment.
		/// </summary>
		/// <param name="sourceEnvironment"></param>
		/// <param name="targetEnvironment"></param>
		private Dictionary<string, TransferSetting> GetFeatures(IEnvironment sourceEnvironment, IEnvironment targetEnvironment)
		{
			// Keys are the feature ID joined with its localized name, so two features that share
			// an ID but have different names get separate rows.
			var tempFeatures = new Dictionary<string, TransferSetting>();

			// Put all features into a single collection and only copy these features.
			foreach (Feature item in GetAllFeatures(sourceEnvironment))
			{
                var transferSettingKey = item.ID + item.Name.StringValue;

				if(tempFeatures.ContainsKey(transferSettingKey))
				{
					// A repeated source key overwrites the earlier source value, so the last
					// feature wins.
					tempFeatures[transferSettingKey].SourceValue = item.DisplayValue.ToString();
				}
				else
				{
                    tempFeatures.Add(transferSettingKey, new TransferSetting(_StringSvcManager, item.Name.StringValue, item.DisplayValue.ToString(), ""));
				}
			}

			//now check the target environment.
			foreach (Feature sourceItem in GetAllFeatures(targetEnvironment))
			{
                var transferSettingKey = sourceItem.ID + sourceItem.Name.StringValue;
                var targetString = sourceItem.DisplayValue.ToString();

				//A DFS item on the target means it needs to be recalibrated.
				if (sourceItem.ID == "DFS")
				{
					targetString = _StringSvcManager.GetStringValueByID(LocalStringIDs.NeedReCalibarte);
				}

                // A matching key fills the target side of an existing source row. Otherwise a
                // target-only row with an empty source is created.
                if (tempFeatures.ContainsKey(transferSettingKey))
				{
                    tempFeatures[transferSettingKey].TargetValue = targetString;
				}
                // This handles the hybrid case where the NaturalDirectionality of the target is shown
                // on the row of the AdaptiveDirectionality when that row exists.
                else if (sourceItem.ID == "NaturalDirectionality")
                {
                    // This key uses the NaturalDirectionality feature's own name, so it matches
                    // only an AdaptiveDirectionality row whose localized name is the same.
                    var falseKey = "AdaptiveDirectionality" + sourceItem.Name.StringValue;
                    // Here the source also has NaturalDirectionality by ID, but no source row
                    // shares its key. An existing AdaptiveDirectionality row then gets its target
                    // copied from its own source value, so it shows no difference.
                    if (sourceEnvironment != null && sourceEnvironment.Features != null && sourceEnvironment.Features.ContainsKey(sourceItem.ID))
                    {
                        if (tempFeatures.ContainsKey(falseKey))
                        {
                            tempFeatures[falseKey].TargetValue = tempFeatures[falseKey].SourceValue;
                        }
                        else
                        {
                            tempFeatures.Add(transferSettingKey, new TransferSetting(_StringSvcManager, sourceItem.Name.StringValue, "", targetString));
                        }
                    }
                    else if (tempFeatures.ContainsKey(falseKey))
                    {
                        tempFeatures[falseKey].TargetValue = sourceItem.DisplayValue.ToString();
                    }
                    else
                    {
                        tempFeatures.Add(transferSettingKey, new TransferSetting(_StringSvcManager, sourceItem.Name.StringValue, "", targetString));
                    }
				}
				else
				{
                    // Add cannot hit a duplicate key here, because a key already present took the
                    // ContainsKey branch above.
                    tempFeatures.Add(transferSettingKey, new TransferSetting(_StringSvcManager, sourceItem.Name.StringValue, "", targetString));
				}
			}

            return tempFeatures;
		}

        /// <summary>
        /// Keeps visible features whose UICategory contains "AdvancedFeature" and whose name is
        /// non-empty, since the name forms both the row label and part of the key.
        /// CompressionLimitMode and AGCI are excluded because LoadSuperPowerFeatures gives them
        /// their own rows. ToList returns a new list that GetAllFeatures can add to and remove
        /// from.
        /// </summary>
        private static IList<Feature> GetAdvancedFeatures(Features features)
        {
            if (features == null)
            {
                return new List<Feature>();
            }
            return (features.Values.Where(f => f.UICategory.Contains("AdvancedFeature") && f.IsVisible
                                       && f.ID != "CompressionLimitMode"
                                       && f.ID != "AGCI"
                                       && f.ID != "E2E.SynchronizedAutosteering"
                                       && f.ID != "Tel.RemoteControlMute.Master"
                                       && f.Name != null && !string.IsNullOrEmpty(f.Name.StringValue)).ToList());
        }
        
		/// <summary>
		/// Gets a collection of features to be used for either and compatibility check or just for transferring the features.
		/// </summary>
        private IList<Feature> GetAllFeatures(IEnvironment environment)
        {
            // A null environment or feature map yields an empty list, so the comparison loops in
            // GetFeatures simply add nothing for that side.
            if (environment == null || environment.Features == null)
            {
                return new List<Feature>();
            }
            var features = GetAdvancedFeatures(environment.Features);

            var telBalanceFeature = features.FirstOrDefault(t => t.ID == "Tel.TelBalance");

            // The DAI renamer runs only when the filtered list contains a Tel.TelBalance feature,
            // and it receives the whole environment.
            if (telBalanceFeature != null)
            {
                _DaiRenamer.RenameDaiFeaturesIndependentSides(telBalanceFeature, environment);
            }

            // An AfxdfsInitFree feature is replaced by a synthetic FakeOnOffAutoDFS feature with
            // the same name and visibility. Its value is the localized On or Off text, and both
            // sides pair up through that shared ID.
            var dfsFeatures = features.FirstOrDefault(t => t.ID == "AfxdfsInitFree");

            if (dfsFeatures != null)
            {
                var addingFeature = new Feature();
                addingFeature.ID = "FakeOnOffAutoDFS";
                addingFeature.Name = dfsFeatures.Name;
                addingFeature.IsVisible = dfsFeatures.IsVisible;
                // The cast assumes AfxdfsInitFree holds a boxed bool; any other type throws
                // InvalidCastException.
                if ((bool)dfsFeatures.Value)
                {
                    addingFeature.Value = _StringSvcManager.GetString(LocalStringIDs.On);
                }
                else
                {
                    addingFeature.Value = _StringSvcManager.GetString(LocalStringIDs.Off);
                }

                features.Add(addingFeature);
                // The original is removed so it does not also produce its own row next to the
                // synthetic one.
                features.Remove(dfsFeatures);
            }
            return features;
        }
        #endregion

        public void LoadChildren(Program sourceProgram, Program targetProgram)
		{
			// This order fixes only the order in which rows are added. The final order comes from
			// the sort below.
			LoadRemoteControl(sourceProgram, targetProgram);

			LoadAvancedFeatures(sourceProgram, targetProgram);

			LoadSuperPowerFeatures(sourceProgram, targetProgram);

			LoadGainMPO(sourceProgram, targetProgram);

			LoadTSGFeatures(sourceProgram, targetProgram);

			// OrderBy is stable, so rows with equal names keep the order in which the Load methods
			// added them.
			Features = new ObservableCollection<TransferSetting>(Features.OrderBy(f => f.Name));
		}
	}
}
