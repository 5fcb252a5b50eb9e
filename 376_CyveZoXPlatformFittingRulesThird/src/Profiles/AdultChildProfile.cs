/*
 * Registers a two-way AutoMapper map between AdultChild and NAL.AgeGroup, relying on AutoMapper's
 * built-in enum conversion.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class AdultChildProfile : Profile
    {
        public AdultChildProfile()
        {
            CreateMap<AdultChild, NAL.AgeGroup>().ReverseMap();
        }
    }
}
