/*
 * Copies program-level settings from a source active product into the destination's temp programs
 * during a settings transfer. CopyProgramLevelFeaturesToTemp works out the shared flags first,
 * then transfers the regular programs, then the accessory programs, and for two transfer types
 * finally the mix-in features. Regular programs are paired by list position and accessory programs
 * by ProgramIndex. Each pair goes through TransferProgramToTemp, which resets the destination
 * program to its environment and then overlays source values. Destination programs left without a
 * source partner are post-processed afterwards. Behaviour depends on instance fields such as
 * _TransferSettingsType, _CrosTransferSettingsType, _IsLegacyTransfer and _SkipSessionTsgTransfer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.UndoRedoService;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.StringService;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.DomainSupport.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        private async Task CopyProgramLevelFeaturesToTemp(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // When IsSrcOrDestCrosTxDevice is true for the source ear side, only the destination's
            // Satisfy flag counts; otherwise both products must have it enabled.
            bool satisfyEnabled = IsSrcOrDestCrosTxDevice(apSrc.EarSide) ? apDest.IsSatisfyEnabled : apSrc.IsSatisfyEnabled && apDest.IsSatisfyEnabled;
            bool copyProgramDisplayName = ShouldCopyProgramDisplayName(apSrc, apDest);
            // Recomputed on every call and kept in a field rather than passed down; true only when
            // the source has a MaRIE configuration and the destination has none.
            _IsMaRIEToNonMaRIETransfer = HasMaRIEConfiguration(apSrc) && !HasMaRIEConfiguration(apDest);

            // The awaits run one after the other, so regular programs are always finished before
            // accessory programs start.
            await TransferRealProgramsToTemp(apSrc, apDest, satisfyEnabled, copyProgramDisplayName);
            await TransferAccessoryProgramsToTemp(apSrc, apDest, satisfyEnabled, copyProgramDisplayName);

            // Mix-in features are copied only for these two transfer types, and only after both
            // program passes.
            if (_TransferSettingsType == TransferSettingsType.DookuToPalpatineType || _TransferSettingsType == TransferSettingsType.PalpatineToDookuType)
            {
                TransferMixIn.TransferMixInFeaturesToTemp(apSrc, apDest, _TransferSettingsType);
            }
        }

        /// <summary>
        /// Pairs each source program with the destination program at the same list position,
        /// creating a destination program when that slot does not exist yet. Source programs past
        /// the destination's MaximumPrograms are dropped.
        /// </summary>
        private async Task TransferRealProgramsToTemp(ActiveProduct apSrc, ActiveProduct apDest, bool satisfyEnabled, bool copyProgramDisplayName)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }

            List<Program> programsSrc = apSrc.AvailablePrograms;
            List<Program> programsDest = apDest.AvailablePrograms;
            if (programsSrc == null || programsDest == null)
            {
                return;
            }

            try
            {
                foreach (Program programSrc in programsSrc)
                {
                    if (programSrc == null)
                    {
                        continue;
                    }

                    // IndexOf searches the list from the start, so the position is that of the
                    // first equal entry. With MaximumPrograms 4, the fifth source program (idx 4)
                    // is skipped.
                    var idx = programsSrc.IndexOf(programSrc);
                    if (idx >= apDest.MaximumPrograms)
                    {
                        continue;
                    }

                    IProgram programDest = null;
                    // An existing destination slot is reused and renumbered to the source
                    // program's ProgramIndex, whatever it held before.
                    if (idx < programsDest.Count)
                    {
                        programDest = programsDest[idx];
                        programDest.ProgramIndex = programSrc.ProgramIndex;
                    }
                    else
                    {
                        //try to use proper environment
                        DomainEnvironment environmentDest = GetEnvironment(apDest, programSrc.EnvironmentId);
                        // When the destination has no environment with the source's ID, a monaural
                        // CROS TX destination borrows the source's own environment, except for
                        // Miscellaneous. Every other case tries the alternate environment ID from
                        // ConfigMan.
                        if (environmentDest == null)
                        {
                            if (CrosHandler.TxSide.IsMonaural() && CrosHandler.TxSide == apDest.EarSide && programSrc.EnvironmentId != (short)Environments.Miscellaneous)
                            {
                                environmentDest = GetEnvironment(apSrc, programSrc.EnvironmentId);
                            }
                            else
                            {
                                var alternativeEnvriomentId = ConfigMan.Instance.GetAlternateEnvironmentID(programSrc.EnvironmentId);
                                environmentDest = GetEnvironment(apDest, alternativeEnvriomentId);
                            }
                        }
                        if (environmentDest != null)
                        {
                            // If no environment is found by either route, programDest stays null
                            // and this source program is not transferred.
                            programDest = await CreateAndSetUpProgramOnTemp(apDest, programSrc.ProgramIndex, environmentDest);
                            // A freshly created program receives the source name only when it has
                            // none and the destination is the CROS TX side.
                            if (string.IsNullOrEmpty(programDest.DisplayName) && CrosHandler.TxSide == apDest.EarSide)
                            {
                                programDest.DisplayName = programSrc.DisplayName;
                            }
                        }
                    }

                    if (programDest != null)
                    {
                        await TransferProgramToTemp(apSrc, apDest, programSrc, programDest, satisfyEnabled, copyProgramDisplayName);

                        // TransferProgramToTemp returns before CopyOther for a TX-swap transfer,
                        // so the display name is copied here instead.
                        if (_CrosTransferSettingsType == CrosTransferSettingsType.CrosToCrosWithTxSwap && copyProgramDisplayName)
                        {
                            programDest.DisplayName = programSrc.DisplayName;
                        }
                    }

                    programDest = null;
                }

                if (programsDest != null)
                {
                    // Passing false skips the MPO initialization and makes the binaural sync read
                    // only from programs with a lower ProgramIndex.
                    ProcessFeaturesForNotInSrcProgram(apDest, programsSrc, programsDest, false);
                }
            }
            catch (Exception err)
            {
                // Exceptions are logged and not rethrown. Programs handled before the failure keep
                // their changes, and post-processing is skipped.
                CyveZoLogger.Instance.LogException(err);
            }
        }

        /// <summary>
        /// Runs after a transfer loop on destination programs whose ProgramIndex has no source
        /// match. MPO initialization happens first and for accessory programs only, then the
        /// binaural sync, then the UPReceiver hiding.
        /// </summary>
        private void ProcessFeaturesForNotInSrcProgram(ActiveProduct apDest, List<Program> programsSrc, List<Program> programsDest, bool isAccessoryProgram)
        {
            if (isAccessoryProgram)
            {
                InitializeMPOForNotInSrcProgram(programsSrc, programsDest);
            }

            SyncE2EFeaturesForNotInSrcProgram(apDest, programsSrc, programsDest, isAccessoryProgram);
            ProcessUPRecieverRestrictionForNotInSrcProgram(apDest, programsSrc, programsDest);
        }

        private void ProcessUPRecieverRestrictionForNotInSrcProgram(IActiveProduct apDest, List<Program> programsSrc, List<Program> programsDest)
        {
            // Products that support multiple compression modes keep their UPReceiver features
            // visible.
            if (apDest?.AllPrograms == null || apDest.SupportsMultipleCompressionModesInCurrentConfiguration)
            {
                return;
            }

            foreach (var programDest in programsDest)
            {
                if (programDest == null) continue;
                IProgram programSrc = programsSrc?.FirstOrDefault(p => p.ProgramIndex == programDest.ProgramIndex);
                if (programSrc == null)
                {
                    // Only destination programs with no source program of the same ProgramIndex
                    // are affected.
                    var listfeatureDest = programDest.Features.Where(ftr => ftr.FeatureRestriction == FeatureRestrictionType.UPReceiver);
                    if (listfeatureDest == null)
                    {
                        continue;   
                    }

                    // Every feature restricted to UPReceiver in such a program is hidden.
                    listfeatureDest?.ToList()?.ForEach(ftr => ftr.IsVisible = false);
                }
            }
        }

        /// <summary>
        /// Accessory programs are paired by ProgramIndex, not by position. A source accessory
        /// program with no destination counterpart is not created, and is simply skipped.
        /// </summary>
        private async Task TransferAccessoryProgramsToTemp(ActiveProduct apSrc, ActiveProduct apDest, bool satisfyEnabled, bool copyProgramDisplayName)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }

            List<Program> programsSrc = apSrc.AccessoryPrograms;
            List<Program> programsDest = apDest.AccessoryPrograms;
            if (programsSrc == null || programsDest == null)
            {
                return;
            }

            try
            {
                foreach (Program programSrc in programsSrc)
                {
                    if (programSrc == null)
                    {
                        continue;
                    }

                    IProgram programDest = programsDest?.FirstOrDefault(p => p.ProgramIndex == programSrc.ProgramIndex);
                    // A matched AutoPhone program may be replaced by a newly created one whose
                    // environment suits the source.
                    if (programDest != null && programSrc.ProgramIndex == (int)ProgramIndex.AutoPhone)
                    {
                        programDest = await SetUpAutoPhoneProgramToTemp(apDest, programDest, programSrc);
                    }

                    if (programDest != null)
                    {
                        await TransferProgramToTemp(apSrc, apDest, programSrc, programDest, satisfyEnabled, copyProgramDisplayName);
                    }
                }

                if (programsDest != null)
                {
                    // AutoPhone programs present only in the destination are removed before
                    // post-processing, so they get no MPO or feature sync.
                    programsDest = RemovePhoneNowIfNotInSrc(programsSrc, programsDest);
                }

                if (programsDest != null)
                {
                    ProcessFeaturesForNotInSrcProgram(apDest,programsSrc, programsDest, true);
                }
            }
            catch (Exception err)
            {
                CyveZoLogger.Instance.LogException(err);
            }
        }

        /// <summary>
        /// Resets MPO to the fitting rule's MPO on each destination program that has no source
        /// match. Programs without a FittingRule are left unchanged.
        /// </summary>
        private void InitializeMPOForNotInSrcProgram(List<Program> programsSrc, List<Program> programsDest)
        {
            foreach (var programDest in programsDest)
            {
                if (programDest == null) continue;
                IProgram programSrc = programsSrc?.FirstOrDefault(p => p.ProgramIndex == programDest.ProgramIndex);

                if (programSrc == null && programDest.FittingRule != null)
                {
                    programDest.MPO = programDest.FittingRule.MPO;
                }
            }
        }

        /// <summary>
        /// Removes destination AutoPhone programs that have no source program with the same
        /// ProgramIndex. It changes the given list and returns that same list.
        /// </summary>
        private List<Program> RemovePhoneNowIfNotInSrc(List<Program> programsSrc, List<Program> programsDest)
        {
            if (programsSrc == null || programsDest == null)
            {
                return programsDest;
            }

            // Matches are gathered first and removed afterwards, so the list is never changed
            // while it is being enumerated.
            List<IProgram> list = new List<IProgram>();
            foreach (var programDest in programsDest)
            {
                if (programDest == null) continue;
                IProgram programSrc = programsSrc.FirstOrDefault(p => p.ProgramIndex == programDest.ProgramIndex);

                if (programSrc == null && programDest.ProgramIndex == (int)ProgramIndex.AutoPhone)
                {
                    list.Add(programDest);
                }
            }

            if (list != null && list.Count > 0)
            {
                for (var i = list.Count - 1; i >= 0; i--)
                {
                    // Only Program instances can be removed from a List<Program>, hence the type
                    // test.
                    if (list[i] is Program program)
                    {
                        programsDest.Remove(program);
                    }
                }
            }

            return programsDest;
        }

        /// <summary>
        /// For each destination program without a source match, every binaural enum feature takes
        /// its value from another program in AllPrograms that has the same feature ID.
        /// </summary>
        private void SyncE2EFeaturesForNotInSrcProgram(ActiveProduct apDest, List<Program> programsSrc, List<Program> programsDest, bool isAccessoryProgram= false)
        {
            if (apDest?.AllPrograms == null)
            {
                return;
            }

            foreach (var programDest in programsDest)
            {
                if (programDest == null) continue;
                IProgram programSrc = programsSrc?.FirstOrDefault(p => p.ProgramIndex == programDest.ProgramIndex);

                if (programSrc == null)
                {
                    foreach (var featureDest in programDest.Features.Where(f => f.NeedsBinaural && f.DataType == FeatureDataType.Enum))
                    {
                        if (featureDest == null) continue;

                        Program feature = null;
                        if (isAccessoryProgram)
                        {
                            // For accessory programs the first program in AllPrograms carrying the
                            // feature is used, whatever its index.
                            feature = apDest.AllPrograms.FirstOrDefault(p => p.HasFeature(featureDest.FeatureID)) as Program;
                        }
                        else
                        {
                            // For regular programs only lower indexes count. A program at index 3
                            // copies from the first of programs 0 to 2, in AllPrograms order, that
                            // has the feature.
                            feature = apDest.AllPrograms.FirstOrDefault(p => p.ProgramIndex < programDest.ProgramIndex && p.HasFeature(featureDest.FeatureID)) as Program;
                        }

                        // Despite its name, feature holds the program that was found, and
                        // featureSrc is its matching feature. Nothing is copied when no such
                        // program exists.
                        var featureSrc = feature?.Features?.FirstOrDefault(f => f.FeatureID == featureDest.FeatureID);

                        if (featureSrc != null)
                        {
                            TransferFeatures.CopyFeatureValue(featureSrc, featureDest);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns non-AutoPhone programs untouched. For AutoPhone it creates a fresh program on
        /// the source's environment, or on the alternate environment when the source's environment
        /// is unusable. If neither exists, the original destination program is returned.
        /// </summary>
        private async Task<IProgram> SetUpAutoPhoneProgramToTemp(ActiveProduct apDest, IProgram programDest, IProgram programSrc)
        {
            if (programDest.ProgramIndex != (int)ProgramIndex.AutoPhone)
            {
                return programDest;
            }

            DomainEnvironment envDest = GetEnvironment(apDest, programSrc.EnvironmentId);
            // The alternate ID is also used when the found environment is the special AutoPhone
            // environment itself.
            if (envDest == null || !IsAutoPhoneWithAvailableEnvironment(programDest, envDest))
            {
                var alternativeEnvriomentId = ConfigMan.Instance.GetAlternateEnvironmentID(programSrc.EnvironmentId);
                envDest = GetEnvironment(apDest, alternativeEnvriomentId);
            }

            if (envDest != null)
            {
                programDest = await CreateAndSetUpProgramOnTemp(apDest, programSrc.ProgramIndex, envDest);
            }

            return programDest;
        }

        /// <summary>
        /// Returns false only for an AutoPhone program paired with a Special-type environment whose
        /// ID is AutoPhone. Any other program, including null, is accepted.
        /// </summary>
        private bool IsAutoPhoneWithAvailableEnvironment(IProgram program, DomainEnvironment env)
        {
            if (program == null || program.ProgramIndex != (int)ProgramIndex.AutoPhone)
            {
                return true;
            }

            // env is dereferenced here, so callers must pass a non-null environment;
            // SetUpAutoPhoneProgramToTemp checks it first.
            return env.Type != EnvironmentType.Special || env.EnvironmentID != (short)CyveZo.XPlatform.Common.Environments.AutoPhone;
        }

        /// <summary>
        /// Resets the destination program to its environment, and then, outside TX-swap and CROS TX
        /// cases, copies compression mode, features or TSG, and gains and MPO. Bookkeeping comes
        /// last. It returns quietly when either environment cannot be resolved.
        /// </summary>
        private async Task TransferProgramToTemp(IActiveProduct apSrc, IActiveProduct apDest, IProgram programSrc, IProgram programDest, bool satisfyEnabled, bool copyProgramDisplayName)
        {
            if (apSrc == null || apDest == null || programSrc == null || programDest == null)
            {
                return;
            }

            DomainEnvironment environmentSrc = GetEnvironment(programSrc.Side, programSrc.EnvironmentId, false);
            if (environmentSrc == null)
            {
                return;
            }

            // The destination environment is looked up by the source's environment ID on the
            // destination program's side, falling back to GetAvailableTempEnvironment.
            DomainEnvironment environmentDest = GetEnvironment(programDest.Side, programSrc.EnvironmentId, true) ?? GetAvailableTempEnvironment(programSrc, programDest);
            if (environmentDest == null)
            {
                return;
            }
                        
            CyveZoLogger.Instance.Log($"TransferSettings:: SRC Environment {environmentSrc.EnvironmentName.StringValue}; Side = {programDest.Side}; index = {programDest.ProgramIndex}", XPlatform.Logging.Interfaces.Category.AccessLayer);
            CyveZoLogger.Instance.Log($"TransferSettings:: DEST Environment {environmentDest.EnvironmentName.StringValue}", XPlatform.Logging.Interfaces.Category.AccessLayer);

            bool supportsUpReceiverFeatures = apDest.SupportsMultipleCompressionModesInCurrentConfiguration;
            // The reset happens before any copying, so all later copies overlay environment
            // defaults rather than the previous destination values.
            ProgramsHandler.ResetProgramFeaturesToEnvironment(programDest, environmentDest, copyProgramDisplayName, supportsUpReceiverFeatures);

            // A TX-swap transfer stops after the reset; even CopyOther is skipped.
            if (_CrosTransferSettingsType == CrosTransferSettingsType.CrosToCrosWithTxSwap)
            {
                return;
            }

            // When the source side is a CROS TX device, compression, features, TSG, gains and MPO
            // are all skipped, and only CopyOther runs.
            if (!IsSrcOrDestCrosTxDevice(apSrc.EarSide))
            {
                await HandleCompressionMode(apSrc, apDest, programSrc, programDest);

                CyveZoLogger.Instance.Log($"TransferSettings:: SRC Environment ID = {environmentSrc.EnvironmentID}; DEST Environment ID = {environmentDest.EnvironmentID}", XPlatform.Logging.Interfaces.Category.AccessLayer);
                // Evaluated before CopyProgramFeaturesToTemp, so the name decision rests on the
                // source name and the environment IDs as they were at this point.
                bool transferDisplayNameForSpeechInNoise = copyProgramDisplayName && !string.IsNullOrEmpty(programSrc.DisplayName) && SpeechInNoiseTransfer(environmentSrc.EnvironmentID, environmentDest.EnvironmentID);
                // Full feature copying needs the same environment or a SpeechInNoise/Restaurant
                // pair. Any other mismatch falls through to the TSG-only path.
                if (environmentDest.EnvironmentID == environmentSrc.EnvironmentID || SpeechInNoiseTransfer(environmentSrc.EnvironmentID, environmentDest.EnvironmentID))
                {
                    await CopyProgramFeaturesToTemp(apDest, programSrc, programDest, apSrc, supportsUpReceiverFeatures);

                    if (transferDisplayNameForSpeechInNoise)
                    {
                        programDest.DisplayName = programSrc.DisplayName;
                    }
                }
                else if (!_SkipSessionTsgTransfer)
                {
                    if (HasEnabledTSGonProgram(programSrc)
                         && (apDest?.HasTsg ?? false))
                    {
                       CyveZoLogger.Instance.Log("TransferSettings:: calling CopyTsgFeaturesToTempIfNeeded ", XPlatform.Logging.Interfaces.Category.AccessLayer);
                       TransferTSG.CopyTsgFeaturesToTempIfNeeded(programSrc, programDest, _TransferSettingsType);
                    }
                }

                // Gains and MPO are copied whether or not the environments matched.
                TransferGainsTargets.CopyGainsMPO(GainHandler, programSrc, programDest, satisfyEnabled, _IsLegacyTransfer);   
            }

            // Runs for every transfer that got past the early returns, including the CROS TX path.
            CopyOther(programSrc, programDest, copyProgramDisplayName);
        }

        /// <summary>
        /// Acts only for non-legacy transfers where the source supports multiple modes and the two
        /// programs' current modes differ. The chosen mode is written to the source ear side and
        /// program index.
        /// </summary>
        private async Task HandleCompressionMode(IActiveProduct apSrc, IActiveProduct apDest, IProgram programSrc, IProgram programDest)
        {
            if (!_IsLegacyTransfer && apSrc.SupportsMultipleCompressionModesInCurrentConfiguration && programSrc.CurrentCompressionMode != programDest.CurrentCompressionMode)
            {
                CurveCompressionMode compressionMode = GetCompressionMode(apSrc, apDest, programSrc, programDest);
                await GainHandler.SetProgramCompressionMode(apSrc.EarSide, programSrc.ProgramIndex, compressionMode);
            }
        }

        private CurveCompressionMode GetCompressionMode(IActiveProduct apSrc, IActiveProduct apDest, IProgram programSrc, IProgram programDest)
        {
            // Returns the first destination CompressionMode value whose ID parses to the source's
            // mode, or to Fast for a first-time user. Example: source Fast and values
            // "Slow","Fast" give Fast. If nothing matches, or the product lacks multiple modes,
            // the result is Slow.
            if (apDest.SupportsMultipleCompressionModesInCurrentConfiguration)
            {
                var featureCompMode = GetProgramFeatureById(programDest, "JALLERIX.CompressionMode");
                CurveCompressionMode compressionMode = programSrc.CurrentCompressionMode;

                var featureValue = featureCompMode?.FeatureValues?.FirstOrDefault(f => !string.IsNullOrEmpty(f?.FeatureValueId) && Enum.TryParse<CurveCompressionMode>(f.FeatureValueId, out var mode) &&
                                                                                      (mode == compressionMode || (Session.Patient.ExperienceLevel == ExperienceLevels.FirstTimeUser && mode == CurveCompressionMode.Fast)));

                if (!Enum.TryParse<CurveCompressionMode>(featureValue?.FeatureValueId, out var modeCompression))
                {
                    modeCompression = CurveCompressionMode.Slow;
                }

                return modeCompression;
            }
            else
            {
                return CurveCompressionMode.Slow;
            }
        }

        private bool SpeechInNoiseTransfer(short srvEnvironmentID, short dstEnvironmentID)
        {
            // True only when one ID is SpeechInNoise and the other, or either, is Restaurant. For
            // example SpeechInNoise to Restaurant gives true, and SpeechInNoise to SpeechInNoise
            // gives false. Argument order does not matter.
            return (srvEnvironmentID == (short)Environments.SpeechInNoise || dstEnvironmentID == (short)Environments.SpeechInNoise) && (srvEnvironmentID == (short)Environments.Restaurant || dstEnvironmentID == (short)Environments.Restaurant);
        }

        private bool HasEnabledTSGonProgram(IProgram programSrc)
        {
            // True only when the program has a TSG.Enabled feature whose value is non-null and
            // true.
            var featureTSG = programSrc?.Features?.FirstOrDefault(f => f.FeatureID == "TSG.Enabled");
            return featureTSG != null && featureTSG.FeatureValue != null && (bool)featureTSG.FeatureValue;
        }

        private void CopyOther(IProgram programSrc, IProgram programDest, bool copyProgramDisplayName)
        {
            // IsAutorelated and ProgramIndex are always copied, so the destination ends up
            // numbered like its source.
            programDest.IsAutorelated = programSrc.IsAutorelated;
            programDest.ProgramIndex = programSrc.ProgramIndex;
            if (copyProgramDisplayName && !string.IsNullOrEmpty(programSrc.DisplayName))
            {
                // This compares the destination's environment after the reset, so the name follows
                // only to the same environment or a SpeechInNoise/Restaurant pair.
                if (programDest.EnvironmentId == programSrc.EnvironmentId || SpeechInNoiseTransfer(programDest.EnvironmentId, programSrc.EnvironmentId))
                {
                    programDest.DisplayName = programSrc.DisplayName;
                }
            }
        }

        private bool MaRIEConfigurationWithValueOnBoth(IActiveProduct apDest, Feature featureSrc, Feature featureDest)
        {
            // Returns true only when the destination has a MaRIE configuration and the source is a
            // directionality feature with a bass value that the destination feature also offers.
            // Any null input gives false.
            if (apDest == null || featureSrc == null || featureSrc.FeatureValue == null || featureDest == null)
            {
                return false;
            }

            if (!HasMaRIEConfiguration(apDest))
            {
                return false;
            }

            FeatureValue featureValue = featureSrc.FeatureValue as FeatureValue;
            return IsDirectionalityWithBassValue(featureSrc, featureValue) && TransferFeatures.HaveFeatureValue(featureDest.FeatureValues, featureValue.FeatureValueId);
        }

        private bool IsDirectionalityWithBassValue(Feature featureSrc, FeatureValue featureValue)
        {
            // Only the Directionality and NaturalDirectionality feature IDs are checked for a bass
            // value; every other feature yields false.
            return featureSrc?.FeatureID == "Directionality" || featureSrc?.FeatureID == "NaturalDirectionality" ? TransferFeatures.IsBassValue(featureValue) : false;
        }

        private bool SkipOnDNRMismatch(IActiveProduct apSrc, IActiveProduct apDest)
        {
            // True only in binaural sessions where the source explicitly supports DNR and the
            // destination does not. A missing store or null flag on the destination counts as
            // unsupported.
            if (Session.IsBinaural && apSrc?.ProductStore?.IsDNRSupported == true && apDest?.ProductStore?.IsDNRSupported != true)
            {
                return true;
            }

            return false;
        }
    }
}
