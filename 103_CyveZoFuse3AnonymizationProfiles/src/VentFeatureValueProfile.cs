/*
 * Registers AutoMapper conversions between VentFeatureValueSerializable and VentFeatureValue in
 * both directions; the inbound map leaves DomePicturePath and SupportedDomes unmapped, and the
 * outbound map pairs members by name.
 */
using AutoMapper;

using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class VentFeatureValueProfile : Profile
    {
        public VentFeatureValueProfile()
        {
            // Ignored paths keep whatever the destination already holds, and configuration
            // validation does not report them as unmapped.
            CreateMap<VentFeatureValueSerializable, VentFeatureValue>()
                .ForPath(s => s.DomePicturePath,
                         opt =>
                         {
                             opt.Ignore();
                         })
                .ForPath(s => s.SupportedDomes,
                         opt =>
                         {
                             opt.Ignore();
                         });

            //Outbound
            CreateMap<VentFeatureValue, VentFeatureValueSerializable>();
        }
    }
}
