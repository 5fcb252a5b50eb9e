/*
 * Converts calibration data both ways between its serializable and domain types, copying
 * same-named members purely by AutoMapper convention.
 */
using AutoMapper;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
   public class CalibrationDataProfile : Profile
    {
        public CalibrationDataProfile()
        {
            CreateMap<CalibrationDataSerializable, CalibrationData>();

            CreateMap<CalibrationData, CalibrationDataSerializable>();
        }
    }
}
