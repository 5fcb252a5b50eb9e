using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIProgramsHandler : FittingAPIBase, Interfaces.IFittingAPIProgramsHandler
    {
        private DomainEnvironment? FindEnvironment(ActiveProduct targetProduct, short envId)
        {
            // Note: we have to check both env ID & Alt ENV ID
            var env = targetProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == envId);
            // Only when the direct ID lookup misses do the fallbacks run, so a product that lists
            // the requested environment itself always gets that exact entry.
            if (env == null)
            {
                // We did not find the environment in supported envs list
                // If we are looking for remoteEdit
                // find remoteCore in supported env list - and also vice verca
                if (envId == (short)EnvironmentType.RemoteEdit)
                {
                    // RemoteEdit is mapped through its alternate ID and matched on XML_NAME_ID
                    // rather than EnvironmentID, so the lookup key differs from the RemoteCore
                    // branch below.
                    var altEnv = CyveZo.Fuse2.Config.ConfigMan.Instance.GetAlternateEnvironmentID(envId);
                    env = targetProduct.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == altEnv);
                }
                else if (envId == (short)EnvironmentType.RemoteCore)
                {
                    // RemoteCore falls back straight to the RemoteEdit environment by ID, making
                    // the two types stand in for each other in either direction.
                    env = targetProduct.SupportedEnvironments.FirstOrDefault(e => e.EnvironmentID == (short)EnvironmentType.RemoteEdit);
                }


                // if we havent found it still - return from env-list
                env ??= targetProduct.SupportedEnvironments.FirstOrDefault(e => e.EnvironmentID == (short)EnvironmentType.Open);
            }
            // Null only when neither the requested, alternate nor Open environment is in the
            // supported list.
            return env;
        }

        /// <summary>
        /// Synchronizes accessory programs between products.  If any programs were added, it will
        /// return true.  Otherwise, false is returned.
        /// </summary>
        private async Task<bool> SynchronizeAccessoryPrograms(ActiveProduct sourceProduct, ActiveProduct targetProduct)
        {
            if (sourceProduct == null || targetProduct == null)
            {
                return false;
            }

            // Stays true if the target had extra accessory programs removed or gained any program,
            // even when no program was added.
            bool ret = false;

            // First, we need to make sure that both products have the same number
            // of accessory programs.  We are only dealing with streaming mics
            // so if the product has different number of programs then the other one,
            // we need to add whatever is missing.
            // we also need to remove any extra programs found on either product.
            List<Program>? additionalPrograms = GetAdditionalPrograms(sourceProduct.AccessoryPrograms, targetProduct.AccessoryPrograms);

            if (additionalPrograms != null && additionalPrograms.Any())
            {
                ret = true;
            }

            // Programs on the target whose index has no match on the source are removed first, so
            // indexes freed here can be reused by the additions below.
            additionalPrograms?.ForEach(p =>
            {
                RemoveProgram(targetProduct.EarSide, p.ProgramIndex);
            });
            // Recomputed after the removals: these are source programs whose index is missing on
            // the target. The result is null when nothing is missing.
            additionalPrograms = GetAdditionalPrograms(targetProduct.AccessoryPrograms, sourceProduct.AccessoryPrograms);
            // GetAdditionalPrograms returns null rather than an empty list, so a null result is
            // treated as an empty list here.
            await (additionalPrograms ?? new List<Program>()).ForEachAsync(async p =>
            {
                var envId = p.EnvironmentId;
                var env = targetProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == envId);
                if (env == null)
                {
                    // When the target does not support the source program's environment ID, the
                    // alternate environment from ConfigMan is tried; if that also fails, the
                    // program is skipped and nothing is added for it.
                    env = GetAlternateEnvironment(targetProduct, envId);
                }
                if (env != null)
                {
                    ret = true;
                    // The new program keeps the source program's index so both ears line up by
                    // index, then gets an initial fit using the target ear's fitting rule.
                    Program program = await CreateAndSetUpProgram(targetProduct, p.ProgramIndex, env, false);
                    await PerformInitialFitOnProgram(program, targetProduct.FittingRule);
                }
            });

            return ret;
        }

        /// <summary>
        /// Copies the pattern from the opposite ear onto the side that was just added. Both active
        /// products are dereferenced, so this expects a binaural session.
        /// </summary>
        public Task SynchronizeLedLightPattern(EarSide addedSide)
        {
            var right = Session.RightActiveProduct as Domain.ActiveProduct;
            var left = Session.LeftActiveProduct as Domain.ActiveProduct;

            if (addedSide == EarSide.Right && right.ProductStore.IsLEDLightPatternSupported)
            {
                right.LEDLightPattern = left.LEDLightPattern;
            }
            else if (addedSide == EarSide.Left && left.ProductStore.IsLEDLightPatternSupported)
            {
                left.LEDLightPattern = right.LEDLightPattern;
            }
            return Task.CompletedTask;
        }

        private DomainEnvironment? GetAlternateEnvironment(ActiveProduct ap, short envId)
        {
            // The alternate ID is looked up before the null checks, so it is computed even when
            // the product or its environment list is missing.
            String altEnv = ConfigMan.GetAlternateEnvironmentID(envId);

            if (ap == null)
            {
                return null;
            }

            var supportedEnv = ap.SupportedEnvironments;

            if (supportedEnv == null)
            {
                return null;
            }

            return supportedEnv.FirstOrDefault(e => e.XML_NAME_ID == altEnv);
        }

        /// <summary>
        /// Returns the programs in programs2 whose ProgramIndex appears nowhere in programs1,
        /// matching only by index. Example: programs1 indexes {0,1}, programs2 indexes {1,2,3}
        /// gives the programs at 2 and 3.
        /// </summary>
        private List<Program>? GetAdditionalPrograms(List<Program> programs1, List<Program> programs2)
        {
            var retVal = new List<Program>();
            foreach (Program p2 in programs2)
            {
                IProgram? p1 = programs1.Where(p => p.ProgramIndex == p2.ProgramIndex).FirstOrDefault();
                if (p1 == null)
                {
                    retVal.Add(p2);
                }
            }

            // An empty result is returned as null, so every caller must handle null rather than an
            // empty list.
            return retVal.Count > 0 ? retVal : null;
        }

        /// <summary>
        /// Current Compression Mode on currently selected program on the specified ear
        /// </summary>
        /// <param name="side">EarSide that this applies to</param>
        /// <returns>CompressionMode enum from the Program</returns>
        public CurveCompressionMode CurrentCompressionMode(EarSide side)
        {
            // 0 is the Undefined value; it is returned when there is no product or no program at
            // the current index.
            CurveCompressionMode mode = 0; // Undefined
            var ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                var programIndex = GetCurrentProgramIndex(side);
                var prog = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == programIndex) as Program;
                if (prog != null)
                {
                    mode = prog.CurrentCompressionMode;
                }
            }
            return mode;
        }

        /// <summary>
        /// current compression mode on a program from specific ear
        /// </summary>
        /// <param name="side">side (product)</param>
        /// <param name="programIndex">program index</param>
        public CurveCompressionMode CurrentProgramCompressionMode(EarSide side, int programIndex)
        {
            CurveCompressionMode mode = 0; // Undefined
            var ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                var prog = ap.AllPrograms.FirstOrDefault(x => x.ProgramIndex == programIndex) as Program;
                if (prog != null)
                {
                    mode = prog.CurrentCompressionMode;
                }
            }
            return mode;
        }

        /// <summary>
        /// default compression mode based on program on the same side
        /// </summary>
        /// <param name="side">side (product)</param>
        /// <param name="newProgramIndex">of program being added</param>
        /// <returns>default compression mode for new program</returns>
        public CurveCompressionMode GetNewProgramDefaultCompressionMode(EarSide side, int newProgramIndex)
        {
            // By default, new program should read current CM
            // but if there are different Cm on existing programs the new program should get the most recommended one
            // for 3.2 skuMax needs to be supported but we do not add a new EP param, so here we should
            // exclude the skuMax if it is read from such a percel
            CurveCompressionMode? newCompressionMode = null;
            // ap may be null; the null-conditional loop bound then makes the loop run zero times
            // and leaves the mode unset.
            var ap = Session.GetActiveProduct(side) as ActiveProduct;
            // This loop checks if all programs have same CompressionMode
            for (var i = 0; i < ap?.AvailablePrograms?.Count; i++)
            {
                // Getting first program apart from newly created program
                if (ap.AvailablePrograms[i] != null && ap.AvailablePrograms[i].ProgramIndex != newProgramIndex)
                {
                    // The first existing program sets the candidate mode. Any later program with a
                    // different mode clears it and stops the scan, so a value survives only when
                    // all existing programs agree.
                    if (!newCompressionMode.HasValue)
                    {
                        // This is there only so we know what to set the CM to if they are all the same
                        newCompressionMode = ap.AvailablePrograms[i].CurrentCompressionMode;
                    }
                    else if (newCompressionMode != ap.AvailablePrograms[i].CurrentCompressionMode)
                    {
                        // Clearing to null here is what lets the experienced-user override below
                        // run; it only applies when the modes disagree or there are no other
                        // programs.
                        newCompressionMode = null;
                        break;
                    }
                }
            }

            // Override as linear if the user is experienced level.
            if (!newCompressionMode.HasValue 
                && ap != null
                && ap.SupportsMultipleCompressionModes
                && ap.SupportsMultipleCompressionModesInCurrentConfiguration
                && this.Session?.Patient?.ExperienceLevel == ExperienceLevels.ExperienceLinear
                && !SessionPropertiesHandler.IsSideRestrictedByFittingType(side))
            {
                var linearCompressionMode = CurveCompressionMode.Linear.ToString();
                // The level-specific CompressionMode feature lists the values this program
                // accepts, so Linear is chosen only if it is one of them.
                var feature = FeaturesHandler.GetProgramFeatureById(side, "JALLERIX.CompressionMode", newProgramIndex) as Feature;
                // We need to check if level specific CM's session param supports linear, since some of
                // our prior generation products (like Astro 6) do not. This generally means skus that SKU Max supports.
                // Skumax is not enabled as of this writing for 3.2, but would be in the future
                var linearFeatureValueSupported = feature?.FeatureValues?.FirstOrDefault(f => f.FeatureValueId == linearCompressionMode);

                if (linearFeatureValueSupported != null)
                {
                    newCompressionMode = CurveCompressionMode.Linear;
                }
                else
                {
                    // SemiLinear is tried only when Linear is not offered. If neither is offered,
                    // the mode stays unset.
                    var semiLinearCompressionMode = CurveCompressionMode.SemiLinear.ToString();
                    var semiLinearFeatureValueSupported = feature?.FeatureValues?.FirstOrDefault(f => f.FeatureValueId == semiLinearCompressionMode);
                    if (semiLinearFeatureValueSupported != null)
                    {
                        newCompressionMode = CurveCompressionMode.SemiLinear;
                    }
                }
            }

            // Undefined is returned whenever the existing modes disagree and no override applied.
            return newCompressionMode ?? CurveCompressionMode.Undefined;
        }

        public List<TBWCategory>? LoadTextBasedWizardSolutions(EarSide side)
        {
            List<TBWCategory>? retVal = null;
            // Only a single ear is handled; Both yields null.
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null && ap.ProductStore != null)
                {
                    // We load the whole TBW DB - for all Die SN Upper XXXX.
                    // So we can now find single TBW in the Object model that will contain all of the solutions.
                    // no longer have to look into others.
                    retVal = Session.ConfigMan.LoadTextBasedWizardSolutions(ap.ProductStore);
                }
            }

            return retVal;
        }


        public async Task UpdateNoiseTrackerClassifiers(IActiveProduct ap)
        {
            if (ap != null)
            {
                await ap.AllPrograms.ForEachAsync(async p =>
                {
                    // This assumes every entry in AllPrograms is a Program; any other IProgram
                    // would make p null here.
                    await (p as Program).Features.ForEachAsync(async f =>
                    {
                        if (f.FeatureID == "NoiseTracker" && f.FeatureValue != null)
                        {
                            var value = (f.FeatureValue as FeatureValue)?.FeatureValueId;
                            // Every NoiseTracker value other than PerEnv, including a value whose
                            // ID is null, gets the non-PNR classifiers.
                            if (value != "PerEnv")
                            {
                                await SetNoiseTrackerNonPnrClassifiers(p as Program);
                            }
                        }
                    });
                });
            }
        }

        /// <summary>
        /// this method prepares and returns the recommended DFS value
        /// This should be called when the E2E checkbox is toggled
        /// </summary>
        /// <param name="program">program for which the recommended value needs to be set</param>
        public async Task SetRecommendedDFSValue(IProgram program)
        {
            if (program != null)
            {
                FeatureValue? recommendedValue = null;
                var dfsFeature = program.Features?.FirstOrDefault(f => f.FeatureID == "DFS");
                if (dfsFeature != null)
                {
                    // dfsFeature.FeatureValue should be equal to dfsFeature.DefaultFeatureValue - this is because if the MSG is not calculated 
                    // then the recommended DFS value is "Off"
                    recommendedValue = dfsFeature.DefaultFeatureValue as FeatureValue;

                    // recommendedValue would have been set to a default after the above check. so navigating further will give us the recommended value
                    if (program.MSGCurve != null)
                    {
                        // With the above code, we have stored a default FeatureValue in recommendedValue, but this will be-
                        // overridden with the API result
                        FeatureValue? recommendedValueFromAPICall = this.SessionPropertiesHandler.GetRecommendedDFSValue(program);
                        if (recommendedValueFromAPICall != null)
                        {
                            recommendedValue = recommendedValueFromAPICall;

                        }

                    }

                    // The local feature is updated before the handler call, which then applies the
                    // same value through FeaturesHandler.
                    dfsFeature.FeatureValue = recommendedValue;
                    await this.FeaturesHandler.SetFeatureOnProgram(program.Side,
                                                                    program.ProgramIndex,
                                                                    dfsFeature.FeatureID,
                                                                    dfsFeature.FeatureValue);
                }
            }
        }

        /// <summary>
        /// Entry point for starting initialization of any MFI specific product
        /// </summary>
        /// <param name="ap">new produce before affecting current configuration</param>
        private void InitilizeMFIProductProgramNames(ActiveProduct? ap)
        {
            if (ap == null)
            {
                return;
            }

            foreach (Program program in ap.AllPrograms)
            {
                // env can be null when the program's environment is not supported; the overload
                // below then leaves that program unchanged.
                var env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);
                InitilizeMFIProductProgramNames(program, env);
            }
        }

        private void InitilizeMFIProductProgramNames(Program? program, DomainEnvironment env)
        {
            if (program != null && env != null)
            {
                // Fixed display name length used for every remote control program name.
                program.ProgramDisplayNameLength = 27;  // RC_OS_LENGTH - From ModelPreprocessor

                var isMFISupported = SessionPropertiesHandler.GetActiveProduct(program.Side)?.ProductStore?.IsMFISupported ?? false;
                if (env.RemoteControlAppName != null && env.EnvironmentName != null)
                {
                    // This assignment is overwritten by both branches below, except in the BLEV2
                    // branch when the name has no ';' separator.
                    program.DisplayName = env.RemoteControlAppName;
                }

                var validation = new RCProgramNamesValidation(Session, CrosBiCrosHandler);
                // Non-MFI BLEV2 names come as "pairing name;app name", and only the part after the
                // first ';' is used as the display name.
                if (env.RemoteControlAppName != null && !isMFISupported && env.Type == EnvironmentType.BLEV2)
                {
                    // Handle BLEV2 naming conventions from DB.
                    // [BLE Pairing name/UntacChamberText];[MFI Name/RemoteControlApp]
                    var normalizedNames = env.RemoteControlAppName.Split(';').ToList();
                    if (normalizedNames.Count > 1)
                    {
                        // The full unsplit string is passed in as the second argument alongside
                        // the chosen part.
                        program.DisplayName = validation.ValidateBLEProgramNameLength(normalizedNames[1], env.RemoteControlAppName, program.ProgramIndex);
                    }
                }
                else
                {
                    // Assign display name to RC App Name
                    program.DisplayName = validation.ValidateBLEProgramNameLength(env.RemoteControlAppName, env.RemoteControlAppName, program.ProgramIndex);
                }
            }
        }

        /// <summary>
        /// Using pattern from BLE FF legacy code to replace %X tokens with program index
        /// Not ideal - but not worth the effort to refactor/multi language support.
        /// </summary>
        /// <param name="program">program that get new display text</param>
        /// <param name="format">string with % tokens</param>
        /// <param name="isAccessoryProgram">true if accessory program</param>
        private void InitilizeDisplayProgramNames(Program? program, String format, bool isAccessoryProgram = false)
        {
            if (program != null && !string.IsNullOrWhiteSpace(format))
            {
                if (isAccessoryProgram)
                {
                    // Accessory Programs will have empty display name
                    program.DisplayName = string.Empty;
                    // Accessory programs always get an empty name, whatever the format string is.
                    return;
                }

                // The format's % tokens are filled from the program's location, so the name
                // depends on where the program sits rather than on its environment.
                program.DisplayName = program.GetDisplayNameFromLocation(format);
            }
        }

        /// <summary>
        /// go over ALL programs on a product, and call InitilizeDisplayProgramNames to set
        /// the correct display name based on index
        /// </summary>
        /// <param name="ap">target product</param>
        /// <param name="format">string with % tokens</param>
        private void InitializeDisplayNames(ActiveProduct? ap, String format)
        {
            if (ap == null || string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            foreach (Program program in ap.AvailablePrograms)
            {
                InitilizeDisplayProgramNames(program, format);
            }
            foreach (var program in ap.AccessoryPrograms)
            {
                InitilizeDisplayProgramNames(program, format, isAccessoryProgram: true);
            }
        }

        internal void InitializeProgramDisplayNames(EarSide side)
        {
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                // Wired products keep their names unchanged.
                if (ap == null || ap.ProductStore == null || (ap.IsWireless == false))
                {
                    return;
                }

                // MFI and BLE products take their names from the environment's remote control app
                // name rather than from the ProgramPrefix format.
                if (ap.ProductStore!.IsMFISupported || IsBLEDevice(side))
                {
                    InitilizeMFIProductProgramNames(ap);
                    return;
                }

                String? programDisplayNameFormat = Session.ConfigMan.StrServiceManager.GetString(ProgramPrefix).StringValue;
                InitializeDisplayNames(ap, programDisplayNameFormat);
            }
        }

        /// <summary>
        /// Both is split into one call per ear, so the monaural check below always holds after that
        /// split.
        /// </summary>
        public void RefreshDisplayTargets(EarSide side)
        {
            if (side == EarSide.Both)
            {
                // R
                RefreshDisplayTargets(EarSide.Right);
                //L
                RefreshDisplayTargets(EarSide.Left);
                return;
            }

            // we dont need to check if this is a monaural fitting here (since we early exit in the binaural case above) but we will leave it here just in case ...
            if (side.IsMonaural())
            {
                var ap = Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null)
                {
                    ap.AllPrograms.ForEach(x => x.InitializeDisplayTargets());
                }
            }
        }
        #region BLE Code

        public bool IsBLEDevice(EarSide side)
        {
            return DeviceSession?.IsBLEDevice(side) ?? false;
        }

        #endregion BLE Code
        public bool AreTSGValuesInSyncOnPrograms()
        {
            var retVal = false;
            string TSGKeyString = "TSG.Enabled";
            if (Session.RightActiveProduct != null && Session.LeftActiveProduct != null)
            {
                // Programs are paired by list position up to the binaural count, so this assumes
                // both ears hold at least that many programs in the same order.
                int NumOfPrograms = this.EarToEarHandler.GetBinauralProgramsCount();
                for (int i = 0; i < NumOfPrograms; i++)
                {
                    Program leftProgram = (Session.LeftActiveProduct as ActiveProduct).AllPrograms[i] as Program;
                    Program rightProgram = (Session.RightActiveProduct as ActiveProduct).AllPrograms[i] as Program;

                    if (rightProgram.IsFeatureAvailableAndOn(TSGKeyString) &&
                        leftProgram.IsFeatureAvailableAndOn(TSGKeyString)
                        && this.EarToEarHandler.ShouldSyncTSGFeatures(rightProgram, leftProgram))
                    {
                        if (this.EarToEarHandler.AreTSGValuesInSync(rightProgram, leftProgram))
                        {
                            // One in-sync pair with TSG on for both ears is enough to return true;
                            // false means no such pair was found.
                            retVal = true;
                            break;
                        }
                    }
                }
            }

            return retVal;
        }

        #region Features preserved on recalculate
        private void CacheFeaturesToPreserveOnReCalculate(IProgram prg)
        {
            // The cache field is both locked on and checked for null inside the lock, so it has to
            // be non-null before this runs or the lock throws.
            lock (_CachedFeaturesToRestorePerProgram)
            {
                object? fValueToRestore = FeaturesHandler.GetProgramFeatureValue(prg.Side, prg.ProgramIndex, "E2E.IsMSVCEnabled");
                // Only a false E2E.IsMSVCEnabled is remembered; a true or missing value drops any
                // earlier entry, so a later restore does nothing for that program.
                if (fValueToRestore != null && (bool)fValueToRestore == false)
                {
                    Dictionary<string, object?> cachedValues = new Dictionary<string, object?>();
                    cachedValues["E2E.IsMSVCEnabled"] = fValueToRestore;
                    if (_CachedFeaturesToRestorePerProgram == null)
                    {
                        _CachedFeaturesToRestorePerProgram = new Dictionary<IProgram, Dictionary<string, object?>>();
                    }
                    // Programs are keyed by IProgram instance, so the restore must be given the
                    // same object that was cached.
                    _CachedFeaturesToRestorePerProgram[prg] = cachedValues;
                }
                else if (_CachedFeaturesToRestorePerProgram != null && _CachedFeaturesToRestorePerProgram.ContainsKey(prg))
                {
                    _CachedFeaturesToRestorePerProgram.Remove(prg);
                }
            }
        }

        private async Task RestoreFeaturesAfterReCalculate(IProgram prg)
        {
            Dictionary<string, object?>? cachedFeaturesOnReCalculate = null;
            // Only the lookup is done under the lock; the awaits below run outside it, since a
            // lock cannot be held across an await.
            lock (_CachedFeaturesToRestorePerProgram)
            {
                if (_CachedFeaturesToRestorePerProgram != null && _CachedFeaturesToRestorePerProgram.ContainsKey(prg))
                {
                    cachedFeaturesOnReCalculate = _CachedFeaturesToRestorePerProgram[prg];
                }
            }
            if (cachedFeaturesOnReCalculate != null && cachedFeaturesOnReCalculate.ContainsKey("E2E.IsMSVCEnabled"))
            {
                await FeaturesHandler.SetFeatureOnProgram(prg.Side,
                                                            prg.ProgramIndex,
                                                            "E2E.IsMSVCEnabled",
                                                            cachedFeaturesOnReCalculate["E2E.IsMSVCEnabled"],
                                                            false);

                // In a binaural session the cached value is also written to the same program index
                // on the other ear, and ear-to-ear listeners are notified.
                if (this.Session.IsBinaural)
                {
                    EarSide opp = prg.Side == EarSide.Right ? EarSide.Left : EarSide.Right;
                    await FeaturesHandler.SetFeatureOnProgram(opp, 
                                        prg.ProgramIndex,
                                        "E2E.IsMSVCEnabled",
                                        cachedFeaturesOnReCalculate["E2E.IsMSVCEnabled"],
                                        false);
                    EventHandler.RaiseEarToEarChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion


        #region PNR reset to PFF values
        /// <summary>
        /// <para>
        /// When we are doing experienced or first time wearer verification tests, we need to override the PNR trained attack and release time and reset it back to PFF values.
        /// If the flag is ON then we need to override PNR ATT/REL times, restore them afterwards.
        /// If the flag is NOT on, nothing to be done.
        /// </para>
        /// </summary>
        /// <returns>
        /// return false , if no reset is required
        /// return true after resetting attack and release times
        /// </returns>
        public async Task<bool> ResetCurrentProgramPNRToPFFValues(EarSide side)
        {
            // check if patient level is expereienced or first time wearer
            if (this.Session.Patient.ExperienceLevel != ExperienceLevels.None)
            {
                // Any side other than Left, including Both, resolves to the right product.
                var ap = side == EarSide.Left ? Session.LeftActiveProduct as ActiveProduct : Session.RightActiveProduct as ActiveProduct;
                if (ap != null)
                {
                    PrescribedFirstFit pff = new PrescribedFirstFit(this, this.FeaturesHandler, this.SessionPropertiesHandler, ap);
                    // Only the currently selected program on this side is reset.
                    await pff.ResetPNRtoPFFValues(this.Session.Patient.ExperienceLevel, GetCurrentProgramIndex(side));
                    return true;

                }
            }
            return false;
        }
        #endregion

        public bool IsCurrentProgramIndexSameOnSides()
        {
            // A monaural session always counts as matching.
            return this.Session.IsBinaural == false || CurrentRightProgramIndex == CurrentLeftProgramIndex;
        }
    }
}
