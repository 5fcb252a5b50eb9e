/*
 * Loads stored fitting data for each ear from the device info space and from fitting-software data
 * items into the session, its active products and their program slots.
 * ReadInfoSpaceProgramFittingData is the per-ear entry point: it works out legacy status through
 * IsLegacyDevice, records it in _IsLegacyRight or _IsLegacyLeft, and sends each hearing-instrument
 * program to either ReadProgramFittingData or ReadProgramFittingDataWithLegacyMigration, while
 * accessory programs always take the plain reader. Both program readers resolve the fitting rule
 * into _Session.TargetRule, choose the slot's current environment, then load autorelation,
 * compression, bass-boost and profile feature values. Other helpers fill fitting-rule properties,
 * product parameters, real-ear measurements, tube and dome sizes, and remote-control program
 * display names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using Feature = CyveZo.Fuse.DomainFeatures.Feature;
using Environment = CyveZo.Fuse.Domain.Environment;
using CyveZo.Fuse.ADLEVFTCommon;
using System.Windows;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DeviceAccessLayer;
using InfoSpaceService = CyveZo.Fuse.DeviceAccessLayer.InfoSpaceService;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.FittingRules;


namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Private Methods
        /// <summary>
        /// Copies the tube-size and dome-size values from fitting-software data into the product's
        /// hearing-instrument features, looking each one up by the product's ear side and the
        /// feature's own ID.
        /// </summary>
        private void ReadPhysicalPropertiesInfoSpaceParamters(ActiveProduct activeProduct)
        {
            // Nothing is read unless the product exists, has a non-blank serial number and a
            // feature dictionary, so a product that is not yet identified keeps its current
            // feature values.
            if (activeProduct != null && !string.IsNullOrWhiteSpace(activeProduct.SerialNumber) && activeProduct.HIFeatures != null)
            {
                // Each feature is optional: a missing key, or a feature with an empty ID, is
                // skipped and its Value stays as it was.
                if(activeProduct.HIFeatures.ContainsKey("JALLERIX.TubeSize"))
                {
                    Feature tubeSizeFeature = activeProduct.HIFeatures["JALLERIX.TubeSize"];
                    if(!string.IsNullOrEmpty(tubeSizeFeature.RatatoskID))
                    {
                        tubeSizeFeature.Value = GetFittingSoftWareDataItem(activeProduct.EarSide, tubeSizeFeature.RatatoskID);
                    }
                }

                if(activeProduct.HIFeatures.ContainsKey("JALLERIX.DomeSize"))
                {
                    Feature domeSizeFeature = activeProduct.HIFeatures["JALLERIX.DomeSize"];
                    if(!string.IsNullOrEmpty(domeSizeFeature.RatatoskID))
                    {
                        domeSizeFeature.Value = GetFittingSoftWareDataItem(activeProduct.EarSide, domeSizeFeature.RatatoskID);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the session's fitting-rule properties from info-space parameters stored under the
        /// given serial number.
        /// </summary>
        private void ReadFittingRuleAndParameter(string serialNumber)
        {
            // When the info space for this serial number is not valid, nothing is assigned, so the
            // properties keep whatever values they held before.
            if (InfoSpaceService.InfoSpace.IsInfoSpaceValid(serialNumber))
            {
                _Session.FittingRuleProperties.ClientType = (AdultChild)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AdultChild);
                _Session.FittingRuleProperties.Depth = (FittingDepth)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.FittingDepth);
                _Session.FittingRuleProperties.Fitting = (AidQuantities)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AidQuantities);
                _Session.FittingRuleProperties.Gender = (NAL_NL2_Gender)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NAL_NL2_Gender);
                _Session.FittingRuleProperties.Limits = (Limits)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Limits);
                _Session.FittingRuleProperties.MicDirection = (MicPositions)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.MicPositions);
                _Session.FittingRuleProperties.Orientation = (Orientations)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Orientations);
                _Session.FittingRuleProperties.LanguageOption = (NL2Language)InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.NL2Language);
                // Unlike the assignments above, age in months and channel count are stored as the
                // raw parameter values without an enum cast.
                _Session.FittingRuleProperties.AgeInMonth = InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.AgeInMoths);
                _Session.FittingRuleProperties.Channels = InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.Channel);
            }
        }
        /// <summary>
        /// Copies the two satisfaction parameters from the info space into the product; a null
        /// product is ignored.
        /// </summary>
        private void ReadIntoActiveProductParameter(string serialNumber, ActiveProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return;
            }
            // No info-space validity check is made here, so each value is whatever the info space
            // returns for this serial number.
            activeProduct.SatisfyPerDay = InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.SatisfyPerDay);
            activeProduct.SatisfyDurationPeriod = InfoSpaceService.InfoSpace.GetInfoSpaceEnumParameterValue(serialNumber, InfoSpaceParameterTypes.SatisfyDurationPeriod);
        }

        /// <summary>
        /// Reads measurements data for the given ear side from InfoSpace.
        /// </summary>
        private void ReadRealEarMeasurementData(string serialNumber, EarSide side)
        {
            // Read RIC real ear measurement data
            RealEarMeasurementData ricData = InfoSpaceService.InfoSpace.GetRealEarMeasurementsData(serialNumber, RemDataType.RECD);
            // Both reads are keyed only by serial number; side only picks where the session stores
            // the data, and a null result leaves any data already held for that type untouched.
            if (ricData != null)
            {
                _Session.SetRealEarMeasurementData(side, RemDataType.RECD, ricData);
            }

            // Read fitted/final real ear measurement data
            RealEarMeasurementData fittedData = InfoSpaceService.InfoSpace.GetRealEarMeasurementsData(serialNumber, RemDataType.REUG);
            if (fittedData != null)
            {
                _Session.SetRealEarMeasurementData(side, RemDataType.REUG, fittedData);
            }
        }

        /// <summary>
        /// Reads program fitting data from the info space and updates client, for both hearing instrument
        /// and accessory slots.
        /// </summary>
        private void ReadInfoSpaceProgramFittingData(EarSide side)
        {
            // Only a single ear can be read; NO_EARS and BOTH_EARS return at once, so callers
            // handling both ears must call once per side.
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);

            if (activeProduct != null)
            {
                // The per-side legacy flag is refreshed on every call, even before any program is
                // read, so later code can consult _IsLegacyRight or _IsLegacyLeft for this ear.
                bool isLegacy = IsLegacyDevice(activeProduct);
                if (side == EarSide.RIGHT_EAR)
                {
                    _IsLegacyRight = isLegacy;

                }
                else if (side == EarSide.LEFT_EAR)
                {
                    _IsLegacyLeft = isLegacy;
                }

                // Legacy devices use the migration reader, which may keep a legacy environment
                // selection; other devices use the plain reader, which also applies the
                // environment mapper and the wind-noise check.
                if (isLegacy == true)
                {
                    activeProduct.AvailablePrograms.ForEach(ps => this.ReadProgramFittingDataWithLegacyMigration(ps, side));
                }
                else
                {
                    activeProduct.AvailablePrograms.ForEach(ps => this.ReadProgramFittingData(ps, side));
                }




                // Accessory programs always go through the plain reader, whatever the device's
                // legacy status.
                activeProduct.AccessoryPrograms.ForEach(ps => this.ReadProgramFittingData(ps, side));
            }

        }

        /// <summary>
        /// Sets display names for every program and accessory slot of one ear from the program-name
        /// feature; both ears, or no ear, return at once.
        /// </summary>
        private void ReadRemoteControlProgramNames(EarSide side)
        {
            if (side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                return;
            }
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);

            // The product store is required because its MFI support level decides what happens to
            // a slot whose names are all empty.
            if (activeProduct != null && activeProduct.ProductStore != null)
            {
                activeProduct.AvailablePrograms.ForEach(ps => this.ReadRemoteControlProgramNames(ps, side, activeProduct.ProductStore.MFISupportLevel));
                activeProduct.AccessoryPrograms.ForEach(ps => this.ReadRemoteControlProgramNames(ps, side, activeProduct.ProductStore.MFISupportLevel));
            }
        }

        /// <summary>
        /// Builds one slot's display name by joining its non-trailing program names with ";" after
        /// BLE unused names have been blanked.
        /// </summary>
        private void ReadRemoteControlProgramNames(ProgramSlot slot, EarSide side, MFISupportLevel mFISupportLevel)
        {
            // Inactive or hearing-instrument-disabled slots keep their existing display name.
            if (slot.IsActive == true && slot.IsHIEnabled == true)
            {
                var programImageNamesList = GetFeatureOnProgram(side,
                        slot.Program.ProgramIndex, "ProgramName") as string[];                

                // For BLE devices this replaces entries equal to the unused-program name with
                // empty strings before the names are trimmed and joined.
                programImageNamesList = UpdateUnusedProgramNameUponRatRequest(slot, side, programImageNamesList);
                List<string> programImageNames = programImageNamesList.ToList(); //convert array to list
                // Trailing empty entries are cut, while empty entries between names are kept as
                // gaps: ["A","","B","",""] gives lastIndex 3, two entries are removed, and the
                // display name becomes "A;;B".
                if (programImageNames.Exists(s => !string.IsNullOrEmpty(s)))
                {
                    // Last finds the last non-empty name, and LastIndexOf of that same value
                    // returns its position, since no later entry can hold it; adding one gives the
                    // count of entries to keep.
                    int lastIndex = programImageNames.LastIndexOf(programImageNames.Last(s => !string.IsNullOrEmpty(s))) + 1;
                    programImageNames.RemoveRange(lastIndex, programImageNames.Count() - lastIndex);
                    slot.Program.DisplayName = string.Join(";", programImageNames.ToArray());
                }
                else
                {
                    // With all names empty, the display name is cleared only when the device has
                    // no MFI support; otherwise the previous display name is left as it is.
                    if (mFISupportLevel == MFISupportLevel.NoSupport)
                    {
                        slot.Program.DisplayName = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// For BLE devices, returns a three-entry copy of the program names with any entry equal to
        /// the program's unused-name value set to empty; other products, or a null names array, get
        /// the input back unchanged.
        /// </summary>
        private string[] UpdateUnusedProgramNameUponRatRequest(ProgramSlot slot, EarSide side, string[] programArrayName)
        {
            string[] unused = new string[3];
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            // The three-entry array is only used when this check passes and an unused name is
            // present; all other paths return the caller's array as it is.
            if (activeProduct == null || !activeProduct.IsBLEDevice || programArrayName == null)
            {
                return programArrayName;
            }

            var unusedProgramString = GetFeatureOnProgram(side,
                slot.Program.ProgramIndex, "UnusedProgramName") as string;

            // With a non-empty unused name the result always has exactly three entries:
            // ["Tv","Unused","Music","X"] with "Unused" gives ["Tv","","Music"], and
            // ["Tv","Music"] gives ["Tv","Music",""].
            if (unusedProgramString != null && unusedProgramString.Length > 0)
            {
                for (int i = 0; i < unused.Count(); i++)
                {
                    // Positions past the end of the input, and entries matching the unused name,
                    // become empty strings; input entries beyond the third are dropped.
                    if (i < programArrayName.Count() && programArrayName[i] != unusedProgramString)
                    {
                        unused[i] = programArrayName[i];
                    }
                    else
                    {
                        unused[i] = string.Empty;
                    }
                }
            }
            else
            {
                // A null or empty unused name means nothing is blanked, and the original array is
                // returned, keeping its own length.
                unused = programArrayName;
            }

            return unused;
        }

        /// <summary>
        /// A device counts as legacy only when the product is flagged all-around legacy, has a
        /// serial number, and the info space confirms it; each check short-circuits to false.
        /// </summary>
        private bool IsLegacyDevice(ActiveProduct ap)
        {
            if (!ap.IsAllAroundLegacy)
            {
                return false;
            }

            string sn = ap.SerialNumber;
            if (string.IsNullOrEmpty(sn))
            {
                return false;
            }

            // Only reached when the product flag is set and a serial number exists, so the
            // info-space query always gets a non-empty serial number.
            return InfoSpaceService.InfoSpace.IsAllAroundLegacyDevice(sn);
        }

        /// <summary>
        /// Reads one program's stored fitting state: fitting rule, environment, wind-noise
        /// override, autorelation and three feature values. Inactive or hearing-instrument-disabled
        /// slots are skipped.
        /// </summary>
        private void ReadProgramFittingData(ProgramSlot slot, EarSide side)
        {
            if (slot.IsActive == true && slot.IsHIEnabled == true)
            {
                ActiveProduct activeproduct = _Session.GetActiveProduct(side);
                var programIndex = slot.Program.ProgramIndex;

                // The stored rule item is converted to a long and split into integers; the first
                // is used as the rule id and the second as the base-type id that a custom rule is
                // built from.
                List<int> ruleID = Utils.Split(Convert.ToInt64(GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.FittingRule", programIndex, true))).ToList<int>();
                string ruleId = ruleID[0].ToString();
                string baseTypeId = ruleID[1].ToString();
                // The rule block runs only when the session's target rule differs, so the custom
                // environment offsets are read and built only when the rule changes between
                // programs.
                if (_Session.TargetRule == null || _Session.TargetRule.ID != ruleId)
                {
                    Ratatosk.Numeric.Curve[] offsets = (Ratatosk.Numeric.Curve[])GetFittingSoftWareDataItem(side,
                        "FittingSoftwareData.CustomEnvironmentOffsets", programIndex, true);

                    CurveCollection customEnvironmentOffsets = null;
                    // Offsets are turned into compression curves only when both the stored offsets
                    // and the default input levels exist; otherwise null is passed on as the
                    // custom offsets.
                    if (offsets != null && _Session.FittingRuleManager.DefaultInputLevels != null)
                    {
                        customEnvironmentOffsets = new CurveCollection();

                        int index = 0;
                        foreach (Ratatosk.Numeric.Curve curve in offsets)
                        {
                            SortedList<double, SysCurvePoint> sortedList = curve.Pairs.ToCurvePairs();
                            InputLevels inputLevels = _Session.FittingRuleManager.DefaultInputLevels[index++];

                            // On the last curve, when fewer curves than default input levels
                            // exist, one input level is skipped: with 5 curves and 7 levels,
                            // curves 0 to 3 use levels 0 to 3 and curve 4 uses level 5.
                            if (index == offsets.Count() && offsets.Count() < _Session.FittingRuleManager.DefaultInputLevels.Count())
                            {
                                //BDU8750 has 7 channels but JALLERIX is always kept only 5 channels, but CustomEnvironment is reserved 7 curves
                                //In index 5 and 6, the value should be default with index-4
                                inputLevels = _Session.FittingRuleManager.DefaultInputLevels[index++];
                            }

                            SysCurve s = new SysCurve(
                                sortedList, CurveTypes.Compression, inputLevels);
                            customEnvironmentOffsets.Add(s);
                        }
                    }

                    // A temporary custom rule is created only when no rule with this id exists yet
                    // and the base-type id names one of the standard rules.
                    if (!_Session.FittingRuleManager.Rules.Exists(rv => rv.ID == ruleId))
                    {
                        RulePreferenceValue baseType = _Session.FittingRuleManager.StandardRules.FirstOrDefault(r => r.ID == baseTypeId);
                        if (baseType != null && baseType.ID == baseTypeId)
                        {
                            _Session.FittingRuleManager.CreateTempCustomRuleIfNeeded(ruleId ?? string.Empty, baseTypeId ?? string.Empty, customEnvironmentOffsets);
                        }
                    }

                    // Find returns null when no rule has this id, for example when the base type
                    // was not a standard rule, which leaves TargetRule null.
                    _Session.TargetRule = _Session.FittingRuleManager.Rules.Find(rv => rv.ID == ruleId);
                }

                // The stored environment id can be remapped through the session's mapper, which
                // works on the id's string form and whose result is converted back to a long.
                var environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.EnvironmentId", programIndex, true));
                if (_Session.EnvironmentMapper != null)
                {
                    environmentId = Convert.ToInt64(_Session.EnvironmentMapper(environmentId.ToString()));
                }
                // The current environment changes only when it is null or its number differs; Find
                // yields null when the slot has no environment with that number.
                if (slot.CurrentEnvironment == null || environmentId != slot.CurrentEnvironment.Number)
                {
                    slot.CurrentEnvironment = slot.Environments.Find(e => e.Number ==
                        environmentId);
                }

                //For WND EnvIDs: Streamer TVRadioPC+M and BTB_SPEECH+M shall be On by default when a program is fitted upon activation/opening, 
                //but in case it is Off then the program shall be kept Off_Locked.
                //Hearing device returns Env_ID=32768 when Streamer_TVRadioPCPlusM and 131072 when BTB_Speeach_PlusM
                //For the above mentioned Envs, the WND Level should be forced off according to the WND_force flag stored in device
                //Force WND_Off should only be applied to active program
                if (slot.CurrentEnvironment != null)
                {
                    // Only the two streamer-type environments held in _StreamerTVRadioPCPlusM and
                    // _BTBSpeechPlusM trigger the wind-noise override.
                    if (slot.CurrentEnvironment.Number == _StreamerTVRadioPCPlusM || slot.CurrentEnvironment.Number == _BTBSpeechPlusM)
                    {
                        //get WND level from program features
                        object wndReductionMode = this.GetFeatureOnProgram(side, programIndex, "WindNoiseReduction.ReductionMode");
                        // Any reduction mode other than null or "Off" sets the side's force flag
                        // and marks the host dirty; neither flag is cleared here, so a later
                        // program for the same ear leaves it set.
                        if (wndReductionMode != null && wndReductionMode.ToString() != "Off")
                        {
                            if (side == EarSide.RIGHT_EAR)
                            {
                                _RightForceWNROff = true;
                                _Session.IsHostDirty = true;
                            }
                            else
                            {
                                _LeftForceWNROff = true;
                                _Session.IsHostDirty = true;
                            }
                        }
                    }
                }

                // 169161, 170214
                // In FW 270, the active flag is derived from the auto relate flag, so the active flag stored in device is ignored.
                slot.Program.IsAutorelated = (bool)GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.IsAutorelated", programIndex, true);

                //Read Compression
                if (slot.Program.Environment.Features.ContainsKey("JALLERIX.CompressionMode"))
                {
                    Feature compressionFeature = slot.Program.Environment.Features["JALLERIX.CompressionMode"];
                    object compressionFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.CompressionMode",
                       programIndex, true);
                    // When the stored compression value is null, the feature, initial gain and
                    // CurrentCompressionMode are all left unchanged.
                    if (compressionFeatureValue != null)
                    {
                        compressionFeature.SetFeatureValueForRatatoskID(compressionFeatureValue.ToString());

                        // IsCompressionModeByUser must not change after program is opened before fitting is sent to device.
                        // So setup compression value after IsCompressionModeByUser is loaded from info space.
                        // At that time, we know if compression mode is changed by user, so SetupInitialGain.
                        slot.Program.SetupInitialGain();
                        CurveCompressionMode mode = 0;
                        // If the text does not parse as a CurveCompressionMode, TryParse leaves
                        // mode at its default of 0, and that is what gets assigned.
                        Enum.TryParse(compressionFeatureValue.ToString(), out mode);//set by rat id which -26/-28/-31/-49
                        slot.Program.CurrentCompressionMode = mode;
                    }
                }

                //LF Bass Boost fix
                if (slot.Program.Environment.Features.ContainsKey("JALLERIX.LFBassboost"))
                {
                    Feature lfBassBoostFeature = slot.Program.Environment.Features["JALLERIX.LFBassboost"];
                    object lfBassBoostFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.LFBassboost",
                        programIndex, true);
                    if (lfBassBoostFeatureValue != null)
                    {
                        lfBassBoostFeature.SetFeatureValueForRatatoskID(lfBassBoostFeatureValue.ToString());
                    }
                }

                //TSG Profile fix
                if (slot.Program.Environment.Features.ContainsKey("TSG.Profile"))
                {
                    Feature tsgProfileFeature = slot.Program.Environment.Features["TSG.Profile"];
                    object tsgProfileFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.TsgProfile", programIndex, true);
                    if (tsgProfileFeatureValue != null)
                    {
                        tsgProfileFeature.SetFeatureValueForRatatoskID(tsgProfileFeatureValue.ToString());
                    }
                }
            }
        }

        //This method is used for legacy devices to migrate to new hearing aids
        private void ReadProgramFittingDataWithLegacyMigration(ProgramSlot slot, EarSide side)
        {
            // Matches ReadProgramFittingData in rule, autorelation and feature handling, but
            // applies no environment mapper and no wind-noise override, and may keep the current
            // environment for legacy devices.
            if (slot.IsActive == true && slot.IsHIEnabled == true)
            {
                ActiveProduct activeproduct = _Session.GetActiveProduct(side);
                var programIndex = slot.Program.ProgramIndex;

                List<int> ruleID = Utils.Split(Convert.ToInt64(GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.FittingRule", programIndex, true))).ToList<int>();
                string ruleId = ruleID[0].ToString();
                string baseTypeId = ruleID[1].ToString();

                bool isLegacy;
                // Legacy status is asked again for each program here, rather than taken from the
                // per-side fields set by the caller.
                isLegacy = IsLegacyDevice(activeproduct);

                if (_Session.TargetRule == null || _Session.TargetRule.ID != ruleId)
                {
                    Ratatosk.Numeric.Curve[] offsets = (Ratatosk.Numeric.Curve[])GetFittingSoftWareDataItem(side,
                        "FittingSoftwareData.CustomEnvironmentOffsets", programIndex, true);

                    CurveCollection customEnvironmentOffsets = null;
                    if (offsets != null && _Session.FittingRuleManager.DefaultInputLevels != null)
                    {
                        customEnvironmentOffsets = new CurveCollection();

                        int index = 0;
                        foreach (Ratatosk.Numeric.Curve curve in offsets)
                        {
                            SortedList<double, SysCurvePoint> sortedList = curve.Pairs.ToCurvePairs();
                            InputLevels inputLevels = _Session.FittingRuleManager.DefaultInputLevels[index++];

                            if (index == offsets.Count() && offsets.Count() < _Session.FittingRuleManager.DefaultInputLevels.Count())
                            {
                                //BDU8750 has 7 channels but JALLERIX is always kept only 5 channels, but CustomEnvironment is reserved 7 curves
                                //In index 5 and 6, the value should be default with index-4
                                inputLevels = _Session.FittingRuleManager.DefaultInputLevels[index++];
                            }

                            SysCurve s = new SysCurve(
                                sortedList, CurveTypes.Compression, inputLevels);
                            customEnvironmentOffsets.Add(s);
                        }
                    }

                    if (!_Session.FittingRuleManager.Rules.Exists(rv => rv.ID == ruleId))
                    {
                        RulePreferenceValue baseType = _Session.FittingRuleManager.StandardRules.FirstOrDefault(r => r.ID == baseTypeId);
                        if (baseType != null && baseType.ID == baseTypeId)
                        {
                            _Session.FittingRuleManager.CreateTempCustomRuleIfNeeded(ruleId ?? string.Empty, baseTypeId ?? string.Empty, customEnvironmentOffsets);
                        }
                    }

                    _Session.TargetRule = _Session.FittingRuleManager.Rules.Find(rv => rv.ID == ruleId);
                }

                var environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.EnvironmentId", programIndex, true));

                // The environment is replaced when it is null, or when the id differs and either
                // the device is not legacy or the id is not the legacy basic-plus environment; so
                // a legacy device whose stored id maps to that environment keeps its current
                // selection.
                if (slot.CurrentEnvironment == null || (environmentId != slot.CurrentEnvironment.Number && (!isLegacy || !IsLegacyEnvironment(environmentId))))
                {
                    slot.CurrentEnvironment = slot.Environments.Find(e => e.Number ==
                        environmentId);
                }

                // 169161, 170214
                // In FW 270, the active flag is derived from the auto relate flag, so the active flag stored in device is ignored.
                slot.Program.IsAutorelated = (bool)GetFittingSoftWareDataItem(side,
                    "FittingSoftwareData.IsAutorelated", programIndex, true);

                //Read Compression
                if (slot.Program.Environment.Features.ContainsKey("JALLERIX.CompressionMode"))
                {
                    Feature compressionFeature = slot.Program.Environment.Features["JALLERIX.CompressionMode"];
                    object compressionFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.CompressionMode",
                       programIndex, true);
                    if (compressionFeatureValue != null)
                    {
                        compressionFeature.SetFeatureValueForRatatoskID(compressionFeatureValue.ToString());

                        // IsCompressionModeByUser must not change after program is opened before fitting is sent to device.
                        // So setup compression value after IsCompressionModeByUser is loaded from info space.
                        // At that time, we know if compression mode is changed by user, so SetupInitialGain.
                        slot.Program.SetupInitialGain();
                        CurveCompressionMode mode = 0;
                        Enum.TryParse(compressionFeatureValue.ToString(), out mode);//set by rat id which -26/-28/-31/-49
                        slot.Program.CurrentCompressionMode = mode;
                    }
                }

                //LF Bass Boost fix
                if (slot.Program.Environment.Features.ContainsKey("JALLERIX.LFBassboost"))
                {
                    Feature lfBassBoostFeature = slot.Program.Environment.Features["JALLERIX.LFBassboost"];
                    object lfBassBoostFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.LFBassboost",
                        programIndex, true);
                    if (lfBassBoostFeatureValue != null)
                    {
                        lfBassBoostFeature.SetFeatureValueForRatatoskID(lfBassBoostFeatureValue.ToString());
                    }
                }

                //TSG Profile fix
                if (slot.Program.Environment.Features.ContainsKey("TSG.Profile"))
                {
                    Feature tsgProfileFeature = slot.Program.Environment.Features["TSG.Profile"];
                    object tsgProfileFeatureValue = GetFittingSoftWareDataItem(side, "FittingSoftwareData.TsgProfile", programIndex, true);
                    if (tsgProfileFeatureValue != null)
                    {
                        tsgProfileFeature.SetFeatureValueForRatatoskID(tsgProfileFeatureValue.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the environment id corresponds to the basic+ (basic+ssw) legacy environment or not
        /// </summary>
        /// <param name="environmentId">Environment id</param>
        /// <returns>Whether the environment id corresponds to the basic+ (basic+ssw) legacy environment or not</returns>
        private bool IsLegacyEnvironment(long environmentId)
        {
            // An empty name, which is what remains when either mapper is missing, always gives
            // false.
            string envString = string.Empty;
            string basicPlusSSW = "BasicPlusSoftSwitching";

            // As in GetMigratedEnvironmentId, the id is mapped to its name by the legacy mapper,
            // and only while the migrate mapper is set.
            if (Session.Instance.LegacyMigrateEnvironmentMapper != null && _Session.LegacyEnvironmentMapper != null)
            {
                // The id's string form is mapped to an environment name; the migrate mapper is
                // only checked for presence and is not called.
                envString = _Session.LegacyEnvironmentMapper(environmentId.ToString());
            }

            // Only an exact, case-sensitive match with the basic-plus soft-switching name returns
            // true.
            return !string.IsNullOrEmpty(envString) && envString == basicPlusSSW;
        }
        #endregion
    }
}
