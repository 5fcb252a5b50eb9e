/*
 * AutoMapper profile that maps melody features between serializable and domain forms both ways.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.Feature;

namespace CyveZo.Fuse3.Anonymization.Profiles;


public class MelodyFeatureProfile : Profile
{
    public MelodyFeatureProfile()
    {
        // Unlike the other feature maps, this one has no IncludeAllDerived, and only
        // MelodyReferenceValue is skipped inward.
        CreateMap<MelodyFeatureSerializable, MelodyFeature>()
            .ForPath(s => s.MelodyReferenceValue, opt => opt.Ignore());
        CreateMap<MelodyFeature, MelodyFeatureSerializable>();
    }
}
