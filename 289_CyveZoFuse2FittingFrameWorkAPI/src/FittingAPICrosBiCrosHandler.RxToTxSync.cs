/*
 * Copies receiver-side (Rx) fitting data onto the transmitter side (Tx) for CROS fittings.
 * EnableCROS first checks the fitting type and enables CROS on the Tx side. When Tx is monaural,
 * it then syncs programs, input modes, Rx feature visibility, ear-to-ear and features, in that
 * order, and raises an ear-to-ear change event. SyncProgramsForCrosFitting pairs Rx and Tx
 * programs by ProgramIndex and creates any Tx program that is missing. SyncFeatureFromRxToTx
 * reconciles one feature by id between an Rx and a Tx program.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        /// <summary>
        /// Finds the feature by FeatureID in both programs. If both have it, Tx is updated from Rx
        /// and the result is written through EarToEarHandler. If only Rx has it, a clone is added
        /// to Tx. If only Tx has it, it is removed.
        /// </summary>
        private async Task SyncFeatureFromRxToTx(string featureId, CyveZo.Fuse2.Domain.Program rxProgram, CyveZo.Fuse2.Domain.Program txProgram)
        {
            var rxFeature = rxProgram?.Features?.FirstOrDefault(feature => feature.FeatureID == featureId);
            var txFeature = txProgram?.Features?.FirstOrDefault(feature => feature.FeatureID == featureId);

            if (rxFeature != null && txFeature != null)
            {
                txFeature.FeatureStringId = rxFeature.FeatureStringId;
                txFeature.FeatureToolTipId = rxFeature.FeatureToolTipId;
                // The Rx selected value is later matched by FeatureValueId against the Tx list, so
                // Tx ends up pointing at its own instance, not at Rx's.
                var rxFeatureValue = rxFeature.FeatureValue as FeatureValue;
                txFeature.IsVisible = rxFeature.IsVisible;

                // Adds each Rx value whose id is missing on Tx; if the Tx list is null, nothing is
                // added. Example: Rx ids {1,2,3} and Tx ids {2,4} give {2,4,3}, and the removal
                // step then leaves {2,3}.
                if (rxFeature.FeatureValues != null)
                foreach (var rxValue in rxFeature.FeatureValues)
                {
                    if (txFeature.FeatureValues != null && txFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rxValue.FeatureValueId) == null)
                    {
                        txFeature.FeatureValues.Add(rxValue);
                    }
                }

                // Removals are collected first, because removing from the list while enumerating
                // it would throw.
                var valuesToRemove = new List<FeatureValue>();
                if (txFeature.FeatureValues != null)
                foreach (var txValue in txFeature.FeatureValues)
                {
                    if (rxFeature.FeatureValues != null && rxFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == txValue.FeatureValueId) == null)
                    {
                        valuesToRemove.Add(txValue);
                    }
                }

                foreach (var valueToRemove in valuesToRemove)
                {
                    txFeature.FeatureValues.Remove(valueToRemove);
                }

                txFeature.UICategory = rxFeature.UICategory;
                // The default is resolved by id within the Tx list; it becomes null if Rx has no
                // default or no Tx value matches.
                txFeature.DefaultFeatureValue = txFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == (rxFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId);
                txFeature.InitialFitDefaultFeatureValue = rxFeature.InitialFitDefaultFeatureValue;
                // Finds the Tx value with the same id as the Rx selected value; it is null when Rx
                // has no selected value.
                var txFeatureValue = txFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == rxFeatureValue?.FeatureValueId);

                txFeature.IsVisible = rxFeature.IsVisible;
                txFeature.FeatureValue = txFeatureValue;

                // Writes the selected value for this Tx program index, then applies the Rx
                // visibility to the Tx program.
                await EarToEarHandler.SetFeatureOnProgram(TxSide, txProgram.ProgramIndex, featureId, txFeatureValue, true);
                await EarToEarHandler.SetFeatureVisibility(txProgram, featureId, rxFeature.IsVisible);
            }
            else if (rxFeature != null)
            {
                // The Tx program lacks this feature, so it receives a copy of the Rx feature.
                txFeature = rxFeature.Clone() as Feature;
                txProgram.Features.Add(txFeature);
            }
            else if (txFeature != null)
            {
                // A feature that exists only on Tx is dropped so the feature sets match.
                txProgram.Features.Remove(txFeature);
            }
        }

        public async Task EnableCROS()
        {
            // Non-CROS fittings return with no changes.
            if (SessionProperties.FittingType != FittingTypes.CROS)
            {
                return;
            }

            await EnableCrosBiCros(TxSide);

            // Programs are synced before features are processed, so the feature work acts on Tx
            // programs already paired with Rx.
            if (TxSide.IsMonaural())
            {
                await this.SyncProgramsForCrosFitting();
                this.SetAvailableInputModesForCROS();
                await InitializeRxSideFeaturesVisibility(false);

                // Ear-to-ear is enabled only if the session does not already have it on.
                if (SessionProperties.IsEarToEarEnabled == false)
                {
                    await EarToEarHandler.EnableE2EForCros();
                }

                // A main-feature fitting means the Tx connection status includes the Instrument
                // flag.
                bool isMainFeatureFitting = SessionProperties.GetInstrumentConnectionStatus(TxSide).HasFlag(InstrumentConnectionStatus.Instrument);
                await ProcessFeaturesForCros(isMainFeatureFitting);
                this.SetCrosValueToDevices();
                EventHandler.RaiseEarToEarChanged(this, null);
            }
        }

        public async Task SyncProgramsForCrosFitting()
        {
            var txActiveProduct = Session.GetActiveProduct(TxSide) as ActiveProduct;
            var rxActiveProduct = Session.GetActiveProduct(RxSide) as ActiveProduct;

            // Syncing runs only when both sides are monaural, not both Tx-capable, and both active
            // products have a ProductStore.
            if (TxSide.IsMonaural() && RxSide.IsMonaural() && !AreBothTxCapableProducts() && txActiveProduct?.ProductStore != null && rxActiveProduct?.ProductStore != null)
            {
                foreach (CyveZo.Fuse2.Domain.Program? rxProgram in rxActiveProduct.AllPrograms)
                {
                    var matchingProgram = txActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rxProgram.ProgramIndex);
                    // An existing Tx program takes the Rx environment when the two differ.
                    if (matchingProgram != null && matchingProgram.EnvironmentId != rxProgram.EnvironmentId)
                    {
                        matchingProgram.EnvironmentId = rxProgram.EnvironmentId;
                    }
                    else if (matchingProgram == null)
                    {
                        // The environment comes from Rx's supported list and may be null if the id
                        // is not found there.
                        var environment = rxActiveProduct?.SupportedEnvironments?.FirstOrDefault(env => env.EnvironmentID == rxProgram.EnvironmentId);
                        await ProgramsHandler.CreateAndSetUpProgram(txActiveProduct, rxProgram.ProgramIndex, environment as DomainEnvironment, false);

                        // Looks the program up again by index to pick up the one just created, if
                        // any.
                        matchingProgram = txActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rxProgram.ProgramIndex);
                        if (matchingProgram != null && !string.IsNullOrEmpty(rxProgram.DisplayName))
                        {
                            matchingProgram.DisplayName = rxProgram.DisplayName;
                        }
                    }

                    // This lookup covers both existing and newly created programs.
                    var program = txActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rxProgram.ProgramIndex);
                    if (program != null)
                    {
                        // A program without a fitting rule is initialized with the Tx product's
                        // fitting rule.
                        if (program.FittingRule == null)
                        {
                            program.InitializeMembers(Session, txActiveProduct, txActiveProduct.FittingRule);
                        }

                        // Only update display name in CROS if MONAURAL or E2E CROS
                        if (!string.IsNullOrEmpty(rxProgram.DisplayName) && !MonauralToCrosTx(txActiveProduct.EarSide))
                        {
                            program.DisplayName = rxProgram.DisplayName;
                        }
                    }
                }
            }
        }
    }
}
