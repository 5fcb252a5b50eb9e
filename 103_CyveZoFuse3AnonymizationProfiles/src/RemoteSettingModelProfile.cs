/*
 * Registers AutoMapper maps both ways between the serializable remote setting model and the domain
 * model, covering the concrete class and its interface.
 */
using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable.Settings;

namespace CyveZo.Fuse3.Anonymization.Profiles
{
    public class RemoteSettingModelProfile : Profile
    {
        public RemoteSettingModelProfile()
        {
            CreateMap<RemoteSettingModelSerializable, RemoteSettingModel>();
            CreateMap<RemoteSettingModel, RemoteSettingModelSerializable>();
            // With these interface pairs, callers can map using IRemoteSettingModel as either the
            // source or the requested destination.
            CreateMap<RemoteSettingModelSerializable, IRemoteSettingModel>();
            CreateMap<IRemoteSettingModel, RemoteSettingModelSerializable>();
        }
    }
}
