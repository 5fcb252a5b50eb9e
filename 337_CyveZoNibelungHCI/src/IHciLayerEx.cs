using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Response;

namespace CyveZo.Nibelung.HCI
{
    /// <summary>
    /// Adds command-support checks and vendor commands to IHciLayer.
    /// </summary>
    public interface IHciLayerEx : IHciLayer
    {
        /// <summary>
        /// Checks whether the (optional) commands supplied is allowed/accepted to
        /// be sent/used, determined by the supported commands as reported by the device. 
        /// If some command(s) isn't supported then an exception is thrown.
        /// </summary>
        /// <exception cref="HciLayerException">Thrown if any command isn't supported by the controller </exception>
        void EnsureCommandsAreAllowed(params CommandOpcode[] opcodes);

        /// <summary>
        /// Check whether the command supplied is allowed/accepted to
        /// be sent/used, determined by the supported commands as reported by the device. 
        /// If the command isn't supported then an exception is thrown.
        /// </summary>
        /// <exception cref="HciLayerException">Thrown if any command isn't supported by the controller </exception>
        void EnsureCommandsAreAllowed(CommandOpcode opcode);

        /// <summary>
        /// Set legacy LE scanning enable (enables/disables legacy scanning)
        /// </summary>
        HciStatusResponse SetLegacyScanEnable(bool enable,
                                              bool duplicateBleFiltering);

        /// <summary>
        /// Queries the security credentials the controller supports.
        /// </summary>
        SupportedSecurityCredentialsResponse JalvivikGetSupportedCredentials();

        /// <summary>
        /// Sends a raw proximity or PIC payload and returns the matching response type.
        /// </summary>
        ProximityCommandResponse SendHciProximityCommand(byte[] data);
        PicCommandResponse SendHciPicCommand(byte[] data);
    }
}
