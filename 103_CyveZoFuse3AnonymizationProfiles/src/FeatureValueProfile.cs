/*
 * AutoMapper profile that converts feature values between their serializable form and the domain
 * FeatureValue type both ways, shielding domain-only members on the way in.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;

namespace CyveZo.Fuse3.Anonymization.Profiles;


public class FeatureValueProfile : Profile
{
    public FeatureValueProfile()
    {
        // Inward mapping leaves these ten destination members untouched, such as identity, array
        // index, default value, the three name variants and automation id; IncludeAllDerived
        // applies the same rule to derived-type maps.
        CreateMap<FeatureValueSerializable, FeatureValue>()
            .IncludeAllDerived()
            .ForPath(s => s.IsAppRequestedForRFT, opt => opt.Ignore())
            .ForPath(s => s.ArrayIndex, opt => opt.Ignore())
            .ForPath(s => s.DefaultValue, opt => opt.Ignore())
            .ForPath(s => s.FeatureValueDefaultName, opt => opt.Ignore())
            .ForPath(s => s.FeatureValueName, opt => opt.Ignore())
            .ForPath(s => s.FeatureValueRealTimeName, opt => opt.Ignore())
            .ForPath(s => s.AutomationId, opt => opt.Ignore())
            .ForPath(s => s.Id, opt => opt.Ignore())
            .ForPath(s => s.IsDefault, opt => opt.Ignore())
            .ForPath(s => s.ReferenceKeys, opt => opt.Ignore());

        // Outward mapping copies every matching member by name, with nothing ignored.
        CreateMap<FeatureValue, FeatureValueSerializable>()
            .IncludeAllDerived();
    }
}
