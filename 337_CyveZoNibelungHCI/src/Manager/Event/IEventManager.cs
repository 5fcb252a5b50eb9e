using System;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Events;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    /// <summary>
    /// Adds custom command registration, vendor events and opcode text to event dispatching.
    /// </summary>
    public interface IEventManager : IHciEventDispatcher, IDisposable
    {
        // On vendor event received
        event EventHandler<VendorDataEventArgs> OnVendorEventReceived;

        /// <summary>
        /// Gets a registered Opcode from value
        /// </summary>
        /// <param name="opcodeValue">value of opcode</param>
        /// <returns>Registered opcode</returns>
        CommandOpcode GetRegisteredOpcode(ushort opcodeValue);

        /// <summary>
        /// Gets the text from a registered Vendor command based on opcodeValue
        /// </summary>
        /// <param name="opcodeValue">value of opcode</param>
        /// <param name="fullBuffer">Buffer containing all data, including header to display - this is in order to allow the registered Opcode text interpretion to expose buffer information to the event log based on index.</param>
        /// <param name="index">Index of the byte read from the opcode in the buffer to be displayed.</param>
        /// <returns>Description of opcode followed by data as string</returns>
        string GetRegisteredOpcodeText_Send(ushort opcodeValue, byte[] fullBuffer, int index);

        /// <summary>
        /// Gets the text from a registered Vendor command based on opcodeValue
        /// </summary>
        /// <param name="opcodeValue">value of opcode</param>
        /// <param name="fullBuffer">Buffer containing all data, including header to display - this is in order to allow the registered Opcode text interpretion to expose buffer information to the event log based on index.</param>
        /// <param name="index">Index of the byte read from the opcode in the buffer to be displayed.</param>
        /// <returns>Description of opcode followed by data as string</returns>
        string GetRegisteredOpcodeText_Received(ushort opcodeValue, byte[] fullBuffer, int index);

        /// <summary>
        /// Register for Hci Command, in case it is missing as a std Hci command
        /// </summary>
        /// <param name="opcode"></param>
        /// <param name="commandCompleteHandler"></param>
        void RegisterCustomHciCommand(CommandOpcode opcode, CreateFromDataHandler commandCompleteHandler);

        /// <summary>
        /// The bool reports whether a registration was removed.
        /// </summary>
        bool RemoveCustomHciCommand(CommandOpcode opcode);

        /// <summary>
        /// True when a handler is registered for this opcode.
        /// </summary>
        bool IsHciCommandRegistered(CommandOpcode opcode);

        /// <summary>
        /// Workaround method that ensures the startEncryption is always send as a connection specific command
        /// This is to hit HCI_Connection_Complete since HCI_Le_Connection_Complete is bypassed
        /// </summary>
        /// <param name="connectionHandle"></param>
        void SetLeStartEncryptionConnectionHandle(ConnectionHandle connectionHandle);
        /// <summary>
        /// Undoes SetLeStartEncryptionConnectionHandle.
        /// </summary>
        void ResetLeStartEncryptionConnectionHandle();

        /// <summary>
        /// Switches scan merging on or off for advertising reports.
        /// </summary>
        void EnableScanMerging(bool enable);

    }
}
