namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    #region File Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using CyveZo.Fuse2.Domain;
    using CyveZo.Fuse2.Domain.Interfaces;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.HostData;
    using CyveZo.Fuse2.Hosts.Interfaces;
    using CyveZo.Fuse3.DomainSupport;
    using CyveZo.Fuse3.Logging;
    using CyveZo.Fuse3.Shared.Common;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Curves;
    using CyveZo.XPlatform.HardwareExtensions;

    #endregion File Usings

    internal partial class FittingAPIProgramsHandler : FittingAPIBase, IFittingAPIProgramsHandler
    {
        #region Public Methods

        /// <summary>
        /// Method that is used to ReCalculate Gain and MPO
        /// </summary>
        /// <param name="side"> side </param>
        /// <param name="reCalculateAll"> bool </param>
        public async Task ReCalculate(EarSide side, bool reCalculateAll)
        {
            if (reCalculateAll)
            {
                // ReCalculateAllPrograms only acts on a single side, so it is called once for each
                // side contained in the given side. The ProgramFitted events below are raised for
                // each side whose current program index is not -1.
                if (side.ContainsSide(EarSide.Right))
                {
                    await ReCalculateAllPrograms(EarSide.Right);
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    await ReCalculateAllPrograms(EarSide.Left);
                }

                if (side.ContainsSide(EarSide.Right))
                {
                    int programIndex = GetCurrentProgramIndex(EarSide.Right);

                    if (programIndex != -1)
                    {
                        this.EventHandler.RaiseProgramFitted(
                               this,
                               new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, int>(EarSide.Right, programIndex));
                    }
                }

                if (side.ContainsSide(EarSide.Left))
                {
                    int programIndex = GetCurrentProgramIndex(EarSide.Left);

                    if (programIndex != -1)
                    {
                        this.EventHandler.RaiseProgramFitted(
                               this,
                               new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, int>(EarSide.Left, programIndex));
                    }
                }
            }
            else
            {
                // The current-program path leaves setToShared false, so the active program keeps
                // its own values rather than the shared ones. The changed event is raised with the
                // side whether or not the refit succeeded.
                await ReCalculateCurrentProgram(side, false);

                this.EventHandler.RaiseCurrentProgramChanged(
                     this,
                     new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide>(side));
            }
            // The in-situ flags are refreshed after either path and regardless of success. A
            // missing audiogram records false.
            if (side.ContainsSide(EarSide.Right))
            {
                this.FittingFramework.SessionProperties.InSituAudiogramUsedRight =
                    this.Session.RightAudiogram?.UsingInSituCurves ?? false;
            }

            if (side.ContainsSide(EarSide.Left))
            {
                this.FittingFramework.SessionProperties.InSituAudiogramUsedLeft =
                    this.Session.LeftAudiogram?.UsingInSituCurves ?? false;
            }
        }

        /// <summary>
        ///  Reset the binaural controlsettings (programIndex = 4) for manualcontrols.
        /// </summary>
        /// <param name="ap">Active Product.</param>
        internal void ResetManualControlsBinauralSettings(ActiveProduct ap)
        {
            if (ap?.ProductStore == null)
            {
                return;
            }

            if (ap.HasConfigurableButtonEvents())
            {
                bool isMultibButtonDevice = ap.ProductStore.IsMultiButtonDevice;

                foreach (var productFeature in ap.Features)
                {
                    if (productFeature == null)
                    {
                        continue;
                    }

                    if (this.FeaturesHandler.IsMultiButtonControlFeature(productFeature.FeatureID, isMultibButtonDevice))
                    {
                        var currentProductFeatureValue = productFeature.DefaultFeatureValue;
                        if (currentProductFeatureValue == null)
                        {
                            CyveZoLogger.Instance.Log(
                                "Could not convert Multi Button feature to default",
                                XPlatform.Logging.Interfaces.Category.Debug);
                            continue;
                        }

                        productFeature.FeatureValue = currentProductFeatureValue;
                        this.FeaturesHandler.SetInstrumentFeature(ap.EarSide, productFeature.FeatureID, productFeature.DefaultFeatureValue, false);
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to recalculate Current program only.
        /// </summary>
        /// <param name="side"> Ear side </param>
        /// <param name="setToShared">Sets the curretly selected programindex to shared program.</param>
        /// <returns> false if failed </returns>
        public async Task<bool> ReCalculateCurrentProgram(EarSide side, bool setToShared, bool shouldRestorePercentGain = false, bool gainsAndMPOOnly = false)
        {
            bool success = false;

            // This flag stays true for the whole refit. Because it is reset only at the end, an
            // exception thrown inside leaves it set.
            this.IsRecalculatingCurrentProgramOnly = true;
            bool savedIsTargetFittedToGain;
            // Binaural sides return false without doing anything.
            if (side.IsMonaural())
            {
                // Retrieve the specified active product for the given side.
                // Identify the index of the currently active program for the specified side.
                // Proceed only if both the active product and the program index are valid/non-default.

                if (this.Session.GetActiveProduct(side) is ActiveProduct ap &&
                    GetCurrentProgramIndex(side) is int currentprogramIndex &&
                    currentprogramIndex != -1)
                {
                    // Try to obtain the Program instance that matches the specified program index.
                    // Ensure the program is valid before refitting.
                    if (ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == currentprogramIndex) is Program prg)
                    {
                        // savedIsTargetFittedToGain is captured here but never read again in this
                        // method.
                        savedIsTargetFittedToGain = prg.IsTargetFittedToGain;
                        if (gainsAndMPOOnly)
                        {
                            success = await this.PerformRecalculateGainsAndMPOOnProgram(prg, ap.FittingRule);
                        }
                        else
                        {
                            // Set initfree sharefeaturevalue to null.
                            await this.FeaturesHandler.ResetInitFreeSharedValue(ap.EarSide);
                            // Process Program
                            success = await this.PerformInitialFitOnProgram(prg, ap.FittingRule, setToShared).ConfigureAwait(false);
                            // This runs after the fit, because the fit may change the init-free
                            // feature that this check reads.
                            await SetFrequencyLoweringToAllProgramsIfNeeded(prg);
                        }

                        if (success)
                        {
                            // The device is synchronized only on success. The gains-and-MPO-only
                            // path does not raise ProgramFitted.
                            await this.SessionPropertiesHandler.SynchronizeWithDevice();
                            if (!gainsAndMPOOnly)
                            {
                                this.EventHandler.RaiseProgramFitted(
                                       this,
                                       new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, int>(side, currentprogramIndex));
                            }
                        }
                    }
                }
            }

            this.IsRecalculatingCurrentProgramOnly = false;
            return success;
        }

        /// <summary>
        /// Executes settings frequency lowering for all programs if the current program is marked as initfree
        /// </summary>
        /// <param name="program">The selected program instance.</param>
        private async Task SetFrequencyLoweringToAllProgramsIfNeeded(Program program)
        {
            var initFreeFeature = program.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
            // Frequency lowering is forced to "LevelOff" on every program only when the init-free
            // feature is true. If no "LevelOff" value exists, levelValue is null and is still
            // passed on.
            if (initFreeFeature != null && initFreeFeature.FeatureValue is bool valueBool && valueBool)
            {
                // Program index -1 is passed to GetProgramFeatureById.
                if (this.FeaturesHandler.GetProgramFeatureById(program.Side, "FreqLow.Level", -1) is CyveZo.Fuse3.DomainSupport.Feature feature &&
                    feature.FeatureValues != null)
                {
                    CyveZo.Fuse3.DomainSupport.FeatureValue levelValue =
                        feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");
                    await this.FeaturesHandler.SetFeatureOnAllPrograms(program.Side, "FreqLow.Level", levelValue, true);
                }
            }
        }

        /// <summary>
        /// This method is used to recalculate all programs
        /// </summary>
        /// <param name="side"> ear side that should be refitted</param>
        /// <returns></returns>
        public async Task ReCalculateAllPrograms(EarSide side, bool bRestorePercentageGain = false, bool gainsAndMPOOnly = false)
        {
            // Only a single side is handled. A binaural side value makes the call a silent no-op,
            // so callers must split sides themselves.
            if (side.IsMonaural())
            {
                // Nothing happens unless the gain handler is a FittingAPIGainHandler. A current
                // program index of -1 does not stop the refit; it is only passed on in the
                // ProgramFitted event.
                if (this.Session.GetActiveProduct(side) is ActiveProduct activeProduct &&
                    this.GetCurrentProgramIndex(side) is int currentprogramIndex &&
                    this.GainHandler is FittingAPIGainHandler fittingAPIGainHandler)
                {
                    await this.CalibrationHandler.LogMSGCurves(side);

                    var tasks = new List<Task>();

                    foreach (Program program in activeProduct.AllPrograms)
                    {
                        tasks.Add(Task.Run(async () =>
                        {
                            // Features are cached before the refit of this program so that
                            // RestoreFeaturesAfterReCalculate can put them back once every program
                            // has been refitted.
                            this.CacheFeaturesToPreserveOnReCalculate(program);
                            if (gainsAndMPOOnly)
                            {
                                await this.PerformRecalculateGainsAndMPOOnProgram(program, activeProduct.FittingRule);
                            }
                            else
                            {
                                await this.FeaturesHandler.ResetInitFreeSharedValue(side);
                                await this.PerformInitialFitOnProgram(program, activeProduct.FittingRule, false);
                            }
                        }));
                    }

                    // All program tasks must finish before targets are regenerated and the device
                    // is synchronized, so both steps see every refitted program. The tasks run
                    // concurrently on the thread pool, so the per-program work shares the feature
                    // handler across threads.
                    await Task.WhenAll(tasks).ConfigureAwait(false);

                    // Targets are regenerated once for the whole side after all programs are
                    // refitted, rather than once per program.
                    await this.FittingRuleHandler.RegenerateTargetsAsync(side, true);
                    await this.SessionPropertiesHandler.SynchronizeWithDevice();

                    if (!gainsAndMPOOnly)
                    {
                        EventHandler.RaiseProgramFitted(
                           this,
                           new CyveZo.Fuse3.Shared.Common.EventArgs<EarSide, int>(side, currentprogramIndex));
                    }

                    // Restoring runs only after the ProgramFitted event and after device
                    // synchronization, and runs one program at a time. The restored values
                    // therefore do not take part in the refit itself.
                    await activeProduct.AllPrograms.ForEachAsync(async p =>
                    {
                        await this.RestoreFeaturesAfterReCalculate(p);
                    });
                }
            }
        }

        /// <summary>
        /// Asynchronously regenerates gain and MPO targets for all programs of the instrument
        /// on the specified ear side.
        /// </summary>
        /// <param name="side">The ear side.</param>
        public async Task ResetGainAndMPOForProgramsAsync(EarSide side)
        {
            await this.FittingRuleHandler.RegenerateTargetsAsync(side, true).ConfigureAwait(false);
            await this.SessionPropertiesHandler.SynchronizeWithDevice();
        }

        /// <summary>
        ///  Reset the initfree and freqeuncy lowering.
        /// </summary>
        /// <param name="ap">Active Product.</param>
        internal async Task<bool> InitFreeOffOnFrequencyLowering(ActiveProduct ap)
        {
            if (ap == null)
            {
                return false;
            }

            foreach (Program program in ap.AllPrograms)
            {
                CyveZo.Fuse3.DomainSupport.Feature freqLowFeature = program.Features.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
                if (freqLowFeature != null)
                {
                    // A missing or non-FeatureValue value counts as not "LevelOff". The method
                    // stops at the first program whose frequency lowering is active, clears the
                    // shared init-free value once, and returns true.
                    if ((freqLowFeature.FeatureValue as FeatureValue)?.FeatureValueId != "LevelOff")
                    {
                        await FeaturesHandler.SetInitFreeSharedValue(ap.EarSide, false);
                        return true;
                    }
                }
            }

            // False means no program had frequency lowering turned on, so the init-free value was
            // left unchanged.
            return false;
        }

        /// <summary>
        ///  Return true if any program has frequency lowering.
        /// </summary>
        /// <param name="ap">Active Product.</param>
        internal bool HasFreqLoweringFeature(ActiveProduct ap)
        {
            if (ap == null)
            {
                return false;
            }

            // A program with null Features is skipped rather than treated as an error.
            foreach (Program program in ap.AllPrograms)
            {
                if (program.Features != null)
                {
                    bool hasFreqLoweringFeature = program.Features.Any(f => f.FeatureID == "FreqLow.Level");
                    if (hasFreqLoweringFeature)
                    {
                        return hasFreqLoweringFeature;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// <para>
        /// This method sets directionality values based on the detected receiver type.
        /// </para>
        /// </summary>
        /// <remarks>
        /// This is required because we handle two cases regarding to the directionality: Using old receiver or using MaRIE receiver
        /// and this should be handled before the first fitting
        /// </remarks>
        public async Task SyncDirectionalityValuesToReceiverType()
        {
            await this.SyncDirectionalityValuesToReceiverType(EarSide.Left);
            await this.SyncDirectionalityValuesToReceiverType(EarSide.Right);
        }

        /// <summary>
        /// <para>
        /// This method sets directionality value of specific side based on the detected receiver type.
        /// </para>
        /// </summary>
        /// <remarks>
        /// This is required because we handle two cases regarding to the directionality: Using old receiver or using MaRIE receiver
        /// and this should be handled before the first fitting
        /// </remarks>
        internal async Task SyncDirectionalityValuesToReceiverType(EarSide side)
        {
            if (!side.IsMonaural())
            {
                return;
            }

            // Both detected receiver types are read before the null product check. The
            // opposite-side value is not used further in this method.
            ActiveProduct activeProduct = side == EarSide.Right ?
                this.Session.RightActiveProduct as ActiveProduct :
                this.Session.LeftActiveProduct as ActiveProduct;

            // If no receiver is detected, NoReceiver is used.
            ReceiverType detectedReceiverType = ConnectionHandler.GetDetectedReceiver(side)?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;
            ReceiverType detectedReceiverTypeForOppositeSide = ConnectionHandler.GetDetectedReceiver(side.ReturnOppositeSide())?.CurrentReceiverData?.ReceiverType ?? ReceiverType.Undefined;

            if (activeProduct == null)
            {
                return;
            }

            // Products that cannot detect receivers keep their directionality values unchanged.
            if (!activeProduct.IsDetectableReceiverSupported)
            {
                return;
            }

            // If the detected receiver is MaRIE but MaRIE receivers aren't supported - abort
            if (detectedReceiverType == ReceiverType.MaVRIE && !activeProduct.IsMaRIEReceiverSupported)
            {
                return;
            }

            // Binaural visibility is computed once per side and reused for every program and
            // value.
            var binauralVisibility = await this.HasBinauralFittingData(side);

            bool shouldUseMaRIEReceiverFeatures = SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();
            var valueIDsDictionary = MaRIEDirectionalityConverter.GetMaRIEToFromMapping(shouldUseMaRIEReceiverFeatures);

            foreach (Program program in activeProduct.AllPrograms)
            {
                if (program == null)
                {
                    continue;
                }

                CyveZo.Fuse3.DomainSupport.Feature productFeature = program.Features.FirstOrDefault(f => f.FeatureID == "Directionality");

                if (productFeature == null)
                {
                    continue;
                }

                // This flag comes from the feature itself, so it can differ between programs.
                bool isLowerPricePointWithMaRIESupport = MaRIEDirectionalityConverter.IsLowerPricePointWithMaRIESupport(productFeature);
                CyveZo.Fuse3.DomainSupport.FeatureValue currentFeatureValue = productFeature.FeatureValue as CyveZo.Fuse3.DomainSupport.FeatureValue;

                // If MaRIE features are not used on a lower price point, the MaRIE values
                // must be converted to the mapped lower price point directionality values
                bool convertFromMaRIEForLowerPricePoint = isLowerPricePointWithMaRIESupport && !shouldUseMaRIEReceiverFeatures;
                foreach (CyveZo.Fuse3.DomainSupport.FeatureValue featureValue in productFeature.FeatureValues)
                {
                    if (featureValue == null)
                    {
                        continue;
                    }

                    string mappedId = string.Empty;
                    string featureValueId = featureValue.FeatureValueId;

                    // The dictionary mapping wins. The lower price point mapping is used only for
                    // ids that the dictionary does not contain.
                    if (valueIDsDictionary.ContainsKey(featureValueId))
                    {
                        mappedId = valueIDsDictionary[featureValueId];
                    }
                    else
                    {
                        if (isLowerPricePointWithMaRIESupport)
                        {
                            mappedId = MaRIEDirectionalityConverter.GetMappedValueIdForMaRIELowerPricePoint(shouldUseMaRIEReceiverFeatures, binauralVisibility, featureValueId);
                        }
                    }

                    if (string.IsNullOrEmpty(mappedId))
                    {
                        continue;
                    }

                    CyveZo.Fuse3.DomainSupport.FeatureValue mappedValue = MaRIEDirectionalityConverter.GetMappedValue(productFeature, mappedId, featureValue.FeatureValueId);

                    if (mappedValue == null)
                    {
                        continue;
                    }

                    // we want to use the feature json configured feature value id for any comparison - the features read from the device have a different format
                    mappedId = mappedValue.FeatureValueId;

                    // We are using the Binaural and Monaural attributes to pick the right value to show
                    // If it is Binaural, we are checking if the requested mapped Id is visible (as a binaural value)
                    // For that we are using the EarToEarHandler
                    bool isVisibleBasedOnProgramFocusValue = true;
                    // Binaural-only values are shown only when binaural data exists, the value is
                    // visible on both ears, and it is not restricted by CROS fitting.
                    // Monaural-only values are shown only when binaural data does not exist.
                    // Values with neither flag are always shown.
                    if (mappedValue.NeedsBinaural)
                    {
                        isVisibleBasedOnProgramFocusValue = binauralVisibility && this.IsBinauralDirectionalityValueVisible(program, mappedId) && !this.CrosBiCrosHandler.IsCrosFittingRestrictedValue(mappedId);
                    }
                    else if (mappedValue.NeedsMonaural)
                    {
                        isVisibleBasedOnProgramFocusValue = !binauralVisibility;
                    }

                    // Hide the current feature value
                    featureValue.IsVisible = false;

                    // Show the mapped value
                    mappedValue.IsVisible = isVisibleBasedOnProgramFocusValue;

                    // Set our mapped value on the feature
                    if (!mappedValue.IsVisible)
                    {
                        continue;
                    }

                    // Current, selected, default and recommended are each checked on their own.
                    // Only the selected value is written to the device.
                    if (productFeature.CurrentFeatureValue == featureValue.FeatureValueId ||
                        this.NeedConvertFromMaRIEForLowerPricePoint(convertFromMaRIEForLowerPricePoint, productFeature.CurrentFeatureValue))
                    {
                        productFeature.CurrentFeatureValue = mappedValue.FeatureValueId;
                    }

                    if ((productFeature.FeatureValue as FeatureValue)?.FeatureValueId == featureValue.FeatureValueId ||
                        this.NeedConvertFromMaRIEForLowerPricePoint(convertFromMaRIEForLowerPricePoint, (productFeature.FeatureValue as FeatureValue)?.FeatureValueId))
                    {
                        // set the mapped value on the feature
                        productFeature.FeatureValue = mappedValue;

                        // Update the program feature with the mapped value
                        bool forcePropertyChanged = false;

                        await this.FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "Directionality", mappedValue, forcePropertyChanged);
                    }

                    if ((productFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId == featureValue.FeatureValueId ||
                        this.NeedConvertFromMaRIEForLowerPricePoint(convertFromMaRIEForLowerPricePoint, (productFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId))
                    {
                        productFeature.DefaultFeatureValue = mappedValue;
                    }

                    if ((productFeature.RecommendedFeatureValue as FeatureValue)?.FeatureValueId == featureValue.FeatureValueId ||
                        this.NeedConvertFromMaRIEForLowerPricePoint(convertFromMaRIEForLowerPricePoint, (productFeature.RecommendedFeatureValue as FeatureValue)?.FeatureValueId))
                    {
                        productFeature.RecommendedFeatureValue = mappedValue;
                    }
                }

                // Convert a remaining MaRIE value to the base value of the lower price point
                if (currentFeatureValue != null && convertFromMaRIEForLowerPricePoint)
                {
                    if (MaRIEDirectionalityConverter.IsMaRIEValueForLowerPricePoint(currentFeatureValue.FeatureValueId))
                    {
                        string newFeatureId = MaRIEDirectionalityConverter.GetMappedBassValueIdForMaRIELowerPricePoint(productFeature, currentFeatureValue.FeatureValueId);
                        if (!string.IsNullOrEmpty(newFeatureId))
                        {
                            // If no value with the base id exists, newfeatureValue is null and the
                            // next lines dereference it.
                            CyveZo.Fuse3.DomainSupport.FeatureValue newfeatureValue = productFeature.FeatureValues.FirstOrDefault(value => value != null && value.FeatureValueId == newFeatureId);
                            await this.FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, "Directionality", newfeatureValue, false);
                            productFeature.CurrentFeatureValue = newfeatureValue.FeatureValueId;

                            productFeature.RecommendedFeatureValue = newfeatureValue;
                            productFeature.DefaultFeatureValue = newfeatureValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if need to convert directionality from MaRIE to lower price point
        /// </summary>
        /// <param name="convertFromMaRIE"> Whether need to convert directionality from MaRIE to lower price point </param>
        /// <param name="currentFeatureValue"> Current feature value </param>
        /// <returns> True if need to convert directionality from MaRIE to lower price point </returns>
        private bool NeedConvertFromMaRIEForLowerPricePoint(bool convertFromMaRIE, string currentFeatureValue)
        {
            return convertFromMaRIE && MaRIEDirectionalityConverter.IsMaRIEValueForLowerPricePoint(currentFeatureValue);
        }

        /// <summary>
        /// <para>
        /// Check if "binaural" directionality value is visible, as we don't sync it for some
        /// directionality values.
        /// </para>
        /// </summary>
        /// <param name="program">The program.</param>
        /// <param name="mappedId">The mapped value id.</param>
        /// <returns>False if the value is not visible. True if it is</returns>
        private bool IsBinauralDirectionalityValueVisible(Program program, string mappedId)
        {
            // In a non-binaural session, binaural values are never visible.
            if (!this.Session.IsBinaural)
            {
                return false;
            }

            if (program == null || string.IsNullOrEmpty(mappedId))
            {
                return false;
            }

            // The value must pass the focus check for this side and also exist on both sides.
            return this.EarToEarHandler.IsVisibleBasedOnFocusValue(program.Side, mappedId) && this.EarToEarHandler.IsAvailableOnBothSides(program, mappedId);
        }

        /// <summary>
        ///  Determines whether the binaural fitting data is available for the specified ear side.
        /// </summary>
        /// <param name="side">The ear side to check.</param>
        /// <returns>Returns true if the binaural fitting data is available for the specified ear side; otherwise, false.</returns>
        private async Task<bool> HasBinauralFittingData(EarSide side)
        {
            bool isKnownBinauralSession = this.Session.IsBinaural && this.Session.IsEarToEarEnabled;
            // The paired-device check is only awaited when the session is not already a known
            // binaural E2E session. A null properties handler counts as false.
            bool binauralVisibility = isKnownBinauralSession ||
                (await (this.ConnectionValidation?.IsMonauralReadFromBinaurallyPairedDevice(side) ?? Task.FromResult(false)));
            return binauralVisibility;
        }

        /// <summary>
        /// Method that is used to get A program slot by filtering
        /// </summary>
        /// <param name="side"> EarSide</param>
        /// <param name="programIndex"> index of program</param>
        /// <returns> returns program slots </returns>
        public async Task<IUIProgramSlot> GetProgramSlot(EarSide side, int programIndex)
        {
            IUIProgramSlot slot = null;
            // For a binaural side, null is returned.
            if (side.IsMonaural())
            {
                var slots = new List<IUIProgramSlot>();
                var programSlots = await this.GetProgramsSlots(side);
                if (programSlots != null && programSlots.Count > 0)
                {
                    slots.AddRange(programSlots);
                }

                var accessorySlots = this.GetProgramAccessorySlots(side);
                if (accessorySlots != null && accessorySlots.Count > 0)
                {
                    slots.AddRange(accessorySlots);
                }

                // Program slots are added before accessory slots, so when an index appears in both
                // lists, the program slot wins. When nothing matches, null is returned.
                foreach (var programSlot in slots)
                {
                    if (programSlot != null && programSlot.ProgramIndex == programIndex)
                    {
                        slot = programSlot;
                        break;
                    }
                }
            }

            return slot;
        }

        /// <summary>
        /// Method that is used to get all program slots by the earside
        /// </summary>
        /// <param name="side">Side </param>
        /// <returns> returns list of program slots</returns>
        public async Task<List<IUIProgramSlot>> GetProgramSlots(EarSide side)
        {
            // For a binaural side, an empty list is returned, never null.
            var slots = new List<IUIProgramSlot>();
            if (side.IsMonaural())
            {
                var programSlots = await this.GetProgramsSlots(side);
                if (programSlots != null && programSlots.Count > 0)
                {
                    slots.AddRange(programSlots);
                }

                var accessorySlots = this.GetProgramAccessorySlots(side);
                if (accessorySlots != null && accessorySlots.Count > 0)
                {
                    slots.AddRange(accessorySlots);
                }

                // filter the available environments from slots
                slots.ForEach(slot =>
                {
                    // Null slots or an id of 0 are left untouched.
                    short envId = slot?.EnvironmentId ?? 0;
                    if (envId > 0)
                    {
                        var availableEnvironments = slot?.AvailableEnvironments;
                        // An environment id that is not in the slot's available environments is
                        // reset to 0. This also happens when the available environments list is
                        // null. The reset changes the slot object itself.
                        if (availableEnvironments?.Any(env => env.Key == envId) != true)
                        {
                            slot.EnvironmentId = 0;
                        }
                    }
                });
            }

            return slots;
        }

        #endregion Public Methods
    }
}
