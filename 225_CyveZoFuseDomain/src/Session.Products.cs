using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The session's products by ear (active and temporary), the notices that tell the screens of
    /// them, their targets, and the feature values of an ear's current program.
    /// </summary>
    public sealed partial class Session : DomainBase, ISession
    {
        public ActiveProduct GetActiveProduct(EarSide et)
        {
            ActiveProduct product;
            return ActiveProductsMap.TryGetValue(et, out product) ? product : null;
        }

        public ActiveProduct GetTempProduct(EarSide et)
        {
            return et == EarSide.LEFT_EAR ? TempActiveProductLeft : et == EarSide.RIGHT_EAR ? TempActiveProductRight : null;
        }

        /// <summary>
        /// The ears that have an active product (none, one, or both).
        /// </summary>
        public EarSide GetActivatedProductSide()
        {
            EarSide side = EarSide.NO_EARS;
            if (GetActiveProduct(EarSide.LEFT_EAR) != null)
            {
                side |= EarSide.LEFT_EAR;
            }
            if (GetActiveProduct(EarSide.RIGHT_EAR) != null)
            {
                side |= EarSide.RIGHT_EAR;
            }
            return side;
        }

        public DateTimeOffset? GetHITimestamp(EarSide side)
        {
            return side == EarSide.LEFT_EAR ? TimestampHIDataLeft : side == EarSide.RIGHT_EAR ? TimestampHIDataRight : null;
        }

        /// <summary>
        /// The ear's temporary product becomes its active one and the active one the temporary.
        /// </summary>
        public void SwitchActiveProduct(EarSide side)
        {
            ActiveProduct tempProduct = GetTempProduct(side);
            ActiveProduct active = GetActiveProduct(side);
            ActiveProductsMap[side] = tempProduct;
            if (side == EarSide.LEFT_EAR)
            {
                TempActiveProductLeft = active;
            }
            else if (side == EarSide.RIGHT_EAR)
            {
                TempActiveProductRight = active;
            }
        }

        /// <summary>
        /// Removes the products of the ears given, telling of each and of the last.
        /// </summary>
        public void ClearActiveProducts(EarSide side)
        {
            foreach (EarSide ear in new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR })
            {
                if (side.ContainsSide(ear) && ActiveProductsMap.ContainsKey(ear))
                {
                    ClearActiveProduct(ear);
                    if (OnActiveProductCleared != null)
                    {
                        OnActiveProductCleared(this, new EventArgs<EarSide>(ear));
                    }
                }
            }

            if (ActiveProductsMap.Count == 0 && OnActiveProductsCleared != null)
            {
                OnActiveProductsCleared(this, EventArgs.Empty);
            }
            SendActiveProductNotifications(side);
        }

        public void SendActiveProductNotifications(EarSide side)
        {
            if (side.ContainsSide(EarSide.LEFT_EAR))
            {
                NotifyChange(PropertyNameKeys.ActiveProductLeft);
                NotifyChange(_LeftProductActivated);
            }
            if (side.ContainsSide(EarSide.RIGHT_EAR))
            {
                NotifyChange(PropertyNameKeys.ActiveProductRight);
                NotifyChange(_RightProductActivated);
            }
        }

        public void SendActiveProductModeandActivatedEvent(EarSide side)
        {
            SendActiveProductNotifications(side);
            NotifyChange(_ModeArgs);
            if (ProductActivated != null)
            {
                ProductActivated(this, EventArgs.Empty);
            }
        }

        public void SendEnableUIRefreshEvent(EarSide side, bool fromInitialFit = false)
        {
            if (EnableUIRefreshEvent != null)
            {
                EnableUIRefreshEvent(this, new EventArgs<EarSide>(side));
            }
        }

        public void SendDisableUIRefreshEvent(EarSide side, bool fromInitialFit = false)
        {
            if (DisableUIRefreshEvent != null)
            {
                DisableUIRefreshEvent(this, new EventArgs<EarSide>(side));
            }
        }

        public void SendAutorelateCompleted()
        {
            if (AutorelateCompleted != null)
            {
                AutorelateCompleted(this, EventArgs.Empty);
            }
        }

        public void SendSatisfyWindowClosed()
        {
            if (SatisfyWindowClosed != null)
            {
                SatisfyWindowClosed(this, EventArgs.Empty);
            }
        }

        public void RaiseOrderOrNumberOfProgramsChangeEvent()
        {
            if (OrderOrNumberOfProgramsChanged != null)
            {
                OrderOrNumberOfProgramsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The value of the feature in the ear's current program (its product's own feature where
        /// the program has none); default where neither has it.
        /// </summary>
        public T GetFeatureValue<T>(EarSide side, string featureId)
        {
            Feature feature = FindFeature(side, featureId);
            return feature != null && feature.Value is T ? (T)feature.Value : default(T);
        }

        public void SetFeatureValue<T>(EarSide side, string featureId, T value, bool applyToAllPrgs = false)
        {
            foreach (Feature feature in FindFeatures(side, featureId, applyToAllPrgs))
            {
                feature.Value = value;
            }
        }

        /// <summary>
        /// Sets the feature to its value of that id, in the current program or in all.
        /// </summary>
        public void SetFeatureToOneOfItsValues(EarSide side, string featureId, string featureValueId, bool applyToAllPrgs = false)
        {
            foreach (Feature feature in FindFeatures(side, featureId, applyToAllPrgs))
            {
                if (feature.Values != null && feature.Values.ContainsKey(featureValueId))
                {
                    feature.Value = feature.Values[featureValueId];
                }
            }
        }

        /// <summary>
        /// Makes each ear's rule anew (bCreateFittingRule) and gives it to the product and its
        /// programs, or works the rules' targets out again; the UCL and bone-conduction choices
        /// are passed to the rules where asked.
        /// </summary>
        public void ReGenerateTargets(bool bCreateFittingRule, bool validateUCL = false, bool validateBC = false)
        {
            foreach (EarSide side in new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR })
            {
                ActiveProduct product = GetActiveProduct(side);
                if (product == null)
                {
                    continue;
                }

                if (bCreateFittingRule || product.FittingRule == null)
                {
                    product.FittingRule = FittingRuleManager.CreateFittingRule(side);
                    foreach (Program program in product.AllPrograms.Where(p => p != null))
                    {
                        program.FittingRule = product.FittingRule;
                    }
                }
                else
                {
                    if (validateUCL)
                    {
                        product.FittingRule.UseUCL = UseUCL;
                    }
                    if (validateBC)
                    {
                        product.FittingRule.UseBoneConduction = UseBoneConduction;
                    }
                    product.FittingRule.Process();
                }
            }
        }

        /// <summary>
        /// Whether the product's instrument feature is set to one of the values of those ids.
        /// </summary>
        private static bool IsFeatureValueSelected(ActiveProduct product, string featureId, string[] featureValueIds)
        {
            IFeatureValue value = product != null && product.HIFeatures != null && product.HIFeatures.ContainsKey(featureId)
                ? product.HIFeatures[featureId].Value as IFeatureValue : null;
            return value != null && featureValueIds.Contains(value.FeatureValueId);
        }

        /// <summary>
        /// Shows or hides the volume choices of the push button's short and long press.
        /// </summary>
        private static void ShowSinglePushButtonFeatureValues(ActiveProduct product, bool showVolumeValues)
        {
            foreach (string featureId in new[] { "Os.ButtonShortEvent", "Os.ButtonLongEvent" })
            {
                if (product == null || product.HIFeatures == null || !product.HIFeatures.ContainsKey(featureId))
                {
                    continue;
                }
                foreach (FeatureValue value in product.HIFeatures[featureId].Values.Values.OfType<FeatureValue>()
                    .Where(v => v.FeatureValueId == "VolumeUp" || v.FeatureValueId == "VolumeDown" || v.FeatureValueId == "VolumeChange"))
                {
                    value.IsVisible = showVolumeValues;
                }
            }
        }

        /// <summary>
        /// A feature set to a choice that is now hidden takes its default, or else its first
        /// visible choice.
        /// </summary>
        private static void UpdateFeatureSelectionIfValueIsHidden(Feature feature)
        {
            IFeatureValue value = feature != null ? feature.Value as IFeatureValue : null;
            if (value == null || value.IsVisible)
            {
                return;
            }
            IFeatureValue fallback = feature.DefaultFeatureValue as IFeatureValue;
            if (fallback == null || !fallback.IsVisible)
            {
                fallback = feature.Values.Values.FirstOrDefault(v => v.IsVisible);
            }
            if (fallback != null)
            {
                feature.Value = fallback;
            }
        }

        /// <summary>
        /// The rules that act on features as they change (iPhone microphone balance,
        /// directionality).
        /// </summary>
        private void InitializeFeatureManagers()
        {
            FeatureManagers = new List<IFeatureManager> { new DomainSupport.IPhoneMicBalanceRule(), new DirectionalityRule() };
        }

        private void RaiseSessionReset()
        {
            if (SessionReset != null)
            {
                SessionReset();
            }
        }

        /// <summary>
        /// The programs of both ears read their responses again.
        /// </summary>
        private void ReloadResponses()
        {
            foreach (ActiveProduct product in ActiveProductsMap.Values.Where(p => p != null))
            {
                product.AllPrograms.Where(p => p != null).ToList().ForEach(p => p.ReloadResponses());
            }
        }

        /// <summary>
        /// The programs' gains are set again, so the clamping choice applies to them.
        /// </summary>
        private void ApplyGainClamping()
        {
            foreach (ActiveProduct product in ActiveProductsMap.Values.Where(p => p != null))
            {
                product.AllPrograms.Where(p => p != null).ToList().ForEach(p => p.ForceToReCalculateGains(SatisfyCurves.EndNone));
            }
        }

        /// <summary>
        /// Both products support accessories of the same types.
        /// </summary>
        private static bool HasSameAccessories(Product left, Product right)
        {
            IEnumerable<FuseAccessoryType> leftTypes = left.SupportedAccessories != null ? left.SupportedAccessories.Select(a => a.Type) : Enumerable.Empty<FuseAccessoryType>();
            IEnumerable<FuseAccessoryType> rightTypes = right.SupportedAccessories != null ? right.SupportedAccessories.Select(a => a.Type) : Enumerable.Empty<FuseAccessoryType>();
            return new HashSet<FuseAccessoryType>(leftTypes).SetEquals(rightTypes);
        }

        /// <summary>
        /// The stimulus type (from the preference until one is chosen) goes to each ear's rule.
        /// </summary>
        private void SetStimulusType()
        {
            SetStimulusData();
        }

        private void SetStimulusData()
        {
            foreach (EarSide side in ActiveProductsMap.Keys.ToList())
            {
                FittingRuleManager.SetStimulusType(side, StimulusType);
            }
        }

        /// <summary>
        /// The coupler chosen goes to each ear's rule (its preference id names the coupler).
        /// </summary>
        private void SetCouplerData()
        {
            CouplerTypes coupler;
            if (CouplerType == null || !Enum.TryParse(CouplerType.ID, out coupler))
            {
                return;
            }
            foreach (EarSide side in ActiveProductsMap.Keys.ToList())
            {
                FittingRuleManager.SetCouplerType(side, coupler, true);
            }
        }

        /// <summary>
        /// One ear's current program is linear and the other's not.
        /// </summary>
        private bool IsOnlyOneCompModeLinear()
        {
            return (ActiveProductLeft.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear) !=
                   (ActiveProductRight.CurrentProgram.CurrentCompressionMode == CurveCompressionMode.Linear);
        }

        /// <summary>
        /// A product with several programs has no way (button or remote) to change between them.
        /// </summary>
        public bool ShowNoProgramChangeFunctionMessage()
        {
            return ActiveProductsMap.Values.Any(p => p != null && p.AvailablePrograms.ActiveCount > 1 && !p.HasAtLeastOnWayToChangeProgram());
        }

        /// <summary>
        /// The two environments' BASS (natural directionality) values have the same instrument id.
        /// </summary>
        public bool SameRatatoskIdForBassValueOnSides(Environment rightEnvironment, Environment leftEnvironment)
        {
            IFeatureValue right = rightEnvironment != null && rightEnvironment.ContainsFeatureWithId("NaturalDirectionality")
                ? rightEnvironment.Features["NaturalDirectionality"].Value as IFeatureValue : null;
            IFeatureValue left = leftEnvironment != null && leftEnvironment.ContainsFeatureWithId("NaturalDirectionality")
                ? leftEnvironment.Features["NaturalDirectionality"].Value as IFeatureValue : null;
            return right != null && left != null && right.RatatoskID == left.RatatoskID;
        }

        /// <summary>
        /// After real-ear measurements change: the targets again, then the ear's gains (all
        /// programs, or the current one).
        /// </summary>
        public void ReCalculate(EarSide side, bool reCalculateAll)
        {
            ReGenerateTargets(false);
            foreach (EarSide ear in new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR }.Where(e => side.ContainsSide(e)))
            {
                ActiveProduct product = GetActiveProduct(ear);
                if (product == null)
                {
                    continue;
                }
                IEnumerable<Program> programs = reCalculateAll ? product.AllPrograms.Where(p => p != null) : new[] { product.CurrentProgram }.Where(p => p != null);
                foreach (Program program in programs.ToList())
                {
                    program.ForceToReCalculateGains(SatisfyCurves.EndNone);
                }
            }
        }

        /// <summary>
        /// Some program is soft switching (all-around) on both ears.
        /// </summary>
        public bool IsSoftSwitchingSetOnBothSidesForAnyProgram()
        {
            ActiveProduct left = ActiveProductLeft;
            ActiveProduct right = ActiveProductRight;
            if (left == null || right == null)
            {
                return false;
            }
            int count = Math.Min(left.AvailablePrograms.Count, right.AvailablePrograms.Count);
            for (int i = 0; i < count; i++)
            {
                Environment l = left.AvailablePrograms[i].CurrentEnvironment;
                Environment r = right.AvailablePrograms[i].CurrentEnvironment;
                if (l != null && r != null && l.IsAllAroundSoftSwithching() && r.IsAllAroundSoftSwithching())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Both ears have multi-button support and some button event is set differently.
        /// </summary>
        public bool HasMultiButtonPresentWithDifferentValuesSetEachSide()
        {
            return ButtonEventsDiffer(v => true);
        }

        /// <summary>
        /// As above, where one of the two differing settings is a volume action.
        /// </summary>
        public bool HasMultiButtonPresentWithDifferentVolumeSetEachSide()
        {
            return ButtonEventsDiffer(v => v == "VolumeUp" || v == "VolumeDown" || v == "VolumeChange");
        }

        /// <summary>
        /// Synchronized soft switching on both ears: their adaptive-directionality environments
        /// steer together.
        /// </summary>
        public void EnableAutoSteeringInEnvironmentsForSyncSoftSwitching()
        {
            if (ActiveProductLeft != null && ActiveProductRight != null)
            {
                ActiveProductLeft.EnableAutoSteeringForAllEnvironmentsExceptBass();
                ActiveProductRight.EnableAutoSteeringForAllEnvironmentsExceptBass();
            }
        }

        /// <summary>
        /// An audiogram or real-ear measurement changed since the last calculation.
        /// </summary>
        public bool DoesRecalculationInNeedForRealEarMeasurementDataChanges()
        {
            return MeasurementDataDirtyFlag != DirtyFlagMeasurementData.DF_NONE;
        }

        /// <summary>
        /// The frequent environments' changes count as taken (what NeedRecalculateFrequentEnvironments
        /// reports is cleared).
        /// </summary>
        public void ClearFrequentEnvironmentsChanges()
        {
            if (Patient != null && Patient.FrequentEnvironments != null)
            {
                Patient.FrequentEnvironments.Where(f => f != null).ToList().ForEach(f => f.OriginalSource = f.Source);
            }
        }

        /// <summary>
        /// The product is there and a frequent environment changed since it was taken.
        /// </summary>
        private bool NeedRecalculateFrequentEnvironments(ActiveProduct product)
        {
            return product != null && Patient != null && Patient.FrequentEnvironments != null &&
                   Patient.FrequentEnvironments.Any(f => f != null && f.Source != f.OriginalSource);
        }

        private string GetInstallVersion()
        {
            VersionInfo version = GetExecutingAssemblyVersion();
            return version != null ? version.Version : string.Empty;
        }

        private void GetVersionInfo()
        {
            VersionInfo version = GetExecutingAssemblyVersion();
            if (version != null)
            {
                _VersionInfoColl.Add(version);
            }
        }

        /// <summary>
        /// Each program's environment takes the init-free setting again (after a load from the
        /// host).
        /// </summary>
        private void UpdateInitFree()
        {
            foreach (ActiveProduct product in ActiveProductsMap.Values.Where(p => p != null))
            {
                foreach (Program program in product.AllPrograms.Where(p => p != null && p.Environment != null))
                {
                    DataConversions.SetInitFree(program.Environment, product, program.MSGCurve != null);
                }
            }
        }

        private bool ButtonEventsDiffer(Func<string, bool> counts)
        {
            ActiveProduct left = ActiveProductLeft;
            ActiveProduct right = ActiveProductRight;
            if (left == null || right == null || !left.HasMultiButtonSupport() || !right.HasMultiButtonSupport())
            {
                return false;
            }
            foreach (string featureId in left.HIFeatures.Keys.Where(k => k.StartsWith("Os.") && k.EndsWith("Event") && right.HIFeatures.ContainsKey(k)))
            {
                IFeatureValue l = left.HIFeatures[featureId].Value as IFeatureValue;
                IFeatureValue r = right.HIFeatures[featureId].Value as IFeatureValue;
                string lv = l != null ? l.FeatureValueId : null;
                string rv = r != null ? r.FeatureValueId : null;
                if (lv != rv && (counts(lv) || counts(rv)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The ear-to-ear features (program buttons and auto-steering synchronized) of both
        /// products that support ear-to-ear, on or off.
        /// </summary>
        public void EnableOrDisableEarToEarFeatures(bool enable)
        {
            foreach (ActiveProduct product in ActiveProductsMap.Values.Where(p => p != null && p.ProductStore.E2ESupported))
            {
                product.SetHiFeatureOnAllPrograms<bool>("E2E.IsMSPBEnabled", enable);
                product.SetHiFeatureOnAllPrograms<bool>("E2E.SynchronizedAutosteering", enable);
            }
        }

        /// <summary>
        /// The installed patches of the product (its product code from the application
        /// preferences), as Windows Installer lists them; none where it cannot be asked.
        /// </summary>
        private Patches GetPatches()
        {
            Patches patches = new Patches();
            string productCode = ConfigMan.Instance.GetAppPreference("ProductCode");
            if (string.IsNullOrEmpty(productCode))
            {
                return patches;
            }
            try
            {
                for (int index = 0; ; index++)
                {
                    System.Text.StringBuilder patch = new System.Text.StringBuilder(39);
                    System.Text.StringBuilder transforms = new System.Text.StringBuilder(256);
                    int length = transforms.Capacity;
                    if (MsiWrapper.MsiEnumPatches(productCode, index, patch, transforms, ref length) != 0)
                    {
                        break;
                    }
                    patches.Add(patch.ToString());
                }
            }
            catch (DllNotFoundException)
            {
            }
            return patches;
        }

        private Feature FindFeature(EarSide side, string featureId)
        {
            return FindFeatures(side, featureId, false).FirstOrDefault();
        }

        private IEnumerable<Feature> FindFeatures(EarSide side, string featureId, bool allPrograms)
        {
            foreach (EarSide ear in new[] { EarSide.LEFT_EAR, EarSide.RIGHT_EAR })
            {
                ActiveProduct product = side.ContainsSide(ear) ? GetActiveProduct(ear) : null;
                if (product == null)
                {
                    continue;
                }

                IEnumerable<Program> programs = allPrograms
                    ? product.AvailablePrograms.Where(s => s.Program != null).Select(s => s.Program)
                    : new[] { product.CurrentProgram };
                bool found = false;
                foreach (Program program in programs.Where(p => p != null && p.Environment != null && p.Environment.ContainsFeatureWithId(featureId)))
                {
                    found = true;
                    yield return program.Environment.Features[featureId];
                }

                if (!found && product.HIFeatures != null && product.HIFeatures.ContainsKey(featureId))
                {
                    yield return product.HIFeatures[featureId];
                }
            }
        }
            /// <summary>
        /// On two wireless products the auto-phone (the Magnet accessory program) is kept only
        /// where both sides hold it: a side holding it alone has it cleared.
        /// </summary>
        public void ValidateAutoPhoneEnvironment()
        {
            ActiveProduct right = ActiveProductRight;
            ActiveProduct left = ActiveProductLeft;
            if (right == null || left == null || right.AccessoryPrograms == null || left.AccessoryPrograms == null ||
                !(right.IsWireless && left.IsWireless))
            {
                return;
            }
            ProgramSlot phoneRight = right.AccessoryPrograms.FirstOrDefault(ps => ps != null && ps.AutoProgramType == "Magnet" && ps.IsAvailable && ps.Program != null);
            ProgramSlot phoneLeft = left.AccessoryPrograms.FirstOrDefault(ps => ps != null && ps.AutoProgramType == "Magnet" && ps.IsAvailable && ps.Program != null);
            if (phoneRight != null && phoneLeft == null)
            {
                phoneRight.ClearProgram();
            }
            else if (phoneLeft != null && phoneRight == null)
            {
                phoneLeft.ClearProgram();
            }
        }

        // The soft-switching value's names: synchronized (ear to ear) and single-sided.
        private const string _SynchronizedSoftSwitchingNameId = "6948";
        private const string _SoftSwitchingNameId = "264";

        /// <summary>
        /// The programs of both products, paired by index, name their soft-switching value as
        /// synchronized or not.
        /// </summary>
        public void SetSoftSwitchingNameOnCurrentEnvironments(bool sync)
        {
            ActiveProduct right = ActiveProductRight;
            ActiveProduct left = ActiveProductLeft;
            if (right == null || left == null || right.AllPrograms == null || left.AllPrograms == null)
            {
                return;
            }
            for (int i = 0; i < right.AllPrograms.Count && i < left.AllPrograms.Count; i++)
            {
                Program rightProgram = right.AllPrograms[i];
                Program leftProgram = left.AllPrograms[i];
                if (rightProgram != null && leftProgram != null)
                {
                    SetSoftSwitchingName(rightProgram.Environment, leftProgram.Environment, sync);
                }
            }
        }

        /// <summary>
        /// The pair's soft-switching value is named synchronized where both environments have
        /// synchronized auto-steering on.
        /// </summary>
        public void SetSoftSwitchingNameOnCurrentEnvironment(Environment rightEnvironment, Environment leftEnvironment)
        {
            SetSoftSwitchingName(rightEnvironment, leftEnvironment, IsAutoSteeringSynchronized(rightEnvironment) && IsAutoSteeringSynchronized(leftEnvironment));
        }

        private static bool IsAutoSteeringSynchronized(Environment environment)
        {
            return environment != null && environment.ContainsFeatureWithId("E2E.SynchronizedAutosteering") &&
                   true.Equals(environment.Features["E2E.SynchronizedAutosteering"].Value);
        }

        /// <summary>
        /// Only where both environments are set to SoftSwitching (adaptive or natural
        /// directionality) is the value renamed, so the two names stay matched.
        /// </summary>
        private void SetSoftSwitchingName(Environment rightEnvironment, Environment leftEnvironment, bool sync)
        {
            IFeatureValue rightValue = GetSoftSwitchingValue(rightEnvironment);
            IFeatureValue leftValue = GetSoftSwitchingValue(leftEnvironment);
            if (rightValue == null || leftValue == null)
            {
                return;
            }
            string nameId = sync ? _SynchronizedSoftSwitchingNameId : _SoftSwitchingNameId;
            foreach (IFeatureValue value in new[] { rightValue, leftValue })
            {
                value.FeatureValueName = _StringServiceManager.GetString(nameId);
                value.FeatureValueDefaultName = _StringServiceManager.GetString(nameId);
            }
        }

        private static IFeatureValue GetSoftSwitchingValue(Environment environment)
        {
            if (environment == null || environment.Features == null)
            {
                return null;
            }
            string featureId = environment.Features.ContainsKey("AdaptiveDirectionality") ? "AdaptiveDirectionality" :
                               environment.Features.ContainsKey("NaturalDirectionality") ? "NaturalDirectionality" : null;
            Feature feature = featureId != null ? environment.Features[featureId] : null;
            return feature != null && feature.IsSetToFeatureValueWithId("SoftSwitching") ? feature.Value as IFeatureValue : null;
        }

        /// <summary>
        /// Before an initial fit: the pediatric mode's availability and the client's fitting mode
        /// (from the age), and the target rule the fit starts from: the age group's where one
        /// applies, else the preference's (taken on the next read).
        /// </summary>
        public void InitializeDefaultsForInitialFit()
        {
            InitializePediatricModeAvaliabilty();
            InitializeClientFittingMode();
            AgeGroupDefaults ageGroup = IsInPediatricFittingMode && PediatricsPreferences != null ? PediatricsPreferences.GetAgeGroupDefaults(ClientFittingMode) : null;
            RulePreferenceValue ageGroupRule = ageGroup != null && ageGroup.TargetRule != null ? ageGroup.TargetRule.Value as RulePreferenceValue : null;
            if (ageGroupRule != null)
            {
                LoadTargetCurveCoefficients(ageGroupRule);
            }
            _RuleInfo = ageGroupRule;
            NotifyChange(_TargetRuleArgs);
        }

        /// <summary>
        /// The media the program was installed from, as the installer wrote it beside the brand's
        /// registry key (DVD where it wrote none).
        /// </summary>
        private string GetInstallMediaType()
        {
            string key = ConfigMan.Instance.GetAppPreference("BrandRegistryKey");
            object value = string.IsNullOrEmpty(key) ? null : Microsoft.Win32.Registry.GetValue("HKEY_LOCAL_MACHINE\\" + key, "MediaType", "DVD");
            return value != null ? value.ToString() : "DVD";
        }

        /// <summary>
        /// The rule's soft and loud target coefficients from the preferences' percentages (the
        /// semi-linear targets lean on them).
        /// </summary>
        private void LoadTargetCurveCoefficients(RulePreferenceValue rule)
        {
            if (rule == null)
            {
                return;
            }
            Preference soft = FindPreference(SOFT_TARGET_CURVE_COEF);
            Preference loud = FindPreference(LOUD_TARGET_CURVE_COEF);
            if (soft != null && soft.Value != null)
            {
                rule.SoftTargetCoefficient = Convert.ToDouble(soft.Value, System.Globalization.CultureInfo.InvariantCulture) / 100.0;
            }
            if (loud != null && loud.Value != null)
            {
                rule.LoudTargetCoefficient = Convert.ToDouble(loud.Value, System.Globalization.CultureInfo.InvariantCulture) / 100.0;
            }
        }

        /// <summary>
        /// The client's fitting mode from the age: in pediatric mode the domain's three age groups
        /// youngest first (the age bands 0-4, 5-8 and 9-16 years), else Adult.
        /// </summary>
        private void InitializeClientFittingMode()
        {
            if (!IsInPediatricFittingMode)
            {
                ClientFittingMode = ClientFittingMode.Adult;
            }
            else if (Patient.Age <= 4)
            {
                ClientFittingMode = ClientFittingMode.Infant;
            }
            else if (Patient.Age <= 8)
            {
                ClientFittingMode = ClientFittingMode.Toddler;
            }
            else
            {
                ClientFittingMode = ClientFittingMode.Preschool;
            }
        }
    }
}
