/*
 * Manages per-ear session state for a fitting session: connection-status flags, read and connect
 * permissions, serial numbers, mute state, real-ear data, frequent environments and target
 * regeneration. Most members pick the right or left active product from the session and act on it,
 * and binaural requests are split into a right pass and then a left pass. Reset to initial fit is
 * the largest flow. It suspends undo/redo and marks the UI busy, then rebuilds fitting rules,
 * targets and programs for each requested side. It then applies binaural features, speech-in-noise
 * and accessory defaults. Its finally block always raises the completion event, restores the UI
 * state and resumes undo/redo, even when a step fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Fitting API implementation for session properties.
    /// </summary>
    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        /// <summary>
        /// Remove curve points above 8KHz for devices that do not support > 8KHz.
        /// </summary>
        private void GetDefeaturedExtendedBandwidthCurve(DomainCurve curve)
        {
            // Only curves that report at least one assigned frequency are trimmed; a null curve or
            // one with no assigned frequencies is left as it is.
            if (curve?.AssignedFrequencies.Any() == true)
            {
                // The points are copied with ToList before any removal, so CurvePoints is not
                // changed while it is being enumerated. A point at exactly 8000 Hz is removed too,
                // because the test is >= 8000.
                curve.CurvePoints?
                    .Where(p => p.Frequency >= 8000)
                    .ToList()
                    .ForEach(p => curve.CurvePoints.Remove(p));
            }
        }

        /// <summary>
        /// Is Device with featured as extended bandwidth or not . 
        /// </summary>
        /// <returns>True if Device doesn't supports >8KHz otherwise false.</returns>
        private bool DeviceWithDefeaturedExtendedBandwidth(EarSide side)
        {
            // Any side other than Left, including Both and None, reads the right product.
            var productStoreParameter = side == EarSide.Left ? Session.LeftActiveProduct : Session.RightActiveProduct;
            // This is true only when the store flag is explicitly true; a missing product or
            // product store gives false.
            return productStoreParameter?.ProductStore?.IsExtendedBandwidthDefeatured == true;
        }

        /// <summary>
        /// Clears Instrument Connection Status
        /// </summary>
        public void ClearInstrumentConnectionStatus(EarSide side, InstrumentConnectionStatus clearStatus)
        {
            // None has no status entry to clear, so the call does nothing.
            if (side == EarSide.None)
            {
                return;
            }

            if (side.IsBinaural())
            {
                // Recursively call on left and right.
                ClearInstrumentConnectionStatus(EarSide.Right, clearStatus);
                // Both sides are cleared with the same mask, right first and then left.
                ClearInstrumentConnectionStatus(EarSide.Left, clearStatus);
            }
            else
            {
                // HasFlag below needs every bit of clearStatus to be set. If the mask covers two
                // flags and only one is present, nothing is cleared.
                InstrumentConnectionStatus instrumentConnectionStatus = GetInstrumentConnectionStatus(side);

                if (instrumentConnectionStatus.HasFlag(clearStatus) && Session != null)
                {
                    // Only the bits in clearStatus are removed. For example, a status holding
                    // flags A and B, cleared with mask B, is left holding A.
                    instrumentConnectionStatus &= ~clearStatus;
                    // The new value is written only to an existing entry; a side without an entry
                    // is not added.
                    if (Session.InstrumentsConnectionStatus.ContainsKey(side))
                    {
                        Session.InstrumentsConnectionStatus[side] = instrumentConnectionStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the whole status map with a new one where both sides are None, instead of
        /// clearing each entry in place.
        /// </summary>
        public void ClearInstrumentConnectionStatus() =>
            Session.InstrumentsConnectionStatus = new Dictionary<EarSide, InstrumentConnectionStatus>
            {
                                                      {
                                                          EarSide.Right,
                                                          InstrumentConnectionStatus.None
                                                      },
                                                      {
                                                          EarSide.Left,
                                                          InstrumentConnectionStatus.None
                                                      }
                                                  };

        /// <summary>
        /// Apply Binaural Correction to both sides (if a side exists)
        /// </summary>
        internal async Task ApplyBinauralCorrectionAsync(bool applyTargetsToGains = true)
        {
            if (RightActiveProduct != null)
            {
                // Targets are regenerated without creating a new fitting rule. Whether they are
                // pushed into gains is passed through from applyTargetsToGains.
                await ReGenerateTargetsAsync(EarSide.Right, false, applyTargetsToGains).ConfigureAwait(false);

                // Regenerated targets are at 100 percent, so gains are rescaled from P100 to the
                // session's chosen percentage when it differs.
                if (Session.TargetPercentageValue != TargetPercentage.P100)
                {
                    await GainHandler.ApplyPercentageGain(RightActiveProduct, TargetPercentage.P100, Session.TargetPercentageValue);
                }
            }

            if (LeftActiveProduct != null)
            {
                // The left side is handled after the right side has finished, never at the same
                // time.
                await ReGenerateTargetsAsync(EarSide.Left, false, applyTargetsToGains).ConfigureAwait(false);

                if (Session.TargetPercentageValue != TargetPercentage.P100)
                {
                    await GainHandler.ApplyPercentageGain(LeftActiveProduct, TargetPercentage.P100, Session.TargetPercentageValue);
                }
            }
        }

        /// <summary>
        /// Check whether the given environment id is binaural only.
        /// </summary>
        /// <param name="environmentId">Env id to check for.</param>
        /// <returns>True if binaural only, false if no.</returns>
        private bool IsBinauralOnlyEnvironment(short environmentId)
        {
            // Only environment id 15 counts as binaural-only.
            return environmentId == 15;
        }

        /// <summary>
        /// Sets the CanReadDevice based upon the status of the instruments.
        /// </summary>
        public void UpdateCanReadDevice()
        {
            // A side counts toward reading only if it is connected and its instrument status lacks
            // the NONAM flag; one such side is enough.
            var connectedSide = GetConnectedSide();

            if ((connectedSide.ContainsSide(EarSide.Right) && !Session.RightInstrumentStatus.HasFlag(InstrumentStatus.NONAM)) ||
                 (connectedSide.ContainsSide(EarSide.Left) && !Session.LeftInstrumentStatus.HasFlag(InstrumentStatus.NONAM)))
            {
                Session.CanReadDevice = true;
                // Hands-free state is synced only when reading is allowed. The else branch does
                // not undo it.
                SyncRatatoskPropertyToActiveProductProperty(connectedSide);
            }
            else
            {
                Session.CanReadDevice = false;
            }
        }

        /// <summary>
        /// Syncs Ratatosk properties to ActiveProduct properties
        /// </summary>
        /// <param name="connectedSide">Connected instrument side</param>
        private void SyncRatatoskPropertyToActiveProductProperty(EarSide connectedSide)
        {
            // Both is split into left and right passes; any other value is handled directly as one
            // side.
            if (connectedSide == EarSide.Both)
            {
                SyncRatatoskPropertyToActiveProductProperty(EarSide.Left);
                SyncRatatoskPropertyToActiveProductProperty(EarSide.Right);
            }
            else
            {
                // HandsFreeEnabled is only ever set to true here. A product that fails any check
                // keeps whatever value it had.
                if (Session.GetActiveProduct(connectedSide) is ActiveProduct activeProduct && activeProduct.ProductStore.IsHandsFreeSupported
                    && SetActiveProductPropertyToTrue(connectedSide, "Os.IsMFIV2OwnVoicePickupEnabled", activeProduct.SerialNumber))
                {
                    activeProduct.HandsFreeEnabled = true;
                }
            }
        }

        private bool SetActiveProductPropertyToTrue(EarSide connectedSide, string ratatoskProperty, string serialNumber)
        {
            // A fresh instrument that is already connected on this side is never marked, whatever
            // its features are.
            if (ConnectionValidation.IsFreshInstrumentOnSide(connectedSide) && Session.InstrumentsConnectionStatus[connectedSide] == InstrumentConnectionStatus.Connected)
            {
                return false;
            }

            // A missing features handler is treated as the feature not being supported.
            var isSupported = (bool)(FeaturesHandler?.GetRatatoskInstrumentFeature(connectedSide, ratatoskProperty) ?? false);

            if (isSupported)
            {
                var device = DeviceManager.Get<IDeviceDetect>().GetDeviceInformation(connectedSide);
                // The device read on that side must carry the active product's serial number and
                // must also match any serial number already fitted on that side.
                if (device != null && device.SerialNumber == serialNumber && SameFittedSerialNumberIfExists(connectedSide))
                {
                    return true;
                }
            }

            return false;
        }

        private bool SameFittedSerialNumberIfExists(EarSide connectedSide)
        {
            var fittedSerialNumber = HostHandler.GetFittedSerialNumber(connectedSide);
            // When no fitted serial number is recorded (null or empty), the check passes.
            return string.IsNullOrEmpty(fittedSerialNumber) || GetSerialNumber(connectedSide) == fittedSerialNumber;
        }

        /// <summary>
        /// Sets the CanConnect based upon the status of the devices and the client app
        /// </summary>
        public void UpdateCanConnect(bool canConnect = true)
        {
            // Connecting is never allowed while the session cannot be modified, whatever the
            // caller passed in.
            canConnect &= CanModifySession;

            if (canConnect)
            {
                if (IsTAInSession)
                {
                    // With a TA in the session, connecting depends on the connection handler
                    // alone.
                    canConnect = !ConnectionHandler.IsConnected;
                }
                else
                {
                    // Connecting stays allowed while at least one side is missing or not
                    // connected. For example, left connected and right null gives !true || !false,
                    // which is true; only two connected products give false.
                    canConnect = !(Session.LeftActiveProduct?.IsConnected ?? false) || !(Session.RightActiveProduct?.IsConnected ?? false);
                }
            }

            Session.CanConnect = canConnect;
        }

        /// <summary>
        /// Does Product Support the Multiple Compression Modes
        /// </summary>
        public bool HasProductSupportMultipleCompressionModes(EarSide side)
        {
            // False when the side has no active product.
            bool hasProductSupportMultipleCompressionModes = false;
            var activeProduct = Session.GetActiveProduct(side);

            if (activeProduct != null)
            {
                hasProductSupportMultipleCompressionModes = activeProduct.SupportsMultipleCompressionModes;
            }

            return hasProductSupportMultipleCompressionModes;
        }

        /// <summary>
        /// Is the Product Configured for Multiple Compression Modes
        /// </summary>
        public bool IsConfiguredForMultipleCompressionModes(EarSide side)
        {
            // Unlike the method above, this reads whether the current configuration supports the
            // modes, not whether the product can support them at all.
            bool productConfiguredforMultipleCompressionModes = false;
            var activeProduct = Session.GetActiveProduct(side);

            if (activeProduct != null)
            {
                productConfiguredforMultipleCompressionModes = activeProduct.SupportsMultipleCompressionModesInCurrentConfiguration;
            }

            return productConfiguredforMultipleCompressionModes;
        }

        /// <summary>
        /// Get the current active product state
        /// </summary>
        public ActiveProductState GetActiveProductState(EarSide side)
        {
            ActiveProductState state = ActiveProductState.None;

            // Both and None always give None, because only a single side can have a product state.
            if (EarSideExtentions.IsMonaural(side))
            {
                if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
                {
                    state = activeProduct.State;
                }
            }

            return state;
        }

        /// <summary>
        /// Get Active Product
        /// </summary>
        /// <param name="side">Instrument Side ex:Left</param>
        /// <returns>ActiveProduct Properties</returns>
        public IActiveProduct GetActiveProduct(EarSide side)
        {
            IActiveProduct activeProduct = null;

            // Only Right and Left map to a product; Both, None and any other value return null.
            switch (side)
            {
                case EarSide.Right:
                    activeProduct = RightActiveProduct;
                    break;
                case EarSide.Left:
                    activeProduct = LeftActiveProduct;
                    break;
            }

            return activeProduct;
        }

        /// <summary>
        /// Get Active Product based on the serial number
        /// </summary>
        public IActiveProduct GetActiveProduct(string serialNumber)
        {
            IActiveProduct activeProduct = null;

            // The right product is checked first, so if both sides carry the same serial number
            // the right product is returned.
            if (RightActiveProduct?.SerialNumber == serialNumber)
            {
                activeProduct = RightActiveProduct;
            }
            else if (LeftActiveProduct?.SerialNumber == serialNumber)
            {
                activeProduct = LeftActiveProduct;
            }

            return activeProduct;
        }

        /// <summary>
        /// Do we have a actual active device connected
        /// </summary>
        /// <param name="side">Instrument Side ex:Left</param>
        /// <returns>if there is a connected device present</returns>
        public bool GetIsConnected(EarSide side)
        {
            return GetActiveProduct(side)?.IsConnected ?? false;
        }

        /// <summary>
        /// Set serial number while going offline. Even when no device is connected
        /// </summary>
        /// <param name="side">Instrument Side ex:Left</param>
        /// <param name="serialNumber">instrument serial number</param>
        public void SetActiveProductSerialNumber(EarSide side, string serialNumber)
        {
            // Binaural and None requests are ignored, because a serial number belongs to one
            // instrument.
            if (!EarSideExtentions.IsMonaural(side))
            {
                return;
            }

            switch (side)
            {
                case EarSide.Right:
                    {
                        // The session must already hold a product on this side, since its serial
                        // number is assigned without a null check.
                        Session.RightActiveProduct.SerialNumber = serialNumber;
                        break;
                    }
                case EarSide.Left:
                    {
                        Session.LeftActiveProduct.SerialNumber = serialNumber;
                        break;
                    }
            }
        }

        /// <summary>
        /// Used to check wether both/either instruments has serial number identified or not.
        /// Will be used to check wether to establish a session when offline fitting.
        /// </summary>
        public bool HaveProductsSerialNumber()
        {
            bool haveProductsSerialNumber = true;

            // With no products at all, there is nothing to establish a session for.
            if ((Session.RightActiveProduct == null) && (Session.LeftActiveProduct == null))
            {
                haveProductsSerialNumber = false;
            }
            else if ((Session.RightActiveProduct != null) && string.IsNullOrEmpty(Session.RightActiveProduct.SerialNumber))
            {
                haveProductsSerialNumber = false;
            }
            else if ((Session.LeftActiveProduct != null) && string.IsNullOrEmpty(Session.LeftActiveProduct.SerialNumber))
            {
                haveProductsSerialNumber = false;
            }

            return haveProductsSerialNumber;
        }

        /// <param name="side">Instrument Side ex:Left</param>
        /// <returns>If instruments are muted or not</returns>
        public bool GetIsMuted(EarSide side)
        {
            // The muted state is read from the device session, not from a value cached here.
            return DeviceSession.GetMutedState(side);
        }

        /// <param name="side">Instrument Side ex:Left</param>
        /// <param name="isMuted">True for Mute and False to UnMute</param>
        /// <param name="forceMute">Will inform the DLL to call Mute instrument Force Mute without Finish FF check.
        /// Used for Leaving Screen unmolested functionality</param>
        /// <param name="notifyChange">Whether the mute change is raised to listeners.</param>
        public async Task SetIsMuted(EarSide side, bool isMuted, bool forceMute = false, bool notifyChange = true)
        {
            // ConfigureAwait(true) resumes on the captured context, so the mute events below are
            // raised there.
            await DeviceSession.SetMutedStateAsync(side, isMuted, forceMute).ConfigureAwait(true);

            // Callers can change the mute state silently, for example during bulk operations, by
            // passing notifyChange false.
            if (!notifyChange)
            {
                return;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                // Listeners get the state read back from the device session for each side, not the
                // requested isMuted value.
                EventHandler.RaiseMuteChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide, bool>(EarSide.Left, GetIsMuted(EarSide.Left)));
            }

            if (side.ContainsSide(EarSide.Right))
            {
                EventHandler.RaiseMuteChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide, bool>(EarSide.Right, GetIsMuted(EarSide.Right)));
            }
        }

        /// <param name="side">Instrument Side ex:Left</param>
        /// <returns>Targets calculated for a client instrument</returns>
        public CurveCollection GetTargets(EarSide side)
        {
            // Targets are kept by the session's fitting rule manager; this method only reads them.
            return Session.FittingRuleManager.GetTargets(side);
        }

        /// <summary>
        /// Set REUG Curve
        /// </summary>
        /// <param name="side">Specify which instruments-ear side is the client interested in</param>
        /// <param name="reugCurve">Sets REUG Curve</param>
        public void SetREUGCurve(EarSide side, DomainCurve reugCurve)
        {
            // For a binaural request, both sides receive the same curve object. A side whose
            // real-ear data is null is skipped and no data object is created for it.
            if (side.ContainsSide(EarSide.Right) && Session.REUGRight != null)
            {
                Session.REUGRight.Measured = reugCurve;
            }

            if (side.ContainsSide(EarSide.Left) && Session.REUGLeft != null)
            {
                Session.REUGLeft.Measured = reugCurve;
            }
        }

        /// <param name="side">Instrument Side ex:Left</param>
        public RealEarMeasurementData GetRealEarMeasurementData(EarSide side)
        {
            // Real-ear data exists per ear, so Both and None return null.
            if (EarSideExtentions.IsMonaural(side))
            {
                return side == EarSide.Right ? Session.REUGRight : Session.REUGLeft;
            }

            return null;
        }

        /// <summary>
        /// Regenerate targets if REUG target rule present
        /// </summary>
        public async Task ReGenerateTargetsAsync(bool bCreateFittingRule, bool validateUCL = false, bool validateBC = false)
        {
            // When validateUCL or validateBC is set, Session must be the concrete Session type,
            // because its loudness-discomfort and bone-conduction flags are read from this cast.
            Session sessionInstance = Session as Session;

            var boolLeftSide = false;
            var boolRightSide = false;

            if (RightActiveProduct != null)
            {
                // Only products in the Cloud, Remote or Local state have targets regenerated;
                // products in any other state are skipped.
                if ((RightActiveProduct.State == ActiveProductState.Cloud) ||
                    (RightActiveProduct.State == ActiveProductState.Remote) ||
                    (RightActiveProduct.State == ActiveProductState.Local))
                {
                    boolRightSide = true;

                    if (validateUCL)
                    {
                        // With validateUCL, the side is regenerated only if loudness-discomfort
                        // data exists for it.
                        boolRightSide = sessionInstance.HasLoudnessDiscomfortRight;
                    }

                    if (validateBC)
                    {
                        // This runs after the UCL check and overwrites its result. With both flags
                        // set, only the bone-conduction data decides; for example, UCL present and
                        // no BC data gives false.
                        boolRightSide = sessionInstance.HasBoneConductionRight;
                    }

                    if (boolRightSide)
                    {
                        // The per-side overload is called with its remaining arguments left at
                        // their defaults.
                        await ReGenerateTargetsAsync(EarSide.Right, bCreateFittingRule).ConfigureAwait(false);
                    }
                }
            }

            if (LeftActiveProduct != null)
            {
                if ((LeftActiveProduct.State == ActiveProductState.Cloud) ||
                   (LeftActiveProduct.State == ActiveProductState.Remote) ||
                   (LeftActiveProduct.State == ActiveProductState.Local))
                {
                    boolLeftSide = true;

                    if (validateUCL)
                    {
                        boolLeftSide = sessionInstance.HasLoudnessDiscomfortLeft;
                    }

                    if (validateBC)
                    {
                        boolLeftSide = sessionInstance.HasBoneConductionLeft;
                    }

                    if (boolLeftSide)
                    {
                        // The left side is processed after the right side has been awaited.
                        await ReGenerateTargetsAsync(EarSide.Left, bCreateFittingRule).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sets FrequentEnviornments
        /// </summary>
        /// <param name="frequentEnvironments">Sets FrequentEnviornments</param>
        public async Task<bool> SetFrequentEnvironments(List<PreferenceValue> frequentEnvironments, bool recalculate = false)
        {
            var success = true;

            try
            {
                // A null or empty list leaves the stored environments unchanged. It is still
                // passed on below when recalculate is set.
                if (frequentEnvironments != null && frequentEnvironments.Count > 0)
                {
                    // The stored list is replaced entry by entry, so it keeps the same list
                    // instance.
                    Session.FrequentEnvironments.Clear();
                    foreach (var environment in frequentEnvironments)
                    {
                        Session.FrequentEnvironments.Add(environment);
                    }
                }

                if (recalculate)
                {
                    // Both products are recalculated one after the other. The per-side overload
                    // receives the list even when a product is null.
                    await SetFrequentEnvironments(RightActiveProduct, frequentEnvironments);
                    await SetFrequentEnvironments(LeftActiveProduct, frequentEnvironments);

                    if (IsBinaural)
                    {
                        // Directionality is reinitialized once, from the right side, for a
                        // binaural fitting.
                        await EarToEarHandler.InitializeDirectionalityOnPrograms(true, EarSide.Right);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a false result instead of being thrown to
                // the caller.
                CyveZoLogger.Instance.LogException(ex);
                success = false;
            }
            finally
            {
                // This runs even after a failure. Each existing product ends up with a current
                // program index of at least 1.
                if (LeftActiveProduct != null && FittingAPIBase.CurrentLeftProgramIndex <= 0)
                {
                    SetCurrentProgramIndex(EarSide.Left, 1);
                }

                if (RightActiveProduct != null && FittingAPIBase.CurrentRightProgramIndex <= 0)
                {
                    SetCurrentProgramIndex(EarSide.Right, 1);
                }
            }

            return success;
        }

        /// <summary>
        /// Gets FrequentEnviornments
        /// </summary>
        /// <returns>FrequentEnviornments</returns>
        public List<PreferenceValue> GetFrequentEnviornments()
        {
            return Session.FrequentEnvironments;
        }

        /// <summary>
        /// Get the Session Curve Band Configuration
        /// </summary>
        public PowerBands GetCurveConfiguration()
        {
            return Session.CurveConfiguration;
        }

        /// <param name="side">Instrument Side ex:Left</param>
        /// <param name="curve">Offsets to be applied </param>
        public void ApplySpeechWeightedOffsets(EarSide side, CurveCollection curve)
        {
            IActiveProduct activeProduct = Session.GetActiveProduct(side);

            if (activeProduct == null)
            {
                return;
            }

            activeProduct.ApplySpeechWeightedOffsets(curve);
        }

        /// <summary>
        /// check to see if we have calibrations on the side provided.
        /// </summary>
        internal bool HasCalibrationDataOnSide(EarSide side)
        {
            // False for Both, None, a missing product or a product without a program list.
            bool hasCalibrations = false;

            if (EarSideExtentions.IsMonaural(side))
            {
                var activeProduct = Session.GetActiveProduct(side);
                if (activeProduct?.AllPrograms != null)
                {
                    // Any program with an MSG curve counts as calibration data.
                    return activeProduct.AllPrograms.Exists(p => p.MSGCurve != null);
                }
            }

            return hasCalibrations;
        }

        /// <summary>
        /// Transducers like Tinnitus Sound Generator options Leads and Noise Burst is possible on prop instruments. We use this to turn them off when we are communicating with a non-wireless instrument.
        /// </summary>
        internal void RemoveNotSupportedTSGSteeringValuesFromProduct(IActiveProduct ap)
        {
            // We only apply rule for non-wireless instruments
            if (ap?.IsWireless == false && !ap.HasDeviceOption(DeviceOptions.TinnitusMasking))
            {
                // We must do this for each program
                foreach (var program in ap.AllPrograms)
                {
                    // Programs without a TSG.Steering feature are left untouched.
                    var tsgSteeringMetaData = program.Features?.FirstOrDefault(x => x.FeatureID == "TSG.Steering");

                    if (tsgSteeringMetaData != null)
                    {
                        // Environmental is looked up before the unsupported values are removed, so
                        // it stays available as the fallback selection.
                        var environmental = tsgSteeringMetaData.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "Environmental");
                        // Each listed value is removed once if present; values not found are
                        // ignored.
                        foreach (var valueId in _NOVC_NOT_SUPPORTED_FEATURE_VALUES)
                        {
                            var featureValue = tsgSteeringMetaData.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == valueId);

                            if (featureValue != null)
                            {
                                tsgSteeringMetaData.FeatureValues.Remove(featureValue);
                            }
                        }

                        if (environmental != null)
                        {
                            // The current and default selections both move to Environmental, so
                            // neither can point at a removed value.
                            tsgSteeringMetaData.FeatureValue = environmental;
                            tsgSteeringMetaData.DefaultFeatureValue = environmental;
                        }
                    }
                }
            }
        }

        private async Task ResetToInitialFitOnActiveProduct(IActiveProduct ap)
        {
            if (ap != null)
            {
                try
                {
                    // The loading-started event is paired with the completed event in finally, so
                    // listeners always get both, even if the reset throws.
                    EventHandler.RaiseDomainDataLoadingStartedEvent(this, new Fuse3.Shared.Common.EventArgs<EarSide>(ap.EarSide));

                    // The side's fitting rule is assigned before the initial fit, which then runs
                    // with that rule.
                    ap.FittingRule = ap.EarSide == EarSide.Right ? FittingRuleRight : FittingRuleLeft;
                    SimulationHandler.PopulateCouplerCorrectionforThirdPartyFittingRule(ap as ActiveProduct);
                    await ProgramsHandler.PerformInitialFitOnActiveProduct(ap as ActiveProduct).ConfigureAwait(false);
                    ProgramsHandler.InitializeProgramDisplayNames(ap.EarSide);
                    ResetPBAndVCStates(ap);

                    if (!Session.IsBinaural)
                    {
                        // Directionality visibility is updated here only for a monaural session.
                        await EarToEarHandler.UpdateDirectionalityFeaturesVisibility(ap, GetCurrentProgramIndex(ap.EarSide));
                    }

                    await SatisfyHandler.DisableSatisfyAsync(ap.EarSide, SatisfyCurves.EndNone).ConfigureAwait(false);

                    var adl = FittingFramework.ADL.GetADL(ap.EarSide);
                    if (adl != null)
                    {
                        // ADL is switched off as part of the reset when the side has an ADL.
                        adl.Mode = ADLMode.Off;
                    }

                    ap.BimodalPairingEnabled = ap.ProductStore.IsBimodalPairingSupported;
                    // The first program is selected before the final device sync, so the sync uses
                    // program 1.
                    SetCurrentProgramIndex(ap.EarSide, 1);

                    // Exceptions are not caught here. They reach the caller through the task,
                    // after the completed event has been raised.
                    await SynchronizeWithDevice().ConfigureAwait(false);
                }
                finally
                {
                    EventHandler.RaiseDomainDataLoadingCompletedEvent(this, new Fuse3.Shared.Common.EventArgs<EarSide>(ap.EarSide));
                }
            }
        }

        private async Task<bool> ResetToInitialFit(EarSide side = EarSide.Both, IProgress<TaskProgress> taskProgress = null, bool keepAccessories = false)
        {
            var success = false;
            var progress = new TaskProgress();

            try
            {
                // Initial-fit started and completed events are raised in pairs, because the
                // completed event is in finally.
                EventHandler.RaiseInitialFitStarted(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));

                //Suspend Undo Redo Service for Initial Fit
                _UndoRedoService?.Suspend(true);

                //Put UI in a busy state
                EventHandler.RaiseUIStatusChanged(this, true);

                //Client Decoupling: Update Progress
                progress.ProgressValue = 5;

                ClearRemoteServiceRequest();

                // Preferences are reloaded before the default target rule is chosen from a product
                // on either side.
                Session.ReloadInitialFitPreferences();

                var connectedProduct = Session.GetProductFromAnySide();

                //Set Initial FittingRule
                Session.FittingRuleManager.InitializeDefaultTargetRule(connectedProduct);

                var initialfitTaskList = new List<Task>();

                if (side.ContainsSide(EarSide.Right))
                {
                    CreateFittingRule(EarSide.Right);
                    // The product reset task is started before the targets are regenerated and
                    // awaited, so the two can overlap. The reset is only awaited in the WhenAll
                    // below.
                    initialfitTaskList.Add(ResetToInitialFitOnActiveProduct(Session.RightActiveProduct));
                    await ReGenerateTargetsAsync(EarSide.Right, false, true);
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    CreateFittingRule(EarSide.Left);
                    initialfitTaskList.Add(ResetToInitialFitOnActiveProduct(Session.LeftActiveProduct));
                    await ReGenerateTargetsAsync(EarSide.Left, false, true);
                }

                // An exception from either side's reset is thrown here and handled by the catch
                // below.
                await Task.WhenAll(initialfitTaskList).ConfigureAwait(false);

                // Binaural features are updated only for non-measurement fittings; measurement
                // fittings reset the manual controls instead.
                if (Session.IsBinaural && FittingType != FittingTypes.Measurement)
                {
                    await EarToEarHandler.UpdateBinauralSessionBinauralFeatures();

                    //Client Decoupling: Update Progress
                    progress.ProgressValue = 75;
                    // This is the only progress report before the final 100, and it happens only
                    // on the binaural path.
                    taskProgress?.Report(progress);
                }
                else if (FittingType == FittingTypes.Measurement)
                {
                    FeaturesHandler.ResetManualControlsToDefaults();
                }

                ClearDummyPrograms();

                if (side.ContainsSide(EarSide.Right) && Session.RightAudiogram != null)
                {
                    InSituAudiogramUsedRight = Session.RightAudiogram.UsingInSituCurves;
                }

                if (side.ContainsSide(EarSide.Left) && Session.LeftAudiogram != null)
                {
                    InSituAudiogramUsedLeft = Session.LeftAudiogram.UsingInSituCurves;
                }

                // The side is checked against the active products rather than against the
                // requested side, so every side with an active product is handled here.
                if (GetActiveProductSide().ContainsSide(EarSide.Right))
                {
                    await ProgramsHandler.SyncDirectionalityValuesToReceiverType(EarSide.Right);

                    // Speech-in-noise is turned on only for a side where it was off, and then
                    // applied to that side's programs.
                    if (!SpeechInNoiseHandler.IsRightSpeechInNoiseEnabled)
                    {
                        SpeechInNoiseHandler.IsRightSpeechInNoiseEnabled = true;
                        SetSpeechInNoiseEnvOnSide(EarSide.Right);
                    }
                }

                if (GetActiveProductSide().ContainsSide(EarSide.Left))
                {
                    await ProgramsHandler.SyncDirectionalityValuesToReceiverType(EarSide.Left);

                    if (!SpeechInNoiseHandler.IsLeftSpeechInNoiseEnabled)
                    {
                        SpeechInNoiseHandler.IsLeftSpeechInNoiseEnabled = true;
                        SetSpeechInNoiseEnvOnSide(EarSide.Left);
                    }
                }

                // Accessories are kept only when the caller asks. The BLE auto-streaming default
                // below is applied in both cases.
                if (!keepAccessories)
                {
                    await AccessoriesHandler.ResetAccessories();
                }

                AccessoriesHandler.ResetNewBleAutoStreamingToDefaultIfNeeded();

                success = true;
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
                success = false;
            }
            finally
            {
                // Progress is reported as 100 even when the reset failed, and the UI and undo/redo
                // are restored in every case.
                progress.ProgressValue = 100;
                taskProgress?.Report(progress);

                EventHandler.RaiseInitialFitCompleted(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));

                //Put UI back to ready state
                EventHandler.RaiseUIStatusChanged(this, false);

                //Resume Undo Redo service after InitialFit
                _UndoRedoService?.Resume();
            }

            return success;
        }

        private void SetSpeechInNoiseEnvOnSide(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            // The side must be a single ear and speech-in-noise must be enabled for it; otherwise
            // nothing happens.
            bool hasSpeechInNoiseEnv = side == EarSide.Right ? SpeechInNoiseHandler.IsRightSpeechInNoiseEnabled : SpeechInNoiseHandler.IsLeftSpeechInNoiseEnabled;
            if (!hasSpeechInNoiseEnv)
            {
                return;
            }

            if (Session.GetActiveProduct(side) is ActiveProduct activeProduct)
            {
                // The product store's MFI support decides whether firmware is checked when the
                // setting is applied to each program.
                var checkFirmware = activeProduct.ProductStore.IsMFISupported;
                foreach (var program in activeProduct.AvailablePrograms)
                {
                    ProgramsHandler.SetSpeechInNoiseEnvOnProgram(activeProduct, program, checkFirmware);
                }
            }
        }

        public async Task<bool> ResetToInitialFitAsync(EarSide side = EarSide.Both, IProgress<TaskProgress> taskProgress = null, bool keepAccessories = false)
        {
            try
            {
                // The private method catches its own errors. This extra catch handles exceptions
                // thrown from its finally block, so callers only ever see false.
                return await ResetToInitialFit(side, taskProgress, keepAccessories);
            }
            catch (Exception exc)
            {
                CyveZoLogger.Instance.LogException(exc);
                return false;
            }
        }

        private async Task<bool> CheckBinauralOnlyEnvironments(EarSide side)
        {
            // A binaural session or a binaural side request always gives false. The result is true
            // only for a monaural request on a monaural fitting.
            bool skiptApplyMethod = !IsBinaural && side.IsMonaural();
            if (skiptApplyMethod)
            {
                // Even then, a monaural read from a binaurally paired device turns the result back
                // to false.
                var isMonauralForBi2Bi = await ConnectionValidation.IsMonauralReadFromBinaurallyPairedDevice(side);
                skiptApplyMethod = !isMonauralForBi2Bi;
            }
            return skiptApplyMethod;
        }

        /// <summary>
        /// Completes immediately without doing anything.
        /// </summary>
        [Obsolete]
        public Task ResetBinauralOnlyEnvironments()
        {
            return Task.CompletedTask;
        }
    }
}
