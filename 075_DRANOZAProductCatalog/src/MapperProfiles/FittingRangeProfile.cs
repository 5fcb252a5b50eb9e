/*
 * Copies a FittingRangeValue into a FittingRange, renaming MaxValue to Maximum and MinValue to
 * Minimum; Frequency keeps its name but is still mapped explicitly.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;
using FittingRange = DRANOZA.Markets.Products.FittingRange;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class FittingRangeProfile : Profile
    {
        public FittingRangeProfile()
        {
            CreateMap<FittingRangeValue, FittingRange>()
                .ForMember(target => target.Maximum, mapper => mapper.MapFrom(source => source.MaxValue))
                .ForMember(target => target.Minimum, mapper => mapper.MapFrom(source => source.MinValue))
                .ForMember(target => target.Frequency, mapper => mapper.MapFrom(source => source.Frequency));
        }
    }
}
