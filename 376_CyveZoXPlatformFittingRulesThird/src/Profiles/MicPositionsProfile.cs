/*
 * Registers a two-way AutoMapper map between MicPositions and NAL.MicPosition, relying on
 * AutoMapper's built-in enum conversion.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class MicPositionsProfile : Profile
    {
        public MicPositionsProfile()
        {
            CreateMap<MicPositions, NAL.MicPosition>().ReverseMap();
        }
    }
}
