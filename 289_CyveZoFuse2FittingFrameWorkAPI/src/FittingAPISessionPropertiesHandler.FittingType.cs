/*
 * Manages session-level state for a fitting: it works out the teleaudiology status from the
 * telekey status and the live-assist flag, swaps spec file paths between standard and long-tube
 * forms, and moves the session into or out of CROS. Fitting-type changes keep the shared
 * FittingType property in step with CrosBiCrosHandler. The remaining helpers read the Session and
 * the left and right active products to answer questions about linear gain, frequency lowering,
 * RECD, gain limits, fitting ranges and the target rule, or to save display lists.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.CloudCommonData;
using CyveZo.XPlatform.CloudCommonData.Models;
using CyveZo.XPlatform.CloudAgentDesktop.Rendezvous;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Helpers;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPI Session Specific APIs
    /// </summary>
    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        #region Public Methods

        /// <summary>
        /// Maps the telekey status onto TeleaudiologyStatus, but only while the live-assist toggle
        /// is visible; otherwise the status becomes ConnectedNoTlg whatever the telekey status is.
        /// </summary>
        public async Task UpdateTeleaudiologyStatus(TelekeyStatus telekeyStatus)
        {
            CyveZoLogger.Instance.Log($"SessionHandler.UpdateTeleaudiologyStatus({telekeyStatus})", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            // Once the status is NotAvailable, this method leaves it as it is.
            if (TeleaudiologyStatus == TeleaudiologyStatus.NotAvailable)
            {
                return;
            }
            if (IsLiveAssistToggleVisible())
            {
                switch (telekeyStatus)
                {
                    case TelekeyStatus.Revoked:
                        TeleaudiologyStatus = TeleaudiologyStatus.SiteKeyInvalid;
                        break;
                    case TelekeyStatus.InvalidHearingInstrument:
                        TeleaudiologyStatus = TeleaudiologyStatus.InvalidHI;
                        break;
                    case TelekeyStatus.SiteKeyRequired:
                        TeleaudiologyStatus = TeleaudiologyStatus.SiteKeyNotAssociated;
                        break;
                    case TelekeyStatus.Active:
                        {
                            // An active key also needs the live-assist flag from the last fitted
                            // instruments; the first instrument found for each ear is used.
                            var instruments = GetLastFittedHearingInstrumentDataModels(true);
                            var hiRight = instruments.FirstOrDefault((x) => x.EarSide == EarSide.Right);
                            var hiLeft = instruments.FirstOrDefault((x) => x.EarSide == EarSide.Left);
                            var leeaaAssist = await GetLiveAssistToggleValue(hiRight, hiLeft).ConfigureAwait(true);
                            // If the lookup reports live assist enabled, the status is
                            // SiteActiveAndAssistSelected; otherwise it is Connected.
                            TeleaudiologyStatus = leeaaAssist ? TeleaudiologyStatus.SiteActiveAndAssistSelected : TeleaudiologyStatus.Connected;
                        }
                        break;
                    // Any other telekey status leaves TeleaudiologyStatus unchanged.
                    default:
                        break;
                }
                return;
            }
            TeleaudiologyStatus = TeleaudiologyStatus.ConnectedNoTlg;
        }

        /// <summary>
        /// Asks the rendezvous service for live-assist state only when at least one side has both
        /// an HIID and a BT address; a side without a model sends null values.
        /// </summary>
        private async Task<bool> GetLiveAssistToggleValue(HearingInstrumentDataModel rightHiModel, HearingInstrumentDataModel leftHiModel)
        {
            if (!string.IsNullOrEmpty(rightHiModel?.HIID) && !string.IsNullOrEmpty(rightHiModel.BTAddress) ||
                    !string.IsNullOrEmpty(leftHiModel?.HIID) && !string.IsNullOrEmpty(leftHiModel.BTAddress))
            {
                try
                {
                    var hiDataCollection = await RendezvousAgent.GetLiveAssistanceStatusAsync(rightHiModel?.HIID, rightHiModel?.BTAddress,
                                                                                                     leftHiModel?.HIID, leftHiModel?.BTAddress).ConfigureAwait(true);

                    // True only if there is at least one entry, the first is enabled and, when
                    // there is a second, it is enabled too; entries after index 1 are not checked.
                    // For example, [enabled] gives true, [enabled, disabled] gives false, and an
                    // empty or null list gives false.
                    return hiDataCollection?.HIs?.Any() == true && hiDataCollection.HIs[0].IsLAEnabled
                            && (hiDataCollection.HIs.Count < 2 || hiDataCollection.HIs[1].IsLAEnabled);
                }
                catch (ServiceException ex)
                {
                    // A ServiceException is logged and read as "not enabled"; other exception
                    // types are not caught here and reach the caller.
                    LogServiceException("Exception when calling RendezvousAgent.GetLiveAssistanceStatusAsync", ex);
                    return false;
                }
            }

            // Without usable identifiers, the previous answer is kept: true only if the status is
            // already SiteActiveAndAssistSelected.
            return TeleaudiologyStatus == TeleaudiologyStatus.SiteActiveAndAssistSelected;
        }

        /// <summary>
        /// Logs the HTTP status code first, then one Info line for each key/value pair in the
        /// exception's error collection.
        /// </summary>
        private void LogServiceException(string header, ServiceException serviceException)
        {
            CyveZoLogger.Instance.Log(header + ". ErrorCode: " + serviceException.StatusCode.ToString(), CyveZo.XPlatform.Logging.Interfaces.Category.Info);
            if (serviceException.Errors?.Any() == true)
            {
                foreach (var item in serviceException.Errors)
                {
                    CyveZoLogger.Instance.Log("Error Code " + item.Key + ". Description = " + item.Value, CyveZo.XPlatform.Logging.Interfaces.Category.Info);
                }
            }
        }

        /// <summary>
        ///  Switch the spec file for the provided active product
        /// </summary>
        public void SwitchSpecFile(IActiveProduct activeProduct, bool standardToLong)
        {
            // A missing calibration gives an empty string, so none of the Contains checks match
            // and nothing is written.
            string sourceSpec = activeProduct.ProductStore.CurrentDeviceCalibration?.SpecificationFilePath ?? String.Empty;

            if (standardToLong)
            {
                // Only switches a standard path that is not already a long-tube path, so repeated
                // calls do nothing.
                if (sourceSpec.Contains(SpecFileExtension) && !sourceSpec.Contains(LongTubeSpecFileExtension))
                {
                    // IndexOf finds the first occurrence; everything from there to the end is
                    // replaced, e.g. "base" + SpecFileExtension + "x" becomes "base" +
                    // LongTubeSpecFileExtension.
                    int switchIndex = sourceSpec.IndexOf(SpecFileExtension);
                    // All three calibration path properties get the same rebuilt path so they stay
                    // consistent.
                    activeProduct.ProductStore.CurrentDeviceCalibration.DeveloperCommonBrandSpecificationFilePath = sourceSpec.Substring(0, switchIndex) + LongTubeSpecFileExtension;
                    activeProduct.ProductStore.CurrentDeviceCalibration.DeveloperCommonSpecificationFilePath = sourceSpec.Substring(0, switchIndex) + LongTubeSpecFileExtension;
                    activeProduct.ProductStore.CurrentDeviceCalibration.SpecificationFilePath = sourceSpec.Substring(0, switchIndex) + LongTubeSpecFileExtension;
                }
            }
            else
            {
                // Reverse direction: cuts at the first long-tube extension and puts back the
                // standard one.
                if (sourceSpec.Contains(LongTubeSpecFileExtension))
                {
                    int switchIndex = sourceSpec.IndexOf(LongTubeSpecFileExtension);
                    activeProduct.ProductStore.CurrentDeviceCalibration.DeveloperCommonBrandSpecificationFilePath = sourceSpec.Substring(0, switchIndex) + SpecFileExtension;
                    activeProduct.ProductStore.CurrentDeviceCalibration.DeveloperCommonSpecificationFilePath = sourceSpec.Substring(0, switchIndex) + SpecFileExtension;
                    activeProduct.ProductStore.CurrentDeviceCalibration.SpecificationFilePath = sourceSpec.Substring(0, switchIndex) + SpecFileExtension;
                }
            }
        }

        #region EartoEar methods
        public ObjectName GetRemoveBinauralEnvironmentWarning()
        {
            return EarToEarHandler.GetRemoveBinauralEnvironmentWarning();
        }

        /// <summary>
        /// Restrictions apply only in a CROS fitting. For a single ear, that ear is restricted when
        /// it has an active product and is the CROS transmitter side. For Both, it is restricted
        /// when the CROS handler reports restricted features. Any other side value gives false.
        /// </summary>
        public bool IsSideRestrictedByFittingType(EarSide side)
        {
            if (FittingType != FittingTypes.CROS)
            {
                return false;
            }

            if (side.IsMonaural())
            {
                IActiveProduct product = side == EarSide.Left ? LeftActiveProduct : RightActiveProduct;

                return product != null && FittingType == FittingTypes.CROS && CrosBiCrosHandler.TxSide == side;
            }

            return side == EarSide.Both && (FittingType == FittingTypes.CROS && CrosBiCrosHandler.HasRestrictedByCrosFeatures());
        }

        /// <summary>
        /// Does nothing if the type is unchanged. Entering or leaving CROS goes through helpers
        /// that also update the CROS handler.
        /// </summary>
        public async Task SetSessionFittingType(FittingTypes fittingType)
        {
            if (FittingType == fittingType)
            {
                return;
            }

            // Leaving CROS is handled by the helper only for Bilateral or Monaural targets.
            if (FittingType == FittingTypes.CROS && (fittingType == FittingTypes.Bilateral || fittingType == FittingTypes.Monaural))
            {
                await ChangeFittingTypeFromCROS(fittingType);
            }
            else if (FittingType != FittingTypes.CROS && fittingType == FittingTypes.CROS)
            {
                await ChangeFittingTypeToCROS(fittingType);
            }
            else
            {
                // All other changes, including CROS to any type other than Bilateral or Monaural,
                // only set the property.
                FittingType = fittingType;
            }

        }

        /// <summary>
        /// Only binaural sessions can swap. When asked, both ears are reset to the initial fit and
        /// that reset is awaited before the transmitter and receiver sides are swapped.
        /// </summary>
        public async Task SwapCrosTxSide(bool performInitialFit)
        {
            if (IsBinaural)
            {
                if (performInitialFit)
                {
                    await ResetToInitialFitAsync(EarSide.Both);
                }

                await CrosBiCrosHandler.SwapTxRxSides();
            }
        }

        private async Task ChangeFittingTypeToCROS(FittingTypes fittingType)
        {
            // The handler decides whether CROS is allowed; if not, FittingType stays unchanged and
            // the caller is not told.
            CrosBiCrosStatus crosBiCrosStatus = CrosBiCrosHandler.CanChangeToCrosBiCros();
  
            if (crosBiCrosStatus == CrosBiCrosStatus.CrosBiCrosOk)
            {
                // FittingType is set before the handler is told, so the handler runs under the new
                // type.
                FittingType = FittingTypes.CROS;
                await CrosBiCrosHandler.SetFittingTypeToCrosBiCros();
            }
        }

        private async Task ChangeFittingTypeFromCROS(FittingTypes fittingType)
        {
            // The new type is set first. The CROS handler is disabled and its button options reset
            // only when at least one ear has a product.
            FittingType = fittingType;
            if (LeftActiveProduct != null || RightActiveProduct != null)
            {
                await CrosBiCrosHandler.DisableCrosBiCros();
                CrosBiCrosHandler.ResetButtonsOptions();
            }
        }

        #endregion

        #region Fitting set/Fitting curve changed functions

        /// <summary>
        /// For Both, each ear is checked through the recursive call and either ear being enabled is
        /// enough. A single ear is read from the session, and anything that is not an ActiveProduct
        /// counts as disabled.
        /// </summary>
        internal bool IsLinearGainEnabled(EarSide side)
        {
            var enabled = false;
            if (side == EarSide.Both)
            {
                return IsLinearGainEnabled(EarSide.Right) || IsLinearGainEnabled(EarSide.Left);
            }
            if (side.IsMonaural())
            {
                var ap = Session?.GetActiveProduct(side) as ActiveProduct;
                enabled = IsLinearGainEnabled(ap);
            }
            return enabled;
        }

        private bool IsLinearGainEnabled(ActiveProduct ap)
        {
            // Only products that support several compression modes in their current configuration
            // can qualify. The first program that has the compression-mode feature and uses Slow
            // or Fast mode makes the result true.
            if (ap?.SupportsMultipleCompressionModesInCurrentConfiguration == true)
            {
                foreach (var program in ap.AllPrograms)
                {
                    if (program.Features?.FirstOrDefault((f) => f.FeatureID == "JALLERIX.CompressionMode") is Feature f)
                    {
                        if (program.CurrentCompressionMode == CurveCompressionMode.Slow ||
                            program.CurrentCompressionMode == CurveCompressionMode.Fast)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same per-ear and Both logic as IsLinearGainEnabled, but tests frequency lowering.
        /// </summary>
        internal bool IsFreqLowEnabled(EarSide side)
        {
            var enabled = false;
            if (side == EarSide.Both)
            {
                return IsFreqLowEnabled(EarSide.Right) || IsFreqLowEnabled(EarSide.Left);
            }
            if (side.IsMonaural())
            {
                var ap = Session?.GetActiveProduct(side) as ActiveProduct;
                enabled = IsFreqLowEnabled(ap);
            }
            return enabled;
        }

        private bool IsFreqLowEnabled(ActiveProduct ap)
        {
            if (ap != null)
            {
                foreach (var program in ap.AllPrograms)
                {
                    // A program counts when its FreqLow.Level feature has a value whose id is
                    // anything other than "LevelOff"; a missing feature or value is skipped.
                    var fr = program?.Features?.FirstOrDefault((f) => f.FeatureID == "FreqLow.Level");
                    if (fr?.FeatureValue is FeatureValue fv && fv.FeatureValueId != "LevelOff")
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #endregion

        /// <summary>
        /// True when either ear has measured RECD data with at least one assigned frequency and is
        /// set to use the measured values.
        /// </summary>
        public bool IsMeasuredRECDAvailable()
        {
            return (Session.RECDLeft?.Measured.AssignedFrequencies.Count > 0 && (Session.RECDLeft?.UsingMeasured == true)
                || Session.RECDRight?.Measured.AssignedFrequencies.Count > 0 && (Session.RECDRight?.UsingMeasured == true));
        }

        /// <summary>
        /// Reads and writes the flag stored on the Session, not on this handler.
        /// </summary>
        public bool DoNotShowRECDSnackbar
        {
            get { return Session.DoNotShowRECDSnackbar; }
            set { Session.DoNotShowRECDSnackbar = value; }
        }

        /// <summary>
        /// Gets the minimum output possible on any one side of the hearing aid.
        /// This value will depend on the currently chosen output and the devices limitations.
        /// </summary>
        /// <param name="side">Which side of the fitting do you want the limit of?</param>
        /// <returns>Returns the limit for the given side.</returns>
        public double GetMinimumGainLimit(EarSide side)
        {
            // Returns 0 when there is no active product for the side.
            IActiveProduct product = GetActiveProduct(side);
            return product?.MinimumGainLimit ?? default;
        }

        /// <summary>
        /// Get all FittingRangeValues for a product
        /// </summary>
        public List<FittingRangeValue> GetFittingRangeValues(Product product, DeviceCalibration calibration)
        {
            // A null product or calibration gives null, not an empty list.
            if (product == null || calibration == null)
            {
                return null;
            }
            if (product.IsExtendedBandwidthDefeatured == false)
            {
                // Without defeaturing, the calibration's own list is returned, so changes made by
                // the caller affect the calibration.
                return calibration.FittingRangeValues;
            }
            List<FittingRangeValue> fittingRangeValues = new List<FittingRangeValue>();
            foreach (FittingRangeValue fittingRangeValue in calibration.FittingRangeValues)
            {
                // Defeatured products keep only non-null entries below 8000, e.g. 6000 is kept but
                // 8000 and 10000 are dropped.
                if (fittingRangeValue != null && fittingRangeValue.Frequency < 8000)
                {
                    fittingRangeValues.Add(fittingRangeValue);
                }
            }
            return fittingRangeValues;
        }


        /// <summary>
        /// Both ears are offered to the config manager, and a missing ear is passed as null. The
        /// list is saved once if either call reports a change.
        /// </summary>
        public async Task SaveFittedDisplayOnConnectPlusProducts()
        {
            bool saveLeft = Session.ConfigMan.AddToFittedDisplayOnConnectPlusProducts(LeftActiveProduct?.ProductStore as Product);
            bool saveRight = Session.ConfigMan.AddToFittedDisplayOnConnectPlusProducts(RightActiveProduct?.ProductStore as Product);

            if (saveLeft || saveRight)
            {
                await Session.ConfigMan.SaveFittedDisplayOnConnectPlusProducts();
            }
        }

        public bool IsFittingRuleNAL_NL3()
        {
            // The base type is compared case-insensitively, so "nal_nl3" matches; a null or blank
            // base type gives false.
            var baseType = GetTargetRule()?.BaseType;

            if (string.IsNullOrWhiteSpace(baseType))
            {
                return false;
            }

            var ignoreCase = StringComparison.OrdinalIgnoreCase;
            return baseType.Equals("NAL_NL3_Pediatric", ignoreCase) || baseType.Equals("NAL_NL3", ignoreCase);
        }
        /// <summary>
        /// A null setting is ignored; otherwise the setting is applied to the domain for its own
        /// side.
        /// </summary>
        private void HandleTSGSettings(IRemoteSettingModel setting)
        {
            if (setting != null)
            {
                SetAppSettingsToDomain(setting.Side, setting);
            }
        }
    }
}
