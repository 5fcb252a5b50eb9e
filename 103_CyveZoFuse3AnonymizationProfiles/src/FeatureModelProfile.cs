/*
 * Registers two-way AutoMapper conversions between FeatureModelSerializable and both FeatureModel
 * and the IFeatureModel interface.
 */
using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class FeatureModelProfile : Profile
    {
        public FeatureModelProfile()
        {
            CreateMap<FeatureModelSerializable, FeatureModel>();
            CreateMap<FeatureModel, FeatureModelSerializable>();
            // With an interface as the destination, AutoMapper generates a proxy type to
            // instantiate.
            CreateMap<FeatureModelSerializable, IFeatureModel>();
            CreateMap<IFeatureModel, FeatureModelSerializable>();
        }
    }
}
