/*
 * Reads two version values from firmware variables on the device, allowed only over I2C or when
 * direct memory access is granted. The DNN version becomes text built from the low bytes of shorts
 * up to the first zero, and the MCU version is the first short as decimal text.
 */
using System;
using CyveZo.Ratatosk;
using CyveZo.Ratatosk.FirmwareHelpers;
using CyveZo.Ratatosk.Product;

namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    // DNN version 
    public class DnnVersion : BlackboardComponent
    {
        private const string DnnVersionName = "osNdp120DnnVersion";
        private const string McuVersionName = "osNdp120McuFirmwareVersion";
        
        public string ReadDnnVersion(Channel channel)
        {
            // The symbol lookup runs before the null check on channel.
            var dnnVersionSymbol = Blackboard.Firmware.Variables[DnnVersionName];
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            // I2C is always accepted; any other protocol also needs direct memory access, or a
            // NotSupportedException is thrown.
            if (channel.CurrentProtocol != Protocols.I2C && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }

            dnnVersionSymbol.Read(channel);

            string dnnVersionStr = "";
            var dnnVersionArray = (short[])dnnVersionSymbol.Value;

            for (int i = 0; i < dnnVersionArray.Length; i++)
            {
                if (dnnVersionArray[i] != 0)
                {
                    // Only the low 8 bits are used, so 0x0141 gives 'A'. If the array has no zero,
                    // every element is used.
                    char ch = (char)(dnnVersionArray[i] & 0xff);
                    dnnVersionStr += ch;
                }
                else
                {
                    break;
                }
            }           
            return dnnVersionStr;
        }

        public string ReadMcuVersion(Channel channel)
        {
            var mcuVersionSymbol = Blackboard.Firmware.Variables[McuVersionName];
            if (channel == null)
            {
                throw new ArgumentNullException("channel");
            }
            if (channel.CurrentProtocol != Protocols.I2C && !channel.IsDirectMemoryAccessGranted)
            {
                throw new NotSupportedException("Unsupported protocol: " + channel.CurrentProtocol);
            }

            mcuVersionSymbol.Read(channel);

            // Only the first element is used, so 260 becomes "260"; an empty array would throw.
            short mcuVersion = ((short[])mcuVersionSymbol.Value)[0];

            return mcuVersion.ToString();
        }        
    }
}
