/*
 * AutoMapper profile that maps program models between serializable form and the shared
 * ProgramModel class or its interface, in both directions.
 */
using AutoMapper;

using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.Fuse3.Anonymization.Profiles;


public class ProgramModelProfile : Profile
{
    public ProgramModelProfile()
    {
        CreateMap<ProgramModelSerializable, ProgramModel>();
        CreateMap<ProgramModel, ProgramModelSerializable>();

        // Interface maps allow mapping when the caller holds only an IProgramModel.
        CreateMap<ProgramModelSerializable, IProgramModel>();
        CreateMap<IProgramModel, ProgramModelSerializable>();
    }
}
