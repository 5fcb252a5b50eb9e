/*
 * Keeps the feature lists, gains and capability flags of a two-sided setup consistent, where one
 * ear side is the transmitter (TxSide) and the other the receiver (RxSide). Programs on the two
 * active products are paired by ProgramIndex, and ProcessFeatureForCROSProgram decides per feature
 * ID whether the Tx copy is added, replaced or removed. Product-level steps copy Rx capability
 * flags and the wireless sync feature onto the Tx product and switch sync features off through
 * FeaturesHandler. All the work reads the shared TxSide, RxSide and SessionProperties state.
 * SwapTxRxSides and ProcessCrosOnInstrumentRead show the call order: set or restore the sides
 * first, then reprocess features.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using Feature = CyveZo.Fuse3.DomainSupport.Feature;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        #region private methods

        /// <summary>
        /// With visible false this only runs when TxSide is monaural. A TxSide of None therefore
        /// reaches the two-sided branch only when visible is true, and then every program on the
        /// right product and then on the left is processed.
        /// </summary>
        private async Task ProcessOtherFeaturesForCros(bool visible = false)
        {
            if (!TxSide.IsMonaural() && !visible)
            {
                return;
            }
            if (TxSide == EarSide.None && SessionProperties.IsBinaural)
            {
                foreach (Program program in SessionProperties.RightActiveProduct.AllPrograms)
                {
                    await ProcessProgramOtherFeaturesForCros(program, visible: visible);
                }
                foreach (Program program in SessionProperties.LeftActiveProduct.AllPrograms)
                {
                    await ProcessProgramOtherFeaturesForCros(program, visible: visible);
                }
                return;
            }

            // For a monaural TxSide, the product on that side is used. Otherwise, in a
            // non-binaural session, the right product is used if present, else the left one.
            IActiveProduct ap = null;
            if (TxSide.IsMonaural())
            {
                ap = (TxSide == EarSide.Right) ? SessionProperties.RightActiveProduct : SessionProperties.LeftActiveProduct as IActiveProduct;
            }
            else if (!SessionProperties.IsBinaural)
            {
                ap = SessionProperties.RightActiveProduct != null ? SessionProperties.RightActiveProduct :
                    SessionProperties.LeftActiveProduct != null ? SessionProperties.LeftActiveProduct : null;
            }
            // A missing product or a null AvailablePrograms ends the call without touching any
            // program.
            if (ap?.AvailablePrograms == null)
            {
                return;
            }
            foreach (Program program in ap.AllPrograms)
            {
                await ProcessProgramOtherFeaturesForCros(program, visible: visible);
            }
        }


        /// <summary>
        /// Only acts when a Tx-side product exists and CROS/BiCROS is enabled. It then applies a
        /// max limit of 0 and a min limit of 0 to every gain of every program. The work is
        /// synchronous and the method returns an already completed task.
        /// </summary>
        public Task SetGainsForTxSide()
        {
            var ap = Session.GetActiveProduct(this.TxSide);
            if (ap != null && CrosBiCrosEnabled())
            {
                ap.AllPrograms.ForEach(p =>
                {
                    foreach (var gain in p.Gains)
                    {
                        gain.ApplyMaxLimit(0);
                        gain.ApplyMinLimit(0);
                    }
                });
            }
            return Task.CompletedTask;
        }

        private async Task SetTsgOffForTxSide()
        {
            //Send TSG off only in CROS/BiCROS mode
            if (CrosBiCrosEnabled() || (TxSide.IsMonaural() && RxSide.IsMonaural()))
            {
                // When FeaturesHandler is null the coalescing yields a completed task, so the
                // await does nothing instead of throwing.
                await (FeaturesHandler?.SetFeatureOnAllPrograms(_TxSide, "TSG.Enabled", false, false) ?? Task.CompletedTask);
            }
        }

        /// <summary>
        /// Recalculates gains and MPO program by program, awaiting each call before starting the
        /// next. Each call uses the product's own FittingRule.
        /// </summary>
        private async Task SetInitialGainsForProduct(IActiveProduct ap)
        {
            if (ap?.AllPrograms == null)
            {
                return;
            }
            foreach (Program program in ap.AllPrograms)
            {
                await ProgramsHandler.PerformRecalculateGainsAndMPOOnProgram(program, ap.FittingRule);
            }
        }

        #endregion

        #region Features and values visibility & apply
        /// <summary>
        /// Order of steps: product-level wireless sync, then WNR per program, then the awaited
        /// program feature pass, and last the sync features are switched off.
        /// </summary>
        private async Task ProcessBinauralFeaturesForCros()
        {
            if (!RxSide.IsMonaural() || !(this.Session as Session).IsBinaural)
            {
                return; // Applied only for CROS_BiCROS
            }
            var rxProduct = RxSide == EarSide.Right ? SessionProperties.RightActiveProduct as ActiveProduct : SessionProperties.LeftActiveProduct as ActiveProduct;
            // The Tx product is always the side opposite RxSide, so with RxSide Right the left
            // product becomes the transmitter.
            var txProduct = RxSide == EarSide.Right ? SessionProperties.LeftActiveProduct as ActiveProduct : SessionProperties.RightActiveProduct as ActiveProduct;
            if (txProduct?.AvailablePrograms == null || rxProduct?.AvailablePrograms == null)
            {
                return; // Both the sides has to be connected
            }

            ProcessHIFeaturesForCROS(rxProduct, txProduct);
            ProcessWNRForCROS(rxProduct, txProduct);
            await ProcessProgramFeaturesForCROS(rxProduct, txProduct);
            SetE2ESyncFeaturesForCros(rxProduct, txProduct);
        }

        /// <summary>
        /// Each Rx program is paired with the Tx program that has the same ProgramIndex. If no Tx
        /// program matches, txProgram is null, and the feature rules then apply only in mirrored
        /// mode.
        /// </summary>
        private void ProcessWNRForCROS(IActiveProduct rxProduct, IActiveProduct txProduct)
        {
            foreach (var p in rxProduct.AllPrograms)
            {
                Program rxProgram = (Program)p;
                if (rxProgram == null)
                {
                    continue;
                }
                var txProgram = txProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rxProgram.ProgramIndex) as Program;

                ProcessFeatureForCROSProgram(rxProgram, txProgram, "WindNoiseReduction.Mode");
            }
        }

        /// <summary>
        /// Both programs present, not mirrored: a feature only on Rx is cloned to Tx, and a feature
        /// on both sides with different value lists has its Tx copy replaced by an Rx clone. A
        /// feature only on Tx, or any feature in mirrored mode, is removed from both programs.
        /// Nothing changes when neither side has it.
        /// </summary>
        private void ProcessFeatureForCROSProgram(IProgram rxProgram, IProgram txProgram, string featureId)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                return;
            }
            // Mirrored means both products can transmit, and in that case the feature is stripped
            // rather than copied.
            var isMirrored = AreBothTxCapableProducts();

            if (txProgram != null && rxProgram != null)
            {
                var rxSideFeature = rxProgram.Features?.FirstOrDefault(f => f.FeatureID == featureId);
                var txSideFeature = txProgram.Features?.FirstOrDefault(f => f.FeatureID == featureId);

                bool txHasFeature = txProgram.HasFeature(featureId);
                bool rxHasFeature = rxProgram.HasFeature(featureId);

                // HasFeature decides the case, but adding still needs the feature object itself to
                // be found on Rx and absent on Tx.
                if (!txHasFeature && rxHasFeature && !isMirrored)
                {
                    if (rxSideFeature != null && txSideFeature == null)
                    {
                        txProgram.Features.Add(rxSideFeature.Clone() as Feature);
                    }
                }
                else if ((txHasFeature && !rxHasFeature) | isMirrored)
                {
                    if (txSideFeature != null)
                    {
                        txProgram.Features.Remove(txSideFeature);
                    }

                    if (rxSideFeature != null)
                    {
                        rxProgram.Features.Remove(rxSideFeature);
                    }
                }
                else if (txHasFeature && rxHasFeature && !isMirrored)
                {
                    if (rxSideFeature?.FeatureValues != null)
                    {
                        // SequenceEqual is order-sensitive. For example, Rx values [a,b] against
                        // Tx values [b,a] count as different, so the Tx feature is replaced.
                        if (txSideFeature?.FeatureValues != null && !rxSideFeature.FeatureValues.SequenceEqual(txSideFeature.FeatureValues))
                        {
                            txProgram.Features.Remove(txSideFeature);
                            txProgram.Features.Add(rxSideFeature.Clone() as Feature);
                        }
                    }
                }
            }
            else if ((txProgram?.Features == null ^ rxProgram?.Features == null) & isMirrored)
            {
                var programWithOneFesat = txProgram?.Features != null ? txProgram : rxProgram;

                var f2Remove = programWithOneFesat.Features.FirstOrDefault(f => f.FeatureID == featureId);
                if (f2Remove != null)
                {
                    programWithOneFesat.Features.Remove(f2Remove);
                }
            }
        }

        /// <summary>
        /// Acts only when the Rx product has OS.WirelessProgramSync and the Tx product lacks it. Tx
        /// then takes the Rx IsE2ESupported flag and a clone of the feature, the feature is set
        /// true on both ears, and ear-to-ear is enabled. If Tx already has the feature, nothing
        /// changes.
        /// </summary>
        private void ProcessHIFeaturesForCROS(ActiveProduct rxProduct, ActiveProduct txProduct)
        {
            var rxSideWirelessFeature = rxProduct?.Features?.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");
            var txSideWirelessFeature = txProduct?.Features?.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");

            if (rxSideWirelessFeature != null && txSideWirelessFeature == null)
            {
                txProduct.ProductStore.IsE2ESupported = rxProduct.ProductStore.IsE2ESupported;
                txSideWirelessFeature = rxSideWirelessFeature.Clone() as Feature;
                txProduct.Features.Add(txSideWirelessFeature);
                FeaturesHandler.SetInstrumentFeature(EarSide.Right, "OS.WirelessProgramSync", true);
                FeaturesHandler.SetInstrumentFeature(EarSide.Left, "OS.WirelessProgramSync", true);
                Session.IsEarToEarEnabled = true;
            }
        }

        /// <summary>
        /// For each Rx program the matching Tx program is found by index and its binaural features
        /// are awaited first. E2E.IsMSVCEnabled is then reconciled for the pair, and a null Tx
        /// program is passed through to both calls.
        /// </summary>
        private async Task ProcessProgramFeaturesForCROS(ActiveProduct rxProduct, ActiveProduct txProduct)
        {
            foreach (var p in rxProduct.AllPrograms)
            {
                Program rxProgram = (Program)p;
                if (rxProgram == null)
                {
                    continue;
                }
                Program txProgram = txProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == rxProgram.ProgramIndex) as Program;

                await ProcessProgramBinauralFeaturesForCros(txProgram);

                ProcessFeatureForCROSProgram(rxProgram, txProgram, "E2E.IsMSVCEnabled");
            }

        }

        /// <summary>
        /// Removes from the Tx program every feature its index-matched Rx program lacks, except
        /// those LeaveTxInputModeForDAI keeps.
        /// </summary>
        private void SyncTxProgramFeaturesToRx(ActiveProduct rxProduct, Program txProgram)
        {
            if (rxProduct == null || txProgram == null)
            {
                return;
            }
            var rxProgram = rxProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == txProgram.ProgramIndex) as Program;
            if (rxProgram != null)
            {
                // FindAll builds a separate list first, so the removals below do not change
                // txProgram.Features while it is being enumerated.
                var txFeatures2Remove = txProgram.Features.FindAll(f => !rxProgram.HasFeature(f.FeatureID) &&
                !LeaveTxInputModeForDAI(rxProgram, f));
                if (txFeatures2Remove.Count > 0)
                {
                    txFeatures2Remove.ForEach(f => txProgram.Features.Remove(f));
                }
            }
        }

        /// <summary>
        /// Runs only when both products have feature lists. VC sync is switched off first, and then
        /// Satisfy.SyncEnabled is set false on each side that has it.
        /// </summary>
        private void SetE2ESyncFeaturesForCros(ActiveProduct rxProduct, ActiveProduct txProduct)
        {
            if (rxProduct?.Features == null || txProduct?.Features == null)
            {
                return;
            }
            // VC Sync
            SetVCSyncOffOnCros();
            // SatisFi Sync Off
            if (rxProduct.HasFeature("Satisfy.SyncEnabled"))
            {
                FeaturesHandler.SetInstrumentFeature(rxProduct.EarSide, "Satisfy.SyncEnabled", false);
            }
            if (txProduct.HasFeature("Satisfy.SyncEnabled"))
            {
                FeaturesHandler.SetInstrumentFeature(txProduct.EarSide, "Satisfy.SyncEnabled", false);
            }
        }

        /// <summary>
        /// For each of the two E2E sync features, false is written to every program that has it, Tx
        /// before Rx. The writes are awaited one at a time.
        /// </summary>
        private async Task SetOffE2ESyncFeaturesOnProgram(Program rxProgram, Program txProgram)
        {
            if (rxProgram?.Features == null || txProgram?.Features == null)
            {
                return;
            }
            if (txProgram.HasFeature("E2E.EVFT.Synchronized"))
            {
                await FeaturesHandler.SetFeatureOnProgram(txProgram.Side, txProgram.ProgramIndex, "E2E.EVFT.Synchronized", false);
            }
            if (rxProgram.HasFeature("E2E.EVFT.Synchronized"))
            {
                await FeaturesHandler.SetFeatureOnProgram(rxProgram.Side, rxProgram.ProgramIndex, "E2E.EVFT.Synchronized", false);
            }
            if (txProgram.HasFeature("E2E.TSG.EnvironmentalSynchronized"))
            {
                await FeaturesHandler.SetFeatureOnProgram(txProgram.Side, txProgram.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", false);
            }
            if (rxProgram.HasFeature("E2E.TSG.EnvironmentalSynchronized"))
            {
                await FeaturesHandler.SetFeatureOnProgram(rxProgram.Side, rxProgram.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", false);
            }
        }

        /// <summary>
        /// Among the Rx values that need binaural, only advanced-bass values are handled. Each one
        /// is hidden, together with the Tx value of the same ID, when that Tx value exists; other
        /// binaural values are left as they are.
        /// </summary>
        private void SetBinauralValuesVisibility(Feature rxSideFeature, Feature txSideFeature)
        {
            foreach (var rxFeatureValue in rxSideFeature.FeatureValues.Where(fv => fv != null && fv.NeedsBinaural))
            {
                if (rxFeatureValue == null)
                {
                    continue;
                }
                if (EarToEarHandler.IsAdvancedBassValue(rxFeatureValue.FeatureValueId))
                {
                    //do not support AdvancedBass binaurally
                    var sideFeatureValue = txSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rxFeatureValue.FeatureValueId);
                    if (sideFeatureValue != null && EarToEarHandler.IsAdvancedBassValue(sideFeatureValue.FeatureValueId))
                    {
                        rxFeatureValue.IsVisible = false;
                        sideFeatureValue.IsVisible = false;
                    }
                }
            }
        }

        #endregion

        #region Remove Binaural on Cros
        private bool IsSpatialHearingLiteValue(string featureValueID)
        {
            // Exact, case-sensitive match against a single ID.
            return featureValueID == "SpatialHearingLite";
        }
        #endregion
    }

    #region API Handler

    partial class FittingAPICrosBiCrosHandler
    {
        /// <summary>
        /// A non-binaural session always gives the not-binaural error. Otherwise the result is Ok
        /// if either side's product store is a Product with IsCrosTxSupported; a missing product or
        /// a store of another type counts as unsupported.
        /// </summary>
        internal CrosBiCrosStatus CanChangeToCrosBiCros()
        {
            var status = CrosBiCrosStatus.CrosBiCrosTxNotSupported;
            if (!SessionProperties.IsBinaural)
                status = CrosBiCrosStatus.CrosBiCrosSessionNotBinauralError;
            else
            {
                bool rightCrosTxSupport = (SessionProperties.RightActiveProduct?.ProductStore as Product)?.IsCrosTxSupported ?? false;
                bool leftCrosTxSupport = (SessionProperties.LeftActiveProduct?.ProductStore as Product)?.IsCrosTxSupported ?? false;

                status = (rightCrosTxSupport || leftCrosTxSupport) ? CrosBiCrosStatus.CrosBiCrosOk : CrosBiCrosStatus.CrosBiCrosTxNotSupported;
            }
            return status;
        }

        /// <summary>
        /// True only in a binaural session with a product on that side. That product must also be
        /// in Transmitter mode, or the Tx side must be forced and the product must support CROS Tx.
        /// </summary>
        public bool IsTxSide(EarSide side)
        {
            IActiveProduct ap =  SessionProperties.GetActiveProduct(side);
            return SessionProperties.IsBinaural && 
                ap != null && 
                 (ap.CrosBiCrosMode == CrosBiCrosModes.Transmitter || (IsCrosWithForcedTxSide() && ap.ProductStore.IsCrosTxSupported));
        }

        public bool IsTxDevice(EarSide side)
        {
            var isTxDevice = false;
            // A concrete Tx side decides directly. Only when DetermineTxSide returns None does the
            // answer come from the product's own mode.
            EarSide txSide = DetermineTxSide();
            if (txSide == EarSide.None)
            {
                isTxDevice = IsTxSide(side);
            }
            else
            {
                isTxDevice = (txSide == side); //if device disconnected is TxSide
            }
            return isTxDevice;
        }

        public bool IsCrosTxSupported(EarSide side)
        {
            // Returns false when no product is active on that side.
            return SessionProperties.GetActiveProduct(side)?.ProductStore.IsCrosTxSupported ?? false; 
        }

        public bool HasRestrictedByCrosFeatures()
        {
            // True if any one of the three restricting flags is set.
            return _IsSatisfyEnabled || _IsLinearGainEnabled || _IsFreqLowEnabled;
        }
        #endregion

        #region TX/RX Data persistence
        internal void ProcessFeaturesForCrosTransfer(ActiveProduct apSrc, ActiveProduct apDest)
        {
            ProcessOtherFeaturesForCrosTransfer(apSrc, apDest);
        }

        /// <summary>
        /// Needs source programs and a binaural session. Multi-connect support is updated on the
        /// destination first, and then every feature listed in _TxHiddenFeatures is hidden in the
        /// source programs.
        /// </summary>
        private void ProcessOtherFeaturesForCrosTransfer(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc?.AvailablePrograms == null || !(this.Session as Session).IsBinaural)
            {
                return;
            }

            UpdateMultiConnectSupported(apDest);
            foreach (Program program in  apSrc.AllPrograms)
            {
                if (program.Features == null)
                    continue;
                foreach (var featureId in _TxHiddenFeatures)
                {
                    // Only the first feature with each ID is hidden in a program. Programs with a
                    // null Features list are skipped above.
                    Feature feature = program.Features.FirstOrDefault(f => f.FeatureID == featureId);
                    if (feature != null)
                    {
                        feature.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// apDest fills whichever role matches its ear side, and the other role is looked up from
        /// the session. For example, with apDest on Left and TxSide Left, apDest is Tx and the
        /// RxSide product is Rx.
        /// </summary>
        private void UpdateMultiConnectSupported(ActiveProduct apDest)
        {
            if (apDest?.ProductStore == null)
            {
                return;
            }
            IActiveProduct rxProduct = apDest.EarSide == RxSide ? apDest : SessionProperties.GetActiveProduct(RxSide);
            IActiveProduct txProduct = apDest.EarSide == TxSide ? apDest : SessionProperties.GetActiveProduct(TxSide);
            SetMultiConnectToProduct(txProduct?.ProductStore, rxProduct?.ProductStore);
        }

        /// <summary>
        /// RestoreToOriginalProduct runs first, on the current TxSide. RxSide is read as the
        /// argument before SetTxSide runs, so the former receiver becomes the new transmitter
        /// before visibility and features are rebuilt and the value is sent to the devices.
        /// </summary>
        public async Task SwapTxRxSides()
        {
            await RestoreToOriginalProduct(TxSide);
            await SetTxSide(RxSide);
            await InitializeRxSideFeaturesVisibility(true);
            await ProcessFeaturesForCros(false);
            SetCrosValueToDevices();
        }

        internal async Task ProcessCrosOnInstrumentRead()
        {
            // A stored Tx side enables CROS/BiCROS first. Features are processed afterwards in
            // every case, also when the stored side is None.
            var crosmode = SessionProperties.GetCrosTxSide();
            if (crosmode != EarSide.None)
            {
                await EnableCrosBiCros(crosmode);
            }
            await ProcessFeaturesForCros(false);
        }

        /// <summary>
        /// Both products need a product store; if either is missing, nothing is copied. The five
        /// capability flags flow one way only, from Rx to Tx, before multi-connect is set and the
        /// mute step runs.
        /// </summary>
        internal Task ProcessCrosProductFeatures()
        {
            var apTx = Session.GetActiveProduct(this.TxSide) as ActiveProduct;
            if (apTx?.ProductStore == null)
            {
                return Task.CompletedTask;
            }
            var apRx = Session.GetActiveProduct(this.RxSide) as ActiveProduct;
            if (apRx?.ProductStore == null)
            {
                return Task.CompletedTask;
            }
            var dTx = apTx.ProductStore as Product;
            var dRx = apRx.ProductStore as Product;
            dTx.IsRFTSupported = dRx.IsRFTSupported;
            dTx.IsRFUSupported = dRx.IsRFUSupported;
            dTx.IsMFISupported = dRx.IsMFISupported;
            dTx.IsMFI2Supported = dRx.IsMFI2Supported;
            dTx.IsE2ESupported = dRx.IsE2ESupported;

            SetMultiConnectToProduct(dTx, dRx);
            return ProcessRxCrosMuteProductFeatures();
        }

        /// <summary>
        /// Only the program with ProgramIndex 1 on the Rx side is checked. If the mute feature is
        /// missing there, including when that program or product is missing, it is loaded from the
        /// original product and the default value is written to all programs; otherwise a completed
        /// task is returned.
        /// </summary>
        internal Task ProcessRxCrosMuteProductFeatures()
        {
            var apRx = Session.GetActiveProduct(RxSide) as ActiveProduct;
            var dRx = apRx?.ProductStore as Product;
            var prgR = apRx?.AllPrograms
             .FirstOrDefault(p => p.ProgramIndex == 1) as Program;
            var crosMuteFeature = prgR?.Features.FirstOrDefault(f => f.FeatureID == "Cros.RemoteControlMute.Cros");
            if (crosMuteFeature == null)
            {
                SetCrosMuteFromOriginalProduct();
                return SetCrosMuteFeatureValueOnAllPrograms(GetCrosMuteDefaultFeatureValue());
            }
            return Task.CompletedTask;
        }

        private void SetCrosMuteFromOriginalProduct()
        {
            var apRx = Session.GetActiveProduct(RxSide) as ActiveProduct;
            if (apRx?.ProductStore == null)
            {
                return;
            }
            CyveZoLogger.Instance.Log($"CROS:: Before Set CrosMute from orig product for {apRx.ProductStore?.ModelName} ", Category.Debug);
            // Takes the mute feature from the environment entry at index 1 of the configuration
            // loaded for the Rx product.
            var crosMuteFeature = _ConfigMan.LoadEnvironments(apRx?.ProductStore as Product)?[1]
            ?.Features.FirstOrDefault(f => f.FeatureID == "Cros.RemoteControlMute.Cros");

            if (crosMuteFeature != null)
            {
                // DAI programs and programs with telecoil on are skipped. Each remaining program
                // gets its own clone, so no two programs share one feature object.
                foreach (Program p in apRx?.AllPrograms.Where(p => !p.IsDAIProgram && !FeaturesHandler.IsTelecoilOnProgram(p)))
                {
                    Feature clone2 = Utils.Clone(crosMuteFeature) as Feature;
                    p.Features.Add(clone2);
                }
            }
            CyveZoLogger.Instance.Log($"CROS:: After Set CrosMute from orig product for {apRx?.ProductStore?.ModelName} to value {crosMuteFeature?.FeatureValue}", Category.Debug);
        }
    }
    #endregion
}
