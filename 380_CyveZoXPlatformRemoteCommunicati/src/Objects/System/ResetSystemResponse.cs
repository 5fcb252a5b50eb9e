/*
 * Reply to a reset command. Both constructors pass ResponseName.ResetSystem, and a call with no
 * arguments binds to the parameterless one, which also sends null error details.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System
{
    public class ResetSystemResponse : ResponseBase
    {

        public ResetSystemResponse() : base(ResponseName.ResetSystem, null, null)
        { }
        public ResetSystemResponse(ResponseErrors? errorCode = null, string errorMessage = null) : base(ResponseName.ResetSystem, errorCode, errorMessage)
        { }
    }

}
