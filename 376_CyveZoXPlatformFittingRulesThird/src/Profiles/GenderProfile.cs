/*
 * Registers two-way AutoMapper converters between NAL_Gender and NAL.Gender, mapping Female, Male
 * and Both to their same-named counterparts through explicit switches.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class GenderProfile : Profile
    {
        public GenderProfile()
        {
            // Any value other than the three listed throws AutoMapperMappingException;
            // ThirdPartyFittingRule defaults its Gender to Female, so a rule whose gender is never
            // set still converts without reaching the throw.
            CreateMap<NAL_Gender, NAL.Gender>()
            .ConvertUsing((src, _) => src switch
            {
                NAL_Gender.Both => NAL.Gender.Both,
                NAL_Gender.Female => NAL.Gender.Female,
                NAL_Gender.Male => NAL.Gender.Male,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: NAL_NL2_Gender.{src}")
            });
            CreateMap<NAL.Gender, NAL_Gender>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Gender.Both => NAL_Gender.Both,
                NAL.Gender.Female => NAL_Gender.Female,
                NAL.Gender.Male => NAL_Gender.Male,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Gender.{src}")
            });
        }
    }
}
