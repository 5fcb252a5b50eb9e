/*
 * Moves fitting settings from existing session products into temporary products, and from there
 * onto the connected instruments. The private helpers work out what kind of transfer this is: CROS
 * to non-CROS, which algo package direction a device name id implies, and which side needs the
 * bike-environment alternative. They also align basic programs and the auto phone program between
 * the two sides. CreateTempActiveProductSideTransfer builds temp products for the side opposite
 * the source, copies session settings into them and then sets soft switching names.
 * SynchronizeTempToInstrument runs a fixed sequence of instrument, target, program and binaural
 * steps, and always clears temp products and resumes the TSG helper at the end. These methods read
 * instance fields such as _TempRightActiveProduct, _IsLegacyTransfer and _NeedToTurnE2EOff but do
 * not assign them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using FittingType = CyveZo.XPlatform.Common.FittingTypes;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Handles all transfer device settings functionality for the fitting Framework
    /// </summary>
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces.IFittingAPITransferSettingsHandler
    {
        #region Private members

        /// <summary>
        /// Environment id searched for in each product's SupportedEnvironments to decide whether
        /// that side offers the bike mode.
        /// </summary>
        private const int BikeEnvironmentId = 15;
        /// <summary>
        /// Highest program index treated as a basic program: SynchronizePrograms walks indexes 1 to
        /// 4, and AddProgram uses this value to separate basic programs from higher ones.
        /// </summary>
        private const int MaxBasicProgramIndex = 4;
        /// <summary>
        /// Program index of the auto phone program, which SynchAutoPhoneProgram aligns separately
        /// from the basic programs.
        /// </summary>
        private const int AutoPhoneProgramIndex = 5;

        /// <summary>
        /// Currently Cros transfer to non cros is NOT supported.
        /// </summary>
        /// <param name="productLeft"></param>
        /// <param name="productRight"></param>
        /// <returns></returns>
        private bool IsCrosToNonCrosTransfer(Product productLeft, Product productRight)
        {
            // With neither product given there is nothing to compare, so the answer is false.
            if (productLeft == null && productRight == null)
            {
                return false;
            }

            var leftProduct = productLeft;
            var rightProduct = productRight;
            // A missing side is filled from that side's temp session product store; the as cast
            // leaves it null if the store is not a Product.
            if (leftProduct == null)
            {
                if (_TempLeftSessionActiveProduct?.ProductStore != null)
                {
                    leftProduct = _TempLeftSessionActiveProduct?.ProductStore as Product;
                }
            }

            if (rightProduct == null)
            {
                if (_TempRightSessionActiveProduct?.ProductStore != null)
                {
                    rightProduct = _TempRightSessionActiveProduct?.ProductStore as Product;
                }
            }

            // Both sides are required, so a side that is still missing (for example, no temp
            // session product on the other ear) gives false.
            if (leftProduct == null || rightProduct == null)
            {
                return false;
            }

            // True only when the two products do not form a supported CROS pair.
            return !CrosHandler.AreCrosSupportedDevices(leftProduct, rightProduct);
        }

        /// <summary>
        /// Beast mode alternative is the finch side bike mode.
        /// This will determine if the AP need sync bike mode alternative
        /// </summary>
        /// <returns></returns>
        private EarSide ChangeBeastModeToAlternativeSide()
        {
            // With both temp products present, the side that supports the bike environment while
            // the other does not is returned: right-only support gives Right, left-only support
            // gives Left. Equal support on both sides falls through to None.
            if (_TempRightActiveProduct != null && _TempLeftActiveProduct != null)
            {
                var hasTempLeftFinchSide =
                    _TempRightActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null;
                if (hasTempLeftFinchSide)
                {
                    var hasTempRightFinchSide =
                        _TempLeftActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null;
                    if (!hasTempRightFinchSide)
                    {
                        return EarSide.Right;
                    }
                }

                // Reached when the right-only check did not return, including when the right side
                // lacks bike support.
                var hasTempRightFinchSideId =
                    _TempLeftActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null;
                if (hasTempRightFinchSideId)
                {
                    var hasTempLeftFinchSide1 =
                        _TempRightActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null;
                    if (!hasTempLeftFinchSide1)
                    {
                        return EarSide.Left;
                    }
                }
            }
            else if (Session.IsBinaural)
            {
                // Only one temp side exists in a binaural session, so it is compared with the
                // session's current product on the other ear.
                if (_TempRightActiveProduct != null)
                {
                    // If the session left supports the bike environment, the result is None when
                    // temp right also supports it, otherwise Left.
                    var sessionLeftActiveProduct = Session.GetActiveProduct(EarSide.Left);
                    if (sessionLeftActiveProduct?.SupportedEnvironments?
                        .FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null)
                    {
                        if (_TempRightActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null)
                        {
                            return EarSide.None;
                        }

                        return EarSide.Left;
                    }
                }

                // Reached when temp right is absent or the session left lacks bike support.
                if (_TempLeftActiveProduct != null)
                {
                    var sessionRightActiveProduct = Session.GetActiveProduct(EarSide.Right);
                    if (sessionRightActiveProduct?.SupportedEnvironments?
                        .FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) != null)
                    {
                        // Right is returned only when the session right supports the bike
                        // environment and temp left does not; when both support it, the result
                        // falls through to None.
                        if (_TempLeftActiveProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == BikeEnvironmentId) == null)
                        {
                            return EarSide.Right;
                        }
                    }
                }
            }

            // Monaural sessions with a single temp product, and every case where both sides match,
            // end here.
            return EarSide.None;
        }

        /// <summary>
        /// Based on the devices name id we sould be able to figure out which of the 3 possibilities are we dealing with
        /// </summary>
        /// <param name="rightId">Right device name id</param>
        /// <param name="leftId">Left device name id</param>
        /// <returns>returns which type of transfer are we going to do: dooku to palpatine, palpatine to dooku or none-mixed platform 
        /// (for example dooku 2L to dooku 3L)</returns>
        private TransferSettingsType GetTransferType(string rightId, string leftId)
        {
            // Default used when neither id is given.
            TransferSettingsType transferType = TransferSettingsType.NotMixedPlatform;

            // if right device id is known, check it
            if (!string.IsNullOrEmpty(rightId))
            {
                // The right id wins; the left id is only consulted when the right one is null or
                // empty.
                return GetTransferTypeForSide(EarSide.Right, rightId);
            }

            // if left device id is known, check it
            if (!string.IsNullOrEmpty(leftId))
            {
                return GetTransferTypeForSide(EarSide.Left, leftId);
            }

            return transferType;
        }

        private TransferSettingsType GetTransferTypeForSide(EarSide side, string deviceNameId)
        {
            TransferSettingsType transferType = TransferSettingsType.NotMixedPlatform;

            // Both, None or an empty id give NotMixedPlatform without looking at the session.
            if (!side.IsMonaural() || string.IsNullOrEmpty(deviceNameId))
            {
                return transferType;
            }

            // The current session product for that side, not the temp product, describes the
            // source.
            IActiveProduct sideProduct = side == EarSide.Right ? Session.RightActiveProduct : Session.LeftActiveProduct;

            // The session side counts as Palpatine only for a non-legacy transfer whose stored
            // product has an algo package; a missing product or store falls back to None and so
            // counts as not Palpatine.
            var isPalpatine = !_IsLegacyTransfer && (sideProduct?.ProductStore?.AlgoPackage ?? AlgoPackage.None) != AlgoPackage.None;
            // The id is split on dots. With more than three tokens the second token is taken as
            // the algo package name, otherwise the first: "a.b.c.d" gives "b", "a.b.c" gives "a".
            string[] tokens = deviceNameId.Split('.');
            string algoPackage = tokens.Length > 3 ? tokens[1] : tokens[0];
            // The target counts as Palpatine unless that token equals _Palpatine6AlgoPackageName.
            var isPalpatineTarget = algoPackage != _Palpatine6AlgoPackageName;

            // A Palpatine session with a non-Palpatine target maps to DookuToPalpatineType, and
            // the reverse maps to PalpatineToDookuType. When both kinds match, the result stays
            // NotMixedPlatform.
            if (isPalpatine && !isPalpatineTarget)
            {
                transferType = TransferSettingsType.DookuToPalpatineType;
            }
            else if (!isPalpatine & isPalpatineTarget)
            {
                transferType = TransferSettingsType.PalpatineToDookuType;
            }

            return transferType;
        }

        private bool ShouldSyncAccessoryPrograms(ActiveProduct right, ActiveProduct left)
        {
            // True only when both products are wireless; a null or non-wireless right product
            // gives false without checking the left.
            if (right?.IsWireless == true)
            {
                return left?.IsWireless ?? false;
            }

            return false;
        }

        private async Task SynchronizePrograms(ActiveProduct right, ActiveProduct left)
        {
            // Both products are required, because programs are copied from one side into the
            // other.
            if ((right != null) && (left != null))
            {
                int maxprog = MaxBasicProgramIndex;

                // Indexes 1 through MaxBasicProgramIndex inclusive.
                for (int i = 1; i <= maxprog; ++i)
                {
                    Program rightProgram = right.AllPrograms.FirstOrDefault(p => p.ProgramIndex == i) as Program;
                    Program leftProgram = left.AllPrograms.FirstOrDefault(p => p.ProgramIndex == i) as Program;

                    // A program present on only one side is copied to the side that lacks it;
                    // programs present on both sides or on neither are left alone. Example: right
                    // has 1 to 3 and left has 1 to 4, so index 4 is added to right from left.
                    if ((rightProgram == null) && (leftProgram != null))
                    {
                        await AddProgram(right, left, leftProgram, i);
                    }
                    else if ((rightProgram != null) && (leftProgram == null))
                    {
                        await AddProgram(left, right, rightProgram, i);
                    }
                }
            }
        }

        private async Task AddProgram(IActiveProduct apDest, IActiveProduct apSrc, Program srcProgram, int programIndex)
        {
            bool added = false;
            // A basic index is accepted only if it fits within the destination's MaxProgramCount.
            // With MaxProgramCount 3, index 4 is skipped.
            if ((programIndex <= ((ISimpleProduct)apDest.ProductStore).MaxProgramCount) && (programIndex <= MaxBasicProgramIndex))
            {
                added = true;
            }
            else if (programIndex > MaxBasicProgramIndex)
            {
                // Any index above MaxBasicProgramIndex, such as the auto phone index 5, is
                // accepted whatever the destination's program count.
                added = true; // allow user programs to be synchronized even if we have more programs
            }

            if (added)
            {
                // The environment is looked up on the destination using the source program's
                // environment id; if none is found, nothing is added.
                DomainEnvironment environment = GetEnvironment(apDest, (int)srcProgram.EnvironmentId);
                if (environment != null)
                {
                    // An empty program slot is first created on the destination temp product, then
                    // the source program's settings are transferred into it. If creation returns
                    // null, the transfer is skipped.
                    Program tempProgram = await CreateAndSetUpProgramOnTemp(apDest as ActiveProduct, programIndex, environment);
                    if (tempProgram != null)
                    {
                        // The satisfy flag comes from the source. The last argument is true when
                        // the source store supports MFI or the source ear is a BLE device.
                        await TransferProgramToTemp(apSrc, apDest, srcProgram, tempProgram, 
                            apSrc.IsSatisfyEnabled, apSrc.ProductStore.IsMFISupported || DeviceSession.IsBLEDevice(apSrc.EarSide));
                    }
                }
            }
        }

        private async Task SynchAutoPhoneProgram(IActiveProduct right, IActiveProduct left)
        {
            if ((right == null) || (left == null))
            {
                return;
            }

            Program rightProgram = right.AllPrograms.FirstOrDefault(p => p.ProgramIndex == AutoPhoneProgramIndex) as Program;
            Program leftProgram = left.AllPrograms.FirstOrDefault(p => p.ProgramIndex == AutoPhoneProgramIndex) as Program;

            // Both programs exist, but only one has a non-zero EnvironmentId, which is treated as
            // the configured one; the other is overwritten with its settings.
            if ((rightProgram != null) && (leftProgram != null) &&
                (rightProgram.EnvironmentId != 0) != (leftProgram.EnvironmentId != 0))
            {
                // The source product is chosen by the configured program's Side and the
                // destination by the opposite side. Example: right has environment 7 and left has
                // 0, so right is the source and the left program is filled.
                Program nonNullAutoPhoneProgram = rightProgram.EnvironmentId != 0 ? rightProgram : leftProgram;
                IActiveProduct sourceAP = nonNullAutoPhoneProgram.Side == EarSide.Right ? right : left;
                Program nullAutoPhoneProgram = rightProgram.EnvironmentId != 0 ? leftProgram : rightProgram;
                IActiveProduct destAP = nonNullAutoPhoneProgram.Side.ReturnOppositeSide() == EarSide.Right ? right : left;

                await TransferProgramToTemp(sourceAP, destAP, nonNullAutoPhoneProgram, nullAutoPhoneProgram, sourceAP.IsSatisfyEnabled, sourceAP.ProductStore.IsMFISupported || DeviceSession.IsBLEDevice(sourceAP.EarSide));
            }
            else if ((rightProgram == null) && right.ProductStore.IsAutoPhoneSupported && (leftProgram != null))
            {
                // Right has no auto phone program but supports one, so it is created from the left
                // one. AddProgram accepts index 5 because it is above MaxBasicProgramIndex.
                await AddProgram(right, left, leftProgram, AutoPhoneProgramIndex);
            }
            else if ((rightProgram != null) && (leftProgram == null) && left.ProductStore.IsAutoPhoneSupported)
            {
                await AddProgram(left, right, rightProgram, AutoPhoneProgramIndex);
            }
        }
        #endregion

        #region IFittingAPISettings implementation

        /// <summary>
        /// Gets whether the target LocalActiveProduct is a legacy one.
        /// </summary>
        /// <returns>True if target LocalActiveProduct is a legacy one</returns>
        public bool IsLegacyTransfer()
        {
            // Without a host handler this counts as not legacy.
            return this.HostHandler?.HasLegacyFittingData ?? false;
        }

        /// <summary>
        /// CreateTempActiveProductSideTransfer
        /// </summary>
        /// <param name="transferFromSide"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public async Task<CommunicationStatusMessage> CreateTempActiveProductSideTransfer(EarSide transferFromSide, IDeviceInformation device)
        {
            // Only Left or Right with a non-null device is valid; Both or None give
            // ApplicationError.
            if (!transferFromSide.IsMonaural() || device == null)
            {
                return CommunicationStatusMessage.ApplicationError;
            }

            var result = CommunicationStatusMessage.Success;

            try
            {
                // Temp products are built for the ear opposite the one settings come from.
                EarSide otherSide = transferFromSide.ReturnOppositeSide();

                // The local product is looked up by device name and private label; the as cast
                // yields null if the result is not a Product.
                var currentLocalProduct = Session.ConfigMan.GetProduct(device.DeviceName.Name, device.PrivateLabel, false) as Product;

                await this.CreateTempActiveProduct(otherSide, currentLocalProduct, false, EarSide.None);

                if ((_TempRightActiveProduct != null) || (_TempLeftActiveProduct != null))
                {
                    // E2E status is set only in binaural sessions and only when at least one temp
                    // product exists.
                    if (Session.IsBinaural)
                    {
                        this.SetE2EStatusOnTempProducts(_TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
                    }
                }

                // Per side, session settings are copied from the temp session product into the
                // temp product, right before left, and only when both exist.
                if ((_TempRightActiveProduct != null) && (_TempRightSessionActiveProduct != null)) //2ndR to 1stR
                {
                    await TransferSessionSettingsToTemp(_TempRightSessionActiveProduct as ActiveProduct, _TempRightActiveProduct as ActiveProduct);
                }

                if ((_TempLeftActiveProduct != null) && (_TempLeftSessionActiveProduct != null))//2ndL to 1stL
                {
                    await TransferSessionSettingsToTemp(_TempLeftSessionActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct);
                }

                // Soft switching names are set after all settings transfers, using both temp
                // products even if one is null.
                TransferEarToEar.SetTempSoftSwitchingNames(this.EarToEarHandler, 
                    _TempRightActiveProduct as ActiveProduct, _TempLeftActiveProduct as ActiveProduct, _NeedToTurnE2EOff, false);
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into ApplicationError; it is not rethrown.
                result = CommunicationStatusMessage.ApplicationError;
                CyveZoLogger.Instance.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Synchronizes the temporary products to the instruments.
        /// </summary>
        /// <returns></returns>
        public async Task<CommunicationStatusMessage> SynchronizeTempToInstrument(EarSide side, Action<string, double> action, bool synchronizeAccessories = true)
        {
            // Starts as an error and becomes Success only after every step below completes.
            var result = CommunicationStatusMessage.ApplicationError;

            try
            {
                // May be null, in which case both target regeneration steps are skipped.
                FittingAPISessionPropertiesHandler sessionHandler = _SessionHandler as FittingAPISessionPropertiesHandler;

                await this.SetAccelerometerOptionsBasedOnPreference(side);

                // Paused before any instrument writes; the finally block resumes it on both
                // success and failure.
                FeaturesHandler.TSGHelperPause();

                if (side.ContainsSide(EarSide.Right))
                {
                    // The progress callback receives a string code and a percentage that rises
                    // through 0, 45, 92, 96 and 100.
                    action?.Invoke("7652", 0);
                    // Right is synchronized before left, each only if the side argument contains
                    // it.
                    await SynchronizeDomainToRatatoskInstrument(EarSide.Right).ConfigureAwait(false);
                }

                action?.Invoke("7806", 45);

                if (side.ContainsSide(EarSide.Left))
                {
                    action?.Invoke("7653", 45);
                    await SynchronizeDomainToRatatoskInstrument(EarSide.Left).ConfigureAwait(false);
                }

                // Directionality sync uses the sides of the session's active products, not the
                // side argument.
                if (_SessionHandler.GetActiveProductSide().ContainsSide(EarSide.Right))
                {
                    await this.ProgramsHandler.SyncDirectionalityValuesToReceiverType(EarSide.Right);
                }

                if (_SessionHandler.GetActiveProductSide().ContainsSide(EarSide.Left))
                {
                    await this.ProgramsHandler.SyncDirectionalityValuesToReceiverType(EarSide.Left);
                }

                // Legacy transfers write the coupler type only when it differs, then set the
                // target rule and register it if custom. Age, binaural correction, REM and
                // audiogram data follow, and targets are regenerated.
                if (_IsLegacyTransfer)
                {
                    var couplerType = TransferLegacy.GetCouplerType(_LegacyFittingData, this.Session);
                    if (this.Session.CouplerType != couplerType)
                    {
                        this.Session.CouplerType = TransferLegacy.GetCouplerType(_LegacyFittingData, this.Session);
                    }

                    var targetRule = GetLegacyTargetRule();
                    this.Session.TargetRule = targetRule;

                    if (targetRule.IsCustom)
                    {
                        await this.AddLegacyCustomRuleAsync(targetRule).ConfigureAwait(false);
                    }

                    this.TransferAgeInMonth();
                    this.TransferBinauralCorrection();
                    this.TransferRealEarMeasurementData();
                    this.TransferAudiogramMeasurements();

                    if (sessionHandler != null)
                    {
                        await sessionHandler.ReGenerateTargetsAsync(true, false, false).ConfigureAwait(false);
                    }
                }

                // TSG sync runs only when the side argument is binaural.
                if (side.IsBinaural())
                {
                    await _SessionHandler.SyncTsgIfNeeded();
                }

                // The beast mode alternative is synchronized on the opposite side only when that
                // side matches _ChangeBeastModeToAlternativeSide.
                if (side.ReturnOppositeSide() == _ChangeBeastModeToAlternativeSide)
                {
                    await SynchronizeBeastModeAlternative(side.ReturnOppositeSide()).ConfigureAwait(false);
                }

                // Populate coupler configs the second time in sequence - this is done to ensure the CouplerConfigs is updated when
                // the transfer source is from an older platform than the target instrument. The CouplerConfigs is not present in Dooku 1
                // and the first CouplerConfigs population will therefore not have the target instrument's CouplerConfigs. This second
                // CouplerConfigs population SHALL come AFTER target rules have been transferred!
                if (side.ContainsSide(EarSide.Left))
                {
                    this.ProgramsHandler.PopulateCouplerCorfigs(EarSide.Left, false);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    this.ProgramsHandler.PopulateCouplerCorfigs(EarSide.Right, false);
                }

                //Need to synchronize the number of programs across the sides for binaural transfer to work properly in all situations
                if (Session.IsBinaural)
                {
                    ActiveProduct left = (Session.GetActiveProduct(EarSide.Left) as ActiveProduct);
                    ActiveProduct right = (Session.GetActiveProduct(EarSide.Right) as ActiveProduct);
                    // The side with more available programs is the source. For example, left 5 and
                    // right 4 copies left to right; equal counts do nothing.
                    if (left.AvailablePrograms.Count > right.AvailablePrograms.Count)
                    {
                        await this.ProgramsHandler.SynchronizeAvailablePrograms(left, right);
                    }

                    if (left.AvailablePrograms.Count < right.AvailablePrograms.Count)
                    {
                        await this.ProgramsHandler.SynchronizeAvailablePrograms(right, left);
                    }
                }

                // E2E sync is turned off only after program counts are aligned, and only when the
                // transfer flagged it.
                if (Session.IsBinaural && _NeedToTurnE2EOff)
                {
                    await this.EarToEarHandler.SetBinauralSyncOffAfterTransfer();
                }

                if (sessionHandler != null)
                {
                    // Targets are regenerated again, now with false as the first argument, after
                    // programs and coupler configs are final.
                    await sessionHandler.ReGenerateTargetsAsync(false, false, false).ConfigureAwait(false);
                }

                SynchronizeManualControlEvents();

                // A CROS-to-CROS transfer with Tx swap resets manual controls; any other
                // to-or-from CROS transfer resets multi-button features on both sides.
                if (_CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToCrosWithTxSwap))
                {
                    this.FeaturesHandler.ResetManualControlsToDefaults();
                }
                else if (IsToFromCrosTransfer())
                {
                    ActiveProduct activeProductLeft = (Session.GetActiveProduct(EarSide.Left) as ActiveProduct);
                    ActiveProduct activeProductRight = (Session.GetActiveProduct(EarSide.Right) as ActiveProduct);

                    this.FeaturesHandler.ResetMultiButtonFeatures(activeProductLeft);
                    this.FeaturesHandler.ResetMultiButtonFeatures(activeProductRight);
                }

                // Skipped when the caller passes false; unlike the other awaits here, it resumes
                // on the captured context.
                if (synchronizeAccessories)
                {
                    await this.SynchronizeAccessories().ConfigureAwait(true);
                }
                
                action?.Invoke("7806", 92);
                
                // Source directionality restrictions only update binaural features; otherwise the
                // full binaural refresh runs.
                if (_SrcDirectionalityRestrictions)
                {
                    await this.EarToEarHandler.UpdateBinauralSessionBinauralFeatures();
                }
                else
                {
                    await TransferEarToEar.RefreshBinauralAfterTransfer(this.EarToEarHandler, this.Session.RightActiveProduct as ActiveProduct, this.Session.LeftActiveProduct as ActiveProduct, _NeedToTurnE2EOff);
                }

                if (Session.IsBinaural)
                {
                    await HandleHearInNoiseTransfer();
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    // Program 1 is made current on each synchronized side; the program-changed
                    // event below is raised only for Both.
                    this.SetCurrentProgramIndex(EarSide.Left, 1);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    this.SetCurrentProgramIndex(EarSide.Right, 1);
                }

                if (side == EarSide.Both)
                {
                    EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
                }

                action?.Invoke("7806", 96);

                //This needs to happen after E2E and AlgoVersion is synched
                if (side.IsMonaural())
                {
                    // Monaural transfers only.
                    await this.EarToEarHandler.HideBinauralValuesIfRestricted(side);
                }
                
                // Restore the original fitting type in case of Cros To Non Cros transfer
                if (_IsCrosToNonCrosTransfer)
                {
                    // The session fitting type is restored from binaural state: Bilateral when
                    // binaural, otherwise Monaural.
                    FittingTypes fittingType = this._SessionHandler.IsBinaural ? FittingTypes.Bilateral : FittingTypes.Monaural;
                    // Session fitting type should be same as the active product fitting type
                    await this._SessionHandler.SetSessionFittingType(fittingType);

                    // Directionality is reinitialized with Right passed as the side.
                    await this.EarToEarHandler.InitializeDirectionalityOnPrograms(true, EarSide.Right);
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    this.SetMFIV2EnabledOnDevice(EarSide.Left);
                    this.SetHandsFreeEnabledOnDevice(EarSide.Left);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    this.SetMFIV2EnabledOnDevice(EarSide.Right);
                    this.SetHandsFreeEnabledOnDevice(EarSide.Right);
                }

                //Tell the shell that we are done so it can do final changes
                if (side.ContainsSide(EarSide.Left))
                {
                    // Product activation is raised per synchronized side, left before right, after
                    // all settings are final.
                    EventHandler.RaiseProductActivated(this, new EventArgs<EarSide>(EarSide.Left));
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    EventHandler.RaiseProductActivated(this, new EventArgs<EarSide>(EarSide.Right));
                }

                action?.Invoke("7806", 100);

                result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                result = CommunicationStatusMessage.ApplicationError;
            }
            finally
            {
                // Temp products for both sides are cleared whether or not the transfer succeeded.
                await this.ClearLocalTempProductsAsync(EarSide.Both).ConfigureAwait(false);

                FeaturesHandler.TSGHelperResume();
            }

            return result;
        }

        private async Task HandleHearInNoiseTransfer()
        {
            // Check if need to turn on/off HIN for one feature
            this.SetHearInNoiseForOneSideIfNeeded();

            // Now can check if the DNR state has been changed
            if (_DNRTransferState == DNRTransfer.DNRtoNonDNRTransfer)
            {
                // Any other DNR transfer state leaves DNR unchanged.
                await this.SetDNRtoNonDNRTransfer();
            }
            else if (_DNRTransferState == DNRTransfer.NonDNRtoDNRTransfer)
            {
                await this.SetNonDNRtoDNRTransfer();
            }
        }

        #endregion IFittingAPISettings implementation
    }
}
