/*
 * Keeps accessory data in step after a transfer, checks and trims the left and right BLE pairing
 * tables so both ears agree, and passes device-manager pairing events on to the controller's own
 * ProgressChanged, AccessoryDiscovered and PairAccessoryProcessCompleted events. Pairing state is
 * shared through _AccessoryTypeFilter, _AccessoryDetected, _PairingAborted and
 * _PairingUserCancelled. The discovery handler sets the detected and aborted flags, and
 * OnPairingCompleted reads them to decide whether to write the earlier pairing table back. ADL
 * reading and instrument connection each run as background work through AsyncManager, and the
 * worker stores its CommunicationStatusMessage in DoWorkEventArgs.Result. Connecting associates
 * devices, connects left then right while both ears are held, and then recomputes the per-ear
 * binaural environment mismatch flags on the session.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace CyveZo.Fuse.FrameWorkController
{
    using Domain;
    using Domain.Interfaces;
    using DeviceAccessLayer;
    using FittingDataSerialization;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using Fuse.Library.StringService;
    using System.Resources;

    public partial class FrameWorkController : IFrameWorkController
    {
        #region Methods

        /// <summary>
        /// Updates the accessories object after reading them to get the assumption model type, it has 'X' in the end of the room param
        /// </summary>
        private void UpdateAccessoriesAfterTransfer()
        {
            // With no active products there is nothing to refresh or update, so the method returns
            // before touching the device manager.
            if (this._Session.HasNoActiveProducts())
            {
                return;
            }

            try
            {
                // Null map entries are dropped, and ToList materialises the result so that the Any
                // check and the ForEach below walk the same snapshot.
                var products = _Session.ActiveProductsMap.Values.Where(ap => ap != null).ToList();
                // One wireless, connected product is enough to take the RefreshAccessories path
                // for all products. Otherwise each product is updated from its own product store's
                // supported accessory list.
                if (products.Any(ap => ap.IsWireless && ap.IsConnected))
                {
                    RefreshAccessories();
                }
                else
                {
                    products.ForEach(ap => UpdateAccessories(ap.ProductStore.SupportedAccessories));
                }
            }
            catch (Exception ex)
            {
                // Failures go to the shared exception handler and are not rethrown, so a failed
                // accessory update does not propagate to the caller.
                Fuse.Support.ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns true when the two ears disagree about the given accessory type, and false
        /// otherwise. The check runs only in a binaural session where both full detected devices
        /// are present. A bad boot flag on either side is a discrepancy at once. As a side effect,
        /// both products' Accessories are replaced by freshly read pairing tables.
        /// </summary>
        private bool HasRemoteControlBTBSpouseMicDiscrepancy(FuseAccessoryType accType)
        {

            bool hasDiscrepancy = false;

            // Only need to check on binaural  mode 
            if (this._Session.IsBinaural)
            {
                if (this._DeviceManager.RightFullDetectedDevice != null && this._DeviceManager.LeftFullDetectedDevice != null)
                {
                    if (this._DeviceManager.RightFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk
                        || this._DeviceManager.LeftFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk)
                    {
                        return true;
                    }

                    ActiveProduct rightProd = this._Session.GetActiveProduct(EarSide.RIGHT_EAR);
                    ActiveProduct leftProd = this._Session.GetActiveProduct(EarSide.LEFT_EAR);
                    // Once both devices are detected, both active products are required, and their
                    // absence is thrown to the caller as an error.
                    if (rightProd == null || leftProd == null)
                    {
                        throw new Exception("There should be a left and right product at this point");
                    }
                    else
                    {
                        // Reading the pairing tables overwrites each product's Accessories, so the
                        // product holds the device contents after this check even when the method
                        // returns false.
                        leftProd.Accessories = this.DeviceManager.ReadPairingTable(EarSide.LEFT_EAR) as FuseAccessories;
                        rightProd.Accessories = this.DeviceManager.ReadPairingTable(EarSide.RIGHT_EAR) as FuseAccessories;
                        // Only the first entry of the requested type on each side takes part in
                        // the comparison.
                        FuseAccessory rightAccessory = rightProd.Accessories.FirstOrDefault((FuseAccessory a) => { return a.Type == accType; });
                        FuseAccessory leftAccessory = leftProd.Accessories.FirstOrDefault((FuseAccessory a) => { return a.Type == accType; });

                        // A pair that is not wireless on both sides reports no discrepancy, and
                        // neither does a pair with no entry of this type on either side.
                        if (!(rightProd.ProductStore.IsWireless && leftProd.ProductStore.IsWireless))
                        {
                            return hasDiscrepancy;
                        }
                        else if (rightAccessory == null && leftAccessory == null)
                        {
                            return hasDiscrepancy;
                        }
                        else if (accType == FuseAccessoryType.SpouseMicrophone) // For SpouseMic the device might not have been inserted yet
                        {
                            // For the spouse microphone, an entry on only one side is a
                            // discrepancy. For other types, a one-sided entry falls through, has
                            // nothing to compare against and ends as false.
                            if (rightAccessory == null || leftAccessory == null)
                            {
                                return hasDiscrepancy = true;
                            }
                        }

                        // Must be valid if we are to proceed
                        if ((rightAccessory != null && !rightAccessory.IsValid) || (leftAccessory != null && !leftAccessory.IsValid))
                        {
                            // An invalid entry on either side ends the check with no discrepancy.
                            return hasDiscrepancy;
                        }

                        // Comparison of fields
                        if (rightAccessory != null && leftAccessory != null)
                        {
                            // When both entries are present and valid, a different paired state or
                            // serial number is a discrepancy; for example, both sides paired but
                            // with different serials returns true.
                            if ((rightAccessory.IsPaired != leftAccessory.IsPaired) ||
                                (rightAccessory.SerialNumber != leftAccessory.SerialNumber))
                            {
                                hasDiscrepancy = true;
                            }
                        }
                    }
                }
            }
            return hasDiscrepancy;
        }

        /// <summary>
        /// Decides where the BLE pairing entries of one type must be cleaned from. -1 means
        /// nothing, 0 means every entry, and a positive i means from the i-th matching entry
        /// onward. Only entries that are both valid and paired are counted, and a null table on
        /// either side yields -1.
        /// </summary>
        private int FindBLEIndexToBeCleanedFrom(FuseAccessories leftAccessory, FuseAccessories rightAccessory, FuseAccessoryType accType)
        {
            if (leftAccessory == null || rightAccessory == null)
            {
                return -1;
            }

            // A null full detected device does not force cleanup here. Only a detected device
            // whose boot flag is not BootOk makes every entry be cleaned.
            if ((this.DeviceManager.RightFullDetectedDevice != null &&
                this.DeviceManager.RightFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk) ||
                (this.DeviceManager.LeftFullDetectedDevice != null &&
                this.DeviceManager.LeftFullDetectedDevice.Value.DoNotBootFlag != FuseDoNotBootFlag.BootOk))
            {
                Support.Logger.LogData("FindBLEIndexToBeCleanedFrom issue: one side bootflag is bad, set flag to clean up all entry", false);
                return 0;
            }


            IEnumerable<FuseAccessory> rAccList = rightAccessory.Where(a => a.Type == accType
                                                                         && a.IsValid == true
                                                                         && a.IsPaired == true);

            IEnumerable<FuseAccessory> lAccList = leftAccessory.Where(a => a.Type == accType
                                                                        && a.IsValid == true
                                                                        && a.IsPaired == true);

            // When one side has more matching entries, the surplus at the end of the longer side
            // is unpaired, counting down from the last entry. For example, right 3 and left 1
            // unpairs right entries 3 and 2 (1-based). If the shorter side has none, 0 is returned
            // so every entry gets cleaned.
            if (rAccList.Count() > lAccList.Count())
            {
                for (int i = rAccList.Count(); i > lAccList.Count(); i--)
                {
                    rAccList.ElementAt(i - 1).UnPair();
                }

                if (lAccList.Count() == 0)
                {
                    return 0;  // clean up all remote controls entry
                }
            }
            else if (lAccList.Count() > rAccList.Count())
            {
                for (int i = lAccList.Count(); i > rAccList.Count(); i--)
                {
                    lAccList.ElementAt(i - 1).UnPair();
                }

                if (rAccList.Count() == 0)
                {
                    return 0;  // clean up all remote controls entry
                }
            }

            int res = -1;
            // The filters are built again after the trimming above, so the count comparison and
            // the element-wise scan use the current valid, paired entries.
            rAccList = rightAccessory.Where(a => a.Type == accType
                                                               && a.IsValid == true
                                                               && a.IsPaired == true);
            lAccList = leftAccessory.Where(a => a.Type == accType
                                                              && a.IsValid == true
                                                              && a.IsPaired == true);
            // With equal counts, entries are compared position by position on paired state, BLE
            // address and device name. For example, with two entries per side where index 0
            // matches and index 1 has a different BleAddress, res becomes 1. If no position
            // differs, res stays -1.
            if (rAccList.Count() == lAccList.Count())
            {
                for (int i = 0; i < rAccList.Count(); i++)
                {
                    // res starts at -1 and is set to the first index where the two sides
                    // differ; later indices are then skipped.
                    if (res == -1)
                    {
                        if (lAccList.ElementAt(i) != null && rAccList.ElementAt(i) != null)
                        {
                            if (lAccList.ElementAt(i).IsValid != rAccList.ElementAt(i).IsValid)
                            {
                                throw new Exception("One side BLE device is defeatured, shouldn't be fitted together.");
                            }
                        }

                        if (lAccList.ElementAt(i).IsPaired != rAccList.ElementAt(i).IsPaired ||
              lAccList.ElementAt(i).BleAddress != rAccList.ElementAt(i).BleAddress ||
              lAccList.ElementAt(i).BleDeviceName != rAccList.ElementAt(i).BleDeviceName)
                        {
                            res = i;
                        }
                    }
                }
            }
            else  // Handle pair for reconnect case here
            {
                // If the counts still differ after trimming, cleanup starts from the first entry.
                res = 0;
            }

            return res;
        }

        /// <summary>
        /// Forwards device-manager pairing progress to the controller's progress event, keeping the
        /// percentage and replacing the message with the localised search text.
        /// </summary>
        private void DeviceManager_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e != null)
            {
                // Report the percent and the message to the UI
                this.RaisePairAccessoryProgressChanged(new ProgressChangedEventArgs(Convert.ToInt32(e.ProgressPercentage), GetString("4064" /*Searching for Accessory*/)));
            }
        }

        private void OnAccessoryDiscovered(CommunicationStatusMessage result, FuseAccessory DetectInfo)
        {
            // Discovery fails when nothing was detected, or when no type filter is set and the
            // device is not a hub. A failure is reported with a null accessory and sets
            // _PairingAborted, so OnPairingCompleted later writes the previous table back.
            if ((DetectInfo == null) ||
              ((DetectInfo.Type != _AccessoryTypeFilter) && ((_AccessoryTypeFilter == FuseAccessoryType.None) && DetectInfo.Type != FuseAccessoryType.Hub)))
            {
                RaiseAccessoryDiscovered(CommunicationStatusMessage.GeneralFailure, null);
                _PairingAborted = true;
            }
            else
            {
                // A remote control gets extra waits before the accessory list is refreshed, unless
                // pairing has already been aborted.
                if (!_PairingAborted && (DetectInfo.Type == FuseAccessoryType.RemoteControl))
                {
                    #region Perform Special Wait after no activity when pairing to bluetooth devices

                    // PairingCompletedWaitTime goes straight to Thread.Sleep, so it is in
                    // milliseconds, and a value of zero or less skips this wait.
                    if (PairingCompletedWaitTime > 0)
                        Thread.Sleep(PairingCompletedWaitTime);

                    // The preference is in seconds and is waited in addition to the property
                    // above; for example, a value of 3 sleeps 3000 ms. A missing or non-integer
                    // preference adds no wait.
                    DomainSupport.Preference preference = _Session.FindPreference("PairingCompletedWaitTime");
                    int waitTime;
                    if (preference != null && int.TryParse(preference.Value.ToString(), out waitTime))
                    {
                        int waitInMilliSec = waitTime * 1000;
                        if (waitInMilliSec > 0)
                            Thread.Sleep(waitInMilliSec);
                    }
                    #endregion
                }

                RefreshAccessories();

                RaiseAccessoryDiscovered(CommunicationStatusMessage.Success, DetectInfo);
            }
            // This flag is set on both outcomes, so OnPairingCompleted never treats a discovery as
            // a cancel without detection; a failed discovery is tracked by _PairingAborted
            // instead. Pairing is stopped after the first discovery.
            _AccessoryDetected = true;

            this.DeviceManager.StopPairing();
        }


        private void OnPairingCompleted(IEnumerable<FuseAccessory> DiscoveredAccessories, bool Cancelled)
        {
            // All three handlers are unhooked before anything else, so a later pairing run
            // subscribes to clean events. Removing a handler through a new delegate instance works
            // because delegates compare by target and method.
            this.DeviceManager.PairingCompleted -= new PairingCompletedHandler(OnPairingCompleted);
            this.DeviceManager.ProgressChanged -= new ProgressChangedEventHandler(DeviceManager_ProgressChanged);
            this.DeviceManager.AccessoryDiscovered -= new AccessoryDiscoveredHandler(this.OnAccessoryDiscovered);
            
            var result = CommunicationStatusMessage.Success;

            // The try/finally makes sure PairAccessoryProcessCompleted is raised even when writing
            // the pairing table throws. The user-cancel flag is reported separately from the
            // result.
            try
            {
                if (DiscoveredAccessories != null)
                {
                    // Any discovered accessory carrying this Status value downgrades the result to
                    // UnknownInstrument. A null collection leaves the result at Success.
                    if (DiscoveredAccessories.Any(a => a.Status == 1431655765))
                    {
                        result = CommunicationStatusMessage.UnknownInstrument;
                    }
                }

                // Write back all accessories when canceled so the previously collected accessories (for example, a partial set on a second push of pair accessory) is
                // not accidentally emptied and lost.
                if ((Cancelled && !_AccessoryDetected) || _PairingAborted)
                {
                    this.DeviceManager.WritePairingTable(Accessories);
                    result = CommunicationStatusMessage.UnknownInstrument;
                }
            }
            finally
            {
                // Report the process completed and the result to the UI
                RaisePairAccessoryProcessCompleted(new FuseWorkerCompletedEventArgs(result, null, _PairingUserCancelled));
            }
        }

        #endregion

        #region Events

        #region Pairing

        /// <summary>
        /// Each raise helper checks for subscribers first, so raising with none attached does
        /// nothing.
        /// </summary>
        private void RaisePairAccessoryProgressChanged(ProgressChangedEventArgs progressChangedEventArgs)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, progressChangedEventArgs);
            }
        }

        private void RaiseAccessoryDiscovered(CommunicationStatusMessage result, FuseAccessory accessory)
        {
            if (AccessoryDiscovered != null)
            {
                AccessoryDiscovered(result, accessory);
            }
        }

        private void RaisePairAccessoryProcessCompleted(FuseWorkerCompletedEventArgs fuseWorkerCompletedEventArgs)
        {
            if (PairAccessoryProcessCompleted != null)
            {
                PairAccessoryProcessCompleted(this, fuseWorkerCompletedEventArgs);
            }
        }
        #endregion
        #endregion

        #region Read ADL code

        public event FuseWorkerCompletedEventHandler ADLReadCompleted;
        /// <summary>
        /// Starts ADL reading in the background. The list carries the ear to read at index 0 and
        /// the session-side choice at index 1, which is the order OnReadADL unpacks. The returned
        /// status covers only the launch; the work's own outcome goes into DoWorkEventArgs.Result.
        /// </summary>
        public CommunicationStatusMessage ReadADL(EarSide side, EarSide dateMismatchUseSessionSide)
        {
            CommunicationStatusMessage retVal = CommunicationStatusMessage.Success;

            try
            {
                AsyncManager.Run(OnReadADL, this.ProgressChanged, ADLReadCompleted,
                                 new List<EarSide>() { side, dateMismatchUseSessionSide }, true);
            }
            catch (Exception e)
            {
                Support.ExceptionHandler.HandleException(e);
                retVal = CommunicationStatusMessage.GeneralFailure;
            }

            return retVal;
        }

        private void OnReadADL(object sender, DoWorkEventArgs e)
        {
            List<EarSide> param = (List<EarSide>)e.Argument;
            EarSide side = param[0];
            EarSide useSessionSide = param[1];

            CommunicationStatusMessage result = CommunicationStatusMessage.Success;

            try
            {
                // Progress counts two steps, one per ear. For both ears the updates are 0/2
                // (left), 1/2 (right) and then 2/2; for a single ear, progress goes from 0/2
                // straight to 2/2.
                int totalSteps = 2;
                int currentStep = 0;
                string progressMsg = string.Empty;

                if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
                {
                    progressMsg = string.Format(GetStringValueByID("4072"), (GetEarSideString(EarSide.LEFT_EAR)));
                    AsyncManager.UpdateProgress(currentStep++, totalSteps, progressMsg);

                    // The session side is passed on only for an ear it covers. For example, side
                    // BOTH_EARS with session side LEFT_EAR reads the left ear with LEFT_EAR and
                    // the right ear with NO_EARS.
                    if (useSessionSide == EarSide.LEFT_EAR || useSessionSide == EarSide.BOTH_EARS)
                    {
                        DoReadADL(EarSide.LEFT_EAR, EarSide.LEFT_EAR);
                    }
                    else
                    {
                        DoReadADL(EarSide.LEFT_EAR, EarSide.NO_EARS);
                    }
                }

                if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
                {
                    progressMsg = string.Format(GetStringValueByID("4072"), (GetEarSideString(EarSide.RIGHT_EAR)));
                    AsyncManager.UpdateProgress(currentStep++, totalSteps, progressMsg);

                    if (useSessionSide == EarSide.RIGHT_EAR || useSessionSide == EarSide.BOTH_EARS)
                    {
                        DoReadADL(EarSide.RIGHT_EAR, EarSide.RIGHT_EAR);
                    }
                    else
                    {
                        DoReadADL(EarSide.RIGHT_EAR, EarSide.NO_EARS);
                    }
                }
                AsyncManager.UpdateProgress(totalSteps, totalSteps, progressMsg);
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.GeneralFailure;
            }
            finally
            {
                // Result is set in finally, so the completion handler always gets a status, which
                // is GeneralFailure if any read threw.
                e.Result = result;
            }
        }

        /// <summary>
        /// Reads ADL for a single ear only; BOTH_EARS and NO_EARS are ignored. The read is also
        /// skipped unless the instrument object and the active product exist, the channel is
        /// connected, and the instrument is not fresh.
        /// </summary>
        private void DoReadADL(EarSide side, EarSide satisfyUseSessionSide)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return;
            }

            IRatatoskProduct instrumentObject = GetInstrumentObject(side);
            ActiveProduct activeProd = _Session.GetActiveProduct(side);
            if (instrumentObject != null && activeProd != null &&
              instrumentObject.IsChannelConnected() && !instrumentObject.IsFreshInstrument()
              )
            {
                activeProd.ReadADLFromHI(satisfyUseSessionSide);
            }
        }
        #endregion

        #region Connect Accessory code

        public event FuseWorkerCompletedEventHandler ConnectProcessCompleted;

        public ConnectionLostHandler ConnectionLostEventOverride { get; set; }

        public event EventHandler ConnectionLostEvent;

        /// <summary>
        /// Starts connecting in the background only when the private-label codes are acceptable.
        /// Otherwise ConnectProcessCompleted is raised at once on the caller's thread with
        /// GeneralFailure, and its cancel flag is false because that result is never Canceled.
        /// </summary>
        public CommunicationStatusMessage ConnectHearingInstruments()
        {
            CommunicationStatusMessage retVal = CommunicationStatusMessage.Success;

            try
            {
                if (IsPrivateLabelCodeOkay())
                {
                    AsyncManager.Run(OnConnectHearingInstruments, this.ProgressChanged, ConnectProcessCompleted, null, true);
                }
                else
                {
                    retVal = CommunicationStatusMessage.GeneralFailure;
                    // Report the process completed and the result to the UI
                    if (ConnectProcessCompleted != null)
                    {
                        ConnectProcessCompleted(this, new FuseWorkerCompletedEventArgs(retVal, null, retVal == CommunicationStatusMessage.Canceled));
                    }
                }
            }
            catch (Exception ex)
            {
                Support.ExceptionHandler.HandleException(ex);
                retVal = CommunicationStatusMessage.GeneralFailure;
            }

            return retVal;
        }

        private void OnConnectHearingInstruments(object sender, DoWorkEventArgs e)
        {
            // The session's connect state is set only after the connect attempt has produced its
            // result.
            e.Result = DoConnectHearingInstruments();
            _Session.SetCanConnect();
        }

        /// <summary>
        /// Reports whether the programs stored on one connected instrument disagree with the
        /// fitting's programs about being binaural. Programs 1 to MaximumPrograms are scanned. A
        /// program is checked only when its stored environment id is positive and an available
        /// program exists at index i-1. The first mismatch ends the scan with true.
        /// </summary>
        private bool IsBinauralEnvironmentMismatch(EarSide side)
        {
            bool binaryEnvironmentMismatch = false;

            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                ActiveProduct prod = _Session.GetActiveProduct(side);
                if (prod != null && prod.IsConnected && prod.CurrentProgram != null)
                {
                    bool isLegacyDevice = IsLegacyDevice(prod);
                    long environmentId = 0;
                    List<Fuse.Domain.Environment> environments = prod.Environments != null ? prod.Environments.Values.ToList() : null;
                    if (environments != null)
                    {
                        for ( int i = 1; i <= prod.MaximumPrograms; i++ )
                        {
                            environmentId = Convert.ToInt64(GetFittingSoftWareDataItem(side, "FittingSoftwareData.EnvironmentId", ( int )i, true));

                            if (environmentId > 0 
                                // Only check if there are enough programs available
                                && (i - 1) < prod.AvailablePrograms.Count)
                            {
                                // The device environment serves only as a gate: a stored id with
                                // no environment of that Number skips the program.
                                Fuse.Domain.Environment device = environments.Find(ev => ev.Number == environmentId);
                                Fuse.Domain.Environment fw = prod.AvailablePrograms[(int)(i - 1)].CurrentEnvironment;

                                if (device != null && fw != null)
                                {
                                    if (isLegacyDevice)
                                    {
                                            // if this is a legacy device, the NaturalDirectionality preset is deprecated from the legacy preset configuration,
                                            // we need to map the environment Id to special environment to determine, if the environment configuration matches.
                                            // For example:AllAround (Id: 2) -> MyNoiseal -> NaturalDirectionality (Id: 28)
                                            var mappedLegacyEnvironmentName = string.Empty;
                                            // Without a mapper the name stays empty, so the id
                                            // counts as not NaturalDirectionality.
                                            if (_Session.LegacyEnvironmentMapper != null)
                                            {
                                                mappedLegacyEnvironmentName = _Session.LegacyEnvironmentMapper(environmentId.ToString());                                                        ;
                                            }
                                            
                                            // A legacy mismatch arises in two cases. One is an id
                                            // other than NaturalDirectionality while the fitting
                                            // environment is all-around binaural and the needed
                                            // read side is monaural. The other is a
                                            // NaturalDirectionality id while the fitting
                                            // environment is not all-around binaural.
                                            if ((mappedLegacyEnvironmentName != "NaturalDirectionality"
                                                && DataConversions.IsAllAroundBinaural(fw)
                                                && ReadDeviceNeededSide.IsMonaural())
                                                || (mappedLegacyEnvironmentName == "NaturalDirectionality"
                                                && !DataConversions.IsAllAroundBinaural(fw)))
                                            {
                                                binaryEnvironmentMismatch = true;
                                                break;
                                            }
                                    }
                                    else
                                    {
                                        // Binaural Program
                                        bool device_isAllAroundBinaural = ( bool )GetFittingSoftWareDataItem(side, "FittingSoftwareData.IsBinauralEnvironment", i, true);

                                        // If a monaural device then no need to check because monaural iLab Analysis, for example
                                        if ((!device_isAllAroundBinaural && !ReadDeviceNeededSide.IsMonaural())
                                             || (!device_isAllAroundBinaural && ReadDeviceNeededSide.IsMonaural() && ReadDeviceNeededSide != side))
                                        {
                                            // A stored non-binaural program on an ear that is not
                                            // the single monaural read side ends the whole scan,
                                            // leaving the result false for this ear.
                                            break;
                                        }
                                        else
                                        {
                                            // We need to check the environment if it is a binaural device and it is a binaural session
                                            if (device_isAllAroundBinaural != fw.IsAllAroundBinaural() && this._Session.IsBinaural)
                                            {
                                                // If it is a monaural device but we are going to use it as a binaural device(TrialFit on Bilateral Impression)
                                                // there is no need to check if falling in this case
                                                if( device_isAllAroundBinaural || !ReadDeviceNeededSide.IsMonaural()
                                                    || ReadDeviceNeededSide != side )
                                                {
                                                    // Otherwise, in a binaural session, a stored
                                                    // binaural flag that differs from the fitting
                                                    // program is a mismatch. The exception is a
                                                    // non-binaural stored program on the monaural read
                                                    // side itself.
                                                    binaryEnvironmentMismatch = true;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                } 
                            }
                        }
                    }
                }
            }

            return binaryEnvironmentMismatch;
        }

        /// <summary>
        /// Clears the mismatch flag on both sides, then sets it only on a side that mismatches
        /// alone. If both sides or neither side mismatch, neither is flagged.
        /// </summary>
        private void CheckBinauralEnvironmentProgrammedStatus()
        {
            bool lftEnvMismatch = IsBinauralEnvironmentMismatch(EarSide.LEFT_EAR);
            bool rtEnvMismatch = IsBinauralEnvironmentMismatch(EarSide.RIGHT_EAR);

            if (this._Session.LeftInstrumentStatus.HasFlag(InstrumentStatus.BinauralEnvironmentMisMatch))
            {
                // XOR is applied only when the flag is set, because on a clear flag it would turn
                // the flag on instead of off.
                this._Session.LeftInstrumentStatus ^= InstrumentStatus.BinauralEnvironmentMisMatch;
            }
            if (this._Session.RightInstrumentStatus.HasFlag(InstrumentStatus.BinauralEnvironmentMisMatch))
            {
                this._Session.RightInstrumentStatus ^= InstrumentStatus.BinauralEnvironmentMisMatch;
            }
            if (lftEnvMismatch && !rtEnvMismatch)
            {
                this._Session.LeftInstrumentStatus |= InstrumentStatus.BinauralEnvironmentMisMatch;
            }
            if (!lftEnvMismatch && rtEnvMismatch)
            {
                this._Session.RightInstrumentStatus |= InstrumentStatus.BinauralEnvironmentMisMatch;
            }
        }

        /// <summary>
        /// Associates devices, then connects the left ear before the right and stops after the
        /// first failure. The post-connect steps (environment flags, final progress and DFS
        /// calibration side) run only on full success, while the mute preference is applied
        /// whatever the result.
        /// </summary>
        private CommunicationStatusMessage DoConnectHearingInstruments()
        {

            _CurrentConnectStep = 1;
            CommunicationStatusMessage result = this.DeviceManager.AssociateDevices(EarSide.NO_EARS);

            try
            {
                Support.Logger.LogData("*** PROGRAM INTERFACE: " + 
                    this._Session.CommDevicePreference.Value.ToString(),
                    false);
            }
            catch (Exception ex)
            {
                throw new Exception(@"Logger exception only, can be ignored...", ex);
            }

            if (result == CommunicationStatusMessage.Success)
            {
                // Both ears are held for the whole connect sequence and released in finally, so a
                // failing or throwing ConnectInstrument still releases them.
                SynchronizeHold(EarSide.BOTH_EARS);
                try
                {
                    result = ConnectInstrument(EarSide.LEFT_EAR);
                    if (result == CommunicationStatusMessage.Success)
                    {
                        result = ConnectInstrument(EarSide.RIGHT_EAR);
                    }

                    if (result == CommunicationStatusMessage.Success)
                    {
                        CheckBinauralEnvironmentProgrammedStatus();
                        AsyncManager.UpdateProgress(_ConnectTotalSteps, _ConnectTotalSteps, GetString("5315"));
                        SetNeedDfsCalibrationSide();
                    }
                    this._Session.ApplyMutePreference();
                }
                finally
                {
                    SynchronizeRelease(EarSide.BOTH_EARS);
                }
            }

            return result;
        }

        /// <summary>
        /// Missing device info, or a private label of zero or less, passes. Otherwise the label
        /// must equal the user's code; for example, 5 against a user code of 5 passes, and 5
        /// against 3 fails.
        /// </summary>
        private bool IsPrivateLabelCodeOkay(DetectedDeviceInformation? deviceInfo)
        {
            bool retVal = true;

            if (deviceInfo.HasValue)
            {
                if (deviceInfo.Value.PrivateLabel > 0)
                {
                    if (deviceInfo.Value.PrivateLabel != this._Session.UserPLCode)
                    {
                        retVal = false;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// The whole check is skipped when the session ignores private-label checks. Only products
        /// marked as private-label are checked, and the right side is checked only if the left side
        /// passed.
        /// </summary>
        private bool IsPrivateLabelCodeOkay()
        {
            bool retVal = true;

            if (!_Session.IgnorePrivateLabelCheck)
            {
                if (this._Session.ActiveProductLeft != null && this._Session.ActiveProductLeft.IsPrivateLabel)
                {
                    retVal = IsPrivateLabelCodeOkay(this.DeviceManager.LeftFullDetectedDevice);
                }

                if (retVal && (this._Session.ActiveProductRight != null) && this._Session.ActiveProductRight.IsPrivateLabel)
                {
                    retVal = IsPrivateLabelCodeOkay(this.DeviceManager.RightFullDetectedDevice);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Applies a connection state to one ear's product and then updates the session and product
        /// state that depend on it.
        /// </summary>
        private void SetConnectionStatus(EarSide side, ActiveProductState state)
        {
            var prod = _Session.GetActiveProduct(side);
            if (prod != null)
            {
                // Do this first
                ActiveProductState prvState = prod.State;

                // prvState must be read before this call changes the product state; otherwise the
                // Connected-to-Connected case below could not be detected.
                prod.SetConnectionStatus(state);

                if (state == ActiveProductState.Connected)
                {
                    if (prod.ProductStore != null)
                    {
                        // Push back to the product for binding
                        Product product = (Product)prod.ProductStore;
                        if (product != null)
                        {
                            // A product that is displayed only on connect becomes visible once its
                            // ear connects.
                            if (product.DisplayMode == ProductSelectionDisplayMode.DisplayOnConnect && !product.IsVisible)
                            {
                                product.IsVisible = true;
                            }
                        }
                    }
                }
                else
                {
                    if (state == ActiveProductState.Disconnected)
                    {
                        // On a disconnect, connecting is allowed again. The one-side flag is true
                        // only in a binaural session where exactly one ear is still connected.
                        _Session.CanConnect = true;
                        // Make sure one side is disconnected, other connected for override scenario
                        _Session.IsOneSideConnectedOneSideDisconnected =
                          _Session.IsBinaural &&
                          ((_Session.ActiveProductLeft.IsConnected &&
                          !_Session.ActiveProductRight.IsConnected) ||
                          (!_Session.ActiveProductLeft.IsConnected && _Session.ActiveProductRight.IsConnected));
                    }
                }

                // Reporting Connected again for an already connected product refreshes the
                // session-mismatch state on this ear and then on the opposite ear, but only in
                // binaural sessions.
                if (prvState == ActiveProductState.Connected && state == ActiveProductState.Connected)
                {
                    // send left side information to right side and send right information to left side
                    if (_Session.IsBinaural)
                    {
                        SetActiveProductStateForSessionMisMatch(prod, true, false);
                        Fuse.Domain.ActiveProduct activeProduct = _Session.GetActiveProduct(side == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR);
                        SetActiveProductStateForSessionMisMatch(activeProduct, true, true);
                    }
                }
            }
        }

        #region Private UI Helper Functions

        /// <summary>
        /// Refreshes an ear's calibration data and needs its active product, instrument object and
        /// a DFS program. The DFS handling runs only when the instrument holds raw DFS data. With
        /// FittedToUserSettings set, DFS is cleared when the product's DFS source is not the
        /// hearing instrument and either the dongle is the comm device or the ear has no lost wired
        /// connection. Without that flag, the MSG curve is loaded, and the source becomes NDF if
        /// any program received a curve.
        /// </summary>
        private void UpdateUICalibrationData(EarSide side)
        {
            var prod = _Session.GetActiveProduct(side);
            var rtProd = GetInstrumentObject(side);
            var dfsProg = rtProd != null ? rtProd.CreateDFSProgram() : null;
            InstrumentStatus instStatus = side == EarSide.RIGHT_EAR ? this._Session.RightInstrumentStatus : this._Session.LeftInstrumentStatus;
            if (prod != null && rtProd != null && dfsProg != null)
            {
                UpdateUICalibrationOnLineDevices(side);
                // The as cast leaves UICalibrationData null when the feature is not a double[,].
                prod.UICalibrationData = GetInstrumentFeature(side, "UICalibrationData") as double[,];

                // Update DFS display (shuld be HI or Noah, not DB, if no DFS data in this case don't change it)
                if (!string.IsNullOrEmpty(rtProd.GetRawDFSData(dfsProg)))
                {
                    // Hardware HR fitting
                    if (instStatus.HasFlag(InstrumentStatus.FittedToUserSettings))
                    {
                        // User is in Noah environment; otherwise, we have no way of finding this out
                        // Previously active: DFS source is not FromDevice
                        if ((_Session.CommDevicePreference.Value.ID == "FittingDongle:0" // See ISession.UseHwDfsCalibrationForBilateral
                            || !_WiredConnectionLostSide.ContainsSide(side))
                          && prod.SourceDFS != DFSSource.HearingInstrument)
                        {
                            // Delete DFS and let door open for implicit DFS calculators
                            rtProd.ClearDFS();
                        }
                    }
                    else
                    {
                        // Software HR fitting, need to read MSG curve
                        LoadMSGCurve(side);
                        // Store it as HR fitting which means it will be overwritten on disconnection
                        if (prod.AllPrograms.Exists(p => p.MSGCurve != null))
                        {
                            // To overwrite later if no longer in HR fitting
                            prod.SourceDFS = DFSSource.NDF;
                        }
                    }
                }
            }
        }

        #endregion

        #endregion
    }
}
