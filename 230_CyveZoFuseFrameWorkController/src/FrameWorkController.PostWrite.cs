#region

using System;

using System.Linq;
using System.Reflection;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using InfoSpaceService = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Support;
using CyveZo.Ratatosk.Numeric;

#endregion

namespace CyveZo.Fuse.FrameWorkController {
	/// <summary>
	/// Controller class
	/// </summary>
	public partial class FrameWorkController : IFrameWorkController, IDisposable {
		/// <summary>
		/// After HI database file is written to the serialized device, method is called to continue operation.
		/// </summary>
		/// <param name="side">Which ear</param>
		public void PostWriteHI(EarSide side) {
			CommunicationStatusMessage returnObject = CommunicationStatusMessage.Success;
			IRatatoskProduct instrument = GetInstrumentObject(side);
			if (instrument == null) {
				return;
			}

			string message = side == EarSide.RIGHT_EAR ? "PostWriteHIRightEar" : "PostWriteHILeftEar";

			try {
				Logger.LogTimeStudyStart(message);
				DateTimeOffset hificationDateTime = (DateTimeOffset)instrument.GetIdentificationField(IdentificationInfo.DateModified);

				if (side == EarSide.LEFT_EAR) {
					_Session.TimestampHIDataLeft = hificationDateTime;
				}
				if (side == EarSide.RIGHT_EAR) {
					_Session.TimestampHIDataRight = hificationDateTime;
				}

				instrument.ReadProgrammedSlotCount();
				MarkProgramsPresetMode(side, ProgramPresetMode.Unknown);
			}
			catch (Exception ex) {
				returnObject = CommunicationStatusMessage.WriteFailed;
				ExceptionHandler.HandleException(ex);
			}
			finally {
				if (returnObject == CommunicationStatusMessage.Success) {
					//Need to inform other toolbox about the hearing instrument status change here
					if (side == EarSide.RIGHT_EAR) {
						_Session.RightInstrumentStatus = InstrumentStatus.OK;
					}
					else {
						_Session.LeftInstrumentStatus = InstrumentStatus.OK;
					}

					if (_Session != null && _Session.Audiograms[side] != null) {
						_Session.ClearAndSetCachedUsingInSituCurves(side,
							_Session.Audiograms[side].UsingInSituCurves);
					}
				}
				Logger.LogTimeStudyEnd(message, string.Format("PostWriteHI for Ear ->{0}", side == EarSide.RIGHT_EAR ? "Right" : "Left"));
			}
		}

		private int GetProgramIndex(EarSide side) {
			int programNo = -1;
			if (side == EarSide.RIGHT_EAR) {
				programNo = _CurrentProgramIndexRight;
			}
			else {
				programNo = _CurrentProgramIndexLeft;
			}
			return programNo;
		}

