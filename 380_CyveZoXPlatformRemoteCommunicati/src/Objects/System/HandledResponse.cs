/*
 * Generic response named HandledResponse. Both error arguments are optional, so new
 * HandledResponse() passes a null code and message to the base.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System
{
    public class HandledResponse : ResponseBase
    {
        public HandledResponse(ResponseErrors? errorCode = null, string errorMessage = null) : base(ResponseName.HandledResponse, errorCode, errorMessage)
        { }

    }
}
