/*
 * Reads and writes 16-bit NP registers by driving an SPI controller through
 * I2CCoyote5PeripheralStrategy's peripheral registers. Each access switches the controller on,
 * writes the target address in high and low halves, issues a read or write command and then polls
 * the ready register. The SPI data word is read only after the controller reports ready.
 */
namespace CyveZo.Ratatosk.Communication
{
	[ImplementsCommunicationStrategyAttribute(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C, SpaceName = "NP")]
	public class I2CCoyote5NPStrategy : RegisterSpace16Strategy
	{
		private readonly I2CCoyote5PeripheralStrategy peripheralStrategy;

		private const int SpiPageDataPeriph = 0x100;
		private const int SpiStartPageDataPeriph = 0x101;
		private const int SpiCommandPeriph = 0x102;
		private const int SpiAddrHighPeriph = 0x104;
		private const int SpiAddrLowPeriph = 0x108;
		private const int SpiReadyPeriph = 0x110;
		private const int SpiDataWordPeriph = 0x140;
		private const int SpiModeNoBytesPeriph = 0x141;
		private const int SpiWritePageSizePeriph = 0x142;
		private const int SpiPowerPeriph = 0x144;
		private const int SpiReadPageSizePeriph = 0x145;
		private const int SpiWaitStateEnablePeriph = 0x148;

		/// <summary>
		/// ORed into every register address before it is sent, so address 0x0010 goes out as high
		/// half 0x00C0 and low half 0x0010.
		/// </summary>
		private const int NpRegisterSpaceOffset = 0xC00000; 

		private const ushort SpiReadCommand = 0x8000;
		private const ushort SpiWriteCommand = 0x4000;
		private const ushort SpiRead1Command = 0x2000;

		private static short SpiPowerOn = 0x0001;
		internal static int SpiPageSize = 128;

		/// <summary>
		/// Throws ArgumentException when the device is not an I2CCommunicationDevice or the
		/// platform is null.
		/// </summary>
		public I2CCoyote5NPStrategy(CommunicationDevice device, Platform platform)
		{
			var i2cDevice = device as I2CCommunicationDevice;
			if (i2cDevice == null || platform == null)
			{
				throw new System.ArgumentException("Given device or platform is null or wrong type");
			}
			this.peripheralStrategy = new I2CCoyote5PeripheralStrategy(i2cDevice, platform);
		}

		public override short Read(Side side, int address)
		{
			// Only even register addresses are accepted; an odd one throws before any bus traffic.
			if((address&0x1)!=0)
			{
				throw new System.ArgumentException("The register address must be even.");
			}

			address |= NpRegisterSpaceOffset;
			EnablePlatformSPIDriverForNP(side);
            peripheralStrategy.Write(side, SpiAddrHighPeriph, (short)(address >> 16));
            peripheralStrategy.Write(side, SpiAddrLowPeriph, (short)(address & 0xffff));
            peripheralStrategy.Write(side, SpiCommandPeriph, (short)SpiRead1Command);
			WaitForSpiController(side);
			// The result comes from the SPI data word register after the controller reports ready.
			return peripheralStrategy.Read(side, SpiDataWordPeriph);
		}

		public override void Write(Side side, int address, short value)
		{
			if ((address & 0x1) != 0)
			{
				throw new System.ArgumentException("The register address must be even.");
			}
			EnablePlatformSPIDriverForNP(side);
			address |= NpRegisterSpaceOffset;

			peripheralStrategy.Write(side, SpiAddrHighPeriph, (short)(address >> 16));
			peripheralStrategy.Write(side, SpiAddrLowPeriph, (short)(address & 0xffff));
			// A write is sent as a one-entry page: page size 1, start index 0, then the value into
			// the page data register, followed by the write command.
			peripheralStrategy.Write(side, SpiWritePageSizePeriph, (short)1);
			peripheralStrategy.Write(side, SpiStartPageDataPeriph, 0);
			peripheralStrategy.Write(side, SpiPageDataPeriph, value);
			peripheralStrategy.Write(side, SpiCommandPeriph, (short)SpiWriteCommand);
			WaitForSpiController(side);
		}

		/// <summary>
		/// Powers on the SPI controller and sets its mode and wait-state registers to 1. Read and
		/// Write call it before every access.
		/// </summary>
		private void EnablePlatformSPIDriverForNP(Side side)
		{
			peripheralStrategy.Write(side, SpiPowerPeriph, SpiPowerOn);
			peripheralStrategy.Write(side, SpiModeNoBytesPeriph, 0x01);
			peripheralStrategy.Write(side, SpiWaitStateEnablePeriph, 0x01);
		}

		/// <summary>
		/// Polls the ready register up to 100 times with no delay between reads and returns once
		/// bit 0 is set. Otherwise it throws PlatformException.
		/// </summary>
		private void WaitForSpiController(Side side)
		{
			for(int i = 0; i < 100; i++)
			{
				var controllReadyStatus = peripheralStrategy.Read(side, SpiReadyPeriph);
				var csBit = controllReadyStatus & 0x1;
				if(csBit ==1)
				{
					return;
				}
			}
			throw new PlatformException(side, "SPI controller not ready");
		}
	}
}
