/*
 * Aligns a CROS fitting's transmitter (tx) hearing instrument with its receiver (rx) side: program
 * counts, chip capability flags, accessories, input-mode values and per-program feature
 * visibility. ProcessFeaturesForCros runs the whole pass in a fixed order, and
 * ProcessNewProgramFeaturesForCros repeats the per-program part for one program index. Most steps
 * work out which product is rx and which is tx from the RxSide and TxSide properties. They then
 * change the tx product's domain objects in place, or write through FeaturesHandler and
 * ProgramsHandler. Several steps stop early unless the session is binaural and RxSide is monaural.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingAPI.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.Logging;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        /// <summary>
        /// Makes the tx feature's value list and selection follow the rx feature, but only for rx
        /// values marked visible. A missing tx value is filled by adding the rx FeatureValue object
        /// itself, so both sides then share that instance. An existing tx value only gets its
        /// string id updated.
        /// </summary>
        private void SyncTxFeatureToRxFeature(Feature rxSideFeature, Feature txSideFeature)
        {
            if (rxSideFeature?.FeatureValues == null || txSideFeature?.FeatureValues == null) return;

            // sync FeatureValues
            foreach (FeatureValue rxfv in rxSideFeature.FeatureValues.Where(fv => fv.IsVisible))
            {
                if (txSideFeature.FeatureValues != null &&
                    txSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rxfv.FeatureValueId) == null)
                {
                    txSideFeature.FeatureValues.Add(rxfv);
                }
                else
                {
                    FeatureValue txfv = txSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rxfv.FeatureValueId);
                    if (txfv != null)
                    {
                        if (txfv.FeatureValueStringId != rxfv.FeatureValueStringId)
                        {
                            txfv.FeatureValueStringId = rxfv.FeatureValueStringId;
                        }
                    }
                }
            }

            // sync defaults
            txSideFeature.DefaultFeatureValue = rxSideFeature.DefaultFeatureValue;
            // The tx selection is looked up by the rx selection's id in the tx list. If rx has no
            // current FeatureValue, the result is null unless some tx value has a null id.
            txSideFeature.FeatureValue = txSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (rxSideFeature.FeatureValue as FeatureValue)?.FeatureValueId);
        }

        /// <summary>
        /// Hides every InputMode value whose id is not in _CROSAvailableInputModes, across all
        /// programs of the product.
        /// </summary>
        private void SetAvailableInputModesForCROS(IActiveProduct activeProduct)
        {
            if (activeProduct?.AllPrograms == null) return;

            var isTxSide = activeProduct.EarSide == TxSide;

            // On the tx product, input-mode values that the rx side lacks are first removed
            // outright, and only then is the rest filtered by visibility.
            if (isTxSide) RemoveFeatureValuesNotInRxSide();

            foreach (Program program in activeProduct.AllPrograms)
            {
                foreach (Feature feature in program.Features)
                {
                    if (feature != null && feature.FeatureValues != null && feature.RatatoskID == "InputMode")
                    {
                        // ToList takes a snapshot, so the filter runs on a fixed set while values
                        // are changed below.
                        foreach (FeatureValue fv in feature.FeatureValues?.Where(fv => !_CROSAvailableInputModes.Contains(fv.FeatureValueId)).ToList())
                        {
                            fv.IsVisible = false;
                            // If the hidden value is the current selection, the selection falls
                            // back to the value matching the default's id. When the default is not
                            // a FeatureValue, the hidden selection stays.
                            if (feature.FeatureValue != null && fv.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId)
                            {
                                if (feature.DefaultFeatureValue is FeatureValue)
                                {
                                    feature.FeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == (feature.DefaultFeatureValue as FeatureValue)?.FeatureValueId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each tx program, the rx program with the same ProgramIndex is found, and its
        /// InputMode feature is compared with the tx InputMode feature. The tx side is whichever of
        /// the left or right products has EarSide equal to TxSide; the other one is the comparison
        /// side.
        /// </summary>
        private void RemoveFeatureValuesNotInRxSide()
        {
            IActiveProduct rxSideProduct  = Session.GetActiveProduct(EarSide.Left);
            IActiveProduct txSideProduct = Session.GetActiveProduct(EarSide.Right);
            if (rxSideProduct  != null && txSideProduct != null)
            {
                IActiveProduct side = rxSideProduct.EarSide == TxSide ? rxSideProduct : txSideProduct;
                IActiveProduct otherSide = rxSideProduct.EarSide == TxSide ? txSideProduct : rxSideProduct;
                foreach (Program programTx in side.AllPrograms)
                {
                    IProgram programRx = otherSide.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programTx.ProgramIndex);
                    foreach (Feature featureTx in programTx.Features)
                    {
                        // The rx InputMode feature does not depend on featureTx, and it is null
                        // when there is no rx program with this index. In that case nothing is
                        // removed for this program.
                        Feature featureRx = programRx?.Features?.FirstOrDefault(f => f != null && f.FeatureValues != null && f.RatatoskID == "InputMode");
                        List<FeatureValue> fvRemove = new List<FeatureValue>();
                        if (featureRx != null && featureTx != null && featureTx.FeatureValues != null && featureTx.RatatoskID == "InputMode")
                        {
                            foreach (FeatureValue fv in featureTx.FeatureValues)
                            {
                                // A tx value is removed when the rx input mode has no value with
                                // the same id, unless the tx feature's default has that id and
                                // the rx program's environment is not 9, so the tx default stays.
                                if (featureRx.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == fv.FeatureValueId) == null && !LeaveTxInputModeValueForDAI(programRx, featureTx, fv.FeatureValueId))
                                {
                                    // Matches are collected first and removed after the scan, so
                                    // the collection is not changed while it is being enumerated.
                                    fvRemove.Add(fv);
                                }
                            }

                            foreach (FeatureValue remove in fvRemove)
                            {
                                featureTx.FeatureValues.Remove(remove);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only when the program's EnvironmentId is 9 and the feature is the InputMode
        /// feature. A null program or feature gives false.
        /// </summary>
        private bool LeaveTxInputModeForDAI(IProgram program, Feature feature)
        {
            if (((int?)program?.EnvironmentId) == 9)
            {
                return feature?.RatatoskID == "InputMode";
            }

            return false;
        }

        /// <summary>
        /// Decides whether a tx input-mode value the rx side lacks is still kept. It is kept only
        /// when it is the tx feature's default and LeaveTxInputModeForDAI is false. Example: if
        /// EnvironmentId is 2, the default id is "A" and the value is "A", the result is true and
        /// the value is kept. With EnvironmentId 9, the result is false and the value is removed.
        /// </summary>
        private bool LeaveTxInputModeValueForDAI(IProgram program, Feature feature, string featureValueId)
        {
            if (feature?.FeatureValues == null || LeaveTxInputModeForDAI(program, feature))
            {
                return false;
            }

            var fvid = (feature.DefaultFeatureValue as FeatureValue)?.FeatureValueId;
            return featureValueId == fvid;
        }

        /// <summary>
        /// Program lists are synchronized before any feature step runs. The feature steps then go
        /// in this order: chip flags and accessories, input modes, binaural features, then the
        /// other features.
        /// </summary>
        public async Task ProcessFeaturesForCros(bool preserveAccessories = false)
        {
            await SyncProgramsForCROS();

            SyncHIFeaturesForCROS(preserveAccessories);
            SetAvailableInputModesForCROS();

            await ProcessBinauralFeaturesForCros();
            await ProcessOtherFeaturesForCros();
        }

        /// <summary>
        /// Copies chip capability flags, multi-connect support and accessories from the rx product
        /// store to the tx product store. It also resets controls unless a device is being read.
        /// </summary>
        private void SyncHIFeaturesForCROS(bool preserveAccessories)
        {
            if (!RxSide.IsMonaural())
                return;

            // right and left features
            IActiveProduct rxProduct = RxSide == EarSide.Right ? SessionProperties.RightActiveProduct : SessionProperties.LeftActiveProduct;
            IActiveProduct txProduct = RxSide == EarSide.Right ? SessionProperties.LeftActiveProduct : SessionProperties.RightActiveProduct;

            // chip feature for RX and TX
            Product rxChip = rxProduct?.ProductStore as Product;
            Product txChip = txProduct?.ProductStore as Product;

            // Stops unless the session is binaural and the rx store is a Product.
            if (!(Session as Session)!.IsBinaural || rxChip == null || rxProduct?.ProductStore == null) return;

            txChip.IsRFTSupported = rxChip.IsRFTSupported;
            txChip.IsRFUSupported = rxChip.IsRFUSupported;
            txChip.IsMFISupported = rxChip.IsMFISupported;
            txChip.IsMFI2Supported = rxChip.IsMFI2Supported;

            SetMultiConnectToProduct(txChip, rxChip);

            // When a device is not being read, one of two resets runs. In a monaural-to-CROS-rx or
            // bilateral-to-CROS change, only the multi-button features are reset. Otherwise all
            // manual controls go back to their defaults.
            if (!SessionProperties.IsReadingDevice)
            {
                if (ResetButtonsOptionsOnly())
                {
                    ResetButtonsOptions();
                }
                else
                {
                    FeaturesHandler.ResetManualControlsToDefaults();
                }
            }

            SyncSupportsAccessoriesToTxProducts(rxChip, txChip, preserveAccessories);
        }

        private void SetMultiConnectToProduct(Fuse3.DomainSupport.Interfaces.IProduct destProduct, Fuse3.DomainSupport.Interfaces.IProduct srcProduct)
        {
            if (destProduct == null || srcProduct == null)
            {
                return;
            }

            // The multi-communication flag is copied only when the tx identifier has no model
            // extension and the rx product is rechargeable. In every case the resulting tx flag is
            // logged at Debug level.
            var txIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(destProduct.ProductID);
            if (txIdentifier != null && txIdentifier.ModelExtension == ModelExtension.Extension_None)
            {
                if (srcProduct.IsRechargeable)
                {
                    destProduct.IsMultipleCommunicationsSupported = srcProduct.IsMultipleCommunicationsSupported;
                }
            }

            CyveZoLogger.Instance.Log($"CROS:: In Cros SetMultiConnectToProduct: TX Product = {destProduct.ModelName}, IsMultipleCommunicationsSupported = {destProduct.IsMultipleCommunicationsSupported}", Category.Debug);
        }

        private bool ResetButtonsOptionsOnly()
        {
            return MonauralToCrosRx() || BinauralToCros();
        }

        /// <summary>
        /// True when both sides are monaural, the current fitting type is Bilateral, and the
        /// existing session information for both sides has a product. In addition, neither side's
        /// stored fitting type may be Bilateral.
        /// </summary>
        private bool BinauralToCros()
        {
            if (!RxSide.IsMonaural() || !TxSide.IsMonaural())
            {
                return false;
            }

            IExistingSessionInformation rxSessionInfo = RxSide == EarSide.Right ? HostHandler?.RightSessionInformation : HostHandler?.LeftSessionInformation;
            IExistingSessionInformation txSessionInfo = TxSide == EarSide.Right ? HostHandler?.RightSessionInformation : HostHandler?.LeftSessionInformation;
            return SessionProperties.FittingType == FittingTypes.Bilateral
                   && rxSessionInfo.Product != null
                   && txSessionInfo.Product != null
                   && rxSessionInfo.FittingType != FittingTypes.Bilateral
                   && txSessionInfo.FittingType != FittingTypes.Bilateral;
        }

        /// <summary>
        /// True in a monaural-to-binaural change where only the rx side has fitted-device
        /// information.
        /// </summary>
        private bool MonauralToCrosRx()
        {
            return SessionProperties.IsMonauralToBinaural
                   && RxSide.IsMonaural()
                   && HostHandler.GetFittedDeviceInformation(RxSide) is not null
                   && HostHandler.GetFittedDeviceInformation(TxSide) is null;
        }

        /// <summary>
        /// Mirror of MonauralToCrosRx for the tx side: the given side must be TxSide, and only the
        /// tx side may have fitted-device information.
        /// </summary>
        internal bool MonauralToCrosTx(EarSide side)
        {
            return SessionProperties.IsMonauralToBinaural
                   && side == TxSide
                   && HostHandler.GetFittedDeviceInformation(TxSide) is not null
                   && HostHandler.GetFittedDeviceInformation(RxSide) is null;
        }

        /// <summary>
        /// Both sides are reset. A product that is not a Fuse2 ActiveProduct is passed on as null.
        /// </summary>
        internal void ResetButtonsOptions()
        {
            var readableProductRight = Session.GetActiveProduct(EarSide.Right) as Fuse2.Domain.ActiveProduct;
            var readableProductLeft = Session.GetActiveProduct(EarSide.Left) as Fuse2.Domain.ActiveProduct;

            FeaturesHandler.ResetMultiButtonFeatures(readableProductLeft);
            FeaturesHandler.ResetMultiButtonFeatures(readableProductRight);
        }

        /// <summary>
        /// Skipped when both products support CROS tx. Unless preserveAccessories is set, the
        /// session accessory list is rebuilt from the rx side first.
        /// </summary>
        private void SyncSupportsAccessoriesToTxProducts(Product rxProduct, Product txProduct, bool preserveAccessories)
        {
            if (AreBothTxCapableProducts()) return;

            if (!preserveAccessories)
                SetAccessoriesFromRxSide();

            if (rxProduct.SupportedAccessories != null)
            {
                txProduct.IsMixInStreamingSupported = rxProduct.IsMixInStreamingSupported;
                // The tx product gets the result of Utils.Clone on a list of the rx accessories.
                // If that result is not a List<FuseAccessory>, the `as` cast stores null.
                txProduct.SupportedAccessories = Utils.Clone(rxProduct.SupportedAccessories.ToList()) as List<FuseAccessory>;
            }
        }

        /// <summary>
        /// True only when both side stores are Product instances and both report IsCrosTxSupported.
        /// </summary>
        private bool AreBothTxCapableProducts()
        {
            return SessionProperties.RightActiveProduct?.ProductStore is Product rightProduct
                   && SessionProperties.LeftActiveProduct?.ProductStore is Product leftProduct
                   && rightProduct.IsCrosTxSupported
                   && leftProduct.IsCrosTxSupported;
        }

        private void SetAccessoriesFromRxSide()
        {
            var originalProduct = Session.GetActiveProduct(RxSide) as Fuse2.Domain.ActiveProduct;
            // Spouse-microphone types are filtered out of the rx product's supported accessories
            // before they become the session's accessories.
            Session.Accessories = new FuseAccessoriesCollection(
                originalProduct?.ProductStore?.SupportedAccessories?.Where(acc => !IsSpouseMicrophoneAccessory(acc)));
        }

        private bool IsSpouseMicrophoneAccessory(FuseAccessory accessory)
        {
            // A null accessory never counts as a spouse microphone.
            return accessory != null && _SpouseMicrophoneTypes.Contains(accessory.Type);
        }

        /// <summary>
        /// Makes the tx product's program capacity follow the rx product, then synchronizes the
        /// available programs. Nothing happens when the two maximums are already equal.
        /// </summary>
        private async Task SyncProgramsForCROS()
        {
            if (!RxSide.IsMonaural())
                return;

            Fuse2.Domain.ActiveProduct rxProduct = RxSide == EarSide.Right ? SessionProperties.RightActiveProduct as Fuse2.Domain.ActiveProduct : SessionProperties.LeftActiveProduct as Fuse2.Domain.ActiveProduct;
            Fuse2.Domain.ActiveProduct txProduct = RxSide == EarSide.Right ? SessionProperties.LeftActiveProduct as Fuse2.Domain.ActiveProduct : SessionProperties.RightActiveProduct as Fuse2.Domain.ActiveProduct;

            if (txProduct?.AvailablePrograms == null || rxProduct?.AvailablePrograms == null || !(Session as Session)!.IsBinaural)
                return;

            if (rxProduct == null || txProduct == null || !(Session as Session)!.IsBinaural)
                return;

            if (rxProduct.MaximumPrograms == txProduct.MaximumPrograms)
                return;

            // Only a smaller tx maximum is raised. Example: with rx 6 and tx 4, tx becomes 6. With
            // rx 4 and tx 6, tx stays 6, but the program sync below still runs.
            if (txProduct.MaximumPrograms < rxProduct.MaximumPrograms)
            {
                txProduct.MaximumPrograms = rxProduct.MaximumPrograms;
                txProduct.ProductStore.MaxProgramCount = rxProduct.ProductStore.MaxProgramCount;
            }

            await ProgramsHandler.SynchronizeAvailablePrograms(rxProduct, txProduct);
        }

        /// <summary>
        /// Runs the CROS feature alignment for one newly added program. The rx and tx programs are
        /// matched by index, and either one may be null if no program has that index.
        /// </summary>
        public async Task ProcessNewProgramFeaturesForCros(int programIndex)
        {
            if (!RxSide.IsMonaural() || !(Session as Session)!.IsBinaural)
                return;

            Fuse2.Domain.ActiveProduct rxProduct = RxSide == EarSide.Right ? SessionProperties.RightActiveProduct as Fuse2.Domain.ActiveProduct : SessionProperties.LeftActiveProduct as Fuse2.Domain.ActiveProduct;
            Fuse2.Domain.ActiveProduct txProduct = RxSide == EarSide.Right ? SessionProperties.LeftActiveProduct as Fuse2.Domain.ActiveProduct : SessionProperties.RightActiveProduct as Fuse2.Domain.ActiveProduct;

            if (txProduct?.AvailablePrograms == null || rxProduct?.AvailablePrograms == null)
                return;

            Program rxProgram = rxProduct.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);
            Program txProgram = txProduct.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);

            SyncTxProgramFeaturesToRx(rxProduct, txProgram);
            ProcessFeatureForCROSProgram(rxProgram, txProgram, "WindNoiseReduction.Mode");

            // The MSVC feature is synced only after the binaural and other feature passes have run
            // for the tx program.
            await ProcessProgramFeaturesForCros(txProgram);

            ProcessFeatureForCROSProgram(rxProgram, txProgram, "E2E.IsMSVCEnabled");
        }

        private async Task ProcessProgramFeaturesForCros(IProgram txProgram)
        {
            await ProcessProgramBinauralFeaturesForCros(txProgram as Program);
            await ProcessProgramOtherFeaturesForCros(txProgram);
        }


        /// <summary>
        /// With visible false, which is the default, each feature in _TxHiddenFeatures is hidden on
        /// the program. The two classifier features also have their values zeroed on the tx side.
        /// With visible true, visibility is copied from the program's environment, skipping
        /// directional features, and then DFS and auto DFS are processed again.
        /// </summary>
        private async Task ProcessProgramOtherFeaturesForCros(IProgram program, bool visible = false)
        {
            IActiveProduct activeProduct = program?.GetActiveProduct();
            if (activeProduct == null || program?.Features == null) return;

            if (visible)
            {
                DomainEnvironment environment = activeProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                if (environment?.Features != null)
                {
                    foreach (Feature f in environment.Features.Where(f => f != null && !_DirectionalFeatures.Contains(f.FeatureID)))
                    {
                        // featureId is copied out before the lookup because the lambda's own
                        // parameter is also named f.
                        string featureId = f.FeatureID;
                        Feature txfeature = program.Features.FirstOrDefault(f => f.FeatureID == featureId);
                        if (txfeature != null)
                        {
                            txfeature.IsVisible = f.IsVisible;

                            // A visible feature restricted to NeedsUPReciever takes its visibility
                            // from GetNeedsUPReceiverFeatureVisibility instead of from the
                            // environment.
                            if (txfeature.IsVisible && txfeature.FeatureRestriction == FeatureRestrictionType.NeedsUPReciever)
                            {
                                txfeature.IsVisible = GetNeedsUPReceiverFeatureVisibility(activeProduct);
                            }
                        }
                    }
                    await FeaturesHandler.ProcessDFSFeature(program.Side, program.ProgramIndex, false);
                    await FeaturesHandler.ProcessAutoDFSFeature(program.Side, program.ProgramIndex, false);
                }
            }
            else
            {
                foreach (string featureId in _TxHiddenFeatures)
                {
                    Feature feature = program.Features.FirstOrDefault(f => f.FeatureID == featureId);
                    if (IsClassifierFeature(feature))
                    {
                        await SetProgramClassifierFeature(program, feature, visible);
                    }
                    if (feature != null)
                    {
                        feature.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The array has one slot per feature value, and its slots start at zero. They are filled
        /// with each value's DefaultValue only when visible is true and EnvironmentId is neither 3
        /// nor 8. Example: for three values with defaults 2, 4 and 6, a visible program gets
        /// [2,4,6], while a hidden one gets [0,0,0].
        /// </summary>
        private async Task SetProgramClassifierFeature(IProgram txProgram, Feature feature, bool visible)
        {
            if (txProgram == null || feature?.FeatureValues == null) return;

            var count = 0;
            int featureValueCount = feature.FeatureValues.Count;
            var newDefaultValues = new int[featureValueCount];
            if (visible && txProgram.EnvironmentId != 3 && txProgram.EnvironmentId != 8)
            {
                foreach (FeatureValue fv in feature.FeatureValues)
                {
                    newDefaultValues[count++] = fv.DefaultValue;
                }
            }

            await SetProgramClassifierFeatureOnTxSide(txProgram, feature.FeatureID, newDefaultValues);
        }

        /// <summary>
        /// Only the two listed gain-depth ids count as classifier features, and only when they have
        /// values.
        /// </summary>
        private bool IsClassifierFeature(Feature feature)
        {
            return feature?.FeatureValues != null
                   && (feature.FeatureID == "EVFT.Volume.GainDepths" || feature.FeatureID == "EVFT.PNR.GainDepths");
        }

        /// <summary>
        /// The feature is looked up by side and id only, while the write goes to the given program
        /// index. Nothing is written when the lookup fails or newValue is null.
        /// </summary>
        private async Task SetProgramClassifierFeatureOnTxSide(IProgram txProgram, string featureId, int[] newValue)
        {
            if (txProgram == null) return;
            {
                EarSide txSide = txProgram.Side;
                if (FeaturesHandler.GetProgramFeatureById(txSide, featureId) is Feature feature)
                {
                    if (newValue != null)
                    {
                        await FeaturesHandler.SetFeatureOnProgram(txSide, txProgram.ProgramIndex, featureId, newValue);
                    }
                }
            }
        }
    }
}
