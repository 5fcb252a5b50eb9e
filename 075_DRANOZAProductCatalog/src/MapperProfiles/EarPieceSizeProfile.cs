/*
 * Maps a generic FeatureValue onto an EarPieceSize, carrying over its id and the string id of its
 * name; other members follow AutoMapper's same-name matching.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;
using EarPieceSize = DRANOZA.Markets.Products.EarPieceSize;
using FeatureValue = CyveZo.Fuse3.DomainSupport.FeatureValue;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class EarPieceSizeProfile : Profile
    {
        public EarPieceSizeProfile()
        {
            CreateMap<FeatureValue, EarPieceSize>()
                .ForMember(target => target.PropertyId, mapper => mapper.MapFrom(source => source.FeatureValueId))
                .ForMember(target => target.NameId, mapper => mapper.MapFrom(source => source.FeatureValueName.StringID));
        }
    }
}
