/*
 * Registers two-way AutoMapper converters between Limits and NAL.Limiting, where the member names
 * differ and each pairing is spelled out in a switch.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class LimitsProfile : Profile
    {
        public LimitsProfile()
        {
            // NoLimit becomes NoLimiting, UCL becomes UclPeak and ProprietaryLimit becomes
            // EfficientPeakLimiting; any other value throws AutoMapperMappingException.
            CreateMap<Limits, NAL.Limiting>()
            .ConvertUsing((src, _) => src switch
            {
                Limits.NoLimit => NAL.Limiting.NoLimiting,
                Limits.UCL => NAL.Limiting.UclPeak,
                Limits.ProprietaryLimit => NAL.Limiting.EfficientPeakLimiting,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Limits.{src}")
            });
            // Exact inverse of the forward table, so values round-trip.
            CreateMap<NAL.Limiting, Limits>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.Limiting.NoLimiting => Limits.NoLimit,
                NAL.Limiting.UclPeak => Limits.UCL,
                NAL.Limiting.EfficientPeakLimiting => Limits.ProprietaryLimit,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: Limiting.{src}")
            });
        }
    }
}
