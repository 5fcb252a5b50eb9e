/*
 * Keeps an environment's EVFT mode and the enabled state of its PNR gain/depth classifiers
 * consistent with the NoiseTracker selection. It also copies instrument array values into EVFT
 * classifiers, and answers whether the active product for an ear side exposes the EVFT volume or
 * PNR features. Both sync methods look up the same three features by key and do nothing unless all
 * three are present. SyncEVFTWithPNR can record undo steps; SyncPNRWithEVFT never does, and it
 * leaves some existing modes untouched. The Has* queries read the product from Session.Instance,
 * so they depend on an active product having been set for the given side.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Library.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;


namespace CyveZo.Fuse.Domain
{
    public static class EVFT2AndPNRManager
    {
        /// <summary>
        /// Derives the EVFT state from NoiseTracker. A NoiseTracker value id of PerEnv sets
        /// EVFT.Mode to VolumeAndPNR and enables every PNR classifier; any other id sets Volume and
        /// disables them. If the NoiseTracker value is null or not a FeatureValue, nothing changes.
        /// The mode is only changed when the target entry exists in EVFT.Mode's Values, but the
        /// classifiers are toggled either way.
        /// </summary>
        public static void SyncEVFTWithPNR(Environment env, bool saveUndoState)
        {
            if (env == null || env.Features == null)
                return;

            if (env.Features.Count == 0)
                return;

            Features features = env.Features;
            Feature feaNoiseTracker = null;
            if (features.ContainsKey("NoiseTracker"))
                feaNoiseTracker = features["NoiseTracker"];

            Feature feaEVFTMode = null;
            if (features.ContainsKey("EVFT.Mode"))
                feaEVFTMode = features["EVFT.Mode"];

            // The as cast yields null when the stored feature is not an EVFT, which then triggers
            // the early return below.
            EVFT evftPNRGainDepths = null;
            if(features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                evftPNRGainDepths = features["EVFT.PNR.GainDepths"] as EVFT;
            }

            if (feaNoiseTracker == null || feaEVFTMode == null || evftPNRGainDepths == null)
                return;

            //check if NoiseTracker is PNR or (PerEnv with combinedEVFT)
            if( feaNoiseTracker.Value != null && feaNoiseTracker.Value is FeatureValue )
            {
                Dictionary<string, CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue> FeatureValues = feaEVFTMode.Values;
                if ((feaNoiseTracker.Value as FeatureValue).FeatureValueId == "PerEnv")
                {
                    //change EVFTMode to VolumeAndPNR
                    if (FeatureValues != null && FeatureValues.ContainsKey("VolumeAndPNR"))
                    {
                        // Recording happens before the assignment so that an undo restores the
                        // previous value. With saveUndoState false, the change cannot be undone
                        // through UndoRedo.
                        if (saveUndoState)
                            UndoRedo.Record(feaEVFTMode, "Value");
                        feaEVFTMode.Value = feaEVFTMode.Values["VolumeAndPNR"];
                    }
                    //enable PNR featurevalues
                    if (evftPNRGainDepths.Classifiers != null )
                    {
                        // Each classifier gets its own undo record, so one undo step per
                        // classifier is stored alongside the mode record.
                        foreach (Feature classifier in evftPNRGainDepths.Classifiers)
                        {
                            if (saveUndoState)
                                UndoRedo.Record(classifier, "Enabled");
                            classifier.Enabled = true;
                        }
                    }
                }
                else
                {
                    //change EVFTMode to Volume
                    if (FeatureValues != null && FeatureValues.ContainsKey("Volume"))
                    {
                        if (saveUndoState)
                            UndoRedo.Record(feaEVFTMode, "Value");
                        feaEVFTMode.Value = FeatureValues["Volume"];
                    }
                    //disable PNR featurevalues
                    if (evftPNRGainDepths.Classifiers != null)
                    {
                        foreach (Feature classifier in evftPNRGainDepths.Classifiers)
                        {
                            if (saveUndoState)
                                UndoRedo.Record(classifier, "Enabled");
                            classifier.Enabled = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles EVFT.Mode and the PNR classifiers after a load, without undo recording. It
        /// only acts when both feature values are FeatureValues with non-null ids. For example,
        /// NoiseTracker PerEnv with mode Volume becomes VolumeAndPNR with classifiers enabled.
        /// NoiseTracker set to anything else with mode PNR becomes Volume with classifiers
        /// disabled.
        /// </summary>
        public static void SyncPNRWithEVFT(Environment env)
        {
            if (env == null || env.Features == null)
                return;

            if (env.Features.Count == 0)
                return;

            Features features = env.Features;
            Feature feaNoiseTracker = null;
            if (features.ContainsKey("NoiseTracker"))
                feaNoiseTracker = features["NoiseTracker"];

            Feature feaEVFTMode = null;
            if (features.ContainsKey("EVFT.Mode"))
                feaEVFTMode = features["EVFT.Mode"];

            EVFT evftPNRGainDepths = null;
            if (features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                evftPNRGainDepths = features["EVFT.PNR.GainDepths"] as EVFT;
            }

            if (feaNoiseTracker == null || feaEVFTMode == null || evftPNRGainDepths == null)
                return;

            // This code is to sync what PFC was sending down to the PNR for the mic, as the EVFTMode
            // is used for the commands that are sent to the HW over the combined EVFT.  It is not read from the
            // instrument if the EVFT values are changed elsewhere, as the EVFT features are only for UI purpose.
            //
            // Here we can enable the PNR if the feature is PNR or PNR And Volume.
            // This will enable the PNR properties on save which is needed for PFC to work.
            if (feaEVFTMode.Value != null && feaNoiseTracker.Value != null && feaEVFTMode.Value is FeatureValue && feaNoiseTracker.Value is FeatureValue )
            {
                string fvNameEVFTMode = (feaEVFTMode.Value as FeatureValue).FeatureValueId;
                string fvNameNoiseTracker = (feaNoiseTracker.Value as FeatureValue).FeatureValueId;

                if( fvNameEVFTMode != null && fvNameNoiseTracker != null)
                {
                    // Non-PerEnv branch. Both PNR and VolumeAndPNR are downgraded to Volume, and
                    // any other mode is kept as it is. Classifiers are disabled regardless of the
                    // mode.
                    if( fvNameNoiseTracker != "PerEnv" )
                    {
                        if (fvNameEVFTMode == "PNR" || fvNameEVFTMode == "VolumeAndPNR")
                        {
                            //change EVFTMode to Volume if it's VolumeAndPNR (last saved on PerEnv), otherwise leave it as it was saved
                            Dictionary<string, CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue> FeatureValues = feaEVFTMode.Values;
                            if (FeatureValues != null && FeatureValues.ContainsKey("Volume"))
                            {
                                feaEVFTMode.Value = FeatureValues["Volume"] as FeatureValue;
                            }
                        }

                        // changing PNR to Disabled
                        if (evftPNRGainDepths.Classifiers != null)
                        {
                            // The foreach casts each element to EVFTClassifier, unlike
                            // SyncEVFTWithPNR, which iterates the classifiers as Feature.
                            foreach (EVFTClassifier classifier in evftPNRGainDepths.Classifiers)
                            {
                                classifier.Enabled = false;
                            }
                        }
                    }
                    else
                    {
                        // PerEnv branch. A mode of PNR is kept, and anything other than PNR or
                        // VolumeAndPNR is raised to VolumeAndPNR. Classifiers are then enabled
                        // regardless.
                        if (fvNameEVFTMode != "PNR" && fvNameEVFTMode != "VolumeAndPNR")
                        {
                            //PFC sends VolumeAndPNR, but that value will not save
                            //change EVFTMode to VolumeAndPNR if user's change EVFT Mode to Volume
                            Dictionary<string, CyveZo.Fuse.DomainFeature.Interfaces.IFeatureValue> FeatureValues = feaEVFTMode.Values;
                            if (FeatureValues != null && FeatureValues.ContainsKey("VolumeAndPNR"))
                            {
                                feaEVFTMode.Value = FeatureValues["VolumeAndPNR"] as FeatureValue;
                            }
                        }

                        // changing PNR not to be disabled
                        if (evftPNRGainDepths.Classifiers != null)
                        {
                            foreach (EVFTClassifier classifier in evftPNRGainDepths.Classifiers)
                            {
                                classifier.Enabled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes instrument values into the classifiers by position, so the first classifier gets
        /// element 0, the second element 1, and so on. A non-array instrumentValue is ignored. The
        /// array needs at least as many elements as there are classifiers, or Array.GetValue throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void SyncDomainEVFTWithInstrument(EVFT evft, object instrumentValue)
        {
            if (evft == null || evft.Classifiers == null || instrumentValue == null)
                return;

            Array arrayInstrumentValue = instrumentValue as Array;

            if (arrayInstrumentValue == null)
                return;

            int index = 0;
            foreach (EVFTClassifier classifier in evft.Classifiers)
            {
                // IsCombinedEVFTValueChanging is raised only while each value is being written and
                // is lowered straight after.
                classifier.IsCombinedEVFTValueChanging = true;
                classifier.Value = arrayInstrumentValue.GetValue(index++);
                classifier.IsCombinedEVFTValueChanging = false;
            }
        }

        /// <summary>
        /// Returns true when the active product for the side has both EVFT.Mode and
        /// EVFT.Volume.GainDepths and the AllFeatures lookup of EVFT.Volume.GainDepths succeeds.
        /// The Count check only re-asserts true, so the lookup result alone decides the outcome.
        /// </summary>
        public static bool HasEVFT2VolumeFeature(EarSide side)
        {
            bool hasEVFTEnabled = false;

            ActiveProduct currentProduct = Session.Instance.GetActiveProduct(side);
            if (currentProduct != null && currentProduct.HasFeature("EVFT.Mode") && currentProduct.HasFeature("EVFT.Volume.GainDepths"))
            {
                Feature feature = null;
                hasEVFTEnabled = currentProduct.AllFeatures.TryGetValue("EVFT.Volume.GainDepths", out feature);
                if (hasEVFTEnabled && feature != null && (feature as EVFT).Classifiers.Count > 0)
                    hasEVFTEnabled = true;
            }

            return hasEVFTEnabled;
        }

        /// <summary>
        /// The product gate passes if the product has either EVFT.Mode or EVFT.PNR.GainDepths,
        /// unlike the side-only overload, which needs both. The environment must then contain
        /// EVFT.Mode and EVFT.PNR.GainDepths. The result is true only when the lookups of
        /// EVFT.PNR.GainDepths and NoiseTracker in the environment both succeed; a null env gives
        /// false.
        /// </summary>
        public static bool HasPNRFeature(EarSide side, Environment env)
        {
            bool hasPNR = false;
            bool hasPerEnv = false;

            ActiveProduct currentProduct = Session.Instance.GetActiveProduct(side);

            if (currentProduct == null || (!currentProduct.HasFeature("EVFT.Mode") && !currentProduct.HasFeature("EVFT.PNR.GainDepths")))
                return false;

            if (env != null && env.Features.ContainsKey("EVFT.Mode") && env.Features.ContainsKey("EVFT.PNR.GainDepths"))
            {
                Feature feature = null;
                Feature noiseTrackerFeature = null;
                hasPNR = env.Features.TryGetValue("EVFT.PNR.GainDepths", out feature);
                if (hasPNR && feature != null && (feature as EVFT).Classifiers.Count > 0)
                    hasPNR = true;

                //if PerEnv & VolumeAndPNR, we show the default NoiseTacker view which has PNR Gain/Depth 
                hasPerEnv = env.Features.TryGetValue("NoiseTracker", out noiseTrackerFeature);
                // As with hasPNR, the PerEnv check only re-asserts true, so the lookup result
                // alone decides.
                if (hasPerEnv && noiseTrackerFeature != null && noiseTrackerFeature.Values.ContainsKey("PerEnv"))
                    hasPerEnv = true;
            }
            return hasPNR && hasPerEnv;
        }

        /// <summary>
        /// Same test as the environment overload, but it reads the product's AllFeatures and
        /// requires the product to have both EVFT.Mode and EVFT.PNR.GainDepths.
        /// </summary>
        public static bool HasPNRFeature(EarSide side)
        {
            bool hasPNR = false;
            bool hasPerEnv = false;

            ActiveProduct currentProduct = Session.Instance.GetActiveProduct(side);

            if (currentProduct != null && currentProduct.HasFeature("EVFT.Mode") && currentProduct.HasFeature("EVFT.PNR.GainDepths"))
            {
                Feature feature = null;
                Feature noiseTrackerFeature = null;
                hasPNR = currentProduct.AllFeatures.TryGetValue("EVFT.PNR.GainDepths", out feature);
                if (hasPNR && feature != null && (feature as EVFT).Classifiers.Count > 0)
                    hasPNR = true;

                //if PerEnv & VolumeAndPNR, we show the default NoiseTacker view which has PNR Gain/Depth 
                hasPerEnv = currentProduct.AllFeatures.TryGetValue("NoiseTracker", out noiseTrackerFeature);
                if (hasPerEnv && noiseTrackerFeature != null && noiseTrackerFeature.Values.ContainsKey("PerEnv"))
                    hasPerEnv = true;
            }
            return hasPNR && hasPerEnv;
        }
    }
}
