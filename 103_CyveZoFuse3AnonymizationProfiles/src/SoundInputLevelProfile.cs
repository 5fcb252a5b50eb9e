namespace CyveZo.Fuse3.Anonymization.Profiles;

using System.Numerics;
using AutoMapper;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable.Filter;

/// <summary>
/// SoundInputLevelProfile.
/// </summary>
public class SoundInputLevelProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="SoundInputLevelProfile"/> class.
    /// Creates mappings between SoundInputLevelSerializable and SoundInputLevel and vice versa.
    /// </summary>
    public SoundInputLevelProfile()
    {
       // lFF is excluded when loading from storage, so it keeps whatever value SoundInputLevel
       // gives it rather than a stored one.
       this.CreateMap<SoundInputLevelSerializable, SoundInputLevel>()
            .ForPath(s => s.lFF, opt => opt.Ignore());
       // This direction has no exclusion, so lFF is written out like any other member.
       this.CreateMap<SoundInputLevel, SoundInputLevelSerializable>();
    }
}
