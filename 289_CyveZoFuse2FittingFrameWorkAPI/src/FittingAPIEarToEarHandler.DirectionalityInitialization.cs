/*
 * Works out directionality and ear-to-ear sync for the two hearing-aid sides, and reports whether
 * a UI feature can be shown and is synced on both ears. Right and left programs are paired by
 * program index: indexes below 5 come from AvailablePrograms, index 5 from AllPrograms, and higher
 * indexes find no program. When the current program changes, or initialization is requested,
 * directionality is synced for the pair and then reapplied per side. Some handlers are detached
 * from the shared EventHandler while they run, so events raised during the update don't reach
 * them, and are attached again afterwards.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// API for handling e2e related functionality
    /// </summary>
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, CyveZo.Fuse3.FittingFrameworkAPI.Interfaces.IFittingAPIEarToEarHandler
    {
        #region Private Methods

        /// <summary>
        /// Looks only at the right product's environment with EnvironmentID 1 and its
        /// Directionality feature. It returns null if the product, environment, feature or value
        /// list is missing. Otherwise it looks up the value's string through GetString.
        /// </summary>
        private ObjectName GetDirectionalityValueString(string featureValueId, string mieFeatureValueId = null)
        {
            if (!(Session.GetActiveProduct(EarSide.Right) is ActiveProduct activeProduct))
            {
                return null;
            }

            DomainEnvironment singleEnv = activeProduct.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == 1);
            Feature directionalityFeature = singleEnv?.Features?.FirstOrDefault(f => f.FeatureID == FeatureIDs.Directionality);

            if (directionalityFeature?.FeatureValues == null)
            {
                return null;
            }

            FeatureValue featureValue = directionalityFeature.FeatureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId);

            // If featureValueId is not in the list but mieFeatureValueId is, the MIE value's
            // string is returned. Null comes back only when neither ID matches.
            if (featureValue == null)
            {
                // if not found try to get MIE variant
                if (!string.IsNullOrEmpty(mieFeatureValueId))
                {
                    featureValue = directionalityFeature.FeatureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == mieFeatureValueId);
                }
                if (featureValue == null)
                {
                    return null;
                }
            }

            return GetString(featureValue.FeatureValueStringId);
        }

        #endregion Private Methods

        #region E2E

        /// <summary>
        /// Checks if non monural feature is the same for left and right sides
        /// </summary>
        public E2EUIFeatureStatus GetE2EFeatureStatus(string earToEarFeatureName, string displayNameId, string tooltipId, string msgId)
        {
            // get matching feature name
            string featureId = GetFeatureIdForE2E(earToEarFeatureName);

            // test if feature can be shown in E2E
            bool availableOnBothSides = IsFeatureAvailable(featureId);

            // Sync is only queried when the feature exists on both sides; otherwise the status is
            // built as not synced.
            bool isEarToEarSyncApplied = availableOnBothSides ? IsFeatureSynced(featureId) : false;

            // For TSG under restricted editing, sync is reported as off. The literal message text
            // replaces tooltipId and is passed on to BuiltE2EUIFeatureStatus.
            if (isEarToEarSyncApplied && featureId == "E2E.TSG.EnvironmentalSynchronized" &&
                SessionPropertiesHandler.IsTsgEditingRestricted())
            {
                isEarToEarSyncApplied = false;
                tooltipId = "TSG cannot be changed via remote fine tuning. Please change TSG settings in an office visit with the patient present.";
            }

            return BuiltE2EUIFeatureStatus(earToEarFeatureName, displayNameId, tooltipId, msgId, availableOnBothSides,
                                           isEarToEarSyncApplied);
        }

        internal ObjectName GetString(string stringId)
        {
            // Resolves a string ID through the session's string service manager.
            return Session.ConfigMan.StrServiceManager.GetString(stringId);
        }

        /// <summary>
        /// Maps a UI feature name to the feature ID used for availability and sync checks. For
        /// example, "EVFTSynchronization" gives "E2E.EVFT.Synchronized", and all four
        /// directionality UI names share FeatureIDs.Directionality.
        /// </summary>
        private string GetFeatureIdForE2E(string earToEarFeatureName)
        {
            // Names not handled by the switch return this empty string unchanged.
            string featureId = string.Empty;
            switch (earToEarFeatureName)
            {
                case "ProgramSynchronization":
                    featureId = "OS.WirelessProgramSync";
                    break;
                case "EVFTSynchronization":
                    featureId = "E2E.EVFT.Synchronized";
                    break;
                case EarToEarUIFeaturesNames.FrontOrUltraFocusState:
                case EarToEarUIFeaturesNames.BinauralDirectionalityState:
                case EarToEarUIFeaturesNames.SpatialHearingLiteState:
                case EarToEarUIFeaturesNames.SoftSwitchingState:
                    featureId = FeatureIDs.Directionality;
                    break;
                case EarToEarUIFeaturesNames.VolumeState:
                    featureId = "E2E.IsMSVCEnabled";
                    break;
                case EarToEarUIFeaturesNames.TSGState:
                    featureId = "E2E.TSG.EnvironmentalSynchronized";
                    break;
                case EarToEarUIFeaturesNames.AcousticPhoneState:
                    featureId = "AutoPhoneLevel";
                    break;
                case EarToEarUIFeaturesNames.AcceptanceManagerState:
                    featureId = "Satisfy.SyncEnabled";
                    break;
            }

            return featureId;
        }
        #endregion

        #region Directionality Related API

        #region Event Handling

        /// <summary>
        /// Detaching first keeps repeated calls from subscribing the same handler twice.
        /// </summary>
        private void AttachListeners()
        {
            DetachListeners();
            EventHandler.CurrentProgramFeatureChanged += OnCurrentProgramFeatureChanged;
            EventHandler.ProgramFitted += OnProgramFittedChanged;
            EventHandler.CurrentProgramChanged += OnCurrentProgramChanged;
            EventHandler.ProductCleared += OnProductCleared;
        }

        /// <summary>
        /// This async void wrapper exists only to match the event signature; the awaited work is in
        /// OnCurrentProgramChangedAsync.
        /// </summary>
        private async void OnCurrentProgramChanged(object sender, EventArgs<EarSide> e)
        {
            await OnCurrentProgramChangedAsync(sender, e);
        }

        private async Task OnCurrentProgramChangedAsync(object sender, EventArgs<EarSide> e)
        {
            // A null event or EarSide.None carries no side to update.
            if (e == null || e.Value == EarSide.None)
            {
                return;
            }

            // Changes raised by the auto-relate handler are not processed here.
            if (sender is IFittingAPIAutoRelateHandler)
            {
                return;
            }

            // While unsubscribed, CurrentProgramChanged events raised by the updates below are not
            // handled again by this method. The handler is restored at the end.
            EventHandler.CurrentProgramChanged -= OnCurrentProgramChanged;
            if (e.Value == EarSide.Both)
            {
                // For Both, the right side's current index selects the program on both ears.
                // Nothing is done unless both sides have a program at that index.
                int programIndex = GetCurrentProgramIndex(EarSide.Right);
                Program rightProgram = GetRegularOrAutoPhonePerSide(EarSide.Right, programIndex);
                Program leftProgram = GetRegularOrAutoPhonePerSide(EarSide.Left, programIndex);
                if (rightProgram != null && leftProgram != null)
                {
                    await SetDirectionalityDependedOnSides(rightProgram, leftProgram, false);
                    if (Session.IsEarToEarEnabled)
                    {
                        // Visibility is refreshed only after the pair is updated and only in
                        // ear-to-ear mode.
                        RefreshDirectionalityValuesVisibilityOnProgramChanged();
                    }
                }
            }
            else
            {
                int programIndex = GetCurrentProgramIndex(e.Value);
                // For a single side, the looked-up program is passed on even when the lookup
                // returns null.
                Program activeProgram = GetRegularOrAutoPhonePerSide(e.Value, programIndex);
                await SetDirectionalityDependedOnSide(activeProgram);
            }
            EventHandler.CurrentProgramChanged += OnCurrentProgramChanged;
        }

        /// <summary>
        /// Walks every right program and pairs it with the left program of the same index, skipping
        /// programs whose EnvironmentId is 15 on either side. For each right binaural value that
        /// IsAdvancedBassValue accepts, the left value with the same ID must also pass that check.
        /// Each side's IsVisible is then set from IsVisibleBasedOnFocusValue for that side.
        /// </summary>
        private void RefreshDirectionalityValuesVisibilityOnProgramChanged()
        {
            ActiveProduct rightActiveProduct = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct leftActiveProduct = Session.LeftActiveProduct as ActiveProduct;
            if (leftActiveProduct == null || rightActiveProduct == null || !Session.IsEarToEarEnabled)
            {
                return;
            }

            foreach (Program program in rightActiveProduct.AllPrograms)
            {
                if (program != null && program.EnvironmentId != 15)
                {
                    Program oppositeProgram = GetRegularOrAutoPhoneProgram(leftActiveProduct, program.ProgramIndex);
                    if (oppositeProgram != null && oppositeProgram.EnvironmentId != 15)
                    {
                        Feature rightFeature = program.Features.FirstOrDefault(f => f.FeatureID == FeatureIDs.Directionality);
                        Feature leftFeature = oppositeProgram.Features.FirstOrDefault(f => f.FeatureID == FeatureIDs.Directionality);

                        if (rightFeature != null && leftFeature != null)
                        {
                            var binauralRightFv = rightFeature.FeatureValues.Where(fv => fv != null && fv.NeedsBinaural && IsAdvancedBassValue(fv.FeatureValueId));
                            foreach (var rightFeatureValue in binauralRightFv)
                            {
                                var alternativeBinauralLeftFv = leftFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rightFeatureValue.FeatureValueId);
                                if (alternativeBinauralLeftFv != null && IsAdvancedBassValue(alternativeBinauralLeftFv.FeatureValueId))
                                {
                                    rightFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Right, rightFeatureValue.FeatureValueId);
                                    alternativeBinauralLeftFv.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Left, alternativeBinauralLeftFv.FeatureValueId);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Beam width visibility is set first and the bandsplit default second; each step is
        /// awaited before the next.
        /// </summary>
        internal async Task SetDirectionalityDependedOnSide(Program program)
        {
            await SetBandsplitBeamWidthVisibility(program);
            await SetBandsplitDefaultBasedOnDirectionality(program);
        }
        #endregion

        #region Initialization

        #region Private Methods

        private void DetachListeners()
        {
            EventHandler.CurrentProgramFeatureChanged -= OnCurrentProgramFeatureChanged;
            EventHandler.ProgramFitted -= OnProgramFittedChanged;
            EventHandler.CurrentProgramChanged -= OnCurrentProgramChanged;
            EventHandler.ProductCleared -= OnProductCleared;
        }

        /// <summary>
        /// A monaural side names the changed program, and the opposite side gives the passive one.
        /// Otherwise right is treated as changed and left as passive.
        /// </summary>
        private async Task InitializeDirectionalityOnProgram(int programindex, EarSide side = EarSide.Both)
        {
            Program programChangedSide = side.IsMonaural() ? GetRegularOrAutoPhonePerSide(side, programindex) : GetRegularOrAutoPhonePerSide(EarSide.Right, programindex);
            Program passiveProgram = side.IsMonaural() ? GetRegularOrAutoPhonePerSide(side.ReturnOppositeSide(), programindex) : GetRegularOrAutoPhonePerSide(EarSide.Left, programindex);
            if (programChangedSide == null && passiveProgram == null)
            {
                return;
            }

            // With only one side present, no pair sync runs. Only beam width visibility and, when
            // ProgramsHandler asks for it, the MaRIE default are applied to that program.
            if (programChangedSide == null || passiveProgram == null)
            {
                Program program = programChangedSide ?? passiveProgram;
                await SetBandsplitBeamWidthVisibility(program);
                if (ProgramsHandler.ProgramNeedsMaRIEDefaults(program))
                {
                    SetDefaultDirectionalityForMaRIE(program);
                }
                return;
            }

            // The pair is synced first. Then the binaural path runs in a fixed order: recommended
            // values, binaural bass update, directionality sync. If neither side has binaural
            // values, only the soft-switching names are set. Finally, the per-side settings run on
            // both programs.
            await SyncProgramPairAfterChangeInOnePair(programChangedSide, passiveProgram, true);
            if (HasDirectionalityWithBinauralValues(programChangedSide) || HasDirectionalityWithBinauralValues(passiveProgram))
            {
                await InitializeAndSetRecommendedBassValues(programChangedSide, passiveProgram);
                await UpdateBinauralBassFeatures(programChangedSide, passiveProgram);
                await SynchronizeDirectionalityOnSides(programChangedSide, passiveProgram, true);
            }
            else
            {
                SetSyncSoftswitchingNameOnPrograms(programChangedSide, passiveProgram, true);
            }
            await SetDirectionalityDependedOnSide(programChangedSide);
            await SetDirectionalityDependedOnSide(passiveProgram);
        }
        /// <summary>
        /// This overload passes a single feature, so only the non-binaural branch below can apply.
        /// </summary>
        private void SetDefaultDirectionalityForMaRIE(Program program)
        {
            Feature directionalityFeature = GetDirectionalityFeature(program);
            SetDefaultDirectionalityForMaRIE(directionalityFeature);
        }
        /// <summary>
        /// With value lists on both features, SpatialHearingLiteMie becomes visible and recommended
        /// on both, but only if both sides contain it. Otherwise, in a non-binaural session,
        /// PinnaRestorationMie is recommended on whichever feature has values. A binaural session
        /// with only one feature changes nothing.
        /// </summary>
        private void SetDefaultDirectionalityForMaRIE(Feature feature, Feature featureOtherSide = null)
        {
            if (feature?.FeatureValues != null && featureOtherSide?.FeatureValues != null)
            {
                FeatureValue rightFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == ComplexFeatureMonauralFeatureValues.SpatialHearingLiteMie.ToString());
                FeatureValue leftFeatureValue = featureOtherSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == ComplexFeatureMonauralFeatureValues.SpatialHearingLiteMie.ToString());
                if (rightFeatureValue != null && leftFeatureValue != null)
                {
                    rightFeatureValue.IsVisible = true;
                    leftFeatureValue.IsVisible = true;

                    // right active product
                    feature.RecommendedFeatureValue = rightFeatureValue;

                    // left active product
                    featureOtherSide.RecommendedFeatureValue = leftFeatureValue;
                }
            }
            else
            {
                if (!Session.IsBinaural)
                {
                    Feature sidedDirectionalityFeature = feature?.FeatureValues != null ? feature : featureOtherSide;
                    var defaultFeatureValue = sidedDirectionalityFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == ComplexFeatureSingleFeatureValue.PinnaRestorationMie.ToString());
                    if (defaultFeatureValue != null)
                    {
                        sidedDirectionalityFeature.RecommendedFeatureValue = defaultFeatureValue;
                    }
                }
            }
        }
        /// <summary>
        /// True when the directionality feature has at least one non-null value flagged
        /// NeedsMonaural.
        /// </summary>
        private bool HasDirectionalityWithNeedsMonauralValues(Program program)
        {
            Feature feature = GetDirectionalityFeature(program);
            return feature?.FeatureValues?.FirstOrDefault(fv => fv != null && fv.NeedsMonaural) != null;
        }
        #endregion Private Methods


        #region Public Methods

        /// <summary>
        /// InitializeDirectionalityOnPrograms
        /// </summary>
        /// <param name="allPrograms">
        /// False = Current Program 
        /// True = All Programs</param>
        /// <param name="side">If not current program - side attribute will define if all programs will be inirialized on the current program or on the opposite side alternative </param>
        public async Task InitializeDirectionalityOnPrograms(bool allPrograms = false, EarSide side = EarSide.Right)
        {
            // Directionality is only initialized in binaural sessions.
            if (!Session.IsBinaural)
            {
                return;
            }

            // Feature-change handling is paused so that changes made during initialization are not
            // processed as user edits. The += below subscribes the handler even if it was not
            // subscribed before this call.
            EventHandler.CurrentProgramFeatureChanged -= OnCurrentProgramFeatureChanged;
            if (!allPrograms)
            {
                // Here side only chooses whose current program index is used. The program itself
                // is then initialized with the default Both, so right is treated as the changed
                // side.
                int programIndex = GetCurrentProgramIndex(side);
                await InitializeDirectionalityOnProgram(programIndex);
            }
            else
            {
                await InitializeDirectionalityOnAllPrograms();
            }
            EventHandler.CurrentProgramFeatureChanged += OnCurrentProgramFeatureChanged;
        }

        /// <summary>
        /// Initializes the directionality feature on all programs.
        /// </summary>
        private async Task InitializeDirectionalityOnAllPrograms()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            if (apRight == null || apLeft == null || !((Session)Session).IsBinaural)
            {
                return;
            }

            // Each right program with a left counterpart at the same index is initialized. Its
            // soft-switching names are then set according to whether ear-to-ear is enabled.
            foreach (IProgram rightProgram in apRight.AvailablePrograms)
            {
                if (rightProgram != null)
                {
                    Program leftProgram = GetRegularOrAutoPhoneProgram(apLeft, rightProgram.ProgramIndex);
                    if (leftProgram != null)
                    {
                        await InitializeDirectionalityOnProgram(rightProgram.ProgramIndex);
                        SetSyncSoftswitchingNameOnPrograms(rightProgram, leftProgram, Session.IsEarToEarEnabled);
                    }
                }
            }
        }

        /// <summary>
        /// Recommended directionality values are initialized before the bass values are set from
        /// them.
        /// </summary>
        private async Task InitializeAndSetRecommendedBassValues(Program rightProgram, Program leftProgram)
        {
            await InitializeRecommendedDirectionalityValues(rightProgram, leftProgram, true);
            await SetRecommendedBassValues(rightProgram, leftProgram);
        }

        /// <summary>
        /// Both programs must have a Directionality feature. Note that SetToRecommendedValues takes
        /// the left feature and program first.
        /// </summary>
        private async Task SetRecommendedBassValues(Program rightProgram, Program leftProgram)
        {
            if (rightProgram == null || leftProgram == null)
            {
                return;
            }
            if (rightProgram.HasFeature(FeatureIDs.Directionality) && leftProgram.HasFeature(FeatureIDs.Directionality))
            {
                Feature leftFeature = GetDirectionalityFeature(leftProgram);
                Feature rightFeature = GetDirectionalityFeature(rightProgram);
                await SetToRecommendedValues(leftFeature, rightFeature, leftProgram, rightProgram);
            }
        }
        /// <summary>
        /// True when any non-null directionality value is flagged NeedsBinaural; this selects the
        /// binaural initialization path.
        /// </summary>
        private bool HasDirectionalityWithBinauralValues(Program program)
        {
            Feature feature = GetDirectionalityFeature(program);
            return feature?.FeatureValues?.FirstOrDefault(fv => fv != null && fv.NeedsBinaural) != null;
        }
        private Feature GetDirectionalityFeature(Program program)
        {
            return program?.Features?.FirstOrDefault(f => f.FeatureID == FeatureIDs.Directionality);
        }
        /// <summary>
        /// Returns null for any side that is not monaural, such as Both or None. Right uses the
        /// right product, and the other monaural side uses the left product.
        /// </summary>
        private Program GetRegularOrAutoPhonePerSide(EarSide side, int programIndex)
        {
            if (!side.IsMonaural())
            {
                return null;
            }
            ActiveProduct activeProduct = side == EarSide.Right ? Session.RightActiveProduct as ActiveProduct : Session.LeftActiveProduct as ActiveProduct;
            return GetRegularOrAutoPhoneProgram(activeProduct, programIndex);
        }
        #endregion Public Methods
        #endregion Initialization

        #region Misc
        #region private Methods

        /// <summary>
        /// Returns true only when the directionality features of this program and of the opposite
        /// side's program at the same index both contain featureValueId. For example, a value
        /// present only on the left program gives false. A null program, a non-binaural session, an
        /// empty ID or a missing opposite product also give false.
        /// </summary>
        internal bool IsAvailableOnBothSides(Program program, string featureValueId)
        {
            if (program == null || !((Session)Session).IsBinaural || string.IsNullOrEmpty(featureValueId))
            {
                return false;
            }
            EarSide programSide = program.Side;
            EarSide otherSide = programSide.ReturnOppositeSide();

            ActiveProduct apOtherSide = Session.GetActiveProduct(otherSide) as ActiveProduct;
            if (apOtherSide == null)
            {
                return false;
            }
            Program otherProgram = GetRegularOrAutoPhoneProgram(apOtherSide, program.ProgramIndex);

            Feature featureSide = GetDirectionalityFeature(program);
            Feature featureOtherSide = GetDirectionalityFeature(otherProgram);

            FeatureValue featureValueSide = featureSide?.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);
            FeatureValue featureValueOtherSide = featureOtherSide?.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);

            return featureValueSide != null && featureValueOtherSide != null;
        }

        /// <summary>
        /// Indexes below 5 are looked up in AvailablePrograms, and all others in AllPrograms.
        /// Unlike GetRegularOrAutoPhoneProgram, indexes above 5 can be found here. The as-cast
        /// yields null for entries that are not Program.
        /// </summary>
        private Program GetProgramByIndex(ActiveProduct ap, int programIndex)
        {
            if (ap?.AvailablePrograms == null)
            {
                return null;
            }
            if (programIndex < 5)
            {
                return ap.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);
            }
            return ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
        }
        /// <summary>
        /// Index 5 is looked up in AllPrograms, yet AvailablePrograms must still be non-null. For
        /// example, index 3 searches AvailablePrograms, 5 searches AllPrograms, and 6 returns null.
        /// </summary>
        private Program GetRegularOrAutoPhoneProgram(ActiveProduct ap, int programIndex)
        {
            if (ap == null || ap.AvailablePrograms == null)
            {
                return null;
            }
            if (programIndex < 5)
            {
                return ap.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programIndex);
            }
            else if (programIndex == 5)
            {
                return ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == 5) as Program;
            }

            return null;
        }
        #endregion
        #endregion
        #endregion
    }
}
