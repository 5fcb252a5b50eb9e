/*
 * Registers two-way AutoMapper converters between ReferenceCoupler and NAL.Coupler through
 * explicit switches covering two members each.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class ReferenceCouplerProfile : Profile
    {
        public ReferenceCouplerProfile()
        {
            // IEC_711 pairs with NAL.Coupler.American and IEC_60318 with IEC60318; any other value
            // throws AutoMapperMappingException.
            CreateMap<ReferenceCoupler, NAL.Coupler>()
            .ConvertUsing((src, _) => src switch
            {
                ReferenceCoupler.IEC_711 => NAL.Coupler.American,
                ReferenceCoupler.IEC_60318 => NAL.Coupler.IEC60318,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: ReferenceCoupler.{src}")
            });
            // Inverse table, so American converts back to IEC_711 and a round trip keeps the
            // starting value.
            CreateMap<NAL.Coupler, ReferenceCoupler>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Coupler.American => ReferenceCoupler.IEC_711,
                NAL.Coupler.IEC60318 => ReferenceCoupler.IEC_60318,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Coupler.{src}")
            });
        }
    }
}
