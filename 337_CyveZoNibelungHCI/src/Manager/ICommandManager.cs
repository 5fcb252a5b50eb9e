using System;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using Nibelung.Domain;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    /// <summary>
    /// A command manager that follows the Hci spec.
    /// Wraps the low level commands in methods that are closer to the Development Kit Hci documentation
    /// </summary>
    public interface ICommandManager : IDisposable
    {
        /// <summary>
        /// Get number of free commands the peer device is willing to receive (controller buffered), default 1
        /// </summary>
        int FreeCommandBuffers { get; }

        /// <summary>
        /// Counts queued commands; this is separate from FreeCommandBuffers, which limits how many
        /// may be sent.
        /// </summary>
        int CommandsInQueue { get; }

        /// <summary>
        /// Check if any pending commands
        /// </summary>
        bool AnyPendingCommands { get; }

        /// <summary>
        /// Find and signal a pending command
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="response"></param>
        void FindAndSignalPendingCommand(CommandOpcode opcode, CommandResponseBase response);

        /// <summary>
        /// Cancel all commands that have this connectionhandle as parameter
        /// </summary>
        /// <param name="connectionHandleValue"></param>
        /// <param name="hciErrorCode"></param>
        void CancelAllCommandsForConnection(int connectionHandleValue, byte hciErrorCode);

        /// <summary>
        /// Takes the next queued command for the sender to transmit.
        /// </summary>
        CommandToSend GetCommandToSend();

        /// <summary>
        /// Puts the free buffer count back to its starting value, which the property notes say is
        /// 1.
        /// </summary>
        void ResetFreeCommandBuffers();

        /// <summary>
        /// Set number of free commands the peer device is willing to receive (controller buffered), default 1
        /// </summary>
        /// <param name="freeBuffers"></param>
        void SetCommandBuffers(int freeBuffers);

        /// <summary>
        /// Send a hci command and wait for response
        /// </summary>
        /// <param name="commandOpCode"></param>
        /// <param name="data"></param>
        /// <param name="connectionHandleValue"></param>
        /// <exception cref="NoahCommandTimeoutException"></exception>
        SendResult<T> SendCommand<T>(CommandOpcode commandOpCode, byte[] data, int connectionHandleValue,
                                     TimeSpan? timeout = null, string extraInfo = null,
                                     CustomAfterSendHandler customAfterSendHandler = null) where T : CommandResponseBase;

        /// <summary>
        /// Prepares command complete event with a secondary response, to wait for after sending command.
        /// </summary>
        /// <param name="commandOpcode"></param>
        /// <returns></returns>
        PendingCommand PrepareSecondaryResponse(CommandOpcode commandOpcode, int connectionHandleValue);
    }
}
