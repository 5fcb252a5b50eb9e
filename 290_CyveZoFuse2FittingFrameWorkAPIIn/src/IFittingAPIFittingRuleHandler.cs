using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;

namespace CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces
{
    /// <summary>
    /// API interface that handles the fitting rule implementations
    /// </summary>
    public interface IFittingAPIFittingRuleHandler
    {
        /// <summary>
        /// Gets or sets MPO flag.
        /// </summary>
        Limits Limit { get; set; }

        /// <summary>
        /// Gets or sets micophone direction/orientation.
        /// </summary>
        MicPositions MicDirection { get; set; }

        /// <summary>
        /// Gets or sets Aid orientation.
        /// </summary>
        Orientations Orientation { get; set; }

        /// <summary>
        /// Gets or sets the channels.
        /// </summary>
        /// <value>
        /// The channels.
        /// </value>
        short Channels { get; set; }

        /// <summary>
        /// Gets or sets the NAL NL2 param gender.
        /// </summary>
        /// <value>
        /// The NAL NL2 param gender.
        /// </value>
        NAL_Gender NAL_NL2ParamGender { get; set; }

        /// <summary>
        /// Gets or sets the depth.
        /// </summary>
        /// <value>
        /// The depth.
        /// </value>
        FittingDepth Depth { get; set; }

        /// <summary>
        /// Gets or sets the language option.
        /// </summary>
        /// <value>
        /// The language option.
        /// </value>
        NAL_Language LanguageOption { get; set; }

        /// <summary>
        /// Gets or sets the aid quantity.
        /// </summary>
        /// <value>
        /// The aid quantity.
        /// </value>
        AidQuantities AidQuantity { get; set; }

        /// <summary>
        /// Gets or sets the method by which the Audiogram was measured
        /// </summary>
        /// <value>
        /// The audiogram measurement method.
        /// </value>
        MeasurementMethod AudiogramMeasurementMethod { get; set; }

        /// <summary>
        /// Gets or sets the audiogram transducer.
        /// </summary>
        /// <value>
        /// The audiogram transducer.
        /// </value>
        Transducer AudiogramTransducer { get; set; }

        /// <summary>
        /// Gets or sets the warping type for the input audiogram.
        /// </summary>
        AudiometricMeasurement AudiogramMeasuredIn { get; set; }

        /// <summary>
        /// Gets the nHL to eHL curve.
        /// </summary>
        /// <value>
        /// The curve nHL to eHL.
        /// </value>
        IDomainCurve CurvenHLToeHL { get; }

        /// <summary>
        /// Gets the default curven HL to eHL (for gain calculations).
        /// </summary>
        /// <value>
        /// The default curven HL to e HL.
        /// </value>
        IDomainCurve DefaultCurvenHLToeHL { get; }

        /// <summary>
        /// Gets or sets the target rule.
        /// </summary>
        /// <value>
        /// The target rule.
        /// </value>
        RulePrefValue TargetRule { get; set; }

        /// <summary>
        /// Update the current custom rule before saving or calculating anything
        /// </summary>
        void UpdateCurrentCustomTargetRule();

        /// <summary>
        /// Adds a custom fitting rule based on the current general fitting rule.
        /// </summary>
        /// <returns>The newly created RulePrefValue</returns>
        Task<RulePrefValue> AddNewCustomFittingRuleAsync(string ruleName, FittingRuleTypes baseFittingRule, CurveCollection offsets);

        /// <summary>
        /// Deletes a custom fitting rule
        /// </summary>
        void DeleteCustomFittingRule(string customFittingRuleID);

        /// <summary>
        /// Updates a custom fitting rule
        /// </summary>
        Task UpdateCustomFittingRuleAsync(string customFittingRuleID, CurveCollection offsets, FittingRuleTypes baseType);

        /// <summary>
        /// Checks if it is possible to delete the custom fitting rule.
        /// </summary>
        bool CanDeleteCustomFittingRule(string customFittingRuleID);

        /// <summary>
        /// Lets callers check whether a binaural correction is allowed before applying one; it
        /// takes no side, so the answer covers the whole fitting.
        /// </summary>
        bool CanApplyBinauralCorrection();

