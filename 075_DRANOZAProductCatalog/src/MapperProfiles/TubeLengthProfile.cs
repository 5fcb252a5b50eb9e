/*
 * Maps tube feature values to catalog tube lengths.
 */
using AutoMapper;
using CyveZo.Fuse3.DomainSupport;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class TubeLengthProfile : Profile
    {
        public TubeLengthProfile()
        {
            // Interpolation turns the id into text, so 7 becomes "7"; the name id is read from the
            // nested name's StringID.
            CreateMap<TubeFeatureValue, Markets.Products.TubeLength>()
                .ForMember(target => target.PropertyId, mapper => mapper.MapFrom(source => $"{source.FeatureValueId}"))
                .ForMember(target => target.NameId, mapper => mapper.MapFrom(source => source.FeatureValueName.StringID));


        }
    }
}
