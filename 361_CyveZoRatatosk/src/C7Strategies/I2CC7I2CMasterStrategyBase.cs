using System;
using System.Runtime.CompilerServices;
using System.Threading;
using NLog;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.C7Strategies.I2CMaster;
using CyveZo.Ratatosk.Extensions;

namespace CyveZo.Ratatosk.C7Strategies
{
    public abstract class I2CC7I2CMasterStrategyBase : RegisterSpace16Strategy
    {
        #region Private Properties

        private readonly I2CC7PeripheralStrategy _peripheral;
        private readonly short _baseAddress;
        /// <summary>
        /// Divider value for LINE_SPE following the formula in SetupI2CMaster, which is clock/speed
        /// - 1.
        /// </summary>
        private const int I2C_LINE_SPEED_100_KBIT = 0x000140 - 1;
        private const int PER_IIC_PMAD_ADDR = 0x2C;
        /// <summary>
        /// Fixed pause after each go command before status or data is read; it is also the poll
        /// interval in WaitWhileBusy.
        /// </summary>
        private const int InterruptWaitMs = 1; // ms

        #region Register addresses
        /// <summary>
        /// Register addresses are offsets from the base passed in by the subclass, so one class
        /// serves several controller instances.
        /// </summary>
        private short GetRegister(I2CMasterBase register) => (short)(_baseAddress + register);
        private short I2CMaster_ENA => GetRegister(I2CMasterBase.ENA);
        private short I2CMaster_LINE_SPE => GetRegister(I2CMasterBase.LINE_SPE);
        private short I2CMaster_TX_DATA_8BIT => GetRegister(I2CMasterBase.TX_DATA_8BIT);
        private short I2CMaster_SLAVE_ADDR => GetRegister(I2CMasterBase.SLAVE_ADDR);
        private short I2CMaster_I2C_CMD => GetRegister(I2CMasterBase.I2C_CMD);
        private short I2CMaster_TX_DATA_16BIT => GetRegister(I2CMasterBase.TX_DATA_16BIT);
        private short I2CMaster_RX_DATA => GetRegister(I2CMasterBase.RX_DATA);
        private short I2CMaster_STATUS => GetRegister(I2CMasterBase.STATUS);
        #endregion

        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.Communication");

        #endregion

        #region Constructors

        protected I2CC7I2CMasterStrategyBase(CommunicationDevice device, Platform platform, short baseAddress)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (platform == null) throw new ArgumentNullException(nameof(platform));

            _baseAddress = baseAddress;
            _peripheral = new I2CC7PeripheralStrategy(device, platform);
        }
        #endregion Constructors
        #region Public Methods

        public override short Read(Side side, int address)
        {
            side.MustBeLeftOrRight();
            // Only the upper bound is checked because the address is narrowed to a short register
            // value; larger values would be truncated.
            if (address > short.MaxValue) throw new ArgumentOutOfRangeException("address");

            try
            {
                // The following reading process is according to the description in the I2C master peripheral datasheet 
                // within the 'Master Read Transaction' section.
                SetupI2CMaster(side, PER_IIC_PMAD_ADDR);
                WaitWhileBusy(side);
                PeripheralWrite16(side, I2CMaster_TX_DATA_8BIT, (short) address); // Set slave address
                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0004); // Set i2c_go bit to begin writing the address to send
                Thread.Sleep(InterruptWaitMs);
                // On a NACK a stop is attempted before the exception is thrown, so the bus is not
                // left mid-transaction; a failure of the stop itself is only logged.
                if (IsNack(side))
                {
                    TryStopWriteOperation(side);
                    throw new PlatformException(side, "Read: Nack received");
                }

                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0001); // Send Start condition with the mosi_sda_start bit = 1
                WaitWhileBusy(side);
                PeripheralWrite16(side, I2CMaster_SLAVE_ADDR, PER_IIC_PMAD_ADDR); // Set slave address
                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0002); // Set i2c_go bit to send slave address with write 
                //operation to slave device
                Thread.Sleep(InterruptWaitMs);
                // This read relies on the fixed sleeps, not on polling busy, before RX_DATA is
                // sampled.
                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0006); // Set miso_sda_go bit to read slave byte into miso
                //register. The ninth bit is sent as nack
                Thread.Sleep(InterruptWaitMs);

                return PeripheralRead16(side, I2CMaster_RX_DATA);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Read: Error: " + e.Message);
                throw;
            }
        }

        public override void Write(Side side, int address, short value)
        {
            side.MustBeLeftOrRight();
            if (address > short.MaxValue) throw new ArgumentOutOfRangeException("address");
            try
            {
                // The following writing process is according to the description in the I2C master peripheral datasheet 
                // within the 'Master Write Transaction' section.
                SetupI2CMaster(side, PER_IIC_PMAD_ADDR);
                WaitWhileBusy(side);
                PeripheralWrite16(side, I2CMaster_TX_DATA_8BIT, (short) address); // Set slave address
                PeripheralWrite16(side, I2CMaster_TX_DATA_16BIT, value); // Set data to send
                PeripheralWrite16(side, I2CMaster_I2C_CMD,
                    0x0004); // Set i2c_go bit to begin tx of slave address & data
                Thread.Sleep(InterruptWaitMs);
                if (IsNack(side))
                {
                    TryStopWriteOperation(side);
                    throw new PlatformException(side, "Write: Nack received");
                }

                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0001); // Send Stop condition & end communication			
            }
            catch (Exception e)
            {
                Logger.Error(e, "Write: Error: " + e.Message);
                throw;
            }
        }

        #endregion Public Methods

        #region Private methods

        /// <summary>
        /// Enable, speed and slave address are written on every transaction, so no earlier setup
        /// state is assumed.
        /// </summary>
        private void SetupI2CMaster(Side side, short slaveAddress)
        {
            PeripheralWrite16(side, I2CMaster_ENA, 0x0001); // Enable I2C Controller

            // LINE_SPE: 16 bit line speed value
            // LINE_SPE = <Io6 External Bus Clock freq in Hz> / <I2C line speed bps> – 1
            PeripheralWrite16(side, I2CMaster_LINE_SPE, I2C_LINE_SPEED_100_KBIT);

            PeripheralWrite16(side, I2CMaster_SLAVE_ADDR, slaveAddress);
        }

        /// <summary>
        /// The wait is bounded at about 100 polls of at least 1 ms each, and then a
        /// PlatformException is thrown.
        /// </summary>
        private void WaitWhileBusy(Side side)
        {
            for (var busyIterations = 0; busyIterations < 100; busyIterations++)
            {
                if (!IsBusy(side))
                    return;
                Thread.Sleep(InterruptWaitMs);
            }
            throw new PlatformException(side, "Timed out while waiting for I2C ACK");
        }

        private bool IsBusy(Side side) => ReadStatus(side).HasFlag(Status.I2CBusy);
        private bool IsNack(Side side) => ReadStatus(side).HasFlag(Status.Nack);
        private Status ReadStatus(Side side) => (Status)PeripheralRead16(side, I2CMaster_STATUS);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private short PeripheralRead16(Side side, int address) => _peripheral.Read(side, address);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void PeripheralWrite16(Side side, int address, short value) => _peripheral.Write(side, address, value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void TryStopWriteOperation(Side side)
        {
            try
            {
                PeripheralWrite16(side, I2CMaster_I2C_CMD, 0x0001); // Send Stop condition & end communication	
                Logger.Info("StopWriteOperation excecuted successfully.");
            }
            catch (Exception e)
            {
                Logger.Info("Could not excecute StopWriteOperation. " + e.Message);
            }
        }
        #endregion Private methods
    }
}
