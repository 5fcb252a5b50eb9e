using System;
using System.Linq;
using System.Threading;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.Product;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Hybrid.Dooku3.Controls.Shared
{
    /// <summary>
    /// Reads service-mode values over BLE: the DSP command code and the DFU command are written to
    /// HdiCommand, and the answer comes on HdiNotify as a 4-byte header and a UInt16.
    /// </summary>
    public static class OsEventHandlerShared
    {
        private const int TIMEOUT = 10000;

        internal static uint ReadGattCharateristicInServiceMode(Channel channel, short dspCommandCode, DfuCommands dfuCommand)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            uint result = 0;
            using (var received = new ManualResetEventSlim(false))
            {
                EventHandler<BleNotificationEventArgs> resultReceived = (sender, args) =>
                {
                    var array = args.Value.ToArray();
                    if (array.Length >= 6)
                    {
                        result = BitConverter.ToUInt16(array, 4);
                        received.Set();
                    }
                };

                channel.SubscribeNotification(HdiServiceCharacteristics.HdiNotify, resultReceived);
                try
                {
                    channel.WriteGatt(HdiServiceCharacteristics.HdiCommand, BitConverter.GetBytes(dspCommandCode).Concat(BitConverter.GetBytes((short)dfuCommand)).ToArray());
                    if (!received.Wait(TIMEOUT))
                    {
                        throw new BlackboardException($"Timeout for reading Gatt Charateristic {dfuCommand} over BLE");
                    }
                }
                finally
                {
                    channel.UnsubscribeNotification(HdiServiceCharacteristics.HdiNotify, resultReceived);
                }
            }

            return result;
        }

        /// <summary>
        /// The DSP command codes of the HdiCommand characteristic.
        /// </summary>
        public enum DspCommandCode : short
        {
            Dfu = 0x01
        }

        /// <summary>
        /// The DFU commands, as the Dooku2 service mode numbers them.
        /// </summary>
        public enum DfuCommands : short
        {
            DfuQueryUpdateStatus = 0x04,
            DfuCheckDfc = 0x4a
        }
    }
}
