/*
 * Reads a block of bytes from a device over BLE. It sends a command through the blackboard's DSP
 * command synchronizer and assembles the replies that arrive as notifications. BleReadSymbols
 * resets the receive fields, subscribes CheckNotification, pushes the command and then polls the
 * completion flag that the handler sets. Both methods share these fields, so each instance should
 * run only one read at a time. After the data arrives, or on timeout, the read unsubscribes and
 * sends an empty command to clear the synchronizer.
 */
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using System;
using System.Linq;
using System.Collections.Generic;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Algorithm.Palpatine6
{
    public class BleDirectReadHandler : BlackboardComponent
    {
        private bool _isCompleted = false;
        /// <summary>
        /// 0 means waiting for the header packet; 1 means appending continuation packets until the
        /// expected size is reached.
        /// </summary>
        private int _receiveState = 0;
        private int _receivedSize = 0;
        /// <summary>
        /// The payload size announced by the first packet's length field, used to decide when the
        /// read is done.
        /// </summary>
        private int _receivedExpectedSize = 0;

        private List<byte> _receivedBytes;
        private short _commandIdValue;

        [Hidden]
        public byte[] BleReadSymbols(Channel channel, string commandIdName, short commandIdValue, int expectedAmountOfBytes)
        {
            _isCompleted = false;
            _receiveState = 0;
            _receivedSize = 0;
            _receivedExpectedSize = 0;
            _receivedBytes = new List<byte>();
            // The low byte of this value is compared with byte 3 of incoming packets to recognise
            // the reply.
            _commandIdValue = commandIdValue;

            // The handler is subscribed before the command goes out, so a reply that arrives right
            // after sending is not lost.
            channel.SubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

            short commandId = (short)Blackboard.Properties[commandIdName].Value;
            var syncer = Blackboard.Synchronizers.Values.FirstOrDefault(s => s is DspCommandSynchronizer);

            var command = new DspCommand(commandId, false, new short[] { commandIdValue });
            syncer.Synchronize(channel, SynchronizationType.Incremental);
            syncer.Update(command, true);
            syncer.Synchronize(channel, SynchronizationType.Incremental);

            DateTime syncStart = DateTime.Now;

            // Polls every 100 ms and gives up after 15 s; a timeout unsubscribes and clears the
            // command before throwing.
            while (!_isCompleted)
            {
                // 15000 ms at 100 ms per sleep allows about 150 polls.
                if ((DateTime.Now - syncStart).TotalMilliseconds > 15000)
                {
                    channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);
                    ClearSynchronizer(channel, commandId, syncer);
                    throw new BlackboardException("timeout for reading symbols over BLE");
                }
                System.Threading.Thread.Sleep(100);
            }

            channel.UnsubscribeNotification(BleFitCharacteristics.NotifyName, CheckNotification);

            // This compares against the caller's expected count, not the size from the header, so
            // a complete reply of another length still throws.
            if(_receivedSize != expectedAmountOfBytes)
            {
                throw new BlackboardException("received symbol array size does not match expected size");
            }

            ClearSynchronizer(channel, commandId, syncer);

            return _receivedBytes.ToArray();
        }

        private static void ClearSynchronizer(Channel channel, short commandId, BlackboardSynchronizer syncer)
        {
            var command = new DspCommand(commandId, false, new short[]{});
            syncer.Update(command, true);
            syncer.Synchronize(channel, SynchronizationType.Incremental);
        }

        [Hidden]
        public void CheckNotification(object sender, BleNotificationEventArgs args)
        {
            byte[] responseData = args.Value.ToArray();

            switch (_receiveState)
            {
                case 0:
                    // A header packet needs at least 4 bytes, 20 in byte 2 and the command value's
                    // low byte in byte 3. In state 0, any other packet is ignored.
                    if ((responseData.Length >= (2 + 2)) && (responseData[2] == 20) && (responseData[3] == (byte)_commandIdValue)) 
                    {
                        // The first two bytes give a length; subtracting 2 gives the payload size.
                        // For example, 102 means 100 bytes: a 20-byte first packet adds 16 and
                        // leaves 84 for later packets.
                        _receivedExpectedSize = BitConverter.ToUInt16(responseData, 0) - 2;
                        _receivedSize += responseData.Length - 4;
                        _receivedBytes.AddRange(responseData.Skip(4));

                        if (_receivedSize == _receivedExpectedSize)
                        {
                            _isCompleted = true;
                        }
                        else
                        {
                            _receiveState = 1;
                        }
                    }
                    break;

                case 1:
                    // Later packets carry only payload. Completion needs an exact match, so
                    // overshooting never completes and the read times out.
                    _receivedSize += responseData.Length;
                    _receivedBytes.AddRange(responseData);

                    if(_receivedSize == _receivedExpectedSize)
                    {
                        _isCompleted = true;
                        // Returning to state 0 lets the next read recognise its header packet.
                        _receiveState = 0;
                    }
                    break;

                default:
                    throw new Exception("Error in receiver state machine.");
            }
        }
    }
}
