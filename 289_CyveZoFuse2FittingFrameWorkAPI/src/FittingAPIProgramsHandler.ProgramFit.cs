/*
 * Applies initial-fit and recalculation steps to the programs of each ear's active product and
 * pushes feature values to the devices. PerformInitialFitOnProgram first recalculates gains and
 * MPO. It then walks every feature of the program, choosing a value (the default, the recommended
 * value, or a fixed one such as Off or Full) and sending it through FeaturesHandler, and finishes
 * with CROS, DFS and directionality updates. Side-level helpers split a binaural side into Left
 * then Right by recursion and visit every program of the active product. REM offsets are stored on
 * the active product and then applied program by program through the gain handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
	#region Class Definition

	internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
	{
		#region Methods

		/// <summary>
		/// Returns true without doing anything when program or FeaturesHandler is null. An
		/// exception inside one feature is logged and the loop moves on to the next feature, so a
		/// true result does not mean every feature was set. False comes only from a failure outside
		/// the per-feature handling.
		/// </summary>
		internal async Task<bool> PerformInitialFitOnProgram(Program program, IFittingRule rule, bool setToShared = false)
	    {
		    bool success = true;
	        try
	        {
	            FeatureValue fv;
	            if (program != null && FeaturesHandler != null)
	            {
                    ActiveProduct ap = this.Session.GetActiveProduct(program.Side) as ActiveProduct;
                    // Gains and MPO come first. That method logs its own failures and returns
                    // false, but the result is not checked here, so the feature pass still runs.
                    await PerformRecalculateGainsAndMPOOnProgram(program, rule);
			        // env is null when no supported environment matches the program's
			        // EnvironmentId, and it is passed on to InitializeEVFTPNR as it is.
			        DomainEnvironment env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
		            bool isMaRIESupportedDevice = ap.IsMaRIEReceiverSupported;
		            bool shouldUseMaRIEReceiverFeatures = this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();

			        foreach (Feature feature in program.Features)
			        {
				        try
				        {
					        // Noise reduction mode is forced to Off on every initial fit. The
					        // continue skips all later handling of this feature, including the
					        // reset to its default.
					        if (feature.FeatureID == "DNRNoiseReductionMode")
					        {
						        await SetDNRNoiseReductionOff(program, feature);
						        continue;
					        }

					        // In a monaural session a boolean binaural feature is forced false and
					        // sent at once. For other data types the feature stays, but its
					        // binaural-only values are hidden.
					        if (feature.NeedsBinaural)
					        {
						        if (!this.Session.IsBinaural && feature.DataType == FeatureDataType.Boolean)
						        {
							        feature.FeatureValue = false;
                                    await this.FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex,
                                        feature.FeatureID, feature.FeatureValue);
							        continue;
						        }
						        if (feature.FeatureValues != null)
						        {
							        feature.FeatureValues.Where(fv => !this.Session.IsBinaural && fv.NeedsBinaural && fv.IsVisible)
								        .ToList()
								        .ForEach(fv => fv.IsVisible = false);

							        // On MaRIE-capable products the values are filtered again,
							        // with shouldUseMaRIEReceiverFeatures choosing which group is
							        // hidden.
							        if (isMaRIESupportedDevice)
							        {
								        feature.FeatureValues.Where(fv => FilterMaRIEorNonMaRIEValues(fv?.FeatureValueId, shouldUseMaRIEReceiverFeatures) && fv.IsVisible)
									        .ToList()
									        .ForEach(fv => fv.IsVisible = false);
							        }
						        }

						        // This sets the default, recommended and current Directionality to
						        // PinnaRestorationMie. Because the default also changes, the later
						        // FeatureValue = DefaultFeatureValue step keeps that choice.
						        if (shouldUseMaRIEReceiverFeatures && feature.FeatureID == "Directionality" && ProgramNeedsMaRIEDefaults(program))
						        {
						            SetDefaultDirectionalityForMaRIE(feature);
						        }

						        // In the SpeechInNoise environment, Directionality takes the
						        // recommended value from the speech-in-noise handler. The continue
						        // means it is neither reset to its default nor sent from this
						        // loop.
						        if (feature.FeatureID == "Directionality" && program.EnvironmentId == (byte)Environments.SpeechInNoise)
						        {
						            this.SpeechInNoiseConverterHandler.SetRecommendedDirectionalityForHearInNoise(feature, false);
						            feature.FeatureValue = feature.RecommendedFeatureValue;
						            continue;
						        }
					        }

					        // The compression mode keeps whatever value it has: it is neither
					        // reset to its default nor sent.
					        if (feature.FeatureID == "JALLERIX.CompressionMode")
					        {
						        continue;
						    }

					        if (this.Session.IsBinaural == false && feature.FeatureID == "DNRNoiseReductionMode" && program.EnvironmentId == (byte)Environments.SpeechInNoise)
					        {
					            await this.SpeechInNoiseConverterHandler.SetDNRModeOffOnMonauralInitialFit(program, feature);
					        }
					        // The TSG balance is set to Full in memory when that value exists. The
					        // continue then skips the default reset and the send below.
					        if (feature.FeatureID == "TSG.MicTSGBalance" && feature.FeatureValues != null)
					        {
					            fv = feature.FeatureValues.FirstOrDefault(f => f.FeatureValueId == "Full");
					            if (fv != null)
					            {
					                feature.FeatureValue = fv;
					                continue;
					            }
					        }
					        // The bass calculator picks the band-split level (false here, true for
					        // the bass level below). The matched value becomes both default and
					        // recommended, so the default reset further down applies it.
					        if (feature.FeatureID == "BandsplitLevel" &&
					            feature.FeatureValues != null)
					        {
					            fv = feature.FeatureValues.FirstOrDefault(f =>
					                f.FeatureValueId == (this.Session as Session).BassCalculator?.GetBandSplitDefaultLevel(program, false));
					            if (fv != null)
					            {
					                feature.DefaultFeatureValue = fv;
					                feature.RecommendedFeatureValue = fv;
					            }
					        }
					        if (feature.FeatureID == "BandsplitBassLevel" &&
					            feature.FeatureValues != null)
					        {
					            fv = feature.FeatureValues.FirstOrDefault(f =>
					                f.FeatureValueId == (this.Session as Session).BassCalculator?.GetBandSplitDefaultLevel(program, true));
					            if (fv != null)
					            {
					                feature.DefaultFeatureValue = fv;
					                feature.RecommendedFeatureValue = fv;
					            }
					        }
					        // Only the recommended value changes here. It is null when no value id
					        // matches, and the current value is still reset to the default below.
					        if (feature.FeatureID == "FreqLow.Level" && feature.FeatureValues != null)
					        {
					            string recommendedFrequencyLowering = Session.GetFrequencyLoweringRecommendedFeatureValueID(program.Side);
					            feature.RecommendedFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == recommendedFrequencyLowering);
					        }
					        // Sound-amp expansion features are initialised from the program's
					        // environment and sent here with the extra true flag. Every other
					        // feature that reaches this point takes its default value.
					        if (feature.DataType == FeatureDataType.SoundAmpExpTPNR ||
					            feature.DataType == FeatureDataType.SoundAmpExpTIER)
					        {
					            InitializeEVFTPNR(feature, env);
					            await ValidateNoiseTrackerDefaults(program);
					            await this.FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex,
					                feature.FeatureID, feature.FeatureValue, true);
					        }
					        else
					        {
					            feature.FeatureValue = feature.DefaultFeatureValue;
					        }

					        // Occlusion-restricted features only get their visibility updated here
					        // and are not sent. Mix-in features go through shared-value handling.
					        // Any other feature is sent only when its value is non-null.
					        if (feature.FeatureRestriction == FeatureRestrictionType.TenchniquesToRemoveOcclusion)
					        {
					            feature.IsVisible = ap != null && ap.SupportsMultipleCompressionModesInCurrentConfiguration;
					        }
					        else if (feature.IsMixInFeature)
					        {
					            await ReSetSharedFeature(program, feature, setToShared);
					        }
					        else if (feature.FeatureValue != null)
					        {
					            await this.FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex,
					                feature.FeatureID, feature.FeatureValue);
					        }

					        // Noise tracker defaults are validated again after the NoiseTracker
					        // feature itself has been set.
					        if (feature.FeatureID == "NoiseTracker")
					        {
					            await ValidateNoiseTrackerDefaults(program);
					        }
				        }
				        catch (Exception e)
				        {
					        CyveZoLogger.Instance.Log($"PerformInitialFitOnProgram processing feature '{feature.FeatureID}, exception: {e.Message}.", Category.Error);
						}
			        }

                    // After the loop, the CROS mic balance is re-applied with its current value
                    // and CROS mute is reset to its default on all programs, not just this one.
                    await this.CrosBiCrosHandler.SetMicCrosBalance(this.CrosBiCrosHandler.GetMicCrosBalance());
			        await this.CrosBiCrosHandler.SetCrosMuteFeatureValueOnAllPrograms(this.CrosBiCrosHandler.GetCrosMuteDefaultFeatureValue());

			        // DFS is processed before auto-DFS for this program index. Directionality
			        // visibility is updated last, after all feature values have been set.
			        await this.FeaturesHandler.ProcessDFSFeature(ap.EarSide, program.ProgramIndex);
			        await this.FeaturesHandler.ProcessAutoDFSFeature(ap.EarSide, program.ProgramIndex);
			        await this.EarToEarHandler.UpdateDirectionalityFeaturesVisibility(ap, program.ProgramIndex);
		        }
	        }
	        catch (Exception e)
	        {
	            success = false;
	            CyveZoLogger.Instance.Log($"PerformInitialFitOnProgram exception: {e.Message}.", Category.Error);
	        }

	        return success;
	    }

		/// <summary>
		/// Off is sent only when the feature offers a value with that id. The feature's in-memory
		/// FeatureValue is left as it is.
		/// </summary>
		async Task SetDNRNoiseReductionOff(Program program, Feature feature)
		{
			if (program == null || feature?.FeatureValues == null)
				return;

			FeatureValue offFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Off");
			if (offFeatureValue != null)
				await this.FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex, "DNRNoiseReductionMode", offFeatureValue);
		}

		/// <summary>
		/// The stored compression curves are cleared before SetupGainsAndMPO rebuilds them.
		/// Exceptions are logged and turned into a false result.
		/// </summary>
		internal async Task<bool> PerformRecalculateGainsAndMPOOnProgram(Program program, IFittingRule rule)
	    {
		    bool success = true;
	        try
	        {
	            if (program != null)
	            {
                    ActiveProduct ap = this.Session.GetActiveProduct(program.Side) as ActiveProduct;
                    program.CompressionCurveStorage = null;
	                await SetupGainsAndMPO(program, rule, true);

		            // calculate percentage
			        if (this.Session.TargetPercentageValue != TargetPercentage.P100)
			        {
				        // Percentage gain applies only when the target is not P100 and the gain
				        // handler is the concrete FittingAPIGainHandler; otherwise this step is
				        // skipped.
				        FittingAPIGainHandler gainHandler = GainHandler as FittingAPIGainHandler;
				        if (gainHandler != null)
				        {
					        double percentage = gainHandler.GetPercentageValue(Session.TargetPercentageValue);
					        await gainHandler.ApplyPercentageGainToOneProgram(program.Side, program, percentage);
				        }
			        }

		            // calc satisfy Gains
		            if (ap.IsSatisfyEnabled)
		            {
			            // The product stores Satisfy gain as a whole percentage. For example, 80
			            // becomes 0.8 before it is passed on.
			            double gainPercentage = ap.SatisfyGainPercentage / 100d;
			            await EnableSatisfyGainsOnProgram(program, gainPercentage, ap.SatisfyDirection); // setup satisfy gains if active
		            }
                }
            }
	        catch (Exception e)
	        {
	            success = false;
	            CyveZoLogger.Instance.Log($"PerformRecalculateGainsAndMPOOnProgram exception: {e.Message}.", Category.Error);
	        }
		    return success;
	    }


	    /// <summary>
		/// Processes the DFS for all programs of the given side.
		/// </summary>
		public async Task ProcessDFSFeatures(EarSide side, bool preserveDFSValue = false)
		{
			// A binaural side recurses into Left and then Right. Each monaural call processes DFS
			// for every program of that side's active product.
			if (side.IsBinaural())
			{
				await ProcessDFSFeatures(EarSide.Left, preserveDFSValue);
				await ProcessDFSFeatures(EarSide.Right, preserveDFSValue);
			}
			else
			{
				ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
				if (activeProduct != null)
				{
					foreach (Program program in activeProduct.AllPrograms)
						await SetDFSFeaturesForProgram(activeProduct, program, preserveDFSValue);
				}
			}
		}

		public async Task ProcessMaRieAutoDFSFeature(EarSide side)
		{
		    if (side.IsBinaural())
		    {
		        await ProcessMaRieAutoDFSFeature(EarSide.Left);
		        await ProcessMaRieAutoDFSFeature(EarSide.Right);
		    }
			else
			{
				// Any null link in the device information chain makes this false, so the side is
				// treated as non-MaRIE.
				var monauralDeviceIsMarie = ConnectionHandler
						.GetDeviceInformation(side)
						?.ReceiverData
						?.CurrentReceiverData
						?.ReceiverType
					== ReceiverType.MaRIE;

				var ffsFeature = FeaturesHandler.GetProgramFeatureById(side, "AfxdfsInitFree", -1) as Feature;

				// Full DFS processing without preserving values runs only for a MaRIE receiver
				// whose AfxdfsInitFree feature is enabled.
				if (monauralDeviceIsMarie && ffsFeature?.Enabled == true)
					await ProcessDFSFeatures(side, preserveDFSValue: false);
			}
		}

		/// <summary>
		/// DFS is processed before auto-DFS, and both receive the same preserve flag.
		/// </summary>
		private async Task SetDFSFeaturesForProgram(ActiveProduct activeProduct, Program program, bool preserveDFSValue)
		{
			await this.FeaturesHandler.ProcessDFSFeature(activeProduct.EarSide, program.ProgramIndex, preserveDFSValue);
			await this.FeaturesHandler.ProcessAutoDFSFeature(activeProduct.EarSide, program.ProgramIndex, preserveDFSValue);
		}

		public async Task ProcessAutoDFSforTA(EarSide side)
		{
			if (side.IsBinaural())
			{
				await ProcessAutoDFSforTA(EarSide.Left);
				await ProcessAutoDFSforTA(EarSide.Right);
			}
			else
			{
				ActiveProduct activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
				if (activeProduct != null)
				{
					foreach (Program program in activeProduct.AllPrograms)
						await ProcessAutoDFSforTAforProgram(side, program);
				}
			}
		}

		private async Task ProcessAutoDFSforTAforProgram(EarSide side, Program program)
		{
			if (program?.Features != null)
			{
				var dfs = program.Features.FirstOrDefault(f => f.FeatureID == "DFS");
				if (dfs != null)
				{
					// Auto-DFS is switched on only when DFS is disabled or set to Off. Programs
					// without a DFS feature are left untouched.
					if (!dfs.Enabled || (dfs.Enabled && dfs.CurrentFeatureValue == "Off"))
					{
						var autoDfs = program.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
						bool marieDevice = this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictionsForSide(side);
						// Sides using MaRIE features are excluded. Turning on AfxdfsInitFree also
						// turns off frequency lowering for that program.
						if (autoDfs != null && autoDfs.Enabled && !marieDevice)
						{
							await this.FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "AfxdfsInitFree", true);
							await this.FeaturesHandler.TurnOffFrequencyLowering(side, program);
						}
					}
				}
			}
		}

		internal bool ProgramNeedsMaRIEDefaults(IProgram program)
		{
			if (program != null)
			{
				// MaRIE defaults apply only to ListenAid and MultipleSpeakers programs whose algo
				// package is at or above Dooku2. A null program or any other environment gives
				// false.
				if (program.EnvironmentId == (byte)Environments.ListenAid || program.EnvironmentId == (byte)Environments.MultipleSpeakers)
				{
					return program.GetActiveProduct().ProductStore.AlgoPackage >= CyveZo.XPlatform.BleIdentifier.AlgoPackage.Dooku2;
				}
			}
			return false;
		}

		private void SetDefaultDirectionalityForMaRIE(Feature feature)
		{
			// only for monaural
			if (Session.IsBinaural)
				return;
			// If PinnaRestorationMie is missing, the feature keeps its values. The method also
			// returns early in binaural sessions.
			FeatureValue superiorPinna = feature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "PinnaRestorationMie");
			if (superiorPinna != null)
			{
				feature.DefaultFeatureValue = feature.RecommendedFeatureValue = feature.FeatureValue = superiorPinna;
			}
		}

		private void SetDefaultDirectionalityForMaRIE(ActiveProduct sourceProduct, ActiveProduct targetProduct)
		{
			if (sourceProduct == null || targetProduct == null)
				return;

			// MaRIE to non-MaRIE
			if (SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictionsForSide(sourceProduct.EarSide) &&
			    !SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictionsForSide(targetProduct.EarSide))
			{
				foreach (Program availableProgram in sourceProduct.AvailablePrograms)
				{
					if (ProgramNeedsMaRIEDefaults(availableProgram))
					{
						var directionality = availableProgram.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
						var omni = directionality?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "Omni");
						if (omni != null)
						{
							directionality.DefaultFeatureValue = directionality.RecommendedFeatureValue = directionality.FeatureValue = omni;
						}
					}
				}
			}
		}

		private bool FilterMaRIEorNonMaRIEValues(string featureValueId, bool filterNonMaRIEValues)
		{
			return MaRIEDirectionalityConverter.FilterMaRIEorNonMaRIEValues(featureValueId, filterNonMaRIEValues);
		}

		private async Task ReSetSharedFeature(Program program, Feature feature, bool setToShared)
		{
			if (program == null || feature == null)
				return;

			// Recalculating only the current program takes priority, and setToShared is ignored in
			// that case.
			if (IsRecalculatingCurrentProgramOnly)
			{
				await FeaturesHandler.RecalculateSharedFeature(feature, program.Side);
			}
			else
			{
				if (setToShared)
				{
					await FeaturesHandler.SetFeatureToSharedValue(program.Side, feature, program.ProgramIndex);
				}
				else
				{
					await FeaturesHandler.ResetSharedValueToDefault(program.Side, feature);
				}
			}
		}

		/// <summary>
		/// On an initial fit, each feature is reset to its default, except the compression mode,
		/// which is skipped unless its value is WDRC. Otherwise each feature is restored from its
		/// saved value. Non-null values are sent by RatatoskID. The first exception stops the loop
		/// and gives false.
		/// </summary>
		internal bool SetFeaturesToInstrument(ActiveProduct ap, bool isInitialFit = false)
		{
			bool success = true;
			try
			{
				if (ap != null && FeaturesHandler != null)
				{
					foreach (Feature feature in ap.Features)
					{
						if (isInitialFit)
						{
							if (feature.FeatureID == "JALLERIX.CompressionMode" && (string)feature.FeatureValue != "WDRC")
							{
								continue;
							}
							feature.FeatureValue = feature.DefaultFeatureValue;
						}
						else
						{
							feature.InitializeFeatureValueFromSavedValue();
						}
						if (feature.FeatureValue != null)
						{
							FeaturesHandler.SetInstrumentFeature(ap.EarSide, feature.RatatoskID, feature.FeatureValue);
						}
					}
				}
			}
			catch (Exception e)
			{
				success = false;
				CyveZoLogger.Instance.Log(("SetFeaturesToInstrument failure" + e.Message), Category.Error);
			}
			return success;
		}

		internal async Task<bool> SetFeaturesToInstrumentAsync(ActiveProduct ap, bool isInitialFit = false)
		{
			// The synchronous version runs on the thread pool so the awaiting caller is not
			// blocked while features are sent.
			bool results = await Task.Run(() =>
			{
				return SetFeaturesToInstrument(ap, isInitialFit);
			});

			return results;
		}

		public async Task ApplyRemOffsetsToAllPrograms(EarSide side, CurveCollection offsets,
			bool bReset = false)
		{
			ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
			if (ap != null)
			{
				// The offsets are stored on the product before being applied, because the apply
				// helpers read them back from ap.RemOffsets.
				ap.RemOffsets = Utils.Clone(offsets) as CurveCollection;
				await ApplyOffsetsToAllPrograms(ap, bReset);
			}
		}

		public async Task ApplRemOffsetsToProgram(EarSide side, CurveCollection offsets,
			int programIndex, bool bReset = false)
		{
			ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
			if (ap != null)
			{
				ap.RemOffsets = Utils.Clone(offsets) as CurveCollection;
				await ApplyOffsetsToProgram(ap, programIndex, bReset);
			}
		}

		/// <summary>
		/// Does nothing when no offsets are stored or the collection is empty. Otherwise, for each
		/// program, the offsets are applied with the given reset flag and the program's resulting
		/// gains are sent with SatisfyCurves.EndNone.
		/// </summary>
		async Task ApplyOffsetsToAllPrograms(ActiveProduct ap, bool bReset)
		{
			CurveCollection offsets = ap.RemOffsets;
			if (offsets != null && offsets.Count > 0)
			{
				IFittingAPIGainHandler gainHandler = FittingFramework.Gain;

				foreach (IProgram program in ap.AllPrograms)
				{
					int programIndex = program.ProgramIndex;

					program.ApplyOffsets(offsets, bReset);

					await gainHandler.SetGains(ap.EarSide, program.Gains, programIndex,
						SatisfyCurves.EndNone, true);
				}
			}
		}

		async Task ApplyOffsetsToProgram(ActiveProduct ap, int programIndex, bool bReset)
		{
			CurveCollection offsets = ap.RemOffsets;
			if (offsets != null && offsets.Count > 0)
			{
				IFittingAPIGainHandler gainHandler = FittingFramework.Gain;
				// Only the program with a matching index is updated. An unknown index does
				// nothing.
				IProgram program = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == programIndex);
				if (program != null)
				{
					int prIndex = program.ProgramIndex;

					program.ApplyOffsets(offsets, bReset);

					await gainHandler.SetGains(ap.EarSide, program.Gains, prIndex,
						SatisfyCurves.EndNone, true);
				}
			}
		}

		/// <summary>
		/// Both sides re-apply their stored offsets with the reset flag set, Left before Right. The
		/// finally block clears the undo/redo history even when applying throws.
		/// </summary>
		public async Task RemReset(EarSide side = EarSide.Both)
		{
			try
			{
				if (side.ContainsSide(EarSide.Left))
				{
					ActiveProduct ap = Session.GetActiveProduct(EarSide.Left) as ActiveProduct;
					if (ap != null)
					{
						await ApplyOffsetsToAllPrograms(ap, true);
					}
				}

				if (side.ContainsSide(EarSide.Right))
				{
					ActiveProduct ap = Session.GetActiveProduct(EarSide.Right) as ActiveProduct;
					if (ap != null)
					{
						await ApplyOffsetsToAllPrograms(ap,  true);
					}
				}
			}
			finally
			{
				_UndoRedoService?.Clear();
			}
		}

		internal void PopulateCouplerCorfigs(EarSide side, bool fireEvent = true)
		{
			// Only a monaural side is handled, so Both or other combined sides do nothing.
			if (side.IsMonaural())
			{
				ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
				if (ap != null)
				{
					// The 2cc coupler curve is always fetched, alongside the curve for the
					// session's current coupler type.
					ap.TwoccCouplerCorfig =
						DeviceSession.GetCurrentConfigCouplerOffsetCurve(side,
							CouplerTypes._2CC);
					ap.CouplerCorfig =
						DeviceSession.GetCurrentConfigCouplerOffsetCurve(side,
							Session.CouplerType);

					if (fireEvent)
					{
						// When fireEvent is set, response-changed is raised before target-changed
						// for the side.
						EventHandler.RaiseCurrentProgramResponseChanged(this,
							new EventArgs<EarSide>(side));
						EventHandler.RaiseCurrentProgramTargetChanged(this,
							new EventArgs<EarSide>(side));
					}
				}
			}
		}
	    #endregion
	}

	#endregion
}
