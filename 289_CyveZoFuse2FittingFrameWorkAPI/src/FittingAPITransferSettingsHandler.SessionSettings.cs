/*
 * Carries per-ear session settings from a source active product into a temporary destination
 * product during a settings transfer, and decides whether ear-to-ear synchronization stays on
 * afterwards. TransferSessionSettingsToTemp is the per-pair entry point. It first prunes
 * destination programs that have no source counterpart. On a normal side it then copies LED, HI
 * features, Satisfy, beeps, program-level features, other settings and vent features. On the CROS
 * transmitter side it moves real programs and pulls volume limits and LED pattern from the sibling
 * ear. SetE2EStatusOnTempProducts decides ear-to-ear and pushes program sync, reading shared
 * handler fields (transfer type, legacy flag, transmitter sides, temp and session products per
 * ear) that must already be set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        /// <summary>
        /// Writes the product's hands-free flag into the own-voice-pickup property of that side's
        /// main program. It does so only when an active product exists and its store reports
        /// hands-free support; a null product or store falls back to false. A missing program or
        /// property skips the write through the null-conditional calls.
        /// </summary>
        private void SetHandsFreeEnabledOnDevice(EarSide side)
        {
            var ap = this.Session.GetActiveProduct(side);
            var handsFreeSupported = ap == null ? (bool?)null : ap.ProductStore?.IsHandsFreeSupported;
            if (handsFreeSupported ?? false)
            {
                this.DevicePrograms.GetMainProgram(side)?.GetProperty("Os.IsMFIV2OwnVoicePickupEnabled")?.Set(ap.HandsFreeEnabled);
            }
        }
        /// <summary>
        /// Decides whether ear-to-ear must be turned off, keeps that in _NeedToTurnE2EOff and also
        /// records directionality restrictions. It writes the inverse into the session flag, then
        /// sets program sync on the temp products.
        /// </summary>
        private void SetE2EStatusOnTempProducts(ActiveProduct apRight, ActiveProduct apLeft)
        {
            // Despite its name, this is true for NonCrosToCros and CrosToCrosWithTxSwap; those two
            // types skip the per-product availability checks below.
            bool isCrosToCros = (_CrosTransferSettingsType == CrosTransferSettingsType.NonCrosToCros) || (_CrosTransferSettingsType == CrosTransferSettingsType.CrosToCrosWithTxSwap);

            if (_IsLegacyTransfer)
            {
                // Legacy transfers decide only from the legacy session products, ignoring the
                // current session flag.
                _NeedToTurnE2EOff = IsLegacyWithE2ESetOff();
            }
            else
            {
                // Here ear-to-ear is forced off only when it is currently disabled but available
                // and the type is not one of the two above. For example, CrosToNonCros with
                // session ear-to-ear off and available gives true.
                _NeedToTurnE2EOff = !isCrosToCros && !this.Session.IsEarToEarEnabled && EarToEarHandler.IsEarToEarAvailable();
            }

            _DstDirectionalityRestrictions = HaveDirectionalityRestrictions(apRight, apLeft);

            if (!isCrosToCros)
            {
                if (apRight != null)
                {
                    // The OR accumulates, so a single temp product without ear-to-ear availability
                    // forces it off even when the step above left it on; a missing ear adds
                    // nothing.
                    _NeedToTurnE2EOff |= !TransferEarToEar.IsE2EAvailableInTempProduct(apRight);
                }
                if (apLeft != null)
                {
                    _NeedToTurnE2EOff |= !TransferEarToEar.IsE2EAvailableInTempProduct(apLeft);
                }
            }

            // The session flag is overwritten with the decision, so a previously enabled session
            // ends up disabled whenever any check above demanded it.
            this.Session.IsEarToEarEnabled = !_NeedToTurnE2EOff;

            // CROS->BICROS.
            if (this.Session.IsBinaural && !_NeedToTurnE2EOff)
            {
                // In a binaural session that keeps ear-to-ear, a transfer from a forced CROS
                // fitting to non-CROS may lack one temp product. In that case the missing side
                // falls back to its session product, so both ears get program sync, and the
                // general call below is skipped.
                if (_TempRightActiveProduct == null || _TempLeftActiveProduct == null)
                {
                    if (_IsCrosToNonCrosTransfer && this.IsTransferFromForcedCrosFitting())
                    {
                        var apRightToSetActiveProgram = _TempRightActiveProduct != null ? (_TempRightActiveProduct as ActiveProduct) : (_TempRightSessionActiveProduct as ActiveProduct);
                        var apLeftToSetActiveProgram = _TempLeftActiveProduct != null ? (_TempLeftActiveProduct as ActiveProduct) : (_TempLeftSessionActiveProduct as ActiveProduct);
                        TransferEarToEar.SetTempProgramSync(apRightToSetActiveProgram, apLeftToSetActiveProgram, !_NeedToTurnE2EOff);
                        return;
                    }
                }
            }
            // The default path syncs programs on the products passed in, either of which may be
            // null.
            TransferEarToEar.SetTempProgramSync(apRight, apLeft, !_NeedToTurnE2EOff);
        }
        /// <summary>
        /// True when the ear-to-ear handler reports directionality restrictions for either ear;
        /// null products are passed straight to it.
        /// </summary>
        private bool HaveDirectionalityRestrictions(ActiveProduct apRight, ActiveProduct apLeft)
        {
            return (this.EarToEarHandler.HasDirectionalityRestrictions(apRight) || this.EarToEarHandler.HasDirectionalityRestrictions(apLeft));
        }
        /// <summary>
        /// Yields the recorded "available but off" flag only for a legacy transfer where both
        /// session products exist and are wireless. Any other case returns false, so this check
        /// alone never turns ear-to-ear off.
        /// </summary>
        private bool IsLegacyWithE2ESetOff()
        {
            if (!_IsLegacyTransfer || _TempRightSessionActiveProduct == null || _TempLeftSessionActiveProduct == null)
            {
                return false;
            }
            if (_TempRightSessionActiveProduct != null && !_TempRightSessionActiveProduct.IsWireless)
            {
                return false;
            }
            if (_TempLeftSessionActiveProduct != null && !_TempLeftSessionActiveProduct.IsWireless)
            {
                return false;
            }
            return _LegacyE2EAvailableButOff;
        }
        internal async Task TransferSessionSettingsToTemp(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // Returns early when either product is missing, since both are dereferenced below.
            if (apSrc == null || apDest == null)
                return;

            // Pruning runs first so every later copying step sees a destination program list
            // aligned with the source.
            RemoveEmptyPrograms(apSrc, apDest);

            // A side that is not the CROS transmitter gets the full copy. Order matters: CopyOther
            // reads the destination's IsSatisfyEnabled after SynchronizeSatisfyEnabled may have
            // switched it on.
            if (!this.IsSrcOrDestCrosTxDevice(apSrc.EarSide))
            {
                SynchronizeLEDLightPattern(apSrc, apDest);

                CopyHIFeatures(apSrc, apDest);

                SynchronizeSatisfyEnabled(apSrc, apDest);
                SynchronizeWirelessBeeps(apSrc, apDest);
                await CopyProgramLevelFeaturesToTemp(apSrc, apDest);

                CopyOther(apSrc, apDest);

                CopyVentFeatures(apSrc, apDest);
            }
            else
            {
                // Inside this branch the transmitter test above is already true, so the flag takes
                // the destination's Satisfy state.
                bool isCrosOrTxFitting = this.IsSrcOrDestCrosTxDevice(apSrc.EarSide) ? (apDest).IsSatisfyEnabled : apSrc.IsSatisfyEnabled && (apDest).IsSatisfyEnabled;
                bool copyProgramDisplayName = ShouldCopyProgramDisplayName(apSrc, apDest);
                await TransferRealProgramsToTemp(apSrc, apDest, isCrosOrTxFitting, copyProgramDisplayName);

                // Volume limits and LED pattern are taken from the sibling ear only when the CROS
                // status changes in one direction or the other.
                if (_CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToNonCros) || _CrosTransferSettingsType.Equals(CrosTransferSettingsType.NonCrosToCros))
                {
                    SynchronizeVolumeIfNeeded(apDest);
                    SynchronizeLEDLightPatternToRx(apDest);
                }
            }
        }

        /// <summary>
        /// In binaural sessions, copies the LED pattern onto the destination from the opposite
        /// ear's temp product, or else its session product. For CrosToNonCros the sibling is the
        /// side opposite the original transmitter and the copy always happens. For other types the
        /// sibling is opposite apDest, and the copy happens only when the destination supports CROS
        /// transmitting.
        /// </summary>
        private void SynchronizeLEDLightPatternToRx(ActiveProduct apDest)
        {
            if (apDest?.ProductStore == null || !_SessionHandler.IsBinaural)
            {
                return;
            }

            ActiveProduct siblingApDest = (_CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToNonCros)
                ? GetTempOrSessionProductForSide(_OriginalSessionTxSide.ReturnOppositeSide())
                : GetTempOrSessionProductForSide(apDest.EarSide.ReturnOppositeSide())) as ActiveProduct;

            if (siblingApDest?.ProductStore != null)
            {
                if ((this._CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToNonCros) ||
                     apDest.ProductStore.IsCrosTxSupported))
                {
                    apDest.LEDLightPattern = siblingApDest.LEDLightPattern;
                }
            }
        }

        /// <summary>
        /// Copies the LED pattern only when both stores exist and both support LED patterns;
        /// otherwise the destination keeps its own pattern.
        /// </summary>
        private void SynchronizeLEDLightPattern(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc?.ProductStore == null || apDest?.ProductStore == null)
            {
                return;
            }

            if (apDest.ProductStore.IsLEDLightPatternSupported && apSrc.ProductStore.IsLEDLightPatternSupported)
            {
                apDest.LEDLightPattern = apSrc.LEDLightPattern;
            }
        }

        /// <summary>
        /// In binaural sessions, copies the maximum volume increase and decrease limits from the
        /// opposite ear onto apDest. The condition on the pair reduces to: not a CROS-capable pair,
        /// or the destination supports CROS transmitting. A destination in a CROS pair that lacks
        /// transmitter support therefore keeps its own limits.
        /// </summary>
        private void SynchronizeVolumeIfNeeded(ActiveProduct apDest)
        {
            if (apDest?.ProductStore == null || !_SessionHandler.IsBinaural)
            {
                return;
            }

            var siblingApDest = (GetTempOrSessionProductForSide(apDest.EarSide.ReturnOppositeSide())) as ActiveProduct;
            if (siblingApDest?.ProductStore != null)
            {
                var areCrosSupported = CrosHandler.AreCrosSupportedDevices(siblingApDest?.ProductStore, apDest.ProductStore);
                if (!areCrosSupported || (areCrosSupported && apDest.ProductStore.IsCrosTxSupported))
                {
                    SynchronizeVolumeOnSides(siblingApDest, apDest, "MaxVolIncreaseHI");
                    SynchronizeVolumeOnSides(siblingApDest, apDest, "MaxVolDecreaseHI");
                }
            }
        }

        /// <summary>
        /// The value flows from SyncToActiveProduct, the sibling, into apDest's matching feature,
        /// whatever the local names suggest. Only the two volume-limit IDs are accepted and any
        /// other ID returns at once. Nothing changes when either feature is missing or the
        /// sibling's value is null.
        /// </summary>
        private void SynchronizeVolumeOnSides(ActiveProduct SyncToActiveProduct, ActiveProduct apDest, string featureId)
        {
            if (featureId != "MaxVolIncreaseHI" && featureId != "MaxVolDecreaseHI")
            {
                return;
            }

            var syncFromFeature = apDest.Features.FirstOrDefault(f => f != null && f.FeatureID == featureId);
            var syncToFeature = SyncToActiveProduct.Features.FirstOrDefault(f => f != null && f.FeatureID == featureId);
            if (syncFromFeature != null && syncToFeature != null && syncToFeature.FeatureValue != null)
            {
                syncFromFeature.FeatureValue = syncToFeature?.FeatureValue;
            }
        }

        /// <summary>
        /// Prefers the temp product for the side and falls back to the session product, which may
        /// itself be null; any side other than Left or Right yields null.
        /// </summary>
        private IActiveProduct GetTempOrSessionProductForSide(EarSide earSide)
        {
            if (earSide == EarSide.Left)
            {
                return _TempLeftActiveProduct == null
                    ? (_TempLeftSessionActiveProduct == null ? null : _TempLeftSessionActiveProduct)
                    : _TempLeftActiveProduct;
            }
            else if (earSide == EarSide.Right)
            {
                return _TempRightActiveProduct == null
                    ? _TempRightSessionActiveProduct
                    : _TempRightActiveProduct;
            }

            return null;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the result is true when both stores exist and
        /// agree on MFI support, or when both sides agree on BLE status. For example, stores that
        /// differ in MFI support still give true when both sides are BLE devices.
        /// </summary>
        private bool ShouldCopyProgramDisplayName(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null)
            {
                return false;
            }

            // Set program display name in Fuse only if source and destination are the same type (Am remote and RDK remote)
            return apSrc.ProductStore != null && apDest.ProductStore != null && apSrc.ProductStore.IsMFISupported == apDest.ProductStore.IsMFISupported ||
                   (this.DeviceSession.IsBLEDevice(apSrc.EarSide) == this.DeviceSession.IsBLEDevice(apDest.EarSide));
        }

        /// <summary>
        /// Only ever switches Satisfy on: an enabled source sets it on a destination where Satisfy
        /// is available, while a disabled source leaves the destination unchanged. Legacy transfers
        /// and the CROS transmitter side are skipped.
        /// </summary>
        private void SynchronizeSatisfyEnabled(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null || _IsLegacyTransfer || this.IsSrcOrDestCrosTxDevice(apSrc.EarSide))
                return;

            if (apSrc.IsSatisfyEnabled && apDest.IsSatisfyAvailable)
                apDest.IsSatisfyEnabled = apSrc.IsSatisfyEnabled;
        }

        /// <summary>
        /// Identifies the transmitter in a CROS change. That is the original transmitter side for
        /// CROS-to-non-CROS, or the new forced transmitter side for NonCrosToCros. Every other
        /// transfer type returns false.
        /// </summary>
        private bool IsSrcOrDestCrosTxDevice(EarSide srcSide)
        {
            return (_IsCrosToNonCrosTransfer && _OriginalSessionTxSide == srcSide) ||
                   (_CrosTransferSettingsType.Equals(CrosTransferSettingsType.NonCrosToCros) && _NewForcedCrosTxSide == srcSide);
        }

        /// <summary>
        /// Copies FTC-category melody (beep) features between wireless products. It is skipped for
        /// a transmitter swap, for missing or non-wireless products, a null destination feature
        /// list, or the transmitter side. Destination features outside the FTC category or not of
        /// melody type are left alone.
        /// </summary>
        private void SynchronizeWirelessBeeps(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (_CrosTransferSettingsType == CrosTransferSettingsType.CrosToCrosWithTxSwap ||
                apSrc == null || !apSrc.IsWireless || apDest == null || !apDest.IsWireless || apDest.Features == null ||
                this.IsSrcOrDestCrosTxDevice(apSrc.EarSide))
            {
                return;
            }

            foreach (Feature featureDest in apDest.Features)
            {
                if (featureDest.UICategory != UICategories.FTC)
                {
                    continue;
                }

                if (featureDest is MelodyFeature)
                {
                    Feature meSrcFeature = null;
                    // A source melody feature is picked by category only when no source feature
                    // shares the destination feature's ID. The value is copied from that pick, and
                    // when none exists the whole method returns, leaving later destination
                    // features untouched.
                    if ((apSrc.Features.FirstOrDefault(f => f != null && f.FeatureID == featureDest.FeatureID)) == null)
                    {
                        meSrcFeature = apSrc.Features.FirstOrDefault(f => f.UICategory == UICategories.FTC && f is MelodyFeature);
                        if (meSrcFeature == null)
                        {
                            return;
                        }
                    }

                    if (meSrcFeature != null)
                    {
                        TransferFeatures.CopyFeatureValue(meSrcFeature, featureDest);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same pruning to the regular and the accessory program lists; both products
        /// must be non-null, which the caller guarantees.
        /// </summary>
        private void RemoveEmptyPrograms(ActiveProduct apSrc, ActiveProduct apDest)
        {
            RemoveEmptyPrograms(apSrc.AvailablePrograms, apDest.AvailablePrograms);
            RemoveEmptyPrograms(apSrc.AccessoryPrograms, apDest.AccessoryPrograms);
        }
        /// <summary>
        /// Walks the destination backwards, pairing each entry with the source entry at the same
        /// position, and only collects removals so indices stay valid during the scan. A
        /// destination entry is collected when the matching source slot is null, or when it is a
        /// default-environment telecoil program and the source has no telecoil program. It is also
        /// collected when it lies beyond the source's length, unless it is a
        /// bidirectional-communication or quick-adjust program.
        /// </summary>
        private void RemoveEmptyPrograms(List<Program> programsSrc, List<Program> programsDest)
        {
            if (programsSrc == null || programsDest == null)
                return;

            var toRemove = new List<IProgram>();

            for (var i = programsDest.Count - 1; i >= 0; i--)
            {
                var pDest = programsDest[i];

                if (i < programsSrc.Count)
                {
                    var pSrc = programsSrc[i];
                    if (pDest != null && pSrc == null)
                        toRemove.Add(pDest);

                    if (programsSrc.Find(p => p.ProgramIndex == (int)ProgramIndex.Telecoil) == null
                        && pDest.ProgramIndex == (int)ProgramIndex.Telecoil
                        && pDest.EnvironmentId == (int)ProgramIndex.Default)
                        toRemove.Add(pDest);
                }
                else
                {
                    // Example: with 3 source and 5 destination programs, indices 4 and 3 are
                    // collected unless they are bidirectional-communication or quick-adjust
                    // programs.
                    if (pDest.ProgramIndex != (int)ProgramIndex.BidirectionalComm && pDest.ProgramIndex != (int)ProgramIndex.QuickAdjust)
                        toRemove.Add(pDest);
                }
            }

            if (toRemove != null && toRemove.Count > 0)
            {
                for (int i = 0; i < toRemove.Count; i++)
                {
                    // Entries are removed by reference after the scan; the cast back to Program
                    // skips anything that is not a Program.
                    var progToRemove = toRemove[i] as Program;
                    if (progToRemove != null)
                    {
                        programsDest.Remove(progToRemove);
                    }
                }
            }
        }

        /// <summary>
        /// Copies accelerometer options when both products support them. Hands-free and BLE audio
        /// are copied on the same rule, except on a transmitter swap, where hands-free simply
        /// follows destination support if the ShowHandsFree preference is on. Then come CROS
        /// feature processing, Satisfy details, legacy accessories, DFS data and bimodal state.
        /// </summary>
        private void CopyOther(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apDest.ProductStore.IsAccelerometerSupported && apSrc.ProductStore.IsAccelerometerSupported)
            {
                apDest.AccelerometerOptions = apSrc.AccelerometerOptions;
            }

            if (!_CrosTransferSettingsType.Equals(CrosTransferSettingsType.CrosToCrosWithTxSwap))
            {
                if (apDest.ProductStore.IsHandsFreeSupported && apSrc.ProductStore.IsHandsFreeSupported)
                {
                    apDest.HandsFreeEnabled = apSrc.HandsFreeEnabled;
                }

                if (apDest.ProductStore.IsBleAudioSupported && apSrc.ProductStore.IsBleAudioSupported)
                {
                    apDest.BleAudioEnabled = apSrc.BleAudioEnabled;
                }
            }
            else
            {
                if (_PreferenceService.GetValue<bool>("ShowHandsFree"))
                {
                    CyveZoLogger.Instance.Log($"HandsFreeEnabled:: in TransferSettings CopyOther set dest HandsFreeEnabled to  dest supported {apDest.ProductStore.IsHandsFreeSupported}");
                    apDest.HandsFreeEnabled = apDest.ProductStore.IsHandsFreeSupported;
                }
            }

            // CROS fittings, other than a CROS-to-non-CROS transfer, let the CROS handler adjust
            // features for the pair.
            if (_SessionHandler.FittingType == FittingTypes.CROS && !this._IsCrosToNonCrosTransfer)
            {
                this.CrosHandler.ProcessFeaturesForCrosTransfer(apSrc, apDest);
            }
            // Satisfy schedule details are copied only when Satisfy is on for both products, after
            // SynchronizeSatisfyEnabled has run, and never in legacy transfers.
            if (apSrc.IsSatisfyEnabled && apDest.IsSatisfyEnabled && !_IsLegacyTransfer)
            {
                apDest.SatisfyDurationPeriod = apSrc.SatisfyDurationPeriod;
                apDest.SatisfyPerDay = apSrc.SatisfyPerDay;
                apDest.SatisfyDirection = apSrc.SatisfyDirection;
                apDest.SatisfyGainPercentage = apSrc.SatisfyGainPercentage;
            }
            // The legacy flag is tested first, so HasSameAccessories, which can reset the session
            // accessories status, runs only in legacy transfers.
            if (_IsLegacyTransfer && HasSameAccessories(apSrc, apDest))
            {
                apDest.Accessories = TransferAccessories(apSrc.Accessories);
            }

            // DFS data is copied unconditionally, including null values.
            apDest.RawDFSData = apSrc.RawDFSData;
            apDest.SourceDFS = apSrc.SourceDFS;

            TransferBimodalFeatures(apSrc, apDest);
        }

        /// <summary>
        /// Re-maps the vent, dome and tube selections onto the destination's physical-property
        /// features for the SenseVent vent type. Each source value is matched by FeatureValueId in
        /// the destination feature's value list, falling back to the first listed value. For
        /// example, a source vent id missing from the destination list selects the destination's
        /// first vent value. Nothing happens when the handler returns no features.
        /// </summary>
        private void CopyVentFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            var totalPhysicalPropertyFeatures = this.PhysicalPropertiesHandler.GetPhysicalPropertyFeatures(apDest.EarSide, apDest.ProductStore, apDest.ProductStore.CurrentDeviceConfig, VentTypes.SenseVent);
            if (totalPhysicalPropertyFeatures != null)
            {
                var currentVentFeatureValue = apSrc.VentFeatureValue;
                VentFeature ventFeature = totalPhysicalPropertyFeatures.OfType<VentFeature>().FirstOrDefault(feature => feature.FeatureID == "VentConfiguration");
                if (ventFeature != null)
                {
                    var currentFeatureValueId = currentVentFeatureValue?.FeatureValueId ?? string.Empty;
                    // find vent feature value in the current vent feature value collection that matches existing feature value id
                    currentVentFeatureValue = (VentFeatureValue)(ventFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentFeatureValueId) ?? ventFeature.FeatureValues.FirstOrDefault());
                    // when receiver is changed on the other ear there is a check for VentFeatureValue.Update to avoid out of sync bugs, so sync it on this ear to avoid sending received update to firmware.
                    apDest.VentFeatureValue = currentVentFeatureValue;
                    // The store's tube and hook attachments follow the vent value chosen above.
                    apDest.ProductStore.TubeAttachments = currentVentFeatureValue.TubeAttachment;
                    apDest.ProductStore.HookAttachments = currentVentFeatureValue.HookAttachment;
                }

                // new onmi assetsfeatures: dome and tubeFeature, fitting of vented device fitted on the side of the onmi
                var currentDomeValue = apSrc.DomeValue;
                // The dome selection is replaced only when the destination offers the dome-size
                // feature; otherwise the destination keeps its previous dome value.
                if (totalPhysicalPropertyFeatures.OfType<Feature>().FirstOrDefault(feature => feature.FeatureID == "JALLERIX.DomeSize") is Feature domeFeature)
                {
                    var currentFeatureValueId = apSrc.DomeValue?.FeatureValueId ?? string.Empty;
                    currentDomeValue = domeFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentFeatureValueId) ?? domeFeature.FeatureValues.FirstOrDefault();

                    apDest.DomeValue = currentDomeValue;
                }

                var currentTubeValue = apSrc.TubeFeatureValue;
                // Tube handling depends on the vent value just chosen; a null vent value counts as
                // not supporting tube sizes.
                var isTubeSizeSupported = apDest.VentFeatureValue?.CanSupportTubeSizes ?? false;
                if (isTubeSizeSupported)
                {
                    if (totalPhysicalPropertyFeatures.OfType<TubeFeature>().FirstOrDefault(feature => feature.FeatureID == "JALLERIX.TubeSize") is TubeFeature tubeFeature)
                    {
                        var currentFeatureValueId = apSrc.TubeFeatureValue?.FeatureValueId ?? string.Empty;
                        // New OMNI hardware only
                        if (apDest.ProductStore?.IsDetectableReceiverSupported ?? false)
                        {
                            // Only destinations with detectable-receiver support get the tube
                            // value re-mapped. Others are assigned the source's tube value as is.
                            currentTubeValue = (TubeFeatureValue)(tubeFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == currentFeatureValueId) ?? tubeFeature.FeatureValues.FirstOrDefault());
                        }
                        // when receiver is changed on the other ear there is a check for TubeFeatureValue.Update to avoid out of sync bugs, so sync it on this ear to avoid sending received update to firmware.
                        apDest.TubeFeatureValue = currentTubeValue;
                    }
                }
            }
        }


        /// <summary>
        /// Sets bimodal pairing according to whether the destination is a dedicated bimodal
        /// product. Then, when pairing is not enabled (null counts as false), it resets the bimodal
        /// beep theme. Both stores must exist or nothing changes.
        /// </summary>
        private void TransferBimodalFeatures(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc?.ProductStore == null || apDest?.ProductStore == null)
            {
                return;
            }

            if (apDest.ProductStore.IsBimodalDedicatedProduct())
            {
                this.SetBimodalDedicatedProduct(apDest);
            }
            else
            {
                this.SetNonBimodalDedicatedProduct(apDest);
            }

            // ensure that incompatible bimodal status is reset
            if (!apDest.BimodalPairingEnabled.GetValueOrDefault())
            {
                CyveZoLogger.Instance.Log($"Bimodal:: TransferSettings Dst BimodalPairingEnabled is {apDest.BimodalPairingEnabled}.", Category.CF_FittingFramework);
                CyveZoLogger.Instance.Log("Bimodal:: TransferSettings will remove Nucleus Bimodal beep if needed", Category.CF_FittingFramework);
                RemoveNucleusBimodalBeep(apDest);
            }
        }

        /// <summary>
        /// Delegates to a fresh BimodalHelper to initialize bimodal state on the product.
        /// </summary>
        private void InitializeBimodalIfNeeded(ActiveProduct ap)
        {
            BimodalHelper bhelper = new BimodalHelper();
            bhelper.InitBimodalIfNeeded(ap);
        }

        /// <summary>
        /// Initializes bimodal state, then in binaural sessions forces pairing off when it was on,
        /// so TransferBimodalFeatures goes on to reset the beep.
        /// </summary>
        public void SetNonBimodalDedicatedProduct(ActiveProduct apDest)
        {
            InitializeBimodalIfNeeded(apDest);
            if (_SessionHandler.IsBinaural)
            {
                if (apDest.BimodalPairingEnabled.GetValueOrDefault())
                {
                    // Bimodal not supported for binaural transfer, so need to reset bimodal status
                    apDest.BimodalPairingEnabled = false;
                    CyveZoLogger.Instance.Log("Bimodal:: Bimodal Device fitted in Binaural Session. BimodalPairingEnabled set to false.", Category.CF_FittingFramework);
                }
            }
        }

        /// <summary>
        /// In a binaural session this throws InvalidOperationException, which propagates out
        /// through CopyOther and TransferSessionSettingsToTemp; otherwise pairing is always forced
        /// on.
        /// </summary>
        public void SetBimodalDedicatedProduct(ActiveProduct apDest)
        {
            if (_SessionHandler.IsBinaural)
            {
                CyveZoLogger.Instance.Log("DedicatedBimodal:: Dedicated Bimodal Device fitted in Binaural Session.", Category.CF_Bimodal);
                throw new InvalidOperationException("Dedicated Bimodal Device cannot be fitted in Binaural Session.");
            }
            apDest.BimodalPairingEnabled = true;
            CyveZoLogger.Instance.Log("DedicatedBimodal:: TransferSettings Dst BimodalPairingEnabled set to true because dest is Dedicated Bimodal", Category.CF_FittingFramework);
        }

        private void RemoveNucleusBimodalBeep(ActiveProduct apDest)
        {
            // Acts only when the side's current HI value for the melody theme has the id "Theme3".
            // It resets the destination's theme feature to its default and also writes that
            // default to the instrument on the same side. A missing feature leaves both unchanged.
            if (FeaturesHandler.GetHiFeatureValue(apDest.EarSide, "MelodyPlayer.Themes") is FeatureValue fv && fv.FeatureValueId == "Theme3")
            {
                // set bimodal beep to off
                if (apDest.Features?.FirstOrDefault(f => f.FeatureID == "MelodyPlayer.Themes") is Feature feature)
                {
                    feature.FeatureValue = feature.DefaultFeatureValue;
                    FeaturesHandler.SetInstrumentFeature(apDest.EarSide, "MelodyPlayer.Themes", feature.DefaultFeatureValue, true);
                }
            }
        }


        /// <summary>
        /// Builds a new collection from the source and walks its entries. Entries with serial
        /// number -1 or 0 are skipped. Each other entry is re-paired with its own serial when it
        /// can be transferred, and unpaired otherwise.
        /// </summary>
        private FuseAccessoriesCollection TransferAccessories(FuseAccessoriesCollection srcAccessories)
        {
            var accessoriesDest = new FuseAccessoriesCollection(srcAccessories);
            if (accessoriesDest != null && accessoriesDest.Any())
            {
                foreach (var acc in accessoriesDest)
                {
                    if (acc.SerialNumber == -1L || acc.SerialNumber == 0L)
                    {
                        continue;
                    }
                    if (!AccessoryCanBeTransfered(acc))
                    {
                        acc.UnPair();
                    }
                    else
                    {
                        acc.Pair(acc.SerialNumber);
                    }
                }
            }
            return accessoriesDest;
        }

        /// <summary>
        /// Returns false for a missing product or store, or when either product is not wireless.
        /// Legacy transfers with a source accessory list and a destination supported list compare
        /// only the counts, so 3 against 3 gives true regardless of type. Otherwise the
        /// configuration manager decides.
        /// </summary>
        private bool HasSameAccessories(ActiveProduct apSrc, ActiveProduct apDest)
        {
            var hasSameAccessories = false;
            if (apSrc == null || apSrc.ProductStore == null || apDest == null || apDest.ProductStore == null || !apSrc.IsWireless || !apDest.IsWireless)
            {
                hasSameAccessories = false;
            }
            else if (_IsLegacyTransfer && apSrc.Accessories != null && apDest.ProductStore.SupportedAccessories != null)
            {
                hasSameAccessories = apSrc.Accessories.Count == apDest.ProductStore.SupportedAccessories.Count;
            }
            else
            {
                hasSameAccessories = this.Session.ConfigMan.HasSameAccessories(apSrc.ProductStore, apDest.ProductStore);
            }
            // A false result clears a TransferFromSession accessories status back to NotSet as a
            // side effect.
            if (!hasSameAccessories && AccessoriesHandler.SessionAccessoriesStatus == AccessoriesStatus.TransferFromSession)
            {
                AccessoriesHandler.SessionAccessoriesStatus = AccessoriesStatus.NotSet;
            }
            return hasSameAccessories;
        }
    }
}
