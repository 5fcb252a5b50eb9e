/*
 * Builds HCI command byte arrays with StructPack. Each array begins with the command opcode
 * followed by a zero placeholder for the length, then the command's parameters in the order the
 * format string lists them. The format string must have one code per value; adding or reordering a
 * parameter means changing both together.
 */
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.HCI.Manager
{
    internal class HciProtocolPacking
    {
        /// <summary>
        /// The peer address is packed as its address-type byte followed by the bytes from its
        /// AddressWithoutType conversion. Enum settings are cast to byte before packing.
        /// </summary>
        public byte[] PackLeCreateConnectionCommand(CreateConnectionParameters parms)
        {
            return StructPack.Pack("HB HH B Br6b B HH H H HH",
                                        CommandOpcode.LeCreateConnection,
                                        0,       // Dummy_Length
                                        parms.ScanInterval,
                                        parms.ScanWindow,
                                        (byte)parms.InitiatorFilterPolicy,
                                        (byte)parms.PeerAddress.AddressType,
                                        ((AddressWithoutType)parms.PeerAddress).ToByteArray(),
                                        (byte)parms.OwnAddressType,
                                        parms.ConnIntervalMin,
                                        parms.ConnIntervalMax,
                                        parms.FinalConnLatency,
                                        parms.SupervisionTimeout,
                                        parms.MinCeLength,
                                        parms.MaxCeLength);
        }

        /// <summary>
        /// Packs the raw connection handle value and the reason code cast to a byte.
        /// </summary>
        public byte[] PackDisconnectConnect(ConnectionHandle connectionHandle, HciErrorCode reason)
        {
            return StructPack.Pack("HB HB",
                                        CommandOpcode.Disconnect,
                                        0,       // Dummy_Length
                                        connectionHandle.Value,
                                        (byte)reason);
        }

        /// <summary>
        /// Packs only the opcode and the zero length. Unlike the other two methods, it passes the
        /// opcode's Value rather than the opcode itself.
        /// </summary>
        public byte[] PackLeCreateConnectionCancelCommand()
        {
            return StructPack.Pack("HB",
                        CommandOpcode.LeCreateConnectionCancel.Value,
                        0       // Dummy_Length
                        );
        }
    }
}
