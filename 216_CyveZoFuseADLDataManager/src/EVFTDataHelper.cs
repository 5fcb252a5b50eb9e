/*
 * Keeps three features of a program in step: NoiseTracker, EVFT.Mode and the classifiers of the
 * EVFT.PNR.GainDepths EVFT. SynchronizeEVFTPnr lets NoiseTracker drive the mode and the PNR
 * classifiers' Enabled flags, with optional undo recording. SynchronizePnrEVFT goes the other way
 * and lets the mode drive NoiseTracker and the flags. GetClassifierData picks the per-classifier
 * or merged conversion by handle type, and the reset methods either zero enabled classifier values
 * or re-run an EVFT's Initialize with the session's factory preset setting.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.ADLDataManager
{
    public class EVFTDataHelper
    {
        /// <summary>
        /// Sets the DataAvailable individual classifiers to match the value of the Volume or PNR state.
        /// </summary>
        /// <param name="env">The Program to be changed.</param>
        /// <param name="saveUndoState">Indicates whether to save the current state for Undo.</param>
        public static void SynchronizeEVFTPnr(Domain.Environment env, bool saveUndoState)
        {
            // A program with no features, or lacking any of the three features looked up below, is
            // left unchanged.
            if (env.Features == null || env.Features.Count() == 0)
            {
                return;
            }

            CyveZo.Fuse.Domain.Features features = env.Features;

            Feature noiseTrackerEnabled = null; 
            if (features.ContainsKey("NoiseTracker"))
            {
                noiseTrackerEnabled = features["NoiseTracker"];
            }
            Feature evftMode = null; 
            if (features.ContainsKey("EVFT.Mode"))
            {
                evftMode = features["EVFT.Mode"];
            }
            EVFT pnrEvft = null; 
            if (features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                pnrEvft = features["EVFT.PNR.GainDepths"] as EVFT;
            }

            if (noiseTrackerEnabled == null || evftMode == null || pnrEvft == null)
            {
                return;
            }

            // Only a NoiseTracker whose value is a FeatureValue is acted on; its value ID PerEnv
            // counts as on and any other ID as off.
            if (noiseTrackerEnabled.Value != null && noiseTrackerEnabled.Value is FeatureValue)
            {
                System.Collections.Generic.Dictionary<string, IFeatureValue> values = evftMode.Values;
                if (((FeatureValue)noiseTrackerEnabled.Value).FeatureValueId == "PerEnv")
                {
                    // If the Noise Tracker Feature is Enabled and the Volume option was selected then enable all the available PNR Classifiers.
                    if (values != null && values.ContainsKey("VolumeAndPNR"))
                    {
                        // Record runs before each assignment, so the undo entry is taken while the
                        // property still holds its old value.
                        if (saveUndoState)
                        {
                            UndoRedo.Record(evftMode, "Value");
                        }
                        // The mode is switched only if the VolumeAndPNR option exists, but the
                        // classifiers below are enabled either way.
                        evftMode.Value = evftMode.Values["VolumeAndPNR"];
                    }

                    if (pnrEvft.Classifiers != null)
                    {
                        foreach (Feature classifierPNR in pnrEvft.Classifiers)
                        {
                            if (saveUndoState)
                            {
                                UndoRedo.Record(classifierPNR, "Enabled");
                            }
                            classifierPNR.Enabled = true;
                        }
                    }
                }
                else
                {
                    // If the Noise Tracker Feature is not Enabled then disable all the available PNR Classifiers.
                    if (values != null && values.ContainsKey("Volume"))
                    {
                        if (saveUndoState)
                        {
                            UndoRedo.Record(evftMode, "Value");
                        }
                        // The off case mirrors the on case: the mode goes to Volume if that option
                        // is offered, and every PNR classifier is disabled, with each change
                        // recorded for undo when asked.
                        evftMode.Value = values["Volume"];
                    }

                    if (pnrEvft.Classifiers != null)
                    {
                        foreach (Feature classifierPNR in pnrEvft.Classifiers)
                        {
                            if (saveUndoState)
                            {
                                UndoRedo.Record(classifierPNR, "Enabled");
                            }
                            classifierPNR.Enabled = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sets the Volume option or the VolumeAndPNR option individual classifiers to match the value of the PNR state.
        /// </summary>
        /// <param name="env">The Program to be changed.</param>
        public static void SynchronizePnrEVFT(Domain.Environment env)
        {
            // Unlike SynchronizeEVFTPnr, no undo state is recorded here, and nothing changes
            // unless both the mode and NoiseTracker hold FeatureValue values with non-null IDs.
            if (env.Features == null || env.Features.Count() == 0)
            {
                return;
            }

            Features features = env.Features;

            Feature noiseTrackerToMatch = null; 
            if (features.ContainsKey("NoiseTracker"))
            {
                noiseTrackerToMatch = features["NoiseTracker"];
            }
            Feature evftMode = null; 
            if (features.ContainsKey("EVFT.Mode"))
            {
                evftMode = features["EVFT.Mode"];
            }
            EVFT pnrEvft = null; 
            if (features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                pnrEvft = features["EVFT.PNR.GainDepths"] as EVFT;
            }

            if (noiseTrackerToMatch == null || evftMode == null || pnrEvft == null)
            {
                return;
            }

            if ((evftMode.Value != null && noiseTrackerToMatch.Value != null)
                && (evftMode.Value is FeatureValue && noiseTrackerToMatch.Value is FeatureValue))
            {
                string evftModeID = ((FeatureValue)evftMode.Value).FeatureValueId;
                string nTrackerEnabled = ((FeatureValue)noiseTrackerToMatch.Value).FeatureValueId;

                if ((evftModeID != null) && (nTrackerEnabled != null))
                {
                    // PNR counts as active when the mode ID is PNR or VolumeAndPNR and the session
                    // is either not in pediatric fitting mode or set to the Adult client mode. For
                    // example, mode PNR during a pediatric fitting with a non-Adult client mode
                    // takes the else branch, so NoiseTracker is not forced to PerEnv.
                    if ((evftModeID == "PNR" || evftModeID == "VolumeAndPNR")
                        && (!Session.Instance.IsInPediatricFittingMode || Session.Instance.ClientFittingMode == ClientFittingMode.Adult))
                    {
                        System.Collections.Generic.Dictionary<string, IFeatureValue> values = noiseTrackerToMatch.Values;
                        if (values != null && values.ContainsKey("PerEnv"))
                        {
                            IFeatureValue envValueNT = values["PerEnv"];
                            // Comparing first means the NoiseTracker value is assigned only when
                            // it differs from the PerEnv option.
                            if (!((FeatureValue)noiseTrackerToMatch.Value).Equals(envValueNT))
                            {
                                noiseTrackerToMatch.Value = envValueNT;
                            }
                        }

                        if (pnrEvft.Classifiers != null)
                        {
                            foreach (EVFTClassifier classifierPNRtoMatch in pnrEvft.Classifiers)
                            {
                                classifierPNRtoMatch.Enabled = true;
                            }
                        }
                    }
                    else
                    {
                        if (pnrEvft.Classifiers != null)
                        {
                            // Here the classifiers follow NoiseTracker: they are enabled only if
                            // its current value ID matches that of its PerEnv option, and disabled
                            // otherwise, including when no PerEnv option exists.
                            bool enabledPNRClassifier = noiseTrackerToMatch.Values.ContainsKey("PerEnv")
                                && nTrackerEnabled == noiseTrackerToMatch.Values["PerEnv"].FeatureValueId;

                            foreach (EVFTClassifier classifierPNRtoMatch in pnrEvft.Classifiers)
                            {
                                classifierPNRtoMatch.Enabled = enabledPNRClassifier;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Builds the classifier list for one ear; BOTH_EARS and NO_EARS throw, since each returned
        /// entry is stamped with a single side.
        /// </summary>
        public static List<ClassifierData> GetClassifierData(Domain.Environment env, ClassifierHandleTypes handles, IStringServiceManager strgSvc, String featureID, EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                throw new ArgumentException();
            }

            // Undefined is handled like ClassifierHandle77, giving one entry per classifier;
            // ClassifierHandle75 gives the merged list; any other value throws
            // ArgumentOutOfRangeException.
            switch (handles)
            {
                case ClassifierHandleTypes.Undefined:
                case ClassifierHandleTypes.ClassifierHandle77:
                    return EVFTClassifierConverters.Get7Classifiers(env, featureID, side);
                case ClassifierHandleTypes.ClassifierHandle75:
                    return EVFTClassifierConverters.Convert7to5(env, strgSvc, featureID, side);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets all enabled classifiers to thier zero value.
        /// </summary>
        /// <param name="classifiers"></param>
        public static void ResetClassifiersToZero(ObservableCollection<ClassifierData> classifiers)
        {
            // A null or empty collection is left as is.
            if (classifiers == null || classifiers.Count < 1)
            {
                return;
            }

            foreach (Domain.ClassifierData classifier in classifiers)
            {
                // Disabled classifiers keep their current values; enabled ones take the EVFT's
                // zero value converted to double.
                if (classifier.Enabled)
                {
                    classifier.Value = (double)classifier.EVFT.ZeroValue;
                }
            }
        }

        /// <summary>
        /// Initializes the PNR EVFT classifiers from default values.
        /// </summary>
        /// <param name="env">The environment/program that has the feature collection.</param>
        /// <param name="featureID">The feature ID of the EVFT.</param>
        public static bool ResetPNRClassifiersToDefault(Domain.Environment env, String featureID)
        {
            // Re-initializes the EVFT with a null audiogram, the program ID, its feature
            // collection and the session's LoadFactoryPresets setting; returns false without
            // changes when the feature ID is not in the collection.
            CyveZo.Fuse.Domain.Features features = env.Features;
            if (features != null && features.ContainsKey(featureID))
            {
                (features[featureID] as EVFT).Initialize(null, env.ID, features, Session.Instance.LoadFactoryPresets);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Initializes the Vol EVFT classifiers from default values.
        /// </summary>
        /// <param name="ag">The gudiogram the classifiers are based on.</param>
        /// <param name="env">The environment/program that has the feature collection.</param>
        /// <param name="featureID">The feature ID of the EVFT.</param>
        public static bool ResetVolClassifiersToDefault(Audiogram ag, Domain.Environment env, String featureID)
        {
            // Without a handle type, ClassifierHandle77 is passed on.
            return ResetVolClassifiersToDefault(ag, env, featureID, ClassifierHandleTypes.ClassifierHandle77);
        }

        /// <summary>
        /// Initializes the Vol EVFT classifiers from default values.
        /// </summary>
        /// <param name="ag">The gudiogram the classifiers are based on.</param>
        /// <param name="env">The environment/program that has the feature collection.</param>
        /// <param name="featureID">The feature ID of the EVFT.</param>
        public static bool ResetVolClassifiersToDefault(Audiogram ag, Domain.Environment env, string featureID, ClassifierHandleTypes handleType)
        {
            // A null audiogram, null environment or empty feature ID throws, while an environment
            // whose features are null or lack the ID just returns false.
            if (ag == null || env == null || String.IsNullOrEmpty(featureID))
            {
                throw new ArgumentNullException();
            }

            CyveZo.Fuse.Domain.Features features = env.Features;
            // Same Initialize call as the PNR reset, but with the given audiogram passed in place
            // of null.
            if (features != null && features.ContainsKey(featureID))
            {
                (features[featureID] as EVFT).Initialize(ag, env.ID, features, Session.Instance.LoadFactoryPresets);
                return true;
            }
            return false;
        }
    }
}
