/*
 * Starts execution at an address by sending two three-byte messages, in order, to 0x28 on the
 * given side.
 */
using System;
using CyveZo.Ratatosk.Communication;
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote4ArmPlatform), Protocols.I2C)]
    public class I2CCoyote4ExecuteFromAddressStrategy : ExecuteFromAddressStrategy
    {
        private readonly I2CCommunicationDevice device;

        public I2CCoyote4ExecuteFromAddressStrategy(CommunicationDevice device)
        {
            this.device = (I2CCommunicationDevice)device;
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void ExecuteFromAddress(Side side, Int32 address)
        {
            // Only the low 16 bits of address are sent, low byte first, so 0x1234 goes out as
            // 0x34, 0x12.
            device.Send(side, (byte)0x28, new byte[3] { 0x03,
                                                       (byte)address, (byte)(address >> 8) }, 0, 3);
            device.Send(side, (byte)0x28, new byte[] { 0x10, 0x00, 0x00 }, 0, 3);
        }
    }
}
