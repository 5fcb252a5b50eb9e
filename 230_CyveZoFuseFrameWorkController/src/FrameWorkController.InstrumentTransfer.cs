/*
 * Moves a fitting onto a physical hearing instrument and copies settings from one active product
 * to another when the product changes. SynchronizeTempToInstrument runs
 * OnSynchronizeTempToInstrument as a background job through AsyncManager. That job pauses
 * communication monitoring and calls SynchronizeDomainToRatatoskInstrument for each requested ear,
 * right ear first. Each call promotes the temp product, binds a fresh instrument object and writes
 * its features, program slots and Satisfy progress. TransferSettings copies between two
 * ActiveProducts: HI features (ToggleButton keys remapped between button layouts), manual
 * controls, wireless melodies and program slots paired by index. CopyManualControlFeatures writes
 * the four _NonWireless flags per ear, and SynchronizeDomainToRatatoskInstrument reads them for
 * the same ear.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Fuse.FrameWorkController
{
    public partial class FrameWorkController
    {
        /// <summary>
        /// Pushes one ear's domain product onto that ear's instrument object, reporting progress
        /// from 5 up to 98 under one log message. Satisfy values and the original VC/PB state are
        /// read from the instrument before ClearInstrument and SetInstrumentObject replace it, then
        /// written back afterwards. Any exception thrown here reaches the catch in
        /// OnSynchronizeTempToInstrument, which turns the result into GeneralFailure.
        /// </summary>
        private void SynchronizeDomainToRatatoskInstrument(EarSide side)
        {
            // Only a single ear is handled here; OnSynchronizeTempToInstrument splits a combined
            // side into one call per ear.
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return;
            }

            // The format argument is one of two string ids, chosen by ear, and the same message is
            // reused for every progress step of this ear.
            var logMessage =
                string.Format(_StringServiceManager.GetString("4065").StringValue,
                    side == EarSide.LEFT_EAR ? GetString("329") : GetString("330"));

            AsyncManager.UpdateProgress(5, logMessage);

            // A temp product must already be in the session; without it nothing has been cleared
            // or switched yet when the exception is thrown.
            if (_Session.GetTempProduct(side) == null)
            {
                throw new Exception("TempActiveProduct is not set in session");
            }

            // If the instrument was removed, but user has continued using the instrument 
            SetConnectionStatusOnTempProduct(side);

            // switch so that active product becomes temp product.
            _Session.SwitchActiveProduct(side);

            AsyncManager.UpdateProgress(10, logMessage);

            // Get "Satisfy.Progress" from hearing instrument
            var tempSatisfyProgress = GetInstrumentFeature(side, "Satisfy.Progress");

            // Get "DataLogging.SatisfyProgressPercentage" from hearing instrument
            var tempSatisfyProgressPercentage = GetInstrumentFeature(side, "DataLogging.SatisfyProgressPercentage");

            // These hold the VC and PB states to restore after the transfer; they stay false
            // unless computed below.
            var resetVC = false;
            var resetPB = false;

            // A true flag means CopyManualControlFeatures found a non-wireless source lacking that
            // control. The state is then neither computed here nor reapplied at the end.
            var volumeControlNotSupport = side == EarSide.RIGHT_EAR ? _NonWirelessNoVCSupportRight : _NonWirelessNoVCSupportLeft;
            var pushButtonNotSupport = side == EarSide.RIGHT_EAR ? _NonWirelessNoPBSupportRight : _NonWirelessNoPBSupportLeft;

            var copyFromConnectedSide = false;
            var tempAp = _Session.GetTempProduct(side); // new product temporary object
            // True only when the temp product has neither kind of multi-button support; only such
            // products get the VC/PB handling below.
            var newProductNotHaveNewButtons = !tempAp.HasMultiButtonSupport() && !tempAp.HasSinglePushButtonWithMultiButtonSupport();
            // In a binaural fitting, when this ear's active product is Connected and the opposite
            // one is Disconnected, the VC/PB preserve step is skipped.
            if (newProductNotHaveNewButtons && _Session.IsBinaural) 
            {
                copyFromConnectedSide = CopyFromConnectedSideToCorrupted(side);
            }

            // if vc or pb is not supported, we need to check current product to decide whether to preserve vc or pb value
            if (newProductNotHaveNewButtons && !copyFromConnectedSide)
            {
                // This runs before ClearInstrument and SetInstrumentObject, so
                // IsOriginalVolumeControlEnabled still reads the previous instrument's values. VC
                // is kept only if the product also has the Program4 option.
                if (!volumeControlNotSupport)
                {
                    resetVC = tempAp.HasDeviceOption(DeviceOptions.Program4) && IsOriginalVolumeControlEnabled(tempAp.EarSide);
                }

                if (!pushButtonNotSupport)
                {
                    resetPB = tempAp.IsPushButtonEnabled();
                }
            }

            // The old instrument contents are cleared before active-product notifications go out
            // for this ear.
            ClearInstrument(side);
            _Session.SendActiveProductNotifications(side);

            AsyncManager.UpdateProgress(15, logMessage);

            // Each ear has its own temp instrument object; it must have been set before this call.
            var ratatoskProduct = side == EarSide.RIGHT_EAR ? InstrumentTempRight : InstrumentTempLeft;

            if (ratatoskProduct == null)
            {
                throw new Exception("Instrument Temp Object is not set");
            }

            // The object is set up and bound before any SetInstrumentFeature call, so all the
            // writes below go to it.
            DeviceManager.SetUpInstrumentSide(ratatoskProduct, side);
            SetInstrumentObject(side, ratatoskProduct);

            // restoring "Satisfy.Progress" to hearing instrument
            if (tempSatisfyProgress != null)
            {
                // Writes back the value captured before ClearInstrument; a null capture means
                // nothing is restored.
                SetInstrumentFeature(side, "Satisfy.Progress", tempSatisfyProgress);    
            }

            // restoring "DataLogging.SatisfyProgressPercentage" to hearing instrument
            if (tempSatisfyProgressPercentage != null)
            {
                SetInstrumentFeature(side, "DataLogging.SatisfyProgressPercentage", tempSatisfyProgressPercentage);
            }

            AsyncManager.UpdateProgress(20, logMessage);

            // After SwitchActiveProduct this is the product whose features and slots are written.
            var hia = _Session.GetActiveProduct(side);
            // Satisfy.Progress is excluded from this bulk write and written in the Satisfy block
            // further down.
            SynchronizeHIFeaturesToInstrument(side, hia.HIFeatures);

            AsyncManager.UpdateProgress(40, logMessage);

            // Only accessory slot 0 is inspected. Unless its AutoProgramType is "Magnet", an extra
            // instrument program is created, using the same call that inactive auto programs get
            // below.
            if (hia.AccessoryPrograms != null && hia.AccessoryPrograms.Any())
            {
                var acessoryProgramSlot0 = hia.AccessoryPrograms[0];
                if (acessoryProgramSlot0 != null && acessoryProgramSlot0.AutoProgramType != "Magnet")
                {
                    CreateInstrumentProgram(side, 5);
                }
            }

            foreach (var slot in hia.AllSlots)
            {
                // Progress climbs by 7 for every slot, active or not. Starting from 40, five slots
                // reach 75.
                AsyncManager.UpdateProgress(AsyncManager.CurrentProgress + 7, logMessage);
                if (!slot.IsActive)
                {
                    // Disabled programs that's not auto programs won't be created on the instrument
                    // even though they are displayed in the UI.
                    // Disabled auto-programs don't have values on the slots, why they will be created on the instrument with
                    // default values.
                    if (slot.IsAutoProgram)
                    {
                        CreateInstrumentProgram(side, 5);
                    }
                    continue;
                }
                // Active slots go to the per-slot overload. Inactive non-auto slots are never
                // created on the instrument.
                SynchronizeDomainToRatatoskInstrument(side, slot);
            }

            AsyncManager.UpdateProgress(95, logMessage);

            // Satisfy is written after all features and slots.
            if (hia.IsSatisfyAvailable)
            {
                // [Satisfy.Progress] should be syncronozied before [OS.SatisfyMode]
                var satisfyProgress = hia.HIFeatures["Satisfy.Progress"];

                // restore { Satisfy.Progress } OS value from { _Session.ActiveProduct } 
                // if other correpondent opposite side instrument is not contained in _Session.TempProducts and it has active instrument (binaural right/left updating)
                var oppositeProduct = _Session.GetActiveProduct(side.GetOppositeSide());
                // When both ears are being transferred, the opposite ear still has a temp product.
                // In that case this ear keeps its own value, and the opposite product's value is
                // not used.
                if (_Session.GetTempProduct(side.GetOppositeSide()) == null && oppositeProduct != null
                    && oppositeProduct.HIFeatures.ContainsKey("Satisfy.Progress"))
                {
                    // When only this side is being replaced while the opposite side stays active
                    // with Satisfy, the progress is taken from the opposite side's active product.
                    satisfyProgress.Value = oppositeProduct.HIFeatures["Satisfy.Progress"].Value;
                }

                // The value is written and then committed. Any value taken from the opposite ear
                // also stays in this product's HIFeatures, because it was assigned on the same
                // feature object.
                SetInstrumentFeature(side, satisfyProgress);
                CommitSatisfyProgress(side);
            }

            // These three post-transfer steps run on the domain product only after the instrument
            // has received every feature and program.
            hia.SetCouplerData();

            hia.ReloadResponses();

            hia.InitializeOffValuesAfterTransfer();

            // Same condition as when resetVC/resetPB were computed, so the saved states are
            // applied only where they were actually derived.
            if (newProductNotHaveNewButtons && !copyFromConnectedSide)
            {
                if (!volumeControlNotSupport)
                {
                    hia.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.VolumeControl, resetVC);
                }

                if (!pushButtonNotSupport)
                {
                    hia.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.ManualProgramSwitch, resetPB);
                }
            }

            AsyncManager.UpdateProgress(98, logMessage);
        }

        /// <summary>
        /// Returns true only when both VC short-event features exist. A Berlin-type product counts
        /// as on if any of its four volume events is not "None". A Milano-type product counts as on
        /// if any event holds a volume value. Otherwise, both short events must be strings other
        /// than "None". For example, Berlin with all four events "None" falls through to the last
        /// check, which then also yields false.
        /// </summary>
        private bool IsOriginalVolumeControlEnabled(EarSide side)
        {
            bool originalVCfeatureOn = false;
            if (HasFeatureOnInstrument(side, "Os.VolumeUpShortEvent") && HasFeatureOnInstrument(side, "Os.VolumeDownShortEvent"))
            {
                if((IsBerlinMultiButtonSupport(side) && BerlinVCValuesNotNone(side)) || (IsMilanoMultiButtonSupport(side) && MilanoVCValuesNotNone(side)))
                {
                    originalVCfeatureOn = true;
                }
                else
                {
                    var vcUp = GetInstrumentFeature(side, "Os.VolumeUpShortEvent");
                    var vcDown = GetInstrumentFeature(side, "Os.VolumeDownShortEvent");
                    if (vcUp is string && vcDown is string && (vcUp as string) != "None" && (vcDown as string) != "None")
                    {
                        originalVCfeatureOn = true;
                    }
                }
            }
            return originalVCfeatureOn;
        }

        /// <summary>
        /// Requires all four Berlin volume events to be strings; a missing or non-string value
        /// gives false. Any single value other than "None" is enough: only VolumeDownLongEvent set
        /// to "VolumeDown" still returns true.
        /// </summary>
        private bool BerlinVCValuesNotNone(EarSide side)
        {
            bool vcFeaturesOn = false;
            var longVcDown = GetInstrumentFeature(side, "Os.VolumeDownLongEvent") as string;
            var shortVcDown = GetInstrumentFeature(side, "Os.VolumeDownShortEvent") as string;
            var shortVcUp = GetInstrumentFeature(side, "Os.VolumeUpShortEvent") as string;
            var longVcUp = GetInstrumentFeature(side, "Os.VolumeUpLongEvent") as string;
            if (longVcDown is string && shortVcDown is string && shortVcUp is string && longVcUp is string)
            {
                if (longVcDown != "None" ||
                    shortVcDown != "None" ||
                    shortVcUp != "None" ||
                    longVcUp != "None")
                {
                    vcFeaturesOn = true;
                }
            }

            return vcFeaturesOn;
        }

        /// <summary>
        /// Unlike the Berlin check, a value that is merely not "None" is not enough. One of the
        /// four events must hold a volume value per IsMultiButtonVolumeValue, so a button mapped to
        /// any other value does not count.
        /// </summary>
        private bool MilanoVCValuesNotNone(EarSide side)
        {
            bool vcFeaturesOn = false;
            var longVcDown = GetInstrumentFeature(side, "Os.VolumeDownLongEvent") as string;
            var longButton = GetInstrumentFeature(side, "Os.ButtonLongEvent") as string;
            var shortVcDown = GetInstrumentFeature(side, "Os.VolumeDownShortEvent") as string;
            var shortButton = GetInstrumentFeature(side, "Os.ButtonShortEvent") as string;
            if (longVcDown is string && longButton is string && shortVcDown is string && shortButton is string)
            {
                vcFeaturesOn = IsMultiButtonVolumeValue(longVcDown) ||
                                IsMultiButtonVolumeValue(longButton) ||
                                IsMultiButtonVolumeValue(shortVcDown) ||
                                IsMultiButtonVolumeValue(shortButton);
            }

            return vcFeaturesOn;
        }

        /// <summary>
        /// Exact, case-sensitive match against the three volume action strings; everything else,
        /// "None" included, is false.
        /// </summary>
        private bool IsMultiButtonVolumeValue(string value)
        {
            if (value == "None")
            {
                return false;
            }

            return value == "VolumeUp" || value == "VolumeDown" || value == "VolumeChange";
        }

        public bool HasMultiButtonSupport(EarSide side)
        {
            return IsMilanoMultiButtonSupport(side) || IsBerlinMultiButtonSupport(side);
        }

        /// <summary>
        /// Decided only by which event features exist on the instrument, not by their values. A
        /// product exposing all six events matches both Berlin and Milano, and callers here test
        /// Berlin first.
        /// </summary>
        public bool IsBerlinMultiButtonSupport(EarSide side)
        {
            return HasFeatureOnInstrument(side, "Os.VolumeDownLongEvent") && 
                   HasFeatureOnInstrument(side, "Os.VolumeDownShortEvent") && 
                   HasFeatureOnInstrument(side, "Os.VolumeUpShortEvent") &&
                   HasFeatureOnInstrument(side, "Os.VolumeUpLongEvent");
        }

        public bool IsMilanoMultiButtonSupport(EarSide side)
        {
            return HasFeatureOnInstrument(side, "Os.VolumeDownLongEvent") && 
                   HasFeatureOnInstrument(side, "Os.ButtonLongEvent") && 
                   HasFeatureOnInstrument(side, "Os.VolumeDownShortEvent") && 
                   HasFeatureOnInstrument(side, "Os.ButtonShortEvent");
        }

        /// <summary>
        /// True only in a binaural session for a single ear, when that ear's active product is
        /// Connected and the opposite ear's is Disconnected. BOTH_EARS and NO_EARS always give
        /// false.
        /// </summary>
        private bool CopyFromConnectedSideToCorrupted(EarSide side)
        {
            if (_Session.IsBinaural == false || side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return false;
            }

            bool bSpecialCorrupted = false;
            ActiveProduct apConnected = null;
            ActiveProduct apCorrupted = null;

            if (side == EarSide.RIGHT_EAR)
            {
                apConnected = _Session.ActiveProductRight;
                apCorrupted = _Session.ActiveProductLeft;
            }
            else
            {
                apConnected = _Session.ActiveProductLeft;
                apCorrupted = _Session.ActiveProductRight;
            }

            if (apCorrupted != null && apCorrupted.State == ActiveProductState.Disconnected &&
                    apConnected != null && apConnected.State == ActiveProductState.Connected)
            {
                bSpecialCorrupted = true;
            }

            return bSpecialCorrupted;
        }
        
        private void SynchronizeHIFeaturesToInstrument(EarSide side, Dictionary<string, Feature> features)
        {
            // These three IDs are never bulk-written; Satisfy.Progress is written separately by
            // the caller.
            foreach (var hif in features.Values.Where(f => f.ID != "DeviceCalibrationSetup"
                                                        && f.ID != "CorfigConfiguration"
                                                        && f.ID != "Satisfy.Progress"))
            {
                SetInstrumentFeature(side, hif);
            }
        }

        /// <summary>
        /// Adjusts the curve count to the power band, then hands off to the four-argument overload.
        /// With Unknown and three curves, the 50 dB curve is dropped. With All and two curves,
        /// curve 0 is duplicated as a 50 dB curve at index 1, e.g. [a, b] becomes [a, a@50dB, b],
        /// and the median input level is reset. Null gains or a combined or empty side do nothing.
        /// </summary>
        private void SetGain(EarSide side, int programIndex, CurveCollection programGains, PowerBands powerBand, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS || programGains == null)
            {
                return;
            }

            // Removals and insertions below are made on the object returned by Clone(), not on
            // programGains.
            var programGainsClone = programGains.Clone() as CurveCollection;

            if (powerBand == PowerBands.Unknown)
            {
                if (programGainsClone.Count == 3)
                {
                    var softCurve = programGainsClone.FirstOrDefault(sc => sc.SoundInputLevel == InputLevels.DB50);
                    if (softCurve != null)
                    {
                        programGainsClone.Remove(softCurve);
                    }
                }
            }
            else if (powerBand == PowerBands.All)
            {
                if (programGainsClone.Count == 2)
                {
                    var softCurve = programGainsClone[0].Clone() as SysCurve;
                    softCurve.SoundInputLevel = InputLevels.DB50;
                    programGainsClone.Insert(1, softCurve);

                    programGainsClone.SetMedianInputLevel();
                }
            }

            SetGain(side, programIndex, programGainsClone, eCurves);
        }

        /// <summary>
        /// For a Satisfy-enabled product that is not connected, copies the domain Satisfy.Progress
        /// onto the instrument only when the instrument value is 0 and the two differ. For example,
        /// instrument 0 and domain 40 writes 40, while instrument 10 and domain 40 leaves it
        /// unchanged. BOTH_EARS is handled as right, then left.
        /// </summary>
        private void UpdateSatisfyProgress(EarSide side)
        {
            if (side == EarSide.NO_EARS)
            {
                return;
            }

            if (side == EarSide.BOTH_EARS)
            {
                UpdateSatisfyProgress(EarSide.RIGHT_EAR);
                UpdateSatisfyProgress(EarSide.LEFT_EAR);

                return;
            }

            ActiveProduct apSingle = null;

            if (side == EarSide.RIGHT_EAR)
            {
                apSingle = _Session.ActiveProductRight;
            }
            else
            {
                apSingle = _Session.ActiveProductLeft;
            }

            if (apSingle != null && apSingle.IsSatisfyEnabled && !apSingle.IsConnected)
            {
                // Reads go through the product's own FrameWorkController: this variable holds the
                // instrument value, and the next one holds the domain value.
                var satisifyProgressValueDomain = (int)apSingle.FrameWorkController.GetInstrumentFeature(side, "Satisfy.Progress");
                var satisifyProgressValue = (int)apSingle.HIFeatures["Satisfy.Progress"].Value;

                if (satisifyProgressValueDomain == 0 && satisifyProgressValueDomain != satisifyProgressValue)
                {
                    //Memory fix, possible for old FLIP products having Local Registers but with no initialized satisyProgressValue
                    apSingle.FrameWorkController.SetInstrumentFeature(side, "Satisfy.Progress", satisifyProgressValue);
                }
            }
        }

        // Synchronize the running temporary instrument settings into the actual instrument.
        // Invoke the SychronizeTempToInstrument completed when done..
        private void OnSynchronizeTempToInstrument(object sender, DoWorkEventArgs e)
        {
            // Starts as failure, so any early exit through the catch reports GeneralFailure.
            var result = CommunicationStatusMessage.GeneralFailure;

            try
            {
                // The side comes from the argument that SynchronizeTempToInstrument passed to
                // AsyncManager.Run.
                var side = (EarSide)e.Argument;

                // Monitoring is paused for both ears whatever side is transferred, and the finally
                // block resumes it even after an exception.
                PauseCommunicationMonitoring(EarSide.BOTH_EARS);

                if (side.ContainsSide(EarSide.RIGHT_EAR))
                {
                    SynchronizeDomainToRatatoskInstrument(EarSide.RIGHT_EAR);
                }

                if (side.ContainsSide(EarSide.LEFT_EAR))
                {
                    SynchronizeDomainToRatatoskInstrument(EarSide.LEFT_EAR);
                }

                // The turn-off flag is cleared before DisableE2E and checked first, so a run that
                // disables E2E never also enables classifier sync.
                IE2EService e2eService = new ServiceFactoryBasicImpl(_Session, null).GetE2EService();
                if (e2eService != null && _NeedToTurnE2EOff)
                {
                    _NeedToTurnE2EOff = false;
                    e2eService.DisableE2E();
                }
                else if (e2eService != null && _Session.IsE2EEnabledFittingInProgress())
                {
                    e2eService.EnableClassifierSync();
                }

                // Success is set here, but an exception in any later step still lands in the catch
                // and resets the result to GeneralFailure, even though progress 100 was already
                // reported.
                _Session.BassController.Initialize(side, false);
                result = CommunicationStatusMessage.Success;
                AsyncManager.UpdateProgress(100, GetString("7868"));
                _Session.SendActiveProductModeandActivatedEvent(side);

                // Synchronize bilateral programs
                _Session.SynchronizePrograms();

                // With a BOTH_EARS argument this check is always false, so binaural features are
                // updated only on single-ear transfers.
                if (CopyFromConnectedSideToCorrupted(side))
                {
                    _Session.UpdateBinauralFeatures(side, false);
                }
                	
                UpdateAccessoriesAfterTransfer();
                UpdateSatisfyProgress(side);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                result = CommunicationStatusMessage.GeneralFailure;
            }
            finally
            {
                // The completed handler given to AsyncManager.Run reads this result.
                e.Result = result;
                ResumeCommunicationMonitoring(EarSide.BOTH_EARS);
                // No need to call SynchronizeTempToInstrumentCompleted. It will be triggered by AsyncManger.RunWorkerAsync
            }
        }

        /// <summary>
        /// Public entry point; the work runs through AsyncManager with ProgressChanged and
        /// SynchronizeTempToInstrumentCompleted as callbacks.
        /// </summary>
        public void SynchronizeTempToInstrument(EarSide side)
        {
            AsyncManager.Run(OnSynchronizeTempToInstrument, ProgressChanged, SynchronizeTempToInstrumentCompleted, side, false);
        }

        /// <summary>
        /// Creates and initially fits a product for one ear and attaches its supported accessories.
        /// On any exception it hands the error to ExceptionHandler and returns null, so callers
        /// must check. The instrument object passed by ref is not returned to the caller.
        /// </summary>
        private ActiveProduct CreateActiveProductForSide(EarSide side, Product product)
        {
            ActiveProduct ap = null;

            try
            {
                IRatatoskProduct ratatoskProduct = null;
                ap = CreateActiveProduct(side, product, ref ratatoskProduct, true);
                ap.InitialFit();
                ap.Accessories = new FuseAccessories(product.SupportedAccessories);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                ap = null;
            }

            return ap;
        }

        /// <summary>
        /// Does nothing unless both products are non-null. The step order is fixed: empty programs
        /// are removed, then manual controls, HI features, wireless melodies, program-level
        /// features, the BTE VC override, InitFreeManager and Satisfy settings. Manual controls are
        /// copied only in Classic mode and when not loading from host.
        /// </summary>
        private void TransferSettings(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc != null && apDest != null)
            {
                RemoveEmptyPrograms(apSrc, apDest);

                // If loading a session from host, then skip this step because the values in apSrc aren't valid
                if (!_Session.IsLoadingFromHost && _Session.ClientFittingMode == ClientFittingMode.Classic)
                {
                    CopyManualControlFeatures(apSrc, apDest);
                }

                CopyHIFeatures(apSrc, apDest);
                SynchronizeWirelessBeeps(apSrc, apDest);
                CopyProgramLevelFeatures(apSrc, apDest);

                // Because this runs after the program-level copy, VolumeControl ends up true on
                // every destination program when the source VC is enabled.
                if (_Session.ClientFittingMode == ClientFittingMode.Classic && apDest.ProductStore.AidType == AidTypes.BTE && 
                    apDest.HasDeviceOption(DeviceOptions.Program4) && apSrc.GetVCState() == VCState.Enabled)
                {
                    apDest.SetHiFeatureOnAllPrograms<bool>("VolumeControl", true);
                }

                CopyInitFreeManagerValue(apSrc, apDest);

                CopyOther(apSrc, apDest);
            }
        }

        /// <summary>
        /// Only between two wireless products. Destination melodies that the source also has are
        /// skipped until a destination melody missing from the source is found. From then on, that
        /// one and every later melody, in the dictionary's enumeration order, receive the source's
        /// first melody. If the source has no melody at all, the method returns without copying
        /// anything.
        /// </summary>
        private void SynchronizeWirelessBeeps(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || !apSrc.IsWireless || apDest == null || !apDest.IsWireless)
            {
                return;
            }

            var bRemoveMelodyMelF001 = false;
            Feature featureSrc = null;
            foreach (var f in apDest.HIFeatures.Values)
            {
                if (f.UICategory != "WirelessMelody" || !(f is MelodyFeature) || (apSrc.HIFeatures.ContainsKey(f.ID) && !bRemoveMelodyMelF001)) continue;

                if (featureSrc == null)
                {
                    bRemoveMelodyMelF001 = true;
                    featureSrc = apSrc.HIFeatures.Values.FirstOrDefault(hf => hf.UICategory == "WirelessMelody" && hf is MelodyFeature);
                    if (featureSrc == null)
                    {
                        return;
                    }
                }

                if(featureSrc != null)
                    CopyFeatureValue(featureSrc, f);
            }
        }

        /// <summary>
        /// Only the Off state is carried over; a source that is not Off leaves the destination
        /// unchanged.
        /// </summary>
        private void CopyInitFreeManagerValue(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null)
                return;
            if (apSrc.InitFreeManager == null || apDest.InitFreeManager == null)
                return;
            if (apSrc.InitFreeManager.IsValueOff())
                apDest.InitFreeManager.SetValueToOff();
        }

        private void CopyOther(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // Duration and per-day values move only when both products have Satisfy enabled.
            if (apSrc.IsSatisfyEnabled && apDest.IsSatisfyEnabled)
            {
                apDest.SatisfyDurationPeriod = apSrc.SatisfyDurationPeriod;
                apDest.SatisfyPerDay = apSrc.SatisfyPerDay;
            }
        }

        private void CopyProgramLevelFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // Program display names are copied only when both products have the same MFI support
            // level. toLegacy is true when the AllAroundIds differ and is passed for normal
            // programs only; accessory programs use the default false.
            var copySatisfy = apSrc.IsSatisfyEnabled && apDest.IsSatisfyEnabled;

            bool bMFISupportLevelSame = false;
            if (apSrc.ProductStore.MFISupportLevel == apDest.ProductStore.MFISupportLevel)
                bMFISupportLevelSame = true;

            bool toLegacy = apSrc.AllAroundId != apDest.AllAroundId;
            
            TransferPrograms(apSrc.AvailablePrograms, apDest.AvailablePrograms, copySatisfy, bMFISupportLevelSame, toLegacy);
            TransferPrograms(apSrc.AccessoryPrograms, apDest.AccessoryPrograms, copySatisfy, bMFISupportLevelSame);
        }

        /// <summary>
        /// True only for a legacy product whose AllAroundId is "Basic", whose "Basic" environment
        /// exists with a non-null feature set, and whose features lack "NaturalDirectionality". A
        /// null feature set gives false.
        /// </summary>
        private bool IsLegacyNoBassProduct(ActiveProduct ap)
        {
            if (ap == null || !ap.IsAllAroundLegacy || ap.AllAroundId != "Basic" || 
                ap.Environments == null || !ap.Environments.ContainsKey("Basic"))
            {
                return false;
            }

            var environment = ap.Environments["Basic"];
            return (environment.Features != null && !environment.Features.ContainsKey("NaturalDirectionality"));
        }

        /// <summary>
        /// Picks the destination environment for a source slot's environment, and only available
        /// ones count. "Basic" prefers "NaturalDirectionality". Otherwise the same ID is tried.
        /// "NaturalDirectionality" falls back to "Basic". For example, a "Basic" source with no
        /// available "NaturalDirectionality" destination gets the destination's "Basic". Null is
        /// returned when nothing matches or the source slot has no environment.
        /// </summary>
        private Environment GetAvailableEnvironmentForLegacy(ProgramSlot slotSrc, ProgramSlot slotDest)
        {
            Environment environmentDest = null;

            if (slotSrc == null || slotDest == null || slotSrc.Program == null || slotSrc.Program.Environment == null)
            {
                return environmentDest;
            }

            Environment environmentSrc = slotSrc.Program.Environment;

            if (environmentSrc == null)
            {
                return environmentDest;
            }

            if (environmentSrc.ID == "Basic")
            {
                environmentDest = slotDest.Environments.Find(ev => 
                    ev.ID == "NaturalDirectionality" && ev.IsAvailable);
            }

            if (environmentDest == null)
            {
                environmentDest = slotDest.Environments.Find(ev => ev.ID == environmentSrc.ID && ev.IsAvailable);
            }

            if (environmentDest == null && environmentSrc.ID == "NaturalDirectionality")
            {
                environmentDest = slotDest.Environments.Find(ev => ev.ID == "Basic" && ev.IsAvailable);
            }

            return environmentDest;
        }

        private void CopyMultiButtonFeatures(Feature featureSrc, ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (featureSrc == null || apDest == null || apSrc == null)
            {
                return;
            }

            // Berlin is tested before Milano, so a product matching both is treated as Berlin.
            var srcType = IsBerlinMultiButtonSupport(apSrc.EarSide) ? MultiButtonTypes.Berlin : IsMilanoMultiButtonSupport(apSrc.EarSide) ? MultiButtonTypes.Milano : MultiButtonTypes.None;
            var destType = IsBerlinMultiButtonSupport(apDest.EarSide) ? MultiButtonTypes.Berlin : IsMilanoMultiButtonSupport(apDest.EarSide) ? MultiButtonTypes.Milano : MultiButtonTypes.None;
            string sKey = string.Empty;

            // Matching layouts copy by the same ID. Berlin up-events map to Milano button events
            // and back, and other IDs keep their own ID. When the source is None and the
            // destination is not, sKey stays empty and nothing is copied.
            if ((srcType == MultiButtonTypes.None && destType == MultiButtonTypes.None) || srcType == destType)
            {
                sKey = featureSrc.ID;
                
            }
            else if (srcType == MultiButtonTypes.Berlin)
            {
                switch (featureSrc.ID)
                {
                    case "Os.VolumeUpShortEvent":
                        {
                            sKey = "Os.ButtonShortEvent";
                            break;
                        }
                    case "Os.VolumeUpLongEvent":
                        {
                            sKey = "Os.ButtonLongEvent";
                            break;
                        }
                    default:
                        {
                            sKey = featureSrc.ID;
                            break;
                        }
                }
            }
            else if (srcType == MultiButtonTypes.Milano)
            {
                switch (featureSrc.ID)
                {
                    case "Os.ButtonShortEvent":
                        {
                            sKey = "Os.VolumeUpShortEvent";
                            break;
                        }
                    case "Os.ButtonLongEvent":
                        {
                            sKey = "Os.VolumeUpLongEvent";
                            break;
                        }
                    default:
                        {
                            sKey = featureSrc.ID;
                            break;
                        }
                }
            }

            // The value is copied only if the destination actually has a feature under the chosen
            // key.
            if (!string.IsNullOrEmpty(sKey) && apDest.HIFeatures.ContainsKey(sKey))
            {
                var featureDest = apDest.HIFeatures[sKey];
                CopyFeatureValue(featureSrc, featureDest);
            }
        }

        private void CopyHIFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // These three IDs are never copied between products. ToggleButton features go through
            // the multi-button key mapping; all others copy only to the same ID.
            var srcFeatures = apSrc.HIFeatures.Values.
                Where(f => f.ID != "DeviceCalibrationSetup" &&
                           f.ID != "CorfigConfiguration" &&
                           f.ID != "VentConfiguration").ToList();

            foreach (var featureSrc in srcFeatures)
            {
                if (featureSrc.UICategory != null && featureSrc.UICategory == "ToggleButton")
                {
                    CopyMultiButtonFeatures(featureSrc, apSrc, apDest);
                }
                else if (apDest.HIFeatures.ContainsKey(featureSrc.ID))
                {
                    var featureDest = apDest.HIFeatures[featureSrc.ID];
                    CopyFeatureValue(featureSrc, featureDest);
                }
            }
        }

        /// <summary>
        /// A product counts as having a push button through the PushButton option or any
        /// multi-button support; a null product gives false.
        /// </summary>
        private bool HasPushButtonSupported(ActiveProduct ap)
        {
            bool bSupport = false;
            if (ap != null)
            {
                if (ap.HasDeviceOption(DeviceOptions.PushButton) || ap.HasMultiButtonSupport())
                    bSupport = true;
            }
            return bSupport;
        }

        /// <summary>
        /// Both flags for the source ear are cleared first and then set again only for a
        /// non-wireless source lacking the control. SynchronizeDomainToRatatoskInstrument later
        /// reads them. VC: when both products have Program4, the source state is copied; otherwise
        /// the destination VC is enabled exactly when the destination has Program4. PB follows the
        /// same pattern with push-button support.
        /// </summary>
        private void CopyManualControlFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // { Transfer : Legacy(Volume Control Desabled -> Volume Control Enabled) }, In this case legacy copy (vc : on(last) -> off) manual control
            // RESET VC PB FLAG BECAUSE MANUAL CONTROL COPY NEEDED HERE
            // Volume Control
            ResetNonWirelessFlagsForSide(apSrc.EarSide, false);
            if (apSrc.HasDeviceOption(DeviceOptions.Program4) && apDest.HasDeviceOption(DeviceOptions.Program4))
            {
                apDest.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.VolumeControl, apSrc.IsVolumeControlEnabled());
            }
            else
            {
                // source = no manual 
                apDest.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.VolumeControl, apDest.HasDeviceOption(DeviceOptions.Program4));
                // set NonWireless which doesn't have manual control
                if (apSrc.IsWireless == false && !apSrc.HasDeviceOption(DeviceOptions.Program4))
                {
                    SetNonWirelessNoVCSupport(apSrc.EarSide, true);
                }
            }

            // Push Button
            if (HasPushButtonSupported(apSrc) && HasPushButtonSupported(apDest))
            {
                apDest.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.ManualProgramSwitch, apSrc.IsPushButtonEnabled());
            }
            else
            {
                // source = no manual 
                apDest.EnableOrDisableHearingInstrumentControls(PediatricHIFeatures.ManualProgramSwitch, HasPushButtonSupported(apDest));
                // set NonWireless which doesn't have manual control
                if (apSrc.IsWireless == false && !HasPushButtonSupported(apSrc))
                {
                    SetNonWirelessNoPBSupport(apSrc.EarSide, true);
                }
            }
        }

        /// <summary>
        /// Writes the PB and VC flags of one ear together; BOTH_EARS and NO_EARS change nothing.
        /// </summary>
        private void ResetNonWirelessFlagsForSide(EarSide side, bool value)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                _NonWirelessNoPBSupportRight = value;
                _NonWirelessNoVCSupportRight = value;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                _NonWirelessNoPBSupportLeft = value;
                _NonWirelessNoVCSupportLeft = value;
            }
        }

        /// <summary>
        /// Sets only the VC flag for one ear; other side values are ignored.
        /// </summary>
        private void SetNonWirelessNoVCSupport(EarSide side, bool value)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                _NonWirelessNoVCSupportRight = value;
            }
            else if ( side == EarSide.LEFT_EAR)
            {
                _NonWirelessNoVCSupportLeft = value;
            }
        }

        /// <summary>
        /// Sets only the PB flag for one ear; other side values are ignored.
        /// </summary>
        private void SetNonWirelessNoPBSupport(EarSide side, bool value)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                _NonWirelessNoPBSupportRight = value;
            }
            else if (side == EarSide.LEFT_EAR)
            {
                _NonWirelessNoPBSupportLeft = value;
            }
        }

        /// <summary>
        /// Pairs slots by index and skips null or not HI-enabled sources, indexes beyond the
        /// destination, and null or unavailable destinations. With four source slots and three
        /// destination slots, the fourth source slot is skipped. IsTransferInProgress stays true
        /// for the whole loop and is cleared in finally, even on exception.
        /// </summary>
        private void TransferPrograms(ProgramSlots slotsSrc, ProgramSlots slotsDest,
            bool satisfyEnabled, bool copyProgramDisplayName, bool toLegacy = false)
        {
            IsTransferInProgress = true;
            
            try
            {
                foreach (ProgramSlot slotSrc in slotsSrc)
                {
                    if (slotSrc == null || !slotSrc.IsHIEnabled )
                    {
                        continue;
                    }

                    int i = slotsSrc.IndexOf(slotSrc);
                    
                    if (i >= slotsDest.Count)
                    {
                        continue;
                    }

                    ProgramSlot slotDest = slotsDest[i];
                    if (slotDest == null || !slotDest.IsAvailable)
                    {
                        continue;
                    }

                    TransferProgram(slotSrc, slotDest, satisfyEnabled, copyProgramDisplayName, toLegacy);
                }
            }
            finally
            {
                IsTransferInProgress = false;
            }
        }

        /// <summary>
        /// True only while TransferPrograms is running its slot loop.
        /// </summary>
        public bool IsTransferInProgress { get; set; }
    }
}
