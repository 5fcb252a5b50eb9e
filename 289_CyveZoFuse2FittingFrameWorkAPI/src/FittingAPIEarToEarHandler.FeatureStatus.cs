/*
 * Answers ear-to-ear questions for a binaural session and builds E2EUIFeatureStatus objects from
 * the answers. The features covered are soft switching, auto phone, volume sync, spatial hearing
 * lite and the focus and directionality variants. Most checks read the left and right active
 * products from the session, require both sides to agree, and return false or null when a side is
 * missing. UpdateBinauralSessionBinauralFeatures and UpdateProductsBinauralFeatures run one fixed
 * chain of updates: program features, the ear-to-ear flag, recommended values, bass features, auto
 * phone validation, volume and then TSG features. Each Get...Status method works out availability
 * first and only asks whether a feature is set when it is available.
 */
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using SharedLib;
using CyveZo.XPlatform.CloudAgentDesktop;
using CyveZo.XPlatform.RemoteCommunication.Contracts;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Returns true when at least one binaural program has the feature set to either value on
        /// both ears. It walks the right list by position up to GetBinauralProgramsCount and finds
        /// the left partner by ProgramIndex rather than by position, so lists in different orders
        /// still pair up. Each side may hold a different one of the two values: right index 5 set
        /// to value1 and left index 5 set to value2 returns true.
        /// </summary>
        private bool IsFeatureWithValuesSetOnBothPrograms(string featureId, string featureValueId1, string featureValueId2)
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            // Without both products no pair can be formed, so the answer is false.
            if (apRight is null || apLeft is null)
                return false;

            int programCount = GetBinauralProgramsCount();
            for (int i = 0; i < programCount; i++)
            {
                Program rightProgram = apRight.AllPrograms[i] as Program;
                if(IsFeatureWithValuesSetOnProgram(rightProgram, featureId, featureValueId1, featureValueId2))
                {
                    // FirstOrDefault yields null when the left side has no program with this
                    // index, and the helper below treats null as not set.
                    Program leftProgram = apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;
                    if (IsFeatureWithValuesSetOnProgram(leftProgram, featureId, featureValueId1, featureValueId2))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null program counts as not set. Otherwise it is true if the feature carries either of
        /// the two value ids.
        /// </summary>
        private bool IsFeatureWithValuesSetOnProgram(Program program, string featureId, string featureValueId1, string featureValueId2)
        {
            return program != null &&
                   (program.HasFeatureWithValueSet(featureId, featureValueId1) ||
                     program.HasFeatureWithValueSet(featureId, featureValueId2));
        }

        /// <summary>
        /// Soft switching is available only when every gate passes. Both product stores must exist
        /// and support sync soft switching, neither ear may have restricted directionality, both
        /// programs must offer the SoftSwitching directionality value, and
        /// E2E.SynchronizedAutosteering must be available.
        /// </summary>
        public bool IsSoftSwitchingAvailable()
        {
            IActiveProduct rightProductSession = SessionPropertiesHandler.RightActiveProduct;
            IActiveProduct leftProductSession = SessionPropertiesHandler.LeftActiveProduct;
            if (leftProductSession?.ProductStore == null || rightProductSession?.ProductStore == null)
                return false;

            if (!(leftProductSession.ProductStore as CyveZo.Fuse3.DomainSupport.Product).IsSyncSoftSwitchingSupported ||
                !(rightProductSession.ProductStore as CyveZo.Fuse3.DomainSupport.Product).IsSyncSoftSwitchingSupported)
                return false;

            if (IsDirectionalityRestricted(EarSide.Right) ||
                IsDirectionalityRestricted(EarSide.Left) ||
                !IsFeatureWithValueAvailableOnBothPrograms("Directionality", "SoftSwitching") )
                return false;

            return IsFeatureAvailable("E2E.SynchronizedAutosteering");
        }

        public bool IsSoftSwitchingSet()
        {
            // Counts as set only when wireless program sync is on and some program pair has
            // SoftSwitching directionality set.
            return IsFeatureSynced("OS.WirelessProgramSync") && IsFeatureWithValueSetOnBothPrograms("Directionality", "SoftSwitching");
        }

        /// <summary>
        /// Both stores must report auto phone support and report CROS/BiCROS explicitly false.
        /// Because of `is false`, a missing product or store turns a null from the ?. chain into a
        /// failed check, not a pass.
        /// </summary>
        public bool IsAutoPhoneSupported()
        {
            ActiveProduct leftProduct = Session.LeftActiveProduct as ActiveProduct;
            ActiveProduct rightProduct = Session.RightActiveProduct as ActiveProduct;
            return leftProduct?.ProductStore?.IsAutoPhoneSupported is true &&
                   rightProduct?.ProductStore?.IsAutoPhoneSupported is true &&
                   leftProduct?.ProductStore?.IsCrosBiCrosSupported is false &&
                   rightProduct?.ProductStore?.IsCrosBiCrosSupported is false;
        }

        /// <summary>
        /// Auto phone exists only when each ear has a program at the AutoPhone index.
        /// </summary>
        public bool DoesAutoPhoneExist()
        {
            IProgram APRight = GetAutoPhoneProgram(EarSide.Right);
            IProgram APLeft = GetAutoPhoneProgram(EarSide.Left);
            return APRight != null && APLeft != null;
        }

        /// <summary>
        /// Finds the program by ProgramIndex equal to the AutoPhone enum value, not by list
        /// position. Returns null when the product or its program list is absent.
        /// </summary>
        private IProgram GetAutoPhoneProgram(EarSide side)
        {
            ActiveProduct activeProduct = side == EarSide.Left ? Session.LeftActiveProduct as ActiveProduct : Session.RightActiveProduct as ActiveProduct;
            if (activeProduct == null)
                return null;

            var programs = activeProduct.AllPrograms;
            if (programs == null)
                return null;

            return programs.FirstOrDefault(p => p.ProgramIndex == (int)ProgramIndex.AutoPhone);
        }

        /// <summary>
        /// Counts as set when program sync is on and both auto phone programs exist with a positive
        /// environment id. Each id must also resolve to a non-empty environment name in its own
        /// product's supported environments. An id of zero or below means no environment.
        /// </summary>
        public bool IsAutoPhoneSyncSet()
        {
            if (!IsFeatureSynced("OS.WirelessProgramSync"))
                return false;

            ActiveProduct leftProduct = Session.LeftActiveProduct as ActiveProduct;
            ActiveProduct rightProduct = Session.RightActiveProduct as ActiveProduct;

            IProgram programRight = GetAutoPhoneProgram(EarSide.Right);
            IProgram programLeft = GetAutoPhoneProgram(EarSide.Left);
            if (programRight == null || programLeft == null || programRight.EnvironmentId <= 0 || programLeft.EnvironmentId <= 0)
                return false;

            // The null-conditional chain turns an id missing from SupportedEnvironments into null,
            // and the final check then returns false.
            string rightAP = rightProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == programRight.EnvironmentId)?.EnvironmentName?.ToString();
            string leftAP = leftProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == programLeft.EnvironmentId)?.EnvironmentName?.ToString();

            return !string.IsNullOrEmpty(rightAP) && !string.IsNullOrEmpty(leftAP);
        }

        /// <summary>
        /// Warns only when both ears count as multi-button, through either flag, and
        /// FeaturesHandler reports that their multi-button settings differ.
        /// </summary>
        public bool IsMultiButtonWarningNeeded()
        {
            ActiveProduct leftProduct = Session.LeftActiveProduct as ActiveProduct;
            ActiveProduct rightProduct = Session.RightActiveProduct as ActiveProduct;

            if (leftProduct is null || rightProduct is null || leftProduct.ProductStore is null || rightProduct.ProductStore is null)
                return false;

            if ((leftProduct.ProductStore.IsMultiButtonDevice || leftProduct.ProductStore.IsVCPBAsMultiButtonDevice) &&
                (rightProduct.ProductStore.IsMultiButtonDevice || rightProduct.ProductStore.IsVCPBAsMultiButtonDevice))
            {
                return FeaturesHandler.AreMultiButtonSettingsDifferent();
            }
            return false;
        }

        /// <summary>
        /// Leaves at once for non-binaural sessions or when a side is missing.
        /// </summary>
        public async Task UpdateBinauralSessionBinauralFeatures()
        {
            if (!Session.IsBinaural)
                return;

            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            if (apRight == null || apLeft == null)
                return;

            bool isWirelessFitting = apRight.IsWireless || apLeft.IsWireless;
            // Non-wireless fittings get only recommended values and bass features, and only when
            // neither ear restricts directionality. They never reach the sync, volume, button or
            // TSG steps below.
            if (!isWirelessFitting)
            {
                if (!IsDirectionalityRestricted(EarSide.Right) && !IsDirectionalityRestricted(EarSide.Left))
                {
                    await InitializeRecommendedValues(apRight, apLeft, true);
                    await UpdateBinauralBassFeaturesOnInitialFit(apRight, apLeft);
                }
                return;
            }

            // Program features are updated first, so the sync state read next for
            // IsEarToEarEnabled reflects them.
            await UpdateProgramsFeatures(apRight, apLeft, false);

            // For a CROS fitting with a forced transmitter side, IsEarToEarEnabled keeps its
            // current value.
            if (!SkipForCrosTransfer(apRight, apLeft))
                Session.IsEarToEarEnabled = IsFeatureSynced("OS.WirelessProgramSync");

            await InitializeRecommendedValues(apRight, apLeft, true);
            await UpdateBinauralBassFeaturesOnInitialFit(apRight, apLeft);
            ValidateAutoPhoneEnvironment();

            // When going from monaural to binaural, the fitted side's product goes first and the
            // other ear second. Example: fitted side Left gives curAP = apLeft and passes apRight
            // as the second argument.
            if (Session.IsMonauralToBinaural)
            {
                ActiveProduct curAP = (HostHandler.GetFittedSide() == EarSide.Left) ? apLeft : apRight;
                await UpdateVolumeFeatures(curAP, curAP.EarSide == EarSide.Left ? apRight : apLeft);
            }
            else
            await UpdateVolumeFeatures(apRight, apLeft);

            UpdateButtonEventFeatures();
            await SynchronizeBinauralTSGFeatures(apRight, apLeft, false);
        }

        /// <summary>
        /// Returns false when a side is missing, so the caller still updates the ear-to-ear flag.
        /// </summary>
        private bool SkipForCrosTransfer(ActiveProduct apRight, ActiveProduct apLeft)
        {
            if (apRight == null || apLeft == null)
                return false;

            return CrosBiCrosHandler.IsCrosWithForcedTxSide(apLeft, apRight);
        }

        /// <summary>
        /// Resolves the regular or auto phone program for the index and applies side-dependent
        /// directionality to it. A null product does nothing.
        /// </summary>
        public async Task UpdateDirectionalityFeaturesVisibility(IActiveProduct ap, int programIndex)
        {
            if (ap == null)
                return;

            Program program = GetRegularOrAutoPhoneProgram(ap as ActiveProduct, programIndex);
            await SetDirectionalityDependedOnSide(program);
        }

        /// <summary>
        /// Handles a product joining the session. The whole batch runs with
        /// OnCurrentProgramFeatureChanged unsubscribed, so the updates do not trigger that handler,
        /// and it is subscribed again at the end. Unlike the session-wide update, the ear-to-ear
        /// flag is always refreshed here and TSG features are synced and copied.
        /// </summary>
        public async Task UpdateProductsBinauralFeatures(IActiveProduct inSession, IActiveProduct added)
        {
            ActiveProduct apinSession = inSession as ActiveProduct;
            ActiveProduct apAdded = added as ActiveProduct;
            if (apinSession == null || apAdded == null)
                return;

            EventHandler.CurrentProgramFeatureChanged -= OnCurrentProgramFeatureChanged;
            await UpdateProgramsFeatures(apinSession, apAdded, false);
            Session.IsEarToEarEnabled = IsFeatureSynced("OS.WirelessProgramSync");
            await SetRecommendedValuesForProducts(apinSession, apAdded);
            await UpdateBinauralBassFeaturesOnInitialFit(apinSession, apAdded);
            ValidateAutoPhoneEnvironment();
            await UpdateVolumeFeatures(apinSession, apAdded);
            await SyncAndCopyTSGFeatures(apinSession, apAdded);
            EventHandler.CurrentProgramFeatureChanged += OnCurrentProgramFeatureChanged;
        }

        /// <summary>
        /// InitializeRecommendedValues takes the right product first, so the arguments are ordered
        /// by the in-session product's ear. Example: an in-session Left product gives (apAdded,
        /// apinSession).
        /// </summary>
        private async Task SetRecommendedValuesForProducts(ActiveProduct apinSession, ActiveProduct apAdded)
        {
            if (apinSession == null || apAdded == null)
                return;

            if (apinSession.EarSide == EarSide.Right)
                await InitializeRecommendedValues(apinSession, apAdded, true);
            else
                await InitializeRecommendedValues(apAdded, apinSession, true);
        }

        public bool IsVolumeSyncAvailable()
        {
            return IsFeatureAvailable("E2E.IsMSVCEnabled");
        }

        /// <summary>
        /// Enabled needs the MSVC feature to be both available and synced. Available alone is not
        /// enough.
        /// </summary>
        public bool IsVolumeSyncEnabled()
        {
            return IsFeatureAvailable("E2E.IsMSVCEnabled") && IsFeatureSynced("E2E.IsMSVCEnabled");
        }
        /// <summary>
        /// Only a single ear triggers a recalculation of that side's bandsplit bass level. Other
        /// side values do nothing.
        /// </summary>
        public async Task HandleBandsplitChanged(EarSide side)
        {
            if (side.IsMonaural())
                await SetBandsplitBassLevel(side);
        }

        /// <summary>
        /// Recalculates band split and focus ear on the bass calculator, which is skipped when
        /// Session is not a Session or has no calculator. It then reruns the full session-wide
        /// binaural update.
        /// </summary>
        public Task CalculateBandSplitAndFocusEar()
        {
            (Session as Session)?.BassCalculator?.CalculateBandSplitAndFocusEar();
            return UpdateBinauralSessionBinauralFeatures();
        }

        public async Task CalculateBassFromSpeechTest()
        {
            IActiveProduct rightProduct = Session.RightActiveProduct;
            IActiveProduct leftProduct = Session.LeftActiveProduct;

            if (rightProduct is null || leftProduct is null)
                return;

            (Session as Session)?.BassCalculator?.CalculateBassFromUI();
            // The loop starts at index 1 and is bounded by the shorter program list, so unmatched
            // extra programs on one ear are skipped.
            for (int programIndex = 1; programIndex < rightProduct.AllPrograms.Count && programIndex < leftProduct.AllPrograms.Count; programIndex++)
            {
                Program rightProgram = GetRegularOrAutoPhonePerSide(EarSide.Right, programIndex);
                Program leftProgram = GetRegularOrAutoPhonePerSide(EarSide.Left, programIndex);
                // Calculated values are applied only when both ears' directionality features hold
                // a bass or spatial hearing value.
                if (rightProgram != null && FeatureHasBassOrSpatialHearingValue(GetDirectionalityFeature(rightProgram)) &&
                    leftProgram != null && FeatureHasBassOrSpatialHearingValue(GetDirectionalityFeature(leftProgram)))
                    await UseCalculatedValuesForDirectionality(rightProgram, leftProgram);
            }

            // Raised once after the loop, even when no program pair was changed.
            EventHandler.RaiseEarToEarChanged(this, null);
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public bool IsP1EnvironmentSetToMonitorAndFocus()
        {
            return false;
        }

        public E2EUIFeatureStatus GetAcousticPhoneStatus()
        {
            bool bAutoPhone = IsAutoPhoneSupported();
            // `&&` binds tighter than `?:`, so the sync check runs only when auto phone is
            // supported and the fitting type is not Analog. Otherwise the feature is reported as
            // not enabled.
            bool bAutoPhoneSet = bAutoPhone && SessionPropertiesHandler.FittingType != FittingTypes.Analog ? IsAutoPhoneSyncSet() : false;
            return new E2EUIFeatureStatus
            {
                EarToEarFeatureName = "AcousticPhoneState",
                DisplayName = GetString("6949"),
                Tooltip = GetString("6956"),
                DisableWarningMsg = GetString("6965"),
                IsFeatureAvailable = bAutoPhone,
                IsFeatureEnabled = bAutoPhoneSet
            };
        }

        public E2EUIFeatureStatus GetSoftSwitchingStatus()
        {
            bool bSoftSwitching = IsSoftSwitchingAvailable();
            // Same precedence as the acoustic phone status. The display name resource depends on
            // the products' price point.
            bool bSoftSwitchingSet = bSoftSwitching && SessionPropertiesHandler.FittingType != FittingTypes.Analog ? IsSoftSwitchingSet() : false;
            string name = GetSoftSwitchingIdBasedOnPP();
            return new E2EUIFeatureStatus
            {
                EarToEarFeatureName = "SoftSwitchingState",
                DisplayName = GetString(name),
                Tooltip = GetString("6955"),
                DisableWarningMsg = GetString("6964"),
                IsFeatureAvailable = bSoftSwitching,
                IsFeatureEnabled = bSoftSwitchingSet
            };
        }

        /// <summary>
        /// Returns DIRECTIONALITY when a product is missing or the chosen price point is not one of
        /// the listed cases.
        /// </summary>
        private string GetSoftSwitchingIdBasedOnPP()
        {
            string result = ObjectNames.DIRECTIONALITY;
            Product rightProduct = SessionPropertiesHandler.RightActiveProduct?.ProductStore as Product;
            Product leftProduct = SessionPropertiesHandler.LeftActiveProduct?.ProductStore as Product;
            if (rightProduct == null || leftProduct == null)
                return result;

            // Folded is only an initial value, and both branches below overwrite it.
            PricePoint productPricePoint = PricePoint.Folded;
            // When the CROS transmitter is a single ear, that ear's price point decides. Otherwise
            // the greater enum value of the two ears decides. Example: transmitter Left with a
            // left Entry product returns DIRECTIONALITY_MODE whatever the right product is.
            if (CrosBiCrosHandler.TxSide.IsMonaural())
                productPricePoint = CrosBiCrosHandler.TxSide == EarSide.Left ? leftProduct.PricePoint : rightProduct.PricePoint;
            else
                productPricePoint = rightProduct.PricePoint > leftProduct.PricePoint ? rightProduct.PricePoint : leftProduct.PricePoint;

            switch (productPricePoint)
            {
                case PricePoint.Entry:
                case PricePoint.Value:
                    return ObjectNames.DIRECTIONALITY_MODE;
                case PricePoint.Performance1:
                case PricePoint.Performance2:
                case PricePoint.Advanced1:
                case PricePoint.Advanced2:
                case PricePoint.Top:
                    return ObjectNames.PERCEPTIVE_HEARING;
                default:
                    break;
            }
            return result;
        }

        public E2EUIFeatureStatus GetFrontOrUltraFocusStatus()
        {
            bool bFront = IsFrontOrUltraFocusSupported();
            // The set state is checked only when the feature is supported.
            bool bFrontSet = bFront ? IsFrontOrUltraFocusSet() : false;
            // The tuple is null when no focus variant is supported, and the ?. accesses then leave
            // all three strings null.
            Tuple<ObjectName, ObjectName, ObjectName> tDisplay = GetFrontOrUltraFocusStrings();
            return new E2EUIFeatureStatus
            {
                EarToEarFeatureName = "FrontOrUltraFocusState",
                DisplayName = tDisplay?.Item1,
                Tooltip = tDisplay?.Item2,
                DisableWarningMsg = tDisplay?.Item3,
                IsFeatureAvailable = bFront,
                IsFeatureEnabled = bFrontSet
            };
        }

        /// <summary>
        /// Checks run in a fixed order (intelligent, clear, front, ultra focus) and the first match
        /// sets the display, tooltip and warning strings.
        /// </summary>
        private Tuple<ObjectName, ObjectName, ObjectName> GetFrontOrUltraFocusStrings()
        {
            Tuple<ObjectName, ObjectName, ObjectName> tDisplay = null;
            if (IntelligentFocusSupported())
                tDisplay = new Tuple<ObjectName, ObjectName, ObjectName>(GetString("11192"), GetString("11241"), GetString("11243"));
            else if (ClearFocusSupported())
                tDisplay = new Tuple<ObjectName, ObjectName, ObjectName>(GetString("11240"), GetString("11242"), GetString("11244"));

            else if (IsFrontFocusSupported())
                tDisplay = new Tuple<ObjectName, ObjectName, ObjectName>(GetString("10835"), GetString("11140"), GetString("11138"));

            else if (IsUltraFocusSupported())
                tDisplay = new Tuple<ObjectName, ObjectName, ObjectName>(GetString("10445"), GetString("11141"), GetString("11139"));

            return tDisplay;
        }

        public E2EUIFeatureStatus GetSpatialHearingLiteStatus()
        {
            bool bSHL = IsSpatialHearingLiteSupported();
            // The set state is checked only when spatial hearing lite is supported. The display
            // name and warning are null when it is not.
            bool bSHLset = bSHL ? IsSpatialHearingLiteSet() : false;
            return new E2EUIFeatureStatus
            {
                EarToEarFeatureName = "SpatialHearingLiteState",
                DisplayName = GetSpatialHearingLiteDisplayName(),
                Tooltip = GetString("8973"),
                DisableWarningMsg = GetSpatialHearingLiteWarning(),
                IsFeatureAvailable = bSHL,
                IsFeatureEnabled = bSHLset
            };
        }

        public E2EUIFeatureStatus GetBinauralDirectionalityStatus()
        {
            bool bBass = IsBinauralDirectionalitySupported();
            // The set state is checked only when binaural directionality is supported.
            bool bBassSet = bBass ? IsBinauralDirectionalitySet() : false;
            return new E2EUIFeatureStatus
            {
                EarToEarFeatureName = "BinauralDirectionalityState",
                DisplayName = GetBassDirectionalityDisplayName(),
                Tooltip = GetString("6953"),
                DisableWarningMsg = GetEarToEarOffBinauralDirectionalityWarning(),
                IsFeatureAvailable = bBass,
                IsFeatureEnabled = bBassSet
            };
        }

        /// <summary>
        /// Picks the warning in order of precedence: Bass6, then Bass5, then natural
        /// directionality, then a fallback.
        /// </summary>
        public ObjectName GetEarToEarOffBinauralDirectionalityWarning()
        {
            if(IsBass6Supported())
                return GetString("10856");
            else if(IsBass5Supported())
                return GetString("10557");
            else if(IsNaturalDirectionalityAvailable())
                return GetString("6962");
            else
                return GetString("10559");
        }

        /// <summary>
        /// Supported when both ears offer FocusEar5, or both offer FocusEar5Mie while MaRIE
        /// features and restrictions are in use.
        /// </summary>
        public bool IsBass5Supported()
        {
            return (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar5") &&
                    ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar5")) ||
                   (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar5Mie") &&
                    ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar5Mie") &&
                    SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions());
        }

        /// <summary>
        /// Same rule as IsBass5Supported, using FocusEar6 and FocusEar6Mie.
        /// </summary>
        public bool IsBass6Supported()
        {
            return (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar6") &&
                    ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar6")) ||
                   (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar6Mie") &&
                    ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar6Mie") &&
                    SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions());
        }

        /// <summary>
        /// Null when spatial hearing lite is unsupported. The MaRIE mode decides which of the two
        /// warnings is returned.
        /// </summary>
        public ObjectName GetSpatialHearingLiteWarning()
        {
            if (IsSpatialHearingLiteSupported())
                return SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions() ? GetString("10610") : GetString("8974");
            return null;
        }
        
        public ObjectName GetSpatialHearingLiteDisplayName()
        {
            if (IsSpatialHearingLiteSupported())
                return SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions() ? GetString("10458") : GetString("8578");
            return null;
        }

        /// <summary>
        /// True when both ears support Bass7 without DNR, or when one ear lacks DNR and the other
        /// has it. The case where both have DNR is IntelligentFocusSupported, which is tested
        /// first. Example: right with DNR and left without matches the third clause.
        /// </summary>
        private bool ClearFocusSupported()
        {
            return (IsBass7Supported(EarSide.Left, false) && IsBass7Supported(EarSide.Right, false) ||
                    IsBass7Supported(EarSide.Right, false) && IsBass7Supported(EarSide.Left, true) ||
                    IsBass7Supported(EarSide.Left, false) && IsBass7Supported(EarSide.Right, true));
        }

        private bool IntelligentFocusSupported()
        {
            return (IsBass7Supported(EarSide.Right, true) && IsBass7Supported(EarSide.Left, true));
        }


        /// <summary>
        /// Each side matches exactly one value of supportsDNR, because its DNR support must equal
        /// the flag in addition to offering the Bass7 beamformer.
        /// </summary>
        private bool IsBass7Supported(EarSide side, bool supportsDNR)
        {
            return ProductDirectionalitySupportsFeatureValueForHearInNoise(side, "Bass7BilateralBeamformer") &&
                            IsDNRSupportedByProduct(side) == supportsDNR;
        }

        /// <summary>
        /// Returns false for any side that is not a single ear, and for a missing product or store.
        /// </summary>
        private bool IsDNRSupportedByProduct(EarSide side)
        {
            if (!side.IsMonaural())
                return false;

            var session = (Session.GetActiveProduct(side) as ActiveProduct);
            return session?.ProductStore?.IsDNRSupported ?? false;
        }

        private bool IsFrontFocusSupported()
        {
            return ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Right, "Bass6BilateralBeamformer") &&
                   ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Left, "Bass6BilateralBeamformer");
        }

        private bool IsUltraFocusSupported()
        {
            return ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Right, "WLBeamformer") &&
                   ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Left, "WLBeamformer");
        }

        /// <summary>
        /// Tries the variants in order FocusEar6, FocusEar5, FocusEar45 on both ears, then
        /// FocusEar4 or FocusEar45 per ear, then FocusEar3. The FocusEar3 branch and the final
        /// fallback return the same string.
        /// </summary>
        public ObjectName GetBassDirectionalityDisplayName()
        {
            if (IsBass6Supported())
                return GetDirectionalityValueString("FocusEar6", null);
            else if (IsBass5Supported())
                return GetDirectionalityValueString("FocusEar5", "FocusEar5Mie");
            else if (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar45") &&
                   ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar45"))
                return GetDirectionalityValueString("FocusEar45", null);
            else if ((ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar4") ||
                      ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar45")) &&
                     (ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar4") ||
                      ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar45")))
                return GetString("8661");
            else if(ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar3") &&
                    ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar3"))
                return GetString("6946");
            else
                return GetString("6946");
        }
    }
}
