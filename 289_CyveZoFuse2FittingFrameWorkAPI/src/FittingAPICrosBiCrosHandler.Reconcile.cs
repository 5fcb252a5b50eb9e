using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

using System;
using System.Linq;
using System.Threading.Tasks;
using FeatureValue = CyveZo.Fuse3.DomainSupport.FeatureValue;
using Product = CyveZo.Fuse3.DomainSupport.Product;
using Program = CyveZo.Fuse2.Domain.Program;
using IProgram = CyveZo.Fuse2.Domain.Interfaces.IProgram;
using IActiveProduct = CyveZo.Fuse2.Domain.Interfaces.IActiveProduct;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Class that handles the cros bi cros functionality
    /// </summary>
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        #region Private Methods

        /// <summary>
        /// Sets the satisfy value to off for the Tx side product
        /// </summary>
        private void SetSatisfyOffForTxSide()
        {
            // The satisfy feature is turned off on Tx either when Cros mode is active or when both
            // sides are set, even before the mode is applied.
            if (this.CrosBiCrosEnabled() || (TxSide.IsMonaural() && RxSide.IsMonaural()))
            {
                FeaturesHandler.SetInstrumentFeature(side: TxSide, featureId: "Satisfy.Enabled", featureValueID: false);
                EventHandler.RaiseSatisfyEnabledChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide>(TxSide));
            }
        }

        /// <summary>
        /// Set initial gains to the side provided
        /// </summary>
        /// <param name="side"></param>
        /// <returns></returns>
        private async Task SetInitialGains(EarSide side)
        {
            ActiveProduct activeProduct = this.Session.GetActiveProduct(side: side) as ActiveProduct;

            await SetInitialGainsForProduct(activeProduct);
        }

        /// <summary>
        /// Determines the TxSide by examining the capabilities of the devices
        /// </summary>
        /// <returns>The EarSide that has Tx enabled</returns>
        public EarSide DetermineTxSide()
        {
            EarSide returnSide = EarSide.None;
            var currentRightActiveDevice = this.Session.GetActiveProduct(side: EarSide.Right);
            var currentLeftActiveDevice = this.Session.GetActiveProduct(side: EarSide.Left);

            if (currentRightActiveDevice!=null && currentLeftActiveDevice!=null)
            {
                returnSide = DetermineTxSide(currentRightActiveDevice.ProductStore, currentLeftActiveDevice.ProductStore);
            }

            return returnSide;
        }

        /// <summary>
        /// Determines the TxSide by examining the capabilities of the products
        /// </summary>
        /// <returns>The EarSide that has Tx enabled</returns>
        public EarSide DetermineTxSide(IProduct rightProduct, IProduct leftProduct)
        {
            EarSide returnSide = EarSide.None;

            if (rightProduct!=null && leftProduct != null)
            {
                bool leftCrosEnabled = leftProduct.IsCrosTxSupported;
                bool rightCrosEnabled = rightProduct.IsCrosTxSupported;

                // Tx is decided only when exactly one product supports Cros Tx. If both or neither
                // do, the result is None and the caller must choose a side.
                returnSide = (leftCrosEnabled && !rightCrosEnabled) ? EarSide.Left : ((rightCrosEnabled && !leftCrosEnabled) ? EarSide.Right : EarSide.None);
            }

            return returnSide;
        }

        #region Get/Set methods
        /// <summary>
        /// Retrieves the microphone mic's cros balance value
        /// </summary>
        /// <returns>The Mic Cros Balance value to apply</returns>
        public int GetMicCrosBalance()
        {
            // Program index 1 is read as the representative value; SetMicCrosBalance writes the
            // same value to every program. A missing or non-numeric value yields 0.
            var micCrosBalanceObject = FeaturesHandler.GetFeatureOnProgram(side: TxSide, programIndex: 1, featureId: "MicCrosBalance")?.ToString();
            int returnValue = 0;
            // TryParse writes 0 on failure, so the preset 0 remains the result.
            int.TryParse(micCrosBalanceObject, out returnValue);

            return returnValue;
        }

        /// <summary>
        /// Retrieves the crosMute value from the feature
        /// </summary>
        /// <returns>The Cros mute value to apply</returns>
        public bool GetCrosMuteFeatureValue()
        {
            object crosMuteObject = FeaturesHandler.GetProgramFeatureValue(side: RxSide, programIndex: 1, featureId: "Cros.RemoteControlMute.Cros");

            // A missing mute feature triggers a reset from the original product, and the default
            // is returned rather than re-reading the feature.
            if (crosMuteObject == null)
            {
                SetCrosMuteFromOriginalProduct();
                crosMuteObject = _CrosMuteDefaultValue;
            }

            // This cast throws if the feature holds a non-bool value.
            return (bool)crosMuteObject;
        }

        /// <summary>
        /// Sets the crosMute value to the feature on all programs
        /// </summary>
        /// <param name="isMuted">The value to apply</param>
        /// <returns></returns>
        public async Task SetCrosMuteFeatureValueOnAllPrograms(bool isMuted)
        {
            await FeaturesHandler.SetCrosMicMuteFeatureOnAllPrograms(side: RxSide, featureID: "Cros.RemoteControlMute.Cros", featureValueID: isMuted);
            await DevicePrograms.Synchronize().ConfigureAwait(false);
        }
        /// <summary>
        /// Sets the cros mic value to the feature on all programs
        /// </summary>
        /// <param name="value">The value to apply</param>
        /// <returns></returns>
        public async Task SetMicCrosBalance(int value)
        {
            // Without a monaural Tx side there is no transmitter, so the balance is neither
            // written nor synchronized.
            if (TxSide.IsMonaural())
            {
                await FeaturesHandler.SetFeatureOnAllPrograms(side: TxSide, featureID: "MicCrosBalance", featureValueID: value);
                await DevicePrograms.Synchronize().ConfigureAwait(false);
            }
        }
       
        /// <summary>
        /// Returns the default value for the cros mute property
        /// </summary>
        /// <returns></returns>
        internal bool GetCrosMuteDefaultFeatureValue()
        {
            return _CrosMuteDefaultValue;
        }

        /// <summary>
        /// Sets the cros mode to the devices
        /// </summary>
        public void SetCrosValueToDevices()
        {
            // Any other fitting type forces Cros mode off on both devices. For CrosBiCros, nothing
            // is sent until a monaural Tx side exists.
            if (SessionProperties.FittingType != FittingTypes.CROS)
            {
                this.DisableCrosBiCrosMode();
                this.SyncCrosModeToDevices();
            }
            else if (TxSide.IsMonaural())
            {
                SyncCrosModeValueOnProducts();
                this.SyncCrosModeToDevices();
                // Volume-control sync is turned off only after the Cros modes have been sent.
                this.SetVCSyncOffOnCros();
            }
        }
        #endregion
        #endregion

        #region Reconcile

        /// <summary>
        /// Reconciles the devices for the provided EarSides and Fitting Type
        /// </summary>
        /// <param name="targetRightDevice">The target right IProduct which will be used instead of the session stored product</param>
        /// <param name="targetLeftDevice">The target left IProduct which will be used instead of the session stored product</param>
        /// <param name="targetFittingType">The target fitting types which will be used instead of the session stored fitting type</param>
        /// <returns></returns>
        public async Task Reconcile(IProduct targetRightDevice, IProduct targetLeftDevice, FittingTypes targetFittingType, EarSide targetTxSide)
        {
            if (targetRightDevice == null || targetLeftDevice == null)
            {
                return;
            }

            // Evaluated before any Tx/Rx change because it compares the targets against the
            // products still stored in the session; after SetTxSide or a swap that comparison
            // would no longer describe the previous setup.
            bool fromForcedCrosToBothTxCapableProducts = FromForcedCrosToBothTxCapableProducts(targetLeftDevice, targetRightDevice);

            CyveZoLogger.Instance.Log($"CROS:: In Cros Reconcile: targetRightDevice = {targetRightDevice}, targetLeftDevice = {targetLeftDevice}, targetFittingType = {targetFittingType}, targetTxSide = {targetTxSide}, Session FittingType = {SessionProperties.FittingType}, Session IsMonauralToBinaural = {SessionProperties.IsMonauralToBinaural}", Category.Error);

            EarSide txSide = DetermineTxSide(targetRightDevice, targetLeftDevice);

            // EarSide.None compares equal to 0 here, so this branch runs only when exactly one
            // target product supports Cros Tx and that side must transmit.
            if (txSide != 0)
            {
                if (SessionProperties.FittingType == FittingTypes.CROS && !SessionProperties.IsInAutoFit)
                {
                    //The fitting is forced cros. We need to know which is Cros capable and set it to be the transmitter
                    await SwapOrSetTxSide(txSide);
                }
                else
                {
                    // In case the TxSide is changed, there are features on one side that must hidden in the other - i.e Left to Right Side
                    await this.SetTxSide(txSide, true);
                    if (targetFittingType == FittingTypes.CROS)
                    {
                        SessionProperties.FittingType = FittingTypes.CROS;
                        await this.SetFittingTypeToCrosBiCros();
                    }
                }
            }
            else
            {
                // When a forced Cros setup moves to two targets that can both transmit, there is no
                // hardware-decided Tx side, so the current Tx product is restored first. That clears
                // any Cros-only state before the user-selected side is applied.
                if (fromForcedCrosToBothTxCapableProducts)
                {
                    await RestoreToOriginalProduct(TxSide);
                }

                if (targetFittingType == FittingTypes.CROS)
                {
                    if (targetFittingType != SessionProperties.FittingType)
                    {
                        // In case the TxSide is changed, there are features on one side that must hidden in the other - i.e Left to Right Side
                        await this.SetTxSide(targetTxSide, true);
                        SessionProperties.FittingType = FittingTypes.CROS;
                        await this.SetFittingTypeToCrosBiCros();
                    }
                    else
                    {
                        //We are have Cros active and we now need to keep it to have the same Tx that the user had selected
                        //if its not in rx>tx now and it should meaning its not the target Tx, we swap the devices.
                        //If the situation comes from a product change, we need to make any needed Cros mode change
                        await SwapOrSetTxSide(targetTxSide);
                        // The Tx side did not change here, but a product change can bring feature
                        // values the Rx side does not offer, so those are pruned.
                        this.RemoveFeatureValuesNotInRxSide();
                    }
                }
                else
                {
                    //We are no longer in cros mode, lets set Tx to none
                    EarSide origTxSide = this.TxSide;
                    // Order matters: the original Tx side is captured first because
                    // SetTxSide(None) clears it, and SetCompressionMode needs the old Tx side to
                    // copy Rx compression onto it.
                    await this.SetTxSide(EarSide.None, true);
                    await SessionProperties.SetSessionFittingType(targetFittingType);

                    if (_IsLinearGainEnabled)
                    {
                        await this.SetCompressionMode(origTxSide);
                    }

                    // Returning here also skips SetCrosValueToDevices, so leaving Cros never
                    // pushes Cros mode values to the devices.
                    return; // exit without setting cros values, since they should be handled by the VendorSpecific setups
                }
            }

            // Reached on every Cros path; it re-checks the session fitting type and disables Cros
            // mode on the devices when the result is not CrosBiCros.
            this.SetCrosValueToDevices();
        }

        /// <summary>
        /// If Compression is different between Pairs for Balamb/Xerozs when Setting up Cros Fittings,
        /// Compression Modes must be synced to provide the most optimum performance for the Tx (will use the most linear settings between a product)
        /// </summary>
        /// <param name="txSide"></param>
        /// <returns></returns>
        private async Task SetCompressionMode(EarSide txSide)
        {
            // Runs only when linear gain is enabled and a single Tx side is known, and it copies
            // each Rx program's compression mode to the matching Tx program index.
            if (!_IsLinearGainEnabled || !txSide.IsMonaural())
            {
                return;
            }

            var txActiveProduct = this.Session.GetActiveProduct(txSide);
            var rxActiveProduct = this.Session.GetActiveProduct(txSide.ReturnOppositeSide());

            if (txActiveProduct == null || rxActiveProduct == null)
            {
                return;
            }

            foreach (var program in rxActiveProduct.AllPrograms)
            {
                if (program != null && program.HasFeature("JALLERIX.CompressionMode"))
                {
                    var tranmitProgram = txActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == program.ProgramIndex);
                    // Skipped when the Tx product cannot hold more than one compression mode in
                    // its current configuration, so only products that can diverge get synced.
                    if (tranmitProgram != null && tranmitProgram.HasFeature("JALLERIX.CompressionMode") && txActiveProduct.SupportsMultipleCompressionModesInCurrentConfiguration)
                    {
                        await GainHandler.SetProgramCompressionMode(txSide, program.ProgramIndex, program.CurrentCompressionMode);
                    }
                }
            }
        }

        private bool FromForcedCrosToBothTxCapableProducts(IProduct targetLeftDevice, IProduct targetRightDevice)
        {
            // True only when both target products can transmit, both session products exist, and
            // the current session pair is not both Tx capable, meaning the previous setup had
            // forced the Cros Tx side.
            return AreBothTxCapableProducts(targetLeftDevice, targetRightDevice) && SessionProperties.RightActiveProduct != null &&
                    SessionProperties.LeftActiveProduct != null && !AreBothTxCapableProducts();
        }

        private bool AreBothTxCapableProducts(IProduct targetLeftDevice, IProduct targetRightDevice)
        {
            // A target that is not a Product counts as not Tx capable.
            return ((targetLeftDevice as Product)?.IsCrosTxSupported ?? false) &&
                    ((targetRightDevice as Product)?.IsCrosTxSupported ?? false);
        }

        /// <summary>
        /// When the fitting is forced from cros the target side will need to become the 
        /// Tx side and switch side contents with the current Tx side
        /// </summary>
        /// <param name="targetTxSide"></param>
        /// <returns></returns>
        private async Task SwapOrSetTxSide(EarSide targetTxSide)
        {
            // Both sides in a non-None Cros mode also count as a forced Tx setup, not just
            // IsCrosWithForcedTxSide.
            bool isCrosWithForcedTxSide = (this.CrosBiCrosEnabled(EarSide.Right) && this.CrosBiCrosEnabled(EarSide.Left)) || this.IsCrosWithForcedTxSide();
            EarSide newRxSide = targetTxSide.ReturnOppositeSide();

            //We are in cros and we need to change sides, we need to swap RX and Tx
            if (isCrosWithForcedTxSide && _TxSide != targetTxSide && newRxSide != _RxSide)
            {
                await SwapTxRxSides();
            }
            else if (isCrosWithForcedTxSide && _TxSide == targetTxSide && newRxSide == _RxSide && SessionProperties.GetActiveProduct(RxSide)?.CrosBiCrosMode == CrosBiCrosModes.Receiver)
            {
                if (SessionProperties.IsInAutoFit)
                {
                    ReconcileCrosValues();
                }
            }
            else
            {
                // Cros mode information might get corrupted somehow,
                // if that happens, the mode of the devices won't change, so we should ensure these values are correct in this case
                await SetTxSide(targetTxSide, alwaysPublish: true);
            }
        }

        /// <summary>
        /// Reconciles the CrosMode values on the rx and tx sides
        /// </summary>
        private void ReconcileCrosValues()
        {
            // Does nothing unless both Tx and Rx sides are set.
            if (!TxSide.IsMonaural() || !RxSide.IsMonaural())
            {
                return;
            }

            var txSession = (this.Session.GetActiveProduct(this.TxSide) as ActiveProduct);
            var rxSession = (this.Session.GetActiveProduct(this.RxSide) as ActiveProduct);

            if (txSession == null || rxSession == null)
            {
                return;
            }

            // Only a None mode is replaced. Tx becomes Cros and Rx becomes BiCros; existing modes
            // are kept, and the session and instrument feature are updated together.
            if (txSession.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                txSession.CrosBiCrosMode = CrosBiCrosModes.Transmitter;
                FeaturesHandler.SetInstrumentFeature(side: TxSide, featureId: "CrosBiCrosMode", featureValueID: CrosBiCrosModes.Transmitter);
            }

            if (rxSession.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                rxSession.CrosBiCrosMode = CrosBiCrosModes.Receiver;
                FeaturesHandler.SetInstrumentFeature(side: this.TxSide.ReturnOppositeSide(), featureId: "CrosBiCrosMode", featureValueID: CrosBiCrosModes.Receiver);
            }
        }

        /// <summary>
        /// Queries if the provided device has Cros Bicros support
        /// </summary>
        /// <param name="side">The session which contains the devices to query</param>
        /// <returns>True: Cros Bicros is supported\ False: cros bicros is not supported</returns>
        public bool HasCrosBiCros(EarSide side)
        {
            bool? returnValue = this.Session.GetActiveProduct(side: side)?.ProductStore?.IsCrosBiCrosSupported;
            return returnValue ?? false;
        }

        private bool CrosBiCrosEnabled(EarSide side)
        {
            // Requires both product support and a non-None mode; a missing active product counts
            // as None.
            return HasCrosBiCros(side: side) && (SessionProperties.GetActiveProduct(side)?.CrosBiCrosMode ?? CrosBiCrosModes.Off) != CrosBiCrosModes.Off;
        }

        /// <summary>
        /// Determines if the enhanced Bass value is compatible with Cros Fitting
        /// </summary>
        /// <param name="featureValueId">The Enhanced bass feature value id</param>
        /// <returns>True: In case its Cros Fitting and the option is not compatible \
        /// False: When nether of above conditions are met</returns>
        internal bool IsCrosFittingRestrictedValue(string featureValueId)
        {
            // Restricted means an advanced bass value other than a Spatial Hearing Lite value, and
            // only while the fitting type is CrosBiCros.
            return (SessionProperties.FittingType == FittingTypes.CROS) && (IsCrosRestrictedValue(featureValueId));
        }

        private bool IsCrosRestrictedValue(string featureValueId)
        {
            return (this.EarToEarHandler.IsAdvancedBassValue(featureValueID: featureValueId))
                    && (!this.EarToEarHandler.IsSpatialHearingLiteMieValue(featureValueID: featureValueId));
        }

        /// <summary>
        /// Sets the bi cros fitting type
        /// </summary>
        /// <returns></returns>
        internal async Task SetFittingTypeToCrosBiCros()
        {
            //Validates if the devices support cros fitting before changing its value
            EarSide txSide = TxSide;

            // All added programs are enabled on both sides before the Tx side is forced, so a
            // later swap or feature sync sees matching program sets.
            await this.SyncProgramsForCrosFitting();

            // The Tx side is captured before the program sync and only forced when none is set
            // yet. An existing monaural choice is kept.
            if (!txSide.IsMonaural())
            {
                await this.SetForcedTxSide();
            }

            await SessionProperties.SetSessionFittingType(fittingType: FittingTypes.CROS);
        }

        /// <summary>
        /// Sets the tx side to whichever side is cros capable
        /// </summary>
        /// <returns></returns>
        public async Task SetForcedTxSide()
        {
            EarSide currentTxSide = _TxSide;
            var leftDevice = this.Session.GetActiveProduct(EarSide.Left);
            var rightDevice = this.Session.GetActiveProduct(EarSide.Right);
            EarSide forcedTxSide = EarSide.None;
            if (leftDevice?.ProductStore != null && rightDevice?.ProductStore != null)
            {
                // Left is checked first, so if both sides support Cros Tx, Left is forced.
                forcedTxSide = leftDevice.ProductStore.IsCrosTxSupported ? EarSide.Left : (rightDevice.ProductStore.IsCrosTxSupported ? EarSide.Right : EarSide.None);
            }

            // When neither side supports Cros Tx, forcedTxSide stays None and the current Tx and
            // Rx sides are left unchanged.
            if (forcedTxSide.IsMonaural())
            {
                //Transmitter needs to be forced to which ever side is cros enabled
                if (SessionProperties.FittingType == FittingTypes.CROS
                    && currentTxSide.IsMonaural()
                    && forcedTxSide != currentTxSide)
                {
                    /// After this scenario:
                    ///
                    /// Hardware is set up for Unilateral
                    /// User selects CROS Binaural
                    /// User selects Receiver only
                    /// 
                    /// 1) we need to swap the Tx/Rx sides to Rx & Tx
                    /// 2) But this occurs after SetCrosModeToDevices, hence need to update Tx/Rx sides
                    /// 3) For this we want to run it through the common swap process
                    await SwapTxRxSides();
                }
                else
                {
                    //Assign it directly
                    _TxSide = forcedTxSide;
                    // Direct assignment only updates the side fields and does not move side
                    // contents, so it is used when there is no established monaural Tx to swap
                    // from.
                    _RxSide = forcedTxSide.ReturnOppositeSide();
                }
            }
        }
        /// <summary>
        /// Sets the visibility of features not availale in the Rx side
        /// </summary>
        /// <returns></returns>
        private async Task InitializeRxSideFeaturesVisibility(bool fromSwap = false)
        {
            // On the TX side, these features are not available
            var txActiveProduct = this.Session.GetActiveProduct(TxSide);
            var rxActiveProduct = this.Session.GetActiveProduct(TxSide.ReturnOppositeSide());

            if (rxActiveProduct?.AllPrograms == null || txActiveProduct?.AllPrograms == null)
            {
                return;
            }

            // After a swap, the new Tx side's Tx-hidden features are hidden on both the
            // environment and program level, and classifier features are turned off.
            if (fromSwap)
            {
                foreach (Program txProgram in txActiveProduct.AllPrograms)
                {
                    var domainEnvironment = txActiveProduct?.SupportedEnvironments
                                                            .FirstOrDefault(ev => ev.EnvironmentID == txProgram.EnvironmentId);

                    if (domainEnvironment != null)
                    {
                        var txFeatureList = domainEnvironment.Features
                            .Where(f => f != null && _TxHiddenFeatures.Contains(f.FeatureID)).ToList();

                        foreach (Feature feature in txFeatureList)
                        {
                            feature.IsVisible = false;
                            Feature txProgramFeature = txProgram.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID);

                            if (IsClassifierFeature(txProgramFeature))
                            {
                                await SetProgramClassifierFeature(txProgram, txProgramFeature, false);
                            }

                            if (txProgramFeature != null && txProgramFeature.IsVisible)
                            {
                                txProgramFeature.IsVisible = false;
                            }
                        }
                    }
                }

                //After the swap we need to reset the Tx Gains of the new Rx side and leave it market as initially set
                await SetInitialGainsForProduct(rxActiveProduct);
            }

            foreach (Program rxProgram in rxActiveProduct.AllPrograms)
            {
                var rxDomainEnvironment = rxActiveProduct?.SupportedEnvironments
                                                    .FirstOrDefault(ev => ev.EnvironmentID == rxProgram.EnvironmentId);

                // Rx programs whose environment is not in SupportedEnvironments are skipped, as in
                // the Tx loop.
                if (rxDomainEnvironment == null)
                {
                    continue;
                }

                var rxFeatureList = rxDomainEnvironment.Features
                    .Where(f => f != null && _TxHiddenFeatures.Contains(f.FeatureID)).ToList();

                foreach (Feature feature in rxFeatureList)
                {
                    feature.IsVisible = true;
                    feature.Enabled = true;

                    if (fromSwap)
                    {
                        Feature rxProgramFeature = rxProgram.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID);

                        if (rxProgramFeature != null)
                        {
                            // Features restricted by the instant-fit device configuration become
                            // visible only for receiver products that pass
                            // GetNeedsUPReceiverFeatureVisibility; the rest become visible.
                            rxProgramFeature.IsVisible = rxProgramFeature.FeatureRestriction == FeatureRestrictionType.DevConfigInstantFitting ? GetNeedsUPReceiverFeatureVisibility(rxActiveProduct) : true;
                        }

                        if (IsClassifierFeature(rxProgramFeature))
                        {
                            await SetProgramClassifierFeature(rxProgram, rxProgramFeature, true);
                        }
                    }
                }
            }
        }

        private bool GetNeedsUPReceiverFeatureVisibility(IActiveProduct rxActiveProduct)
        {
            // True for RIC configuration, BTE form factor, Pega75 battery, or the Dooku3 SP BTE
            // device; false when there is no product store.
            return rxActiveProduct?.ProductStore != null
            && (rxActiveProduct.ProductStore.CurrentDeviceConfig == DeviceConfiguration.RIE ||
            rxActiveProduct.ProductStore.AidType == FormFactor.BehindTheEar ||
            rxActiveProduct.ProductStore.BatterySize == BatterySize.Pega75 ||
            rxActiveProduct.ProductStore.IsDooku3SPBTEDevice());
        }

        /// <summary>
        /// Only allow the Input Mode values in the TX side to select the corresponding values available in the RX side.
        /// </summary>
        internal void SetAvailableInputModesForCROS()
        {
            var leftProduct = this.Session.GetActiveProduct(EarSide.Left);
            var rightProduct = this.Session.GetActiveProduct(EarSide.Right);
            // Input modes need both sides present, since the Tx side is limited to values the Rx
            // side offers.
            if (leftProduct != null && rightProduct != null)
            {
                SetAvailableInputModesForCROS(leftProduct);
                SetAvailableInputModesForCROS(rightProduct);
                AddMissingInputModes(leftProduct: leftProduct, rightProduct: rightProduct);
            }
        }

        private void AddMissingInputModes(IActiveProduct leftProduct, IActiveProduct rightProduct)
        {
            var txProduct = leftProduct?.EarSide == this.TxSide ? leftProduct : (rightProduct?.EarSide == this.TxSide) ? rightProduct : null;
            // When neither product is on TxSide this falls to leftProduct while txProduct is null,
            // so the null check below exits; with TxSide None nothing is synced.
            var rxProduct = leftProduct?.EarSide == this.TxSide ? rightProduct : leftProduct;
            if (txProduct == null || rxProduct == null)
            {
                return;
            }
            // Pairs programs by ProgramIndex, so a Tx program with no Rx counterpart yields a null
            // Rx feature. Despite the local names, rxFeature is read from the Tx program and
            // txFeature from the Rx program before both are passed on.
            foreach (var programTx in txProduct.AllPrograms)
            {
                var programRx = rxProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programTx.ProgramIndex);
                var rxFeature = (programTx as Program)?.Features?.FirstOrDefault(f => f != null && f.FeatureValues != null && f.RatatoskID == "InputMode");
                var txFeature = (programRx as Program)?.Features?.FirstOrDefault(f => f != null && f.FeatureValues != null && f.RatatoskID == "InputMode");
                this.SyncTxFeatureToRxFeature(txFeature, rxFeature);
            }
        }
        #endregion
    }
}