		private void SetProgramFittingData(EarSide side, ProgramSlot slot, bool satisfyEnabled) {
			//We need this--Clinician Wireless Sound Manager requirement.
			if (slot != null && slot.IsActive) {
				SetAccessoryProgramProperties(side, slot);

				if (!slot.IsHIEnabled) { return; }
				if (Session.Instance.LoadFactoryPresets && !slot.IsAvailable) { return; }

				int programNo = slot.Program.ProgramIndex;

				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.EnvironmentId", slot.CurrentEnvironment.Number);

				if (!Session.Instance.FittingRuleManager.Rules.Exists(
					rv => rv.Type == slot.Program.RuleInfo.Type && !rv.IsCustom))
					throw new Exception(string.Format("The base type [{0}] for this rule does not exist.", slot.Program.RuleInfo.Type));

				int typeId = int.Parse(slot.Program.RuleInfo.ID, System.Globalization.CultureInfo.InvariantCulture);
				int shapeId = int.Parse(Session.Instance.FittingRuleManager.Rules.Find(
					rv => rv.Type == slot.Program.RuleInfo.Type && !rv.IsCustom).ID,
					  System.Globalization.CultureInfo.InvariantCulture);

				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.FittingRule", CyveZo.Fuse.Support.Utils.Combine(typeId, shapeId));

				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.IsAutorelated", slot.Program.IsAutorelated);
				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.SatisfyEnabled", satisfyEnabled);

				if (slot.CurrentEnvironment != null) {
					if (slot.CurrentEnvironment.Number == _StreamerTVRadioPCPlusM ||
						slot.CurrentEnvironment.Number == _BTBSpeechPlusM) {
						if (side == EarSide.LEFT_EAR && this._LeftForceWNROff ||
							side == EarSide.RIGHT_EAR && this._RightForceWNROff) {
							SetFittingSoftWareDataItem(side, programNo, "WindNoiseReduction.ReductionMode", "Off");
						}
					}
				}

				var activeProduct = _Session.GetActiveProduct(side);
				if (activeProduct != null && activeProduct.IsWireless) {
					var prgNameSplit = (slot.Program.DisplayName ?? string.Empty).Split(';');
					prgNameSplit = SetUnusedProgramNameUponRatRequest(side, slot, prgNameSplit);
					var prgNames = prgNameSplit.Select(p => p.Length >= slot.Program.ProgramDisplayNameLength ? p.Substring(0, slot.Program.ProgramDisplayNameLength) : p).ToList();
					prgNames.AddRange(new[] {"", "", ""});
					prgNames = prgNames.Take(3).ToList();
					SetFeatureOnProgram(side, slot.Program.ProgramIndex, "ProgramName", prgNames.ToArray());

					if (activeProduct.IsMFISupported) {
						SetFeatureOnProgram(side, slot.Program.ProgramIndex, ProgramEnvironmentId,
                            (int)slot.CurrentEnvironment.Number);
					}
				}

				var inputLevels = activeProduct.InputLevels;
				inputLevels.Sort();
				var curves = new Curve[inputLevels.Count];
				var i = 0;
				foreach (InputLevels inputLevel in inputLevels) {
					var pairs = slot.Program.FittingRule.Targets.GetCurveByInputLevel(inputLevel).Pairs.ToCurvePairs();
					curves[i] = new Curve(pairs);
					i++;
				}
				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.Targets", curves);

				if (slot.Program.RuleInfo.IsCustom) {
					RulePreferenceValue rule = Session.Instance.FittingRuleManager.CustomRules.Find(
						n => n.Name == slot.Program.RuleInfo.Name);

					if (rule != null) {
						SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.CustomTargets", curves);

						var offsets = new Curve[rule.Offsets.Count];
						var j = 0;
						foreach (SysCurve offsetCurve in rule.Offsets) {
							var pairs = offsetCurve.Pairs.ToCurvePairs();
							offsets[j] = new Curve(pairs);
							j++;
						}

						SetFittingSoftWareDataItem(side, programNo,
												   "FittingSoftwareData.CustomEnvironmentOffsets", offsets);
					}
				}

				if (slot.Program.Environment.Features.ContainsKey("JALLERIX.CompressionMode")) {
					var feature = slot.Program.Environment.Features["JALLERIX.CompressionMode"].Value as IFeatureValue;
					if (feature != null) {
						SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.CompressionMode", feature.RatatoskID);
					}
				}

				if (slot.Program.Environment.Features.ContainsKey("JALLERIX.LFBassboost")) {
					var feature = slot.Program.Environment.Features["JALLERIX.LFBassboost"].Value as IFeatureValue;
					if (feature != null) {
						SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.LFBassboost", feature.RatatoskID);
					}
				}

				if (slot.Program.Environment.Features.ContainsKey("TSG.Profile")) {
					var feature = slot.Program.Environment.Features["TSG.Profile"].Value as IFeatureValue;
					if (feature != null) {
						SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.TsgProfile", feature.RatatoskID);
					}
				}

				SetFittingSoftWareDataItem(side, programNo, "FittingSoftwareData.IsBinauralEnvironment", Domain.Session.Instance.IsBinaural && slot.IsEnvironmentHasDirectionalitySetToBass());
			}
			else {
				var activeProduct = _Session.GetActiveProduct(side);
				if (activeProduct != null) {
					int index = activeProduct.AvailablePrograms.IndexOf(slot);

					if (index == -1) {
						index = activeProduct.AccessoryPrograms.HIStartIndex +
						activeProduct.AccessoryPrograms.IndexOf(slot);
						SetAccessoryProgramProperties(side, slot);
					}

					// jump it by one because index 0 is the output program
					SetFittingSoftWareDataItem(side, index + 1, "FittingSoftwareData.EnvironmentId", 0);
					SetFittingSoftWareDataItem(side, index + 1, "FittingSoftwareData.IsBinauralEnvironment", false);
				}
			}
		}

		private string[] SetUnusedProgramNameUponRatRequest(EarSide side, ProgramSlot slot, string[] programArrayName) {
			var returnValue = new string[3];
			var product = _Session.GetActiveProduct(side);
			if (product == null || !IsUnsetValueSupported(product.ProductStore.AlgoPackage) || programArrayName == null)
				return programArrayName;
			var unusedProgramName = GetFeatureOnProgram(side, slot.Program.ProgramIndex, "UnusedProgramName") as string;
			if (unusedProgramName == null)
				return programArrayName;
			if (unusedProgramName.Length > 0) {
				for (int iProgram = 0; iProgram < returnValue.Count(); iProgram++) {
					if (iProgram < programArrayName.Count())
						returnValue[iProgram] = programArrayName[iProgram];
					else
						returnValue[iProgram] = unusedProgramName;
				}
			}
			return returnValue;
		}

