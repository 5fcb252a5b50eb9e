/*
 * Keeps the right and left instruments of a binaural session in step. When an instrument is added,
 * UpdateBinauralFeatures(EarSide) picks which product is already in the session and which is new.
 * It then walks the session product's program slots that are active or hold a program, and matches
 * each program on the other side by ProgramIndex. In both matched environments it aligns the
 * features marked NeedsBinaural. The work then moves on to volume-sync, TSG and
 * NaturalDirectionality propagation. For NaturalDirectionality, ProcessBassRecommendedValue picks
 * a recommended value id from ordered candidate lists that depend on BassController's monitor and
 * focused ear, and pediatric age-group defaults take precedence where they exist. The file also
 * tears down active and temporary products, sets single-push-button value visibility from E2E and
 * streaming state, maps a Noah coupler string onto the CouplerType preference, and raises events
 * on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;

namespace CyveZo.Fuse.Domain
{
    public sealed partial class Session : DomainBase, ISession
    {
        public void ClearActiveProducts()
        {
            // The per-side teardown goes through the EarSide overload first. Each ear's fitting
            // rule is then cleared separately, right before left. That step is skipped when no
            // FittingRuleManager exists.
            ClearActiveProducts(EarSide.BOTH_EARS);

            if (FittingRuleManager != null)
            {
                FittingRuleManager.ClearFittingRule(EarSide.RIGHT_EAR);
                FittingRuleManager.ClearFittingRule(EarSide.LEFT_EAR);
            }
        }

        /// <summary>
        /// Disposes the product mapped to the side when it is non-null, drops the map entry, and
        /// clears that side's HI-data timestamp. The timestamp checks use plain equality, so a
        /// BOTH_EARS argument clears neither timestamp.
        /// </summary>
        private void ClearActiveProduct(EarSide side)
        {
            if (ActiveProductsMap[side] != null)
            {
                ActiveProductsMap[side].Dispose();
            }

            // The key is removed even when its value was null, so the later count sees only the
            // products still mapped.
            ActiveProductsMap.Remove(side);

            if (side == EarSide.LEFT_EAR)
            {
                TimestampHIDataLeft = null;
            }

            if (side == EarSide.RIGHT_EAR)
            {
                TimestampHIDataRight = null;
            }

            // The mode falls back to Monaural only when no remaining entry is non-null and in the
            // Active state. Example: clearing the left ear while the right product is Streaming
            // still switches a Binaural session to Monaural.
            if (ActiveProductsMap.Count(ap => ap.Value != null && ap.Value.State == ActiveProductState.Active) == 0 && Mode == FittingMode.Binaural)
            {
                Mode = FittingMode.Monaural;
            }

            // Undo/redo history is reset after every single-side removal, whichever side it was.
            UndoRedo.Instance.Reset();
        }

        /// <summary>
        /// Side defaults to BOTH_EARS, and ContainsSide decides which of the two temporary slots
        /// are handled.
        /// </summary>
        public void ClearTempProducts(EarSide side = EarSide.BOTH_EARS)
        {
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                // A temporary product that is the same instance as the current active product is
                // not disposed, because the active reference still uses it. The temporary
                // reference is cleared either way.
                if (TempActiveProductRight != null && TempActiveProductRight != ActiveProductRight)
                {
                    TempActiveProductRight.Dispose();
                }

                TempActiveProductRight = null;
            }

            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                if (TempActiveProductLeft != null && TempActiveProductLeft != ActiveProductLeft)
                {
                    TempActiveProductLeft.Dispose();
                }

                TempActiveProductLeft = null;
            }
        }
        #region Level Update

        /// <summary>
        /// Copies the current value of every id in _LinkableInstrumentFeatures from the session
        /// product to the newly added one. This runs only when both ProductStores report IsWireless
        /// and both products have the feature. The session product is always the source.
        /// </summary>
        private void UpdateVolumeSyncFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            if (productInSession.ProductStore.IsWireless && productAddedNew.ProductStore.IsWireless)
            {
                foreach (var featureId in _LinkableInstrumentFeatures)
                {
                    if (productInSession.HasFeature(featureId) && productAddedNew.HasFeature(featureId))
                    {
                        productAddedNew.HIFeatures[featureId].Value = productInSession.HIFeatures[featureId].Value;
                    }
                }
            }
        }

        /// <summary>
        /// Sets NaturalDirectionality to its recommended value on both sides, program by program,
        /// while the session is binaural. Programs are paired by ProgramIndex, the same way
        /// UpdateBinauralFeatures pairs them.
        /// </summary>
        private void UpdateBinauralBassFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            if (IsBinaural)
            {
                // Any exception stops the walk over the remaining slots. It is passed to
                // ExceptionHandler and not rethrown to the caller.
                try
                {
                    foreach (ProgramSlot slotInSession in productInSession.AllSlots)
                    {
                        if (slotInSession.IsActive || slotInSession.Program != null)
                        {
                            var currentSideProgram = slotInSession.Program;
                            // Find returns the first program on the new product with the same
                            // ProgramIndex, or null when that side has no such program. The slot
                            // is then skipped.
                            var destinationProgram = productAddedNew.AllPrograms.Find(psDest => psDest.ProgramIndex == currentSideProgram.ProgramIndex);

                            if (destinationProgram != null)
                            {
                                var environmentSource = currentSideProgram.Environment;
                                var environmentDest = destinationProgram.Environment;
                                if (environmentSource != null && environmentDest != null)
                                {
                                    if (environmentSource.Features.ContainsKey("NaturalDirectionality") &&
                                        environmentDest.Features.ContainsKey("NaturalDirectionality"))
                                    {
                                        var currentSideNaturalFeature = environmentDest.Features["NaturalDirectionality"];
                                        var oldSideNaturalFeature = environmentSource.Features["NaturalDirectionality"];
                                        // Both sides need a non-null feature and a non-null
                                        // recommended value. Otherwise neither side changes, so
                                        // the pair is never left half-updated.
                                        if (currentSideNaturalFeature != null && currentSideNaturalFeature.RecommendedFeatureValue != null
                                            && oldSideNaturalFeature != null && oldSideNaturalFeature.RecommendedFeatureValue != null)
                                        {
                                            currentSideNaturalFeature.Value = currentSideNaturalFeature.RecommendedFeatureValue;
                                            oldSideNaturalFeature.Value = oldSideNaturalFeature.RecommendedFeatureValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    ExceptionHandler.HandleException(x);
                }
            }
        }

        /// <summary>
        /// Copies the linkable TSG feature values from each session program to its
        /// ProgramIndex-matched program on the new product. Both ProductStores must be wireless and
        /// support E2E, and both products must report HasTsg as true.
        /// </summary>
        public void UpdateBinauralTSGFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            if (productInSession.ProductStore.IsWireless && productAddedNew.ProductStore.IsWireless
                && productInSession.ProductStore.E2ESupported && productAddedNew.ProductStore.E2ESupported)
            {
                try
                {
                    // Comparing with true means any other HasTsg result leaves the TSG settings of
                    // both products untouched.
                    if (productInSession.HasTsg == true && productAddedNew.HasTsg == true)
                    {
                        foreach (ProgramSlot slotInSession in productInSession.AllSlots)
                        {
                            if (slotInSession.IsActive || slotInSession.Program != null)
                            {
                                var currentSideProgram = slotInSession.Program;
                                var destinationProgram = productAddedNew.AllPrograms.Find(psDest => psDest.ProgramIndex == currentSideProgram.ProgramIndex);
                                if (destinationProgram != null)
                                {
                                    var environmentSource = currentSideProgram.Environment;
                                    var environmentDest = destinationProgram.Environment;
                                    if (environmentSource != null && environmentDest != null
                                        && environmentSource.Features.ContainsKey("TSG.Enabled"))
                                    {
                                        var tsgEnableFeature = environmentSource.Features["TSG.Enabled"];
                                        // Convert.ToBoolean turns a null value into false, so
                                        // copying happens only when TSG.Enabled is true on both
                                        // the source and the destination environment.
                                        if (Convert.ToBoolean(tsgEnableFeature.Value) && Convert.ToBoolean(environmentDest.Features["TSG.Enabled"].Value))
                                        {
                                            foreach (Feature featureNew in environmentSource.Features.Values)
                                            {
                                                // Only ids listed in _LinkableTSGFeatures that also
                                                // exist in the destination are copied. Other TSG
                                                // features keep their own per-side values.
                                                if (_LinkableTSGFeatures.Contains(featureNew.ID)
                                                    && environmentDest.ContainsFeatureWithId(featureNew.ID))
                                                {
                                                    // The destination takes the source's Value object
                                                    // directly; the destination's own values are not
                                                    // looked up.
                                                    environmentDest.Features[featureNew.ID].Value = featureNew.Value;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    ExceptionHandler.HandleException(x);
                }
            }
        }

        /// <summary>
        /// Aligns the NeedsBinaural Boolean features of two given environments, usually the current
        /// ones. It does nothing unless the session is binaural and both products and both
        /// environments are present.
        /// </summary>
        public void UpdateCurrentEnvironmentBinauralFeatures(Environment rightEnvironment, Environment leftEnvironment, bool preserveE2EState = false)
        {
            if (!IsBinaural || ActiveProductRight == null || ActiveProductLeft == null || rightEnvironment == null || leftEnvironment == null)
            {
                return;
            }

            // With preserveE2EState false, modified stays false and each side takes its global
            // program value. With true, it turns on only when no E2E-enabled fitting is in
            // progress, and that forces both sides off.
            bool modified = false;

            if (preserveE2EState)
            {
                modified = !IsE2EEnabledFittingInProgress();
            }

            // DataType is compared against the string "Boolean" (typeof(Boolean).Name), so only
            // features declared as Boolean are handled here.
            foreach (Feature rightFeature in rightEnvironment.Features.Values.Where(f => f.NeedsBinaural && f.DataType == typeof(Boolean).Name))
            {
                if (leftEnvironment.ContainsFeatureWithId(rightFeature.ID))
                {
                    if (modified)
                    {
                        rightEnvironment.SetFeatureValue(rightFeature.ID, false);
                        leftEnvironment.SetFeatureValue(rightFeature.ID, false);
                    }
                    else
                    {
                        // Each side reads its own product's global program feature. The two ears
                        // can therefore end up with different values even though the feature is
                        // linked.
                        var rightFeatureGlobal = ActiveProductRight.GetExistingGlobalProgramFeature(rightFeature.ID);
                        var leftFeatureGlobal = ActiveProductLeft.GetExistingGlobalProgramFeature(rightFeature.ID);

                        // A missing global feature, or one whose value is not a bool, leaves the
                        // environment's current value unchanged.
                        if (rightFeatureGlobal != null && rightFeatureGlobal.Value is bool)
                        {
                            rightEnvironment.SetFeatureValue(rightFeature.ID, rightFeatureGlobal.Value);
                        }

                        if (leftFeatureGlobal != null && leftFeatureGlobal.Value is bool)
                        {
                            leftEnvironment.SetFeatureValue(rightFeature.ID, leftFeatureGlobal.Value);
                        }
                    }
                }
                else
                {
                    // A binaural feature the left environment lacks cannot be linked, so only the
                    // right side is turned off.
                    rightEnvironment.SetFeatureValue(rightFeature.ID, false);
                }
            }

            // Passing true recomputes the recommended NaturalDirectionality values before they are
            // applied.
            SetBassRecommendedValue(rightEnvironment, leftEnvironment, true);
        }

        /// <summary>
        /// Applies a NaturalDirectionality value to both environments, one side at a time. A
        /// pediatric age-group default wins when one resolves to a value id present in that
        /// feature's Values; otherwise the recommended value is used, recomputed first when
        /// resetRecommended is true.
        /// </summary>
        public void SetBassRecommendedValue(Environment environmentRight, Environment environmentLeft, bool resetRecommended = false)
        {
            if (environmentRight == null || environmentLeft == null)
            {
                return;
            }

            // Pediatric handling here requires ClientFittingMode to equal Pediatric exactly.
            // GetDefaultFeatureValueForPediatric adds its own IsInPediatricFittingMode check.
            bool inPediatricMode = ClientFittingMode == ClientFittingMode.Pediatric;
            if (environmentRight.ContainsFeatureWithId("NaturalDirectionality")
                && environmentLeft.ContainsFeatureWithId("NaturalDirectionality"))
            {
                var naturalRight = environmentRight.Features["NaturalDirectionality"];
                var naturalLeft = environmentLeft.Features["NaturalDirectionality"];

                // The method returns before writing anything, so a side whose Values are null
                // blocks both sides.
                if (naturalRight.Values == null || naturalLeft.Values == null)
                {
                    return;
                }

                FeatureValue defaultFeatureValueRight = null;
                if (inPediatricMode)
                {
                    defaultFeatureValueRight = GetDefaultFeatureValueForPediatric(environmentRight.ID, naturalRight.ID);
                }

                // Example: in Pediatric mode, if the age-group default id is not among
                // naturalRight.Values, the right side falls through to the recommended-value path.
                if (defaultFeatureValueRight != null && naturalRight.Values.ContainsKey(defaultFeatureValueRight.FeatureValueId))
                {
                    naturalRight.Value = naturalRight.Values[defaultFeatureValueRight.FeatureValueId];
                }
                else
                {
                    if (resetRecommended)
                    {
                        ProcessBassRecommendedValue(naturalRight);
                    }

                    // With no pediatric default and no recommended value, the feature keeps
                    // whatever value it already had.
                    if (naturalRight.RecommendedFeatureValue != null)
                    {
                        naturalRight.Value = naturalRight.RecommendedFeatureValue;
                    }
                }

                FeatureValue defaultFeatureValueLeft = null;
                if (inPediatricMode)
                {
                    defaultFeatureValueLeft = GetDefaultFeatureValueForPediatric(environmentLeft.ID, naturalLeft.ID);
                }

                if (defaultFeatureValueLeft != null && naturalLeft.Values.ContainsKey(defaultFeatureValueLeft.FeatureValueId))
                {
                    naturalLeft.Value = naturalLeft.Values[defaultFeatureValueLeft.FeatureValueId];
                }
                else
                {
                    if (resetRecommended)
                    {
                        ProcessBassRecommendedValue(naturalLeft);
                    }

                    if (naturalLeft.RecommendedFeatureValue != null)
                    {
                        naturalLeft.Value = naturalLeft.RecommendedFeatureValue;
                    }
                }
            }
        }

        /// <summary>
        /// Sets feature.RecommendedFeatureValue from a value id. The bass candidate search is used
        /// while the session is binaural and the SoftSwitching/Omni search otherwise. An empty id,
        /// or one that is not a key of Values, clears the recommendation to null.
        /// </summary>
        public void ProcessBassRecommendedValue(IFeature feature, bool checkVisibility = false)
        {
            string bassRecommendedValueId = string.Empty;

            if (IsBinaural)
            {
                bassRecommendedValueId = GetBassRecommendedId(feature, checkVisibility);
            }
            else
            {
                bassRecommendedValueId = GetNonBassRecommendedId(feature, checkVisibility);
            }

            // The id is looked up as a dictionary key here, while HasValue matched it against
            // FeatureValueId. A value found there but keyed differently is therefore not used.
            if (!string.IsNullOrEmpty(bassRecommendedValueId) && feature.Values.ContainsKey(bassRecommendedValueId))
            {
                feature.RecommendedFeatureValue = feature.Values[bassRecommendedValueId];
            }
            else
            {
                feature.RecommendedFeatureValue = null;
            }
        }

        /// <summary>
        /// Returns the first candidate id the feature offers, searched in priority order. Example:
        /// a focused-ear feature offering FocusEar3 and FocusEar but not FocusEar4 yields
        /// FocusEar3.
        /// </summary>
        private string GetBassRecommendedId(IFeature feature, bool checkVisibility)
        {
            string bassRecommendedValueId = string.Empty;

            if (BassController == null || feature == null || feature.Values == null)
            {
                return bassRecommendedValueId;
            }

            string[] target = null;

            // The monitor-ear test comes first, so when MonitorEar and FocusedEar both equal the
            // feature's side, the monitor list is used.
            if (feature.Side == BassController.MonitorEar)
            {
                target = new string[] {
                    "MonitorEar4",
                    "MonitorEar3",
                    "MonitorEar",
                    "SpatialHearingLite"
                };
            }
            else if (feature.Side == BassController.FocusedEar)
            {
                target = new string[] {
                    "FocusEar4",
                    "FocusEar3",
                    "FocusEar",
                    "SpatialHearingLite"
                };
            }

            // A feature on neither ear returns empty here without the SoftSwitching/Omni fallback,
            // so ProcessBassRecommendedValue sets its recommendation to null.
            if (target == null)
            {
                return bassRecommendedValueId;
            }

            foreach (var eachTarget in target)
            {
                if (HasValue(feature, eachTarget, checkVisibility))
                {
                    bassRecommendedValueId = eachTarget;
                    break;
                }
            }

            // When none of the side's candidates is offered, the monaural preference order is used
            // instead.
            if (bassRecommendedValueId == string.Empty)
            {
                bassRecommendedValueId = GetNonBassRecommendedId(feature, checkVisibility);
            }

            return bassRecommendedValueId;
        }

        /// <summary>
        /// SoftSwitching is preferred over Omni. When neither is offered the result is empty, and
        /// the caller then clears the recommendation.
        /// </summary>
        private string GetNonBassRecommendedId(IFeature feature, bool checkVisibility = false)
        {
            string bassRecommendedValueId = string.Empty;

            if (feature == null || feature.Values == null)
            {
                return bassRecommendedValueId;
            }

            if (HasValue(feature, "SoftSwitching", checkVisibility))
            {
                bassRecommendedValueId = "SoftSwitching";
            }
            else if (HasValue(feature, "Omni", checkVisibility))
            {
                bassRecommendedValueId = "Omni";
            }

            return bassRecommendedValueId;
        }

        /// <summary>
        /// Searches the feature's values by their FeatureValueId rather than by dictionary key.
        /// With checkVisibility set, values that are not visible do not count.
        /// </summary>
        private bool HasValue(IFeature feature, string valueId, bool checkVisibility)
        {
            if (feature == null || feature.Values == null)
            {
                return false;
            }

            if (checkVisibility)
            {
                return feature.Values.Values.FirstOrDefault(fv => fv.IsVisible && fv.FeatureValueId == valueId) != null;
            }
            else
            {
                return feature.Values.Values.FirstOrDefault(fv => fv.FeatureValueId == valueId) != null;
            }
        }

        /// <summary>
        /// Resolves which ear is already in the session and which was newly added, then runs the
        /// product-level overload.
        /// </summary>
        public void UpdateBinauralFeatures(EarSide newlyAddedSide, bool preserveE2EState = false)
        {
            if (newlyAddedSide == EarSide.NO_EARS || !IsBinaural)
            {
                return;
            }

            ActiveProduct productInSession;
            ActiveProduct productAddedNew;

            // BOTH_EARS is handled like RIGHT_EAR: left is the source and right the destination.
            // Only a LEFT_EAR argument reverses the direction.
            if (newlyAddedSide == EarSide.BOTH_EARS)
            {
                productInSession = GetActiveProduct(EarSide.LEFT_EAR);
                productAddedNew = GetActiveProduct(EarSide.RIGHT_EAR);
            }
            else if (newlyAddedSide == EarSide.RIGHT_EAR)
            {
                productInSession = GetActiveProduct(EarSide.LEFT_EAR);
                productAddedNew = GetActiveProduct(EarSide.RIGHT_EAR);
            }
            else
            {
                productInSession = GetActiveProduct(EarSide.RIGHT_EAR);
                productAddedNew = GetActiveProduct(EarSide.LEFT_EAR);
            }

            UpdateBinauralFeatures(productInSession, productAddedNew, preserveE2EState);
        }

        /// <summary>
        /// Chooses, per ear, whether single-push-button values are shown with binaural volume sync.
        /// This depends on which products support single push button with multi-button, on E2E
        /// state, on streaming state and on the configured button actions.
        /// </summary>
        public void ShowSinglePushButtonFeatureValuesBasedOnInstruments()
        {
            var isSPBInstrumentRight = ActiveProductRight != null ? ActiveProductRight.HasSinglePushButtonWithMultiButtonSupport() : false;
            var isSPBInstrumentLeft = ActiveProductLeft != null ? ActiveProductLeft.HasSinglePushButtonWithMultiButtonSupport() : false;

            if (isSPBInstrumentRight && isSPBInstrumentLeft)
            {
                // Streaming on either ear counts as streaming for both sides.
                var isStreaming = ActiveProductRight.State == ActiveProductState.Streaming || ActiveProductLeft.State == ActiveProductState.Streaming;
                // A side counts as volume-synced when its short-press or long-press button event
                // is set to VolumeUp, VolumeDown or VolumeChange.
                var isVolumeSyncForRight = IsFeatureValueSelected(ActiveProductRight, "Os.ButtonShortEvent", new string[] { "VolumeUp", "VolumeDown", "VolumeChange" })
                                           || IsFeatureValueSelected(ActiveProductRight, "Os.ButtonLongEvent", new string[] { "VolumeUp", "VolumeDown", "VolumeChange" });
                var isVolumeSyncForLeft = IsFeatureValueSelected(ActiveProductLeft, "Os.ButtonShortEvent", new string[] { "VolumeUp", "VolumeDown", "VolumeChange" })
                                          || IsFeatureValueSelected(ActiveProductLeft, "Os.ButtonLongEvent", new string[] { "VolumeUp", "VolumeDown", "VolumeChange" });
                var bothSPBInstrumentsHaveE2EEnabled =
                    ActiveProductRight.IsE2EAvailable() && ActiveProductRight.IsE2EEnabled() && ActiveProductLeft.IsE2EAvailable() && ActiveProductLeft.IsE2EEnabled();
                // A side gets binaural volume sync when both products have E2E available and
                // enabled, and either nothing is streaming or that side's own button is set to a
                // volume action. Example: both E2E, streaming, right button VolumeUp, left button
                // with no volume action: right is true, left is false.
                var isBinauralVolumeSync = ((bothSPBInstrumentsHaveE2EEnabled && isStreaming == false)
                                            || (bothSPBInstrumentsHaveE2EEnabled && isStreaming && isVolumeSyncForRight));

                ShowSinglePushButtonFeatureValues(ActiveProductRight, isBinauralVolumeSync);
                // The short and long button features are passed to
                // UpdateFeatureSelectionIfValueIsHidden only when sync is off for that side. The
                // visibility change is applied first so that call sees the new state.
                if (isBinauralVolumeSync == false)
                {
                    UpdateFeatureSelectionIfValueIsHidden(ActiveProductRight.HIFeatures["Os.ButtonShortEvent"]);
                    UpdateFeatureSelectionIfValueIsHidden(ActiveProductRight.HIFeatures["Os.ButtonLongEvent"]);
                }

                // The value is recomputed for the left ear with the left side's button actions.
                // Streaming and E2E state stay shared.
                isBinauralVolumeSync = ((bothSPBInstrumentsHaveE2EEnabled && isStreaming == false)
                                        || (bothSPBInstrumentsHaveE2EEnabled && isStreaming && isVolumeSyncForLeft));

                ShowSinglePushButtonFeatureValues(ActiveProductLeft, isBinauralVolumeSync);
                if (isBinauralVolumeSync == false)
                {
                    UpdateFeatureSelectionIfValueIsHidden(ActiveProductLeft.HIFeatures["Os.ButtonShortEvent"]);
                    UpdateFeatureSelectionIfValueIsHidden(ActiveProductLeft.HIFeatures["Os.ButtonLongEvent"]);
                }
            }
            else if (isSPBInstrumentRight || isSPBInstrumentLeft)
            {
                // With only one capable instrument, sync is always off for it. The right ear is
                // checked first, and the if/else guarantees a product is chosen.
                ActiveProduct productToApply = null;
                if (isSPBInstrumentRight)
                {
                    productToApply = ActiveProductRight;
                }
                else if (isSPBInstrumentLeft)
                {
                    productToApply = ActiveProductLeft;
                }
                if (productToApply != null)
                {
                    ShowSinglePushButtonFeatureValues(productToApply, false);
                    UpdateFeatureSelectionIfValueIsHidden(productToApply.HIFeatures["Os.ButtonShortEvent"]);
                    UpdateFeatureSelectionIfValueIsHidden(productToApply.HIFeatures["Os.ButtonLongEvent"]);
                }
            }
        }

        /// <summary>
        /// A variant driven only by E2E state. Both products must exist, have E2E available and
        /// support single push button with multi-button. Sync is shown on both when volumeSync is
        /// true and both have E2E enabled. Streaming is not considered, and all four button
        /// features are always passed on afterwards.
        /// </summary>
        public void ShowSinglePushButtonFeatureValuesBasedOnE2E(bool volumeSync = true)
        {
            if (ActiveProductRight != null && ActiveProductLeft != null
                && ActiveProductRight.IsE2EAvailable() && ActiveProductLeft.IsE2EAvailable()
                && ActiveProductRight.HasSinglePushButtonWithMultiButtonSupport() && ActiveProductLeft.HasSinglePushButtonWithMultiButtonSupport())
            {
                bool bothProductsE2EAvailableAndEnabled = (volumeSync == true && ActiveProductRight.IsE2EEnabled() == true && ActiveProductLeft.IsE2EEnabled() == true);
                ShowSinglePushButtonFeatureValues(ActiveProductRight, bothProductsE2EAvailableAndEnabled);
                ShowSinglePushButtonFeatureValues(ActiveProductLeft, bothProductsE2EAvailableAndEnabled);

                UpdateFeatureSelectionIfValueIsHidden(ActiveProductRight.HIFeatures["Os.ButtonShortEvent"]);
                UpdateFeatureSelectionIfValueIsHidden(ActiveProductRight.HIFeatures["Os.ButtonLongEvent"]);
                UpdateFeatureSelectionIfValueIsHidden(ActiveProductLeft.HIFeatures["Os.ButtonShortEvent"]);
                UpdateFeatureSelectionIfValueIsHidden(ActiveProductLeft.HIFeatures["Os.ButtonLongEvent"]);
            }
        }

        /// <summary>
        /// Links one product's binaural features to the other across ProgramIndex-matched programs.
        /// For linked Boolean features it sets both sides, in the environment and in the global
        /// program values. Non-Boolean features are reset to pediatric or plain defaults. Follow-up
        /// propagation then runs even when a product is null.
        /// </summary>
        public void UpdateBinauralFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew, bool preserveE2EState = false)
        {
            if (productInSession != null && productAddedNew != null)
            {
                bool modified = false;

                if (preserveE2EState)
                {
                    // With preserveE2EState, modified is true when the session product lacks E2E
                    // availability or has E2E disabled. That turns the linked Boolean features off
                    // instead of on.
                    modified = !productInSession.IsE2EAvailable() || !productInSession.IsE2EEnabled();
                }

                foreach (ProgramSlot slotInSession in productInSession.AllSlots)
                {
                    if (slotInSession.IsActive || slotInSession.Program != null)
                    {
                        var currentSideProgram = slotInSession.Program;
                        var destinationProgram = productAddedNew.AllPrograms.Find(psDest => psDest.ProgramIndex == currentSideProgram.ProgramIndex);

                        if (destinationProgram != null)
                        {
                            var environmentSource = currentSideProgram.Environment;
                            var environmentDest = destinationProgram.Environment;
                            if (environmentSource != null && environmentDest != null)
                            {
                                foreach (Feature featureSource in environmentSource.Features.Values.Where(f => f.NeedsBinaural && f.DataType == typeof(Boolean).Name))
                                {
                                    if (environmentDest.ContainsFeatureWithId(featureSource.ID))
                                    {
                                        var featureDest = environmentDest.Features[featureSource.ID];

                                        // Example: preserveE2EState false gives modified false, so
                                        // every linked Boolean feature is switched on for both
                                        // ears and both global program values are set to true.
                                        featureSource.Value = !modified;
                                        featureDest.Value = !modified;

                                        productInSession.SetGlobalProgramFeatureValue<object>(featureSource.ID, featureSource.Value);
                                        productAddedNew.SetGlobalProgramFeatureValue<object>(featureDest.ID, featureDest.Value);
                                    }
                                    else
                                    {
                                        // A binaural Boolean feature with no counterpart on the
                                        // new product cannot work, so the source side is switched
                                        // off.
                                        featureSource.Value = (false);
                                    }
                                }

                                foreach (Feature featureSource in environmentSource.Features.Values.Where(f => f.NeedsBinaural && f.DataType != typeof(Boolean).Name))
                                {
                                    if (environmentDest.ContainsFeatureWithId(featureSource.ID))
                                    {
                                        // The Left variable belongs to the source environment and
                                        // the Right variable to the destination, whichever ears
                                        // they are. Each is looked up with that environment's own
                                        // ID.
                                        FeatureValue defaultFeatureValueLeft = GetDefaultFeatureValueForPediatric(environmentSource.ID, featureSource.ID);
                                        FeatureValue defaultFeatureValueRight = GetDefaultFeatureValueForPediatric(environmentDest.ID, featureSource.ID);

                                        if (defaultFeatureValueLeft != null &&
                                            featureSource.Values.ContainsKey(defaultFeatureValueLeft.FeatureValueId))
                                        {
                                            featureSource.Value = featureSource.Values[defaultFeatureValueLeft.FeatureValueId];
                                        }
                                        else
                                        {
                                            // Without a usable pediatric default, the feature
                                            // returns to its DefaultFeatureValue, so existing
                                            // non-Boolean binaural settings are discarded when
                                            // linking.
                                            featureSource.Value = featureSource.DefaultFeatureValue;
                                        }

                                        productInSession.SetGlobalProgramFeatureValue<object>(featureSource.ID, featureSource.Value);

                                        var featureDest = environmentDest.Features[featureSource.ID];
                                        // The destination's pediatric default is checked against
                                        // and taken from featureSource.Values, so featureDest is
                                        // given the FeatureValue object held by the source
                                        // feature.
                                        if (defaultFeatureValueRight != null &&
                                            featureSource.Values.ContainsKey(defaultFeatureValueRight.FeatureValueId))
                                        {
                                            featureDest.Value = featureSource.Values[defaultFeatureValueRight.FeatureValueId];
                                        }
                                        else
                                        {
                                            featureDest.Value = featureDest.DefaultFeatureValue;
                                        }

                                        productAddedNew.SetGlobalProgramFeatureValue<object>(featureDest.ID, featureDest.Value);
                                    }
                                    else if (featureSource.ID == "NaturalDirectionality" && environmentSource.ID != productInSession.AllAroundId)
                                    {
                                        slotInSession.SetFeatureValueToItsOffValue(featureSource);
                                    }
                                }

                                // Feature managers of both environments run once per program,
                                // after all its binaural features have changed.
                                environmentSource.Features.ProcessFeatureManagers();
                                environmentDest.Features.ProcessFeatureManagers();
                            }
                        }
                    }
                }
            }

            // These follow-ups sit outside the null check. The update helpers return early on a
            // null product, while BassController.Initialize is called regardless.
            ValidateAutoPhoneEnvironment();
            UpdateVolumeSyncFeatures(productInSession, productAddedNew);
            UpdateBinauralTSGFeatures(productInSession, productAddedNew);

            // BassController is reinitialized for both ears before the bass values are touched.
            // Bass propagation then runs only in None or Classic client fitting mode, so any other
            // mode keeps the defaults applied above.
            BassController.Initialize(EarSide.BOTH_EARS, true);
            if (ClientFittingMode == ClientFittingMode.None || ClientFittingMode == ClientFittingMode.Classic)
            {
                UpdateBinauralBassFeatures(productInSession, productAddedNew);
            }
        }

        /// <summary>
        /// Looks up an age-group default value for a feature in an environment. It returns null
        /// unless pediatric fitting is active and ClientFittingMode is not None, and also when no
        /// default resolves to a FeatureValue.
        /// </summary>
        public FeatureValue GetDefaultFeatureValueForPediatric(string envId, string featureId)
        {
            FeatureValue defaultFeatureValue = null;

            if (IsInPediatricFittingMode && ClientFittingMode != ClientFittingMode.None)
            {
                // The age-group defaults are chosen from Instance.ClientFittingMode, the mode on
                // Instance, rather than from this object's property.
                var agegroupdefault = PediatricsPreferences.GetAgeGroupDefaults(Instance.ClientFittingMode);
                Feature target = null;
                // An environment id of NaturalDirectionality is looked up under the Basic
                // environment.
                if (envId == "NaturalDirectionality")
                {
                    target = agegroupdefault.GetEnvironmentFeature("Basic", featureId);
                }
                else
                {
                    target = agegroupdefault.GetEnvironmentFeature(envId, featureId);
                    // In Basic, an AdaptiveDirectionality lookup that finds nothing falls back to
                    // the NaturalDirectionality default.
                    if (target == null
                        && featureId == "AdaptiveDirectionality" && envId == "Basic")
                    {
                        target = agegroupdefault.GetEnvironmentFeature(envId, "NaturalDirectionality");
                    }
                }

                if (target != null)
                {
                    // The as-cast yields null when the default is not a FeatureValue, and callers
                    // then use their non-pediatric path.
                    defaultFeatureValue = target.DefaultFeatureValue as FeatureValue;
                }
            }

            return defaultFeatureValue;
        }

        /// <summary>
        /// Resets every NeedsBinaural feature in the temporary product's matched programs to its
        /// DefaultFeatureValue. The session product's features and the global program values are
        /// left untouched, and there is no Boolean/non-Boolean split.
        /// </summary>
        public void UpdateBinauralFeaturesForTempProduct(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (IsBinaural && productInSession != null && productAddedNew != null)
            {
                foreach (ProgramSlot slotInSession in productInSession.AllSlots)
                {
                    if (slotInSession.IsActive || slotInSession.Program != null)
                    {
                        var currentSideProgram = slotInSession.Program;
                        var destinationProgram = productAddedNew.AllPrograms.Find(ps => ps.ProgramIndex == currentSideProgram.ProgramIndex);

                        if (destinationProgram != null)
                        {
                            var environmentSource = currentSideProgram.Environment;
                            var environmentDest = destinationProgram.Environment;
                            if (environmentSource != null && environmentDest != null)
                            {
                                foreach (Feature featureSource in environmentSource.Features.Values)
                                {
                                    if (featureSource.NeedsBinaural && environmentDest.ContainsFeatureWithId(featureSource.ID))
                                    {
                                        var featureDestination = environmentDest.Features[featureSource.ID];
                                        featureDestination.Value = featureDestination.DefaultFeatureValue;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps a coupler configuration string onto the CouplerType preference by substring:
        /// Unknown is checked before Clinical, and anything else becomes Standard. Example: a
        /// string containing both Unknown and Clinical selects Unknown. Nothing happens when the
        /// CouplerType preference is not found.
        /// </summary>
        public void UpdateCouplerConfigFromNoah(string corfigValue)
        {
            var couplerValue = CouplerType;
            var couplerPref = FindPreference("CouplerType") as PreferenceEnum;
            if (couplerPref != null)
            {
                if (corfigValue.Contains(CouplerTypes.Unknown.ToString()))
                {
                    couplerValue = couplerPref[CouplerTypes.Unknown.ToString()];
                }
                else if (corfigValue.Contains(CouplerTypes.Clinical.ToString()))
                {
                    couplerValue = couplerPref[CouplerTypes.Clinical.ToString()];
                }
                else
                {
                    couplerValue = couplerPref[CouplerTypes.Standard.ToString()];
                }

                // The fitting rules are updated only when the chosen entry's ID differs from the
                // current one, so repeating the same configuration causes no work.
                if (couplerValue != null && couplerValue.ID != CouplerType.ID)
                {
                    CouplerType = couplerValue;

                    // Enum.Parse accepts the ID's string form, whether it is a member name or a
                    // numeric value.
                    var couplertype = (CouplerTypes)Enum.Parse(typeof(CouplerTypes), CouplerType.ID.ToString());

                    // Only ears that currently have an active product get the new coupler type in
                    // their fitting rule.
                    if (ActiveProductLeft != null)
                    {
                        FittingRuleManager.SetCouplerType(EarSide.LEFT_EAR, couplertype, true);
                    }

                    if (ActiveProductRight != null)
                    {
                        FittingRuleManager.SetCouplerType(EarSide.RIGHT_EAR, couplertype, true);
                    }
                }
            }
        }

        /// <summary>
        /// True only when the current environment of program slot 0 on both ears contains
        /// NaturalDirectionality. A missing product on either ear gives false.
        /// </summary>
        public bool IsBassCurrentEnvironmentForP1()
        {
            return (IsBassEnvironment(EarSide.LEFT_EAR) && IsBassEnvironment(EarSide.RIGHT_EAR));
        }

        /// <summary>
        /// BOTH_EARS and NO_EARS always give false, since only a single ear's program can be
        /// inspected. The slot defaults to index 0.
        /// </summary>
        private bool IsBassEnvironment(EarSide side, int slotIndex = 0)
        {
            bool isBass = false;
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                Environment currentEnvironment = null;
                if (side == EarSide.LEFT_EAR && ActiveProductLeft != null && ActiveProductLeft.AvailablePrograms[slotIndex] != null)
                {
                    currentEnvironment = ActiveProductLeft.AvailablePrograms[slotIndex].CurrentEnvironment;
                }

                if (side == EarSide.RIGHT_EAR && ActiveProductRight != null && ActiveProductRight.AvailablePrograms[slotIndex] != null)
                {
                    currentEnvironment = ActiveProductRight.AvailablePrograms[slotIndex].CurrentEnvironment;
                }

                if (currentEnvironment != null && currentEnvironment.Features.ContainsKey("NaturalDirectionality"))
                {
                    isBass = true;
                }
            }

            return isBass;
        }

        /// <summary>
        /// Returns the cached physical-property feature with the given ID for one ear, or null when
        /// the ear, its list or the ID is not cached. SingleOrDefault throws
        /// InvalidOperationException if the list holds the ID more than once.
        /// </summary>
        public IFeature GetCachedPhysicalPropertyFeature(EarSide side, string featureID)
        {
            IFeature feature = null;
            List<IFeature> features = null;

            if (CachedPhysicalPropertiesFeatures.ContainsKey(side))
            {
                features = CachedPhysicalPropertiesFeatures[side];
                if (features != null)
                {
                    IFeature f = features.Where(x => x.ID == featureID).SingleOrDefault();
                    if (f != null)
                    {
                        feature = f;
                    }
                }
            }
            return feature;
        }
        #endregion Level Update

        #region Events
        /// <summary>
        /// Raises ZeroAGChanged with null event args, marshalling the call onto the main thread via
        /// Invoke when it comes from another thread.
        /// </summary>
        private void OnZeroAgChanged()
        {
            if (ZeroAGChanged != null)
            {
                if (!ThreadManager.MainThread.CheckAccess())
                {
                    ThreadManager.MainThread.Invoke((Delegate)ZeroAGChanged, new object[] { this, null });
                }
                else
                {
                    ZeroAGChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Same main-thread marshalling as OnZeroAgChanged, but for TelWirelessDisabled. This one
        /// is public so callers outside the class can trigger it.
        /// </summary>
        public void OnTelWirelessDisabled()
        {
            if (TelWirelessDisabled != null)
            {
                if (!ThreadManager.MainThread.CheckAccess())
                {
                    ThreadManager.MainThread.Invoke((Delegate)TelWirelessDisabled, new object[] { this, null });
                }
                else
                {
                    TelWirelessDisabled(this, null);
                }
            }
        }

        /// <summary>
        /// Wraps the argument in an EventArgs&lt;object&gt; and calls the handler on the main
        /// thread, invoking across threads when needed. A null handler is ignored.
        /// </summary>
        private void RaiseEvent(NotifyProcess handler, object argument)
        {
            if (handler == null)
            {
                return;
            }
            if (!ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(handler, new object[] { new CyveZo.Fuse.Common.EventArgs<object>(argument) });
            }
            else
            {
                handler(new CyveZo.Fuse.Common.EventArgs<object>(argument));
            }
        }
        #endregion Events
    }
}
