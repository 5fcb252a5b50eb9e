using System;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// The answer to a command whose return parameters are one value of type T, unpacked from the
    /// bytes after the status by a StructPack format ("8b" for 8 bytes, "b" for all the rest).
    /// </summary>
    public class GenericResponse<T> : CommandResponseBase
    {
        public GenericResponse(CommandOpcode command, byte status, IncomingPacketInfo packetInfo)
            : base(command, status, packetInfo)
        {
        }

        public GenericResponse(GenericResponse<T> response, T data)
            : base(response.Command, (byte)response.Status, response.PacketInfo, response.ConnectionHandleValue)
        {
            Data = data;
        }

        private GenericResponse(CommandOpcode command, byte status, T data, IncomingPacketInfo packetInfo)
            : base(command, status, packetInfo)
        {
            Data = data;
        }

        public T Data { get; }

        public static GenericResponse<T> CreateSuccessResponse(CommandOpcode command, T data, IncomingPacketInfo packetInfo)
        {
            return new GenericResponse<T>(command, 0, data, packetInfo);
        }

        public static GenericResponse<T> CreateFailureResponse(CommandOpcode command, HciErrorCode status, IncomingPacketInfo packetInfo)
        {
            return new GenericResponse<T>(command, (byte)status, packetInfo);
        }

        public static GenericResponse<T> CreateFailureResponse(CommandOpcode command, byte status, IncomingPacketInfo packetInfo)
        {
            return new GenericResponse<T>(command, status, packetInfo);
        }

        /// <summary>
        /// Reads the status at index, then on success the value by the format from the bytes after it.
        /// </summary>
        public static GenericResponse<T> CreateFromData(CommandOpcode command, string format, byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));

            var status = data[index];
            if (status != 0)
            {
                return new GenericResponse<T>(command, status, packetInfo);
            }

            var rest = new byte[data.Length - index - 1];
            Array.Copy(data, index + 1, rest, 0, rest.Length);
            return new GenericResponse<T>(command, status, (T)StructPack.Unpack(format, rest)[0], packetInfo);
        }
    }
}
