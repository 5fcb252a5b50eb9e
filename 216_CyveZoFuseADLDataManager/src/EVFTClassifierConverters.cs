/*
 * Turns an EVFT feature taken from an environment's feature collection into a list of
 * ClassifierData entries, each stamped with the requested ear side. Get7Classifiers gives one
 * entry per classifier. Convert7to5 folds the four speech identifiers and the four speech-in-noise
 * identifiers into one combined entry each, named through the string service, and keeps every
 * other classifier as its own entry. The two static identifier lists are shared by Convert7to5 and
 * CombineClassifiers and decide which classifiers get merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.ADLDataManager
{
    public static class EVFTClassifierConverters
    {
        /// <summary>
        /// Classifiers with any of these identifiers are merged into the single combined speech
        /// entry in Convert7to5.
        /// </summary>
        private static List<string> _SpeechGroupIds = new List<string>(new string[] { "Vol.SpeechSoft", "Vol.SpeechLoud", "PNR.SpeechSoft", "PNR.SpeechLoud" });
        /// <summary>
        /// Classifiers with any of these identifiers are merged into the single combined
        /// speech-in-noise entry in Convert7to5.
        /// </summary>
        private static List<string> _SpeechNoiseGroupIds = new List<string>(new string[] { "Vol.SpeechNoiseModerate", "Vol.SpeechNoiseLoud", "PNR.SpeechNoiseModerate", "PNR.SpeechNoiseLoud" });

        /// <summary>
        /// String service keys passed to GetString to get the display names of the two combined
        /// entries.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string Speech = "5640";
            public const string SpeechInNoise = "5641";
        }

        /// <summary>
        /// Converts the EVFT feature into a List of ClassifierData.
        /// </summary>
        /// <param name="env"></param>
        /// <param name="featureID"></param>
        /// <param name="side">The side for the program object to be set.</param>
        /// <returns>A collection of ClassifierData objects.</returns>
        public static List<ClassifierData> Get7Classifiers(Domain.Environment env, String featureID, EarSide side)
        {
            // A missing environment, feature collection or feature ID throws, but a feature ID
            // absent from the collection just yields an empty list.
            if (env == null || env.Features == null || String.IsNullOrEmpty(featureID))
            {
                throw new ArgumentNullException();
            }

            List<ClassifierData> classifiers = new List<ClassifierData>();
            if (env.Features.ContainsKey(featureID))
            {
                EVFT feature = env.Features[featureID] as EVFT;

                // When the collection holds TSG.MicEnabled and its value is false, the EVFT's own
                // Enabled flag is cleared; the flag is set on the feature object itself, so the
                // change outlasts this call. Without that entry the flag is left as it was.
                bool isMicEnabled = env.Features.ContainsKey("TSG.MicEnabled") ? (bool)env.Features["TSG.MicEnabled"].Value : true;
                feature.Enabled = feature.Enabled && isMicEnabled;

                foreach (EVFTClassifier cf in feature.Classifiers)
                {
                    var classifierData = new ClassifierData(feature, cf);
                    classifierData.Side = side;
                    classifiers.Add(classifierData);
                }
            }

            return classifiers;
        }

        /// <summary>
        /// Converts the EVFT feature into a List of ClassifierData that has 5 Classifiers.
        /// </summary>
        /// <param name="env"></param>
        /// <param name="strgSvc"></param>
        /// <param name="featureID"></param>
        /// <param name="side">The side for the program object to be set.</param>
        /// <returns>A collection of ClassifierData objects.</returns>
        public static List<ClassifierData> Convert7to5(Domain.Environment env, IStringServiceManager strgSvc, String featureID, EarSide side)
        {
            if (env == null || env.Features == null || strgSvc == null || String.IsNullOrEmpty(featureID))
            {
                throw new ArgumentNullException();
            }

            List<ClassifierData> classifiers = new List<ClassifierData>();
            if (env.Features.ContainsKey(featureID))
            {
                EVFT feature = env.Features[featureID] as EVFT;
                if (feature != null && feature.Classifiers != null)
                {
                    // Each flag makes its group's combined entry get built only once, at the
                    // position of the first group member met, so later members of the same group
                    // add nothing. For example, classifiers Quiet, Vol.SpeechSoft, Vol.SpeechLoud,
                    // Noise, Vol.SpeechNoiseModerate, Vol.SpeechNoiseLoud, Music give five
                    // entries: Quiet, Speech, Noise, SpeechInNoise, Music.
                    bool isSpeechClassifierSet = false;
                    bool isSpeechInNoiseClassifierSet = false;

                    foreach (EVFTClassifier cf in feature.Classifiers)
                    {
                        ClassifierData currentClassifierData = null;
                        if (_SpeechGroupIds.Contains(cf.ID))
                        {
                            if (!isSpeechClassifierSet)
                            {
                                isSpeechClassifierSet = true;
                                currentClassifierData = CombineClassifiers(feature, _SpeechGroupIds, LocalStringIDs.Speech, strgSvc);
                            }
                        }
                        else if (_SpeechNoiseGroupIds.Contains(cf.ID))
                        {
                            if (!isSpeechInNoiseClassifierSet)
                            {
                                isSpeechInNoiseClassifierSet = true;
                                currentClassifierData = CombineClassifiers(feature, _SpeechNoiseGroupIds, LocalStringIDs.SpeechInNoise, strgSvc);
                            }
                        }
                        else
                        {
                            currentClassifierData = new ClassifierData(feature, cf);
                        }

                        if (currentClassifierData != null)
                        {
                            currentClassifierData.Side = side;
                            classifiers.Add(currentClassifierData);
                        }
                    }
                }
            }

            return classifiers;
        }

        private static ClassifierData CombineClassifiers(EVFT evft, List<string> _GroupIds, string NameID, IStringServiceManager strgSvc) {
            // Gathers every classifier of the EVFT whose ID is in the group, in the EVFT's own
            // order, and wraps them in one ClassifierData with the looked-up name.
            return new ClassifierData(evft, strgSvc.GetString(NameID), evft.Classifiers.Where(c => _GroupIds.Contains(c.ID)).ToArray());
        }
    }
}
