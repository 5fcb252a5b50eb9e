/*
 * Manages ear-to-ear synchronisation between the right and left active products of a fitting
 * session. EnableE2E and DisableE2E write a fixed run of features and program flags, update
 * Session.IsEarToEarEnabled and raise EarToEarChanged once everything has been awaited. Both paths
 * finish through SetSyncFeaturesOn or SetSyncFeaturesOff, which also refresh the SoftSwitching
 * sync name, the binaural bass features and the recommended values. After an instrument read,
 * UpdateE2EAfterInstrumentRead makes the two sides agree on OS.WirelessProgramSync and then syncs
 * directionality for each program pair. The query methods scan programs on both sides, usually
 * pairing a right program with the left program that has the same ProgramIndex.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse3.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Helpers;
using static System.String;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// True whenever the feature value exists in the directionality of the monitor ear environment.
        /// </summary>
        private bool ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide side, string featureValueId)
        {
            // Only a side that passes IsMonaural is looked up. Any missing product, environment,
            // feature or value along the null-conditional chain below leaves the result null, and
            // the method then returns false.
            if (!side.IsMonaural())
                return false;
            ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
            
            DomainEnvironment environmentMonitorEar = ap
                ?.SupportedEnvironments
                ?.FirstOrDefault(ev => ev.EnvironmentID == 15);
            Feature featureDirectionality = environmentMonitorEar
                ?.Features
                ?.FirstOrDefault(f => f.FeatureID == "Directionality");
            FeatureValue featureValueHearInNoise = featureDirectionality
                ?.FeatureValues
                ?.FirstOrDefault(fv =>
                    fv != null &&
                    fv.FeatureValueId == featureValueId);
            return featureValueHearInNoise != null;
        }
        #region binaural directionality event chain [E2E_DIR]
        public bool IsSpatialHearingLiteAvailable()
        {
            // True if either SpatialHearingLite variant is available on both sides' programs.
            return IsFeatureWithValueAvailableOnBothPrograms("Directionality", "SpatialHearingLite") ||
                   IsFeatureWithValueAvailableOnBothPrograms("Directionality",
                       "SpatialHearingLiteMie");
        }
        
        /// <summary>
        /// Checks if the directionality in the program is advanced with in follow conditions:
        /// 1) bass is not off
        /// 2) directionality is not of any first 2 values
        /// </summary>
        /// <returns></returns>
        public bool IsBinauralDirectionalitySet()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // Right programs are taken by position for the first programsCount entries. Each left
            // program is then matched by ProgramIndex rather than by position.
            int programsCount = GetBinauralProgramsCount();

            if (apRight == null || apLeft == null)
                return false;
            
            for(int i = 0; i < programsCount; i++)
            {
                Program rightProgram = apRight.AllPrograms[i] as Program;

                // HasAdvancedBassBinauralDirectionality returns false for a null program, so a
                // non-null result here also guarantees rightProgram is non-null for the lambda
                // below.
                if (HasAdvancedBassBinauralDirectionality(rightProgram))
                {

                    Program leftProgram =
                        apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;
                    
                    if (HasAdvancedBassBinauralDirectionality(leftProgram))
                    {
                        // One matching program pair is enough to report true.
                        return true;
                    }
                
                    
                }
                
            }
            
            return false;
        }

        public bool IsFrontOrUltraFocusSet()
        {
            // Each call passes the same value for both sides, so a side mix such as WLBeamformer
            // on one ear and a Bass6 value on the other does not count.
            return IsFeatureWithValuesSetOnBothPrograms("Directionality", "WLBeamformer",
                       "WLBeamformer") ||
                   IsFeatureWithValuesSetOnBothPrograms("Directionality", "Bass6BilateralBeamformer",
                       "Bass6BilateralBeamformer") ||
                   IsFeatureWithValuesSetOnBothPrograms("Directionality", "Bass7BilateralBeamformer",
                       "Bass7BilateralBeamformer");
        }

        private bool HasAdvancedBassBinauralDirectionality(Program program)
        {
            // Comparing against true makes a null program and a false HasBassValueSet take the
            // same path.
            if (program?.HasBassValueSet() == true)
            {
                Feature feature = program.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
                FeatureValue featureValue = feature?.FeatureValue as FeatureValue;


                // A missing Directionality feature or value passes a null id to IsBass2Value, so
                // the result for that case depends on how IsBass2Value treats null.
                return !IsBass2Value(featureValue?.FeatureValueId);
            }

            return false;
        }
        #endregion
        private async Task SetBinauralVisibilityOff()
        {
            // Runs on the right side first and then the left side, one after the other; a missing
            // product is skipped.
            if (Session.RightActiveProduct != null)
            {
                await SetBinauralVisibilityOff(Session.RightActiveProduct as ActiveProduct);
            }
            if (Session.LeftActiveProduct != null)
            {
                await SetBinauralVisibilityOff(Session.LeftActiveProduct as ActiveProduct);
            }
        }

        internal async Task UpdateE2EAfterInstrumentRead(EarSide side)
        {
            // In a non-binaural session, binaural-only values are hidden. Otherwise the sync state
            // is reconciled first, then directionality visibility is refreshed, and the
            // SoftSwitching sync name is set only while E2E ends up enabled.
            if (!Session.IsBinaural)
            {
                await SetBinauralVisibilityOff();
            }
            else
            {
                await SyncE2EFeaturesAfterInstrumentRead(side);
                await RefreshDirectionalityValuesVisibilityOnRead();
                if ((Session as Session).IsEarToEarEnabled)
                {
                    SetSyncSoftswitchingName(true);
                }
            }
        }

        /// <summary>
        /// The hi's can be in different states. Sync can be on for one of the sides or off for one of the sides. 
        /// If there is sync set off on one of the sides after read, make sure it is set off on the second one as well. 
        /// </summary>
        /// <returns></returns>
        private async Task SyncE2EFeaturesAfterInstrumentRead(EarSide readSide)
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            if(apRight == null || apLeft == null)
                return;

            // The OS.WirelessProgramSync state of both sides is read before anything is written,
            // so the comparison below sees the values as they came from the instruments.
            bool isLeftE2EOn = apLeft.IsFeatureAvailableAndOn("OS.WirelessProgramSync");
            bool isRightE2ESyncOn = apRight.IsFeatureAvailableAndOn("OS.WirelessProgramSync");
            
            EarSide needSetOffSide = EarSide.None;
            // A mismatch is resolved only when the read covered both sides. For example, right on
            // and left off gives needSetOffSide = Right, so the side that still has sync on is
            // switched off.
            if (readSide.IsBinaural() && isRightE2ESyncOn != isLeftE2EOn)
            {
                needSetOffSide = isRightE2ESyncOn ? EarSide.Right : EarSide.Left;
            }
            
            if (needSetOffSide.IsMonaural())
            {
                // After a mismatch, E2E ends up disabled for the whole session, and the feature is
                // written only on the side that still had it on.
                Session.IsEarToEarEnabled = false;
                FeaturesHandler.SetInstrumentFeature(needSetOffSide, "OS.WirelessProgramSync", false, true);
            }
            else
            {
                if (readSide.IsBinaural())
                {
                    // When the read covered both sides and they agree, the right side's value
                    // stands for both. After a single-side read the session flag is left
                    // unchanged.
                    Session.IsEarToEarEnabled = isRightE2ESyncOn; 
                }
            }
            
            // Evaluated before the sync features are rewritten below. Its value is used only by
            // the directionality pass at the end of this method.
            bool isMonauralToBinauralFittedSideRead  = IsMonauralToBinauralFittedSideRead(readSide);
            if (Session.IsEarToEarEnabled)
            {
                // This chooses the full set of sync feature writes from the session flag as it
                // stands after the reconciliation above.
                await SetSyncFeaturesOn();
            }
            else
            {
                await SetSyncFeaturesOff();
            }
            
            
            // Picks the product whose programs drive the directionality sync. The right side is
            // the default source.
            var activeProduct = apRight;
            var otherActiveProduct = apLeft;
            if (readSide.IsMonaural())
            {
                // After a single-side read, the side that was read becomes the source.
                activeProduct = readSide == EarSide.Left ? apLeft : apRight;
                otherActiveProduct = readSide == EarSide.Left ? apRight : apLeft;
            }
            else if (needSetOffSide.IsMonaural())
            {
                // After a mismatch, the side whose sync was already off becomes the source. For
                // example, needSetOffSide = Left makes the right product the source.
                activeProduct = needSetOffSide == EarSide.Left ? apRight : apLeft;
                otherActiveProduct = needSetOffSide == EarSide.Left ? apLeft : apRight;
            }

            foreach (Program p in activeProduct.AllPrograms)
            {
                if (p != null)
                {
                    // Pairs each source program with the other product's program of the same
                    // ProgramIndex, going through GetRegularOrAutoPhoneProgram.
                    var pLeft = GetRegularOrAutoPhoneProgram(otherActiveProduct, p.ProgramIndex);
                    await SynchronizeDirectionalityOnRead(p, pLeft, isMonauralToBinauralFittedSideRead);
                }
            }
        }

        public bool GetHIProgramsE2EProperty()
        {
            bool isRightSideSynchronized = GetHIProgramsE2EProperty(EarSide.Right);
            bool isLeftSideSynchronized = GetHIProgramsE2EProperty(EarSide.Left);
            // When the sides differ, Session.IsEarToEarEnabled is returned instead of either
            // side's own value.
            if (isRightSideSynchronized == isLeftSideSynchronized)
            {
                return isRightSideSynchronized;
            }
            else
            {
                //there is difference between sides, we will show fallback value
                return Session.IsEarToEarEnabled;
            }
        }
        
        #region syncing property

        internal bool GetHIProgramsE2EProperty(EarSide side)
        {
            // Returns false in a non-binaural session or for a side that fails IsMonaural.
            if (!Session.IsBinaural || !side.IsMonaural())
            {
                return false;
            }

            bool isSynchronized = false;
            var index = GetCurrentProgramIndex(side);
            // An index of -1 means there is no current program, and the result stays false.
            // Otherwise the boxed feature value is cast straight to bool.
            if (index != -1)
            {
                isSynchronized =
                    (bool) FeaturesHandler.GetFeatureOnProgram(side, index, "FineTuner.Synchronized");
            }

            return isSynchronized;
        }

        private async Task SetBinauralVisibilityOff(ActiveProduct activeProduct)
        {
           // Does nothing in a binaural session, which matches the caller, since it is only
           // reached when Session.IsBinaural is false.
           if (Session.IsBinaural || activeProduct == null)
           {
               return;
           }

            // Programs are processed one at a time through ForEachAsync. Each entry is cast to
            // Program, and a null cast is ignored by the callee.
            await activeProduct.AllPrograms.ForEachAsync(async p =>
            {
                await SetBinauralVisibilityOffOnProgram(p as Program);
            });
        }
        private async Task SetBinauralVisibilityOffOnProgram(Program program, bool checkDirectionalityOnly = false)
        {
            if (program == null || program.Features == null)
                return;
            List<Feature> features = null;
            // When checkDirectionalityOnly is true, only the Directionality feature is touched.
            if (checkDirectionalityOnly)
                features = program.Features.Where(f => f.FeatureID == "Directionality").ToList();
            else
                features = program.Features.Where(f => f.NeedsBinaural &&
                    f.DataType != FeatureDataType.EnumKeyNumOptions || f.FeatureID == "Directionality").ToList();
            if (features != null && features.Count > 0)
            {
                foreach (Feature binauralFeature in features)
                {
                    if (binauralFeature.FeatureValues != null)
                    {
                        // Only values that are currently visible are considered. Values that need
                        // binaural are hidden, and other values keep their visibility.
                        foreach (FeatureValue values in binauralFeature.FeatureValues.Where(fv => fv.IsVisible))
                        {
                            if (values != null)
                            {
                                if (values.NeedsBinaural)
                                    values.IsVisible = false;
                                // If SoftSwitching is not syncable the fitting sync name is set to "Independent"
                                else if (values.FeatureValueId == "SoftSwitching")
                                    SetSoftswitchingSyncName(values, false, program.Side);
                            }
                        }
                    }
                }

                // The directionality default and the side-dependent setting are applied only when
                // at least one feature matched. Default runs first, then the side-dependent step.
                await SetDirectionalityDefault(program);
                await SetDirectionalityDependedOnSide(program);
            }
        }
        #endregion


        #region bass visibility 


        #region E2E - Bass binaural visibility events 

        public bool IsBinauralDirectionalityAvailable()
        {
            bool result = false;
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // As in IsBinauralDirectionalitySet, right programs are taken by position and left
            // programs are matched by ProgramIndex.
            int programsCount = GetBinauralProgramsCount();

            if (apRight == null || apLeft == null)
                return false;
            
            for(int i = 0; i < programsCount; i++)
            {
                Program rightProgram = apRight.AllPrograms[i] as Program;

                // As in the natural-directionality scan, the right program is null-checked here.
                if (rightProgram != null && rightProgram.HasBassValueAvailable())
                {

                    Program leftProgram =
                        apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;
                    
                    if (leftProgram != null && leftProgram.HasBassValueAvailable())
                    {
                        // Stops at the first program pair where both sides have a bass value
                        // available.
                        result = true;
                        break;
                    }
                }
                
            }
            
            return result;
        }
        public bool IsNaturalDirectionalityAvailable()
        {
            bool result = false;
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            int programsCount = GetBinauralProgramsCount();

            if (apRight == null || apLeft == null)
                return false;
            
            for(int i = 0; i < programsCount; i++)
            {
                Program rightProgram = apRight.AllPrograms[i] as Program;

                // A program qualifies only if both FocusEar and MonitorEar are available as
                // Directionality values, and this must hold on both sides.
                if (rightProgram != null && rightProgram.HasFeatureWithValueAvailable("Directionality", "FocusEar") 
                                        && rightProgram.HasFeatureWithValueAvailable("Directionality", "MonitorEar"))
                {
                    Program leftProgram =
                        apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;
                    
                    if (leftProgram != null && leftProgram.HasFeatureWithValueAvailable("Directionality", "FocusEar") 
                                            && leftProgram.HasFeatureWithValueAvailable("Directionality", "MonitorEar"))
                    {
                        result = true;
                        break;
                    }
                }
                
            }
            
            return result;
        }

        #endregion

        #endregion
		public async Task EnableE2E()
        {
            // Order matters. First the wireless sync feature is written, then every program's
            // FineTuner.Synchronized flag, and then the session flag, before SetSyncFeaturesOn
            // runs. SetSyncFeaturesOn writes OS.WirelessProgramSync again.
            await SetFeature("OS.WirelessProgramSync", true);
            await SetHIProgramsE2EProperty(true);
            Session.IsEarToEarEnabled = true;
            await SetSyncFeaturesOn();
            await SetFeature("Satisfy.SyncEnabled", true);
            await SetFeature("E2E.IsMSVCEnabled", true);
            // The change event is raised only after every feature write above has completed.
            EventHandler.RaiseEarToEarChanged(this, null);
        }
        private async Task SetHIProgramsE2EProperty(bool onoff)
        {
            // Applied to the right side and then the left side; each call is a no-op outside a
            // binaural session.
            await SetHIProgramsE2EProperty(EarSide.Right, onoff);
            await SetHIProgramsE2EProperty(EarSide.Left, onoff);
        }

        private async Task SetHIProgramsE2EProperty(EarSide side, bool onoff)
        {
            if (Session.IsBinaural)
            {
                // Writes the flag on every program of the side, so the per-program reader
                // GetHIProgramsE2EProperty sees the same value whichever program is current.
                await FeaturesHandler.SetFeatureOnAllPrograms(side ,"FineTuner.Synchronized" , onoff, false);
            }
        }
        private async Task SetSyncFeaturesOn()
        {
            // In a SpecialNormalization fitting, wireless program sync is still turned on, but
            // E2E.EVFT.Synchronized and the SoftSwitching sync name are set to off.
            bool syncValueOn = SessionPropertiesHandler.FittingType != FittingTypes.SpecialNormalization;
            await SetFeature("OS.WirelessProgramSync", true);
            await SetFeature("E2E.EVFT.Synchronized", syncValueOn);
            await EnableAutoSteering();
            SetSyncSoftswitchingName(syncValueOn);
            // Bass features are processed before the recommended values are recomputed, so the
            // recommendations reflect the updated bass state.
            await ProcessBinauralBassFeaturesOnE2EChange(true);
            await InitializeRecommendedValues();
        }
        
        #region Auto steering

        private async Task EnableAutoSteering()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // Returns without changes unless both products exist and the session is binaural.
            if (apRight == null || apLeft == null || !(Session as Session).IsBinaural)
            {
                return;
            }
            
            foreach (Program rightProgram in apRight.AllPrograms)
            {
                if (rightProgram != null)
                {
                    Program leftProgram = GetRegularOrAutoPhoneProgram(apLeft, rightProgram.ProgramIndex);

                    // Autosteering is switched on only for a pair where both programs have the
                    // feature and both have SoftSwitching set as their Directionality value. This
                    // method never switches it off.
                    if (leftProgram != null && rightProgram.HasFeature("E2E.SynchronizedAutosteering")
                                            && leftProgram.HasFeature("E2E.SynchronizedAutosteering")
                                            && rightProgram.HasFeatureWithValueSet("Directionality", "SoftSwitching")
                                            && leftProgram.HasFeatureWithValueSet("Directionality", "SoftSwitching"))
                    {
                        await SetFeatureOnProgram(EarSide.Right, rightProgram.ProgramIndex, "E2E.SynchronizedAutosteering", true);
                        await SetFeatureOnProgram(EarSide.Left, leftProgram.ProgramIndex, "E2E.SynchronizedAutosteering", true);
                    }
                }
            }
        }
        #endregion
        
        private void UpdateOtherNetworkAddress()
        {
           ActiveProduct apRight= Session.RightActiveProduct as ActiveProduct;
           ActiveProduct apLeft= Session.LeftActiveProduct as ActiveProduct;
           // Cross-links the two products so that each one's OtherNetworkAddress holds its
           // partner's NetworkAddress. A value is written only when it differs.
           if (apRight != null && apLeft != null)
           {
               if (apLeft.OtherNetworkAddress != apRight.NetworkAddress)
                   apLeft.OtherNetworkAddress = apRight.NetworkAddress;
               if (apRight.OtherNetworkAddress != apLeft.NetworkAddress)
                   apRight.OtherNetworkAddress = apLeft.NetworkAddress;
           }
        }

        #region volume

        public async Task SetVolumeSync(bool setOnOff)
        {
            await SetVolume(setOnOff);
        }
        /// <summary>
        /// Set volume on off - decides is E2EIsMSVCEnabled feature to be on or off, depends also of EarToEar E2E feature
        /// </summary>
        public async Task SetVolume(bool setOnOff)
        {
            // Equivalent to setOnOff && Session.IsEarToEarEnabled. For example, true with E2E off
            // writes false, and false always writes false.
            bool isEnabled = setOnOff ? setOnOff && Session.IsEarToEarEnabled : setOnOff;

            await SetFeature("E2E.IsMSVCEnabled", isEnabled);
        }
        #endregion

        #region initialize Values 

        public async Task InitializeRecommendedValues()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            // Recomputes the recommended values for the current right and left products, either of
            // which may be null after the as cast.
            await InitializeRecommendedValues(apRight, apLeft, false);
        } 

        #endregion

        public async Task DisableE2E()
        {
            // If speech in noise is disabled on either side, programs in environment 15 are moved
            // to an alternative environment before sync is turned off.
            if (!SpeechInNoiseHandler.IsLeftSpeechInNoiseEnabled || !SpeechInNoiseHandler.IsRightSpeechInNoiseEnabled)
            {
                //Right or left side needs to use it's own environment hearing under ultrafocus

                await SetAlternativeForUltraFocusIfNeeded();
            }
            await SetFeature("OS.WirelessProgramSync" , false);
            // Mirrors EnableE2E in reverse order: the device features are written first, then the
            // session flag is cleared, and SetSyncFeaturesOff runs before the event is raised.
            await SetHIProgramsE2EProperty(false);
            Session.IsEarToEarEnabled = false;
            await SetSyncFeaturesOff();
            EventHandler.RaiseEarToEarChanged(this, null);
        }

        

        private async Task SetAlternativeForUltraFocusIfNeeded()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            if (apLeft == null || apRight == null || !(Session as Session).IsBinaural)
            {
                return;
            }

            // The right side's current program index is used to select the program on both sides.
            int index = GetCurrentProgramIndex(EarSide.Right);

            Program rightProgram = GetRegularOrAutoPhonePerSide(EarSide.Right, index);
            Program leftProgram = GetRegularOrAutoPhonePerSide(EarSide.Left, index);

            // Each side is handled on its own. Only a program in environment 15 is changed, and
            // the MFI support flag comes from that side's product store.
            if (rightProgram?.EnvironmentId == 15)
            {
                bool isMFISupported = apRight.ProductStore.IsMFISupported;
                await ProgramsHandler.SetAlternativeEnvironmentOnProgram(apRight, rightProgram, isMFISupported);
            }

            if (leftProgram?.EnvironmentId == 15)
            {
                bool isMFISupported = apLeft.ProductStore.IsMFISupported;
                await ProgramsHandler.SetAlternativeEnvironmentOnProgram(apLeft, leftProgram, isMFISupported);
            }
                
        }

        private async Task SetSyncFeaturesOff()
        {
            // Every feature ID in the EarToEar group is set to false, one write at a time.
            foreach (string id in FeatureIdGroups.EarToEar)
            {
               await SetFeature(id, false); 
            }
            SetSyncSoftswitchingName(false);
            await ProcessBinauralBassFeaturesOnE2EChange(false);
            await InitializeRecommendedValues();
            // The volume up/down values are reset last, after the recommended values have been
            // recomputed.
            ResetVolumeUpDown();
        }

        private void ResetVolumeUpDown()
        {
            ActiveProduct apRight = (Session.RightActiveProduct as ActiveProduct);
            ActiveProduct apLeft = (Session.LeftActiveProduct as ActiveProduct);
            FeaturesHandler.ResetVolumeUpDownValues(apRight, apLeft);
        }

        #region TSG 

        public bool IsTsgSet()
        {
            bool result = false;
            string tsgEnabled = "TSG.Enabled";
            string tsgEnvSync = "E2E.TSG.EnvironmentalSynchronized";

            if (Session.RightActiveProduct != null && Session.LeftActiveProduct != null)
            {
                int programsCount = GetBinauralProgramsCount();

                // Both sides are indexed by position here rather than by ProgramIndex.
                for (int i = 0; i < programsCount; i++)
                {
                    Program pLeft = (Session.LeftActiveProduct as ActiveProduct).AllPrograms[i] as Program;
                    Program pRight = (Session.RightActiveProduct as ActiveProduct).AllPrograms[i] as Program;

                    // True only when, on the same position, both sides have TSG enabled and also
                    // have environmental synchronization on.
                    if (pRight.IsFeatureAvailableAndOn(tsgEnabled) && pLeft.IsFeatureAvailableAndOn(tsgEnabled) &&
                        (pRight.IsFeatureAvailableAndOn(tsgEnvSync) && pLeft.IsFeatureAvailableAndOn(tsgEnvSync)))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        public bool AreTsgFeaturesSyncable()
        {
            bool result = false;
            string tsgEnabled = "TSG.Enabled";

            if (Session.RightActiveProduct != null && Session.LeftActiveProduct != null)
            {
                int programsCount = GetBinauralProgramsCount();

                for (int i = 0; i < programsCount; i++)
                {
                    Program pLeft = (Session.LeftActiveProduct as ActiveProduct).AllPrograms[i] as Program;
                    Program pRight = (Session.RightActiveProduct as ActiveProduct).AllPrograms[i] as Program;

                    // A position counts as syncable when TSG is on for both programs and both
                    // ShouldSyncTSGFeatures and AreTSGValuesInSync accept the pair.
                    if (pRight.IsFeatureAvailableAndOn(tsgEnabled) && pLeft.IsFeatureAvailableAndOn(tsgEnabled) && 
                        this.ShouldSyncTSGFeatures(pRight, pLeft) && this.AreTSGValuesInSync(pRight, pLeft))
                    {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        #endregion

        #region Satisfy
        
        public bool IsSatisfyAvailable()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // The short-circuit order checks each product for null before its IsSatisfyAvailable
            // is read.
            return apRight != null && apRight.IsSatisfyAvailable && apLeft != null && apLeft.IsSatisfyAvailable;
        }
        
        public bool IsSatisfyEnabled()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // IsSatisfyAvailable returning true guarantees both products are non-null before their
            // IsSatisfyEnabled flags are read.
            return IsSatisfyAvailable() && apRight.IsSatisfyEnabled && apLeft.IsSatisfyEnabled;
        }

        public async Task SetSatisfy()
        {
            // Copies the session's E2E state into Satisfy.SyncEnabled; in a non-binaural session
            // nothing is written.
            if(Session.IsBinaural)
                await SetFeature("Satisfy.SyncEnabled", Session.IsEarToEarEnabled);
        }
        #endregion
        
        public async Task ProcessTSGSyncFromUI()
        {
            // Acts only when the session is binaural and E2E is enabled.
            if (!(Session.IsBinaural) || !(Session.IsEarToEarEnabled))
                return;

            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            
            if (apLeft == null || apRight == null)
                return;
            
            foreach (Program p in apRight.AllPrograms)
            {
                if (p != null)
                {
                    var pLeft = GetRegularOrAutoPhoneProgram(apLeft, p.ProgramIndex);
                    
                    // This path only ever sets environmental synchronization to true, on both
                    // programs of a matching pair. Pairs that fail the checks are left as they
                    // were.
                    if(pLeft != null &&this.ShouldSyncTSGFeatures(p, pLeft) && AreTSGValuesInSync(p, pLeft))
                    {
                        await SetFeatureOnProgram(p.Side, p.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", true);
                        await SetFeatureOnProgram(pLeft.Side, pLeft.ProgramIndex, "E2E.TSG.EnvironmentalSynchronized", true);
                    }
                }
            }
        }
    }
}