		private bool IsUnsetValueSupported(string algoPackageName) {
			bool returnValue = true;
			if (algoPackageName == "P14" ||
				algoPackageName == "PP1" ||
				algoPackageName == _AlgoPackageIdPalpatine2 ||
				algoPackageName == "P22" ||
				algoPackageName == "P3")
				returnValue = false;
			return returnValue;
		}

		private void SetAccessoryProgramProperties(EarSide side, bool value) {
			switch (side) {
				case EarSide.NO_EARS:
				case EarSide.BOTH_EARS:
					break;
				default:
					this.SetInstrumentFeature(side, "Os.IsAutoPhonePresetEnabled", value);
					this.SetInstrumentFeature(side, "Os.IsSasPresetEnabled", value);
					this.SetInstrumentFeature(side, "Os.IsBtbPresetEnabled", value);
					break;
			}
		}

		private void SetAccessoryProgramProperties(EarSide side, ProgramSlot slot) {
			string programName = string.Empty;
			switch (slot.AutoProgramType) {
				case "Magnet":
					programName = "Os.IsAutoPhonePresetEnabled";
					break;
				case "SAS":
					programName = "Os.IsSasPresetEnabled";
					break;
				case "BTP":
					programName = "Os.IsBtbPresetEnabled";
					break;
			}

			if (!string.IsNullOrEmpty(programName)) {
				bool value = !IsTransferringTestSettings &&
					(Domain.Session.Instance.LoadFactoryPresets ? slot.IsAvailable : slot.IsHIEnabled);
				SetInstrumentFeature(side, programName, value);
			}
		}

		/// <summary>
		/// Resets the instrument with defaults from the applicaiton domain.
		/// </summary>
		/// <param name="activeProduct">The currently active product.</param>
		/// <param name="instrument">The RatatoskProduct instrument.</param>
		private void ResetFittingData(ActiveProduct activeProduct, IRatatoskProduct instrument) {
			if (instrument == null || activeProduct == null) return;

			string serialNumber = activeProduct.SerialNumber;
			if (string.IsNullOrEmpty(serialNumber)) return;
			//	This method sets default features that are controlled by the os. These features need to be set to defaults to
			//	make up for any missing elements in pre-2.7 h3 product files.
			activeProduct.InitializeOSProperties();

			#region Fitting Software Data

			var pinCode = (short)0;
			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.PinCode", pinCode);

			var pinCodePeriod = (short)0;
			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.PinCodePeriod", pinCodePeriod);

			string fullName = "";
			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ClientName", fullName);

			if (Session.Instance.Patient.ExperienceLevel != null) {
				SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.HIExperienceLevel", (short)Patient.ExperienceValues.FindIndex(i => i.ID == Patient.ExperienceLevels.DefaultValue.ID));
			}

			if (Session.Instance.Patient.HIExperience != null) {
				try {
					var peHIExperience = Session.Instance.FindPreference("HIExperience") as PreferenceEnum;
					if (peHIExperience != null) {
						SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.HIExperienceLevel", (short)peHIExperience.Values.FindIndex(i => i.ID == peHIExperience.DefaultValue.ID));
					}
				}
				catch (Exception e) {
					ExceptionHandler.HandleException(e);
				}
			}

			if (Session.Instance.Patient.CircuitType != null) {
				try {
					var peCircuitType = Session.Instance.FindPreference("TypeOfCircuit") as PreferenceEnum;
					if (peCircuitType != null) {
						SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.CircuitType", (short)peCircuitType.Values.FindIndex(i => i.ID == peCircuitType.DefaultValue.ID));
					}
				}
				catch (Exception e) {
					ExceptionHandler.HandleException(e);
				}
			}


			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.SNR", (short)Int16.MaxValue);
			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.WRS", (short)Int16.MaxValue);

			if (Session.Instance.Patient.SpeechTestPreference != null) {
				SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.SpeechTestResult",
										   (short)Session.Instance.Patient.SpeechTestPreference.Values.FindIndex(i => i.ID == Session.Instance.Patient.SpeechTestPreference.DefaultValue.ID));
			}

			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ProgrammingSoftware", Session.Instance.Brand);
			string assemblyVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
			SetFittingSoftWareDataItem(activeProduct.EarSide, "FittingSoftwareData.ProgrammingSoftwareVersion", assemblyVersion);

