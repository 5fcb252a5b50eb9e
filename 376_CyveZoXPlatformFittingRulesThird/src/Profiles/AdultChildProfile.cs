using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;
using NAL = NALNL3;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    public sealed class AdultChildProfile : Profile
    {
        public AdultChildProfile()
        {
            // Maps by matching member names in both directions, so both enums must keep the same
            // member names.
            CreateMap<AdultChild, NAL.AgeGroup>().ReverseMap();
        }
    }
}
