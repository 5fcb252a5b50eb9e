using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.FittingRules.Proprietary;
using CyveZo.XPlatform.FittingRules.ThirdParty;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Manages the fitting rules of a session: the list of target rules from the "TargetRule"
    /// preference, the session's target rule, and one fitting rule per ear built from it on request.
    /// </summary>
    internal class FittingRuleManager : IFittingRuleManager
    {
        private const short FirstCustomRuleId = 3008;
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly IPreferenceService _PreferenceService;
        private readonly Dictionary<EarSide, IFittingRule> _FittingRules = new Dictionary<EarSide, IFittingRule>();
        private readonly Dictionary<EarSide, CouplerTypes> _CouplerTypes = new Dictionary<EarSide, CouplerTypes>();
        private readonly Dictionary<EarSide, StimulusTypes> _StimulusTypes = new Dictionary<EarSide, StimulusTypes>();
        private readonly Dictionary<EarSide, FrequencySet> _FrequencySets = new Dictionary<EarSide, FrequencySet>();
        private readonly HashSet<string> _TempCustomRuleIds = new HashSet<string>();
        private RulePrefValue _SessionTargetRule;

        public FittingRuleManager(ISession session, IStringServiceManager stringServiceManager, PowerBands defaultPowerBandConfiguration, IPreferenceService preferenceService)
        {
            _Session = session;
            _StringServiceManager = stringServiceManager;
            DefaultPowerBandConfiguration = defaultPowerBandConfiguration;
            _PreferenceService = preferenceService;
            InitializeList();
        }

        public PowerBands DefaultPowerBandConfiguration { get; set; }

        /// <summary>
        /// Every target rule, standard and custom, as the "TargetRule" preference lists them.
        /// </summary>
        public List<RulePrefValue> Rules { get; private set; } = new List<RulePrefValue>();

        public Preference TargetRulePreference => _PreferenceService?.GetPreference("TargetRule");

        public void InitializeList()
        {
            Rules = TargetRulePreference?.Values?.Select(v => v as RulePrefValue ?? new RulePrefValue(v)).ToList() ?? new List<RulePrefValue>();
        }

        public void InitializeSessionFittingRule(RulePrefValue targetRule)
        {
            _SessionTargetRule = targetRule;
            ClearFittingRule(EarSide.Left);
            ClearFittingRule(EarSide.Right);
        }

        public void SetCurrentFittingRule(RulePrefValue targetRule)
        {
            InitializeSessionFittingRule(targetRule);
        }

        public void InitializeDefaultTargetRule(IProduct product)
        {
            if (product != null)
            {
                _FrequencySets[EarSide.Left] = product.FrequencySet;
                _FrequencySets[EarSide.Right] = product.FrequencySet;
            }

            ReInitializeDefaultTargetRule();
        }

        /// <summary>
        /// The default rule is the one the preference selects (the pediatric one for a pediatric
        /// fitting), else the first standard rule; it becomes the session's target rule.
        /// </summary>
        public void ReInitializeDefaultTargetRule()
        {
            var preference = (_Session as Session)?.IsPediatricFitting == true ? _PreferenceService?.GetPreference("PediatricTargetRule") : null;
            preference = preference ?? TargetRulePreference;
            RulePrefValue rule = Rules.FirstOrDefault(r => r.Id == preference?.Value) ?? Rules.FirstOrDefault(r => !r.IsCustom);
            if (_Session != null)
                _Session.TargetRule = rule;
            InitializeSessionFittingRule(rule);
        }

        public RulePrefValue GetFittingRuleInfo(EarSide side)
        {
            return _SessionTargetRule;
        }

        /// <summary>
        /// Rules whose info was marked dirty are dropped, to be rebuilt with the new parameters.
        /// </summary>
        public void Update()
        {
            if (_SessionTargetRule?.IsDirty == true)
            {
                ClearFittingRule(EarSide.Left);
                ClearFittingRule(EarSide.Right);
                _SessionTargetRule.IsDirty = false;
            }
        }

        public IFittingRule CreateFittingRule(EarSide side)
        {
            if (!side.IsMonaural() || _SessionTargetRule == null)
                return null;

            _Session.Audiograms.TryGetValue(side, out Audiogram source);
            _Session.Audiograms.TryGetValue(side.ReturnOppositeSide(), out Audiogram otherSide);
            IFittingRule rule = CreateRule(_SessionTargetRule.GetBaseTypeEnum(), source, otherSide, _FrequencySets.TryGetValue(side, out var frequencySet) ? frequencySet : FrequencySet.Basic);

            if (rule is FittingRule fittingRule)
            {
                fittingRule.CurveConfig = DefaultPowerBandConfiguration;
                fittingRule.UseBoneConduction = _Session.UseBoneConduction;
                fittingRule.UseUCL = _Session.UseUCL;
                fittingRule.AudiogramTransducer = _Session.AudiogramTransducer;
                fittingRule.MeasuredIn = _Session.AudiogramMeasuredIn;
                fittingRule.AidQuantity = _Session.AidQuantity;
                fittingRule.SetStimulusType(_StimulusTypes.TryGetValue(side, out var stimulusType) ? stimulusType : _Session.StimulusType);
                fittingRule.SetCouplerType(_CouplerTypes.TryGetValue(side, out var couplerType) ? couplerType : _Session.CouplerType);
                if (_SessionTargetRule.IsCustom)
                    fittingRule.SetCustomRuleOffsets(_SessionTargetRule.Offsets);
            }

            ApplyRealEarMeasurement(side, rule, true);
            _FittingRules[side] = rule;
            return rule;
        }

        public void ClearFittingRule(EarSide side)
        {
            // Programs may still hold the rule, so it is only let go here.
            _FittingRules.Remove(side);
        }

        public CurveCollection GetTargets(EarSide side)
        {
            return GetFittingRule(side)?.GetTargets();
        }

        public CurveCollection GetTargets(CurveCollection target, EarSide side)
        {
            var product = _Session.GetActiveProduct(side);
            return ApplySpeechWeightedNoiseOffsets(side, ApplyCouplerCorrection(side, target, product?.CouplerCorfig));
        }

        public Task ReGenerateTargetsAsync(EarSide side)
        {
            return Task.Run(() => ReGenerateTargets(side));
        }

        public void ReGenerateTargets(EarSide side)
        {
            GetFittingRule(side)?.Process();
        }

        public CurveCollection ApplyCouplerCorrection(EarSide side, CurveCollection curveToCorrect, DomainCurve deviceCorfig)
        {
            var corrected = curveToCorrect?.Clone() as CurveCollection;
            if (corrected != null && GetFittingRule(side) is FittingRule rule)
                rule.ApplyCouplerCorrection(ref corrected, deviceCorfig, _CouplerTypes.TryGetValue(side, out var couplerType) ? couplerType : _Session.CouplerType);
            return corrected;
        }

        public CurveCollection Get2ccCouplerCorrection(EarSide side)
        {
            return (GetFittingRule(side) as FittingRule)?.CorfigCorrection;
        }

        public CurveCollection ApplySpeechWeightedNoiseOffsets(EarSide side, CurveCollection curve)
        {
            var corrected = curve?.Clone() as CurveCollection;
            if (corrected != null && GetFittingRule(side) is FittingRule rule)
                rule.ApplySpeechWeightedNoiseOffsets(ref corrected);
            return corrected;
        }

        public void SetCouplerType(EarSide side, CouplerTypes couplerType)
        {
            _CouplerTypes[side] = couplerType;
            (FindFittingRule(side) as FittingRule)?.SetCouplerType(couplerType);
        }

        public void SetStimulusType(EarSide side, StimulusTypes stimulusType)
        {
            _StimulusTypes[side] = stimulusType;
            (FindFittingRule(side) as FittingRule)?.SetStimulusType(stimulusType);
        }

        public void SetFrequencySet(EarSide side, FrequencySet frequencySet)
        {
            foreach (EarSide ear in new[] { EarSide.Left, EarSide.Right }.Where(s => side.ContainsSide(s)))
            {
                // A rule takes its frequency set when it is built, so it is rebuilt upon request.
                _FrequencySets[ear] = frequencySet;
                ClearFittingRule(ear);
            }
        }

        public void ApplyRealEarMeasurement(EarSide side, IFittingRule rule, bool bProcess = false)
        {
            if (rule is ThirdPartyFittingRule thirdPartyRule)
            {
                thirdPartyRule.RECD = side == EarSide.Left ? _Session.RECDLeft : _Session.RECDRight;
                thirdPartyRule.REUG = side == EarSide.Left ? _Session.REUGLeft : _Session.REUGRight;
            }

            if (bProcess)
                rule?.Process();
        }

        public short GenerateID()
        {
            short id = FirstCustomRuleId;
            while (Rules.Any(r => r.Id == id.ToString()))
                id++;
            return id;
        }

        public string GenerateNewCustomRuleID(short ruleId = -1)
        {
            if (ruleId >= 0 && !Rules.Any(r => r.Id == ruleId.ToString()))
                return ruleId.ToString();
            return GenerateID().ToString();
        }

        /// <summary>
        /// Puts the rule into the "TargetRule" preference, replacing the value of the same id.
        /// </summary>
        public void AddFittingRuleToPreference(RulePrefValue rule)
        {
            var preference = TargetRulePreference;
            if (preference == null || rule == null)
                return;

            preference.Values?.RemoveAll(v => v.Id == rule.Id);
            preference.AddPreferenceValue(rule);
        }

        public bool IsTempCustomFittingRule(string ruleId)
        {
            return ruleId != null && _TempCustomRuleIds.Contains(ruleId);
        }

        /// <summary>
        /// A custom rule that is used for the session only (it is not put into the preference).
        /// Returns null when the base type names no fitting rule.
        /// </summary>
        public RulePrefValue CreateTempCustomRule(short ruleId, string baseTypeId, CurveCollection offsets)
        {
            if (!Enum.TryParse(baseTypeId, out FittingRuleTypes baseType) || !Enum.IsDefined(typeof(FittingRuleTypes), baseType))
                return null;

            var rule = Rules.FirstOrDefault(r => r.Id == ruleId.ToString() && IsTempCustomFittingRule(r.Id));
            if (rule == null)
            {
                var baseRule = Rules.FirstOrDefault(r => !r.IsCustom && r.Id == baseType.ToString());
                rule = new RulePrefValue
                {
                    Type = "RulePreference",
                    Id = GenerateNewCustomRuleID(ruleId),
                    NameId = new NameID { DefaultValue = GetTargetRuleName(baseRule) ?? baseType.ToString() },
                    BaseType = baseType.ToString()
                };
                Rules.Add(rule);
                _TempCustomRuleIds.Add(rule.Id);
            }

            rule.BaseType = baseType.ToString();
            rule.Offsets = offsets;
            return rule;
        }

        public AudiogramCurve GetAdultEquivalentHearingLoss(IAudiogram audiogram, AudiogramCurveType curveType, Transducer transducer, AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn)
        {
            return DSLv5.GetAdultEquivalentHearingLoss(audiogram as Audiogram, curveType, transducer, hiStyle, ageInMonths, measuredIn);
        }

        public DomainCurve GetEstimatedRealEarMeasurementCurve(RemDataType remDataType, IFittingRule fittingRule, Acoustic_Transform_Procedures transducer = Acoustic_Transform_Procedures.None)
        {
            return DSLv5.GetEstimatedRealEarMeasurementCurve(remDataType, (short)((fittingRule as FittingRule)?.AgeInMonths ?? 0), transducer);
        }

        public StimulusTypes GetDefaultStimulusTypeFromRule(RulePrefValue targetRule, IProduct product)
        {
            return CanFittingRuleSupportSpeechTargets(targetRule) && ShouldUseSpeechStimulus(product) ? StimulusTypes.Speech : StimulusTypes.PureTone;
        }

        public bool CanFittingRuleSupportSpeechTargets(RulePrefValue targetRule)
        {
            if (targetRule?.BaseType == null)
                return false;

            var rule = CreateRule(targetRule.GetBaseTypeEnum(), null, null, FrequencySet.Basic);
            bool canSupport = rule.CanFittingRuleSupportSpeechTargets;
            (rule as IDisposable)?.Dispose();
            return canSupport;
        }

        /// <summary>
        /// A platform supports speech targets when the session holds speech-weighted offsets for it.
        /// </summary>
        public bool CanPlatformSupportSpeechTargets(IProduct product)
        {
            return product != null && _Session.SpeechWeightedOffsets?.ContainsKey(product.AlgoPackage) == true;
        }

        public bool ShouldUseSpeechStimulus(IProduct product)
        {
            return CanPlatformSupportSpeechTargets(product);
        }

        public string GetTargetRuleName(RulePrefValue targetRule)
        {
            if (targetRule == null)
                return null;

            string name = targetRule.NameId?.Id != null ? _StringServiceManager?.GetStringValueByID(targetRule.NameId.Id) : null;
            return string.IsNullOrEmpty(name) ? targetRule.NameId?.DefaultValue ?? targetRule.ToString() : name;
        }

        public bool HasTargetRuleForSpeechTargetsChanged(RulePrefValue oldRulePrerence, RulePrefValue newRulePrerence)
        {
            return CanFittingRuleSupportSpeechTargets(oldRulePrerence) != CanFittingRuleSupportSpeechTargets(newRulePrerence);
        }

        private IFittingRule FindFittingRule(EarSide side)
        {
            return _FittingRules.TryGetValue(side, out var rule) ? rule : null;
        }

        private IFittingRule GetFittingRule(EarSide side)
        {
            return FindFittingRule(side) ?? CreateFittingRule(side);
        }

        /// <summary>
        /// The rule that computes the targets of a rule type: NAL, NAL-NL2 and DSL v5 for their
        /// types, BAFA for the BF types, AudiogramPlus for the program's own prescriptions.
        /// </summary>
        private IFittingRule CreateRule(FittingRuleTypes ruleType, Audiogram source, Audiogram otherSide, FrequencySet frequencySet)
        {
            switch (ruleType)
            {
                case FittingRuleTypes.NalNl1:
                    return new NAL(source, frequencySet);
                case FittingRuleTypes.NalNl2:
                case FittingRuleTypes.NalNl2Ns:
                case FittingRuleTypes.NalPediatric:
                    return new NAL_NL2(source, otherSide, ruleType == FittingRuleTypes.NalPediatric ? AdultChild.Child : _Session?.NAL_NL2ClientType ?? AdultChild.Adult, frequencySet);
                case FittingRuleTypes.DslV51:
                case FittingRuleTypes.DslV51ExtBandwidth:
                case FittingRuleTypes.DslV51ExtBwFhm:
                case FittingRuleTypes.DslV51ExtBwSf2:
                case FittingRuleTypes.DslV51ExtBwNear:
                case FittingRuleTypes.DslV51ExtBwDist:
                    return new DSLv5(source, _Session?.NAL_NL2ClientType ?? AdultChild.Adult, frequencySet, _Session?.CurvenHLToeHL as DomainCurve);
                case FittingRuleTypes.BFLLL:
                case FittingRuleTypes.BFULL:
                    return new BAFA(source, frequencySet);
                default:
                    return new AudiogramPlus(source, frequencySet);
            }
        }
    }
}
