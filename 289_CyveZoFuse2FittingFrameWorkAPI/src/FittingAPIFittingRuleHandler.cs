/*
 * Exposes the current session's fitting rule (target prescription) settings and custom rule
 * management. Most properties read and write straight through to the Session, and the three
 * audiogram input setters also raise the pediatrics audiogram-input-changed event. Rule lists and
 * custom rule creation, update and deletion go through the FittingRuleManager taken from the
 * session at construction, and are saved through the preference service. Every change that affects
 * targets ends in HandleTargetRuleChangeAsync, which sets a stimulus type for the rule,
 * regenerates targets for both ears, optionally reapplies the session's percentage gain, and then
 * raises the target-rule-changed event. GetTargetRule resolves a rule type plus custom id to an
 * existing rule, or to a temporary custom rule built from the given offsets when no rule matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using DRANOZA.Fitting.Preferences;
using Newtonsoft.Json;
using EventArgs = System.EventArgs;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal class FittingAPIFittingRuleHandler : FittingAPIBase, IFittingAPIFittingRuleHandler
    {
        private const string CustomRule = "3008";
        /// <summary>
        /// Obtained with an "as" cast from the session at construction, so it is null when there is
        /// no session or the session holds another manager type; only some members check for that
        /// null.
        /// </summary>
        private readonly FittingRuleManager _FittingRuleManager;
        private readonly IUndoRedoService _UndoRedoService;
        /// <summary>
        /// Built once in the constructor from the DSL constant tables and never changed afterwards;
        /// the session's own CurvenHLToeHL is stored separately.
        /// </summary>
        private readonly IDomainCurve _DefaultCurvenHLToeHL;
        private readonly IPreferenceService _PreferenceService;

        /// <summary>
        /// Resolved again on every access rather than cached, and null when the framework is
        /// missing or its SessionProperties is another type.
        /// </summary>
        private FittingAPISessionPropertiesHandler SessionsHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;

        private FittingAPIGainHandler GainHandler => FittingFramework?.Gain as FittingAPIGainHandler;

        /// <summary>
        /// The undo service and the rule manager are read from the framework and session passed to
        /// the base constructor, so both must be set up before this handler is created.
        /// </summary>
        internal FittingAPIFittingRuleHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            _UndoRedoService = FittingFramework?.UndoRedoService;
            _FittingRuleManager = Session?.FittingRuleManager as FittingRuleManager;
            _DefaultCurvenHLToeHL = GetDefaultABRCorrectionCurvenHLToeHL();
            _PreferenceService = preferenceService;
        }

        public override void Initialize()
        {
            // InitializeList is called without a null check, so the session must hold a
            // FittingRuleManager by the time Initialize runs.
            base.Initialize();

            // Pediatric Targets
            _FittingRuleManager.InitializeList();
        }

        #region Properties

        /// <inheritdoc />
        public Limits Limit
        {
            get
            {
                return Session.Limit;
            }
            set
            {
                Session.Limit = value;
            }
        }

        /// <inheritdoc />
        public MicPositions MicDirection
        {
            get
            {
                return Session.MicDirection;
            }
            set
            {
                Session.MicDirection = value;
            }
        }

        /// <inheritdoc />
        public Orientations Orientation
        {
            get
            {
                return Session.Orientation;
            }
            set
            {
                Session.Orientation = value;
            }
        }

        /// <inheritdoc />
        public short Channels
        {
            get
            {
                return Session.Channels;
            }
            set
            {
                Session.Channels = value;
            }
        }

        /// <inheritdoc />
        public short AgeInMonths
        {
            get
            {
                // Without a patient the getter reports 0 months, and the setter below drops the
                // value instead of storing it.
                IPatient patient = Session.Patient;
                return patient?.AgeInMonths ?? 0;
            }
            set
            {
                if (Session.Patient != null)
                {
                   Session.Patient.AgeInMonths = value;
                }
            }
        }

        /// <inheritdoc />
        public NAL_Gender NAL_NL2ParamGender
        {
            get
            {
                return Session.NAL_NL2ParamGender;
            }
            set
            {
                Session.NAL_NL2ParamGender = value;
            }
        }

        /// <inheritdoc />
        public FittingDepth Depth
        {
            get
            {
                return Session.Depth;
            }
            set
            {
                Session.Depth = value;
            }
        }

        /// <inheritdoc />
        public NAL_Language LanguageOption
        {
            get
            {
                return Session.LanguageOption;
            }
            set
            {
                Session.LanguageOption = value;
            }
        }

        /// <inheritdoc />
        public AidQuantities AidQuantity
        {
            get
            {
                return Session.AidQuantity;
            }
            set
            {
                // Goes through SetAidQuantity rather than a plain property assignment, unlike the
                // other pass-through setters here.
                Session.SetAidQuantity(value);
            }
        }

        /// <inheritdoc />
        public MeasurementMethod AudiogramMeasurementMethod
        {
            get
            {
                return Session.AudiogramMeasurementMethod;
            }
            set
            {
                Session.AudiogramMeasurementMethod = value;
                // The event fires on every assignment, including when the new value equals the old
                // one.
                EventHandler.RaisePediatricsAudiogramInputChanged(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public Transducer AudiogramTransducer
        {
            get
            {
                return Session.AudiogramTransducer;
            }
            set
            {
                Session.AudiogramTransducer = value;
                EventHandler.RaisePediatricsAudiogramInputChanged(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public AudiometricMeasurement AudiogramMeasuredIn
        {
            get
            {
                return Session.AudiogramMeasuredIn;
            }
            set
            {
                Session.AudiogramMeasuredIn = value;
                EventHandler.RaisePediatricsAudiogramInputChanged(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc />
        public IDomainCurve DefaultCurvenHLToeHL
        {
            get
            {
                return _DefaultCurvenHLToeHL;
            }
        }

        /// <inheritdoc />
        public IDomainCurve CurvenHLToeHL
        {
            get
            {
                return Session?.CurvenHLToeHL;
            }
            // Private so that only UpdateDSLv5Parameters(IDomainCurve) can replace the session
            // curve; when there is no session, the assignment is dropped.
            private set
            {
                if (Session != null)
                { 
                    Session.CurvenHLToeHL = value;
                }
            }
        }

        /// <inheritdoc />
        public RulePrefValue TargetRule
        {
            get
            {
                return Session?.TargetRule;
            }
            set
            {
                var cultureinfo = CultureInfo.CurrentCulture;
                // The invariant culture is set before the id comparison and rule selection, so the
                // culture-sensitive work they start does not depend on the caller's locale.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                if (value != null && string.Compare(Session.TargetRule?.Id, value.Id, StringComparison.OrdinalIgnoreCase) !=0)
                {
                    Session.TargetRule = value;
                    // Session.TargetRule is assigned first so that the manager is passed the rule
                    // now held by the session.
                    _FittingRuleManager.SetCurrentFittingRule(Session.TargetRule);

                    // Only a differing id, compared ordinal and case-insensitive, triggers a
                    // change; a null value or the same rule is ignored. The regeneration task
                    // starts under the invariant culture and keeps it; the caller's culture is
                    // restored when the setter returns.
                    HandleTargetRuleChangeAsync(true, false);
                }
                CultureInfo.CurrentCulture = cultureinfo;
            }
        }

        /// <inheritdoc />
        public void UpdateCurrentCustomTargetRule()
        {
            // Only a custom current rule is affected. Clearing both ears' rules and passing true
            // for shouldCreateFittingRule lets the regeneration create the rules again from the
            // custom rule's current data.
            if (TargetRule?.IsCustom ?? false)
            {
                _FittingRuleManager.ClearFittingRule(EarSide.Left);
                _FittingRuleManager.ClearFittingRule(EarSide.Right);

                HandleTargetRuleChangeAsync(true, false);
            }
        }

        /// <inheritdoc />
        public void ApplyRealEarMeasurement(EarSide side)
        {
            // For Both, the method calls itself once per ear, right first, so each call below
            // handles a single side.
            if (side == EarSide.Both)
            {
                ApplyRealEarMeasurement(EarSide.Right);
                ApplyRealEarMeasurement(EarSide.Left);
                return;
            }

            // Only the product for the requested ear is used. When that ear has no product, or its
            // product has no fitting rule, the call does nothing.
            IActiveProduct product = null;
            if (side.ContainsSide(EarSide.Left) && Session.LeftActiveProduct != null)
            {
                product = Session.LeftActiveProduct;
            }
            else if (side.ContainsSide(EarSide.Right) && Session.RightActiveProduct != null)
            {
                product = Session.RightActiveProduct;
            }

            if (product == null || product.FittingRule == null)
            {
                return;
            }

            _FittingRuleManager.ApplyRealEarMeasurement(side, product.FittingRule, true);
        }

        /// <inheritdoc />
        public string GetTargetRuleName()
        {
            return _FittingRuleManager.GetTargetRuleName(TargetRule);
        }

        /// <inheritdoc />
        public bool HasTargetRuleForSpeechTargetsChanged(RulePrefValue oldRulePrerence, RulePrefValue newRulePrerence)
        {
            return _FittingRuleManager.HasTargetRuleForSpeechTargetsChanged(oldRulePrerence, newRulePrerence);
        }

        /// <inheritdoc />
        public async Task SaveFittingRuleToFile()
        {
            // The right product is used when present, otherwise the left; only the first program's
            // rule is written out, and nothing is written when any step yields null or another
            // type.
            var product = (Session.RightActiveProduct ?? Session.LeftActiveProduct) as ActiveProduct;
            if (product != null)
            {
                var program = product.AllPrograms.FirstOrDefault() as Program;
                if (program != null)
                {
                    var fr = program.FittingRule as FittingRule;
                    if (fr != null)
                    {
                        // The name combines the rule's runtime type name with the local time
                        // written in the invariant culture as weekday, month, day and year, then
                        // hours, minutes and seconds marked h, m and s. The file goes in the
                        // user's Documents folder.
                        String fileName = $"FittingRule_{fr.GetType().Name}_{DateTime.Now.ToString("ddd MMM dd yyyy 'at' HH'h' mm'm' ss's'", CultureInfo.InvariantCulture)}.json";
                        fileName = Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments), fileName);
                        await fr.ToJson(fileName);
                    }
                }
            }
        }

        /// <inheritdoc />
        public async Task<RulePrefValue> AddNewCustomFittingRuleAsync(string ruleName, FittingRuleTypes baseFittingRule, CurveCollection offsets)
        {
            RulePrefValue newrule = null; ;
            if (_FittingRuleManager != null)
            {
                // The trimmed name serves as both the display name and the duplicate key. The
                // match below is exact and case-sensitive, so " Mine " becomes "Mine" and clashes
                // with an existing "Mine" but not with "mine".
                string id = ruleName.Trim();
                if (string.IsNullOrWhiteSpace(ruleName))
                {
                    throw new Exception("Rule Name Cannot be empty");
                }

                var res = _FittingRuleManager.Rules.Exists(rule => rule.NameId.DefaultValue == id);
                if (res == true)
                {
                    throw new Exception("A rule with the specified name already exists.");
                }

                newrule = new RulePrefValue
                {
                    Type = "RulePreference",
                    NameId = new NameID { DefaultValue = id },
                    Id = _FittingRuleManager.GenerateNewCustomRuleID(),
                    BaseType = baseFittingRule.ToString(),
                    Offsets = offsets.Clone() as CurveCollection
                };

                // add rule to the list
                _FittingRuleManager.Rules.Add(newrule);

                // insert it to the preferences (this will lead to the update of the UI)
                _FittingRuleManager.AddFittingRuleToPreference(newrule);

                // save the rule to the xml file
                newrule.IsDirty = true;

                // IsDirty is true only while the save runs; if the save throws, the flag stays
                // true and the exception reaches the caller.
                await _PreferenceService.SaveTargetRulePreferences();
                newrule.IsDirty = false;
            }

            // Null is returned only when there is no rule manager; an empty or duplicate name
            // throws instead.
            return newrule;
        }

        /// <inheritdoc />
        public bool CanApplyBinauralCorrection()
        {
            bool res = false;
            if (Session?.TargetRule != null)
            {
                // The decision depends on the base type of the current rule, so a custom rule
                // inherits the answer of the built-in rule it is derived from. The result is false
                // when no rule is selected.
                res = Session.CanApplyBinauralCorrection(Session.TargetRule.GetBaseTypeEnum());
            }

            return res;
        }

        /// <summary>
        /// This will return True if the fitting rule is not selected and it is not a default fitting rule.
        /// </summary>
        /// <param name="fittingRuleId"></param>
        /// <returns></returns>
        public bool CanDeleteCustomFittingRule(string fittingRuleId)
        {
            if (!string.IsNullOrEmpty(fittingRuleId))
            {
                var rule = _FittingRuleManager?.Rules?.FirstOrDefault(rl => rl.Id == fittingRuleId);
                // A rule qualifies only if it exists, is custom and is not the session's current
                // target rule, so the active rule can never be deleted through this path.
                return rule?.IsCustom == true && rule.Id != Session.TargetRule.Id;
            }

            return false;
        }

        /// <inheritdoc />
        public void DeleteCustomFittingRule(string customFittingRuleID)
        {
            if (CanDeleteCustomFittingRule(customFittingRuleID))
            {
                // First cannot fail here, because CanDeleteCustomFittingRule has just found a rule
                // with this id.
                var rule = _FittingRuleManager.Rules.First(rl => rl.Id == customFittingRuleID);
                _FittingRuleManager.Rules.Remove(rule);

                // remove it from the preferences and save the xml file
                _PreferenceService.GetPreference("TargetRule")?.Values?.RemoveAll(value => value.Id == customFittingRuleID);
                // The save is awaited before the method returns, so the deletion is written when
                // DeleteCustomFittingRule completes.
                SaveCustomRuleAsync().Await();
            }
        }

        /// <inheritdoc />
        public List<RulePrefValue> GetAllFittingRules()
        {
            // Returns the manager's own list rather than a copy, so additions or removals by the
            // caller change the manager's rules.
            return _FittingRuleManager?.Rules;
        }

        /// <inheritdoc />
        public List<RulePrefValue> GetCustomBaseFittingRules()
        {
            if (_FittingRuleManager == null)
            {
                return null;
            }

            // Returns a new list of the built-in rules, meaning every rule that is not custom; it
            // is null only when there is no rule manager.
            return _FittingRuleManager.Rules.FindAll(r => !r.IsCustom);
        }

        /// <inheritdoc />
        public List<RulePrefValue> GetCustomFittingRules()
        {
            if (_FittingRuleManager == null)
            {
                return null;
            }

            return _FittingRuleManager.Rules.FindAll(r => r.IsCustom);
        }

        /// <inheritdoc />
        public bool IsTempCustomFittingRule(string rule)
        {
            return _FittingRuleManager?.IsTempCustomFittingRule(rule) ?? false;
        }

        /// <inheritdoc />
        public List<RulePrefValue> GetPediatricFittingRules()
        {
            if (_FittingRuleManager == null)
            {
                return null;
            }

            // Selection depends only on each rule's IsPediatricFitSupported flag, so custom rules
            // are included when they set it.
            return _FittingRuleManager.Rules.FindAll(r => r.IsPediatricFitSupported);
        }

        private List<Preference> GetPediatricPrefs()
        {
            const string targOrderKeyId = "PediatricTargetRule";

            // Reads only the "PediatricTargetRule" preference; GetTargetRule searches its values
            // for a custom pediatric rule.
            return _PreferenceService.GetPreferences(new string[] { targOrderKeyId }).ToList();
        }

        /// <inheritdoc />
        public async Task UpdateCustomFittingRuleAsync(string customFittingRuleID, CurveCollection offsets, FittingRuleTypes baseType)
        {
            // A null or empty id, or null offsets, makes the call do nothing.
            if (!string.IsNullOrEmpty(customFittingRuleID) && offsets != null)
            {
                // A temporary rule is updated and saved without regenerating targets. A permanent
                // rule is updated in the other branch, which always regenerates afterwards, even
                // when no rule has this id.
                if (IsTempCustomFittingRule(customFittingRuleID))
                {
                    var rule = _FittingRuleManager?.Rules?.FirstOrDefault(r => r.Id == customFittingRuleID);

                    if (rule != null)
                    {
                        // The offsets instance passed in is stored on the rule directly, so later
                        // changes by the caller to that collection show up in the rule.
                        rule.Offsets = offsets;
                        rule.Type = baseType.ToString();
                        _FittingRuleManager.AddFittingRuleToPreference(rule);

                        // save the rule to the xml file
                        rule.IsDirty = true;
                        // IsDirty is set only for the duration of the save, as in
                        // AddNewCustomFittingRuleAsync.
                        await SaveCustomRuleAsync();
                        rule.IsDirty = false;
                    }
                }
                else
                {
                    var rule = _FittingRuleManager?.Rules?.FirstOrDefault(rl => rl.Id == customFittingRuleID);

                    if (rule != null)
                    {
                        rule.Offsets = offsets;
                        rule.Type = baseType.ToString();
                        _FittingRuleManager.AddFittingRuleToPreference(rule);

                        // save the rule to the xml file
                        rule.IsDirty = true;
                        await SaveCustomRuleAsync();
                        rule.IsDirty = false;
                        rule = null;
                    }

                    // check if we try to affect the current fitting rule, 
                    // in which case it potentaily can be an invalid command and we better roll back to some existing rule
                    await HandleTargetRuleChangeAsync(false, false).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Save the custom rule
        /// </summary>
        /// <returns></returns>
        private async Task SaveCustomRuleAsync()
        {
            // The target rule preferences are saved before the pediatric default is processed
            // again, so that step sees the saved custom rules.
            await _PreferenceService.SaveTargetRulePreferences();

            // In Pediatric #Feature Switch mode Preference Service should be informed about updates in custom rules
            if (_PreferenceService?.GetValue<bool>("PediatricsJallerix") ?? false)
            {
                Session.ConfigMan.PreferenceServiceNew.ProcessPediatricDefaultTargetRule(false);
            }
        }

        /// <inheritdoc />
        public void UpdateNalNlParameters()
        {
            // Both ears' rule info is marked dirty before Update is called; an ear with no info is
            // skipped. Targets are then regenerated without creating rules or applying gain.
            var leftInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Left);
            if (leftInfo != null)
            {
                leftInfo.IsDirty = true;
            }

            var rightInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Right);
            if (rightInfo != null)
            {
                rightInfo.IsDirty = true;
            }

            _FittingRuleManager.Update();
            HandleTargetRuleChangeAsync(false, false);
        }

        /// <inheritdoc />
        public async Task UpdateDSLv5Parameters(IDomainCurve domainCurve)
        {
            // Only a curve with a point collection is accepted. It is stored on the session before
            // the rule info is marked dirty and updated, so the update runs with the new
            // nHL-to-eHL correction.
            if (domainCurve?.CurvePoints != null)
            {
                CurvenHLToeHL = domainCurve;

                var leftInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Left);
                if (leftInfo != null)
                {
                    leftInfo.IsDirty = true;
                }

                var rightInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Right);
                if (rightInfo != null)
                {
                    rightInfo.IsDirty = true;
                }

                _FittingRuleManager.Update();
                await HandleTargetRuleChangeAsync(false, false).ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <inheritdoc />
        public Task UpdateDSLv5Parameters(bool applyTargetsToGain)
        {
            // Neither value read here is used further; the method returns the regeneration task,
            // passing applyTargetsToGain through.
            var leftInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Left);
            var rightInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Right);
            return HandleTargetRuleChangeAsync(false, applyTargetsToGain);
        }

        /// <inheritdoc />
        public async Task RegenerateTargetsAsync(EarSide side, bool recalcGains)
        {
            // Targets are regenerated for the given side without creating a fitting rule;
            // recalcGains is passed along to the regeneration.
            await SessionsHandler.ReGenerateTargetsAsync(side, false, recalcGains).ConfigureAwait(false);

            if (recalcGains)
            {
                // After gains are recalculated, the undo history is cleared and the session's
                // percentage setting is applied again to the new gains.
                _UndoRedoService?.Clear();
                await RestorePercentageGain(side);
            }
        }

        /// <summary>
        /// Shared tail of every target-changing path: stimulus type, then target regeneration for
        /// both ears, then an optional gain restore, then the change event, in that order within
        /// the returned task.
        /// </summary>
        private async Task HandleTargetRuleChangeAsync(bool shouldCreateFittingRule, bool applyTargetsToGain)
        {
            // The stimulus type is derived from the current rule and a product from either ear,
            // and set on the session before regeneration starts.
            var st = _FittingRuleManager.GetDefaultStimulusTypeFromRule(Session.TargetRule, Session.GetProductFromAnySide());
            Session.SetStimulusType(st);
            await SessionsHandler.ReGenerateTargetsAsync(EarSide.Both, shouldCreateFittingRule, applyTargetsToGain).ConfigureAwait(false);

            if (applyTargetsToGain)
            {
                await RestorePercentageGain(EarSide.Both);
            }

            // The event carries the session's current target rule as read at that moment, after
            // regeneration and any gain restore have finished.
            EventHandler.RaiseTargetRuleChanged(this, new EventArgs<RulePrefValue>(TargetRule));
        }

        /// <summary>
        /// Does nothing when the session percentage is P100. Otherwise each present product on the
        /// requested side gets the change from P100 to the session percentage; for Both with only a
        /// right product, only the right product gets the call.
        /// </summary>
        private async Task RestorePercentageGain(EarSide side)
        {
            if (Session.TargetPercentageValue != TargetPercentage.P100)
            {
                if (side.ContainsSide(EarSide.Left) && Session.LeftActiveProduct != null)
                {
                    await GainHandler.ApplyPercentageGain(Session.LeftActiveProduct, TargetPercentage.P100, Session.TargetPercentageValue);
                }

                if (side.ContainsSide(EarSide.Right) && Session.RightActiveProduct != null)
                {
                    await GainHandler.ApplyPercentageGain(Session.RightActiveProduct, TargetPercentage.P100, Session.TargetPercentageValue);
                }
            }
        }

        /// <inheritdoc />
        public bool IsCurrentFittingRuleAffectedByExperienceLevel()
        {
            // Returns true when either ear's rule info has one of six DSL v5.1 base types,
            // checking the right ear first; with no info on either ear the result is false.
            var rightInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Right);
            if (rightInfo != null)
            {
                if (rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51 || rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBandwidth || rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwFhm || rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwSf2 || rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwNear || rightInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwDist)
                {
                    return true;
                }
            }

            var leftInfo = _FittingRuleManager.GetFittingRuleInfo(EarSide.Left);
            if (leftInfo != null)
            {
                if (leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51 || leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBandwidth || leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwFhm || leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwSf2 || leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwNear || leftInfo.GetBaseTypeEnum() == FittingRuleTypes.DslV51ExtBwDist)
                {
                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public RulePrefValue GetTargetRule(FittingRuleTypes fittingRuleType, short fittingRuleCustom, CurveCollection customOffsets)
        {
            var rules = GetAllFittingRules();
            // The type is mapped first, so a pediatric type switched off by preference is handled
            // from here on as its older equivalent.
            fittingRuleType = MapPediatricFittingRule(fittingRuleType);
            var isPediatric = IsPediatric(fittingRuleType);

            NameID nameId = null;
            if (isPediatric)
            {
                // The rule list is narrowed only when a pediatric preference holds a custom value
                // whose id equals fittingRuleCustom. That rule's name is kept so it can be copied
                // onto the temporary rule generated below.
                var prefs = GetPediatricPrefs();

                // handle a case with custom porp target rule for which UI used to set the first radio button of porp rule
                // this is a bug on UI side, but we have to handle it here on bi side
                if (prefs != null && prefs.Count > 0)
                {
                    // find a custom pediatric target rule and try to apply it
                    RulePrefValue customRule = null;

                    foreach (var item in prefs)
                    {
                        customRule = item.Values.FirstOrDefault(prv => prv.Id == fittingRuleCustom.ToString()) as RulePrefValue;
                        if (customRule != null && customRule.IsCustom)
                        {
                            rules = new List<RulePrefValue> { customRule };
                            nameId = customRule.NameId;
                            break;
                        }
                    }
                }
            }


            // Null entries are filtered out so that the id lookup below cannot dereference a null
            // rule.
            if (rules != null && rules.Contains(null))
            {
                rules = rules.Where(r => r != null).ToList();
            }

            // The short is matched as invariant text against rule ids, so fittingRuleCustom 12
            // looks for the id "12".
            string customId = fittingRuleCustom.ToString(CultureInfo.InvariantCulture);

            RulePrefValue res = rules?.FirstOrDefault(r => r.Id == customId);

            // check if this is a temp custom rule
            if (res != null && res.IsCustom)
            {
                // if this is a permanent rule we have to validate if its offsets match
                if (res.Offsets == null || !res.Offsets.Equals(customOffsets))
                {
                    res = null;
                }
            }

            // check if we need to generate a temp rule
            if (res == null || (isPediatric && res.IsCustom))
            {
                res = GenerateTempTargetRuleAndUseIt(fittingRuleType, fittingRuleCustom, customOffsets);
                if (nameId != null)
                {
                    res.NameId = nameId;
                }
            }

            return res;
        }

        /// <inheritdoc />
        public short[] GetDSLv5Frequencies()
        {
            // Gives the DSL extended-bandwidth frequency set, the same one used for the default
            // correction curve.
            return FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth;
        }

        /// <inheritdoc />
        public RealEarMeasurementData GetRealEarMeasurementData(RemDataType dataType, EarSide side)
        {
            // Only RECD or REUG for a single ear is accepted; Unknown, None and Both throw before
            // the session is read.
            if (dataType == RemDataType.Unknown)
            {
                throw new ArgumentException("Specify RECD or REUG REM data type");
            }
            if (side == EarSide.None || side == EarSide.Both)
            {
                throw new ArgumentException("Specify right or left Ear Side");
            }

            RealEarMeasurementData data = null;
            if (dataType == RemDataType.RECD && side == EarSide.Left)
            {
                data = Session.RECDLeft;
            }
            else if (dataType == RemDataType.RECD && side == EarSide.Right)
            {
                data = Session.RECDRight;
            }
            else if (dataType == RemDataType.REUG && side == EarSide.Left)
            {
                data = Session.REUGLeft;
            }
            else if (dataType == RemDataType.REUG && side == EarSide.Right)
            {
                data = Session.REUGRight;
            }

            if (data != null)
            {
                // The estimate is attached to the session's own data object each time this is
                // called. When the session has no data for that ear and type, null is returned and
                // no estimate is computed.
                data.Estimated = GetEstimatedRealEarMeasurementCurve(side, dataType);
            }

            return data;
        }

        /// <inheritdoc />
        public AudiogramCurve GetAdultEquivalentHearingLoss(IAudiogram audiogram, AudiogramCurveType curveType, AidTypes hiStyle)
        {
            // Transducer, age and measurement type are taken from the session-backed properties,
            // so this overload uses the current pediatric audiogram inputs.
            return GetAdultEquivalentHearingLoss(audiogram, curveType, AudiogramTransducer, hiStyle, AgeInMonths, AudiogramMeasuredIn);
        }

        public AudiogramCurve GetAdultEquivalentHearingLoss(IAudiogram audiogram, AudiogramCurveType curveType, CyveZo.XPlatform.Common.Transducer transducer, AidTypes hiStyle, 
            short ageInMonths, CyveZo.XPlatform.Common.AudiometricMeasurement measuredIn)
        {
            return _FittingRuleManager.GetAdultEquivalentHearingLoss(audiogram, curveType, transducer, hiStyle, ageInMonths, measuredIn);
        }

        /// <inheritdoc />
        public DomainCurve GetEstimatedRealEarMeasurementCurve(EarSide side, RemDataType remDataType, Acoustic_Transform_Procedures transducer = Acoustic_Transform_Procedures.None)
        {
            // The estimate uses the rule for the requested ear, or the other ear's rule when that
            // one is missing.
            IFittingRule fittingRule = GetFittingRule(side);
            return _FittingRuleManager.GetEstimatedRealEarMeasurementCurve(remDataType, fittingRule, transducer);
        }

        /// <summary>
        /// Only Left or Right yields a rule; None or Both falls through both checks and returns
        /// null.
        /// </summary>
        private IFittingRule GetFittingRule(EarSide side)
        {
            IFittingRule fittingRule = null;

            if (side == EarSide.Left)
            {
                fittingRule = FittingRuleLeft ?? FittingRuleRight;
            }

            if (side == EarSide.Right)
            {
                fittingRule = FittingRuleRight ?? FittingRuleLeft;
            }

            return fittingRule;
        }

        private RulePrefValue GenerateTempTargetRuleAndUseIt(FittingRuleTypes baseFittingRuleType, short fittingRuleCustom, CurveCollection customOffsets)
        {
            // it occurs that if one pass the reference of customOffsets here, comparison of the different versions of the customOffsets 
            // brings true positive results even if the are made different. This way copy of the offsets is passed id order to bypass this.
            CurveCollection offsetsCopy = customOffsets.Clone() as CurveCollection;

            // the returned target rule is a temp that shouldn't be associated with the product
            RulePrefValue targetRule = _FittingRuleManager.CreateTempCustomRule(fittingRuleCustom, ((int)baseFittingRuleType).ToString(), offsetsCopy);

            // If the manager creates no temporary rule, the first listed rule with the same base
            // type is used, and the result is null when there is none.
            return targetRule ?? _FittingRuleManager.Rules.FirstOrDefault(r => r.GetBaseTypeEnum() == baseFittingRuleType);
        }

        /// <summary>
        /// Point i pairs frequency i with correction i from the DSL tables, so the correction table
        /// must have at least as many entries as the frequency table or indexing throws.
        /// </summary>
        private IDomainCurve GetDefaultABRCorrectionCurvenHLToeHL()
        {
            IList<IPoint> points = new List<IPoint>();

            for (int i = 0 ; i < FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth.Length ; i++)
            {
                points.Add(new DomainPoint(FittingRuleDSLConstants.DSLFrequenciesExtendedBandwidth[i], FittingRuleDSLConstants.NHLToEHLCorrectionsDBSPL[i]));
            }

            return new DomainCurve
                       {
                           CurvePoints = new System.Collections.ObjectModel.ObservableCollection<IPoint>(points)
                       };
        }

        /// <summary>
        /// Pediatric types are mapped back only while the preference flag is not true; a missing
        /// preference service also counts as not true. PorpV6 becomes PorpV5, DslV51ExtBwSf2
        /// becomes DslV51ExtBwFhm and DslV51ExtBwDist becomes DslV51ExtBwNear.
        /// </summary>
        private FittingRuleTypes MapPediatricFittingRule(FittingRuleTypes fittingRuleType)
        {
            if (IsPediatric(fittingRuleType))
            {
                if (_PreferenceService?.GetValue<bool>("FittingRulesPediatricsJallerix") != true)
                {
                    switch (fittingRuleType)
                    {
                        case FittingRuleTypes.PorpV6:
                            fittingRuleType = FittingRuleTypes.PorpV5;
                            break;
                        case FittingRuleTypes.DslV51ExtBwSf2:
                            fittingRuleType = FittingRuleTypes.DslV51ExtBwFhm;
                            break;
                        case FittingRuleTypes.DslV51ExtBwDist:
                            fittingRuleType = FittingRuleTypes.DslV51ExtBwNear;
                            break;
                    }
                }
            }

            return fittingRuleType;
        }

        /// <summary>
        /// Only these three types count as pediatric here, and they are exactly the ones
        /// MapPediatricFittingRule can replace.
        /// </summary>
        private bool IsPediatric(FittingRuleTypes fittingRuleType)
        {
            return fittingRuleType == FittingRuleTypes.PorpV6
                   || fittingRuleType == FittingRuleTypes.DslV51ExtBwSf2
                   || fittingRuleType == FittingRuleTypes.DslV51ExtBwDist;
        }

        #endregion Properties
    }
}
