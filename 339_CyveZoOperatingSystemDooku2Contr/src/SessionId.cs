using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku2.Controls
{
    /// <summary>
    /// Reads and writes the session id kept in a firmware variable, exposed as shared commands. The
    /// variable indexer is used directly, so a missing symbol fails there.
    /// </summary>
    public class SessionId : BlackboardComponent
    {
        /// <summary>
        ///     The name of the session identifier firmware variable.
        /// </summary>
        private const string SessionIdName = "VY_SessionId";

        /// <summary>
        /// Sets the session identifier.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <param name="value">The value.</param>
        [SharedCommand]
        public void SetSessionId(Channel channel, short value)
        {
            VariableSymbol sessionIdVariable = Blackboard.Firmware.Variables[SessionIdName];
            // The value is staged on the symbol before Write, which sends the symbol's current
            // value.
            sessionIdVariable.Value = value;
            sessionIdVariable.Write(channel);
        }

        /// <summary>
        /// Gets the session identifier.
        /// </summary>
        /// <param name="channel">The channel.</param>
        /// <returns>value</returns>
        [SharedCommand]
        public short GetSessionId(Channel channel)
        {
            VariableSymbol sessionIdVariable = Blackboard.Firmware.Variables[SessionIdName];
            sessionIdVariable.Read(channel);
            // The value read back is unboxed as a short, matching the type written by
            // SetSessionId.
            return (short)sessionIdVariable.Value;
        }
    }
}
