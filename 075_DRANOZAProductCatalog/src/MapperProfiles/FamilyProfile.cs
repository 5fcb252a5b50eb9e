/*
 * Converts a Fuse3 Family into the market Family, keeping the name, wrapping the plain group value
 * in a FamilyGroup and renaming the IsPL flag to IsPrivateLabel.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class FamilyProfile : Profile
    {
        public FamilyProfile()
        {
            CreateMap<CyveZo.Fuse3.DomainSupport.Family, Markets.Products.Family>()
                .ForMember(target => target.FamilyName, mapper =>
                {
                    mapper.MapFrom(source => source.FamilyName);
                })
                .ForMember(target => target.FamilyGroup, mapper =>
                {
                    // Each mapped family gets its own new FamilyGroup whose GroupName holds the
                    // source value; no other FamilyGroup member is set here.
                    mapper.MapFrom(source => new Markets.Products.FamilyGroup()
                    {
                        GroupName = source.FamilyGroup
                    });
                })
                .ForMember(target => target.IsPrivateLabel, mapper =>
                {
                    mapper.MapFrom(source => source.IsPL);
                });
        }
    }
}
