/*
 * Registers two-way AutoMapper converters between NAL_Tubing and NAL.Tubing, pairing the six
 * tubing styles by identical names through explicit switches rather than AutoMapper's default enum
 * conversion.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class TubingProfile : Profile
    {
        public TubingProfile()
        {
            // Double, Slim, Angled, MixedSlim, Ring and Short each map to the same-named NAL
            // member; any other value throws AutoMapperMappingException.
            CreateMap<NAL_Tubing, NAL.Tubing>()
            .ConvertUsing((src, _) => src switch
            {
                NAL_Tubing.Double => NAL.Tubing.Double,
                NAL_Tubing.Slim => NAL.Tubing.Slim,
                NAL_Tubing.Angled => NAL.Tubing.Angled,
                NAL_Tubing.MixedSlim => NAL.Tubing.MixedSlim,
                NAL_Tubing.Ring => NAL.Tubing.Ring,
                NAL_Tubing.Short => NAL.Tubing.Short,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: NAL_NL2_Tubing.{src}")
            });
            // Inverse table; a tubing style added to either enum needs an arm in both switches or
            // conversion throws.
            CreateMap<NAL.Tubing, NAL_Tubing>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Tubing.Double => NAL_Tubing.Double,
                NAL.Tubing.Slim => NAL_Tubing.Slim,
                NAL.Tubing.Angled => NAL_Tubing.Angled,
                NAL.Tubing.MixedSlim => NAL_Tubing.MixedSlim,
                NAL.Tubing.Ring => NAL_Tubing.Ring,
                NAL.Tubing.Short => NAL_Tubing.Short,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Tubing.{src}")
            });
        }
    }
}
