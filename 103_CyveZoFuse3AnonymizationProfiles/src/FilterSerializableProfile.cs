/*
 * AutoMapper profile that maps filters between two same-named FilterSerializable types both ways.
 */
using AutoMapper;

using CyveZo.XPlatform.FittingDataSerializable;

namespace CyveZo.Fuse3.Anonymization.Profiles;



public class FilterSerializableProfile : Profile
{
    public FilterSerializableProfile()
    {
        // The domain type is fully qualified because the unqualified name resolves to the
        // serializable one; lFF is left unset inward.
        CreateMap<FilterSerializable, Fuse3.DomainSupport.FilterSerializable>()
            .IncludeAllDerived()
            .ForPath(s => s.lFF, opt => opt.Ignore());

        CreateMap<Fuse3.DomainSupport.FilterSerializable, FilterSerializable>()
            .IncludeAllDerived();
    }
}
