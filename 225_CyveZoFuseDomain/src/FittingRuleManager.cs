using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FittingRules;
using CyveZo.Fuse.Library.StringService;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The session's prescription rules: the rules the TargetRule preference offers (with the
    /// custom ones made from them), and the rule of each ear, made for the session's rule from
    /// that ear's audiogram and the fitting-rule properties. A rule's target changes reach the
    /// programs of its ear through the side's events, unless target updates are suspended.
    /// </summary>
    public class FittingRuleManager
    {
        private readonly ISession _Session;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly Dictionary<EarSide, FittingRule> _FittingRules = new Dictionary<EarSide, FittingRule>();
        private bool _SuspendTargetUpdates;

        public FittingRuleManager(ISession session, IStringServiceManager stringServiceManager)
        {
            _Session = session;
            _StringServiceManager = stringServiceManager;
            DefaultPowerBandConfiguration = PowerBands.ThreePowerBands_506580;
            DefaultInputLevels = new List<InputLevels> { InputLevels.DB50, InputLevels.DB65, InputLevels.DB80 };
        }

        public event EventHandler TargetLeftUpdated;
        public event EventHandler TargetRightUpdated;
        public event EventHandler DisplayTargetLeftUpdated;
        public event EventHandler DisplayTargetRightUpdated;

        public PowerBands DefaultPowerBandConfiguration { get; set; }
        public List<InputLevels> DefaultInputLevels { get; set; }

        /// <summary>
        /// While set, the rules' target changes are not passed on; clearing it passes on one
        /// change for each ear that has a rule.
        /// </summary>
        public bool SuspendTargetUpdates
        {
            get { return _SuspendTargetUpdates; }
            set
            {
                _SuspendTargetUpdates = value;
                if (!value)
                {
                    foreach (EarSide side in _FittingRules.Keys.ToList())
                    {
                        RaiseTargetUpdated(side);
                        RaiseDisplayTargetUpdated(side);
                    }
                }
            }
        }

        public List<RulePreferenceValue> Rules
        {
            get
            {
                PreferenceEnum preference = _Session.FindPreference(PreferenceKeyNames.TargetRule) as PreferenceEnum;
                return preference == null ? new List<RulePreferenceValue>() : preference.Values.OfType<RulePreferenceValue>().ToList();
            }
        }

        public List<RulePreferenceValue> StandardRules
        {
            get { return Rules.Where(r => !r.IsCustom).ToList(); }
        }

        public List<RulePreferenceValue> CustomRules
        {
            get { return Rules.Where(r => r.IsCustom).ToList(); }
        }

        /// <summary>
        /// The rules a custom rule can start from.
        /// </summary>
        public List<RulePreferenceValue> CustomBaseRules
        {
            get { return StandardRules; }
        }

        /// <summary>
        /// A custom rule the session does not fit with can go.
        /// </summary>
        public bool IsRemovable(RulePreferenceValue rule)
        {
            return rule != null && rule.IsCustom && (_Session.TargetRule == null || _Session.TargetRule.ID != rule.ID);
        }

        /// <summary>
        /// A saved fitting's custom rule that the preferences do not hold yet is added, made from
        /// its base rule and the saved offsets.
        /// </summary>
        public RulePreferenceValue CreateTempCustomRuleIfNeeded(string ruleId, string baseTypeId, CurveCollection offsets)
        {
            RulePreferenceValue rule = Rules.Find(r => r.ID == ruleId);
            RulePreferenceValue baseRule = StandardRules.Find(r => r.ID == baseTypeId);
            PreferenceEnum preference = _Session.FindPreference(PreferenceKeyNames.TargetRule) as PreferenceEnum;
            if (rule != null || baseRule == null || preference == null || string.IsNullOrEmpty(ruleId))
            {
                return rule;
            }

            rule = new RulePreferenceValue(SourcePreference.Temp)
            {
                ID = ruleId,
                Name = baseRule.Name,
                Description = baseRule.Description,
                Type = baseRule.Type,
                Offsets = offsets ?? new CurveCollection(),
                SoftTargetCoefficient = baseRule.SoftTargetCoefficient,
                LoudTargetCoefficient = baseRule.LoudTargetCoefficient
            };
            preference.Values.Add(rule);
            return rule;
        }

        public RulePreferenceValue GetFittingRuleInfo(EarSide side)
        {
            return _Session.TargetRule;
        }

        /// <summary>
        /// Binaural correction belongs to NAL-NL2, or to every rule where the preferences say so.
        /// </summary>
        public bool CanApplyBinauralCorrection(RulePreferenceValue rule)
        {
            if (rule == null)
            {
                return false;
            }
            Preference allRules = _Session.FindPreference(PreferenceIDs.BinauralCorrectAllRules);
            return rule.Type == FittingRuleTypes.NAL_NL2 || rule.Type == FittingRuleTypes.NAL_NL2_Pediatric ||
                   (allRules != null && allRules.Value is bool && (bool)allRules.Value);
        }

        /// <summary>
        /// Makes the ear's rule for the session's rule and works out its targets; null where the
        /// ear has no audiogram or this source holds no such rule.
        /// </summary>
        public FittingRule CreateFittingRule(EarSide side)
        {
            ClearFittingRule(side);

            RulePreferenceValue info = _Session.TargetRule;
            Audiogram audiogram = _Session.Audiograms != null ? _Session.Audiograms[side] : null;
            Audiogram other = _Session.Audiograms != null ? _Session.Audiograms[side == EarSide.LEFT_EAR ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR] : null;
            if (info == null || audiogram == null)
            {
                return null;
            }

            FittingRule rule = NewRule(info.Type, audiogram, other);
            if (rule == null)
            {
                return null;
            }

            FittingRuleProperties properties = _Session.FittingRuleProperties;
            if (properties != null)
            {
                rule.Depth = properties.Depth;
                rule.Gender = properties.Gender;
                rule.AidQuantity = properties.Fitting;
                rule.Limiting = properties.Limits;
                rule.Orientation = properties.Orientation;
                rule.MicPosition = properties.MicDirection;
                rule.Channels = properties.Channels;
                rule.LanguageOption = properties.LanguageOption;
                rule.AgeInMonths = properties.AgeInMonth;
            }

            ExperienceLevels experience;
            if (_Session.Patient != null && _Session.Patient.ExperienceLevel != null &&
                Enum.TryParse(_Session.Patient.ExperienceLevel.ID, out experience))
            {
                rule.ExperienceLevel = experience;
            }

            rule.SoftTargetCoefficient = info.SoftTargetCoefficient;
            rule.LoudTargetCoefficient = info.LoudTargetCoefficient;
            rule.AudiogramTransducer = _Session.AudiogramTransducer;
            rule.MeasuredIn = _Session.AudiogramMeasuredIn;
            rule.Percentage = _Session.TargetPercentageValue;
            rule.CurveConfig = DefaultPowerBandConfiguration;
            rule.SetInputLevels(new List<InputLevels>(DefaultInputLevels));
            if (info.IsCustom && info.Offsets != null)
            {
                rule.SetCustomRuleOffsets(info.Offsets);
            }
            rule.SetStimulusType(_Session.StimulusType);
            CouplerTypes coupler;
            if (_Session.CouplerType != null && Enum.TryParse(_Session.CouplerType.ID, out coupler))
            {
                rule.SetCouplerType(coupler);
            }
            rule.Process();

            rule.TargetUpdated += (sender, e) => RaiseTargetUpdated(side);
            rule.DisplayTargetUpdated += (sender, e) => RaiseDisplayTargetUpdated(side);
            _FittingRules[side] = rule;
            return rule;
        }

        /// <summary>
        /// The ear's targets at those input levels.
        /// </summary>
        public CurveCollection GetTargets(EarSide side, List<InputLevels> inputLevels)
        {
            CurveCollection targets = new CurveCollection();
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule) && rule != null)
            {
                CurveCollection all = rule.GetTargets(CurveCompressionMode.WDRC);
                foreach (InputLevels level in inputLevels)
                {
                    SysCurve curve = all != null ? all.GetCurveByInputLevel(level) : null;
                    if (curve != null)
                    {
                        targets.Add(curve.Clone());
                    }
                }
            }
            return targets;
        }

        public void SetStimulusType(EarSide side, StimulusTypes type)
        {
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule) && rule != null)
            {
                rule.SetStimulusType(type);
            }
        }

        public void SetCouplerType(EarSide side, CouplerTypes couplerType, bool forceRefresh = false)
        {
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule) && rule != null)
            {
                rule.SetCouplerType(couplerType, forceRefresh);
            }
        }

        public void ApplyCouplerCorrection(EarSide side, ref CurveCollection curves, SysCurve deviceCorfig)
        {
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule) && rule != null)
            {
                rule.ApplyCouplerCorrection(ref curves, deviceCorfig);
            }
        }

        public void ApplySpeechWeightedNoiseOffsets(EarSide side, ref CurveCollection curves)
        {
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule) && rule != null)
            {
                rule.ApplySpeechWeightedNoiseOffsets(ref curves);
            }
        }

        public void ClearFittingRule(EarSide side)
        {
            FittingRule rule;
            if (_FittingRules.TryGetValue(side, out rule))
            {
                _FittingRules.Remove(side);
                if (rule != null)
                {
                    rule.Dispose();
                }
            }
        }

        private static FittingRule NewRule(FittingRuleTypes type, Audiogram audiogram, Audiogram other)
        {
            switch (type)
            {
                case FittingRuleTypes.NAL:
                    return new NAL(audiogram);
                case FittingRuleTypes.NAL_RP:
                    return new NAL_RP(audiogram);
                case FittingRuleTypes.DSL:
                    return new DSL(audiogram);
                case FittingRuleTypes.NAL_NL2:
                    return new NAL_NL2(audiogram, other);
                case FittingRuleTypes.NAL_NL2_Pediatric:
                    return new NAL_NL2(audiogram, other, AdultChild.Child);
                case FittingRuleTypes.DSLV5_Adult:
                    return new DSLv5(audiogram, AdultChild.Adult);
                case FittingRuleTypes.DSLV5_Pediatric:
                    return new DSLv5(audiogram, AdultChild.Child);
                default:
                    // AudioPlus and BAFA: no rule of this source computes them.
                    return null;
            }
        }

        private void RaiseTargetUpdated(EarSide side)
        {
            EventHandler handler = side == EarSide.LEFT_EAR ? TargetLeftUpdated : TargetRightUpdated;
            if (!SuspendTargetUpdates && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void RaiseDisplayTargetUpdated(EarSide side)
        {
            EventHandler handler = side == EarSide.LEFT_EAR ? DisplayTargetLeftUpdated : DisplayTargetRightUpdated;
            if (!SuspendTargetUpdates && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
