/*
 * Adjusts features on the destination side while settings are transferred from a source product.
 * It enables EVFT and its gain-depth defaults when the source lacks them, sets visibility for
 * directionality and wind noise reduction, picks the compression mode and a matching environment
 * for each program, and copies product-level features. Features are found by FeatureID through
 * linear searches over program or product feature lists, and Feature objects are changed in place
 * through FeatureValue and IsVisible. Shared handler state decides which branches run:
 * _TransferSettingsType, _CrosTransferSettingsType, _IsLegacyTransfer, _NeedToTurnE2EOff, and the
 * temp and session active products.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Handler that performs product to product fitting settings / feature transfer operations.
    /// </summary>
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, Interfaces.IFittingAPITransferSettingsHandler
    {
        /// <summary>
        /// Enables JALLERIX.EVFT.Enabled in the destination only if four things hold: the source
        /// program lacks that feature, the destination has it, its value is false, and TSG.Enabled
        /// is true there. Each unmet condition returns with nothing changed. Example: source
        /// without EVFT, destination EVFT false and TSG.Enabled true gives destination EVFT true.
        /// If EVFT.Volume.GainDepths has a value and the helper returns a non-empty array, that
        /// array also replaces the gain depths.
        /// </summary>
        private void SetDestProgramEVFTIfNeeded(IProgram programSrc, IProgram programDest)
        {
            // A missing program or feature list on either side leaves the destination untouched.
            if (programSrc?.Features == null || programDest?.Features == null)
            {
                return;
            }

            // Presence is tested by feature, not by value, so a source that has EVFT, even
            // disabled, means nothing is forced here.
            var isEvftSupportedInSrc = programSrc.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled") != null;

            if (isEvftSupportedInSrc)
            {
                return;
            }

            var isEvftSupportedInDest = programDest.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled") != null;

            if (!isEvftSupportedInDest)
            {
                return;
            }

            var evftFeatureDest = programDest.Features.FirstOrDefault(f => f.FeatureID == "JALLERIX.EVFT.Enabled");

            // A null value or a value that is already true ends the method; a non-null value is
            // read as a bool.
            if (evftFeatureDest?.FeatureValue == null || (bool)evftFeatureDest.FeatureValue)
            {
                return;

            }

            // Despite its name this holds the TSG.Enabled feature itself; its bool value, not just
            // its presence, decides.
            var isTSGSupportedInDest = programDest.Features.FirstOrDefault(f => f?.FeatureID == "TSG.Enabled");

            if (isTSGSupportedInDest == null || !(bool)isTSGSupportedInDest.FeatureValue)
            {
                return;
            }

            // EVFT is switched on before the gain depths are checked, so it stays enabled even
            // when the defaults below are missing or empty.
            evftFeatureDest.FeatureValue = true;

            var evolvGainDepthFeaturesDest = programDest.Features.FirstOrDefault(f => f.FeatureID == "EVFT.Volume.GainDepths");
            if (evolvGainDepthFeaturesDest == null || evolvGainDepthFeaturesDest.FeatureValue == null)
            {
                return;
            }

            var evolvGainDepthDefaults = _EVFTtoTSGHelper.GetEVFTDefaultValues(evolvGainDepthFeaturesDest);
            // An empty default array keeps the current gain depths instead of clearing them.
            if (evolvGainDepthDefaults.Length == 0)
            {
                return;
            }

            evolvGainDepthFeaturesDest.FeatureValue = evolvGainDepthDefaults;
        }

        /// <summary>
        /// Resets the feature to the entry in its FeatureValues whose RatatoskID equals that of the
        /// default value, then makes the feature visible. The assigned value is therefore one of
        /// the feature's own list entries. A default that is not a FeatureValue, or no matching
        /// entry, changes nothing.
        /// </summary>
        private void SetWNRForAllAroundNonD2(Feature featureDest)
        {
            var defFv = featureDest.DefaultFeatureValue as FeatureValue;
            if (defFv == null)
            {
                return;
            }

            var newFeatureValue = featureDest.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == defFv.RatatoskID);
            if (newFeatureValue != null)
            {
                featureDest.FeatureValue = newFeatureValue;
                featureDest.IsVisible = true;
            }
        }

        /// <summary>
        /// True only when the destination program is in AllAround and the product's AllAround
        /// environment has a visible WindNoiseReduction.Mode feature. Any missing link in that
        /// chain yields false.
        /// </summary>
        private bool DestAllAroundSupportsWNR(IActiveProduct apDest, IProgram programDest)
        {
            if (apDest?.SupportedEnvironments == null || programDest?.EnvironmentId != (int)Environments.AllAround)
            {
                return false;
            }

            var allAroundEnv = apDest.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == (int)Environments.AllAround);
            return allAroundEnv?.Features?.FirstOrDefault(f => f.FeatureID == "WindNoiseReduction.Mode")?.IsVisible ?? false;
        }

        /// <summary>
        /// Works only when a Directionality feature with values exists; otherwise nothing happens,
        /// including the wind noise step. Values accepted by TransferEarToEar.IsBassValue get their
        /// visibility recomputed, and then helpers adjust the selected value and the bandsplit/beam
        /// width visibility.
        /// </summary>
        private void SetDestProgramDirectionalityValuesVisibility(IProgram programDest, bool isDooku2)
        {
            var directionalityFeatureDest = GetProgramFeatureById(programDest, "Directionality");
            if (directionalityFeatureDest?.FeatureValues != null)
            {
                foreach (FeatureValue featureValue in directionalityFeatureDest.FeatureValues)
                {
                    if (!TransferEarToEar.IsBassValue(featureValue))
                    {
                        continue;
                    }

                    // A bass value is hidden whenever E2E must be turned off; otherwise
                    // EarToEarHandler decides from the program side and the value id. Non-bass
                    // values keep their current visibility.
                    featureValue.IsVisible = !_NeedToTurnE2EOff && EarToEarHandler.IsVisibleBasedOnFocusValue(programDest.Side, featureValue.FeatureValueId);
                }

                // Both helpers receive the selected value, which is null when FeatureValue is not
                // a FeatureValue.
                TransferEarToEar.SetDirectionalityValueVisibleOnTemp(directionalityFeatureDest.FeatureValue as FeatureValue);
                SetBandsplitBeamWidthVisibilityOnTemp(programDest, directionalityFeatureDest.FeatureValue as FeatureValue);

                /* 
                 * Hide WND when transfer settings from D1 bass5/MiE to all-around in D2 (only one sensor) 
                 * and program input mode directionality is Bass5/MiE for P1 or Bass5MiE for P3. 
                 * */
                if (isDooku2)
                {
                    HideWindNoiseReductionForBass5(programDest);
                }
            }
        }

        /// <summary>
        /// True when the product is in MaRIE configuration and the feature is flagged NeedsGNRec; a
        /// null feature counts as supported.
        /// </summary>
        private bool FeatureNotSupportedByCurrentMaRIEConfiguration(IActiveProduct apDest, Feature featureDest)
        {
            return HasMaRIEConfiguration(apDest) && (featureDest?.NeedsGNRec ?? false);
        }

        private bool HasHiddenFrequencyLowering(Feature featureDest)
        {
            // Matches only FreqLow.Level, and only while its UI category hides it from the UI.
            return featureDest?.FeatureID == "FreqLow.Level" && featureDest.UICategory == UICategories.HiddenFromUI;
        }

        private bool HasAvailableLowFrequencyBoost(Feature feature)
        {
            return feature?.FeatureID == "JALLERIX.LFBassboost" && feature.IsVisible;
        }

        /// <summary>
        /// Legacy transfers and MaRIE-to-non-MaRIE transfers both skip the init-free transfer path.
        /// </summary>
        private bool SkipInitFreeTransfer()
        {
            return _IsLegacyTransfer || _IsMaRIEToNonMaRIETransfer;
        }

        private bool HasMaRIEConfiguration(IActiveProduct ap)
        {
            // Needs both store support for MaRIE receivers and a current configuration of MaRIE; a
            // null product or store gives false.
            return ap?.ProductStore?.IsMaRIEReceiverSupported == true && ap.CurrentConfig == DeviceConfiguration.MaRIE;
        }

        /// <summary>
        /// Forces WindNoiseReduction.Mode to its Off value and hides it when the current
        /// Directionality selection qualifies for the product's price point and receiver type. A
        /// missing WND feature or Off value leaves the program unchanged.
        /// </summary>
        private void HideWindNoiseReductionForBass5(IProgram program)
        {
            if (program == null)
            {
                return;
            }

            var directionalityFeature = program.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            var directionalityFeatureValue = directionalityFeature?.FeatureValue as FeatureValue;
            // Null when there is no Directionality feature or its value is not a FeatureValue; no
            // input-mode id equals null, so the check below then returns false.
            var programInputModeRatatoskId = directionalityFeatureValue?.RatatoskID;

            if (ShouldHideWindNoiseReductionForProductAndInput(program, programInputModeRatatoskId))
            {
                var wndFeature = program.Features.FirstOrDefault(f => f.FeatureID == "WindNoiseReduction.Mode");
                if (wndFeature == null)
                {
                    return;
                }

                var turnOff = wndFeature.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == "Off");
                if (turnOff == null)
                {
                    return;
                }

                wndFeature.FeatureValue = turnOff;
                wndFeature.IsVisible = false;
            }
        }

        /// <summary>
        /// True here means wind noise reduction should be hidden, despite the local name. Only
        /// products that support detectable receivers are examined; all others yield false.
        /// </summary>
        private bool ShouldHideWindNoiseReductionForProductAndInput(IProgram program, string ratatoskId)
        {
            if (program == null)
            {
                return false;
            }

            bool visible = false;

            var side = program.Side;
            // The session's active product for the side is preferred, with the temp product for
            // that side as fallback.
            IActiveProduct activeProduct = _SessionHandler.GetActiveProduct(side) ?? (side == EarSide.Left ? _TempLeftActiveProduct : _TempRightActiveProduct);
            if (activeProduct != null && activeProduct.IsDetectableReceiverSupported)
            {
                Product product = activeProduct.ProductStore as Product;

                if (product == null)
                {
                    return false;
                }

                ReceiverType receiverType = ReceiverType.Undefined;

                // Receiver data from the session wins; without it the type is inferred from the
                // device configuration, MaRIE or otherwise RIE.
                if (_SessionHandler.GetReceiverData(program.Side)?.CurrentReceiverData != null)
                {
                    receiverType = _SessionHandler.GetReceiverData(program.Side)?.CurrentReceiverData.ReceiverType ?? ReceiverType.Undefined;
                }
                else if (activeProduct != null)
                {
                    receiverType = activeProduct.CurrentConfig == DeviceConfiguration.MaRIE ? ReceiverType.MaRIE : ReceiverType.RIE;
                }

                // Example: an RIE receiver on a P1 product with Bass5MieMonitor gives true. The
                // same id on a P3 product gives true only with MaRIE, because P3 counts only for
                // the Bass5Mie ids. An Undefined receiver type leaves false.
                if (receiverType == ReceiverType.RIE)
                {
                    visible = product.PricePoint == PricePoint.P1 && IsBass5OrMieInputMode(ratatoskId);
                }
                else if (receiverType == ReceiverType.MaRIE)
                {
                    visible = (product.PricePoint == PricePoint.P1 && IsBass5OrMieInputMode(ratatoskId))
                               || (product.PricePoint == PricePoint.P3 && IsBass5MieInputMode(ratatoskId));
                }
            }
            return visible;
        }

        /// <summary>
        /// These checks are exact, case-sensitive string comparisons, and a null id matches none of
        /// them; the Bass6 set mirrors the Bass5 set below.
        /// </summary>
        private bool IsBass6InputMode(string ratatoskId)
        {
            return ratatoskId == "Bass6Focus" || ratatoskId == "Bass6Monitor";
        }
        private bool IsBass6MieInputMode(string ratatoskId)
        {
            return ratatoskId == "Bass6MieFocus" || ratatoskId == "Bass6MieMonitor";
        }

        private bool IsBass6OrMieInputMode(string ratatoskId)
        {
            return IsBass6InputMode(ratatoskId) || IsBass6MieInputMode(ratatoskId);
        }

        private bool IsBass5InputMode(string ratatoskId)
        {
            return ratatoskId == "Bass5Focus" || ratatoskId == "Bass5Monitor";
        }

        private bool IsBass5MieInputMode(string ratatoskId)
        {
            return ratatoskId == "Bass5MieFocus" || ratatoskId == "Bass5MieMonitor";
        }

        private bool IsBass5OrMieInputMode(string ratatoskId)
        {
            // Covers the plain Bass5 and the Bass5Mie ids, Focus and Monitor of each.
            return IsBass5InputMode(ratatoskId) || IsBass5MieInputMode(ratatoskId);
        }

        private bool IsNonWirelessWithNoVC(IActiveProduct activeProduct)
        {
            // True for a non-null product that is neither wireless nor has the
            // MultipleVolumeControl option.
            return activeProduct != null && !activeProduct.IsWireless && !activeProduct.HasDeviceOption(DeviceOptions.MultipleVolumeControl);
        }

        /// <summary>
        /// Only PalpatineToDookuType and DookuToPalpatineType transfers move these TSG features to
        /// temp. TSG.TSGRemoteControlMute counts only in the Dooku-to-Palpatine direction. Every
        /// other transfer type returns false.
        /// </summary>
        private bool NeedsTSGTransferToTemp(CyveZo.Fuse3.DomainSupport.Feature featureSrc)
        {
            if (_TransferSettingsType == TransferSettingsType.PalpatineToDookuType || _TransferSettingsType == TransferSettingsType.DookuToPalpatineType)
            {
                if (featureSrc.FeatureID == "TSG.Steering" ||
                    featureSrc.FeatureID == "Tsg.EnvironmentalSteeringEnabled" ||
                    featureSrc.FeatureID == "TSG.MicEnabled" ||
                    featureSrc.FeatureID == "TSG.MicTSGBalance" ||
                    (_TransferSettingsType == TransferSettingsType.DookuToPalpatineType && featureSrc.FeatureID == "TSG.TSGRemoteControlMute")
                    || featureSrc.FeatureID == "TSG.NaturalSound"
                   )
                {
                    return true;
                }
            }

            return false;
        }

        private void SetEVFTEnabledOnTemp(IActiveProduct apDest, IProgram programSrc, IProgram programDest)
        {
            if (programDest.HasFeature("JALLERIX.EVFT.Enabled"))
            {
                var evftFeatureSrc = GetProgramFeatureById(programSrc, "JALLERIX.EVFT.Enabled");
                // Only an explicit bool false counts as disabled, so a missing source feature or a
                // null or non-bool value enables EVFT on the destination.
                bool evftIsDisabledSrc = evftFeatureSrc?.FeatureValue is bool && !(bool)evftFeatureSrc.FeatureValue;
                var evftFeatureDest = GetProgramFeatureById(programDest, "JALLERIX.EVFT.Enabled");
                evftFeatureDest.FeatureValue = !evftIsDisabledSrc;
            }
        }

        /// <summary>
        /// When the destination supports several compression modes, it picks the featureDest value
        /// whose id parses to the source's CurveCompressionMode. That value is stored on the
        /// destination's JALLERIX.CompressionMode feature and then pushed through FeaturesHandler.
        /// If modes aren't supported or nothing matches, fv stays null and null is what gets passed
        /// on.
        /// </summary>
        private async Task SetCompressionModeOnTemp(IProgram programSrc, IActiveProduct apDest, IProgram programDest, Feature featureDest)
        {
            if (programSrc == null || apDest == null || programDest == null)
            {
                return;
            }

            FeatureValue fv = null;
            if (apDest.SupportsMultipleCompressionModesInCurrentConfiguration)
            {
                CurveCompressionMode mode;
                var compressionMode = programSrc.CurrentCompressionMode;
                // Ids that are empty or don't parse as a CurveCompressionMode are skipped, and the
                // first match wins.
                fv = featureDest?.FeatureValues?.FirstOrDefault(f => !string.IsNullOrEmpty(f?.FeatureValueId) && Enum.TryParse(f.FeatureValueId, out mode) && mode == compressionMode);
                if (fv != null)
                {
                    var featureSubset = GetProgramFeatureById(programDest, "JALLERIX.CompressionMode");
                    featureSubset.FeatureValue = fv;
                }
            }

            await FeaturesHandler.SetFeatureOnProgram(programDest.Side, programDest.ProgramIndex, "JALLERIX.CompressionMode", fv, true);
        }

        /// <summary>
        /// Hides BandsplitLevel and BeamWidthLevel when they are currently visible and the
        /// ear-to-ear helper says to hide them for the directionality value. The bool argument
        /// picks bandsplit (true) or beam width (false), and neither feature is ever made visible
        /// here.
        /// </summary>
        private void SetBandsplitBeamWidthVisibilityOnTemp(IProgram programDest, FeatureValue directionalityValue)
        {
            var bandsplitLevelDest = GetProgramFeatureById(programDest, "BandsplitLevel");
            var beamWidthLevelDest = GetProgramFeatureById(programDest, "BeamWidthLevel");
            if (bandsplitLevelDest != null && bandsplitLevelDest.IsVisible)
            {
                if (TransferEarToEar.HideBandsplitBeamWidthOnTemp(programDest, directionalityValue, true))
                {
                    bandsplitLevelDest.IsVisible = false;
                }
            }

            if (beamWidthLevelDest != null && beamWidthLevelDest.IsVisible)
            {
                if (TransferEarToEar.HideBandsplitBeamWidthOnTemp(programDest, directionalityValue, false))
                {
                    beamWidthLevelDest.IsVisible = false;
                }
            }
        }

        private Feature GetProgramFeatureById(IProgram program, string featureID)
        {
            if (program == null)
            {
                return null;
            }

            // Returns the first non-null feature with exactly this ID, or null for a null program,
            // a null list or no match.
            return program.Features?.FirstOrDefault(f => f != null && f.FeatureID == featureID);
        }

        /// <summary>
        /// Finds the source program's environment on the temp destination product, and gives null
        /// if the source environment is missing on the session product. The order is: the same
        /// environment ID on temp, then the SpeechInNoise/AutoPhone swap, then the alternate ID
        /// from ConfigMan matched by XML name.
        /// </summary>
        private DomainEnvironment GetAvailableTempEnvironment(IProgram programSrc, IProgram programDest)
        {
            DomainEnvironment availableTempEnvironment = null;

            if (programSrc == null || programDest == null)
            {
                return availableTempEnvironment;
            }

            var envSrc = GetEnvironment(programSrc.Side, (int)programSrc.EnvironmentId, false);
            if (envSrc == null)
            {
                return availableTempEnvironment;
            }

            availableTempEnvironment = GetEnvironment(programDest.Side, (int)programSrc.EnvironmentId, true);

            // The fallback also runs when the same ID exists but the auto-phone check rejects it.
            if (availableTempEnvironment == null || !IsAutoPhoneWithAvailableEnvironment(programDest, availableTempEnvironment))
            {
                //handle speech in noise
                if (programSrc.EnvironmentId == (int)Environments.SpeechInNoise
                    || programSrc.EnvironmentId == (int)Environments.AutoPhone)
                {
                    availableTempEnvironment = GetSpeechInNoiseEnvironment(programSrc, programDest);
                }

                // If the source is neither of those two environments, a rejected same-ID match is
                // kept, since the alternate lookup runs only on null.
                if (availableTempEnvironment == null)
                {
                    string envAlt = ConfigMan.Instance.GetAlternateEnvironmentID(programSrc.EnvironmentId);
                    availableTempEnvironment = GetEnvironment(programDest.Side, envAlt, true);
                }
            }

            return availableTempEnvironment;
        }

        /// <summary>
        /// Swaps the pair: a SpeechInNoise source maps to AutoPhone on temp and vice versa, and any
        /// other environment gives null.
        /// </summary>
        private DomainEnvironment GetSpeechInNoiseEnvironment(IProgram programSrc, IProgram programDest)
        {
            if (programSrc.EnvironmentId == (int)Environments.SpeechInNoise)
            {
                return GetEnvironment(programDest.Side, (int)Environments.AutoPhone, true);
            }
            else if (programSrc.EnvironmentId == (int)Environments.AutoPhone)
            {
                return GetEnvironment(programDest.Side, (int)Environments.SpeechInNoise, true);
            }

            return null;
        }

        /// <summary>
        /// isTempProduct selects the temp product for the side; otherwise the session copy is used,
        /// Right for Right and Left for any other side.
        /// </summary>
        private DomainEnvironment GetEnvironment(EarSide side, int envId, bool isTempProduct)
        {
            IActiveProduct ap = isTempProduct ? GetTempProduct(side) as ActiveProduct : (side != EarSide.Right ? _TempLeftSessionActiveProduct : _TempRightSessionActiveProduct as ActiveProduct);
            return GetEnvironment(ap, envId);
        }

        private DomainEnvironment GetEnvironment(EarSide side, string envId, bool isTempProduct)
        {
            IActiveProduct ap = isTempProduct ? GetTempProduct(side) as ActiveProduct : (side != EarSide.Right ? _TempLeftSessionActiveProduct : _TempRightSessionActiveProduct as ActiveProduct);
            return GetEnvironment(ap, envId);
        }

        /// <summary>
        /// Matches by numeric EnvironmentID; the string overload below matches by XML_NAME_ID
        /// instead.
        /// </summary>
        private DomainEnvironment GetEnvironment(IActiveProduct ap, int envId)
        {
            return ap?.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == envId);
        }

        private DomainEnvironment GetEnvironment(IActiveProduct ap, string envId)
        {
            return ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == envId);
        }

        /// <summary>
        /// Copies product-level feature values and skips the whole copy when either store is
        /// missing or a CROS transmitter side is involved. A feature is skipped in five cases: it
        /// is a MelodyFeature in a Tx-swap CROS transfer; it is a multi-button or Os.WirelessMode
        /// feature while manual controls are excluded; it needs TSG while session TSG transfer is
        /// deferred; the destination lacks it; or it is legacy hearing assistance in a legacy
        /// transfer.
        /// </summary>
        private void CopyHIFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            //avoid regular feature transfer for now if we cross tx is involved
            if (apSrc?.ProductStore == null
                || apDest?.ProductStore == null
                || IsSrcOrDestCrosTxDevice(apSrc.EarSide)
                || IsToCrosTxSide(apDest))
            {
                return;
            }

            // cross transfer with tx swapped does not transfer manual control features
            var doNotTransferManualControl = _CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToCrosWithTxSwap)
                // to/from cros transfers do not transfer manual control features
                || IsToFromCrosTransfer()
                // do not transfer manual control features if the multi function buttons do not match
                || !TransferManualControls.MultiFunctionButtonsMatch(apSrc, apDest, _IsLegacyTransfer);

            foreach (CyveZo.Fuse3.DomainSupport.Feature fSrc in apSrc.Features)
            {
                if (fSrc is MelodyFeature && _CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToCrosWithTxSwap))
                {
                    // skip MelodyFeatures
                    continue;
                }

                if (doNotTransferManualControl && (IsMultiButtonFeature(fSrc) || fSrc.FeatureID == "Os.WirelessMode"))
                {
                    // do not transfer multibutton features
                    continue;
                }

                // HasFlag is used, so a feature that carries NeedsTSG among other flags is skipped
                // as well.
                if (_SkipSessionTsgTransfer == true && fSrc.FeatureRestriction.HasFlag(FeatureRestrictionType.NeedsTSG))
                {// ignore transfer TSG file to temp product since this point. We transfer TSG file to product after copy program directly.
                    continue;
                }

                if (!apDest.HasFeature(fSrc.FeatureID))
                {
                    continue;
                }

                // This is an equality test, so only features whose restriction is exactly
                // LegacyHearingAssistance count here.
                var isLegacyHearingAssistance = fSrc.FeatureRestriction == FeatureRestrictionType.LegacyHearingAssistance;
                var skipLegacyHAFeatureValueCopy = _IsLegacyTransfer && isLegacyHearingAssistance;

                if (skipLegacyHAFeatureValueCopy)
                {
                    continue;
                }

                var fDest = GetProductFeatureById(apDest, fSrc.FeatureID);
                TransferFeatures.CopyFeatureValue(fSrc, fDest);
            }

            // Runs after the loop, so features added from legacy data are not touched by the
            // per-feature copy.
            if (_LegacyFittingData != null)
            {
                TransferLegacy.AddMissingFeatures(_LegacyFittingData, Session, apSrc, apDest);
            }

            // to/from cros transfer already copies manual control features earlier
            if (!IsToFromCrosTransfer())
            {
                TransferManualControls.CopyManualControlFeatures(apSrc, apDest, _IsLegacyTransfer);
            }
        }

        private bool IsToCrosTxSide(ActiveProduct apDest)
        {
            // Considered only for NonCrosToCros or CrosToNonCros transfers; then the destination
            // store's CROS Tx support decides.
            if (apDest?.ProductStore == null || !IsToFromCrosTransfer())
            {
                return false;
            }

            return apDest.ProductStore.IsCrosTxSupported;
        }

        private bool IsToFromCrosTransfer()
        {
            return _CrosTransferSettingsType == CrosTransferSettingsType.NonCrosToCros || _CrosTransferSettingsType == CrosTransferSettingsType.CrosToNonCros;
        }

        private bool IsMultiButtonFeature(Feature feature)
        {
            return TransferManualControls.IsMultiButtonFeature(feature);
        }

        private Feature GetProductFeatureById(ActiveProduct ap, string featureID)
        {
            if (ap == null)
            {
                return null;
            }

            // Returns the first non-null product feature with exactly this ID, or null for a null
            // product or list.
            return ap.Features?.FirstOrDefault(f => f != null && f.FeatureID == featureID);
        }

        private Program GetProgramByProgramIndex(List<IProgram> programs, int index)
        {
            // Returns the first program with this index, or null if none matches, the list is null
            // or the match is not a Program.
            return programs?.FirstOrDefault(p => p.ProgramIndex == index) as Program;
        }
    }
}
