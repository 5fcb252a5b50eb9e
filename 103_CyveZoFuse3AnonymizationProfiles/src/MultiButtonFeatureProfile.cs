/*
 * Registers AutoMapper maps in both directions between the serializable multi-button feature and
 * MultiButtonFeature, pairing members by name.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class MultiButtonFeatureProfile : Profile
    {
        public MultiButtonFeatureProfile()
        {
            CreateMap<XPlatform.FittingDataSerializable.Feature.MultiButtonFeatureSerializable, MultiButtonFeature>();

            // Converts a domain feature back into its serializable form.
            CreateMap<MultiButtonFeature, XPlatform.FittingDataSerializable.Feature.MultiButtonFeatureSerializable>();
        }
    }
}
