/*
 * Pending commands are prepared by opcode and connection handle value, later matched to a response
 * by opcode, or cancelled per connection with an error byte.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
namespace CyveZo.Nibelung.HCI.Manager
{
    public interface IIssuedCommandManager
    {
        void FindAndSignalCommand(CommandOpcode opcode, CommandResponseBase response);

        PendingCommand PrepareCommand(CommandOpcode opcode, int connectionHandleValue);

        void CancelAllCommandsForConnection(int connectionHandleValue, byte hciErrorCode);
    }
}
