namespace CyveZo.Fuse3.Anonymization.Profiles;

using AutoMapper;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.Feature;

/// <summary>
/// RangeFeatureProfile
/// </summary>
public class RangeFeatureProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RangeFeatureProfile"/> class.
    /// Creates mappings between RangeFeatureSerializable and RangeFeature and vice versa.
    /// </summary>
    public RangeFeatureProfile()
    {
       // Range features map purely by matching member names, with no custom rules in either
       // direction.
       this.CreateMap<RangeFeatureSerializable, RangeFeature>();
       // A member that exists only on one side is skipped silently when converting back.
       this.CreateMap<RangeFeature, RangeFeatureSerializable>();
    }
}
