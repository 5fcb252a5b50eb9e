/*
 * Exposes per-ear physical fitting properties: it loads tube and vent features from configuration,
 * sets the current tube from detected receiver hardware or the active product, filters vents by
 * vent type, picks a recommended dome from the audiogram and assigns dome image paths. Setters
 * write vent, dome, tube, band quantity, max gain and max output onto the session's active product
 * for that ear. Vent and max gain changes then push gains through the gain handler, and max output
 * pushes MPO per program. The gain, transfer and session property handlers are read from the
 * framework on each access rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.FittingFrameWorkAPI.FittingHandlers.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;


namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	internal class FittingAPIPhysicalPropertiesHandler : FittingAPIBase, IFittingAPIPhysicalPropertiesHandler
	{
		/// <summary>
		/// Filled once in the constructor from DeviceManager, together with DeviceDetect.
		/// </summary>
		private IDeviceSession DeviceSession { get; set; }
		/// <summary>
		/// Supplies the device descriptor used for the detected tube length and the detected
		/// receiver used by the MaRIE check.
		/// </summary>
		private IDeviceDetect DeviceDetect { get; set; }

        /// <summary>
        /// Resolved through FittingFramework on every access, so it yields null whenever the
        /// framework is null.
        /// </summary>
        private IFittingAPIGainHandler GainHandler
        {
            get { return FittingFramework?.Gain; }
        }

        private IFittingAPITransferSettingsHandler TransferSettings
        {
            get { return FittingFramework?.TransferSettings; }
        }

        private IFittingAPISessionPropertiesHandler SessionPropertiesHandler
        {
            get { return FittingFramework?.SessionProperties; }
        }

		internal FittingAPIPhysicalPropertiesHandler(FittingFrameWorkAPI fittingFrameworkAPI)
			: base(fittingFrameworkAPI)
		{
			this.DeviceSession = DeviceManager.Get<IDeviceSession>();
			this.DeviceDetect = DeviceManager.Get<IDeviceDetect>();
		}

		/// <summary>
		/// Returns null when the side is not a single ear, when the product is not a concrete
		/// Product, or when configuration loads nothing. Otherwise the order matters: tube value
		/// first, then vent filtering, then dome recommendation, then image paths, so the
		/// recommendation only sees vents that survived filtering.
		/// </summary>
		public List<Feature> GetPhysicalPropertyFeatures(CyveZo.XPlatform.Common.EarSide side, IProduct prod,
                DeviceConfiguration deviceConfig, CyveZo.XPlatform.Common.VentTypes typeofVent = CyveZo.XPlatform.Common.VentTypes.Regular)
		{
		    List<Feature> physicalProperties = null;

            if (side.IsMonaural())
            {
			    if (prod is Product)
			    {
			        var product = prod as Product;

			        physicalProperties = this.Session.ConfigMan.LoadPhysicalPropertyFeatures(side, product, deviceConfig);

			        if (physicalProperties != null)
			        {
                        // \TubeSize Configuration
			            var tubeSize = physicalProperties.FirstOrDefault(f => f.FeatureID == "JALLERIX.TubeSize") as TubeFeature;
			            // With a detectable receiver the tube comes from hardware; otherwise it is
			            // restored from the active product.
			            if (product.IsDetectableReceiverSupported)
			            {
			                var deviceDescriptor = this.DeviceDetect.GetDeviceInformation(side);
                            if (deviceDescriptor != null)
			                {
			                    // Simulated devices, or a configuration without a tube feature,
			                    // keep the configured default tube value.
			                    if (!deviceDescriptor.IsSimulated && tubeSize != null)
			                    {
			                        // Formatted with the invariant culture so it compares against
			                        // feature value names as plain text. If any link in the
			                        // receiver chain is null the string is null and the first tube
			                        // value is chosen. A length with no matching name sets the
			                        // current value to an empty string, not to the default.
			                        string tubeLength = deviceDescriptor.ReceiverData?.CurrentReceiverData?.TubeLength.ToString(CultureInfo.InvariantCulture);
			                        if (string.IsNullOrEmpty(tubeLength))
			                            tubeSize.CurrentFeatureValue = tubeSize.FeatureValues?.FirstOrDefault()?.FeatureValueId;
			                        else
			                            tubeSize.CurrentFeatureValue = tubeSize.FeatureValues?.FirstOrDefault(f => f.FeatureValueName.OriginalString == tubeLength)?.FeatureValueId ?? string.Empty;
                                }
                            }
			            }
			            else
			            {
                            // If the active product has no stored tube value, the configuration
                            // default is left in place.
                            var activeProduct = this.Session.GetActiveProduct(side);
			                if (tubeSize != null)
			                    if (activeProduct?.TubeFeatureValue != null)
			                    {
                                    tubeSize.CurrentFeatureValue = activeProduct.TubeFeatureValue.FeatureValueId;
                                }
                            }

						//VentConfiguration from config
						var ventConfiguration = physicalProperties.FirstOrDefault(f => f.FeatureID == "VentConfiguration") as VentFeature;
						if (ventConfiguration != null && ventConfiguration.FeatureValues != null)
						{
							// A vent value is kept if its support flags include the requested vent
							// type or ClosedVent, so closed vents survive any filter. Every value
							// must be a VentFeatureValue here, because the direct cast throws for
							// anything else.
							List<FeatureValue> invalidVents = ventConfiguration.FeatureValues.Where(fv => !((VentFeatureValue)fv).VentSupportType.HasFlag(typeofVent) && !((VentFeatureValue)fv).VentSupportType.HasFlag(VentTypes.ClosedVent)).ToList();
							if (invalidVents != null)
							{
							    // Removal runs over a separate ToList copy, so the feature list is
							    // not changed while the Where query is still enumerating it.
							    foreach (var vent in invalidVents)
							    {
							        ventConfiguration.FeatureValues.Remove(vent);
							    }
							}

                            // The recommendation uses product.CurrentDeviceConfig, not the
                            // deviceConfig argument passed to this method.
                            ApplyRecommendedDome(side, product, ventConfiguration);

						    DeviceCalibration deviceConfigCalibration = null;
						    // Takes the first power level whose DeviceConfig matches. With none,
						    // all three image path arguments below are null.
						    if (product.DevicePowerLevels != null)
						        deviceConfigCalibration = (from dc in product.DevicePowerLevels where dc.DeviceConfig == deviceConfig select dc).FirstOrDefault();

                            foreach (var fv in ventConfiguration.FeatureValues)
                            {
                                VentFeatureValue vfv = fv as VentFeatureValue;

                                if (vfv != null)
                                {
                                    var devicePaths = new UIDeviceImagePaths(ventConfiguration.Tube,
                                                                              vfv.HookAttachment, vfv.TubeAttachment, side, deviceConfigCalibration?.DeveloperCommonDeviceImagePath,
                                                                              deviceConfigCalibration?.DeveloperCommonBrandDeviceImagePath,
                                                                              deviceConfigCalibration?.DeviceImagePath);

                                    if (devicePaths != null)
                                    {
                                         // A hook attachment takes precedence and gets the tube
                                         // picture. Otherwise a tube attachment gets the
                                         // attachment picture, and a value with neither keeps its
                                         // existing path.
                                         if (vfv.HookAttachment != CyveZo.XPlatform.Common.HookAttachments.None)
                                            vfv.DomePicturePath = devicePaths.TubePath;
                                        else if (vfv.TubeAttachment != CyveZo.XPlatform.Common.TubeAttachments.None)
                                             vfv.DomePicturePath = devicePaths.AttachmentPath;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return physicalProperties;
		}

        /// <summary>
        /// Sets both the selected FeatureValue object and the CurrentFeatureValue id. Nothing
        /// changes when no recommendation exists or the id is absent from the list.
        /// </summary>
        private void ApplyRecommendedDome(EarSide side, IProduct product, VentFeature ventFeature)
        {
            if ((product == null) || (ventFeature == null))
                return;
            var recommendedDomeValueId = GetRecommendedVentDomeId(side, product, ventFeature, product.CurrentDeviceConfig);
            if (!string.IsNullOrEmpty(recommendedDomeValueId))
            {
                // Apply recommended Dome
                var fvn = ventFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == recommendedDomeValueId);
                if (fvn != null)
                {
                    ventFeature.FeatureValue = fvn;
                    ventFeature.CurrentFeatureValue = recommendedDomeValueId;
                }
            }
        }

        /// <summary>
        /// Receiver-in-the-ear aids always qualify. BTE aids qualify only when the tube type for
        /// the given configuration is Sleeve16, and every other aid type gets no recommendation.
        /// </summary>
        private bool HasRecommendedDome(IProduct product, DeviceConfiguration deviceConfiguration)
        {
            var aidType = Session.GetAidTypeFromFormFactor(product.AidType);
            return aidType == AidTypes.Receiver_in_the_Ear || (aidType == AidTypes.BTE && product.GetTubeType(deviceConfiguration) == Tubes.Sleeve16);
        }

	    /// <summary>
	    /// Adds one entry per non-null list, in the order band quantity, max gain, max output. A
	    /// null product yields an empty list, not null.
	    /// </summary>
	    public List<ExtendedProperty> GetExtendedPhysicalProperties(CyveZo.XPlatform.Common.EarSide side, IProduct product)
	    {
	        var extProps = new List<ExtendedProperty>();

	        if (product?.BandQtyList != null)
	        {
                ExtendedProperty bandQtyProp = new ExtendedProperty 
	            {
	                PropertyType = ExtendedPropertyType.BandQuantity,
                    PropertyValuesList = product.BandQtyList,
                    DefaultValue = product.BandQtyDefaultValue
                };
                extProps.Add(bandQtyProp);
	        }

            if (product?.MaxGainList != null)
            {
                ExtendedProperty maxgainProp = new ExtendedProperty
                {
                    PropertyType = ExtendedPropertyType.MaxGain,
                    PropertyValuesList = product.MaxGainList,
                    DefaultValue = product.MaxGainDefaultValue
                };
                extProps.Add(maxgainProp);
            }

            if (product?.MaxOutputList != null)
            {
                ExtendedProperty maxoutputProp = new ExtendedProperty
                {
                    PropertyType = ExtendedPropertyType.MaxOutput,
                    PropertyValuesList = product.MaxOutputList,
                    DefaultValue = product.MaxOutputDefaultValue
                };
                extProps.Add(maxoutputProp);
            }

            return extProps;
        }

		/// <summary>
		/// A reset is flagged only when CanAffectTargets differs between the old and new vent, for
		/// example an old value of true with a new value of false. When no vent was set before,
		/// there is no reset. The steps run in order: store the vent, load its offset curve, push
		/// gains, synchronize with the device, then copy the attachments to the product store.
		/// </summary>
		public async Task SetVentFeatureValue(CyveZo.XPlatform.Common.EarSide side, VentFeatureValue featureValue, bool updateGains = true)
		{
		    if (side.IsMonaural() && featureValue != null)
		    {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    bool isReset = false;
                    if (ap.VentFeatureValue != null)
                    {
                        if ((ap.VentFeatureValue.CanAffectTargets && !featureValue.CanAffectTargets) ||
                            (!ap.VentFeatureValue.CanAffectTargets && featureValue.CanAffectTargets))
                        {
                            isReset = true;
                        }
                    }

                    ap.VentFeatureValue = featureValue;

                    // The offset curve is looked up by the new vent's RatatoskID before any gains
                    // are pushed.
                    ap.VentOffsets = this.Session.ConfigMan.GetVentOffsetCurve(ap.VentFeatureValue.RatatoskID);

                    await ForceToCalculateGains(ap, isReset, updateGains);
					await SessionPropertiesHandler.SynchronizeWithDevice();

                    //update vent attachments
                    ap.ProductStore.TubeAttachments = featureValue.TubeAttachment;
                    ap.ProductStore.HookAttachments = featureValue.HookAttachment;
                }
            }
        }

        /// <summary>
        /// Only stores the value. No gains are pushed and no event is raised.
        /// </summary>
        public void SetCurrentDomeSize(CyveZo.XPlatform.Common.EarSide side, FeatureValue domesize)
        {
            if (side.IsMonaural() && domesize != null)
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    ap.DomeValue = domesize;
                }
            }
        }

        /// <summary>
        /// A null tubesize is accepted and clears the stored tube value.
        /// </summary>
        public void SetCurrentTubeSize(CyveZo.XPlatform.Common.EarSide side, TubeFeatureValue tubesize)
        {
            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    ap.TubeFeatureValue = tubesize;
                    if (ap.IsDetectableReceiverSupported)
                    {
                        // Goes through the session properties handler, not through this class's
                        // private GetReceiverData.
                        var receiverData = FittingFramework.SessionProperties.GetReceiverData(side);
                        // The length is written back only when the current receiver reports serial
                        // number 0. A name such as "2" parses to 2, while names outside 0–255 or
                        // that are not numbers leave the length unchanged.
                        if (receiverData?.CurrentReceiverData != null && receiverData.CurrentReceiverData.SerialNumber == 0)
                        {
                            byte tubeLength;
                            if (byte.TryParse(tubesize?.FeatureValueName?.OriginalString, out tubeLength) && tubeLength >= 0)
                                receiverData.CurrentReceiverData.TubeLength = tubeLength;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a side that is not a single ear or when there is no active product.
        /// </summary>
        public VentFeatureValue GetCurrentVentFeatureValue(CyveZo.XPlatform.Common.EarSide side)
        {
            VentFeatureValue vfv = null;

            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    vfv = ap.VentFeatureValue;
                }
            }

            return vfv;
        }

        /// <summary>
        /// Same null rules as the vent getter.
        /// </summary>
        public TubeFeatureValue GetCurrentTubeSize(CyveZo.XPlatform.Common.EarSide side)
        {
            TubeFeatureValue tfv = null;

            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    tfv = ap.TubeFeatureValue;
                }
            }

            return tfv;
        }

        /// <summary>
        /// Same null rules as the vent getter.
        /// </summary>
        public FeatureValue GetCurrentDomeSize(CyveZo.XPlatform.Common.EarSide side)
        {
            FeatureValue domesize = null;

            if (side.IsMonaural())
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                    domesize = ap.DomeValue;
            }

            return domesize;
        }

        /// <summary>
        /// Delegates directly to the configuration manager, with no side or null checks here.
        /// </summary>
        public void UpdateVentFeatureValueAttributes(IVentFeatureValue ventFeatureValue)
        {
            this.Session.ConfigMan.UpdateVentFeatureValueAttributes(ventFeatureValue);
        }

        /// <summary>
        /// True only for the listed vent ids. A missing vent gives a null id, which falls to the
        /// default case and returns false.
        /// </summary>
        public bool DoesAffectsVentAccomodation(EarSide side)
        {
            if (side.IsMonaural())
            {
                switch (GetCurrentVentFeatureValue(side)?.FeatureValueId)
                {
                    case "OpenAllFit":
                    case "TulipAllFit":
                    case "VentedAllFit":
                    case "SleeveAllFit":
                    case "OpenDomeGrey":
                    case "TulipDomeGrey":
                    case "Earmold_Large":
                    case "ClosedDomeGrey":
                    case "CustomsLargeVent":
                        return true;

                    default: return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when the detection service could not be resolved.
        /// </summary>
        private DetectableReceiverData GetReceiverData(EarSide side)
        {
            return DeviceDetect?.GetDetectedReceiver(side);
        }


        /// <summary>
        /// Returns an empty string unless every guard passes and the computed id exists in
        /// ventFeature. Generations before Dooku2 use the previous-generation rule. Newer ones use
        /// the MaRIE rule when a MaRIE setup is present, and the AllFit rule otherwise. MaRIE is
        /// never considered for BTE aids.
        /// </summary>
        public string GetRecommendedVentDomeId(EarSide side, IProduct product, VentFeature ventFeature, DeviceConfiguration deviceConfiguration, bool useInsituAudiogram = false)
        {
            if (!side.IsMonaural() || product == null || ventFeature?.FeatureValues == null)
                return string.Empty;

            if (!HasRecommendedDome(product, deviceConfiguration))
                return string.Empty;

            var isBte = Session.GetAidTypeFromFormFactor(product.AidType) == AidTypes.BTE;
            var hasMaRIEConfiguration = !isBte && HasMaRIEConfiguration(product, side);
            // Both the in-situ and the air-conduction choices go through an as-cast to
            // AudiogramCurve before use.
            IAudiogramCurve audiogram = (useInsituAudiogram
                ? GetAudiogramForPhysicalProperties(side)?.GetInSituACCurve()
                : GetAudiogramForPhysicalProperties(side)?.AirConduction) as AudiogramCurve;
            var recommendedVentDomeId = string.Empty;
            {
                if (product.AlgoPackage < CyveZo.XPlatform.BleIdentifier.AlgoPackage.Dooku2)
                {
                    recommendedVentDomeId = audiogram.GetRecommendedVentDomeIdPrevGen(isBte, hasMaRIEConfiguration);
                }
                else
                {
                    if (hasMaRIEConfiguration)
                    {
                        recommendedVentDomeId = audiogram.GetRecommendedVentDomeIdMaRIE();
                    }
                    else
                    {
                        recommendedVentDomeId = audiogram.GetRecommendedVentDomeIdAllFit(isBte);
                    }
                }
            }
            // Example: if the rule yields "OpenAllFit" but that vent was filtered out earlier, the
            // lookup fails and an empty string is returned.
            if (!string.IsNullOrEmpty(recommendedVentDomeId) &&
                ventFeature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == recommendedVentDomeId) != null)
                return recommendedVentDomeId;
            return string.Empty;
        }

	    /// <summary>
	    /// Prefers the session properties handler's per-ear audiograms. Without that handler it
	    /// uses the host audiogram, falling back to the session audiogram. In both branches every
	    /// side other than Left maps to the right ear.
	    /// </summary>
	    private IAudiogram GetAudiogramForPhysicalProperties(EarSide side)
	    {
	        IAudiogram audiogram = null;
                if (this.SessionPropertiesHandler != null)
                {
                    audiogram = side == EarSide.Left ? this.SessionPropertiesHandler.LeftAudiogram : this.SessionPropertiesHandler.RightAudiogram;
                }
                else
                {
                    audiogram = side != EarSide.Left
                                ? Session.HostRightAudiogram as Audiogram ?? Session.RightAudiogram as Audiogram
                                : Session.HostLeftAudiogram as Audiogram ?? Session.LeftAudiogram as Audiogram;
                }
            return audiogram;
        }

	    /// <summary>
	    /// For a connected product with detected receiver data, the answer is whether the receiver
	    /// type is MIE. Otherwise, or when no receiver data is present, it falls back to whether
	    /// the current device configuration is MicAndTelecoil.
	    /// </summary>
	    private bool HasMaRIEConfiguration(IProduct product, CyveZo.XPlatform.Common.EarSide side)
	    {
	        if (!side.IsMonaural() || product == null)
	            return false;
	        if (!IsExistingProductSimulation(side))
	        {
	            var receiverData = GetReceiverData(side);
                if (receiverData?.CurrentReceiverData != null)
                    return receiverData.CurrentReceiverData.ReceiverType == ReceiverType.MIE;
	        }
			return product.CurrentDeviceConfig == DeviceConfiguration.MicAndTelecoil;
		}

        /// <summary>
        /// A missing active product does not count as a simulation, so the caller then consults
        /// receiver data.
        /// </summary>
        private bool IsExistingProductSimulation(CyveZo.XPlatform.Common.EarSide side)
        {
            ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            return ap != null && !ap.IsConnected;
        }

        /// <summary>
        /// Falls back to the product store default when no value was set, and returns null without
        /// an active product. No single-ear check is made here.
        /// </summary>
        public string GetCurrentBandsQuantity(CyveZo.XPlatform.Common.EarSide side)
        {
            string bandsQuantity = null;
            ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                bandsQuantity = ap.BandsQuantityValue ?? ap.ProductStore.BandQtyDefaultValue;
            }

            return bandsQuantity;
        }

        /// <summary>
        /// Same fallback rules as the band quantity getter.
        /// </summary>
        public string GetCurrentMaxGain(CyveZo.XPlatform.Common.EarSide side)
        {
            string maxGain = null;
            ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                maxGain = ap.MaxGainValue ?? ap.ProductStore.MaxGainDefaultValue;
            }

            return maxGain;
        }

        /// <summary>
        /// Same fallback rules as the band quantity getter.
        /// </summary>
        public string GetCurrentMaxOutput(CyveZo.XPlatform.Common.EarSide side)
        {
            string maxOutput = null;

            ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                maxOutput = ap.MaxOutputValue ?? ap.ProductStore.MaxOutputDefaultValue;
            }

            return maxOutput;
        }

        /// <summary>
        /// The program-changed event is raised even when there is no active product. Nothing is
        /// written to the device.
        /// </summary>
        public void SetCurrentBandsQuantity(EarSide side, PropertyValue bandsQuantity)
        {
            if (side.IsMonaural() && bandsQuantity != null)
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    ap.BandsQuantityValue = bandsQuantity.Value;
                }

                EventHandler.RaiseCurrentProgramChanged(this, new EventArgs<EarSide>(side));
            }
        }

        /// <summary>
        /// The gain push finishes before the response-changed event is raised. It does nothing when
        /// the product is missing or disconnected, but the event still fires.
        /// </summary>
        public async Task SetCurrentMaxGain(EarSide side, PropertyValue maxGain)
        {
            if (side.IsMonaural() && maxGain != null)
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    ap.MaxGainValue = maxGain.Value;
                }

                await UpdateGainsInIntrument(ap);

                EventHandler.RaiseCurrentProgramResponseChanged(this, new EventArgs<EarSide>(side));
            }
        }

        /// <summary>
        /// MPO is pushed synchronously before the MPO-changed event is raised.
        /// </summary>
        public void SetCurrentMaxOutput(EarSide side, PropertyValue maxOutput)
        {
            if (side.IsMonaural() && maxOutput != null)
            {
                ActiveProduct ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    ap.MaxOutputValue = maxOutput.Value;
                }

                UpdateMPOInIntrument(ap);

                EventHandler.RaiseCurrentProgramMPOChanged(this, new EventArgs<EarSide>(side));
            }
        }

        #region Private helper functions

        /// <summary>
        /// On reset, each program's first-fit gain offsets are cleared and dropped. With
        /// updateGains set, gains are pushed program by program: satisfy start gains first when
        /// Satisfy is enabled, then the end gains. Unlike UpdateGainsInIntrument, no connection
        /// check is made.
        /// </summary>
        private async Task ForceToCalculateGains(ActiveProduct ap, bool isReset, bool updateGains)
		{
			if (ap != null)
			{
				foreach (var program in ap.AllPrograms)
				{
					if (isReset)
					{
						if (program.FirstFitGainOffsets != null)
							program.FirstFitGainOffsets.Clear();
                        program.FirstFitGainOffsets = null;

					}

                    if (updateGains)
                    {
					if (ap.IsSatisfyEnabled)
						await GainHandler.SetGains(ap.EarSide, program.SatisfyStartGains, program.ProgramIndex, SatisfyCurves.Start, true);

					await GainHandler.SetGains(ap.EarSide, program.Gains, program.ProgramIndex, SatisfyCurves.EndNone, true);
				}
			}
		}
        }

        /// <summary>
        /// Runs only for a connected product, awaiting each program's gain pushes in order before
        /// moving to the next program.
        /// </summary>
        private async Task UpdateGainsInIntrument(ActiveProduct ap)
        {
            if (ap != null && ap.IsConnected)
            {
                await ap.AllPrograms.ForEachSequentialAsync(async p =>
                {
                    if (ap.IsSatisfyEnabled)
                        await GainHandler.SetGains(ap.EarSide, p.SatisfyStartGains, p.ProgramIndex, SatisfyCurves.Start, true);

                    await GainHandler.SetGains(ap.EarSide, p.Gains, p.ProgramIndex, SatisfyCurves.EndNone, true);
                });
            }
        }

        /// <summary>
        /// Runs only for a connected product and sets each program's MPO by program index.
        /// </summary>
        private void UpdateMPOInIntrument(ActiveProduct ap)
        {
            if (ap != null && ap.IsConnected)
            {
                foreach (var program in ap.AllPrograms)
                {
                    GainHandler.SetMPOForProgramIndex(ap.EarSide, program.ProgramIndex, program.MPO);
                }
            }
        }
        #endregion
    }
}
