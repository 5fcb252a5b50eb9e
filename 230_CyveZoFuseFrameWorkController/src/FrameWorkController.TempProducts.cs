/*
 * Builds temporary ("temp") active products for one or both ears from newly detected instruments
 * or for a side transfer, and adds helpers for test-setting transfer, restore, reconnect and
 * pushing a domain program to an instrument object. The creation paths hand their work to
 * AsyncManager. A worker decides per side whether a temp product is needed, creates it, and aligns
 * E2E and binaural/BASS features between the sides. It then copies settings from the session's
 * active product through TransferSettings, which stores the result as the side's temp product, and
 * finally reconciles program slots in DoPostTransferInTempActiveProducts. The workers share the
 * flags _IsTempProductCreationInProgress, _NeedToTurnE2EOff and _TransferingOppositeSide with the
 * rest of the controller, and keep FittingRuleManager.SuspendTargetUpdates raised while they run.
 * Each worker reports a CommunicationStatusMessage through e.Result to the
 * CreateTempActiveProductsCompleted handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using CyveZo.Fuse.ADL;
using CyveZo.Fuse.ADLEVFTCommon;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.FittingDataSerialization;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController : IFrameWorkController, IDisposable
    {
        #region Test Methods

        /// <summary>
        /// Records the side in _TestSide, which is also passed as the sender to
        /// OnTransferCompleted. If the side's product is connected and not yet ready for test, a
        /// transfer runs. Without a BackupElement, it first tries to reuse the host fitting data
        /// and otherwise reads the instruments. A side that needs no transfer still completes with
        /// Success, so the caller's chain of completions continues.
        /// </summary>
        private void TransferTestSettingOnSide(EarSide side)
        {
            try
            {
                _TestSide = side;
                if (_Session.GetActiveProduct(_TestSide) != null &&
                    _Session.GetActiveProduct(_TestSide).IsConnected && !IsReadyForTest(_TestSide))
                {
                    if (BackupElement == null)
                    {
                        ActiveProductElement hostActiveProduct = null;
                        // Host data is looked at only when the session can load from host and at
                        // least one product side is activated; otherwise hostActiveProduct stays
                        // null and the instruments are read.
                        if (_Session.CanLoadFromHost())
                            if (_Session.GetActivatedProductSide() != EarSide.NO_EARS)
                                hostActiveProduct = _Session.HostFittingData.FittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == _TestSide);

                        // The host copy is usable only for the same physical instrument, which is
                        // checked by serial number against the connected product.
                        if (hostActiveProduct != null && _Session.GetActiveProduct(_TestSide).SerialNumber == hostActiveProduct.SerialNumber)
                        {
                            // The host timestamp comes from the question with ID
                            // "HostFittingTimestamp"; if that question is absent, FirstOrDefault
                            // passes null to ExtractTimestampHostData.
                            var hostTimestamp = ExtractTimestampHostData(_Session.HostFittingData.FittingData.Questions.Question.FirstOrDefault(q => q.ID == "HostFittingTimestamp"));
                            var currentTimestamp = _Session.GetHITimestamp(_TestSide);

                            // Only when both timestamps match is the host element taken as
                            // BackupElement, and the transfer starts at once without reading the
                            // instruments.
                            if (hostTimestamp == currentTimestamp)
                            {
                                BackupElement = _Session.HostFittingData.FittingData.ActiveProducts.FirstOrDefault(ap => ap.EarSide == _TestSide);
                                SetModifiedTimeStamp(_TestSide, DeviceManager.RightFullDetectedDevice, DeviceManager.LeftFullDetectedDevice);
                                AsyncManager.Run(OnTransfer, null, OnTransferCompleted, true);
                                return;
                            }
                        }

                        // The handler is attached before the read starts, so the completion of
                        // this read reaches FrameworkController_ReadProcessCompleted.
                        ReadProcessCompleted += FrameworkController_ReadProcessCompleted;
                        ReadHearingInstruments(_TestSide, EarSide.NO_EARS, true);
                    }
                    else
                        AsyncManager.Run(OnTransfer, null, OnTransferCompleted, true);
                }
                else
                    OnTransferCompleted(_TestSide, new FuseWorkerCompletedEventArgs(
                        new FuseWorkerResult { Result = CommunicationStatusMessage.Success }, false));
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                // Any exception is handled and then still reported as a completed transfer with
                // DeviceNotConnected, so listeners waiting on the completion are not left hanging.
                OnTransferCompleted(_TestSide, new FuseWorkerCompletedEventArgs(new FuseWorkerResult { Result = CommunicationStatusMessage.DeviceNotConnected }, false));
            }
        }
        /// <summary>
        /// Keeps the first NoOfprogramsToKeep slots and clears every slot after them, from the last
        /// one backwards. Example: with 6 slots and 4 to keep, GetRange(4, 2) selects indices 4 and
        /// 5, and index 5 is cleared before index 4. The keep count must lie between 0 and the slot
        /// count, or GetRange throws.
        /// </summary>
        private void CleanExtraPrograms(int NoOfprogramsToKeep, List<ProgramSlot> programSlots)
        {
            if (programSlots == null || programSlots.Count == 0)
                return;

            List<ProgramSlot> extraPrograms = programSlots.GetRange(NoOfprogramsToKeep, programSlots.Count - NoOfprogramsToKeep);
            for (int i = extraPrograms.Count - 1; i >= 0; i--)
            {
                extraPrograms[i].ClearProgram();
            }
        }

        /// <summary>
        /// Refreshes the stored device info from the active products when their serial numbers are
        /// known. It then starts detection only for sides whose active product exists but is
        /// disconnected. Each such side has its found flag cleared, so the detection handlers can
        /// mark it found again.
        /// </summary>
        private void Reconnect()
        {
            if (_Session.HaveProductsSerialNumber())
            {
                _RightDevice = _Session.GetDeviceInfoFromActiveProduct(EarSide.RIGHT_EAR);
                _LeftDevice = _Session.GetDeviceInfoFromActiveProduct(EarSide.LEFT_EAR);
            }

            List<DetectedDeviceInformation> devicesToDetect = new List<DetectedDeviceInformation>();

            if (_LeftDevice != null && _Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsConnected)
            {
                // _LeftDevice is nullable; the null check in the condition above guards this
                // .Value access.
                devicesToDetect.Add(_LeftDevice.Value);
                _LeftFound = false;
            }
            if (_RightDevice != null && _Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsConnected)
            {
                devicesToDetect.Add(_RightDevice.Value);
                _RightFound = false;
            }

            if (devicesToDetect.Any())
            {
                // Both handlers are attached before DetectAsync runs, so no detection or
                // completion event is missed.
                DeviceManager.DeviceDetected += DeviceManager_DeviceDetected;
                DeviceManager.DetectProcessCompleted += DeviceManager_DetectProcessCompleted;
                DeviceManager.DetectAsync(devicesToDetect, DISCOVERYTIME, EarSide.NO_EARS, true);
            }
            else
            {
                // With nothing to detect, the completion handler is called directly with null
                // sender and args, so it must cope with nulls.
                DeviceManager_DetectProcessCompleted(null, null);
            }
        }

        /// <summary>
        /// Follows the same pattern as TransferTestSettingOnSide: a restore runs only for a
        /// connected product that is not yet restored; any other case completes at once with
        /// Success.
        /// </summary>
        private void RestoreSide(EarSide side)
        {
            _TestSide = side;
            if (_Session.GetActiveProduct(_TestSide) != null &&
                _Session.GetActiveProduct(_TestSide).IsConnected && !IsRestored(_TestSide))
            {
                AsyncManager.Run(OnRestore, null, OnRetrieveDataCompleted, true);
            }
            else
                OnRetrieveDataCompleted(_TestSide, new FuseWorkerCompletedEventArgs(
                    new FuseWorkerResult { Result = CommunicationStatusMessage.Success }, false));
        }

        #endregion

        /// <summary>
        /// Creates an active product corresponding to a side in transfer.
        /// </summary> 
        /// <param name="transferFromSide">The side from which the settings are to be transferred to the other side.</param>
        /// <param name="device">The device data for the instrument which will be the receiver of side transfer.</param>
        public void CreateTempActiveProductSideTransfer(EarSide transferFromSide, DetectedDeviceInformation device)
        {
            // Side and device are packed into a List<object> in this order;
            // OnCreateTempActiveProductSideTransfer casts list[0] to EarSide and list[1] to
            // DetectedDeviceInformation.
            AsyncManager.Run(OnCreateTempActiveProductSideTransfer, ProgressChanged, CreateTempActiveProductsCompleted, new List<object> { transferFromSide, device }, false);
        }

        /// <summary>
        /// Raised by AsyncManager for both creation paths, the side transfer and the per-side
        /// creation.
        /// </summary>
        public event FuseWorkerCompletedEventHandler CreateTempActiveProductsCompleted;

        public event FuseWorkerCompletedEventHandler SynchronizeTempToInstrumentCompleted;

        /// <summary>
        /// Builds a product from the device for the given side and creates an active product for
        /// that side. Settings are then copied from the active product on the opposite side
        /// (transferOppositeSide is true), and the result is stored as the temp product for the
        /// given side.
        /// </summary>
        private void OnCreateTempActiveProductSideTransfer(object sender, DoWorkEventArgs e)
        {
            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                // Both flags stay raised for the whole worker; the finally block lowers them even
                // after an exception, so target updates are never left suspended.
                _IsTempProductCreationInProgress = true;
                _Session.FittingRuleManager.SuspendTargetUpdates = true;

                List<object> list = (List<object>)e.Argument;
                EarSide side = (EarSide)list[0];
                Product transferFromInstrument = Product.GetProductByDeviceName((DetectedDeviceInformation)list[1], false);
                ActiveProduct targetProduct = CreateActiveProductForSide(side, transferFromInstrument);
                TransferSettings(side, targetProduct, true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.DeviceNotConnected;
            }
            finally
            {
                // e.Result carries the status to CreateTempActiveProductsCompleted: Success, or
                // DeviceNotConnected after any exception.
                e.Result = result;
                _Session.FittingRuleManager.SuspendTargetUpdates = false;
                _IsTempProductCreationInProgress = false;
            }
        }

        /// <summary>
        /// A null product leaves that side's device info null, and ShouldCreateTempProduct then
        /// skips that side.
        /// </summary>
        public void CreateTempActiveProducts(Product rightProduct, Product leftProduct)
        {
            DetectedDeviceInformation? rightDevice = null, leftDevice = null;

            if (rightProduct != null)
                rightDevice = new DetectedDeviceInformation { DeviceName = rightProduct.GetDeviceName(), ConnectedSide = EarSide.RIGHT_EAR };

            if (leftProduct != null)
                leftDevice = new DetectedDeviceInformation { DeviceName = leftProduct.GetDeviceName(), ConnectedSide = EarSide.LEFT_EAR };

            CreateTempActiveProducts(rightDevice, leftDevice);
        }

        public void CreateTempActiveProducts(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice)
        {
            // The list order is right then left; OnCreateTempActiveProducts reads list[0] as right
            // and list[1] as left.
            AsyncManager.Run(OnCreateTempActiveProducts, ProgressChanged, CreateTempActiveProductsCompleted, new List<DetectedDeviceInformation?> { rightDevice, leftDevice }, false);
        }

        /// <summary>
        /// A temp product is needed only for a single ear, only when device info is present and
        /// differs from what is fitted on that side, and only when that side's product is
        /// activated. NO_EARS and BOTH_EARS always yield false.
        /// </summary>
        private bool ShouldCreateTempProduct(EarSide side, DetectedDeviceInformation? deviceInfo)
        {
            bool shouldCreateTempProduct = false;

            switch (side)
            {
                case EarSide.NO_EARS:
                case EarSide.BOTH_EARS:
                    // Nothing to do
                    break;
                default:
                    if (deviceInfo != null && deviceInfo != null && !IsFittedSameAsDetected(deviceInfo, side))
                    {
                        if ((side == EarSide.RIGHT_EAR && _Session.RightProductActivated) || (side == EarSide.LEFT_EAR && _Session.LeftProductActivated))
                        {
                            shouldCreateTempProduct = true;
                        }
                    }
                    break;
            }

            return shouldCreateTempProduct;
        }

        private void OnCreateTempActiveProducts(object sender, DoWorkEventArgs e)
        {
            // The E2E flag and both sides' non-wireless flags are reset before anything is
            // decided, so values from an earlier run cannot leak in.
            _NeedToTurnE2EOff = false;
            ResetNonWirelessFlagsForSide(EarSide.RIGHT_EAR, false);
            ResetNonWirelessFlagsForSide(EarSide.LEFT_EAR, false);

            // This reads the session products before any temp product exists. Because && binds
            // tighter than ||, it is true when either existing side is present and not wireless.
            bool askUser = _Session.ActiveProductLeft != null && !_Session.ActiveProductLeft.IsWireless || _Session.ActiveProductRight != null && !_Session.ActiveProductRight.IsWireless;

            // Starts as failure and becomes Success only after every step below has completed.
            CommunicationStatusMessage result = CommunicationStatusMessage.DeviceNotConnected;
            try
            {
                _IsTempProductCreationInProgress = true;
                _Session.FittingRuleManager.SuspendTargetUpdates = true;

                List<DetectedDeviceInformation?> list = (List<DetectedDeviceInformation?>)e.Argument;
                var rightDevice = list[0];
                var leftDevice = list[1];

                Product rightProduct = null;
                Product leftProduct = null;
                ActiveProduct tempRight = null;
                ActiveProduct tempLeft = null;

                if (ShouldCreateTempProduct(EarSide.RIGHT_EAR, rightDevice))
                {
                    rightProduct = Product.GetProductByDeviceName(rightDevice.Value, false);
                    tempRight = CreateActiveProductForSide(EarSide.RIGHT_EAR, rightProduct);
                }

                if (ShouldCreateTempProduct(EarSide.LEFT_EAR, leftDevice))
                {
                    leftProduct = Product.GetProductByDeviceName(leftDevice.Value, false);
                    tempLeft = CreateActiveProductForSide(EarSide.LEFT_EAR, leftProduct);
                }

                // E2E and binaural adjustments run when both sides got temp products, or when the
                // session is binaural even if only one side did.
                if ((tempRight != null && tempLeft != null) || _Session.IsBinaural)
                {
                    SetE2EStatusOnTempProducts(tempRight, tempLeft);
                    ModifyTempProductDetails(tempRight, tempLeft);
                }

                if (tempRight != null)
                {
                    // Without the opposite-side flag, each temp product receives the settings of
                    // the active product on its own side.
                    TransferSettings(EarSide.RIGHT_EAR, tempRight);
                }

                if (tempLeft != null)
                {
                    TransferSettings(EarSide.LEFT_EAR, tempLeft);
                }

                // Program environments can be paired for soft switching only when both sides have
                // a temp product.
                if (tempRight != null && tempLeft != null)
                    SetSoftSwitchingValueName(tempRight, tempLeft);

                // The wireless-in/wireless-out handling applies when a new temp product is
                // wireless, the session is binaural, and an existing product was not wireless.
                // Example: a wired left instrument replaced by a wireless one in a binaural
                // fitting gives true.
                bool showWirelessInWirelessOutPopup = (((tempLeft != null && tempLeft.IsWireless) || (tempRight != null && tempRight.IsWireless))
                    && _Session.IsBinaural && askUser);

                DoPostTransferInTempActiveProducts(showWirelessInWirelessOutPopup);
                result = CommunicationStatusMessage.Success;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.DeviceNotConnected;
            }
            finally
            {
                e.Result = result;
                _Session.FittingRuleManager.SuspendTargetUpdates = false;
                _IsTempProductCreationInProgress = false;
            }
        }

        /// <summary>
        /// Copies the connection state of the current product onto the temp product for the same
        /// side; it does nothing for a non-monaural side or when either product is missing.
        /// </summary>
        private void SetConnectionStatusOnTempProduct(EarSide side)
        {
            if (!side.IsMonaural())
                return;

            ActiveProduct currentProduct = _Session.GetActiveProduct(side);
            ActiveProduct tempProduct = _Session.GetTempProduct(side);

            if (currentProduct == null || tempProduct == null)
                return;

            tempProduct.SetConnectionStatus(currentProduct.State);
        }

        private void SetE2EStatusOnTempProducts(ActiveProduct apRight, ActiveProduct apLeft)
        {
            // Starts true when no E2E-enabled fitting is in progress. The |= below keeps it true
            // once any present temp product lacks the E2E feature.
            _NeedToTurnE2EOff = !_Session.IsE2EEnabledFittingInProgress();

            if (apRight != null)
            {
                _NeedToTurnE2EOff |= !IsE2EAvailableInTempProduct(apRight);
            }

            if (apLeft != null)
            {
                _NeedToTurnE2EOff |= !IsE2EAvailableInTempProduct(apLeft);
            }
        }

        /// <summary>
        /// Based on the product details, if there is a change in Binaural features
        /// then these details will be applied on the new(temp) instrument pair coming from detect.
        /// </summary>
        /// <returns>Whether both products support Bass</returns>
        private bool ModifyTempProductDetails(ActiveProduct apRight, ActiveProduct apLeft)
        {
            // With two temp products, each is updated against the session product on its own side.
            // BASS counts only if both the new pair and the session pair support it. With one temp
            // product, UpdateBinauralFeatures pairs it with the session product on the opposite
            // side, and BASS is judged on the session pair alone.
            if (apRight == null && apLeft == null)
                return false;

            bool bothProductSupportBass = false;
            if (apRight != null && apLeft != null)
            {
                _Session.UpdateBinauralFeaturesForTempProduct(_Session.ActiveProductRight, apRight);
                _Session.UpdateBinauralFeaturesForTempProduct(_Session.ActiveProductLeft, apLeft);
                if (BothProductsSupportBASS(apRight, apLeft) && BothProductsSupportBASS(_Session.ActiveProductRight, _Session.ActiveProductLeft))
                    bothProductSupportBass = true;
            }
            else
            {
                if (apRight != null)
                    UpdateBinauralFeatures(apRight.EarSide, apRight);
                else if (apLeft != null)
                    UpdateBinauralFeatures(apLeft.EarSide, apLeft);

                bothProductSupportBass = BothProductsSupportBASS(_Session.ActiveProductRight, _Session.ActiveProductLeft);
            }
            return bothProductSupportBass;
        }

        private bool IsE2EAvailableInTempProduct(EarSide side)
        {
            ActiveProduct tempProduct = _Session.GetTempProduct(side);
            return IsE2EAvailableInTempProduct(tempProduct);
        }

        /// <summary>
        /// E2E is taken as available exactly when the product's feature dictionary contains the key
        /// "E2E.IsMSPBEnabled"; a missing product or dictionary counts as unavailable.
        /// </summary>
        private bool IsE2EAvailableInTempProduct(ActiveProduct product)
        {
            if (product == null || product.AllFeatures == null)
            {
                return false;
            }

            return product.AllFeatures.ContainsKey("E2E.IsMSPBEnabled");
        }

        /// <summary>
        /// Pairs programs by index and sets the soft switching name on each pair's environments.
        /// Indices beyond the left product's program count are skipped. Example: 5 right and 3 left
        /// programs pair only indices 0 to 2.
        /// </summary>
        private void SetSoftSwitchingValueName(ActiveProduct apRight, ActiveProduct apLeft)
        {
            if (apRight == null || apRight.AllPrograms == null || apLeft == null || apLeft.AllPrograms == null)
                return;

            for (int i = 0; i < apRight.AllPrograms.Count; i++)
            {
                Program rightProgram = apRight.AllPrograms[i];

                if (i < apLeft.AllPrograms.Count())
                {
                    Program leftProgram = apLeft.AllPrograms[i];
                    if (leftProgram != null && leftProgram.Environment != null && rightProgram != null && rightProgram.Environment != null)
                    {
                        _Session.SetSoftSwitchingNameOnCurrentEnvironment(rightProgram.Environment, leftProgram.Environment);
                    }
                }
            }
        }

        /// <summary>
        /// AdaptiveDirectionality takes precedence over NaturalDirectionality; an empty string
        /// comes back when the environment or its features are null or neither feature is present.
        /// </summary>
        private string GetFeatureIdForSoftSwitching(Domain.Environment env)
        {
            string featureId = string.Empty;

            if (env == null || env.Features == null)
            {
                return featureId;
            }

            if (env.Features.ContainsKey("AdaptiveDirectionality"))
            {
                featureId = "AdaptiveDirectionality";
            }
            else if (env.Features.ContainsKey("NaturalDirectionality"))
            {
                featureId = "NaturalDirectionality";
            }

            return featureId;
        }

        private bool BothProductsSupportBASS(ActiveProduct apRight, ActiveProduct apLeft)
        {
            // BASS support for a pair requires a binaural session and the NaturalDirectionality
            // feature on both products; a null product fails the check.
            return _Session.IsBinaural && ProductSupportsBASS(apRight) && ProductSupportsBASS(apLeft);
        }

        private bool ProductSupportsBASS(ActiveProduct ap)
        {
            return ap != null && ap.HasFeature("NaturalDirectionality");
        }

        /// <summary>
        /// Acts only for a single side in a binaural session. It takes the session product on the
        /// opposite side of the new one (a new left product is paired with the session's right
        /// product). It moves the new product toward a BASS environment and then updates binaural
        /// features between the two.
        /// </summary>
        private void UpdateBinauralFeatures(EarSide newlyAddedSide, ActiveProduct productAddedNew)
        {
            if (newlyAddedSide != EarSide.BOTH_EARS &&
                newlyAddedSide != EarSide.NO_EARS &&
                productAddedNew != null &&
                _Session.IsBinaural)
            {
                // Mapping: LEFT_EAR selects ActiveProductRight; any other single side selects
                // ActiveProductLeft.
                ActiveProduct productInSession = newlyAddedSide == EarSide.LEFT_EAR ? _Session.ActiveProductRight : _Session.ActiveProductLeft;

                ChangeToBassEnvironment(productInSession, productAddedNew);

                _Session.UpdateBinauralFeaturesForTempProduct(productInSession, productAddedNew);
            }
        }

        /// <summary>
        /// Only slot 0 is considered. If the session product's current environment there uses
        /// NaturalDirectionality, the new product's slot 0 switches to its first environment that
        /// has the feature. Synchronized autosteering is also enabled when both sides support
        /// advanced BASS. Both products must have a slot 0 in AvailablePrograms.
        /// </summary>
        private void ChangeToBassEnvironment(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (productInSession != null &&
                productAddedNew != null &&
                IsBassEnvironment(productInSession, 0))
            {
                if (productAddedNew.AvailablePrograms[0].Environments.Exists(e => e.Features.ContainsKey("NaturalDirectionality")))
                {
                    ProgramSlot p = productAddedNew.AvailablePrograms[0];
                    if (p != null)
                    {
                        p.CurrentEnvironment =
                            p.Environments.Find(e => e.Features.ContainsKey("NaturalDirectionality"));
                        if (_Session.BassController.HasAdvancedBassSupportedOnBothSides(productInSession, productAddedNew))
                        {
                            p.CurrentEnvironment.SetFeatureValue("E2E.SynchronizedAutosteering", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the current environment in the given slot uses NaturalDirectionality; a
        /// missing product, slot or environment yields false.
        /// </summary>
        private bool IsBassEnvironment(ActiveProduct productInSession, int slotIndex)
        {
            bool isBass = false;

            Domain.Environment env = null;
            if (productInSession != null && productInSession.AvailablePrograms[slotIndex] != null)
            {
                env = productInSession.AvailablePrograms[slotIndex].CurrentEnvironment;
            }

            if (env != null && env.Features.ContainsKey("NaturalDirectionality"))
            {
                isBass = true;
            }

            return isBass;
        }



        /// <summary>
        /// Transfers the settings of the side's (or the opposite side's) active product to the given product and stores it as the temp product for the side.
        /// </summary>
        private void TransferSettings(EarSide side, ActiveProduct ap, bool transferOppositeSide = false)
        {
            try
            {
                // The flag is visible to other controller code during the copy and is always
                // cleared in the finally block.
                _TransferingOppositeSide = transferOppositeSide;

                // The progress text is built from string resource 4065, with a side-specific
                // resource inserted: 329 for the left ear and 330 for any other side.
                string strOperation = string.Format(_StringServiceManager.GetString("4065").StringValue, side == EarSide.LEFT_EAR ? GetString("329") : GetString("330"));
                AsyncManager.UpdateProgress(5, strOperation);

                if (transferOppositeSide)
                {
                    // The two-product TransferSettings overload copies settings from the first
                    // product into ap; here the source is the active product on the side opposite
                    // to side.
                    TransferSettings(_Session.GetActiveProduct(side.GetOppositeSide()), ap);
                }
                else
                {
                    TransferSettings(_Session.GetActiveProduct(side), ap);
                }

                AsyncManager.UpdateProgress(95, strOperation);

                // The temp product is stored only after the copy finishes without an exception,
                // and only for LEFT_EAR or RIGHT_EAR; any other side stores nothing.
                if (side == EarSide.RIGHT_EAR)
                {
                    _Session.TempActiveProductRight = ap;
                }
                else if (side == EarSide.LEFT_EAR)
                {
                    _Session.TempActiveProductLeft = ap;
                }

                AsyncManager.UpdateProgress(100, strOperation);
            }
            finally
            {
                _TransferingOppositeSide = false;
            }
        }

        /// <summary>
        /// Runs after all transfers. A coordinator works on the temp products' program slots and
        /// accepts null for a side without a temp product. Exceptions are handled here and not
        /// rethrown, so OnCreateTempActiveProducts still reports Success.
        /// </summary>
        private void DoPostTransferInTempActiveProducts(bool handleWiredToWirelessMismatch)
        {
            try
            {
                ProgramSlots rightProgramSlots = _Session.TempActiveProductRight != null ? _Session.TempActiveProductRight.AvailablePrograms : null;
                ProgramSlots leftProgramSlots = _Session.TempActiveProductLeft != null ? _Session.TempActiveProductLeft.AvailablePrograms : null;
                ProgramSlotsCoordinator programSlotsCoordinator = new ProgramSlotsCoordinator(rightProgramSlots, leftProgramSlots);

                if (handleWiredToWirelessMismatch)
                {
                    List<ProgramSlot> rightSlots = _Session.TempActiveProductRight != null ? _Session.TempActiveProductRight.AllSlots : null;
                    List<ProgramSlot> leftSlots = _Session.TempActiveProductLeft != null ? _Session.TempActiveProductLeft.AllSlots : null;
                    // Mismatch handling runs on AllSlots, which is a different collection from the
                    // AvailablePrograms given to the coordinator's constructor.
                    programSlotsCoordinator.HandleWiredToWirelessMismatch(rightSlots, leftSlots);

                    // Satisfy start gains are seeded only for sides whose temp product has Satisfy
                    // enabled, and only after the mismatch handling above.
                    if (_Session.TempActiveProductRight != null && _Session.TempActiveProductRight.IsSatisfyEnabled)
                    {
                        HandleSatisfyGains(rightSlots);
                    }
                    if (_Session.TempActiveProductLeft != null && _Session.TempActiveProductLeft.IsSatisfyEnabled)
                    {
                        HandleSatisfyGains(leftSlots);
                    }
                }

                // DAI reordering and BASS mismatch handling run on every call, whether or not the
                // mismatch flag is set.
                programSlotsCoordinator.ReorderDAISlots();
                programSlotsCoordinator.HandleBassMismatchOnBothSides();

                // In a non-binaural session with a temp product on just one side, only that side's
                // slot calculator is synchronized; binaural sessions apply DAI rules only after
                // mismatch handling.
                if (!_Session.IsBinaural && _Session.TempActiveProductRight != null && _Session.TempActiveProductLeft == null)
                {
                    _Session.TempActiveProductRight.SlotCalculator.Synchronize();
                }
                else if (!_Session.IsBinaural && _Session.TempActiveProductRight == null && _Session.TempActiveProductLeft != null)
                {
                    _Session.TempActiveProductLeft.SlotCalculator.Synchronize();
                }
                else if (_Session.IsBinaural && handleWiredToWirelessMismatch)
                {
                    if (_Session.TempActiveProductRight != null)
                    {
                        _Session.TempActiveProductRight.ApplyDAIRules();
                    }

                    if (_Session.TempActiveProductLeft != null)
                    {
                        _Session.TempActiveProductLeft.ApplyDAIRules();
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Seeds Satisfy gains from the program's current gains. This happens only when both the
        /// start and the initial start collections exist and are empty, so existing or null
        /// collections are left untouched. Both properties receive the same cloned instance.
        /// </summary>
        private void HandleSatisfyGains(List<ProgramSlot> programSlots)
        {
            if (programSlots != null)
            {
                foreach (ProgramSlot item in programSlots)
                {
                    if (item != null)
                    {
                        Program program = item.Program;
                        if (program != null)
                        {
                            if (program.SatisfyStartGains != null && program.SatisfyStartGains.Count <= 0)
                            {
                                if (program.SatisfyInitialStartGains != null && program.SatisfyInitialStartGains.Count <= 0)
                                {
                                    CurveCollection clonedCurves = program.Gains.Clone() as CurveCollection;
                                    program.SatisfyStartGains = clonedCurves;
                                    program.SatisfyInitialStartGains = clonedCurves;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ProcessBASSEnvironmentsAndFeatures()
        {
            // The XOR selects the case where exactly one side has a temp product in a binaural
            // session.
            if (_Session.IsBinaural && (_Session.TempActiveProductRight != null ^ _Session.TempActiveProductLeft != null))
            {
                ActiveProduct product = _Session.TempActiveProductRight != null ? _Session.TempActiveProductRight : _Session.TempActiveProductLeft;

                // If that single temp product lacks NaturalDirectionality, binaural features are
                // reset on the opposite side.
                if (!ProductSupportsBASS(product))
                {
                    ResetBinauralFeatures(product.EarSide.GetOppositeSide());
                }
            }
        }

        /// <summary>
        /// Pushes one slot's domain program into the instrument program object for a single ear.
        /// The program is created on the instrument if missing, then features, gains and MPO are
        /// set. Afterwards the AfxDFS feature is reset and the feature managers run. For BLE
        /// instruments the display name limit is also enforced.
        /// </summary>
        private void SynchronizeDomainToRatatoskInstrument(EarSide side, ProgramSlot slot)
        {
            ActiveProduct ap = _Session.GetActiveProduct(side);

            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS || slot == null || ap == null)
            {
                return;
            }

            Program program = slot.Program;

            if (program != null && program.Environment != null)
            {
                IRatatoskProgram instrumentProgram = GetProgramObject(side, program.ProgramIndex);
                IRatatoskProduct instrument = GetInstrumentObject(side);

                if (instrumentProgram == null)
                {
                    // After creating the program, it is fetched again; if the fetch still returns
                    // null, the feature, gain and MPO writes are skipped.
                    CreateInstrumentProgram(side, program.ProgramIndex);
                    instrumentProgram = GetProgramObject(side, program.ProgramIndex);
                }

                if (instrumentProgram != null)
                {
                    foreach (Feature feature in program.Environment.Features.Values)
                    {
                        SetFeatureOnProgram(side, program.ProgramIndex, feature);
                    }
                    // Satisfy start gains are written before the end gains and only when Satisfy
                    // is enabled and the start collection is non-empty; end gains go with
                    // SatisfyCurves.EndNone.
                    if (ap.IsSatisfyEnabled && program.SatisfyStartGains != null && program.SatisfyStartGains.Any())
                    {
                        SetGain(side, program.ProgramIndex, program.SatisfyStartGains, ap.GetCurveConfiguration(), SatisfyCurves.Start);
                    }
                    if (program.Gains != null && program.Gains.Any())
                    {
                        SetGain(side, program.ProgramIndex, program.Gains, ap.GetCurveConfiguration(), SatisfyCurves.EndNone);
                    }
                    SetMPO(side, program.ProgramIndex, program.MPO);
                }
                // These two steps run even when no instrument program could be obtained, because
                // they act only on the domain program.
                ResetAfxDFSFeatureToDefault(program, null);
                program.Environment.Features.ProcessFeatureManagers();

                // The check runs only when the stored limit is not already 27; once set, later
                // calls skip it.
                if (instrument.IsBLEDevice() && program.ProgramDisplayNameLength != 27)
                {
                    program.ProgramDisplayNameLength = 27;

                    // The name is checked against the new 27-character limit and the UTF-8
                    // byte count.
                    if (program.DisplayName.Length > 27 ||
                        Encoding.UTF8.GetByteCount(program.DisplayName) > 58)
                    {
                        program.DisplayName = program.Environment.RemoteControlAppName.ToString();
                    }
                }
            }
        }
    }
}
