/*
 * AutoMapper profile that maps extended patient information between its serializable form and the
 * domain class or its interface, in both directions.
 */
using AutoMapper;

using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.XPlatform.PatientDataSerializable;

namespace CyveZo.Fuse3.Anonymization.Profiles;


public class PatientExtendedInfoProfile : Profile
{

    public PatientExtendedInfoProfile()
    {
        CreateMap<PatientExtendedInfoSerializable, PatientExtendedInfo>();
        CreateMap<PatientExtendedInfo, PatientExtendedInfoSerializable>();
        
        // These maps let callers use the interface type as source or destination, not only the
        // concrete class.
        CreateMap<PatientExtendedInfoSerializable, IPatientExtendedInfo>();
        CreateMap<IPatientExtendedInfo, PatientExtendedInfoSerializable>();
    }

}
