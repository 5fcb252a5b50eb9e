/*
 * Registers AutoMapper maps in both directions between the serializable LED feature and
 * LedFeature, pairing members by matching names.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class LedFeatureProfile : Profile
    {
        public LedFeatureProfile()
        {
            CreateMap<XPlatform.FittingDataSerializable.Feature.LedFeatureSerializable, LedFeature>();

            CreateMap<LedFeature, XPlatform.FittingDataSerializable.Feature.LedFeatureSerializable>();
        }
    }
}