			Audiogram audiogram = Session.Instance.Audiograms[activeProduct.EarSide];
			if (audiogram != null)
				InfoSpaceService.InfoSpace.SetAudiogram(serialNumber, activeProduct.EarSide, audiogram);

			var fittingProperties = new FittingRuleProperties(Session.Instance);

			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AdultChild, (short)fittingProperties.ClientType);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.FittingDepth, (short)fittingProperties.Depth);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AidQuantities, (short)fittingProperties.Fitting);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NAL_NL2_Gender, (short)fittingProperties.Gender);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Limits, (short)fittingProperties.Limits);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.MicPositions, (short)fittingProperties.MicDirection);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Orientations, (short)fittingProperties.Orientation);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Channel, (short)fittingProperties.Channels);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AdultChild, (short)fittingProperties.AgeInMonth);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NL2Language, (short)fittingProperties.LanguageOption);
			InfoSpaceService.InfoSpace.SetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.ClientFittingMode, (short)Session.Instance.ClientFittingMode);

			instrument.ResetADL();
			instrument.ClearDFS();


			SetIdentificationField(activeProduct.EarSide, IdentificationInfo.ModelIdentifier, "Reset");
			#endregion
		}

		private void SetProgramFittingData(ActiveProduct ap) {

			ap.AvailablePrograms.ForEach(
				ps => {
					SetProgramFittingData(ap.EarSide, ps, ap.IsSatisfyEnabled);
				});

			if (ap.AccessoryPrograms != null && ap.AccessoryPrograms.Count > 0) {
				if (ap.IsWireless && (ap.AccessoryPrograms.Count != 3)) {
					SetAccessoryProgramProperties(ap.EarSide, false);
				}
				ap.AccessoryPrograms.ForEach(
					ps => {
						SetProgramFittingData(ap.EarSide, ps, ap.IsSatisfyEnabled);
					});
			}
			else {
				SetAccessoryProgramProperties(ap.EarSide, false);
			}
		}

		private void SetVolumeButtonThresoldToMinimum(ActiveProduct ap, IRatatoskProduct instrument) {
			if (instrument != null && ap != null &&
				ap.ProductStore.AidType != AidTypes.BTE &&
				ap.HasDeviceOption(DeviceOptions.VC)) {
				instrument.UpdateVCButtonThresoldOsParams();
			}
		}

		private void SetAnalogVCFeatures(ActiveProduct ap, IRatatoskProduct instrument) {
			if (ap != null && instrument != null && instrument.IsConnected && !ap.IsWireless) {
				instrument.UpdateAnalogVCOsParams(ap.HasDeviceOption(DeviceOptions.VC) && ap.HasAnalogVC);
			}
		}

		private void SetDAIPresetNumber(ActiveProduct activeProduct, IRatatoskProduct instrument) {
			if (activeProduct == null || instrument == null || activeProduct.DisableDaiAutoJump) return;
			if (activeProduct.AvailablePrograms.DAISlotConfig != DAILimit.None &&
				!instrument.DoesPropertyExistOnHI("Os.DaiPresetNumber")) {
				ExceptionHandler.HandleException(
					new DFuseException(
						"DAI Config error.  Trying to set DAI property when it doesn't exist in product.",
						ExceptionSeverity.Intermediate, 0));

			}
			if (activeProduct.AvailablePrograms.DAISlotConfig != DAILimit.None) {
				int daiSlot = -1;

				//Iterate through programs backwards.
				int daiPrograms = 0;
				var activeProgs = activeProduct.AvailablePrograms.FindAll(s => s.IsActive);
				for (int i = activeProgs.Count - 1; i > 0; i--) {
					var slot = activeProgs[i];
					if (slot != null && slot.Program != null && slot.Program.Environment != null) {
						if (slot.Program.Environment.ID == "DAI" || slot.Program.Environment.ID == "DAIPlusM") {
							daiSlot = i;
							daiPrograms++;
						}
					}
				}

				var liftPrograms = instrument.GetPropertyObject("NumberOfDaiPresets");
				if (liftPrograms != null) {
					liftPrograms.Set(daiPrograms);
				}

				var liftActiveProgram = instrument.GetPropertyObject("Os.DaiPresetNumber");
				if (liftActiveProgram != null) {
					if (activeProduct.AvailablePrograms.DAISlotConfig == DAILimit.DAI_SLOTS_ACTIVE_PROGRAMS_PLUS_VIRTUAL && daiPrograms == 2) {
						daiSlot++;
					}
					liftActiveProgram.Set(daiSlot);
				}
			}
		}

	}
}
