/*
 * Decides whether the left and right products in the session form a CROS/BiCROS pair and assigns
 * Transmitter, Receiver or Off to the session products and to the devices. A pair is "forced" when
 * both sides support CROS/BiCROS but only one can transmit. In that case each side's mode follows
 * its own Tx capability, regardless of the fitting type. Otherwise, under a CROS fitting type, the
 * modes follow RxSide and TxSide. The file also trims the input-mode feature values, rebuilds or
 * renames Tx-side programs from the host database, and maps values read from a device back to a
 * session mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        #region Private Fields

        /// <summary>
        /// Holds identifiers compared against Feature.RatatoskID.
        /// </summary>
        internal class CrosBiCrosStrings
        {
            /// <summary>
            /// Selects the input-mode feature in SetAvailableCrosInputModesOnProgram.
            /// </summary>
            public const string InputMode = "InputMode";
        }

        #endregion Private Fields

        #region Internal methods

        /// <summary>
        /// set available cros bi-cros input modes on program.
        /// </summary>
        /// <param name="program">The program.</param>
        internal void SetAvailableCrosInputModesOnProgram(IProgram program)
        {
            // Each feature whose RatatoskID is the input-mode identifier is filtered on its own;
            // other features are untouched.
            foreach (Feature feature in program.Features)
            {
                if (feature != null &&
                    feature.FeatureValues != null &&
                    feature.RatatoskID == CrosBiCrosStrings.InputMode)
                {
                    // The values to hide are collected into a list before any removal, so the
                    // feature's list is not modified while it is being enumerated. Example: values
                    // A, B, C with available modes {A, C} hide only B.
                    List<FeatureValue> valuesToHide =
                        (feature?.FeatureValues)?.Where(
                            fv => !_CROSAvailableInputModes.Contains(fv.FeatureValueId)).ToList();
                    if (valuesToHide != null && valuesToHide.Count > 0)
                    {
                        // Removal matches list membership of the exact items collected above.
                        feature.FeatureValues.RemoveAll(fv => valuesToHide.Contains(fv));
                        foreach (FeatureValue item in valuesToHide)
                        {
                            // If the currently selected value is among the hidden ones, matched by
                            // FeatureValueId, the selection falls back to the feature's default.
                            FeatureValue fve = feature.FeatureValue as FeatureValue;
                            if (fve != null && item.FeatureValueId == fve.FeatureValueId)
                            {
                                feature.FeatureValue = feature.DefaultFeatureValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A side without an active product gives a null store, which makes the result false.
        /// </summary>
        public bool IsSessionWithCrosSupportedDevices()
        {
            var leftProduct = Session.GetActiveProduct(EarSide.Left)?.ProductStore;
            var rightProduct = Session.GetActiveProduct(EarSide.Right)?.ProductStore;

            return AreCrosSupportedDevices(leftProduct, rightProduct);
        }

        /// <summary>
        /// Both sides must support CROS/BiCROS and at least one must support Tx. Example: left
        /// Tx-capable and right not gives true; neither Tx-capable gives false; both Tx-capable
        /// also gives true.
        /// </summary>
        public bool AreCrosSupportedDevices(IProduct leftProduct, IProduct rightProduct)
        {
            if (leftProduct == null || rightProduct == null)
            {
                return false;
            }

            bool crosBiCrosSupported = leftProduct.IsCrosBiCrosSupported && rightProduct.IsCrosBiCrosSupported;
            bool isOneTxSupported = leftProduct.IsCrosTxSupported || rightProduct.IsCrosTxSupported;

            return crosBiCrosSupported && isOneTxSupported;
        }

        /// <summary>
        /// This query has a side effect: when the pair is forced, any side whose mode is Off is
        /// given its forced mode before the result is returned.
        /// </summary>
        public bool IsCrosWithForcedTxSide()
        {
            IActiveProduct leftActiveProduct = Session.GetActiveProduct(EarSide.Left);
            IActiveProduct rightActiveProduct = Session.GetActiveProduct(EarSide.Right);

            bool isCROSWithForcedTXSide = IsCrosWithForcedTxSide(leftActiveProduct, rightActiveProduct);

            if (isCROSWithForcedTXSide)
            {
                SetValidCrosModeForForcedCros(leftActiveProduct, rightActiveProduct);
            }

            return isCROSWithForcedTXSide;
        }

        /// <summary>
        /// Only sides currently Off are changed; an existing Transmitter or Receiver value is kept.
        /// Each log line is written after the assignment, so it reports the new value.
        /// </summary>
        private void SetValidCrosModeForForcedCros(IActiveProduct leftActiveProduct, IActiveProduct rightActiveProduct)
        {
            if (leftActiveProduct != null && leftActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                SetProductCrosModeForForcedCros(leftActiveProduct);
                CyveZoLogger.Instance.Log($"CROS:: For isCrosWithForcedTxSide LeftActiveProduct Cross Value is Off, setting to {leftActiveProduct.CrosBiCrosMode}", Category.Info);
            }

            if (rightActiveProduct != null && rightActiveProduct.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                SetProductCrosModeForForcedCros(rightActiveProduct);
                CyveZoLogger.Instance.Log($"CROS:: For isCrosWithForcedTxSide RightActiveProduct Cross Value is Off, setting to {rightActiveProduct.CrosBiCrosMode}", Category.Info);
            }
        }

        /// <summary>
        /// Forced means exactly one side supports Tx. This is stricter than
        /// AreCrosSupportedDevices: with both sides Tx-capable it returns false here but true
        /// there.
        /// </summary>
        internal bool IsCrosWithForcedTxSide(IActiveProduct leftActiveProduct, IActiveProduct rightActiveProduct)
        {
            IProduct leftProduct = leftActiveProduct?.ProductStore;
            IProduct rightProduct = rightActiveProduct?.ProductStore;
            if (leftProduct == null || !leftProduct.IsCrosBiCrosSupported || rightProduct == null || !rightProduct.IsCrosBiCrosSupported)
            {
                return false;
            }

            return leftProduct.IsCrosTxSupported != rightProduct.IsCrosTxSupported;
        }

        /// <summary>
        /// A Tx-capable product becomes Transmitter and any other becomes Receiver. A null or
        /// unsupported product is left unchanged.
        /// </summary>
        internal void SetProductCrosModeForForcedCros(IActiveProduct product)
        {
            if (product?.ProductStore?.IsCrosBiCrosSupported == true)
            {
                product.CrosBiCrosMode = product.ProductStore.IsCrosTxSupported
                    ? CrosBiCrosModes.Transmitter
                    : CrosBiCrosModes.Receiver;
            }
        }

        /// <summary>
        /// A forced pair takes precedence over the fitting type. The early return skips the
        /// RxSide/TxSide assignment.
        /// </summary>
        internal void SyncCrosModeValueOnProducts()
        {
            IActiveProduct leftApSession = Session.GetActiveProduct(EarSide.Left);
            IActiveProduct rightApSession = Session.GetActiveProduct(EarSide.Right);
            if (IsCrosWithForcedTxSide(leftApSession, rightApSession))
            {
                SetProductCrosModeForForcedCros(leftApSession);
                SetProductCrosModeForForcedCros(rightApSession);
                return;
            }

            if (SessionProperties.FittingType == FittingTypes.CROS)
            {
                SetCrosModeForRxTxSides();
            }
        }

        /// <summary>
        /// Both sides must resolve to concrete ActiveProduct instances; otherwise neither mode is
        /// changed.
        /// </summary>
        internal void SetCrosModeForRxTxSides()
        {
            if (Session.GetActiveProduct(RxSide) is ActiveProduct rxap &&
                Session.GetActiveProduct(TxSide) is ActiveProduct txap)
            {
                rxap.CrosBiCrosMode = CrosBiCrosModes.Receiver;
                txap.CrosBiCrosMode = CrosBiCrosModes.Transmitter;
            }
        }

        /// <summary>
        /// Returns None when either device is missing or both have the same Tx capability;
        /// otherwise returns the side that can transmit.
        /// </summary>
        internal EarSide GetForcedCrosTxSide(Product targetLeftDevice, Product targetRightDevice)
        {
            if (targetLeftDevice == null || targetRightDevice == null || targetLeftDevice.IsCrosTxSupported == targetRightDevice?.IsCrosTxSupported)
            {
                return EarSide.None;
            }
            return targetLeftDevice.IsCrosTxSupported ? EarSide.Left : EarSide.Right;
        }

        /// <summary>
        /// Acts only when the given side is a single ear equal to TxSide and both the session
        /// product and the host database product exist.
        /// </summary>
        internal async Task SynchTxSidePrograms(EarSide side)
        {
            if (side.IsMonaural() && side == TxSide)
            {
                var apFromHost = HostHandler?.GetActiveProductFromDB(side);
                if (Session.GetActiveProduct(side) is not ActiveProduct apSession || apFromHost == null)
                {
                    return;
                }

                List<Program> programsFromHost = apFromHost.AvailablePrograms;
                List<Program> programs = apSession.AvailablePrograms;

                foreach (Program programFromHost in programsFromHost)
                {
                    // The position in the host list is matched against the same position in the
                    // session list. Programs at or beyond MaximumPrograms are skipped.
                    int i = programsFromHost.IndexOf(programFromHost);
                    if (i < apSession.MaximumPrograms)
                    {
                        IProgram program = null;
                        if (i < programs.Count)
                        {
                            program = programs[i];
                            // When the environment at this position already matches, only a
                            // non-empty host display name is copied and no program is created.
                            if (program.EnvironmentId == programFromHost.EnvironmentId)
                            {
                                if (string.IsNullOrEmpty(programFromHost.DisplayName))
                                {
                                    continue;
                                }

                                program.DisplayName = programFromHost.DisplayName;
                                continue;
                            }
                        }

                        // The environment is looked up in the session product first, then in the
                        // host product. If it is found in neither, this position is skipped.
                        var env = apSession.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == programFromHost.EnvironmentId)
                            ?? apFromHost.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == programFromHost.EnvironmentId);

                        if (env != null)
                        {
                            // A new program is set up at the host's ProgramIndex and keeps its own
                            // name unless the host name is non-empty.
                            program = await ProgramsHandler.CreateAndSetUpProgram(apSession, programFromHost.ProgramIndex, env, false);
                            if (!string.IsNullOrEmpty(programFromHost.DisplayName))
                            {
                                program.DisplayName = programFromHost.DisplayName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless at least one side has CROS/BiCROS.
        /// </summary>
        public void SyncCrosModeToDevices()
        {
            if (!HasCrosBiCros(EarSide.Right) && !HasCrosBiCros(EarSide.Left))
            {
                return;
            }

            // For any fitting type other than CROS, both devices are switched Off. The forced
            // check here only adds a log line, though it can also update session modes as a side
            // effect.
            if (SessionProperties.FittingType != FittingTypes.CROS)
            {
                if (IsCrosWithForcedTxSide())
                {
                    CyveZoLogger.Instance.Log("CROS:: Changing to non Cros Fitting or Fitting Type not set yet to Cros for Forced Cros Fitting.");
                }
                SetCrosModeOnDevice(EarSide.Left, CrosBiCrosModes.Off);
                SetCrosModeOnDevice(EarSide.Right, CrosBiCrosModes.Off);
                return;
            }

            // TxSide must be a single ear. The opposite ear receives Receiver.
            if (TxSide.IsMonaural())
            {
                SetCrosModeOnDevice(TxSide, CrosBiCrosModes.Transmitter);
                SetCrosModeOnDevice(TxSide.ReturnOppositeSide(), CrosBiCrosModes.Receiver);
            }
        }

        /// <summary>
        /// Sides without CROS/BiCROS are skipped, so passing both ears is harmless on a one-sided
        /// setup.
        /// </summary>
        private void SetCrosModeOnDevice(EarSide side, CrosBiCrosModes crosModeValue)
        {
            if (HasCrosBiCros(side))
            {
                CyveZoLogger.Instance.Log($"CROS:: In SetCrosModeOnDevice Set Device on {side} to {crosModeValue}.");
                FeaturesHandler.SetInstrumentFeature(side, "CrosBiCrosMode", crosModeValue, true);
            }
        }

        /// <summary>
        /// The result is Off unless CROS is both available and enabled. In that case any device
        /// mode other than Transmitter, including Off, maps to Receiver. Example: available,
        /// enabled, device Off gives Receiver.
        /// </summary>
        public CrosBiCrosModes GetCrosModeFromDevice(bool crosAvailable, bool crosEnabled, CrosBiCrosModes deviceCrosMode)
        {
            CrosBiCrosModes sessionValue = CrosBiCrosModes.Off;
            if (crosAvailable && crosEnabled)
            {
                if (deviceCrosMode == CrosBiCrosModes.Transmitter)
                {
                    sessionValue = CrosBiCrosModes.Transmitter;
                }
                else
                {
                    sessionValue = CrosBiCrosModes.Receiver;
                }
            }
            else
            {
                sessionValue = CrosBiCrosModes.Off;
            }

            return sessionValue;
        }
        #endregion Internal methods
    }

}
