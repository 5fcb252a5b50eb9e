/*
 * Copies program features from a source program into a program on the temporary destination
 * product during a settings transfer. Each source feature takes one path: it is skipped, handed to
 * a special handler (compression mode, EVFT, TSG, bass directionality, All Around WNR), mapped
 * onto Directionality, or copied by value. After the loop, EVFT and directionality visibility are
 * adjusted on the destination. Any exception is logged and not rethrown. Features handled before
 * the failure keep their new values, and the caller carries on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Linq.Expressions;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse2.Config;
using CyveZo.XPlatform.FittingRules.ThirdParty.Interfaces;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        private enum DNRTransfer
        {
            None,
            DNRtoNonDNRTransfer,
            NonDNRtoDNRTransfer
        }

        /// <summary>
        /// Transfers settings from a source program into a program on the temp product.
        /// </summary>
        private async Task CopyProgramFeaturesToTemp(
            IActiveProduct apDest,
            IProgram programSrc,
            IProgram programDest,
            IActiveProduct apSrc,
            bool upReceiverSupport)
        {
            if (apDest is null || programSrc is null || programDest is null)
            {
                return;
            }
            CyveZoLogger.Instance.Log("*** DEST Program " + programDest.DisplayName + "; Side = " + programDest.Side + "; index = " + programDest.ProgramIndex, Category.Debug);
                    try 
                    {

                // check if tempAP is new algo
                var isTempAPNewAlgoPackage = (apDest as ActiveProduct).ProductStore?.AlgoPackage >= CyveZo.XPlatform.BleIdentifier.AlgoPackage.NewAlgo;
                // Tests for exact equality, so a later algo package does not count as new algo in
                // the WNR and directionality-visibility steps.
                var isTempAPNewAlgo = (apDest as ActiveProduct).ProductStore?.AlgoPackage == CyveZo.XPlatform.BleIdentifier.AlgoPackage.NewAlgo;
                // TSG transfer is skipped for the whole session when so configured, or when the
                // source program has no enabled TSG. In that case every feature restricted to
                // NeedsTSG is skipped below.
                var skipTSGTransfer = _SkipSessionTsgTransfer || !HasEnabledTSGonProgram(programSrc);
                var isMaRIEConfigured = HasMaRIEConfiguration(apDest);

                foreach (var feature in programSrc.Features)
                {
                    // AfxdfsInitFree is not carried over from a program that shows an MSG curve.
                    if ((programSrc.ShowMSGCurve && feature.FeatureID == "AfxdfsInitFree") ||
                        (skipTSGTransfer  && feature.FeatureRestriction.HasFlag(FeatureRestrictionType.NeedsTSG)))
                    {
                        continue;
                    }

                    if (programDest.HasFeature(feature.FeatureID))
                    {
                        var programFeatureDest = GetProgramFeatureById(programDest, feature.FeatureID);
                        // The destination keeps its own value in three cases: its frequency
                        // lowering is hidden, its MaRIE configuration does not support the
                        // feature, or it offers low-frequency boost while the source feature does
                        // not.
                        bool excludeFeature = HasHiddenFrequencyLowering(programFeatureDest) || FeatureNotSupportedByCurrentMaRIEConfiguration(apDest, programFeatureDest) || (HasAvailableLowFrequencyBoost(feature) == false && HasAvailableLowFrequencyBoost(programFeatureDest));
                        if (excludeFeature)
                        {
                            continue;
                        }

                        FeatureValue fv = feature.FeatureValue as FeatureValue;

                        // The branches run in order, so a MaRIE value present on both sides is
                        // copied directly before the bass-directionality fallback is considered.
                        if (isMaRIEConfigured && MaRIEConfigurationWithValueOnBoth(apDest, feature, programFeatureDest))
                        {
                            TransferFeatures.CopyFeatureValue(feature, programFeatureDest);
                        }  
                        else if (IsDirectionalityWithBassValue(feature, fv) &&
                                 (!TransferFeatures.HaveFeatureValue(programFeatureDest.FeatureValues, fv.FeatureValueId) ||
                                  (!isMaRIEConfigured && fv.NeedsMaRIE))) 
                        {
                            EarToEarHandler.SetAlternativeBassValue(programDest, fv.FeatureValueId, programFeatureDest, _DstDirectionalityRestrictions);
                        }
                        else if (feature.FeatureID == "JALLERIX.CompressionMode")
                        {
                            // Compression mode is awaited here because its handler needs the
                            // source program, the destination product and the destination program
                            // together.
                            await SetCompressionModeOnTemp(programSrc, apDest, programDest, programFeatureDest);
                        }
                        else 
                        {                            
                            if (feature.FeatureID == "EVFT.Mode")
                            {
                                SetEVFTEnabledOnTemp(apDest, programSrc, programDest);
                            }
                            else
                            {
                                if (NeedsTSGTransferToTemp(feature))
                                {
                                    // When the TSG handler reports a transfer, the loop moves on
                                    // and skips the UPReceiver and legacy-log steps below. When it
                                    // does not, no plain value copy is made for this feature
                                    // either.
                                    if (TransferTSG.TSGTransferredToTemp(feature, programDest, apDest, _TransferSettingsType))
                                    {
                                        continue;
                                    }
                                }
                                else if ((feature.FeatureID == "AfxdfsInitFree" && SkipInitFreeTransfer()) ||
                                         ((feature.FeatureID == "NoiseTracker" || feature.FeatureID == "ImpulseNoiseReduction" )
                                          && (programSrc.EnvironmentId == (int)Environments.Transparency && SkipOnDNRMismatch(apSrc, apDest))))
                                {
                                    continue;
                                }
                                // All Around non-D2 WNR transfer
                                else if (feature.FeatureID == "WindNoiseReduction.Mode" && !feature.IsVisible && !isTempAPNewAlgo && (DestAllAroundSupportsWNR(apDest, programDest)))
                                {
                                    SetWNRForAllAroundNonD2(programFeatureDest);
                                }
                                else if (IsNonWirelessWithNoVC(apSrc) && feature.FeatureID == "TSG.Steering")
                                {
                                    // TSG steering is not copied from a non-wireless source
                                    // without a volume control.
                                    continue;
                                }
                                else
                                {
                                    TransferFeatures.CopyFeatureValue(feature, programFeatureDest);
                                }
                            }
                        }

                        // Runs after every branch that did not skip the feature. It hides
                        // UPReceiver-only features when the destination has no UP receiver
                        // support, even if a visible value was just copied.
                        if (upReceiverSupport == false && programFeatureDest.FeatureRestriction == FeatureRestrictionType.UPReceiver && programFeatureDest.IsVisible)
                        {
                            programFeatureDest.IsVisible = false;
                        }
                        if (_IsLegacyTransfer && feature.FeatureID == "TSG.Enabled")
                        {
                            CyveZoLogger.Instance.Log($"LegacyTransfer:: *** CopyProgramFeaturesToTemp for  *** SRC Side = {programSrc.Side} for Program ID = {programSrc.ProgramIndex} Feature {feature.FeatureID} value {feature.FeatureValue}.", Category.Debug);
                            CyveZoLogger.Instance.Log($"LegacyTransfer:: *** CopyProgramFeaturesToTemp for  *** DEST Side = {programDest.Side} for Program ID = {programDest.ProgramIndex} Feature {programFeatureDest.FeatureID} value {programFeatureDest.FeatureValue}.", Category.Debug);
                        }
                    }
                    else if ((feature.FeatureID == "AdaptiveDirectionality" || feature.FeatureID == "NaturalDirectionality") &&
                             programDest.HasFeature("Directionality"))
                    {
                        Feature programFeatureDest = GetProgramFeatureById(programDest, "Directionality");
                        TransferFeatures.CopyFeatureValue(feature, programFeatureDest);
                    }
                    else
                    {
                        // Even features that are not on the destination product might need to be transferred.
                        if (NeedsTSGTransferToTemp(feature))
                        {
                            TransferTSG.TSGTransferredToTemp(feature, programDest, apDest, _TransferSettingsType);
                        }
                    }
                }

                    
                // Runs only after all features are handled, so the EVFT and directionality
                // visibility fix-ups see the final copied values.
                SetDestProgramEVFTIfNeeded(programSrc, programDest);
                SetDestProgramDirectionalityValuesVisibility(programDest, isTempAPNewAlgo);
            }
             catch (Exception ex)
             {
                 // Errors are logged and swallowed, so one bad feature ends the copy for this
                 // program without failing the whole transfer.
                 CyveZoLogger.Instance.LogException(ex);
             }
        }
    }
}
