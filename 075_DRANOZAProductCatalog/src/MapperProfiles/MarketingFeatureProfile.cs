/*
 * Maps a Fuse3 MarketingFeature onto the market MarketingFeature, renaming its id fields and
 * copying the video source as is.
 */
using AutoMapper;
using CyveZo.Fuse3.DomainSupport;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class MarketingFeatureProfile : Profile
    {
        public MarketingFeatureProfile()
        {
            CreateMap<MarketingFeature, DRANOZA.Markets.Products.MarketingFeature>()
                .ForMember(target => target.FeatureId, mapper => mapper.MapFrom(source => source.FeatureID))
                .ForMember(target => target.NameId, mapper => mapper.MapFrom(source => source.StringID))
                .ForMember(target => target.ExplanationHeader, mapper => mapper.MapFrom(source => source.ExplanationHeaderID))
                .ForMember(target => target.ExplanationText, mapper => mapper.MapFrom(source => source.ExplanationTextID))
                .ForMember(target => target.VideoSource, mapper => mapper.MapFrom(source => source.VideoSource));
        }
    }
}
