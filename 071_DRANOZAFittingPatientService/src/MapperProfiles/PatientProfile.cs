/*
 * Registers an AutoMapper map between the domain Patient and the standalone Patient, in both
 * directions.
 */
using AutoMapper;
using Patient = DRANOZA.Patients.StandAlone.Patient;

namespace DRANOZA.Fitting.PatientService.MapperProfiles
{
    public class PatientProfile : Profile
    {
        public PatientProfile()
        {
            CreateMap<CyveZo.Fuse2.Domain.Patient, Patient>().ReverseMap();
        }
    }
}
