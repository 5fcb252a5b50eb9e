/*
 * AutoMapper profile that maps patients between serializable and domain forms both ways.
 */
using AutoMapper;

using CyveZo.Fuse2.Domain;
using CyveZo.XPlatform.PatientDataSerializable;

namespace CyveZo.Fuse3.Anonymization.Profiles;


public class PatientProfile : Profile
{
    public PatientProfile()
    {
        // MemberList.None turns off unmapped-member validation, so unmatched members are silently
        // left unset.
        CreateMap<PatientSerializable, Patient>(MemberList.None);
        CreateMap<Patient, PatientSerializable>(MemberList.None);
    }
}
