/*
 * Registers two-way AutoMapper converters between NAL_Experience and NAL.Experience, whose member
 * names differ, so each pair is listed explicitly instead of relying on name matching.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class ExperienceProfile : Profile
    {
        public ExperienceProfile()
        {
            // Experience maps to Experienced and FirstTimeAid to FirstTimeAidUser; anything else
            // throws AutoMapperMappingException.
            CreateMap<NAL_Experience, NAL.Experience>()
            .ConvertUsing((src, _) => src switch
            {
                NAL_Experience.Experience => NAL.Experience.Experienced,
                NAL_Experience.FirstTimeAid => NAL.Experience.FirstTimeAidUser,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: NAL_NL2_Experience.{src}")
            });
            // Inverse of the table above, so a round trip returns the starting value.
            CreateMap<NAL.Experience, NAL_Experience>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Experience.Experienced => NAL_Experience.Experience,
                NAL.Experience.FirstTimeAidUser => NAL_Experience.FirstTimeAid,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Experience.{src}")
            });
        }
    }
}
