/*
 * Registers two-way AutoMapper converters between the interface FittingDepth enum and
 * NAL.FittingDepth, pairing FullyOpen, SemiOccluded and FullyOccluded by matching names through
 * explicit switches.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class FittingDepthProfile : Profile
    {
        public FittingDepthProfile()
        {
            // Unlisted values throw AutoMapperMappingException, so extending either enum requires
            // a new arm here and in the reverse map.
            CreateMap<FittingDepth, NAL.FittingDepth>()
            .ConvertUsing((src, _) => src switch
            {
                FittingDepth.FullyOccluded => NAL.FittingDepth.FullyOccluded,
                FittingDepth.FullyOpen => NAL.FittingDepth.FullyOpen,
                FittingDepth.SemiOccluded => NAL.FittingDepth.SemiOccluded,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: FittingDepth.{src}")
            });
            // Reverse direction; its arms are the exact inverse of the forward map.
            CreateMap<NAL.FittingDepth, FittingDepth>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.FittingDepth.FullyOccluded => FittingDepth.FullyOccluded,
                NAL.FittingDepth.FullyOpen => FittingDepth.FullyOpen,
                NAL.FittingDepth.SemiOccluded => FittingDepth.SemiOccluded,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: FittingDepth.{src}")
            });
        }
    }
}
