/*
 * Exposes, mostly as read-only properties, the curves and identity of one program on one ear side.
 * These include gain, response, target, MPO and MSG curves, Satisfy start and current snapshots,
 * and the program's index, name and features. Only Linked and IsAutorelated have setters.
 */
using System.Collections.Generic;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.Domain.Interfaces
{
    public interface IUIProgram
    {
        short Linked { get; set; }

        EarSide Side { get; }

        DomainCurve CompressionRatio { get; }

        CurveCollection Gains { get; }

        // "Before" satisfy user clicks the button, equals the current gains, but same time as the "Initial" fitting occured
        CurveCollection InitialGains { get; }

        CurveCollection Responses { get; }

        CurveCollection ResponsesdbSPL { get; }

        CurveCollection DisplayTargets { get; }

        CurveCollection DisplayTargetsdbSPL { get; }

        IAudiogramCurve DisplayAudiogramdbSPL { get; }

        CurveCollection GainsFromApp { get; }

        CurveCollection GainOffsetsFromApp { get; }

        DomainCurve MPO { get; }

        DomainCurve DisplayTargetMPO { get; }

        DomainCurve DisplayMaxMPO { get; }

        DomainCurve DisplayMPO { get; }

        CurveCollection DisplayMaximumGains { get; }

        /// <summary>
        /// Satisfy curves come in start and current pairs for gains, compression ratio and
        /// responses, with a separate initial start gain set.
        /// </summary>
        CurveCollection SatisfyInitialStartGains { get; }

        CurveCollection SatisfyStartGains { get; }

        CurveCollection SatisfyCurrentGains { get; }

        DomainCurve SatisfyStartCR { get; }

        DomainCurve SatisfyCurrentCR { get; }

        CurveCollection SatisfyCurrentdbSPL { get; }

        CurveCollection SatisfyCurrentResponses { get; }

        CurveCollection SatisfyStartResponses { get; }

        DomainCurve TsgOutPutCurveInDBSPL { get; }

        DomainCurve TsgOutputCurveInHL { get; }

        DomainCurve MSGCurve { get; }
        DomainCurve DisplayMSGCurve { get; }

        /// <summary>
        /// Whether the MSG curve is shown is its own flag, not implied by what the MSG curve
        /// getters return.
        /// </summary>
        bool ShowMSGCurve { get; }

        DomainCurve DisplayMSGClampingCurve { get; }


        string DisplayName
        { get; }

        bool IsAutorelated { get; set; }

        bool IsDAIProgram { get; }

        int ProgramIndex { get; }

        int ProgramDisplayNameLength { get; }

        short EnvironmentId { get; }
        List<IFeature> Features { get; }

        /// <summary>
        /// The parameter is optional and defaults to false, so callers may omit it.
        /// </summary>
        bool IsGainClampingEnabled(bool clampingCurveVisibility = false);
    }
}
