/*
 * Builds NALNL3.TargetParameters from the caller's input levels and options. Compression speed and
 * stimulus type are converted to NALNL3 enums through the supplied AutoMapper instance, while
 * module and threshold pass through unchanged, defaulting to Full and 52.0.
 */
using AutoMapper;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions;

internal static class TargetParametersExtensions
{
    internal static NALNL3.TargetParameters CreateTargetParameters(this IMapper mapper, double[] levels, NALNL3.NL3Module module = NALNL3.NL3Module.Full,
        CompressionSpeed compressionSpeed = CompressionSpeed.Custom, double compressionThreshold = 52.0,
        StimulusTypes inputSignalType = StimulusTypes.Speech)
    {
        return new NALNL3.TargetParameters(levels, module, mapper.Map<NALNL3.CompressionSpeed>(compressionSpeed),
            compressionThreshold, mapper.Map<NALNL3.InputSignalType>(inputSignalType));
    }
}
