/*
 * Relabels the Directionality "SoftSwitching" value on paired right and left programs after an
 * ear-to-ear transfer, and adjusts sync features on temporary products.
 * RefreshBinauralAfterTransfer refreshes the handler's directionality state and then lets the
 * handler rename each program pair. The temp path instead picks a string id for each product from
 * its ProductID and writes it onto each side's SoftSwitching FeatureValue. Programs are paired
 * across ears by equal ProgramIndex, and a pair is skipped when either side lacks that index.
 * Other helpers decide bandsplit beam width visibility and set wireless program sync and TSG
 * environmental sync flags on both sides together.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Linq;
using System.Threading.Tasks;
using IProgram = CyveZo.Fuse2.Domain.Interfaces.IProgram;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class TransferEarToEar
    {
        /// <summary>
        /// String ids turned into display text through earToEarHandler.GetString.
        /// GetTempSoftSwitchingStringId picks one of each pair by product type and its setOn flag,
        /// and the legacy path always uses _SynchronizedSoftswitchingTopId.
        /// </summary>
        private const string _SynchronizedSoftswitchingTopId = "6948";
        private const string _SoftswitchingTopId = "264";
        private const string _SynchronizedSoftSwitchingBasicId = "9862";
        private const string _SoftSwitchingBasicID = "9863";

        /// <summary>
        /// Recommended values are initialized only when binaural directionality is available.
        /// Visibility is refreshed in every case, and names are set last, after both awaited
        /// handler calls have finished.
        /// </summary>
        internal static async Task RefreshBinauralAfterTransfer(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct rightActiveProduct,
            ActiveProduct leftActiveProduct, bool needToTurnE2EOff)
        {
            if (earToEarHandler.IsBinauralDirectionalityAvailable())
            {
                await earToEarHandler.InitializeRecommendedValues();
            }

            await earToEarHandler.RefreshDirectionalityValuesVisibility();
            SetSoftSwitchingNames(earToEarHandler, rightActiveProduct, leftActiveProduct, needToTurnE2EOff);
        }

        internal static void SetSoftSwitchingNames(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight,
            ActiveProduct apLeft, bool needToTurnE2EOff)
        {
            // Both products and their program lists must be non-null, because SetSoftSwtichingName
            // reads AllPrograms on both sides without its own check.
            if (apRight == null || apRight.AvailablePrograms == null || apLeft == null || apLeft.AvailablePrograms == null)
            {
                return;
            }

            // Together with the call below, this covers program indexes 1 through 5, pairing right
            // and left programs by index.
            for (int i = 1; i <= 4; i++)
            {
                SetSoftSwtichingName(earToEarHandler, apRight, apLeft, i, needToTurnE2EOff);
            }

            SetSoftSwtichingName(earToEarHandler, apRight, apLeft, 5, needToTurnE2EOff);
        }

        /// <summary>
        /// Covers the same index range, 1 to 5, as SetSoftSwitchingNames, but the names are
        /// computed here rather than by the handler. setLegacyOn forces one fixed id on both sides.
        /// </summary>
        internal static void SetTempSoftSwitchingNames(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight,
            ActiveProduct apLeft, bool needToTurnE2EOff, bool setLegacyOn = false)
        {
            if (apRight == null || apRight.AvailablePrograms == null || apLeft == null || apLeft.AvailablePrograms == null)
            {
                return;
            }

            for (int i = 1; i <= 4; i++)
            {
                SetTempProductsSoftSwitchingName(earToEarHandler, apRight, apLeft, i, needToTurnE2EOff, setLegacyOn);
            }

            SetTempProductsSoftSwitchingName(earToEarHandler, apRight, apLeft, 5, needToTurnE2EOff, setLegacyOn);
        }

        /// <summary>
        /// Picks the id from the third dot-separated segment of ProductID, ignoring case. For
        /// example, "a.b.bas" becomes "BAS", so setOn true returns
        /// _SynchronizedSoftSwitchingBasicId and false returns _SoftSwitchingBasicID; "TOP" and
        /// "PLS" use the Top pair.
        /// </summary>
        private static string GetTempSoftSwitchingStringId(ActiveProduct ap, bool setOn)
        {
            if (ap != null && ap.ProductStore != null && !string.IsNullOrEmpty(ap.ProductStore.ProductID))
            {
                string[] productIdArr = ap.ProductStore.ProductID.Split('.');

                if (productIdArr != null && productIdArr.Length > 2)
                {
                    switch (productIdArr[2]?.ToUpper())
                    {
                        case "TOP":
                        case "PLS":
                            if (!setOn)
                            {
                                return _SoftswitchingTopId;
                            }
                            else
                            {
                                return _SynchronizedSoftswitchingTopId;
                            }
                        case "BAS":
                            if (setOn)
                            {
                                return _SynchronizedSoftSwitchingBasicId;
                            }
                            else
                            {
                                return _SoftSwitchingBasicID;
                            }
                        default:
                            break;
                    }
                }
            }

            // Reached for a null product, an empty ProductID, fewer than three segments (for
            // example "a.b"), or an unlisted segment; all of these fall back to the Top pair.
            if (!setOn)
            {
                return _SoftswitchingTopId;
            }
            else
            {
                return _SynchronizedSoftswitchingTopId;
            }
        }

        private static void SetTempProductsSoftSwitchingName(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight,
            ActiveProduct apLeft, int programIndex, bool needToTurnE2EOff, bool setLegacyOn)
        {
            if (apRight == null || apLeft == null)
            {
                return;
            }

            Domain.Program programRight = apRight.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Domain.Program;
            Domain.Program programLeft = apLeft.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Domain.Program;

            // Stays false under setLegacyOn, because that path uses the legacy id instead.
            // Otherwise it is true only when E2E is not being turned off and the handler reports
            // E2E.SynchronizedAutosteering as available on the pair.
            bool needToTurnSyncOn = false;

            if (!setLegacyOn)
            {
                needToTurnSyncOn = !needToTurnE2EOff && earToEarHandler.IsFeatureAvailableOnProducts(apRight, apLeft,
                    "E2E.SynchronizedAutosteering");
            }

            // Each side resolves its id from its own ProductID, so a mixed pair (TOP right, BAS
            // left) gets different ids.
            string softSwitchingStringIDRight = setLegacyOn ? _SynchronizedSoftswitchingTopId : GetTempSoftSwitchingStringId(apRight, needToTurnSyncOn);
            string softSwitchingStringIDLeft = setLegacyOn ? _SynchronizedSoftswitchingTopId : GetTempSoftSwitchingStringId(apLeft, needToTurnSyncOn);

            if (programLeft != null && programRight != null)
            {
                SetSyncSoftswitchingNameOnPrograms(earToEarHandler, programRight, programLeft, softSwitchingStringIDRight, softSwitchingStringIDLeft);
            }
        }

        private static void SetSyncSoftswitchingNameOnPrograms(FittingAPIEarToEarHandler earToEarHandler, Domain.Program rightProgram, Domain.Program leftProgram,
            string softSwitchingStringIDRight, string softSwitchingStringIDLeft)
        {
            if (rightProgram == null || leftProgram == null)
            {
                return;
            }

            string featureId = "Directionality";
            string featureValueId = "SoftSwitching";

            // The guard passes when either side is set to SoftSwitching, but renaming happens only
            // when a matching feature is found on both sides. Each side then gets its own id.
            if (rightProgram.HasFeatureWithValueSet(featureId, featureValueId) || leftProgram.HasFeatureWithValueSet(featureId, featureValueId))
            {
                Fuse3.DomainSupport.Feature rightFeature = rightProgram.Features
                    .FirstOrDefault(f => f.FeatureID == featureId && f.IsSetToFeatureValueId(featureValueId));
                Fuse3.DomainSupport.Feature leftFeature = leftProgram.Features
                    .FirstOrDefault(f => f.FeatureID == featureId && f.IsSetToFeatureValueId(featureValueId));

                if (rightFeature != null && leftFeature != null)
                {
                    SetSyncSoftswitchingNameOnFeature(earToEarHandler, rightFeature, softSwitchingStringIDRight);
                    SetSyncSoftswitchingNameOnFeature(earToEarHandler, leftFeature, softSwitchingStringIDLeft);
                }
            }
        }

        private static void SetSyncSoftswitchingNameOnFeature(FittingAPIEarToEarHandler earToEarHandler, Fuse3.DomainSupport.Feature feature, string softSwitchingStringID)
        {
            // Rechecks the feature id and the selected value, so any other feature is left alone.
            // If no SoftSwitching entry exists in the list, featureValue is null and
            // SetSoftswitchingSyncName does nothing.
            if (feature == null ||
                feature.FeatureID != "Directionality" ||
                !feature.IsSetToFeatureValueId("SoftSwitching"))
            {
                return;
            }

            FeatureValue featureValue = feature.FeatureValues
                .FirstOrDefault(fv => fv.FeatureValueId == "SoftSwitching");
            SetSoftswitchingSyncName(earToEarHandler, featureValue, softSwitchingStringID);
        }

        private static void SetSoftswitchingSyncName(FittingAPIEarToEarHandler earToEarHandler, FeatureValue featureValue, string valueStringId)
        {
            if (featureValue == null || string.IsNullOrEmpty(valueStringId))
            {
                return;
            }

            // The id, display name and default name are overwritten together; both names come from
            // the same GetString lookup.
            featureValue.FeatureValueStringId = valueStringId;
            featureValue.FeatureValueName = earToEarHandler.GetString(valueStringId);
            featureValue.FeatureValueDefaultName = earToEarHandler.GetString(valueStringId);
        }

        /// <summary>
        /// Callers must pass non-null products. The handler chooses the name, and sync is requested
        /// as the inverse of needToTurnE2EOff.
        /// </summary>
        private static void SetSoftSwtichingName(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight,
            ActiveProduct apLeft, int programIndex, bool needToTurnE2EOff)
        {
            Fuse2.Domain.Program programRight = apRight.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Fuse2.Domain.Program;
            Fuse2.Domain.Program programLeft = apLeft.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Fuse2.Domain.Program;

            if (programLeft != null && programRight != null)
            {
                earToEarHandler.SetSyncSoftswitchingNameOnPrograms(programRight, programLeft, !needToTurnE2EOff);
            }
        }

        /// <summary>
        /// Judges E2E availability only by the product-level OS.WirelessProgramSync feature; a null
        /// product gives false.
        /// </summary>
        internal static bool IsE2EAvailableInTempProduct(ActiveProduct ap)
        {
            if (ap == null)
            {
                return false;
            }

            return ap.HasFeature("OS.WirelessProgramSync");
        }

        /// <summary>
        /// Only turns hidden values visible and never hides one.
        /// </summary>
        internal static void SetDirectionalityValueVisibleOnTemp(FeatureValue featureValue)
        {
            if (featureValue != null && !featureValue.IsVisible)
            {
                featureValue.IsVisible = true;
            }
        }

        /// <summary>
        /// Decides by the RatatoskID of the directionality value. Focus ids return true unless
        /// isBandsplitfeature is set. Monitor ids, except Bass2Monitor, return false only for a
        /// bandsplit feature on a program whose E2E.SynchronizedAutosteering is true. For example,
        /// "Bass4Monitor" with isBandsplitfeature true and sync false returns true. Null inputs and
        /// unlisted ids return false.
        /// </summary>
        internal static bool HideBandsplitBeamWidthOnTemp(IProgram program, FeatureValue directionalityValue, bool isBandsplitfeature = false)
        {
            if (program != null && directionalityValue != null)
            {
                switch (directionalityValue.RatatoskID)
                {
                    case "Bass3Focus":
                    case "Bass4Focus":
                    case "Bass5Focus":
                    case "Bass45Focus":
                    case "Bass5MieFocus":
                    case "Bass2FocusHyperCardioid":
                        if (isBandsplitfeature)
                        {
                            return false;
                        }
                        return true;
                    case "Bass45Monitor":
                    case "Bass3Monitor":
                    case "Bass4Monitor":
                    case "Bass5Monitor":
                    case "Bass5MieMonitor":
                        if (isBandsplitfeature && IsBooleanFeatureTrue(program, "E2E.SynchronizedAutosteering"))
                        {
                            return false;
                        }
                        return true;
                    case "Bass2Monitor":
                    case "SpatialHearingLite":
                    case "Omni":
                    case "PinnaRestoration":
                    case "MiePinnaRestoration":
                        return true;
                    case "AdaptiveDirectionalitySoftSwitching":
                    case "AdaptiveDirectionality":
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the program feature whose id is the given string and returns true only when its
        /// value is a boxed bool true. A missing feature, a null value or a non-bool value gives
        /// false.
        /// </summary>
        private static bool IsBooleanFeatureTrue(IProgram program, string bassSync)
        {
            Fuse3.DomainSupport.Feature syncFeature = program.Features.FirstOrDefault(f => f.FeatureID == bassSync);

            if (syncFeature == null || syncFeature.FeatureValue == null)
            {
                return false;
            }

            return syncFeature.FeatureValue is bool isSyncOn && isSyncOn;
        }

        /// <summary>
        /// Null gives false; otherwise it mirrors NeedsBinaural.
        /// </summary>
        internal static bool IsBassValue(FeatureValue featureValue)
        {
            if (featureValue == null)
            {
                return false;
            }

            return featureValue.NeedsBinaural;
        }

        /// <summary>
        /// Pairs programs by index 1 through 8 and works only on pairs where both sides exist.
        /// </summary>
        private static void SetTempTSGSync(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight, ActiveProduct apLeft, bool notForcingE2EOff)
        {
            if (apRight == null || apLeft == null)
            {
                return;
            }

            for (int i = 1; i <= 8; i++)
            {
                Fuse2.Domain.Program programRight = apRight.AllPrograms.FirstOrDefault(p => p.ProgramIndex == i) as Fuse2.Domain.Program;
                Fuse2.Domain.Program programLeft = apLeft.AllPrograms.FirstOrDefault(p => p.ProgramIndex == i) as Fuse2.Domain.Program;

                if (programRight != null && programLeft != null)
                {
                    // When notForcingE2EOff is false, the short-circuit skips AreTSGValuesInSync
                    // and both E2E.TSG.EnvironmentalSynchronized features are set false. When it
                    // is true, they are cleared only if the handler reports the pair out of sync;
                    // otherwise they are left unchanged.
                    bool TSGSyncValuesAreEqual = notForcingE2EOff && earToEarHandler.AreTSGValuesInSync(programRight, programLeft);
                    Fuse3.DomainSupport.Feature featurRight = programRight.Features.FirstOrDefault(f => f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
                    Fuse3.DomainSupport.Feature featureLeft = programLeft.Features.FirstOrDefault(f => f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");

                    if (featurRight != null && featureLeft != null && !TSGSyncValuesAreEqual)
                    {
                        featurRight.FeatureValue = false;
                        featureLeft.FeatureValue = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets product-level program sync first, then per-program TSG sync; both read
        /// notForcingE2EOff the same way.
        /// </summary>
        internal static void SetTempSyncForLegacyTransfer(FittingAPIEarToEarHandler earToEarHandler, ActiveProduct apRight, ActiveProduct apLeft, bool notForcingE2EOff)
        {
            SetTempProgramSync(apRight, apLeft, notForcingE2EOff);
            SetTempTSGSync(earToEarHandler, apRight, apLeft, notForcingE2EOff);
        }

        internal static void SetTempProgramSync(ActiveProduct apRight, ActiveProduct apLeft, bool notForcingE2EOff)
        {
            if (apRight == null || apLeft == null)
            {
                return;
            }

            // Both products must have OS.WirelessProgramSync, or neither one is changed, so this
            // method never sets just one side.
            if (apRight.HasFeature("OS.WirelessProgramSync") &&
                apLeft.HasFeature("OS.WirelessProgramSync"))
            {
                Fuse3.DomainSupport.Feature featureRight = apRight.Features.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");
                Fuse3.DomainSupport.Feature featureLeft = apLeft.Features.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");

                if (featureRight != null && featureLeft != null)
                {
                    // Forcing E2E off (notForcingE2EOff false) turns wireless program sync off on
                    // both sides at once.
                    featureRight.FeatureValue = notForcingE2EOff;
                    featureLeft.FeatureValue = notForcingE2EOff;
                }
            }
        }
    }
}
