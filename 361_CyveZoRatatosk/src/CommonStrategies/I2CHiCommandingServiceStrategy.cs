/*
 * Runs a HiCommandingService operation over I2C by stepping through its commands in order and
 * handing each recognised I2C command the side, the platform and the I2C device. Write runs write,
 * wait-event and read-buffer commands and keeps no data. ExecuteCommand also collects the bytes
 * returned by read-buffer commands, and it holds a one-slot semaphore so that only one
 * ExecuteCommand sequence runs on this instance at a time. Each call creates its own timeout
 * token. The two size limits round the device's byte limits down to even numbers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.HiCommandingService;

namespace CyveZo.Ratatosk.CommonStrategies
{
    [ImplementsCommunicationStrategy(deviceType: typeof(I2CCommunicationDevice), platformType: typeof(C7Platform), protocols: Protocols.I2CIfx)]
    public sealed class I2CHiCommandingServiceStrategy : HiCommandingServiceStrategy
    {
        private const int RetryTimeout = 5 * 1000; //5 seconds
        
        private const byte OsBufI2CRead = 0x42; //B
        private const byte OsBufI2CWrite = 0x52; //R
        private const byte OsBufI2CFitEvent = 0x31; //1

        private const int WriteMetaDataLength = 4;

        private readonly I2CCommunicationDevice _i2CCommunicationDevice;
        /// <summary>
        /// An initial count of 1 makes this a mutex, which lets one ExecuteCommand run at a time on
        /// this instance.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public I2CHiCommandingServiceStrategy(CommunicationDevice device, IPlatform platform) : base(device, platform)
        {
            // Construction fails for any other device type, so _i2CCommunicationDevice is never
            // null afterwards.
            _i2CCommunicationDevice = device as I2CCommunicationDevice ?? throw new InvalidOperationException("Device must be an I2CCommunicationDevice");
        }

        public override void Write(HiCommandingServiceOperation hiCommandingServiceOperation, Side side, TimeSpan timeout)
        {
            // The token cancels once timeout has elapsed from this point. Only the wait-event
            // commands receive it, so write and read-buffer commands are not bounded by it.
            using (var cts = new CancellationTokenSource(timeout))
            {
                foreach (var hiCommandingServiceCommand in hiCommandingServiceOperation.HiCommandingServiceCommands)
                {
                    // Commands of any other type match no case and are skipped, and read-buffer
                    // results are discarded in this method.
                    switch (hiCommandingServiceCommand)
                    {
                        case I2CWriteHiCommandingServiceCommand i2CWriteHiServiceCommand:
                            i2CWriteHiServiceCommand.Execute(side, Platform, _i2CCommunicationDevice);
                            break;

                        case I2CWaitEventHiCommandingServiceCommand i2CWaitEventHiServiceCommand:
                            i2CWaitEventHiServiceCommand.Execute(side, Platform, _i2CCommunicationDevice, cts.Token);
                            break;

                        case I2CReadBufferHiCommandingServiceCommand i2CReadBufferHiServiceCommand:
                            i2CReadBufferHiServiceCommand.Execute(side, Platform, _i2CCommunicationDevice, this);
                            break;
                    }
                }
            }
        }

        public override IReadOnlyList<byte> ExecuteCommand(HiCommandingServiceOperation hiCommandingServiceOperation, Side side, TimeSpan timeout)
        {
            // One deadline covers both the wait for the semaphore and every wait-event command
            // below.
            using (var cts = new CancellationTokenSource(timeout))
            {
                var cancellationToken = cts.Token;
                var result = new List<byte>();
                
                // The semaphore is taken before the try, so Release runs only after a successful
                // Wait. If the deadline passes while waiting, Wait throws
                // OperationCanceledException and nothing is released.
                _semaphore.Wait(cancellationToken);

                try
                {
                    foreach (var hiCommandingServiceCommand in hiCommandingServiceOperation.HiCommandingServiceCommands)
                    {
                        switch (hiCommandingServiceCommand)
                        {
                            case I2CSendEventHiCommandingServiceCommand i2CSendEventHiServiceCommand:
                                i2CSendEventHiServiceCommand.Execute(side, Platform, _i2CCommunicationDevice);
                                break;

                            case I2CReadBufferHiCommandingServiceCommand i2CReadBufferHiCommandingServiceCommand:
                                var data = i2CReadBufferHiCommandingServiceCommand.Execute(side, Platform, _i2CCommunicationDevice, this);
                                // Buffers are appended in command order. With no read-buffer
                                // command, the result is an empty list.
                                result.AddRange(data);
                                break;

                            case I2CWaitEventHiCommandingServiceCommand i2CWaitEventHiCommandingServiceCommand:
                                i2CWaitEventHiCommandingServiceCommand.Execute(side, Platform, _i2CCommunicationDevice, cancellationToken);
                                break;
                        }
                    }

                    return result;
                }
                finally
                {
                    _semaphore.Release();
                }
            }
        }

        public override int GetMaxReceiveSize(Side _)
        {
            // Subtracts the platform's read header, then rounds down to an even count. For
            // example, 64 bytes with a 5-byte header gives 59, which becomes 58. The side is
            // ignored.
            return (Device.MaxReceiveBytes - Platform.HostI2CCommandReadHeaderSize) / 2 * 2; 
        }

        public override int GetMaxSendSize(Side _)
        {
            // Reserves 5 bytes and rounds down to even, so a 64-byte limit yields 58.
            return ((Device.MaxSendBytes - 5) / 2 * 2);
        }
    }
}
