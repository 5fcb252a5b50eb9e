/*
 * Moves hearing-instrument programs into and out of a CROS arrangement between the Tx side and the
 * Rx side, and restores product capabilities afterwards. AppendCros aligns the Tx program's
 * Directionality with the Rx program, applies two special Directionality cases to both ears, then
 * aligns BeamWidthLevel, BandsplitLevel and BandsplitBassLevel through SetFeatureForCros.
 * RemoveCros finds the Rx program matching a Tx program, resets both programs' directional
 * features to defaults, applies the same special cases and turns off E2E sync features.
 * RestoreHIEquipmentProperties copies capability flags, E2E features and accessories back from an
 * original product record. RxSide, TxSide and the session properties decide which active product
 * and ear every write targets.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Ratatosk.Core;
using Prism.Events;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        /// <summary>
        /// Does nothing when txProgram is null, when the Rx product has no AvailablePrograms, or
        /// when the session is not binaural.
        /// </summary>
        public async Task RemoveCros(Domain.Program txProgram = null)
        {
            if (txProgram is not null)
            {
                // RxSide Right selects the right active product; any other RxSide value selects
                // the left one.
                var rxAP = RxSide == EarSide.Right ? SessionProperties.RightActiveProduct as Domain.ActiveProduct : SessionProperties.LeftActiveProduct as Domain.ActiveProduct;
                if (rxAP?.AvailablePrograms is not null && (Session as Session).IsBinaural)
                {
                    var txAP = TxSide == EarSide.Right ? SessionProperties.RightActiveProduct as Domain.ActiveProduct : SessionProperties.LeftActiveProduct as Domain.ActiveProduct;
                    // The Rx program is matched to the Tx program by DisplayName only. If several Rx
                    // programs share that name, the first one is used.
                    var rxProgram = rxAP.AllPrograms.FirstOrDefault(p => p.DisplayName == txProgram.DisplayName) as Domain.Program;
                    // The directional reset and special cases run only when a matching Rx program
                    // exists and both programs have Directionality. SetOffE2ESyncFeaturesOnProgram
                    // below runs even when rxProgram is null.
                    if (rxProgram is not null && txProgram.HasFeature("Directionality") && rxProgram.HasFeature("Directionality"))
                    {
                        //SetAvailableCrosInputModesOnProgram must be called twice for disabling/enabling Mic Steering of the two programs
                        SetAvailableCrosInputModesOnProgram(rxProgram);
                        SetAvailableCrosInputModesOnProgram(txProgram);

                        // The Directionality values checked below are read only after this reset
                        // has been awaited for both programs.
                        await ResetDirectionalFeaturesAndValuesForCros(txProgram, rxProgram);

                        //Adding logic to force omni on both ears when Spatial Hearing Lite are enabled from EPC
                        var rxDirectionalityFeature = rxProgram?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
                        var txDirectionalityFeature = txProgram?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
                        if (rxDirectionalityFeature != null && txDirectionalityFeature != null)
                        {
                            var rxDirectionalityFeatureValue = rxDirectionalityFeature.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;
                            var txDirectionalityFeatureValue = txDirectionalityFeature.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;
                            // Both ears must hold a Spatial Hearing Lite value. If only one does,
                            // control falls through to the Advanced Bass check, and if that also
                            // fails on either ear, nothing is written.
                            if (IsSpatialHearingLiteValue(rxDirectionalityFeatureValue?.FeatureValueId) && IsSpatialHearingLiteValue(txDirectionalityFeatureValue?.FeatureValueId))
                            {
                                // FirstOrDefault passes null when the feature offers no value with
                                // id "Omni".
                                await EarToEarHandler.SetFeatureOnProgram(RxSide, rxProgram.ProgramIndex, "Directionality",
                                  rxDirectionalityFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"));
                                await EarToEarHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, "Directionality",
                                    txDirectionalityFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"));
                            }
                            //When BBR Advanced bass are enabled and save and activate, copy the value on Fit 2.0
                            else if (EarToEarHandler.IsAdvancedBassValue(rxDirectionalityFeatureValue?.FeatureValueId) && EarToEarHandler.IsAdvancedBassValue(txDirectionalityFeatureValue?.FeatureValueId))
                            {
                                // In the Advanced Bass case each ear gets its own feature's
                                // default value, not a value copied from the other ear.
                                await EarToEarHandler.SetFeatureOnProgram(RxSide, rxProgram.ProgramIndex, "Directionality", rxDirectionalityFeature.DefaultFeatureValue);
                                await EarToEarHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, "Directionality", txDirectionalityFeature.DefaultFeatureValue);
                            }
                        }

                        //Crashes software when schmear is enabled for one side and save and activate
                        EarToEarHandler.SetSyncSoftswitchingNameOnPrograms(rxProgram, txProgram, false);
                    }
                    await SetOffE2ESyncFeaturesOnProgram(rxProgram, txProgram);
                }
            }
        }

        /// <summary>
        /// The Directionality block is skipped when either program or its Directionality feature is
        /// missing. The softswitching name and the three level features are still processed, and
        /// SetFeatureForCros tolerates null programs.
        /// </summary>
        public async Task AppendCros(Domain.Program rxProgram, Domain.Program txProgram)
        {
            //crashes software when schmear is enabled
            var rxDirectionalityFeature = rxProgram?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            var txDirectionalityFeature = txProgram?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            if (rxDirectionalityFeature != null && txDirectionalityFeature != null)
            {
                // These references are captured before the sync on the next steps, so reassigning
                // FeatureValue during the sync does not change which special-case branch is taken
                // below.
                var rxDirectionalityFeatureValue = rxDirectionalityFeature.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;
                var txDirectionalityFeatureValue = txDirectionalityFeature.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;

                // The Tx Directionality is moved to the Processing category before it is synced
                // with the Rx feature.
                if (txDirectionalityFeature.UICategory != UICategories.Processing)
                    txDirectionalityFeature.UICategory = UICategories.Processing;
                SyncTxFeatureToRxFeature(rxDirectionalityFeature, txDirectionalityFeature);
                // The value written to the Tx program is read after SyncTxFeatureToRxFeature has
                // run.
                await FeaturesHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, "Directionality", txDirectionalityFeature.FeatureValue, false);

                //Adding logic to force omni on both ears when Spatial Hearing Lite are enabled from EPC
                if (IsSpatialHearingLiteValue(rxDirectionalityFeatureValue?.FeatureValueId) && IsSpatialHearingLiteValue(txDirectionalityFeatureValue?.FeatureValueId))
                {
                    await EarToEarHandler.SetFeatureOnProgram(RxSide, rxProgram.ProgramIndex, "Directionality",
                      rxDirectionalityFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"));
                    await EarToEarHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, "Directionality",
                        txDirectionalityFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"));
                }
                //When BBR Advanced bass are enabled and save and activate, copy the value on Fit 2.0
                else if (EarToEarHandler.IsAdvancedBassValue(rxDirectionalityFeatureValue?.FeatureValueId) && EarToEarHandler.IsAdvancedBassValue(txDirectionalityFeatureValue?.FeatureValueId))
                {
                    await EarToEarHandler.SetFeatureOnProgram(RxSide, rxProgram.ProgramIndex, "Directionality", rxDirectionalityFeature.DefaultFeatureValue);
                    await EarToEarHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, "Directionality", txDirectionalityFeature.DefaultFeatureValue);
                }

                // Visibility is adjusted only after every Directionality write above has been
                // awaited.
                SetBinauralValuesVisibility(rxDirectionalityFeature, txDirectionalityFeature);
            }

            //Crashes software when schmear is enabled for one side and save and activate
            EarToEarHandler.SetSyncSoftswitchingNameOnPrograms(rxProgram, txProgram, false);


            // Each level feature is aligned on its own, in this order. A feature missing on either
            // program is left without a pairing write.
            await SetFeatureForCros(rxProgram, txProgram, "BeamWidthLevel");
            await SetFeatureForCros(rxProgram, txProgram, "BandsplitLevel");
            await SetFeatureForCros(rxProgram, txProgram, "BandsplitBassLevel");
        }

        /// <summary>
        /// A non-monaural side restores both ears and resets button options. A monaural side
        /// restores only that side's product from its original record.
        /// </summary>
        public async Task RestoreHIEquipmentProperties(EarSide side)
        {
            if (!EarSideExtentions.IsMonaural(side))
            {
                await RestoreHIFeatures(EarSide.Left);
                await RestoreHIFeatures(EarSide.Right);
                ResetButtonsOptions();
            }
            else
            {
                // The product comes from the side argument, not from TxSide.
                Domain.ActiveProduct txAP = Session.GetActiveProduct(side) as Domain.ActiveProduct;
                CyveZo.Fuse3.DomainSupport.Interfaces.IProduct txProdInterface = txAP?.ProductStore;
                CyveZo.Fuse3.DomainSupport.Product txProduct = txProdInterface as CyveZo.Fuse3.DomainSupport.Product;
                // If the product store is not a Product, nothing is restored and nothing is
                // logged.
                if (txProduct != null)
                {
                    var origProduct = GetOriginalProduct(txAP);
                    if (origProduct != null)
                    {
                        // A product that originally lacked E2E gets E2E turned off and its
                        // E2E-restricted features removed. Otherwise the E2E features are
                        // restored from the original.
                        if (!origProduct.IsE2ESupported)
                        {
                            txAP.ProductStore.IsE2ESupported = false;
                            // Every feature restricted to E2E is dropped from the active product's
                            // feature list.
                            txAP.Features.RemoveAll(f => f.FeatureRestriction == FeatureRestrictionType.IsE2E);
                        }
                        else
                        {
                            await RestoreE2EFeatures(origProduct, txAP);
                        }

                        // The four connectivity support flags are overwritten from the original
                        // whichever E2E branch ran.
                        txProduct.IsRFTSupported = origProduct.IsRFTSupported;
                        txProduct.IsRFUSupported = origProduct.IsRFUSupported;
                        txProduct.IsMFISupported = origProduct.IsMFISupported;
                        txProduct.IsMFI2Supported = origProduct.IsMFI2Supported;

                        SetMultiConnectToProduct(txProduct, origProduct);

                        // Accessories are replaced only when the current product already has an
                        // accessory list. A null list stays null, and mix-in streaming support is
                        // then left as it is.
                        if (txProduct.SupportedAccessories is not null && origProduct != null)
                        {
                            // The as cast yields null if the clone is not a List<FuseAccessory>.
                            txProduct.SupportedAccessories = Utils.Clone(origProduct.SupportedAccessories) as List<FuseAccessory>;
                            txProduct.IsMixInStreamingSupported = origProduct.IsMixInStreamingSupported;
                            AccessoriesHandler.ResetDefeaturedAccessories(txAP);
                        }
                    }
                    else
                    {
                        // When no original product is found, the product is left unchanged apart
                        // from this Info log entry.
                        CyveZoLogger.Instance.Log($"CROS:: Original Poduct for {txAP?.ProductStore?.ModelName} for side = {side} was not found", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                    }
                }
            }
        }

        /// <summary>
        /// Each feature is looked up by id on both programs, giving null when the program or
        /// feature is missing. Unsupported values are reset, and on a monaural Tx side an Off Tx
        /// value becomes the default. Then exactly one Off side leads to a category and property
        /// sync with no device write. Both Off or neither Off makes both Singleton and writes both
        /// values.
        /// </summary>
        public async Task SetFeatureForCros(Domain.Program rxProgram, Domain.Program txProgram, string featureId)
        {
            System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Feature> rxFeatures = rxProgram?.Features;
            System.Collections.Generic.List<CyveZo.Fuse3.DomainSupport.Feature> txFeature = txProgram?.Features;

            CyveZo.Fuse3.DomainSupport.Feature featureRx = rxFeatures?.FirstOrDefault(f => f.FeatureID == featureId);
            CyveZo.Fuse3.DomainSupport.Feature featureTx = txFeature?.FirstOrDefault(f => f.FeatureID == featureId);
            // Runs before the Off checks, so a value a feature does not offer is first replaced by
            // its default and then judged by IsValueOFF.
            await ResetCrosValuesForNonSupportedFeatures(featureRx);
            await ResetCrosValuesForNonSupportedFeatures(featureTx);

            if (EarSideExtentions.IsMonaural(TxSide))
            {
                // BandsplitLevelOff is the fallback, used for BandsplitLevel and for any featureId
                // other than the two checked below.
                var ValueToIgnore = WellknownFeatureValueIdStrings.BandsplitLevelOff;

                if (featureId == FeatureIDs.BeamWidthLevel)
                {
                    ValueToIgnore = WellknownFeatureValueIdStrings.BeamWidthLevelOff;
                }
                else if (featureId == FeatureIDs.BandsplitBassLevel)
                {
                    ValueToIgnore = WellknownFeatureValueIdStrings.BandsplitBassLevelOff;
                }

                // On a monaural transmitter, an "Off" value on the Tx side is swapped for the
                // feature's default.
                if (featureTx?.FeatureValue is CyveZo.Fuse3.DomainSupport.FeatureValue txVal)
                {
                    // Example: featureId BeamWidthLevel, Tx value BeamWidthLevelOff, monaural Tx,
                    // so the Tx feature takes its default before the comparison below.
                    if (txVal.FeatureValueId == ValueToIgnore)
                        featureTx.FeatureValue = featureTx.DefaultFeatureValue;
                }

            }

            if (featureRx != null && featureTx != null)
            {
                CyveZo.Fuse3.DomainSupport.FeatureValue crosRxFeatureValue = featureRx.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;
                CyveZo.Fuse3.DomainSupport.FeatureValue crosTxFeatureValue = featureTx.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;

                // This is an exclusive-or of the two Off tests. Example: Rx BandsplitLevelOff and
                // Tx at a non-Off level enter this branch. Both Off, or both non-Off, go to the
                // else branch.
                if ((IsValueOFF(crosRxFeatureValue) && !IsValueOFF(crosTxFeatureValue)) || (!IsValueOFF(crosRxFeatureValue) && IsValueOFF(crosTxFeatureValue)))
                {
                    // The non-Off side takes the Off side's UICategory. The Off side's feature is
                    // passed second to SyncFeaturesPropertiesOnSingleSide.
                    if (IsValueOFF(crosRxFeatureValue))
                    {
                        featureTx.UICategory = featureRx.UICategory;
                        FeaturesHandler.SyncFeaturesPropertiesOnSingleSide(featureTx, featureRx, (UICategories)featureRx.UICategory);
                    }
                    else if (IsValueOFF(crosTxFeatureValue))
                    {
                        featureRx.UICategory = featureTx.UICategory;
                        FeaturesHandler.SyncFeaturesPropertiesOnSingleSide(featureRx, featureTx, (UICategories)featureTx.UICategory);
                    }
                }
                else
                {
                    // Both features share the Singleton category before their values are reset and
                    // written.
                    featureTx.UICategory = featureRx.UICategory = UICategories.Singleton;
                    await FeaturesHandler.ResetLocalFeatureValuesBasedOnAssociatedFeature(RxSide, featureRx);
                    await FeaturesHandler.ResetLocalFeatureValuesBasedOnAssociatedFeature(TxSide, featureTx);

                    // featureRx and featureTx are non-null here, so rxProgram and txProgram are
                    // too, and ProgramIndex is safe to read.
                    await FeaturesHandler.SetFeatureOnProgram(RxSide, rxProgram.ProgramIndex, featureId, featureRx.FeatureValue, false);
                    await FeaturesHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, featureId, featureTx.FeatureValue, false);
                }
            }
        }

        private bool IsValueOFF(CyveZo.Fuse3.DomainSupport.FeatureValue value)
        {
            // A value counts as Off if its id matches any of the three Off ids, whichever feature
            // holds it.
            return value?.FeatureValueId == WellknownFeatureValueIdStrings.BandsplitLevelOff || value?.FeatureValueId == WellknownFeatureValueIdStrings.BandsplitBassLevelOff
                || value?.FeatureValueId == WellknownFeatureValueIdStrings.BeamWidthLevelOff;
        }

        /// <summary>
        /// A CROS feature holding a value it does not offer takes its default.
        /// </summary>
        private Task ResetCrosValuesForNonSupportedFeatures(CyveZo.Fuse3.DomainSupport.Feature feature)
        {
            // A null feature, or a value that is not a FeatureValue, leaves the feature unchanged.
            if (feature?.FeatureValue is CyveZo.Fuse3.DomainSupport.FeatureValue value && !feature.HasAvailableFeatureValueId(value.FeatureValueId))
            {
                feature.FeatureValue = feature.DefaultFeatureValue;
            }
            // The method does its work synchronously and returns an already completed task.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Leaving CROS, the directional features of both programs go back to their defaults.
        /// </summary>
        private async Task ResetDirectionalFeaturesAndValuesForCros(Domain.Program txProgram, Domain.Program rxProgram)
        {
            // The Tx program is reset before the Rx program. Both programs and their Features
            // lists must be non-null, as the loop does not check them.
            foreach (var program in new[] { txProgram, rxProgram })
            {
                // ToList takes a snapshot of the matching features before the awaited writes, so
                // those writes are not made while the live feature list is being enumerated.
                foreach (var feature in program.Features.Where(f => _DirectionalFeatures.Contains(f.FeatureID)).ToList())
                {
                    // Each write targets the program's own Side rather than RxSide or TxSide.
                    await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue);
                }
            }
        }

        /// <summary>
        /// The transmitter is not fitted binaurally: features that need a binaural fitting are
        /// hidden on its program.
        /// </summary>
        private Task ProcessProgramBinauralFeaturesForCros(Domain.Program txProgram)
        {
            if (txProgram?.Features != null)
            {
                foreach (var feature in txProgram.Features.Where(f => f.NeedsBinaural))
                {
                    // Only visibility changes. The feature values themselves are left as they are.
                    feature.IsVisible = false;
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Volume-control sync between the ears is turned off on each product that has it.
        /// </summary>
        private void SetVCSyncOffOnCros()
        {
            // The right product is handled before the left, and either may be null.
            foreach (var activeProduct in new[] { SessionProperties.RightActiveProduct, SessionProperties.LeftActiveProduct })
            {
                // The comparison with true is needed because the null-conditional call yields a
                // nullable bool. A null product counts as not having the feature.
                if (activeProduct?.HasFeature("E2E.IsMSVCEnabled") == true)
                {
                    FeaturesHandler.SetInstrumentFeature(activeProduct.EarSide, "E2E.IsMSVCEnabled", false);
                }
            }
        }
    }
}
