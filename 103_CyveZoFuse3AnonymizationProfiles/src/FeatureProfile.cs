/*
 * AutoMapper profile that converts features between their serializable form and the domain Feature
 * type in both directions, with most domain-only state kept out of the inward mapping.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.Feature;

namespace CyveZo.Fuse3.Anonymization.Profiles;



public class FeatureProfile : Profile
{
    public FeatureProfile()
    {
        // Inward mapping skips these ten destination members, so identity, name, flags, reference
        // keys and every value slot stay as the destination already holds them; IncludeAllDerived
        // carries this to maps of derived types.
        CreateMap<FeatureSerializable, Feature>()
            .IncludeAllDerived()
            .ForPath(s => s.UIEnabled, opt => opt.Ignore())
            .ForPath(s => s.FeatureValue, opt => opt.Ignore())
            .ForPath(s => s.RecommendedFeatureValue, opt => opt.Ignore())
            .ForPath(s => s.PreviousFeatureValue, opt => opt.Ignore())
            .ForPath(s => s.DefaultFeatureValue, opt => opt.Ignore())
            .ForPath(s => s.FeatureName, opt => opt.Ignore())
            .ForPath(s => s.SavedFeatureValue, opt => opt.Ignore())
            .ForPath(s => s.Id, opt => opt.Ignore())
            .ForPath(s => s.IsDefault, opt => opt.Ignore())
            .ForPath(s => s.ReferenceKeys, opt => opt.Ignore());

        // Outward mapping has no ignores, so matching members are copied by name, including those
        // skipped inward.
        CreateMap<Feature, FeatureSerializable>()
            .IncludeAllDerived();
    }
}
