namespace CyveZo.Fuse3.Anonymization.Profiles;

using AutoMapper;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.FeatureValue;

/// <summary>
/// TubeFeatureValueProfile
/// </summary>
public class TubeFeatureValueProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TubeFeatureValueProfile"/> class.
    /// Creates mappings between TubeFeatureValue and TubeFeatureValueSerializable and vice versa.
    /// </summary>
    public TubeFeatureValueProfile()
    {
       // AutoMapper pairs members by name in each direction, so a property renamed or added on
       // only one of these types is no longer copied.
       this.CreateMap<TubeFeatureValueSerializable, TubeFeatureValue>();
       // Each direction needs its own map; AutoMapper never infers the reverse from the one above.
       this.CreateMap<TubeFeatureValue, TubeFeatureValueSerializable>();
    }
}
