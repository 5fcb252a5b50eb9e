/*
 * Parses the reply to the vendor echo HCI command into a response that keeps the echoed bytes.
 * CreateFromData reads a status byte at index and treats every later byte as echo data. It unpacks
 * that into an EchoResponse through StructPack, then attaches the incoming packet info. ToString
 * prints the data as hex pairs.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Exceptions;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    [ExcludeFromCodeCoverage]
    public class EchoResponse : JalvivikCommandResponseBase
    {
        public IReadOnlyCollection<byte> ResponseData { get; }

        public EchoResponse(byte status, byte[] responseData) : base(Stack.JalvivikCommandOpcode.JalvivikHciEcho, status, null)
        {
            ResponseData = responseData ?? throw new System.ArgumentNullException(nameof(responseData));
        }

        public static EchoResponse CreateFromData(byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new System.ArgumentNullException(nameof(data));

            // The status byte at index is not echo data: 8 bytes with index 2 leave 5 echo bytes,
            // and a reply with nothing after the status is rejected.
            var responseDataLength = data.Length - index - 1;
            if (responseDataLength < 1) throw new HciCommandException(Stack.JalvivikCommandOpcode.JalvivikHciEcho, "Echo data response is too short");

            var result = (EchoResponse)StructPack.Unpack(typeof(EchoResponse), $"B{responseDataLength}b", data.Skip(index).ToArray());
            result.PacketInfo = packetInfo;

            return result;
        }

        public override string ToString()
        {
            var dataText = string.Join(" ", ResponseData.Select(a => a.ToString("X2")));
            return base.ToString() + ",  Echo: [Response Data: " + dataText + "]";
        }
    }
}
