/*
 * Decides ear-to-ear behaviour for a fitting session with a left and a right hearing product:
 * which binaural features stay usable, which text id describes synchronized EVFT, and how the
 * soft-switching label reads. Most methods read the session's left and right active products and
 * their programs, then either return a string id or write feature values and visibility back
 * through SetFeatureOnProgram and SetFeatureVisibility. When one side is removed or cannot run
 * binaurally, SetBinauralFeaturesOffOnSide resets features that need both ears and clears the
 * session's ear-to-ear flag. SetBandsplitBeamWidthVisibility shows or hides the bandsplit and
 * beam-width controls and sets auto-steering from the program's directionality value. On products
 * whose AlgoPackage is Dooku1, it then shows or hides wind noise reduction.
 */
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Linq;
using System.Threading.Tasks;
using AlgoPackage = CyveZo.XPlatform.BleIdentifier.AlgoPackage;
using PricePoint = CyveZo.XPlatform.BleIdentifier.PricePoint;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler
        : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Swaps each Focus value id with its Monitor partner, so the passive ear gets the mirror
        /// of the active ear's choice; for example "FocusEar4" gives "MonitorEar4" and
        /// "MonitorEar4" gives "FocusEar4". The two SpatialHearingLite ids map to themselves, and
        /// any other id, including null, comes back unchanged through the final return.
        /// </summary>
        internal string GetMappedPassiveFeatureValueID(string featureValueID)
        {
            switch (featureValueID)
            {
                case "FocusEar":
                    return "MonitorEar";
                case "MonitorEar":
                    return "FocusEar";
                case "FocusEar3":
                    return "MonitorEar3";
                case "MonitorEar3":
                    return "FocusEar3";
                case "FocusEar4":
                    return "MonitorEar4";
                case "MonitorEar4":
                    return "FocusEar4";
                case "FocusEar45":
                    return "MonitorEar45";
                case "MonitorEar45":
                    return "FocusEar45";
                case "FocusEar5":
                    return "MonitorEar5";
                case "MonitorEar5":
                    return "FocusEar5";
                case "FocusEar5Mie":
                    return "MonitorEar5Mie";
                case "MonitorEar5Mie":
                    return "FocusEar5Mie";
                case "SpatialHearingLite":
                    return "SpatialHearingLite";
                case "SpatialHearingLiteMie":
                    return "SpatialHearingLiteMie";
                case "FocusEar6":
                    return "MonitorEar6";
                case "MonitorEar6":
                    return "FocusEar6";
                case "FocusEar6Mie":
                    return "MonitorEar6Mie";
                case "MonitorEar6Mie":
                    return "FocusEar6Mie";
            }
            return featureValueID;
        }

        /// <summary>
        /// True only for the "Directionality" feature when its current value is a FeatureValue
        /// flagged NeedsBinaural; any other feature, a null value or a value of another type gives
        /// false.
        /// </summary>
        private bool FeatureHasBassOrSpatialHearingValue(Feature feature)
        {
            if (feature != null && feature.FeatureID == "Directionality" && feature.FeatureValue != null)
                return (feature.FeatureValue as FeatureValue)?.NeedsBinaural ?? false;
            return false;
        }

        /// <summary>
        /// Called for the side that was taken away: the binaural features are switched off on the
        /// opposite side, the one still fitted. Nothing happens unless IsMonaural accepts the
        /// removed side.
        /// </summary>
        private async Task ProcessOneSideRemoved(EarSide sideRemoved)
        {
            if (!sideRemoved.IsMonaural())
                return;
            await SetBinauralFeaturesOffOnSide(sideRemoved.ReturnOppositeSide());
        }

        /// <summary>
        /// Walks every program of this side's active product and resets each feature that needs
        /// binaural support. The session's ear-to-ear flag is cleared even when the product or its
        /// program list is null, but not when the side fails the IsMonaural check.
        /// </summary>
        internal async Task SetBinauralFeaturesOffOnSide(EarSide side)
        {
            if (!side.IsMonaural())
                return;
            ActiveProduct activeProduct = (side == EarSide.Right) ? (this.Session.RightActiveProduct as ActiveProduct) : (this.Session.LeftActiveProduct as ActiveProduct);
            if (activeProduct != null && activeProduct.AllPrograms != null)
            {

                foreach (Program p in activeProduct.AllPrograms)
                {
                    if (p != null && p.Features != null)
                    {
                        foreach (Feature f in from f in p.Features where f.NeedsBinaural select f)
                        {
                            // Boolean binaural features are simply turned off; other types keep
                            // their feature but lose the binaural choices.
                            if (f.DataType == FeatureDataType.Boolean)
                            {
                                await SetFeatureOnProgram(side, p.ProgramIndex, f.FeatureID, false);
                            }
                            else
                            {
                                // If the value currently selected needs both ears, fall back to
                                // the feature's default value before hiding that choice, so the
                                // program never holds a value that is no longer visible.
                                if ((f.FeatureValue as FeatureValue)?.NeedsBinaural ?? false)
                                    await SetFeatureOnProgram(side, p.ProgramIndex, f.FeatureID, f.DefaultFeatureValue);
                                // Only the values that are visible now are touched: binaural ones
                                // are hidden, and the "SoftSwitching" value is relabelled with its
                                // off text for this side.
                                foreach (FeatureValue item in from fv in f.FeatureValues where fv.IsVisible select fv)
                                {
                                    if (item != null && item.NeedsBinaural)
                                        item.IsVisible = false;
                                    else if (item.FeatureValueId == "SoftSwitching")
                                        SetSoftswitchingSyncName(item, false, side);
                                }

                            }
                        }
                    }
                }
            }
            this.Session.IsEarToEarEnabled = false;
        }

        /// <summary>
        /// Relabels a soft-switching value: the string id comes from GetSoftSwitchingStringId, and
        /// both the shown name and the default name are set to that id's localized text. A null
        /// value or a side that fails IsMonaural leaves everything unchanged.
        /// </summary>
        internal void SetSoftswitchingSyncName(FeatureValue featureValue, bool setOn, EarSide side)
        {
            if (featureValue == null || !side.IsMonaural())
                return;
            string stringId = GetSoftSwitchingStringId(setOn, side);
            featureValue.FeatureValueStringId = stringId;
            featureValue.FeatureValueName = GetString(stringId);
            featureValue.FeatureValueDefaultName = GetString(stringId);
        }

        /// <summary>
        /// Reports whether the two sides' directionality has drifted apart on the program just
        /// changed. It is true only when the session is binaural, no synchronization is running,
        /// both products have a program at the changed side's current index, and both
        /// directionality values are non-binaural with different FeatureValueIds.
        /// </summary>
        private bool IsLinkedCheckNeeded(EarSide changedSide)
        {
            if (!this.Session.IsBinaural || _Synchronizing)
                return false;
            ActiveProduct follower = null;
            ActiveProduct master = null;
            // The changed side is the follower and the opposite side is the master; any other
            // EarSide value leaves both null, and the method returns false.
            if (changedSide == EarSide.Right)
            {
                follower = this.Session.RightActiveProduct as ActiveProduct;
                master = this.Session.LeftActiveProduct as ActiveProduct;
            }
            else if (changedSide == EarSide.Left)
            {
                follower = this.Session.LeftActiveProduct as ActiveProduct;
                master = this.Session.RightActiveProduct as ActiveProduct;
            }
            if (follower != null && master != null)
            {
                // Both programs are looked up with the changed side's current program index, so
                // the comparison is always between programs at the same index on each side.
                int changedSideProgramIndex = GetCurrentProgramIndex(changedSide);
                Program followerProgram = GetRegularOrAutoPhoneProgram(follower, changedSideProgramIndex);
                if (followerProgram != null)
                {
                    Program masterProgram = GetRegularOrAutoPhoneProgram(master, changedSideProgramIndex);
                    if (masterProgram != null)
                    {
                        Feature followerFeature = GetDirectionalityFeature(followerProgram);
                        Feature masterFeature = GetDirectionalityFeature(masterProgram);
                        if (followerFeature != null && masterFeature != null)
                        {
                            FeatureValue followerFeatureValue = followerFeature.FeatureValue as FeatureValue;
                            FeatureValue masterFeatureValue = masterFeature.FeatureValue as FeatureValue;
                            // Binaural values are excluded because they already span both ears; a
                            // mismatch between two single-ear values is the only case that needs a
                            // linked check.
                            if (((followerFeatureValue != null && !followerFeatureValue.NeedsBinaural) && (masterFeatureValue != null && !masterFeatureValue.NeedsBinaural)) && (followerFeatureValue.FeatureValueId != masterFeatureValue.FeatureValueId))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the text id for the EVFT synchronization label, or an empty string when either
        /// product store is missing or HideEVFTSync says to hide it. Per-program feature text is
        /// preferred, and the product-based id is used only when no program supplies one.
        /// </summary>
        public string GetEVFTSynchronizationStringId()
        {
            ActiveProduct activeProductLeft = this.Session.LeftActiveProduct as ActiveProduct;
            ActiveProduct activeProductRight = this.Session.RightActiveProduct as ActiveProduct;
            if (activeProductRight?.ProductStore == null || activeProductLeft?.ProductStore == null)
                return string.Empty;
            if (HideEVFTSync(activeProductRight, activeProductLeft))
                return string.Empty;
            string StringId = GetEVFTSyncIdFromProgramFeature(activeProductRight, activeProductLeft);

            if (string.IsNullOrEmpty(StringId))
            {
                // Fall back to the generic EVFT synchronization text based on the products.
                StringId = GetEVFTSyncIdBasedOnPP(activeProductRight, activeProductLeft);
            }
            return StringId;
        }

        /// <summary>
        /// Chooses the id from the two products: "6944" unless both AlgoPackages are at least
        /// Dooku1. In that case, two Top price points give "3468" and any other pair gives "3062".
        /// For example, left Dooku1 Top with right Dooku3 Value gives "3062"; a missing product on
        /// either side keeps "6944".
        /// </summary>
        private string GetEVFTSyncIdBasedOnPP(ActiveProduct activeProductRight, ActiveProduct activeProductLeft)
        {
            string evftStringId = "6944";

            // left product below as REMOTE.. and right product as LOCAL..
            Product remoteProduct = (activeProductLeft?.ProductStore as Product);
            if (remoteProduct != null)
            {
                Product localProduct = (activeProductRight?.ProductStore as Product);
                if (localProduct != null)
                {
                    // If both are DooKu, and if both are premium, use EVFT-70
                    if ((remoteProduct.AlgoPackage >= AlgoPackage.Dooku1) && (localProduct.AlgoPackage >= AlgoPackage.Dooku1))
                    {
                        if (remoteProduct.PricePoint == PricePoint.Top && localProduct.PricePoint == PricePoint.Top)
                        {
                            evftStringId = "3468";
                        }
                        else
                        {
                            evftStringId = "3062";
                        }
                    }
                }
            }
            return evftStringId;
        }

        /// <summary>
        /// Looks for the first right program (up to the binaural program count) that has an
        /// "E2E.EVFT.Synchronized" feature with a partner of the same ProgramIndex on the left that
        /// has it too. It returns that feature's string id only if both sides are on and the ids
        /// match.
        /// </summary>
        private string GetEVFTSyncIdFromProgramFeature(ActiveProduct activeProductRight, ActiveProduct activeProductLeft)
        {
            string evftStringId = string.Empty;

            if (activeProductRight == null || activeProductLeft == null)
                return evftStringId;
            // The loop bound comes from GetBinauralProgramsCount, and right programs are read by
            // position i while left programs are matched by ProgramIndex, so the two lists need
            // not be in the same order.
            for (int count = GetBinauralProgramsCount(activeProductRight, activeProductLeft),
                i = 0; i < count; i++)
            {
                Program programRight = activeProductRight.AllPrograms[i] as Program;

                if (programRight?.HasFeature("E2E.EVFT.Synchronized") != true)
                    continue;

                Program programLeft = activeProductLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == programRight.ProgramIndex) as Program;

                if (programLeft?.HasFeature("E2E.EVFT.Synchronized") != true)
                    continue;

                Feature programLeftFeature = programLeft.Features.FirstOrDefault(f => f.FeatureID == "E2E.EVFT.Synchronized");
                Feature programRightFeature = programRight.Features.FirstOrDefault(f => f.FeatureID == "E2E.EVFT.Synchronized");

                if (programLeftFeature != null && programRightFeature != null)
                {
                    // A feature value counts as on only when it is a boxed bool holding true; null
                    // or any other type counts as off.
                    var isLeftFeatureValueOn = (programLeftFeature.FeatureValue is bool && (bool)programLeftFeature.FeatureValue);
                    var isRightFeatureValueOn = (programRightFeature.FeatureValue is bool && (bool)programRightFeature.FeatureValue);

                    var isPPStringMatch = !string.IsNullOrEmpty(programLeftFeature.FeatureStringId) && (programLeftFeature.FeatureStringId == programRightFeature.FeatureStringId);

                    // The first program pair that has the feature on both sides decides the
                    // outcome: if either side is off or the ids differ, the search stops and an
                    // empty string is returned, and later programs are not checked.
                    if (!(isLeftFeatureValueOn && isRightFeatureValueOn && isPPStringMatch))
                        break;

                    return programLeftFeature.FeatureStringId;
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Decides whether the EVFT label is hidden. A missing store on either side hides it, and
        /// the decision otherwise rests on the left product's AlgoPackage. From Dooku3 on, it is
        /// hidden only when a program has EVFT on but lacks display text. For Dooku1, it is hidden
        /// unless both products are Product instances at the Top price point. Any other package
        /// shows it.
        /// </summary>
        private bool HideEVFTSync(ActiveProduct productRight, ActiveProduct productLeft)
        {
            IProduct rightProduct = productRight?.ProductStore;
            IProduct leftProduct = productLeft?.ProductStore;

            if (rightProduct == null || leftProduct == null)
                return true;

            // The comparison relies on AlgoPackage enum order, so every package ordered at or
            // after Dooku3 takes this path.
            if (leftProduct != null && leftProduct.AlgoPackage >= AlgoPackage.Dooku3)
            {
                return HideEVFTSyncIfNoDisplayString(productRight, productLeft);
            }

            if (leftProduct != null && leftProduct.AlgoPackage == AlgoPackage.Dooku1)
            {
                Product remoteProduct = leftProduct as Product;
                // If the left product is not a Product, the short-circuit returns true before
                // remoteProduct, which is null, is read.
                if (!(leftProduct is Product) || remoteProduct.PricePoint != PricePoint.Top)
                    return true;

                Product localProduct = rightProduct as Product;
                if (!(rightProduct is Product) || localProduct.PricePoint != PricePoint.Top)
                    return true;
                return false;
            }

            return false;
        }

        /// <summary>
        /// True when some program pair, matched by ProgramIndex within the binaural program count,
        /// has "E2E.EVFT.Synchronized" on both sides while either side's FeatureStringId is null or
        /// empty. The label would then have no text to show.
        /// </summary>
        private bool HideEVFTSyncIfNoDisplayString(ActiveProduct activeProductRight, ActiveProduct activeProductLeft)
        {
            for (int count = GetBinauralProgramsCount(activeProductRight, activeProductLeft),
                i = 0; i < count; i++)
            {
                Program programRight = activeProductRight.AllPrograms[i] as Program;

                if (programRight != null && programRight.HasFeature("E2E.EVFT.Synchronized"))
                {
                    Program programLeft = activeProductLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == programRight.ProgramIndex) as Program;

                    if (programLeft != null && programLeft.HasFeature("E2E.EVFT.Synchronized"))
                    {
                        Feature programLeftFeature = programLeft.Features.FirstOrDefault(f => f.FeatureID == "E2E.EVFT.Synchronized");
                        Feature programRightFeature = programRight.Features.FirstOrDefault(f => f.FeatureID == "E2E.EVFT.Synchronized");

                        if (programLeftFeature != null && programRightFeature != null)
                        {
                            bool leftIsOn = (programLeftFeature.FeatureValue is bool && (bool)programLeftFeature.FeatureValue);
                            bool rightIsOn = (programRightFeature.FeatureValue is bool && (bool)programRightFeature.FeatureValue);
                            if (leftIsOn && rightIsOn && (string.IsNullOrEmpty(programLeftFeature.FeatureStringId) || string.IsNullOrEmpty(programRightFeature.FeatureStringId)))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Picks the soft-switching text id for one side from its price point, whether it is being
        /// turned on, the shared soft-switching status, and whether the product can do soft
        /// switching.
        /// </summary>
        private string GetSoftSwitchingStringId(bool setOn, EarSide side)
        {
            IActiveProduct activeProduct = (side == EarSide.Right) ? this.Session.RightActiveProduct : this.Session.LeftActiveProduct;
            E2EUIFeatureStatus e2EUIFeatureStatus = GetSoftSwitchingStatus();
            // Products below Dooku3 always count as able to set soft switching; Dooku3 and later
            // depend on IsSoftSwitchingAvailable.
            bool ableToSetSoftSwitching = (activeProduct?.ProductStore != null && activeProduct.ProductStore.AlgoPackage < AlgoPackage.Dooku3) ||
                                           IsSoftSwitchingAvailable();
            if (e2EUIFeatureStatus != null && activeProduct != null && activeProduct.ProductStore != null)
            {
                Product product = activeProduct.ProductStore as Product;
                if (product != null)
                {
                    // On the transmitting side of a CROS/BiCROS fitting, the text is taken from
                    // the opposite side's product and price point instead.
                    if (CrosBiCrosHandler.TxSide == side)
                    {
                        return GetSoftSwitchingStringId(setOn, side.ReturnOppositeSide());
                    }

                    switch (product.PricePoint)
                    {
                        case PricePoint.Top:
                        case PricePoint.Value:
                            // Top and Value products get "6948" only when switching on while the
                            // feature is enabled and settable; otherwise "264". The other listed
                            // price points use the pair "9862" / "9863" under the same rule.
                            if (!(setOn && e2EUIFeatureStatus.IsFeatureEnabled) || !ableToSetSoftSwitching)
                                return "264";
                            return "6948";
                        case PricePoint.Openness:
                        case PricePoint.Discovery:
                        case PricePoint.Expand:
                        case PricePoint.Spectrum:
                        case PricePoint.Inclusion:
                            if (!(setOn && e2EUIFeatureStatus.IsFeatureEnabled) || !ableToSetSoftSwitching)
                                return "9863";
                            return "9862";
                    }
                }
            }
            // Reached for price points not listed above, when no status exists, or when the store
            // is not a Product. This path also requires IsFeatureAvailable, so a null status
            // always gives "264".
            if (!(setOn && (e2EUIFeatureStatus != null && e2EUIFeatureStatus.IsFeatureAvailable && e2EUIFeatureStatus.IsFeatureEnabled)) || !ableToSetSoftSwitching)
                return "264";
            return "6948";
        }

        /// <summary>
        /// True if either side's product supports the "Bass7BilateralBeamformer" directionality
        /// value.
        /// </summary>
        private bool AnySupportsBass7AndE2EOn()
        {
            return ProductDirectionalitySupportsFeatureValue(EarSide.Left, "Bass7BilateralBeamformer") ||
                ProductDirectionalitySupportsFeatureValue(EarSide.Right, "Bass7BilateralBeamformer");
        }

        /// <summary>
        /// Makes BandsplitBassLevel follow BandsplitLevel on this side's current program: it
        /// selects the BandsplitBassLevel value whose FeatureValueId equals the current
        /// BandsplitLevel value's id. If no value has that id, nothing is written.
        /// </summary>
        private async Task SetBandsplitBassLevel(EarSide side)
        {
            if (!side.IsMonaural())
                return;
            IActiveProduct activeProduct = (side == EarSide.Right) ? this.Session.RightActiveProduct : this.Session.LeftActiveProduct;
            int currentProgramIndex = (side == EarSide.Right) ? CurrentRightProgramIndex : CurrentLeftProgramIndex;
            // The program is resolved from the side's current index through
            // GetRegularOrAutoPhonePerSide, and both features must exist on it before any lookup.
            Program program = GetRegularOrAutoPhonePerSide(side, currentProgramIndex);
            if (program != null && program.HasFeature("BandsplitLevel") && program.HasFeature("BandsplitBassLevel"))
            {
                Feature featureBandsplitLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitLevel");
                Feature featureBandsplitBassLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitBassLevel");
                FeatureValue fvBandsplitBassLevel = featureBandsplitBassLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (featureBandsplitLevel.FeatureValue as FeatureValue).FeatureValueId);
                if (fvBandsplitBassLevel != null)
                {
                    FeatureValue fvNew = featureBandsplitBassLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (featureBandsplitLevel.FeatureValue as FeatureValue).FeatureValueId);
                    await SetFeatureOnProgram(side, program.ProgramIndex, "BandsplitBassLevel", fvNew);
                }
            }
        }

        /// <summary>
        /// Sets auto-steering and the visibility of BandsplitLevel and BeamWidthLevel from the
        /// program's current directionality RatatoskID. BandsplitBassLevel is hidden first on every
        /// call, whatever the mode.
        /// </summary>
        private async Task SetBandsplitBeamWidthVisibility(Program program)
        {
            if (program != null)
            {
                // Default Setting
                Feature featureHzControl = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitBassLevel");
                if (featureHzControl != null)
                {
                    featureHzControl.IsVisible = false;
                }
                Feature featureDirectionality = GetDirectionalityFeature(program);
                Feature featureBandsplitLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitLevel");
                Feature featureBeamWidthLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BeamWidthLevel");
                if (featureDirectionality != null && featureDirectionality.FeatureValue != null)
                {
                    // The cast assumes the current directionality value is a FeatureValue; the
                    // switch matches its RatatoskID, not its FeatureValueId.
                    var ratatoskId = (featureDirectionality.FeatureValue as FeatureValue).RatatoskID;
                    switch (ratatoskId)
                    {
                        case "Bass2FocusHyperCardioid":
                            await EnableDisableAutoSteering(program, false);
                            await SetFeatureVisibility(program, "BandsplitLevel", true);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        case "Omni":
                        case "PinnaRestoration":
                        case "MiePinnaRestoration":
                        case "Bass7BilateralBeamformer":
                            await EnableDisableAutoSteering(program, false);
                            await SetFeatureVisibility(program, "BandsplitLevel", false);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        // Bass2Monitor is the only case that leaves auto-steering as it was; it
                        // changes only the two visibilities.
                        case "Bass2Monitor":
                            await SetFeatureVisibility(program, "BandsplitLevel", false);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        case "Bass3Focus":
                        case "Bass4Focus":
                        case "Bass5Focus":
                        case "Bass6Focus":
                        case "Bass45Focus":
                        case "Bass5MieFocus":
                        case "Bass6MieFocus":
                            await EnableDisableAutoSteering(program, true);
                            await SetFeatureVisibility(program, "BandsplitLevel", true);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        case "Bass3Monitor":
                        case "Bass4Monitor":
                        case "Bass5Monitor":
                        case "Bass6Monitor":
                        case "Bass45Monitor":
                        case "Bass5MieMonitor":
                        case "Bass6MieMonitor":
                            await EnableDisableAutoSteering(program, true);
                            // For the Monitor values, BandsplitLevel is shown only while the
                            // program's "E2E.SynchronizedAutosteering" boolean feature is true.
                            await SetFeatureVisibility(program, "BandsplitLevel", IsBooleanFeatureTrue(program, "E2E.SynchronizedAutosteering"));
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        case "SpatialHearingLite":
                        case "MieSpatialHearingLite":
                            await EnableDisableAutoSteering(program, true);
                            await SetFeatureVisibility(program, "BandsplitLevel", false);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        case "AdaptiveDirectionalitySoftSwitching":
                            await EnableDisableAutoSteering(program, true);
                            await SetFeatureVisibility(program, "BandsplitLevel", true);
                            await SetFeatureVisibility(program, "BeamWidthLevel", true);
                            break;
                        case "BilateralBeamformer":
                        case "Bass6BilateralBeamformer":
                            await EnableDisableAutoSteering(program, true);
                            await SetFeatureVisibility(program, "BandsplitLevel", true);
                            await SetFeatureVisibility(program, "BeamWidthLevel", false);
                            break;
                        //Adaptive Directionality
                        case "AdaptiveDirectionality":
                        /*Default Setting*/
                        default:
                            // AdaptiveDirectionality and any unlisted RatatoskID turn
                            // auto-steering off and show both BandsplitLevel and BeamWidthLevel.
                            await EnableDisableAutoSteering(program, false);
                            await SetFeatureVisibility(program, "BandsplitLevel", true);
                            await SetFeatureVisibility(program, "BeamWidthLevel", true);
                            break;
                    }

                    /* As per MMF-63070 
                     * Dooku 2 builds requires WindNoiseReduction to be grayed out 
                     * when SpeechInNoise with BilateralBeamFormer mode is selected.
                     * */
                    if (IsDooku2Device(program.Side))
                    {
                        // Runs only for products whose AlgoPackage is Dooku1, as IsDooku2Device
                        // checks. Wind noise reduction is forced off and hidden for the input
                        // modes that NeedsHideWNRForInputMode lists; otherwise it may be shown
                        // again.
                        if (NeedsHideWNRForInputMode(program, ratatoskId))
                        {
                            await SetWNRForDirectionality(program, false);
                        }
                        else
                        {
                            await SetWNRForDirectionality(program, true);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Reads the side's active product from SessionPropertiesHandler; no product gives false,
        /// and otherwise the result relies on AlgoPackage enum order.
        /// </summary>
        private bool IsDooku3OrLater(EarSide side)
        {
            IActiveProduct activeProduct = SessionPropertiesHandler.GetActiveProduct(side); 

            if (activeProduct == null)
                return false;

            return (activeProduct.ProductStore.AlgoPackage >= AlgoPackage.Dooku3);
        }

        /// <summary>
        /// Despite its name, this method tests for AlgoPackage equal to Dooku1; a missing active
        /// product gives false.
        /// </summary>
        private bool IsDooku2Device(EarSide side)
        {
            IActiveProduct activeProduct = SessionPropertiesHandler.GetActiveProduct(side);

            if (activeProduct == null)
                return false;

            return activeProduct.ProductStore.AlgoPackage == AlgoPackage.Dooku1;
        }

        /// <summary>
        /// Hides WNR duing SIN Spech Focus with BilateralBeamFormer Mode. 
        /// </summary>
        /// <param name="program"></param>
        /// <param name="ratatoskId"></param>
        /// <returns></returns>
        private bool NeedsHideWNRForInputMode(Program program, string ratatoskId)
        {
            // True for a Dooku1 program when it is in EnvironmentId 15 with "BilateralBeamformer",
            // or when directionality is any Bass5 Focus or Monitor value in any environment.
            return (program != null && IsDooku2Device(program.Side) &&
                //Speech in Noise Focus With Bilateral Beam Form
                (IsSpeechInNoiseBilateralBeamFormer(program, ratatoskId) ||
               //Bass5 Focus in any environment.  [MMF-63303 J2-Dooku2-Max-power based OPs written by new 7.0 Max PP do not open in 6.6-based Max App]
               (ratatoskId == "Bass5Focus" || ratatoskId == "Bass5MieFocus" || ratatoskId == "Bass5Monitor" || ratatoskId == "Bass5MieMonitor")));
        }

        /// <summary>
        /// A null program gives false because the null EnvironmentId never equals 15.
        /// </summary>
        private bool IsSpeechInNoiseBilateralBeamFormer(Program program, string ratatoskId) => program?.EnvironmentId == 15 && ratatoskId == "BilateralBeamformer";

        /// <summary>
        /// Turning off selects the wind noise reduction value whose RatatoskID is "Off" and hides
        /// the feature; without such a value nothing changes. Turning on only makes the feature
        /// visible again, and only in EnvironmentId 1 or 15; elsewhere its visibility is left as it
        /// was.
        /// </summary>
        private async Task SetWNRForDirectionality(Program program, bool onOff)
        {
            // The program must not be null here, because its Features are read directly; a missing
            // feature or a feature with no current value ends the call.
            Feature feature = program.Features.FirstOrDefault(f => f.FeatureID == "WindNoiseReduction.Mode");

            if (feature == null || feature.FeatureValue == null)
                return;

            if (!onOff)
            {
                FeatureValue fvOff = feature.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == "Off");
                if (fvOff != null)
                {
                    await SetFeatureOnProgram(program.Side, program.ProgramIndex, "WindNoiseReduction.Mode", fvOff);
                    // The feature is hidden only after the Off value has been written, so a hidden
                    // wind noise control always holds Off.
                    feature.IsVisible = false;
                }
            }
            else if (program.EnvironmentId == 1 || program.EnvironmentId == 15)
            {
                if (!feature.IsVisible)
                {
                    feature.IsVisible = true;
                }
            }
        }

    }
}
