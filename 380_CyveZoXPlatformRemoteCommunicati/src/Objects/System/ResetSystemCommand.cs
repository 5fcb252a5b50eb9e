/*
 * Payload-free reset command. It adds no members and only fixes CommandName.ResetSystem in its
 * constructor.
 */
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System
{
    public class ResetSystemCommand : CommandBase
    {

        public ResetSystemCommand() : base(CommandName.ResetSystem)
        { }
    }

}
