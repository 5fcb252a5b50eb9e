/*
 * Registers AutoMapper conversions from calibration data to the catalog's receiver model and from
 * button coordinate records to button positions. Both maps are set up in one constructor, so
 * adding this profile to a mapper configuration registers both. Members not named here fall back
 * to AutoMapper's same-name matching.
 */
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;
using Receiver = DRANOZA.Markets.Products.Receiver;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class ReceiverProfile : Profile
    {
        public ReceiverProfile()
        {
            // Name ids come from the StringID of nested name objects, and a null nested object
            // leaves the target at its default. Power and FittingRanges take whole source values,
            // so they need their own conversions.
            CreateMap<DeviceCalibration, Receiver>()
                .ForMember(target => target.FullNameId, mapper => mapper.MapFrom(source => source.DeviceConfigName.StringID))
                .ForMember(target => target.ShortNameId, mapper => mapper.MapFrom(source => source.DeviceConfigShortName.StringID))
                .ForMember(target => target.Power, mapper => mapper.MapFrom(source => source.DeviceConfig))
                .ForMember(target => target.ImageFileName, mapper => mapper.MapFrom(source => source.MainPicturePath))
                .ForMember(target => target.ImagePath, mapper => mapper.MapFrom(source => source.DeviceImagePath))
                .ForMember(target => target.FittingRanges, mapper=> mapper.MapFrom(source => source.FittingRangeValues));

            // Coordinates keep their names; only Type is renamed to ButtonType.
            CreateMap<ButtonPositions, ButtonPosition>()
                .ForMember(target => target.StartX, mapper => mapper.MapFrom(source => source.StartX))
                .ForMember(target => target.StartY, mapper => mapper.MapFrom(source => source.StartY))
                .ForMember(target => target.EndX, mapper => mapper.MapFrom(source => source.EndX))
                .ForMember(target => target.EndY, mapper => mapper.MapFrom(source => source.EndY))
                .ForMember(target => target.ButtonType, mapper => mapper.MapFrom(source => source.Type));
        }

    }
}
