using System.Collections.Generic;

namespace CyveZo.Ratatosk.Communication.ServiceContracts
{
    /// <summary>
    /// Turns the entries of a batch request into bus commands, in request order. Receive entries
    /// fill the given buffers, one per receive entry in order.
    /// </summary>
    public static class I2CRequestMapper
    {
        public static IEnumerable<I2CBatchCommand> MapToI2CCommands(this BatchRequest request, IList<byte[]> receiveBuffers)
        {
            var receiveIndex = 0;
            foreach (var data in request.BatchData)
            {
                if (data.SendRequestData is { } send)
                {
                    yield return new I2CSendCommand((Side)send.Side, null, (byte)send.Address, send.Array.ToByteArray(), send.Offset, send.Count);
                }
                else if (data.ReceiveRequestData is { } receive)
                {
                    yield return new I2CReceiveCommand((Side)receive.Side, null, (byte)receive.Address, receiveBuffers[receiveIndex++], receive.Offset, receive.Count);
                }
                else if (data.SetSpeedRequestData is { } speed)
                {
                    yield return new SetI2CSpeedCommand((Side)speed.Side, null, (I2CSpeed)speed.Speed);
                }
            }
        }
    }
}
