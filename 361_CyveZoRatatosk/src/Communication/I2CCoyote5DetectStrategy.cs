/*
 * Recognises the platform from its version reading and, on a match, builds a Coyote5Platform.
 * While probing it raises the I2C speed to 400 kHz to load flash info and detect fast mode, then
 * sets the speed back to I2CSpeed.I2C before returning the platform.
 */
using System;
using NLog;

namespace CyveZo.Ratatosk.Communication
{
	[ImplementsDetectPlatformStrategyAttribute(typeof(I2CCommunicationDevice), 2000)]
	public class I2CCoyote5DetectStrategy : DetectPlatformStrategy
	{
		private readonly I2CCommunicationDevice device;
		private static readonly Logger logger = LogManager.GetLogger("Ratatosk.Communication");

		public I2CCoyote5DetectStrategy(CommunicationDevice device)
		{
			this.device = device as I2CCommunicationDevice;
		}

		public override DetectPlatformResult DetectPlatform(Side side)
		{
			var reading = Coyote5Platform.ReadVersion(device, side);

			// Any reading whose high byte is not 0x5D ends detection here with
			// DetectPlatformResult(true), before the speed is changed.
			if((reading & 0xFF00) != 0x5D00)
			{
				return new DetectPlatformResult(true);
			}

			device.SetI2CSpeed( side, I2CSpeed.Speed400Khz);
			// For example, a reading of 0x5D23 gives 0x50 | 0x02 = 0x52 as the first byte and 0x03
			// as the second.
			var cap = new Coyote5Platform(
				(byte)((reading & 0xF000) >> 8 | (byte)((reading >> 4) & 0x0F)),
				(byte)(reading & 0x0F));
			
			cap.Protocol = Protocols.I2C;

			// Failing to read flash info only logs at trace level; detection still goes on and
			// returns the platform.
			try
			{
				var nvramStrategy = new I2CCoyote5NvramStrategy(device, cap);
				nvramStrategy.UpdateFlashInfoForPlatform(side);
			}
			catch(Exception ex)
			{
				logger.Trace(ex, "I unable to get the flash info");
			}

			I2CCoyote5CommandBasedStrategy.DetectI2CFastMode(
				cap, device, side);
			
			device.SetI2CSpeed(side, I2CSpeed.I2C);

			return new DetectPlatformResult(cap);
		}
	}
}
