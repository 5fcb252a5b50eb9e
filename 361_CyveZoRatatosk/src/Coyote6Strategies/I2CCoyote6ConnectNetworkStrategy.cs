namespace CyveZo.Ratatosk.Coyote6Strategies
{
    using System;

    using NLog;

    using CyveZo.Ratatosk.Communication;
    using CyveZo.Ratatosk.ResourceManaging;

    /// <summary>
    /// Provides a strategy for connecting the network for one side.
    /// </summary>
    [ImplementsCommunicationStrategy(typeof(I2CCommunicationDevice), typeof(Coyote6Platform), Protocols.I2C)]
    public class I2CCoyote6ConnectNetworkStrategy : ConnectNetworkStrategy
    {
        /// <summary>
        /// The connect ISI mode
        /// </summary>
        private const int ConnectIsi = 0x3E;

        /// <summary>
        /// The poll ISI mode
        /// </summary>
        private const int PollIsi = 0x3F;

        /// <summary>
        /// Stores a reference to the device used by this strategy.
        /// </summary>
        private readonly I2CCommunicationDevice device;

        /// <summary>
        /// Stores a reference to the logger.
        /// </summary>
        private Logger _logger;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        private ILogger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger("I2CCoyote6ConnectNetworkStrategy")); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="I2CCoyote6ConnectNetworkStrategy" /> class.
        /// </summary>
        /// <param name="cd">The communication device.</param>
        public I2CCoyote6ConnectNetworkStrategy(CommunicationDevice cd)
        {
            this.device = cd as I2CCommunicationDevice;

            if (device == null)
            {
                throw new ArgumentException("Must be a valid I2C based communication device", "cd");
            }
        }

        /// <summary>
        /// Sets the other network address.
        /// </summary>
        /// <param name="side">The active side.</param>
        /// <param name="otherAddress">The other address.</param>
        public override void SetOtherNetworkAddress(Side side, FittingNetworkAddress otherAddress)
        {
            // All writes go into one batch and are sent together by Execute, under the device
            // mutex so they are not interleaved with other traffic.
            var cleanAddress = BitManipulations.ToDspUInt32(otherAddress.GetByType<NetworkAddress>().Address);

            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(device)))
            using (var cdb = new I2CCommunicationDeviceBatch(device, side))
            {
                // Mode 3 selects connect first; the next three mode-29 writes carry the address
                // high half, then the low half, then the side.
                WriteIsi(cdb, 3, ConnectIsi);

                // WriteIsi sends only the low 16 bits, so the address must be split into two
                // halves.
                WriteIsi(cdb, 29, cleanAddress >> 16);
                WriteIsi(cdb, 29, cleanAddress);
                WriteIsi(cdb, 29, (int)side);

                cdb.Execute();
            }
        }

        /// <summary>
        /// Polls the network status.
        /// </summary>
        /// <param name="side">Side we would like to read</param>
        /// <returns><c>true</c> if connected, otherwise <c>false</c></returns>
        public override bool PollNetworkStatus(Side side)
        {
            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(device)))
            {
                using (var cdb = new I2CCommunicationDeviceBatch(device, side))
                {
                    WriteIsi(cdb, 3, PollIsi);

                    // The poll command needs a zero argument before the status can be read.
                    WriteIsi(cdb, 29, 0);

                    cdb.Execute();
                }

                var buffer = new byte[2];
                // The status read stays inside the mutex so that no other transfer runs between
                // the poll and its result.
                device.Receive(side, 0x28, buffer);

                var connectResult = BitConverter.ToInt16(buffer, 0);
                Logger.Debug("Poll network status result: {0}", connectResult);
                // The reply is read as a little-endian Int16 on common hosts; only a value of 1
                // means connected.
                return connectResult == 1;
            }
        }

        /// <summary>
        /// Writes an ISI value, two bytes at a time.
        /// </summary>
        /// <param name="batch">The batch to add the ISI command to.</param>
        /// <param name="isi">The ISI flag to set.</param>
        /// <param name="argument">The argument.</param>
        private static void WriteIsi(I2CCommunicationDeviceBatch batch, byte isi, int argument)
        {
            ////we send the LSB first in order to support both 2 byte and 3 byte mode.
            var buffer = new[] { isi, (byte)argument, (byte)(argument >> 8) };
            // Every value goes out as a three-byte frame: the mode byte first, then the argument
            // low byte, then the high byte.
            batch.Send(0x28, buffer);
        }
    }
}
