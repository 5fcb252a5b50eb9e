namespace CyveZo.Fuse3.Anonymization.Profiles;

using AutoMapper;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.PatientDataSerializable;

/// <summary>
/// RemoteServiceRequestModelProfile
/// </summary>
public class RemoteServiceRequestModelProfile : Profile
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteServiceRequestModelProfile"/> class.
    /// Creates mappings between RemoteServiceRequestModelSerializable and RemoteServiceRequestModel and vice versa.
    /// </summary>
    public RemoteServiceRequestModelProfile()
    {
       // Requests are copied by convention; a member with no same-named counterpart on the other
       // type is left at its default.
       this.CreateMap<RemoteServiceRequestModelSerializable, RemoteServiceRequestModel>();
       // The reverse map lets a request go back into its stored form after it has been changed in
       // memory.
       this.CreateMap<RemoteServiceRequestModel, RemoteServiceRequestModelSerializable>();
    }
}
