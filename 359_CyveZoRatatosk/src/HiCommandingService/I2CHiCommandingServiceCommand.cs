/*
 * Holds constants shared by the I2C commands, together with the acknowledgement check they use on
 * replies.
 */
using System.Collections.Generic;
using NLog;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;

namespace CyveZo.Ratatosk.HiCommandingService
{
    abstract class I2CHiCommandingServiceCommand : HiCommandingServiceCommand
    {
        protected const int RetryTimeout = 5000;
        protected const byte OsBufI2CRead = 0x42;
        protected const byte OsBufI2CWrite = 0x52;
        protected const byte OsBufI2CFitEvent = 0x31;
        protected const int WriteMetaDataLength = 4;
        protected const int ReadMetaDataLength = 6;

        protected static bool AckCheck(IReadOnlyList<byte> buffer, byte command, IPlatform platform)
        {
            // Returns false for a null or one-byte buffer. Otherwise it needs the first byte to
            // equal the command and the second to equal the platform's acknowledge value.
            return buffer != null && buffer.Count >= 2 && buffer[0] == command && buffer[1] == platform.CommandAcknowledge;
        }
        
        protected readonly Logger Logger = LogManager.GetLogger(HiCommandingServiceLoggingUtilities.LoggerName);
    }
}
