/*
 * Registers AutoMapper converters between AidQuantities and NAL.FittingType in both directions,
 * written as explicit switch tables so each member pairs by meaning rather than by name.
 */
using AutoMapper;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class AidQuantitiesProfile : Profile
    {
        public AidQuantitiesProfile()
        {
            // Unilateral becomes Monoaural and Bilateral becomes Binaural; any other AidQuantities
            // value throws AutoMapperMappingException rather than passing an unmapped value on.
            CreateMap<AidQuantities, NAL.FittingType>()
            .ConvertUsing((src, _) => src switch
            {
                AidQuantities.Unilateral => NAL.FittingType.Monoaural,
                AidQuantities.Bilateral => NAL.FittingType.Binaural,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: AidQuantities.{src}")
            });
            CreateMap<NAL.FittingType, AidQuantities>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.FittingType.Monoaural => AidQuantities.Unilateral,
                NAL.FittingType.Binaural => AidQuantities.Bilateral,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: FittingType.{src}")
            });
        }
    }
}
