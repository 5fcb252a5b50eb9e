/*
 * Reaches analog chip registers through the Coyote5's built-in I2C master, driving that master
 * only through peripheral register reads and writes. Every Read and Write first configures the
 * master: clock enable, power, line speed and slave address. It then issues command codes to the
 * command register with fixed sleeps between steps. Reads poll the status register for completion,
 * while writes rely on a fixed settle delay.
 */
using System;
using System.Threading;

namespace CyveZo.Ratatosk.Communication
{
    /// <summary>
    /// The strategy to read and write from an analog register in Coyote via an I2CCommunicationDevice.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote5Platform), Protocols.I2C, SpaceName = "AnalogChip")]
    public class I2CCoyote5AnalogChipStrategy : RegisterSpace16Strategy
    {
        #region Supporting addresses

        const int CLK_CTRL_DSP_CLK_SPD_ADDR = 0x50;
        const int CLK_CTRL_CLK_ENA_ADDR = 0x51;

        const int IIC_MASTER_POWER_ON_OFF_ADDR = 0xC0;
        const int IIC_MASTER_LINE_SPD_ADDR = 0xC1;
        const int IIC_MASTER_TX_DATA_8BIT_ADDR = 0xC2;
        const int IIC_MASTER_SLAVE_ADDR = 0xC3;
        const int IIC_MASTER_IIC_CMD_ADDR = 0xC4;
        const int IIC_MASTER_TX_DATA_16BIT_ADDR = 0xC5;
        const int IIC_MASTER_RX_DATA_ADDR = 0xC6;
        const int IIC_MASTER_STATUS_ADDR = 0xC7;
        const int IIC_MASTER_PULLUP_ANA_ADDR = 0xCA;

        const int PER_IIC_AD4_ADDR = 0x2B;

        #endregion

        readonly I2CCoyote5PeripheralStrategy peripheralStrategy;
        readonly I2CCommunicationDevice device;

        public I2CCoyote5AnalogChipStrategy(CommunicationDevice device, Platform platform)
        {
            this.device = device as I2CCommunicationDevice;

            if ((device == null) || (platform == null))
				throw new ArgumentException("Given device or platform is null or wrong type");

            peripheralStrategy = new I2CCoyote5PeripheralStrategy(device, platform);
        }
        #region Private methods

        /// <summary>
        /// Line speed is derived from the DSP clock divider, so a divider of 2 gives (320 &gt;&gt;
        /// 2) - 1 = 79. Bit 5 is ORed into the existing clock-enable value so other clocks keep
        /// their bits; 0x0001 becomes 0x0021.
        /// </summary>
        private void setupI2CMaster(Side side, short slaveAddr)
        {
            short clkDiv = peripheralStrategy.Read(side, CLK_CTRL_DSP_CLK_SPD_ADDR);
            ushort clkEna = (ushort)peripheralStrategy.Read(side, CLK_CTRL_CLK_ENA_ADDR);
            clkEna = (ushort)(clkEna | (1 << 5));
            peripheralStrategy.Write(side, CLK_CTRL_CLK_ENA_ADDR, (short)clkEna);

            peripheralStrategy.Write(side, IIC_MASTER_POWER_ON_OFF_ADDR, 1);
            peripheralStrategy.Write(side, IIC_MASTER_LINE_SPD_ADDR, (short)((320 >> clkDiv) - 1));
            peripheralStrategy.Write(side, IIC_MASTER_SLAVE_ADDR, slaveAddr);
        }

        #endregion

        public override short Read(Side side, int address)
        {
            // Set up master
            setupI2CMaster(side, PER_IIC_AD4_ADDR);

            // Transfer address
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_8BIT_ADDR, (short)address);
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 4);

            // Send STA and address
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 1);
            Thread.Sleep(1);

            // Read byte with ACK
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 2);
            Thread.Sleep(5);
            // Only this byte becomes the result. The byte from the later no-ACK read is read and
            // dropped.
            short retVal = peripheralStrategy.Read(side, IIC_MASTER_RX_DATA_ADDR);

            // Read byte with no ACK
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 6);
            peripheralStrategy.Read(side, IIC_MASTER_RX_DATA_ADDR);

            // Wait for master to report ACK
            for (int i = 0; i < 100; i++)
            {
                // Polls up to 100 times with 1 ms sleeps, so at least about 100 ms pass before the
                // timeout exception. Only status low bits equal to 1 count as success.
                if ((peripheralStrategy.Read(side, IIC_MASTER_STATUS_ADDR) & 3) == 1)
                    return retVal;
                Thread.Sleep(1);
            }

            throw new PlatformException(side, "Timed out while waiting for I2c ACK");
        }

        public override void Write(Side side, int address, short value)
        {
            // Set up master
            setupI2CMaster(side, PER_IIC_AD4_ADDR);

            // Transfer address + value
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_8BIT_ADDR, (short)address);
            // Both data registers are loaded before the single command that transmits them.
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_16BIT_ADDR, value);

            // Send STA, address and 16-bit data
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 4);

            // Assuming at the analog chip does not hold the serial line.
            // So wait for converter to settle.
            Thread.Sleep(20);

            // Generate Stop
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 1);
        }
    }
}
