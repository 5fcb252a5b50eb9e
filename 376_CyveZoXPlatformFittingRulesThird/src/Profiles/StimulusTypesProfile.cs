/*
 * Registers two-way AutoMapper converters between StimulusTypes and NAL.InputSignalType, covering
 * only the 65 dB and 80 dB noise stimuli.
 */
using AutoMapper;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class StimulusTypesProfile : Profile
    {
        public StimulusTypesProfile()
        {
            // Only Noise65dB and Noise80dB have arms; any other StimulusTypes value falls to the
            // discard arm and throws AutoMapperMappingException.
            CreateMap<StimulusTypes, NAL.InputSignalType>()
            .ConvertUsing((src, _) => src switch
            {
                StimulusTypes.Noise65dB => NAL.InputSignalType.Noise65dB,
                StimulusTypes.Noise80dB => NAL.InputSignalType.Noise80dB,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: StimulusTypes.{src}")
            });
            // Reverse table with the same two members.
            CreateMap<NAL.InputSignalType, StimulusTypes>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.InputSignalType.Noise65dB => StimulusTypes.Noise65dB,
                NAL.InputSignalType.Noise80dB => StimulusTypes.Noise80dB,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: InputSignalType.{src}")
            });
        }
    }
}
