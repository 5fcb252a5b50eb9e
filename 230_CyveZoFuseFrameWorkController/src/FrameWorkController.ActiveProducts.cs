/*
 * Manages the products active on each ear in a fitting session. The public entry points hand long
 * jobs (simulation, ignoring a device update, initial fit, and program adjustments after client
 * fitting mode or frequent environment changes) to AsyncManager.Run, together with ProgressChanged
 * and a completion event. SetActiveProductsInSession installs a product on one side under a lock
 * and reports progress in fixed steps. Private helpers support reconfiguring to another product:
 * backing up the old product's data, disconnecting, renaming the devices, activating the new
 * products, checking that the backed-up programs still fit, and synchronizing E2E and binaural
 * settings between the sides. All of them read and change the shared _Session state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;

namespace CyveZo.Fuse.FrameWorkController
{
    using DeviceAccessLayer;
    using Support;
    using FittingDataSerialization;
    using System.Globalization;

    public partial class FrameWorkController : IFrameWorkController, IDisposable
	{
        #region Events

        /// <summary>
        /// Completion events passed to AsyncManager.Run. InitialFitCompletedHandler is also reused
        /// by both program-adjustment jobs, so its subscribers are notified for those as well.
        /// </summary>
        public event FuseWorkerCompletedEventHandler SimulateCompletedHandler;
        public event FuseWorkerCompletedEventHandler InitialFitCompletedHandler;
        public event FuseWorkerCompletedEventHandler IgnoreDeviceUpdateCompletedHandler;

        #endregion Events

        #region Public Methods

        /// <summary>
        /// Simulates the specified right product.
        /// </summary>
        /// <param name="rightProduct">The right product.</param>
        /// <param name="leftProduct">The left product.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        public void Simulate(DomainSupport.Product rightProduct, DomainSupport.Product leftProduct, EarSide forcedSide = EarSide.NO_EARS)
        {
            // Each stays null when its product is null, so the other overload receives null for a
            // missing side.
            DetectedDeviceInformation? right = null;
            DetectedDeviceInformation? left = null;

            if (rightProduct != null)
                right = new DetectedDeviceInformation()
                {
                    DeviceName = rightProduct.GetDeviceName(),
                    ConnectedSide = EarSide.RIGHT_EAR
                };

            if (leftProduct != null)
                left = new DetectedDeviceInformation()
                {
                    DeviceName = leftProduct.GetDeviceName(),
                    ConnectedSide = EarSide.LEFT_EAR
                };

            // Only the device name and the side are filled in; every other field of
            // DetectedDeviceInformation keeps its default value.
            Simulate(right, left, forcedSide);
        }

        /// <summary>
        /// Simulates the specified right device.
        /// </summary>
        /// <param name="rightDevice">The right device.</param>
        /// <param name="leftDevice">The left device.</param>
        /// <param name="forcedSide">To force a different side, use this otherwise keep the default value</param>
        public void Simulate(DetectedDeviceInformation? rightDevice, DetectedDeviceInformation? leftDevice, EarSide forcedSide = EarSide.NO_EARS)
        {
            // The worker gets its arguments as one list, in the order right device, left device,
            // forced side, so the order here must match what the worker expects.
            AsyncManager.Run(OnSimulate, ProgressChanged, SimulateCompletedHandler, new List<object> { rightDevice, leftDevice, forcedSide }, false);            
        }

        public void PerformIgnoreDeviceUpdate()
        {
            // The device manager's full detected devices for right and then left are read when
            // this call is made, not when the worker runs.
            AsyncManager.Run(OnIgnoreDeviceUpdate, ProgressChanged, IgnoreDeviceUpdateCompletedHandler, new List<object> { DeviceManager.RightFullDetectedDevice, DeviceManager.LeftFullDetectedDevice }, false);
        }

        /// <summary>
        /// Does the initial fit.
        /// </summary>
        /// <param name="side">The side.</param>
        public void PerformInitialFit(EarSide side = EarSide.BOTH_EARS)
        {
            // The side is the only element of the list; OnPerformInitialFit casts element 0 back
            // to EarSide, so its type must stay EarSide.
            AsyncManager.Run(OnPerformInitialFit, ProgressChanged, InitialFitCompletedHandler, new List<object> { side }, false);
        }

         /// <summary>
        /// Does the adjust programs to client fitting mode changes.
        /// </summary>
        public void DoAdjustProgramsforClientFittingModeChanges()
        {
            // No argument list is passed, because the worker reads both active products straight
            // from the session.
            AsyncManager.Run(OnAdjustProgramsforClientFittingModeChanges, ProgressChanged, InitialFitCompletedHandler, false);
        }

        public void DoAdjustProgramsforFrequentEnvironmentChanges()
        {
            AsyncManager.Run(OnAdjustProgramsforFrequentEnvironmentChanges, ProgressChanged, InitialFitCompletedHandler, false);
        }

        /// <summary>
        /// Installs a product on one side. It builds an ActiveProduct, replaces any existing one in
        /// the session map, stores the instrument, sends notifications, runs the initial fit and
        /// sets the accessories, reporting progress 5, 35, 45, 55, 65, 85, 95 and 100.
        /// </summary>
        public void SetActiveProductsInSession(EarSide side, DomainSupport.Product product, string progressMsg = null)
        {
            // The lock stops two calls from installing products at the same time, including calls
            // made from the background workers.
            lock (_SyncSimulationLock)
            {
                // The default message is built from resource 6001 with the side name. Resource 329
                // is used for LEFT_EAR, and 330 for every other value, including BOTH_EARS.
                string msg = string.Format(_StringServiceManager.GetString("6001").StringValue, side == EarSide.LEFT_EAR ? this.GetString("329") : this.GetString("330"));
                // A caller-supplied message replaces the default one, but the default is still
                // formatted first, so resource 6001 must exist.
                if (progressMsg != null)
                {
                    msg = progressMsg;
                }
                AsyncManager.UpdateProgress(5, msg);
                // The instrument is passed by ref to CreateActiveProduct, which may replace it.
                // Only the value it ends with is stored later by SetInstrumentObject.
                IRatatoskProduct instrument = GetInstrumentObject(side);

                ActiveProduct ap = null;
                ap = CreateActiveProduct(side, product, ref instrument, false);
                AsyncManager.UpdateProgress(35, msg);                

                // If either the instrument or the product is null, the session is left untouched
                // and progress stops at 35, never reaching 100.
                if (instrument != null && ap != null)
                {
					// The old product on this side is cleared before the map entry is overwritten,
					// so its state does not stay linked in the session.
					if (_Session.ActiveProductsMap[side] != null)
                    {
                        _Session.ClearActiveProducts(side);
                    }
                    AsyncManager.UpdateProgress(45, msg);
					_Session.ActiveProductsMap[side] = ap;
                }

                // This is the same condition as above, checked again. By this point the map
                // already holds ap.
                if (instrument != null && ap != null)
                {
                    AsyncManager.UpdateProgress(55, msg);

                    SetInstrumentObject(side, instrument);

                    // Notifications are sent twice: here, before the initial fit, and again at 95,
                    // after the accessories have been updated.
                    _Session.SendActiveProductNotifications(side);

                    AsyncManager.UpdateProgress(65, msg);

                    ap.InitialFit();
                    AsyncManager.UpdateProgress(85, msg);

                    // When factory presets are loaded, the side-aware accessory update is used;
                    // otherwise only the accessory list is passed.
                    if (_Session.LoadFactoryPresets)
                    {
                        UpdateAccessoriesforFDICreation(side, product.SupportedAccessories);
                    }
                    else
                    {
                        UpdateAccessories(product.SupportedAccessories);
                    }

                    AsyncManager.UpdateProgress(95, msg);
                    _Session.SendActiveProductNotifications(side);

                    AsyncManager.UpdateProgress(100, msg);

                    VentFeatureVisibility.SetVisibility(ap);
                }
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Activates the reconfigured product on each side that has a backup element, checks that
        /// the backed-up programs fit the new product, restores E2E for binaural sessions,
        /// synchronizes programs if they fit, and then updates binaural features.
        /// </summary>
        private void ActivateNewProducts(string msg, DomainSupport.Product rightReconfigureProduct, DomainSupport.Product leftReconfigureProduct, ActiveProductElement apElementRight, ActiveProductElement apElementLeft)
        {
            bool programsFit = true;
            // This is captured before either product is replaced. It is true when the session is
            // binaural and no E2E-enabled fitting is in progress; its negation is passed later to
            // SetE2EOnReconfiguredProducts.
            bool wasE2EDisabled = _Session.IsBinaural && !_Session.IsE2EEnabledFittingInProgress();

            if (apElementRight != null)
            {
                // Hides the nested progress steps (5 to 100) of SetActiveProductsInSession, so
                // that overall progress does not jump back and forth.
                AsyncManager.IgnoreIntermediateProgressUpdate = true;
                SetActiveProduct(EarSide.RIGHT_EAR, rightReconfigureProduct);
                // Checks whether the backed-up programs fit the new product. Example: a backup
                // holding 5 programs and a new product with an ActiveCount of 4 gives false, and
                // SynchronizePrograms is then skipped.
                programsFit = apElementRight.Programs.Count() <= _Session.GetActiveProduct(EarSide.RIGHT_EAR).AvailablePrograms.ActiveCount;
                AsyncManager.IgnoreIntermediateProgressUpdate = false;
            }

            AsyncManager.UpdateProgress(90, msg);

            if (apElementLeft != null)
            {
                AsyncManager.IgnoreIntermediateProgressUpdate = true;
                SetActiveProduct(EarSide.LEFT_EAR, leftReconfigureProduct);
                // With only the left side present, the left check alone decides the result.
                if (apElementRight == null)
                {
                    programsFit = apElementLeft.Programs.Count() <= _Session.GetActiveProduct(EarSide.LEFT_EAR).AvailablePrograms.ActiveCount;
                }
                else
                {
                    // With both sides present each side must hold its backed-up programs.
                    programsFit &= apElementLeft.Programs.Count() <= _Session.GetActiveProduct(EarSide.LEFT_EAR).AvailablePrograms.ActiveCount;
                }
                AsyncManager.IgnoreIntermediateProgressUpdate = false;
            }

            if (_Session.IsBinaural)
            {
                SetE2EOnReconfiguredProducts(!wasE2EDisabled);
            }

            // Programs are synchronized only when every side's backed-up programs fit.
            if (programsFit && _Session.IsBinaural)
            {
                _Session.SynchronizePrograms();
            }

            // The side to update comes from the reconfigure products, not from the backup
            // elements. Right only gives RIGHT_EAR, and both non-null gives BOTH_EARS; every other
            // case, including both null, gives LEFT_EAR.
            EarSide updatedSide = rightReconfigureProduct != null && leftReconfigureProduct != null
                ? EarSide.BOTH_EARS
                : rightReconfigureProduct != null ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;
            _Session.UpdateBinauralFeatures(updatedSide, true);
        }

        /// <summary>
        /// Runs only during an E2E-enabled fitting and only when exactly one side has a backup
        /// element. For each program of that backup whose E2E.SynchronizedAutosteering value equals
        /// "False" (case ignored), it turns the feature off at that program's location on both
        /// sides.
        /// </summary>
        private void SetBassSyncOffForOneSidedReconfigure(ActiveProductElement apElementRight, ActiveProductElement apElementLeft)
        {
            if (_Session.IsE2EEnabledFittingInProgress())
            {
                // This is an exclusive-or: the step is skipped when both elements are present or
                // both are null.
                if ((apElementRight == null && apElementLeft != null) || (apElementRight != null && apElementLeft == null))
                {
                    foreach (ProgramData program in apElementRight != null ? apElementRight.Programs : apElementLeft.Programs)
                    {
                        if (program != null && program.Environment != null && program.Environment.Features != null)
                        {
                            var feature = program.Environment.Features.FirstOrDefault(fd => fd.ID == "E2E.SynchronizedAutosteering");
                            if (feature != null)
                            {
                                string value = feature.Value;
                                if (!string.IsNullOrEmpty(value) && string.Equals(value, "False", StringComparison.OrdinalIgnoreCase))
                                {
                                    SetBassSyncOff(program.Location);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Computes the new device names from the currently detected devices, disconnects both
        /// sides, and asks the device manager to reconfigure. On failure it returns that status at
        /// once, without writing any identification fields.
        /// </summary>
        private CommunicationStatusMessage ReconfigureDevices(string msg, DomainSupport.Product rightReconfigureProduct, DomainSupport.Product leftReconfigureProduct, ref DateTimeOffset date)
        {
            var status = CommunicationStatusMessage.Success;
            string rightDeviceName = GetNewReconfigureDeviceName(EarSide.RIGHT_EAR, rightReconfigureProduct);
            string leftDeviceName = GetNewReconfigureDeviceName(EarSide.LEFT_EAR, leftReconfigureProduct);

            // Both sides are disconnected, even when only one product is being reconfigured.
            Disconnect(EarSide.BOTH_EARS);

            status = _DeviceManager.ReconfigureDevices(rightReconfigureProduct, leftReconfigureProduct, rightDeviceName, leftDeviceName, date, msg);
            if (status != CommunicationStatusMessage.Success)
            {
                return status;
            }

            IRatatoskProduct instrument;
            if (rightReconfigureProduct != null)
            {
                instrument = GetInstrumentObject(EarSide.RIGHT_EAR);
                if (instrument != null)
                {
                    // The name is null when no device was detected on this side, and it is written
                    // as it is.
                    instrument.SetIdentificationField(IdentificationInfo.DeviceName, rightDeviceName);
                    // The date is written unchanged as the commissioning date for every
                    // reconfigured side.
                    instrument.SetIdentificationField(IdentificationInfo.DateCommissioned, date);
                }
            }

            if (leftReconfigureProduct != null)
            {
                instrument = GetInstrumentObject(EarSide.LEFT_EAR);
                if (instrument != null)
                {
                    instrument.SetIdentificationField(IdentificationInfo.DeviceName, leftDeviceName);
                    instrument.SetIdentificationField(IdentificationInfo.DateCommissioned, date);
                }
            }

            return status;
        }

        /// <summary>
        /// Turns E2E.SynchronizedAutosteering off in the program slot at the given index on both
        /// sides. It returns without change unless both products exist, the index is within both
        /// program lists, and both slots have an environment.
        /// </summary>
        private void SetBassSyncOff(int index)
        {
            if (_Session.ActiveProductRight == null || _Session.ActiveProductLeft == null)
            {
                return;
            }

            // Example: with 4 programs on either side, index 4 or higher returns here.
            if (index >= _Session.ActiveProductRight.AvailablePrograms.Count() || index >= _Session.ActiveProductLeft.AvailablePrograms.Count())
            {
                return;
            }

            ProgramSlot rightSlot = _Session.ActiveProductRight.AvailablePrograms[index];
            ProgramSlot leftSlot = _Session.ActiveProductLeft.AvailablePrograms[index];

            if (rightSlot == null || rightSlot.CurrentEnvironment == null || leftSlot == null || leftSlot.CurrentEnvironment == null)
            {
                return;
            }

            // Both environments are compared with the AllAroundId read from the right product, and
            // both must contain the feature before either one is changed.
            if (rightSlot.CurrentEnvironment.ID == _Session.ActiveProductRight.AllAroundId && rightSlot.CurrentEnvironment.ContainsFeatureWithId("E2E.SynchronizedAutosteering")
                && leftSlot.CurrentEnvironment.ID == _Session.ActiveProductRight.AllAroundId && leftSlot.CurrentEnvironment.ContainsFeatureWithId("E2E.SynchronizedAutosteering"))
            {
                rightSlot.CurrentEnvironment.SetFeatureValue("E2E.SynchronizedAutosteering", false);
                leftSlot.CurrentEnvironment.SetFeatureValue("E2E.SynchronizedAutosteering", false);
            }
        }

        /// <summary>
        /// Copies the identity data from a detected device into the active product. A null ddi
        /// leaves ap unchanged.
        /// </summary>
        private void SetDeviceInfoInActiveProduct(ActiveProduct ap, DetectedDeviceInformation? ddi)
        {
            if (ddi.HasValue)
            {
                // OptionsForDevice is converted with the invariant culture, so the result does not
                // depend on the user's locale.
                ap.Options = Convert.ToInt32(ddi.Value.OptionsForDevice, CultureInfo.InvariantCulture);
                ap.SerialNumber = ddi.Value.SerialNumber;
                ap.DeviceName = ddi.Value.DeviceName.ToString();
                ap.NetworkAddress = ddi.Value.NetworkAddress.ToString();
                ap.OtherNetworkAddress = ddi.Value.OtherNetworkAddress.ToString();
            }
        }

        /// <summary>
        /// Removes active program slots whose location has no program in the backup. Index 0 is
        /// never visited, so the first slot always stays.
        /// </summary>
        private void RemoveReconfigurationExcessPrograms(EarSide earSide, ActiveProductElement apElement)
        {
            ActiveProduct activeProduct = _Session.GetActiveProduct(earSide);

            // Walking backwards keeps the lower indices valid after a Remove. Example: with 4
            // slots and a backup holding locations 0 and 1, indices 3 and then 2 are removed if
            // they are active.
            for (int index = activeProduct.AvailablePrograms.Count - 1; index > 0; index--)
            {
                if (apElement.Programs.FirstOrDefault(p => p.Location == index) == null)
                {
                    ProgramSlot slot = activeProduct.AvailablePrograms[index];
                    if (slot.IsActive)
                    {
                        activeProduct.AvailablePrograms.Remove(slot);
                    }
                }
            }

            // Accessory programs follow the same rule: the walk stops before index 0, and only
            // active slots are removed.
            for (int index = activeProduct.AccessoryPrograms.Count - 1; index > 0; index--)
            {
                if (apElement.AccessoryPrograms.FirstOrDefault(p => p.Location == index) == null)
                {
                    ProgramSlot slot = activeProduct.AccessoryPrograms[index];
                    if (slot.IsActive)
                    {
                        activeProduct.AccessoryPrograms.Remove(slot);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the name "ProductID.major.minor" from the new product and the detected device's
        /// version. Example: version 2.7 gives "&lt;ProductID&gt;.2.7". The result is null when no
        /// device is detected or no product is given.
        /// </summary>
        private string GetNewReconfigureDeviceName(EarSide side, DomainSupport.Product newProduct)
        {
            string deviceName = null;
            DetectedDeviceInformation? detectedDevice = DeviceManager.GetDetectedDevice(side);
            if (detectedDevice.HasValue && newProduct != null)
            {
                string minor = detectedDevice.Value.DeviceName.Version.Minor.ToString();
                string major = detectedDevice.Value.DeviceName.Version.Major.ToString();
                deviceName = string.Format("{0}.{1}.{2}", newProduct.ProductID, major, minor);
            }
            return deviceName;
        }

        /// <summary>
        /// A side is disconnected only if it is requested, activated and currently connected. The
        /// instrument is disconnected first, and then the product is marked Disconnected.
        /// </summary>
        private void Disconnect(EarSide side = EarSide.BOTH_EARS)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR) && _Session.RightProductActivated && _Session.ActiveProductRight.IsConnected)
            {
                InstrumentRight.Disconnect();
                _Session.ActiveProductRight.SetConnectionStatus(ActiveProductState.Disconnected);
            }

            if (side.ContainsSide(EarSide.LEFT_EAR) && _Session.LeftProductActivated && _Session.ActiveProductLeft.IsConnected)
            {
                InstrumentLeft.Disconnect();
                _Session.ActiveProductLeft.SetConnectionStatus(ActiveProductState.Disconnected);
            }
        }

        /// <summary>
        /// Returns the current product's data as an element, to be reused after a reconfiguration.
        /// It returns null when there is no active product, no target, an undetected side during a
        /// device reconfiguration, the same product ID, or no conversion to the target. A null
        /// result makes ActivateNewProducts skip that side.
        /// </summary>
        private ActiveProductElement GetActiveProductBackup(EarSide side, DomainSupport.Product reconfigureProduct, bool reconfigureDevices)
        {
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct == null || reconfigureProduct == null || (reconfigureDevices && !DeviceManager.GetDetectedSide().ContainsSide(side)))
            {
                return null;
            }

            // Keeping the same product needs no backup, but the serial number is still refreshed
            // from the detected device.
            if (activeProduct.ProductStore.ProductID == reconfigureProduct.ProductID)
            {
                if (reconfigureDevices)
                {
                    activeProduct.SerialNumber = DeviceManager.GetDetectedDevice(side).Value.SerialNumber;
                }
                return null;
            }

            if (activeProduct.ProductStore.Conversions.Count(p => p.Target.ProductID == reconfigureProduct.ProductID) == 0)
            {
                return null;
            }

            if (reconfigureDevices)
            {
                activeProduct.SerialNumber = DeviceManager.GetDetectedDevice(side).Value.SerialNumber;
            }

            return DataConversions.ToActiveProductElement(activeProduct, _Session);
        }

        /// <summary>
        /// Wraps SetActiveProductsInSession with hidden intermediate progress, then sends the
        /// mode-and-activated event. The flag is always false afterwards, so callers that set it
        /// earlier find it reset.
        /// </summary>
        private void SetActiveProduct(EarSide side, DomainSupport.Product product)
        {
            AsyncManager.IgnoreIntermediateProgressUpdate = true;
            SetActiveProductsInSession(side, product, null);
            _Session.SendActiveProductModeandActivatedEvent(side);
            AsyncManager.IgnoreIntermediateProgressUpdate = false;
        }

        /// <summary>
        /// Does nothing for a monaural session. Otherwise it optionally synchronizes programs
        /// before updating the binaural features.
        /// </summary>
        private void UpdateBinauralFeatures(EarSide newlyAddedSide, bool syncPrograms = true)
        {
            if (_Session.IsBinaural)
            {
                if (syncPrograms)
                {
                    _Session.SynchronizePrograms();
                }
                _Session.UpdateBinauralFeatures(newlyAddedSide, true);
            }
        }

		/// <summary>
		/// Applies frequent environments on the left side (progress 5) and then the right side
		/// (progress 55). When both sides are wireless, slots that are empty on one side are
		/// emptied on the other, and binaural features are updated. Any exception yields
		/// DeviceCommunicationFail.
		/// </summary>
		void OnAdjustProgramsforFrequentEnvironmentChanges(object sender, DoWorkEventArgs e)
		{
            var leftProduct = _Session.ActiveProductLeft;
            var rightProduct = _Session.ActiveProductRight;
            var statusMessage = CommunicationStatusMessage.Success;

            var msg = string.Empty;
			try
			{
                if (leftProduct != null)
                {
                    msg = string.Format(_StringServiceManager.GetString("6932").StringValue, _StringServiceManager.GetString("329"));
                    AsyncManager.UpdateProgress(5, msg);
                    leftProduct.ApplyFrequentEnvironments(true);
                }

                if (rightProduct != null)
                {
                    msg = string.Format(_StringServiceManager.GetString("6932").StringValue, _StringServiceManager.GetString("330"));
                    AsyncManager.UpdateProgress(55, msg);
                    rightProduct.ApplyFrequentEnvironments(true);
                }
                

                if (leftProduct != null && rightProduct != null && leftProduct.IsWireless && rightProduct.IsWireless)
                {
                    // Two calls are needed because each one only sets slots on its second argument
                    // to None.
                    SyncNoneProgramSlots(leftProduct, rightProduct);
                    SyncNoneProgramSlots(rightProduct, leftProduct);
                    _Session.UpdateBinauralFeatures(EarSide.BOTH_EARS, false);
                }
			}
			catch (Exception ex)
			{
                statusMessage = CommunicationStatusMessage.DeviceCommunicationFail;
				ExceptionHandler.HandleException(ex);
			}
            finally
            {
                // Pending frequent environment changes are cleared even when applying them failed,
                // so they are not applied again.
                Session.Instance.ClearFrequentEnvironmentsChanges();
                e.Result = statusMessage;
            }
		}

        /// <summary>
        /// For each slot in product that has no program, finds the slot with the same SlotIndex in
        /// otherProduct and sets it to None if it holds a program.
        /// </summary>
        private void SyncNoneProgramSlots(ActiveProduct product, ActiveProduct otherProduct)
        {
            if (product != null && otherProduct != null && product.AvailablePrograms != null && otherProduct.AvailablePrograms != null)
            {
                for (int i = product.AvailablePrograms.Count - 1; i >= 0; i--)
                {
                    var slot = product.AvailablePrograms[i];
                    if (slot.Program == null)
                    {
                        // The test allows SlotIndex to equal the other list's Count. When no slot
                        // with that index exists, Find returns null and nothing changes.
                        if (slot.SlotIndex <= otherProduct.AvailablePrograms.Count)
                        {
                            var otherslot = otherProduct.AvailablePrograms.Find(s => s.SlotIndex.Equals(slot.SlotIndex));
                            if (otherslot != null && otherslot.Program != null)
                            {
                                otherProduct.SetProgramToNone(otherslot);
                            }
                        }                        
                    }
                }
            }
        }
		/// <summary>
		/// Has the same structure as the frequent-environment worker, but it neither updates
		/// binaural features nor clears any pending changes. A failure still sets
		/// DeviceCommunicationFail.
		/// </summary>
		void OnAdjustProgramsforClientFittingModeChanges(object sender, DoWorkEventArgs e)
		{
			var leftProduct = _Session.ActiveProductLeft;
			var rightProduct = _Session.ActiveProductRight;
            var statusMessage = CommunicationStatusMessage.Success;
            try
            {
                var msg = string.Empty;
                if (leftProduct != null)
                {
                    msg = string.Format(_StringServiceManager.GetString("6932").StringValue, _StringServiceManager.GetString("329"));
                    AsyncManager.UpdateProgress(5, msg);
                    leftProduct.AdjustProgramsForClientFittingModeChanges();
                }

                if (rightProduct != null)
                {
                    msg = string.Format(_StringServiceManager.GetString("6932").StringValue, _StringServiceManager.GetString("330"));
                    AsyncManager.UpdateProgress(55, msg);
                    rightProduct.AdjustProgramsForClientFittingModeChanges();
                }

                if (leftProduct != null && rightProduct != null && leftProduct.IsWireless && rightProduct.IsWireless)
                {
                    SyncNoneProgramSlots(leftProduct, rightProduct);
                    SyncNoneProgramSlots(rightProduct, leftProduct);
                }
            }
            catch(Exception ex)
            {                
                statusMessage = CommunicationStatusMessage.DeviceCommunicationFail;
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                e.Result = statusMessage;
            }
        }

        /// <summary>
        /// Holds synchronization, disables UI refresh, suspends program handling and prepares
        /// defaults. It then runs the initial fit of the right and left products as parallel tasks,
        /// waits for them, and synchronizes programs and binaural features.
        /// </summary>
        void OnPerformInitialFit(object sender, DoWorkEventArgs e)
        {
            var status = CommunicationStatusMessage.Success;
            Task task1 = null;
            Task task2 = null;
            try
            {
                // A missing or non-EarSide argument throws here and is caught by the outer
                // handler.
                EarSide side = (EarSide)((List<object>)e.Argument)[0];
                string msg = string.Empty;
                try
                {
                    SynchronizeHold(EarSide.BOTH_EARS);
                    _Session.ClearFrequentEnvironmentsChanges();
                    _Session.SendDisableUIRefreshEvent(EarSide.BOTH_EARS, true);
                    _Session.IsProgramHandlingSuspended = true;
                    _Session.InitializeDefaultsForInitialFit();

                    switch (side)
                    {
                        case EarSide.NO_EARS:
                            // The early return still runs the inner finally, so the session state
                            // is restored, and the result stays Success.
                            return;
                        case EarSide.BOTH_EARS:
                        case EarSide.RIGHT_EAR:
                            if (_Session.ActiveProductRight != null)
                            {
                                msg = string.Format(_StringServiceManager.GetString("6001").StringValue, _StringServiceManager.GetString("330"));
                                AsyncManager.UpdateProgress(5, msg);
                                // The lambda reads _Session.ActiveProductRight again when the task
                                // runs, not when it is started.
                                task1 = Task.Factory.StartNew(() => _Session.ActiveProductRight.InitialFit());
                            }
                            break;
                    }

                    // A second switch lets BOTH_EARS start both tasks, while RIGHT_EAR matches no
                    // case here.
                    switch (side)
                    {
                        case EarSide.BOTH_EARS:
                        case EarSide.LEFT_EAR:
                            if (_Session.ActiveProductLeft != null)
                            {
                                msg = string.Format(_StringServiceManager.GetString("6001").StringValue, _StringServiceManager.GetString("329"));
                                AsyncManager.UpdateProgress(55, msg);
                                task2 = Task.Factory.StartNew(() => _Session.ActiveProductLeft.InitialFit());
                            }
                            break;
                    }
                    WaitForTasksAndClear(ref task1, ref task2);
                    // Programs are synchronized only after the wait on both tasks, so each side's
                    // initial fit has finished first.
                    _Session.SynchronizePrograms();
                    _Session.UpdateBinauralFeatures(EarSide.BOTH_EARS, false);
                }
                catch (Exception ex)
                {
                    status = CommunicationStatusMessage.DeviceCommunicationFail;
                    ExceptionHandler.HandleException(ex);
                }
                finally
                {
                    // These steps run on success, on failure and on the NO_EARS return. They undo
                    // the setup in reverse order, releasing the synchronization last.
                    _Session.BassController.ChangeToBassEnvironment();
                    _Session.TargetPercentageValue = TargetPercentage.Hundred;
                    _Session.IsProgramHandlingSuspended = false;
                    _Session.MeasurementDataDirtyFlag = DirtyFlagMeasurementData.DF_NONE;
                    _Session.SendEnableUIRefreshEvent(EarSide.BOTH_EARS, true);
                    SynchronizeRelease(EarSide.BOTH_EARS);
                }
            }
            catch (Exception ex)
            {
                status = CommunicationStatusMessage.DeviceCommunicationFail;
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                e.Result = status;
            }
        }
		#endregion Private Methods
    }
}
