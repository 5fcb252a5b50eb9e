using CyveZo.Nibelung.Core.Domain;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.HCI.Response
{
    /// <summary>
    /// Represents an HCI Status response.
    /// </summary>
    public class HciStatusResponse : CommandResponseBase
    {
        public HciStatusResponse(CommandOpcode command, byte status, IncomingPacketInfo packetInfo) : base(command, status, packetInfo)
        {
        }

        /// <summary>
        /// Create an HciStatusResponse with a success status
        /// </summary>
        public static HciStatusResponse CreateSuccessResponse(CommandOpcode command)
        {
            // Status 0 is the success code; no packet details are attached.
            return new HciStatusResponse(command, 0, null);
        }

        public static HciStatusResponse CreateSuccessResponse(CommandOpcode command, IncomingPacketInfo packetInfo)
        {
            return new HciStatusResponse(command, 0, packetInfo);
        }

        /// <summary>
        /// Create an HciStatusResponse with a non-success status - i.e. a failure has occurred.
        /// </summary>
        public static HciStatusResponse CreateFailureResponse(CommandOpcode command, byte status)
        {
            // Zero means success here, so it is refused to keep failure responses distinct from
            // CreateSuccessResponse.
            if (status == 0)
            {
                throw new ArgumentException("HCI error code expected. Not Success", nameof(status));
            }

            return new HciStatusResponse(command, status, null);
        }

        /// <summary>
        /// Create an HciStatusResponse from specific data with a pre-filled status
        /// </summary>
        public static HciStatusResponse CreateFromData(CommandOpcode command, byte[] data, int index, IncomingPacketInfo packetInfo)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The status is the single byte at index; an index outside data throws
            // IndexOutOfRangeException rather than ArgumentException.
            return new HciStatusResponse(command, data[index], packetInfo);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            if (IsSuccess)
            {
                return $"HciStatusResponse ({Command}): [IsSuccess]";
            }
            else
            {
                // Failures add the status text and packet details, while success stays a short
                // tag.
                return $"HciStatusResponse ({Command}): [Failure, Status: {StatusMessage}  ({PacketInfoString})]";
            }
        }
    }
}
