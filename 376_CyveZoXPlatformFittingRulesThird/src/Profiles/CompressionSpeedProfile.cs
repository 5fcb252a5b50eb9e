/*
 * Registers two-way AutoMapper converters between the interface CompressionSpeed enum and
 * NAL.CompressionSpeed, pairing Low, Middle and High one to one through explicit switches.
 */
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Profiles
{
    using NAL = NALNL3;

    public sealed class CompressionSpeedProfile : Profile
    {
        public CompressionSpeedProfile()
        {
            // Any member outside the three listed, including a value cast from an undefined
            // integer, hits the discard arm and throws AutoMapperMappingException.
            CreateMap<CompressionSpeed, NAL.CompressionSpeed>()
            .ConvertUsing((src, _) => src switch
            {
                CompressionSpeed.Low => NAL.CompressionSpeed.Low,
                CompressionSpeed.High => NAL.CompressionSpeed.High,
                CompressionSpeed.Middle => NAL.CompressionSpeed.Middle,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: CompressionSpeed.{src}")
            });
            // Mirror of the forward map; a new member must be added to both switches.
            CreateMap<NAL.CompressionSpeed, CompressionSpeed>()
            .ConvertUsing((src, _) => src switch
            {
                NAL.CompressionSpeed.Low => CompressionSpeed.Low,
                NAL.CompressionSpeed.High => CompressionSpeed.High,
                NAL.CompressionSpeed.Middle => CompressionSpeed.Middle,
                _ => throw new AutoMapperMappingException($"Unsupported mapping: CompressionSpeed.{src}")
            });
        }
    }
}
