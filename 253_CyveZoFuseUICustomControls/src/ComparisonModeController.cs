/*
 * Runs a comparison session in which the selected coupler of the real controller is copied into
 * the virtual controller, edited there, and then either applied back or discarded.
 * EnterComparisonMode stores both controllers and copies the coupler. It then renames the
 * soft-switching value, hands the copy's slots to each ear's InitFreeManager, records the E2E
 * state and clears the copy's dirty flags. LeaveComparisonMode needs EnterComparisonMode first,
 * because it reads the controllers that call stores. It matches the active virtual coupler to a
 * real one by Order, applies or reverts it, and deletes the virtual one.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using static CyveZo.Fuse.Library.UndoRedo.UndoRedo;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Fuse.UI.CustomControls
{
    internal class ComparisonModeController
    {
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;


        /// <summary>
        /// Set by EnterComparisonMode and null until then; the leave path and most helpers read
        /// these two fields.
        /// </summary>
        private ProgramCouplerController _ControllerReal;
        private ProgramCouplerController _ControllerVirtual;
        private IE2EService _E2EService;
        /// <summary>
        /// Exactly this many attached environments marks the fitting as binaural in
        /// PrepareSoftSwitchingForVirtualMode.
        /// </summary>
        private const int BINAURAL_COUNT = 2;
        /// <summary>
        /// Captured on entry only when E2E is available; otherwise it keeps its value from an
        /// earlier session, or false. RevertE2EFeature compares the current state against it.
        /// </summary>
        private bool IsInitialStateE2E { get; set; }

        public ComparisonModeController(ISession session, IStringServiceManager strManager)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session", "Controller can`t be initialized with null session");
            }
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            _StringServiceManager = strManager;
            _Session = session;

            // The E2E service must exist before EnterComparisonMode or RevertE2EFeature call it.
            BuildServices();
        }

        private void BuildServices()
        {
            ServiceFactoryBasicImpl serviceFactory = new ServiceFactoryBasicImpl(_Session, null);
            _E2EService = serviceFactory.GetE2EService();
        }

        public void EnterComparisonMode(ProgramCouplerController controllerReal, ProgramCouplerController controllerVirtual)
        {
            if (controllerReal == null)
            {
                throw new System.ArgumentNullException("Real Controller is null");
            }

            if (controllerVirtual == null)
            {
                throw new System.ArgumentNullException("Virtual Controller is null");
            }

            _ControllerReal = controllerReal;
            _ControllerVirtual = controllerVirtual;

            // Only the first selected coupler is used. With none selected the controllers are
            // still stored, but nothing is copied.
            ProgramCoupler selectedCoupler = _ControllerReal.Couplers.FirstOrDefault(pc => pc.IsSelected);

            if (selectedCoupler == null)
            {
                return;
            }

            // If the copy fails, none of the preparation steps run.
            if (_ControllerVirtual.CopyCoupler(0, selectedCoupler))
            {
                
                // These steps read the virtual controller's couplers, so they run only after the
                // copy has placed the selected coupler there.
                PrepareSoftSwitchingForVirtualMode();
                PrepareInitFreeForVirtualMode();
                                        
                if (_E2EService.IsE2EAvailable())
                {
                    PrepareE2EForVirtualMode();
                }
                // Runs after the preparation steps, so any dirty flags their changes set on the
                // copy are cleared too.
                RemoveDirtyFlags(selectedCoupler);
            }
        }

        public void LeaveComparisonMode(bool isSaved)
        {
            // The real coupler is found by Order, which RemoveDirtyFlags copied onto the virtual
            // coupler on entry. The lambda checks comparison for null, so a missing virtual
            // coupler yields null instead of throwing.
            ProgramCoupler comparison = _ControllerVirtual.Couplers.FirstOrDefault(pc => pc.IsActive);
            ProgramCoupler normalMode = _ControllerReal.Couplers.FirstOrDefault(pc => comparison != null && pc.Order == comparison.Order);

            // When either coupler is missing, nothing is applied, reverted, refreshed or deleted.
            if (normalMode == null || comparison == null)
            {
                return;
            }

            if (isSaved)
            {
                ApplyComparisonMode(comparison, normalMode);
            }
            else
            {
                RevertComparisonMode(normalMode);
            }
            
            _ControllerReal.Refresh();

            // Deleted last, because ApplyComparisonMode still reads it.
            comparison.InvokeDelete();
        }

        private void ApplyComparisonMode(ProgramCoupler comparisonModeCoupler, ProgramCoupler normalModeCoupler)
        {
            _ControllerReal.IsProgramCouplerSaved = true;
            // Old feature values are recorded in an undo transaction before CopyProgram is called
            // for both ears.
            LeaveComparisonModeForFeatures(normalModeCoupler, true);
            _ControllerReal.CopyProgram(normalModeCoupler, comparisonModeCoupler, EarSide.BOTH_EARS);
        }

        private void RecordOldValue(Feature feature)
        {
            // This feature is never recorded; its value from the virtual coupler is passed to
            // InitFreeManager.LeaveComparisonMode instead.
            if (feature.ID == "AfxdfsInitFree")
            {
                return;
            }
            if (feature != null && feature.Enabled == true)
            {
                // Only enabled features are recorded, each as its "Value" property with the
                // current value.
                UndoRedo.Record(feature, "Value", feature.Value);
            }
        }

        private void RevertComparisonMode(ProgramCoupler normalModeCoupler)
        {
            // Discarding clears the saved flag, reselects the normal coupler, tells
            // InitFreeManager the session was not saved, and may turn E2E off.
            _ControllerReal.IsProgramCouplerSaved = false;
            normalModeCoupler.IsSelected = true;
            LeaveComparisonModeForFeatures(normalModeCoupler, false);
            RevertE2EFeature();
        }

        private void RemoveDirtyFlags(ProgramCoupler selectedCoupler)
        {
            // Gives the virtual coupler the selected coupler's Order so that LeaveComparisonMode
            // can pair the two.
            ProgramCoupler virtualCoupler = _ControllerVirtual.Couplers.FirstOrDefault(pc => pc.IsActive);
            if (virtualCoupler != null)
            {
                virtualCoupler.Order = selectedCoupler.Order;
                try
                {
                    // UI refresh is switched off while flags are cleared on both slots. The
                    // finally block switches it back on even if clearing throws.
                    _Session.SendDisableUIRefreshEvent(EarSide.BOTH_EARS);
                    if (virtualCoupler.LeftSlot != null)
                    {
                        virtualCoupler.LeftSlot.ClearCurrentDirtyFlags(DirtyFlag.All);
                    }
                    if (virtualCoupler.RightSlot != null)
                    {
                        virtualCoupler.RightSlot.ClearCurrentDirtyFlags(DirtyFlag.All);
                    }
                }
                finally
                {
                    _Session.SendEnableUIRefreshEvent(EarSide.BOTH_EARS);
                }
            }
        }

        private void PrepareInitFreeForVirtualMode(EarSide side = EarSide.BOTH_EARS)
        {
            // BOTH_EARS is split into one call per ear, and each ear's active product gets the
            // same virtual coupler's slots.
            if (side == EarSide.BOTH_EARS)
            {
                PrepareInitFreeForVirtualMode(EarSide.LEFT_EAR);
                PrepareInitFreeForVirtualMode(EarSide.RIGHT_EAR);
            }
            else
            {
                ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                ProgramCoupler virtualModeCoupler = _ControllerVirtual.Couplers.FirstOrDefault(pc => pc.IsActive);

                // An ear without an active product, an InitFreeManager or an active virtual
                // coupler is skipped.
                if (activeProduct != null && activeProduct.InitFreeManager != null && virtualModeCoupler != null)
                {
                    activeProduct.InitFreeManager.EnterComparisonMode(virtualModeCoupler.RightSlot, virtualModeCoupler.LeftSlot);
                }
            }
        }

        private void LeaveComparisonModeForFeatures(ProgramCoupler normalModeCoupler, bool isSaved, EarSide side = EarSide.BOTH_EARS)
        {
            if (side == EarSide.BOTH_EARS)
            {
                LeaveComparisonModeForFeatures(normalModeCoupler, isSaved, EarSide.LEFT_EAR);
                LeaveComparisonModeForFeatures(normalModeCoupler, isSaved, EarSide.RIGHT_EAR);
            }
            else
            {
                ActiveProduct activeProduct = _Session.GetActiveProduct(side);
                if (activeProduct != null && activeProduct.InitFreeManager != null)
                {
                    // A transaction is started only when saving, and Append mode makes every
                    // Record below join it. Mode is restored to Create only when the transaction
                    // actually started.
                    bool isTransactionStarted = false;
                    if (isSaved)
                    {
                        isTransactionStarted = UndoRedo.StartTransaction("Record Values before Exit Comparison");
                        UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Append;

                        Features normalModeFeatures = GetFeaturesFromCoupler(normalModeCoupler, side);

                        if (normalModeFeatures != null)
                        {
                            normalModeFeatures.ToList().ForEach(delegate (KeyValuePair<string, Feature> feature)
                            {
                                RecordOldValue(feature.Value);
                            });
                        }
                    }
                    // The "as bool?" cast yields null when the feature is absent or its value is
                    // not a bool.
                    bool? initFreeFeatureValue = GetFeatureValueFromVirtualCoupler("AfxdfsInitFree", side) as bool?;

                    activeProduct.InitFreeManager.LeaveComparisonMode(isSaved, activeProduct, initFreeFeatureValue, isTransactionStarted);

                    if (isTransactionStarted)
                    {
                        UndoRedo.Instance.Mode = UndoRedo.TransactionModes.Create;
                        UndoRedo.EndTransaction(isTransactionStarted);
                    }
                }
            }
        }

        public void PrepareSoftSwitchingForVirtualMode()
        {
            bool isBinaural = false;
            bool isLeftNonTop = false;
            bool isRightNonTop = false;

            FeatureValue sendingValueRight = null;
            FeatureValue sendingValueLeft = null;

            ObjectName backValueName = null;

            // Collects the environments of every virtual coupler, left slot before right, skipping
            // empty slots.
            List<Environment> environments = GetAttachedEnvironments();
            if (environments != null)
            {
                // The count covers all couplers. For example, one coupler with both slots filled
                // gives 2 and counts as binaural. Non-top checks are made only in that case.
                isBinaural = environments.Count() == BINAURAL_COUNT;
                if (isBinaural)
                {
                    isRightNonTop = IsNonTop(EarSide.RIGHT_EAR);
                    isLeftNonTop = IsNonTop(EarSide.LEFT_EAR);
                }

                //data fetching process
                foreach (Environment envt in environments)
                {
                    // Keeps the SoftSwitching value per side; a later environment on the same side
                    // replaces an earlier one.
                    if (envt.ContainsFeatureWithId("AdaptiveDirectionality"))
                    {
                        Feature f = envt.Features["AdaptiveDirectionality"];
                        if (f != null && f.Values != null && f.Values.ContainsKey("SoftSwitching"))
                        {
                            if (f.Side == EarSide.RIGHT_EAR)
                            {
                                sendingValueRight = f.Values["SoftSwitching"] as FeatureValue;
                            }
                            else if (f.Side == EarSide.LEFT_EAR)
                            {
                                sendingValueLeft = f.Values["SoftSwitching"] as FeatureValue;
                            }
                        }
                    }
                }

                if (isBinaural)
                {

                    // In binaural mode a name is chosen only when E2E fitting is in progress and
                    // both environments carry the SoftSwitching value and the
                    // synchronized-autosteering feature. Otherwise backValueName stays null and
                    // the update loop changes nothing.
                    if (_Session.IsE2EEnabledFittingInProgress() && _Session.IsE2EAvailable() &&
                                environments[0].ContainsFeatureWithValueSet("AdaptiveDirectionality", "SoftSwitching") &&
                                environments[0].ContainsFeatureWithId("E2E.SynchronizedAutosteering") &&
                                environments[1].ContainsFeatureWithValueSet("AdaptiveDirectionality", "SoftSwitching") &&
                                environments[1].ContainsFeatureWithId("E2E.SynchronizedAutosteering"))
                    {
                        // The right value wins when the right side is non-top or neither side is.
                        // For example, with both sides top the right is used, but with the right
                        // top and the left non-top the left is used.
                        if (sendingValueRight != null &&
                            ((isRightNonTop || !(isRightNonTop || isLeftNonTop))))
                        {
                            ObjectName realTimeName = sendingValueRight.FeatureValueRealTimeName;
                            // A name is taken only if it has text and a StringID above zero;
                            // otherwise backValueName stays null.
                            if (realTimeName != null && !string.IsNullOrEmpty(realTimeName.StringValue) && realTimeName.StringID > 0)
                            {
                                backValueName = sendingValueRight.FeatureValueRealTimeName;
                            }
                        }
                        else if (isLeftNonTop && sendingValueLeft != null)
                        {
                            ObjectName realTimeName = sendingValueLeft.FeatureValueRealTimeName;
                            if (realTimeName != null && !string.IsNullOrEmpty(realTimeName.StringValue) && realTimeName.StringID > 0)
                            {
                                backValueName = sendingValueLeft.FeatureValueRealTimeName;
                            }
                        }
                    }
                }
                else
                {
                    // Here both non-top flags are still false, so the condition reduces to whether
                    // a right value exists, and the left is used only when there is none.
                    if (sendingValueRight != null &&
                        ((isRightNonTop || !(isRightNonTop || isLeftNonTop))))
                    {
                        ObjectName defaultName = sendingValueRight.FeatureValueDefaultName;
                        if (defaultName != null && !string.IsNullOrEmpty(defaultName.StringValue) && defaultName.StringID > 0)
                        {
                            backValueName = sendingValueRight.FeatureValueDefaultName;
                        }
                    }
                    else if (sendingValueLeft != null)
                    {
                        ObjectName defaultName = sendingValueLeft.FeatureValueDefaultName;
                        if (defaultName != null && !string.IsNullOrEmpty(defaultName.StringValue) && defaultName.StringID > 0)
                        {
                            backValueName = sendingValueLeft.FeatureValueDefaultName;
                        }
                    }
                }

                //update adaptive directionality's soft switching feature value
                foreach (Environment envt in environments)
                {
                    // Every environment gets the same name, so both ears end up showing one
                    // SoftSwitching name.
                    UpdateSoftSwitchFeatureValueString(envt.Features, backValueName);
                }
            }
        }

        private bool IsNonTop(EarSide side)
        {
            // The fitting counts as non-top when neither of the two low bits of lPP is set. For
            // example, lPP 4 gives 4 & 3 = 0, so non-top; lPP 2 gives 2, so not. A null
            // ProductStore gives false.
            const int TopValue = 3;
            bool isNonTopFitting = false;

            ActiveProduct activeProd = ((side == EarSide.LEFT_EAR) ? _Session.ActiveProductLeft : _Session.ActiveProductRight);
            if (activeProd.ProductStore != null && ((TopValue & activeProd.ProductStore.lPP) == 0))
            {
                isNonTopFitting = true;
            }

            return isNonTopFitting;
        }

        private List<Environment> GetAttachedEnvironments()
        {
            List<Environment> attachedEnvironments = new List<Environment>();
            foreach (ProgramCoupler programCoupler in _ControllerVirtual.Couplers)
            {
                if (programCoupler.LeftSlot != null && programCoupler.LeftSlot.CurrentEnvironment != null)
                {
                    attachedEnvironments.Add(programCoupler.LeftSlot.CurrentEnvironment);
                }

                if (programCoupler.RightSlot != null && programCoupler.RightSlot.CurrentEnvironment != null)
                {
                    attachedEnvironments.Add(programCoupler.RightSlot.CurrentEnvironment);
                }
            }
            return attachedEnvironments;
        }

        private void UpdateSoftSwitchFeatureValueString(Dictionary<string, Feature> dictionary, ObjectName objName)
        {
            //update adaptive directionality's soft switching feature value
            if (dictionary != null && dictionary.ContainsKey("AdaptiveDirectionality") && objName != null)
            {
                Feature adDirFeature = dictionary["AdaptiveDirectionality"];
                if (adDirFeature.Values != null && adDirFeature.Values.ContainsKey("SoftSwitching"))
                {
                    FeatureValue softSwitchingValue = adDirFeature.Values["SoftSwitching"] as FeatureValue;
                    // Nothing changes when the value already holds this exact name object.
                    if (softSwitchingValue != null && !ReferenceEquals(softSwitchingValue.FeatureValueName, objName))
                    {
                        // Read before the rename so the check below can tell whether the feature's
                        // current Value is this same object.
                        FeatureValue tempFeatureValue = adDirFeature.Value as FeatureValue;
                        softSwitchingValue.FeatureValueName = objName;

                        //check if both address are the same
                        if (tempFeatureValue != null && ReferenceEquals(tempFeatureValue, softSwitchingValue))
                        {
                            // Going through null means the setter receives a different value,
                            // rather than the same reference it already holds.
                            adDirFeature.Value = null;
                            adDirFeature.Value = softSwitchingValue;
                        }
                    }
                }
            }
        }

        private void PrepareE2EForVirtualMode()
        {
            // True here means E2E was already on when comparison began.
            IsInitialStateE2E = _Session.IsE2EEnabledFittingInProgress();
        }

        private void RevertE2EFeature()
        {
            bool isE2ESyncEnabled = _Session.IsE2EEnabledFittingInProgress();
            // E2E is switched off only when it is on now but was off on entry. If it was on at
            // entry, it is left on.
            if (isE2ESyncEnabled && IsInitialStateE2E == false)
                _E2EService.DisableE2E();
        }

        private void PrepareTSGForVirtualMode()
        {
            // Turns TSG feature rule enforcement off on every left and right slot of the virtual
            // controller.
            if (_ControllerVirtual.LeftSlots != null)
            {
                _ControllerVirtual.LeftSlots.ForEach(delegate (ProgramSlot slot)
                {
                    slot.EnforceTsgFeatureRules(false);
                });
            }

            if (_ControllerVirtual.RightSlots != null)
            {
                _ControllerVirtual.RightSlots.ForEach(delegate (ProgramSlot slot)
                {
                    slot.EnforceTsgFeatureRules(false);
                });
            }
        }

        private Features GetFeaturesFromCoupler(ProgramCoupler coupler, EarSide side)
        {
            // Only a single ear has its own slot; BOTH_EARS, NO_EARS and a null coupler give null.
            if (coupler == null || side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return null;
            }

            ProgramSlot slot = side == EarSide.LEFT_EAR ? coupler.LeftSlot : coupler.RightSlot;
            if (slot != null && slot.CurrentEnvironment != null && slot.CurrentEnvironment.Features != null)
            {
                return slot.CurrentEnvironment.Features;
            }

            return null;
        }

        private object GetFeatureValueFromVirtualCoupler(string featureID, EarSide side)
        {
            // Returns the raw Value of the feature in the active virtual coupler's slot for one
            // ear. It gives null for BOTH_EARS, NO_EARS, a missing coupler, slot or environment,
            // or an unknown feature ID.
            if (_ControllerVirtual == null || _ControllerVirtual.Couplers == null || side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
            {
                return null;
            }

            ProgramCoupler coupler = _ControllerVirtual.Couplers.FirstOrDefault(pc => pc.IsActive);
            if (coupler == null)
            {
                return null;
            }

            ProgramSlot slot = side == EarSide.LEFT_EAR ? coupler.LeftSlot : coupler.RightSlot;
            if (slot != null && slot.CurrentEnvironment != null && slot.CurrentEnvironment.Features != null
                && slot.CurrentEnvironment.Features.ContainsKey(featureID))
            {
                return slot.CurrentEnvironment.Features[featureID].Value;
            }

            return null;
        }
    }
}
