/*
 * Converts detectable-receiver logging data both ways between its serializable and domain types;
 * both maps rely entirely on AutoMapper's name matching, with no ignored or custom members.
 */
using AutoMapper;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.XPlatform.FittingDataSerializable;
namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class DetectableReceiverLoggingDataProfile : Profile
    {
        public DetectableReceiverLoggingDataProfile()
        {
            CreateMap<DetectableReceiverLoggingDataSerializable, DetectableReceiverLoggingData>();

            CreateMap<DetectableReceiverLoggingData, DetectableReceiverLoggingDataSerializable>();
        }
    }
}
