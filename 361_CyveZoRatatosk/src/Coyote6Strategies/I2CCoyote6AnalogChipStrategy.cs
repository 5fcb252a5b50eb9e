using System;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using NLog;

namespace CyveZo.Ratatosk.Coyote6Strategies
{
    /// <summary>
    /// Reaches analog-chip registers indirectly by driving the DSP's own I2C master through
    /// peripheral registers.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C, SpaceName = "AnalogChip")]
    public class I2CCoyote6AnalogChipStrategy : RegisterSpace16Strategy
    {
        #region Addresses
        private const int CLK_CTRL_DSP_CLK_SPD_ADDR = 0x50;
        private const int CLK_CTRL_CLK_ENA_ADDR = 0x51;
        private const int IIC_MASTER_POWER_ON_OFF_ADDR = 0xC0;
        private const int IIC_MASTER_LINE_SPD_ADDR = 0xC1;
        private const int IIC_MASTER_TX_DATA_8BIT_ADDR = 0xC2;
        private const int IIC_MASTER_SLAVE_ADDR = 0xC3;
        private const int IIC_MASTER_IIC_CMD_ADDR = 0xC4;
        private const int IIC_MASTER_TX_DATA_16BIT_ADDR = 0xC5;
        private const int IIC_MASTER_RX_DATA_ADDR = 0xC6;
        private const int IIC_MASTER_STATUS_ADDR = 0xC7;

        private const int PER_IIC_AD4_ADDR = 0x2c;
        #endregion

        private readonly I2CCoyote6PeripheralStrategy peripheralStrategy;

        public I2CCoyote6AnalogChipStrategy([NotNull] CommunicationDevice device, [NotNull] Platform platform)
        {
            if (device == null || platform == null)
            {
                throw new ArgumentException("Given device or platform is null or wrong type");
            }

            peripheralStrategy = new I2CCoyote6PeripheralStrategy(device, platform);
        }

        private void SetupI2CMaster(Side side, short slaveAddr)
        {
            short clk = this.peripheralStrategy.Read(side, CLK_CTRL_DSP_CLK_SPD_ADDR);
            ushort enable = (ushort)this.peripheralStrategy.Read(side, CLK_CTRL_CLK_ENA_ADDR);
            // Bit 0x20 is ORed into the clock-enable register so other enabled clocks stay on.
            enable |= 0x20;
            peripheralStrategy.Write(side, CLK_CTRL_CLK_ENA_ADDR, (short)enable);

            //set I2C master power on 
            peripheralStrategy.Write(side, IIC_MASTER_POWER_ON_OFF_ADDR, 1);

            // set the i2c bus clock speed (source clock is 320k DSP
            // The 240MHz bus clock is divided 64 times to get 3.75MHz
            // and then one more time by the value stored in the
            // regiter output is 320k so divide by 20 0140 = 0d20
            peripheralStrategy.Write(side, IIC_MASTER_LINE_SPD_ADDR, (short)((320 >> clk) - 1));

            // set the device address for i2c to the part ic4304jb 111 for last three bits
            peripheralStrategy.Write(side, IIC_MASTER_SLAVE_ADDR, slaveAddr);
        }

        public override short Read(Side side, int address)
        {
            // The master is reconfigured on every access, so each read or write is independent of
            // earlier state.
            SetupI2CMaster(side, PER_IIC_AD4_ADDR);

            // put the 8 bit analog chip read register into the transmit register
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_8BIT_ADDR, (short)address);

            // perform a 16bit write wirh restart
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x4);


            // we want to perform a i2c recieve with no stop once completed
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x1);

            // wait for 1 ms
            Thread.Sleep(1);

            //  i2c recieve with stop
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x2);

            // wait for 5 ms
            Thread.Sleep(5);

            // The result is taken after the receive with stop; the following 8-bit read and dummy
            // read only complete the transaction.
            short result = peripheralStrategy.Read(side, IIC_MASTER_RX_DATA_ADDR);

            // perform a 8bit i2c read
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x6);

            //dummy read
            peripheralStrategy.Read(side, IIC_MASTER_RX_DATA_ADDR);

            // wait until transfer complete
            for (int i = 0; i < 100; i++)
            {
                var statusRegister = (ushort)peripheralStrategy.Read(side, IIC_MASTER_STATUS_ADDR);
                // Success is low two status bits equal to 1; other patterns keep polling.
                if ((statusRegister & 0x3) == 1)
                {
                    return result;
                }
                Thread.Sleep(1);
            }

            // About 100 polls of at least 1 ms each before giving up; result is discarded on
            // timeout.
            throw new PlatformException(side, "Timed out while waiting for I2c ACK");
        }

        public override void Write(Side side, int address, short value)
        {
            SetupI2CMaster(side, PER_IIC_AD4_ADDR);

            // put the 8 bit analog chip read register into the transmit register
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_8BIT_ADDR, (short)address);

            // put the 16 bit analog chip write data into the 16 bit transmit register  
            peripheralStrategy.Write(side, IIC_MASTER_TX_DATA_16BIT_ADDR, value);

            // perform a 16bit write by setting the bit for 16 bit transfer
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x4);
            // The comment requires at least 6 ms; shortening below that risks an incomplete write
            // before the next command.
            Thread.Sleep(20);// Delay for 20ms. That is - at least 6ms, but this works perfectly, and results in reliable and safe power down in RIC NFB with ch. B CTCAE
            peripheralStrategy.Write(side, IIC_MASTER_IIC_CMD_ADDR, 0x1);
        }
    }
}
