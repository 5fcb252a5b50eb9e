/*
 * Defines how AutoMapper turns a VentFeatureValue into a market EarPiece, renaming each capability
 * flag and identifier onto its target property. Only the listed members are renamed; any other
 * EarPiece member falls back to AutoMapper's same-name matching.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;
using EarPiece = DRANOZA.Markets.Products.EarPiece;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class EarPieceProfile : Profile
    {
        public EarPieceProfile()
        {
            CreateMap<VentFeatureValue, EarPiece>()
                .ForMember(target => target.PropertyId, mapper => mapper.MapFrom(source => $"{source.FeatureValueId}"))
                .ForMember(target => target.NameId, mapper => mapper.MapFrom(source => source.FeatureValueName.StringID))
                .ForMember(target => target.HasMultipleSizes, mapper => mapper.MapFrom(source => source.CanSupportDomes))
                .ForMember(target => target.SupportsMultipleTubeLengths, mapper => mapper.MapFrom(source => source.CanSupportTubeSizes))
                .ForMember(target => target.AffectsFitting, mapper => mapper.MapFrom(source => source.CanAffectTargets))
                .ForMember(target => target.VentType, mapper => mapper.MapFrom(source => source.VentSupportType))
                .ForMember(target => target.ValueOnDevice, mapper => mapper.MapFrom(source => source.RatatoskID));
        }
    }
}