        /// <summary>
        /// Enforces regeneration of the default gain and target curves
        /// using the current settings
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="recalcGains">Indicates whether gains should be recalculated</param>
        Task RegenerateTargetsAsync(EarSide side, bool recalcGains);

        /// <summary>
        /// Updates the NAL NL parameters.
        /// </summary>
        void UpdateNalNlParameters();

        /// <summary>
        /// Update the DSL v5 parameters to use in the rule.
        /// </summary>
        Task UpdateDSLv5Parameters(IDomainCurve domainCurve);

        /// <summary>
        /// Update the DSL v5 parameters to use in the rule.
        /// </summary>
        Task UpdateDSLv5Parameters(bool applyTargetsToGain);

        /// <summary>
        /// Gets all selectable fitting rules
        /// </summary>
        List<RulePrefValue> GetAllFittingRules();

        /// <summary>
        /// Gets all custom fitting rules
        /// </summary>
        List<RulePrefValue> GetCustomFittingRules();

        /// <summary>
        /// Determines whether the rule is a temporary one.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <returns>yes or no</returns>
        bool IsTempCustomFittingRule(string rule);

        /// <summary>
        /// Returns the rules that a new custom rule may be based on, which can differ from the full
        /// list given by GetAllFittingRules.
        /// </summary>
        List<RulePrefValue> GetCustomBaseFittingRules();

        /// <summary>
        /// Returns only the rules offered for pediatric fitting, as a separate list from the
        /// general and custom ones.
        /// </summary>
        List<RulePrefValue> GetPediatricFittingRules();

        /// <summary>
        /// True when the current target rule depends on the user's experience level, so targets may
        /// need regenerating when that level changes.
        /// </summary>
        bool IsCurrentFittingRuleAffectedByExperienceLevel();

        /// <summary>
        /// Builds a rule value from a rule type, a custom index and custom offsets without changing
        /// TargetRule.
        /// </summary>
        RulePrefValue GetTargetRule(FittingRuleTypes fittingRuleType, short fittingRuleCustom, CurveCollection customOffsets);

        /// <summary>
        /// Returns the DSLv5 frequencies
        /// </summary>
        short[] GetDSLv5Frequencies();

        /// <summary>
        /// Reads real-ear measurement data of the requested kind for one ear.
        /// </summary>
        RealEarMeasurementData GetRealEarMeasurementData(RemDataType dataType, EarSide side);
        /// <summary>
        /// The short overload takes no transducer, age or measurement unit, so it must supply those
        /// itself; use the long overload when they are known.
        /// </summary>
        AudiogramCurve GetAdultEquivalentHearingLoss(IAudiogram audiogram, AudiogramCurveType curveType, CyveZo.XPlatform.Common.AidTypes hiStyle);
        AudiogramCurve GetAdultEquivalentHearingLoss(IAudiogram audiogram, AudiogramCurveType curveType, Transducer transducer, CyveZo.XPlatform.Common.AidTypes hiStyle, short ageInMonths, AudiometricMeasurement measuredIn);
        /// <summary>
        /// The transducer defaults to DEFAULT, so callers whose audiogram came from another
        /// transducer must pass it explicitly.
        /// </summary>
        DomainCurve GetEstimatedRealEarMeasurementCurve(EarSide side, RemDataType dataType, Acoustic_Transform_Procedures transducer = Acoustic_Transform_Procedures.None);
        /// <summary>
        /// Applies the real-ear measurement for one ear to the fitting.
        /// </summary>
        void ApplyRealEarMeasurement(EarSide side);
        string GetTargetRuleName();
        /// <summary>
        /// True when switching from the old to the new rule changes the speech targets, so callers
        /// can skip regeneration when it returns false.
        /// </summary>
        bool HasTargetRuleForSpeechTargetsChanged(RulePrefValue oldRulePrerence, RulePrefValue newRulePrerence);
        /// <summary>
        /// Writes the current fitting rule to a file asynchronously; callers should await it before
        /// relying on the file.
        /// </summary>
        Task SaveFittingRuleToFile();
    }
}
