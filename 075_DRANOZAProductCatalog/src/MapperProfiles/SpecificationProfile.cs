/*
 * Defines the AutoMapper conversion from the domain-support specification record to the catalog's
 * specification, renaming the value, measurement and flag members.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class SpecificationProfile: Profile
    {
        public SpecificationProfile()
        {
            // Both imported namespaces hold a Specification type, so each side is fully qualified
            // to avoid ambiguity. Value becomes SpecValue, the two measurement ids gain a Name
            // infix, and the wireless and test-mode flags drop their Spec suffix.
            CreateMap<CyveZo.Fuse3.DomainSupport.Specification,Markets.Products.Specification>()
                .ForMember(target => target.SpecType, mapper => mapper.MapFrom(source => source.SpecType))
                .ForMember(target => target.SpecValue, mapper => mapper.MapFrom(source => source.Value))
                .ForMember(target => target.NameId, mapper => mapper.MapFrom(source => source.NameId))
                .ForMember(target => target.MeasurementNameId, mapper => mapper.MapFrom(source => source.MeasurementId))
                .ForMember(target => target.MeasurementUnitNameId, mapper => mapper.MapFrom(source => source.MeasurementUnitId))
                .ForMember(target => target.IsMaxMPO, mapper => mapper.MapFrom(source => source.IsMaxMPO))
                .ForMember(target => target.IsWireless, mapper => mapper.MapFrom(source => source.IsWirelessSpec))
                .ForMember(target => target.IsTestMode, mapper => mapper.MapFrom(source => source.IsTestModeSpec));
        }
    }
}
