using System;
using System.Linq;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using Nibelung.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The return parameters of ReadBluetoothControllerAddress (Command Complete event).
    /// </summary>
    public class ReadBDAddrResponse : CommandResponseBase
    {
        public ReadBDAddrResponse(byte status, byte[] bdAddr, IncomingPacketInfo packetInfo)
            : base(CommandOpcode.ReadBluetoothControllerAddress, status, packetInfo)
        {
            BdAddr = new AddressWithoutType((bdAddr ?? new byte[6]).Reverse());
        }

        /// <summary>
        /// The controller's public address, most significant byte first (reversed from the wire).
        /// </summary>
        public AddressWithoutType BdAddr { get; }

        /// <summary>
        /// Reads the return parameters from index on: status, then the values.
        /// </summary>
        public static ReadBDAddrResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0 || data.Length < index + 1 + 6)
            {
                return new ReadBDAddrResponse(status, null, packetInfo);
            }

            return new ReadBDAddrResponse(status, data.SubArray(index + 1, 6), packetInfo);
        }
    }
}
