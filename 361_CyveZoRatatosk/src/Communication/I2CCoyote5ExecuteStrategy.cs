/*
 * Starts execution at an address on the device by sending three-byte commands to I2C register
 * 0x28, queued in one batch and run by Execute. SuperDebug comes from configuration, with its
 * current value as the default. It selects the longer seven-command sequence, which is also used
 * for any address outside 0x18 to 65535; other addresses use a shorter three-command sequence with
 * a 16-bit address.
 */
using System.Security.Permissions;

namespace CyveZo.Ratatosk.Communication
{
    [ImplementsCommunicationStrategyAttribute(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C)]
    public class I2CCoyote5ExecuteStrategy : ExecuteFromAddressStrategy
    {
        private readonly I2CCommunicationDevice device;

        public I2CCoyote5ExecuteStrategy(CommunicationDevice device)
        {
            this.device = device as I2CCommunicationDevice;
			this.ReadSetting();
        }

        private void ReadSetting()
        {
			this.SuperDebug = RatatoskConfiguration.TryGetSetting("CyveZo.Ratatosk.Platforms", "C5SuperDebug", this.SuperDebug);
        }

        [SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode = true)]
        public override void ExecuteFromAddress(Side side, int address)
        {
	        if (SuperDebug || address < 0x18 || address > 65535)
	        {
		        using (var batch = new I2CCommunicationDeviceBatch(device, side))
		        {
			        // The address is split across two commands: bits 16 to 31 go here and bits 0
			        // to 15 go in initializeRrd. For 0x012345 this gives {0x19, 0x01, 0x00} and
			        // {0x19, 0x45, 0x23}.
			        var startAddress = new byte[] {0x19, (byte)(address >> 16), (byte)(address >> 24)};
			        var resetRd = new byte[] {0x07, 0, 0};
			        var resetController = new byte[] {0x06, 0, 0};
			        var initializeRrd = new byte[] {0x19, (byte)address, (byte)(address >> 8)};
			        var wptr = new byte[] {0x0A, 0, 0};
			        var initWptr = new byte[] {0x09, 0, 0};
			        var run = new byte[] {0x14, 0, 0};

			        batch.Send(0x28, startAddress);
			        batch.Send(0x28, resetRd);
			        batch.Send(0x28, resetController);
			        batch.Send(0x28, initializeRrd);
			        batch.Send(0x28, wptr);
			        batch.Send(0x28, initWptr);
			        batch.Send(0x28, run);

			        batch.Execute();
		        }
	        }
	        else
	        {
		        using (var batch = new I2CCommunicationDeviceBatch(device, side))
				{
			        // Only the low 16 bits of the address are sent, which holds because this
			        // branch is reached only for addresses up to 65535.
			        var setAddress = new byte[] {0x15, (byte) address, (byte) (address >> 8)};
			        var setPointer = new byte[] {0x17, (byte) address, (byte) (address >> 8)};
			        var go = new byte[] {0x18, 0, 0};
			        batch.Send(0x28, setAddress);
			        batch.Send(0x28, setPointer);
			        batch.Send(0x28, go);
			        batch.Execute();
		        }
	        }
        }
    }
}
