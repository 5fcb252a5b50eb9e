using CyveZo.Nibelung.Communication.Base.HCI;
namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// Lets callers check opcode support before they issue a command.
    /// </summary>
    public interface ISupportedCommands
    {
        /// <summary>
        /// Checks if the specific CommandOpcode is supported
        /// </summary>
        /// <param name="opcode"></param>
        /// <returns></returns>
        bool IsCommandSupported(CommandOpcode opcode);
    }
}
