using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.XPlatform.FittingRules.Interfaces
{
    /// <summary>
    /// A fitting rule: computes the targets of one ear from its audiogram.
    /// </summary>
    public interface IFittingRule
    {
        Audiogram Source { get; set; }

        Audiogram OtherSideSource { get; set; }

        StimulusTypes StimulsType { get; set; }

        TargetTypes TargetType { get; set; }

        ExperienceLevels ExperienceLevel { get; set; }

        bool UseFirstFitOffsets { get; set; }

        bool CanPlatformSupportSpeechTargets { get; set; }

        bool CanFittingRuleSupportSpeechTargets { get; }

        bool UsesSpeechTargets { get; }

        CurveCollection PureToneTargets { get; set; }

        CurveCollection SpeechTargets { get; set; }

        CurveCollection AidedGainCurves { get; set; }

        /// <summary>
        /// Computes the targets.
        /// </summary>
        void Process();

        /// <summary>
        /// The targets for the stimulus in use.
        /// </summary>
        CurveCollection GetTargets();

        CurveCollection GetTargets(CurveCompressionMode compMode);

        DomainCurve MPO { get; }

        CurveCollection RearTargetsOffsets { get; }

        DomainCurve CouplerMPOOffsets { get; }

        bool ShouldApply3rdPartyCORFIGOffset();

        CurveCollection Calculate3rdPartyCORFIGOffset(DomainCurve twoccCouplerCorfig);

        CurveCollection ConvertSpeechAndPureTone(ref CurveCollection curveOffsets, PowerBands powerBands, int sign);
    }
}
