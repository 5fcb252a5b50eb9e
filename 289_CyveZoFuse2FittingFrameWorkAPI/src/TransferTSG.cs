/*
 * Transfers TSG settings from a source program into a destination program, either in bulk or one
 * feature at a time, for the two Dooku/Palpatine transfer directions. Both internal entry points
 * take one shared static lock and then delegate to a private worker. Most features are copied by
 * matching ID. Steering is instead translated between a boolean (Tsg.EnvironmentalSteeringEnabled)
 * and a selectable value (TSG.Steering). The microphone state is rewritten as three destination
 * features (mic enabled, remote-control mute, mic balance) rather than copied.
 */
using System.Linq;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;



namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class TransferTSG
    {
        /// <summary>
        /// Value ID of the mic-balance choice that is selected when the microphone is switched on
        /// in the destination.
        /// </summary>
        private const string _MicFutureVakueFullID = "Full";

        /// <summary>
        /// Shared by both entry points, so a bulk copy and a single-feature transfer never run at
        /// the same time.
        /// </summary>
        private static object _SyncRoot = new object();

        /// <summary>
        /// Matches any ID containing TSG in any letter case, so Tsg.EnvironmentalSteeringEnabled
        /// qualifies as well as TSG.Steering. Invisible features and null or empty IDs are
        /// excluded.
        /// </summary>
        private static bool IsTsgFeatureShouldBeCopied(Feature feature)
        {
            return string.IsNullOrEmpty(feature?.FeatureID) == false &&
                   feature.FeatureID.ToUpper().Contains("TSG") &&
                   feature.IsVisible == true;
        }

        /// <summary>
        /// True only for the steering pair with a non-null value. Dooku-to-Palpatine needs source
        /// Tsg.EnvironmentalSteeringEnabled, while Palpatine-to-Dooku accepts either TSG.Steering
        /// or Tsg.EnvironmentalSteeringEnabled. Any other transfer type returns false.
        /// </summary>
        private static bool NeedsTsgVolumeMapping(Feature featureSrc, TransferSettingsType transferSettingsType)
        {
            if (
                   transferSettingsType != TransferSettingsType.PalpatineToDookuType &&
                   transferSettingsType != TransferSettingsType.DookuToPalpatineType
               )
            {
                return false;
            }

            if (
                   (
                        transferSettingsType == TransferSettingsType.DookuToPalpatineType &&
                        (
                            featureSrc?.FeatureID != "Tsg.EnvironmentalSteeringEnabled" ||
                            featureSrc?.FeatureValue == null // The only exception is TSG.Steering & vice-versa, as they are both Release with difference of their mapping by RequirementFlags
                        )
                    )
               )
            {
                return false;
            }
            if (
                  (
                        transferSettingsType == TransferSettingsType.PalpatineToDookuType &&
                        (
                             featureSrc?.FeatureID != "TSG.Steering" && featureSrc?.FeatureID != "Tsg.EnvironmentalSteeringEnabled" ||// The only exception is TSG.Steering & vice-versa, as they are both Release with difference of their mapping by RequirementFlags
                             featureSrc?.FeatureValue == null
                        )
                   )
              )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Responsible for copy the features correctly
        /// </summary>
        /// <param name="programSrc">Source program</param>
        /// <param name="programDest">Destination program</param>
        internal static void CopyTsgFeaturesToTempIfNeeded(IProgram programSrc, IProgram programDest, TransferSettingsType transferSettingsType)
        {
            lock (_SyncRoot)
            {
                CopyTsgFeaturesToTempIfNeededMisc(programSrc, programDest, transferSettingsType);
            }
        }

        /// <summary>
        /// Requires TSG.Enabled to be true in the source and present in the destination, otherwise
        /// nothing is copied. Each visible TSG source feature then takes one of three routes:
        /// steering mapping, a microphone rewrite (Palpatine-to-Dooku only), or a same-ID copy to a
        /// visible destination feature.
        /// </summary>
        private static void CopyTsgFeaturesToTempIfNeededMisc(IProgram programSrc, IProgram programDest, TransferSettingsType transferSettingsType)
        {
            if (transferSettingsType == TransferSettingsType.PalpatineToDookuType)
            {
                // Destination program 6 receives no TSG settings in the Palpatine-to-Dooku
                // direction.
                if (programDest.ProgramIndex == 6)
                {
                    return;
                }
            }

            var tsgEnabledFeature = programSrc?.Features?.FirstOrDefault(f => f?.FeatureID == "TSG.Enabled");
            bool isTsgEnabled = tsgEnabledFeature != null && (bool)tsgEnabledFeature.FeatureValue;
            if (isTsgEnabled && programDest.HasFeature("TSG.Enabled"))
            {
                foreach (var srcTsgFeature in programSrc.Features.Where(sf => IsTsgFeatureShouldBeCopied(sf)))
                {
                    if (srcTsgFeature.FeatureValue != null && NeedsTsgVolumeMapping(srcTsgFeature, transferSettingsType))
                    {
                        // The destination ID is the counterpart of the source. Dooku-to-Palpatine
                        // writes TSG.Steering, and Palpatine-to-Dooku writes
                        // Tsg.EnvironmentalSteeringEnabled, which for a source with that same ID
                        // becomes a plain copy inside SetTSGMappedVolume.
                        string featureId = (transferSettingsType == TransferSettingsType.PalpatineToDookuType) ? "Tsg.EnvironmentalSteeringEnabled" : "TSG.Steering";
                        var dstTsgVolumeControlFeature = programDest.Features.FirstOrDefault(df => df?.FeatureID == featureId && df.IsVisible == true);

                        SetTSGMappedVolume(srcTsgFeature, dstTsgVolumeControlFeature);
                    }
                    else if (transferSettingsType == TransferSettingsType.PalpatineToDookuType && srcTsgFeature.FeatureID == "TSG.MicEnabled")
                    {
                        // A MicEnabled value that is neither true nor false changes nothing.
                        if (srcTsgFeature.FeatureValue is false)
                        {
                            SetTSGMicMuteToTemp(programDest);
                        }
                        else if (srcTsgFeature.FeatureValue is true)
                        {
                            SetTSGMicToFull(programDest);
                        }
                    }
                    else
                    {
                        // Only a visible destination feature with the same ID is chosen; when none
                        // exists, null is handed to CopyFeatureValue.
                        var dstFeature = programDest.Features.FirstOrDefault(df => df?.FeatureID == srcTsgFeature.FeatureID && df.IsVisible == true);
                        TransferFeatures.CopyFeatureValue(srcTsgFeature, dstFeature);
                    }
                }
            }
        }

        /// <summary>
        /// Mutes the destination microphone: MicEnabled off, remote-control mute on, and the
        /// balance feature enabled with its current value kept. Each of the three features is
        /// looked up among the visible ones and skipped if absent.
        /// </summary>
        private static void SetTSGMicMuteToTemp(IProgram programDest) // only when microphone is mute and streaming is enable
        {
            var tsgMicEnabledFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.MicEnabled" && df.IsVisible == true);
            var tsgTSGRemoteControlMuteFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.TSGRemoteControlMute" && df.IsVisible == true);
            var tsgMicTSGBalanceFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.MicTSGBalance" && df.IsVisible == true);

            if (tsgMicEnabledFeature != null)
            {
                tsgMicEnabledFeature.FeatureValue = false;
            }

            if (tsgTSGRemoteControlMuteFeature != null)
            {
                tsgTSGRemoteControlMuteFeature.FeatureValue = true;
            }

            if (tsgMicTSGBalanceFeature != null)
            {
                tsgMicTSGBalanceFeature.Enabled = true;
            }
        }

        /// <summary>
        /// Opposite of the mute setup: MicEnabled on, remote-control mute off, and the balance
        /// feature enabled. The balance is also switched to its Full choice when that choice
        /// exists, otherwise it keeps its current value.
        /// </summary>
        private static void SetTSGMicToFull(IProgram programDest)
        {
            var tsgMicEnabledFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.MicEnabled" && df.IsVisible == true);
            var tsgTSGRemoteControlMuteFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.TSGRemoteControlMute" && df.IsVisible == true);
            var tsgMicTSGBalanceFeature = programDest?.Features?.FirstOrDefault(df => df?.FeatureID == "TSG.MicTSGBalance" && df.IsVisible == true);

            if (tsgMicEnabledFeature != null)
            {
                tsgMicEnabledFeature.FeatureValue = true;
            }

            if (tsgTSGRemoteControlMuteFeature != null)
            {
                tsgTSGRemoteControlMuteFeature.FeatureValue = false;
            }

            if (tsgMicTSGBalanceFeature != null)
            {
                tsgMicTSGBalanceFeature.Enabled = true;
                var feature = tsgMicTSGBalanceFeature.FeatureValues.Where(fv => fv.FeatureValueId == _MicFutureVakueFullID).FirstOrDefault();
                if (feature != null)
                {
                    tsgMicTSGBalanceFeature.FeatureValue = feature;
                }
            }
        }
        
        /// <summary>
        /// Translates steering between its two forms and does nothing when the source value, the
        /// destination, or the destination's current value is null. Any pairing of IDs other than
        /// the three handled below also leaves the destination unchanged.
        /// </summary>
        private static void SetTSGMappedVolume(Feature featureSrc, Feature featureDest)
        {
            if (featureSrc?.FeatureValue == null || featureDest == null || featureDest.FeatureValue == null)
            {
                return;
            }

            string featureValueIdToSet = string.Empty;

            if (featureSrc.FeatureID == "Tsg.EnvironmentalSteeringEnabled" && featureDest.FeatureID == "TSG.Steering")
            {
                // Example: a source of true selects VolumeControlEnv and false selects
                // VolumeControl. The choice is applied only if the destination offers a value with
                // that ID.
                if ((bool)featureSrc.FeatureValue == true)
                {
                    featureValueIdToSet = "VolumeControlEnv";
                }
                else
                {
                    featureValueIdToSet = "VolumeControl";
                }
                if (TransferFeatures.HaveFeatureValue(featureDest?.FeatureValues, featureValueIdToSet) == true)
                {
                    featureDest.FeatureValue = TransferFeatures.GetFeatureValue(featureDest.FeatureValues, featureValueIdToSet);
                }
            }
            else if (featureSrc.FeatureID == "TSG.Steering" && featureDest.FeatureID == "Tsg.EnvironmentalSteeringEnabled")
            {
                // A source value that is not a FeatureValue leaves the destination unchanged.
                // Environmental and VolumeControlEnv both map to true, and every other value ID
                // maps to false.
                var fv = featureSrc.FeatureValue as Fuse3.DomainSupport.FeatureValue;
                if (fv != null)
                {
                    if (fv.FeatureValueId == "Environmental" || fv.FeatureValueId == "VolumeControlEnv")
                    {
                        featureDest.FeatureValue = true;
                    }
                    else
                    {
                        featureDest.FeatureValue = false;
                    }
                }
            }
            else if (featureSrc.FeatureID == "Tsg.EnvironmentalSteeringEnabled" && featureDest.FeatureID == "Tsg.EnvironmentalSteeringEnabled")
            {
                featureDest.FeatureValue = featureSrc.FeatureValue;
            }
        }

        /// <summary>
        /// Handles one source feature and returns true when it was dealt with here, false when it
        /// was not recognised or its destination was missing.
        /// </summary>
        internal static bool TSGTransferredToTemp(Feature featureSrc, IProgram programDest, IActiveProduct apDest, TransferSettingsType transferSettingsType)
        {
            lock (_SyncRoot)
            {
                return TSGTransferredToTempMisc(featureSrc, programDest, apDest, transferSettingsType);
            }
        }

        private static bool TSGTransferredToTempMisc(Feature featureSrc, IProgram programDest, IActiveProduct apDest, TransferSettingsType transferSettingsType)
        {
            if (
                    (
                         transferSettingsType != TransferSettingsType.DookuToPalpatineType &&
                         transferSettingsType != TransferSettingsType.PalpatineToDookuType
                     )
                 )
            {
                return false;
            }

            if (featureSrc == null || programDest == null)
            {
                return false;
            }

            // If mapping is needed but no destination feature with the counterpart ID exists, the
            // later branches are not tried and the result is false. Unlike the bulk path,
            // visibility is not checked here.
            if (featureSrc.FeatureValue != null && NeedsTsgVolumeMapping(featureSrc, transferSettingsType))
            {
                string featureId = (transferSettingsType == TransferSettingsType.PalpatineToDookuType) ? "Tsg.EnvironmentalSteeringEnabled" : "TSG.Steering";
                var dstTsgVolumeControlFeature = programDest.Features?.FirstOrDefault(f => f != null && f.FeatureID == featureId);

                if (dstTsgVolumeControlFeature != null)
                {
                    SetTSGMappedVolume(featureSrc, dstTsgVolumeControlFeature);
                    return true;
                }
            }
            else if (transferSettingsType == TransferSettingsType.PalpatineToDookuType && featureSrc.FeatureID == "TSG.MicEnabled")
            {
                // The bool casts require a boolean value; either way the feature counts as
                // handled.
                if (!(bool)featureSrc.FeatureValue)
                {
                    SetTSGMicMuteToTemp(programDest);
                }
                else if ((bool)featureSrc.FeatureValue)
                {
                    SetTSGMicToFull(programDest);
                }
                return true;
            }
            else if (transferSettingsType == TransferSettingsType.DookuToPalpatineType && featureSrc.FeatureID == "TSG.TSGRemoteControlMute")
            {
                // In this direction the remote-control mute drives the microphone inversely: mute
                // true mutes it, and mute false switches the mic to full. The result is true even
                // for a non-boolean value.
                if (featureSrc.FeatureValue is true)
                {
                    SetTSGMicMuteToTemp(programDest);
                }
                else if (featureSrc.FeatureValue is false)
                {
                    SetTSGMicToFull(programDest);
                }
                return true;
            }
            else if (featureSrc.FeatureID == "TSG.NaturalSound")
            {
                Feature? dstFeature = programDest?.Features?.FirstOrDefault(f => f != null && f.FeatureID == $"{featureSrc.FeatureID}");
                if (dstFeature == null)
                {
                    return false;
                }

                // When the product store does not support TSG natural sounds, nothing is copied,
                // but the feature still counts as handled and true is returned.
                if (apDest.ProductStore.IsTSGNatualSoundsSupported == true)
                {
                    TransferFeatures.CopyFeatureValue(featureSrc, dstFeature);
                }
                return true;
            }

            // Every other feature returns false, as does a needed steering mapping whose
            // destination feature was not found.
            return false;
        }
    }
}
