/*
 * Copies microphone-streaming balance, remote-mute and codec bass-boost settings between two
 * active products in either transfer direction, driven by one static map. In the
 * Dooku-to-Palpatine direction each map key names a feature in the source's first program, and the
 * tuple names the destination program index and feature. The Palpatine-to-Dooku direction reads
 * the same entries backwards. The public entry point picks the direction from the transfer
 * settings type, and any other type leaves the destination untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;



namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class TransferMixIn
    {
        /// <summary>
        /// Each key maps to (program index on the Palpatine side, feature ID in that program,
        /// remote-mute feature ID or null). A null third item means the key feature and the second
        /// item are copied as a plain value pair. A non-null one means only the mute feature is
        /// copied, and only while it is on. Two bass-boost keys share each program index, so for
        /// example both CodecBassBoostSas and CodecBassBoostSm target CodecBassBoost in program 6.
        /// </summary>
        private static readonly Dictionary<string, Tuple<int, string, string>> _DookuPalpatainMap =
            new Dictionary<string, Tuple<int, string, string>>
            {
                { "CodecBassBoostSas", new Tuple<int, string, string>(6, "CodecBassBoost", null) },
                { "SAS.MicStreamingBalance", new Tuple<int, string, string>(6, "SAS.MicStreamingBalance", "SAS.RemoteControlMute.Sas") },
                { "CodecBassBoostSm", new Tuple<int, string, string>(6, "CodecBassBoost", null) },
                { "SM.MicStreamingSMMicBalance", new Tuple<int, string, string>(6, "SM.MicStreamingSMMicBalance", "SM.RemoteControlMute.Sm.Mic") },
                { "CodecBassBoostBtb", new Tuple<int, string, string>(7, "CodecBassBoost", null) },
                { "BTB.MicStreamingBTBPhoneBalance", new Tuple<int, string, string>(7, "BTB.MicStreamingBTBPhoneBalance", "BTB.RemoteControlMute.Btb.Phone") },
                { "CodecBassBoostPhone", new Tuple<int, string, string>(7, "CodecBassBoost", null) },
                { "iPhone.MicBalance", new Tuple<int, string, string>(7, "iPhone.MicBalance", "iPhone.RemoteControlMute") },
            };

        /// <summary>
        /// Reads from program 0 of the source and writes into the destination program whose
        /// ProgramIndex equals the entry's first item, so the source must have at least one
        /// program. Example: CodecBassBoostBtb in source program 0 is copied into CodecBassBoost of
        /// destination program 7.
        /// </summary>
        private static void TransferFromDookuToPalpatine(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }

            _DookuPalpatainMap.Keys.ToList().ForEach(key =>
            {
                if (key == null)
                {
                    return;
                }

                Feature? featureDest = null;
                Feature? featureSrc = null!;
                Feature? muteFeature = null!;

                if (_DookuPalpatainMap.TryGetValue(key, out Tuple<int, string, string>? mapValue))
                {
                    if (mapValue.Item3 != null)
                    {
                        muteFeature = apSrc.AllPrograms[0].Features.FirstOrDefault(f => f.FeatureID == mapValue.Item3);

                        // With the mute on, the mute feature itself goes to the same mute ID in
                        // the destination program. With it off or missing, nothing is copied for
                        // this entry, and the balance feature named by the key is not transferred
                        // either.
                        if (muteFeature?.FeatureValue is true)
                        {
                            featureSrc = muteFeature;
                            featureDest = apDest.AllPrograms.FirstOrDefault(p => p.ProgramIndex == mapValue.Item1)?.Features.FirstOrDefault(f => f.FeatureID == mapValue.Item3);
                        }
                    }
                    else
                    {
                        featureSrc = apSrc.AllPrograms[0].Features.FirstOrDefault(f => f.FeatureID == key);
                        featureDest = apDest.AllPrograms.FirstOrDefault(p => p.ProgramIndex == mapValue.Item1)?.Features.FirstOrDefault(f => f.FeatureID == mapValue.Item2);
                    }

                    // A missing destination program or a missing feature on either side skips the
                    // entry without error.
                    if (featureDest != null && featureSrc != null)
                    {
                        TransferFeatures.CopyFeatureValue(featureSrc, featureDest);
                    }
                }
            });
        }

        /// <summary>
        /// Mirror of the other direction: reads the entry's feature from the program whose
        /// ProgramIndex equals the first item and writes it under the key ID into program 0 of the
        /// destination. Because two keys share one source feature, program 6's CodecBassBoost fills
        /// both CodecBassBoostSas and CodecBassBoostSm.
        /// </summary>
        private static void TransferFromPalpatineToDooku(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }

            _DookuPalpatainMap.Keys.ToList().ForEach(key =>
            {
                if (key == null)
                {
                    return;
                }

                Feature? featureDest = null;
                Feature? featureSrc = null!;
                Feature? muteFeature = null;

                if (_DookuPalpatainMap.TryGetValue(key, out var mapValue))
                {
                    if (mapValue.Item3 != null)
                    {
                        muteFeature = apSrc.AllPrograms.FirstOrDefault(p => p.ProgramIndex == mapValue.Item1)?.Features?.FirstOrDefault(f => f.FeatureID == mapValue.Item3);
                        // The mute value is cast to bool, so a mute feature that is present must
                        // hold a boolean here.
                        if (muteFeature != null && (bool)muteFeature.FeatureValue)
                        {
                            featureSrc = muteFeature;
                            featureDest = apDest.AllPrograms[0].Features.FirstOrDefault(f => f.FeatureID == mapValue.Item3);
                        }
                    }
                    else
                    {
                        featureSrc = apSrc.AllPrograms.FirstOrDefault(p => p.ProgramIndex == mapValue.Item1)?.Features?.FirstOrDefault(f => f.FeatureID == mapValue.Item2);
                        featureDest = apDest.AllPrograms[0].Features.FirstOrDefault(f => f.FeatureID == key);
                    }

                    if (featureDest != null && featureSrc != null)
                    {
                        apDest.AllPrograms.ForEach(p =>
                        {
                            if (p != null)
                            {
                                TransferFeatures.CopyFeatureValue(featureSrc, featureDest);
                            }
                        });
                    }
                }
            });
        }

        public static void TransferMixInFeaturesToTemp(ActiveProduct apSrc, ActiveProduct apDest, TransferSettingsType transferSettingsType)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }

            // Dooku -> Palpatine
            if (transferSettingsType == TransferSettingsType.DookuToPalpatineType)
            {
                TransferFromDookuToPalpatine(apSrc, apDest);
            }

            // Palpatine -> Dooku
            if (transferSettingsType == TransferSettingsType.PalpatineToDookuType)
            {
                TransferFromPalpatineToDooku(apSrc, apDest);
            }
        }
    }
}
