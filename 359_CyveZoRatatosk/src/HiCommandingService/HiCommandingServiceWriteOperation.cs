/*
 * Base class for write operations. Execute takes the device mutex, asks the subclass's
 * GenerateSegments to split each write command's raw data for the channel's strategy and side, and
 * stores the segments on that command. Only after that does it call the strategy's Write with the
 * whole operation. Commands that do not implement the write-command interface, such as waits and
 * buffer reads, are left untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk.Communication.Strategies.HiCommandingService;
using CyveZo.Ratatosk.ResourceManaging;

namespace CyveZo.Ratatosk.HiCommandingService
{
    public abstract class HiCommandingServiceWriteOperation : HiCommandingServiceOperation
    {
        protected readonly Logger Logger = LogManager.GetLogger(HiCommandingServiceLoggingUtilities.LoggerName);

        protected HiCommandingServiceWriteOperation(IReadOnlyList<HiCommandingServiceCommand> hiCommandingServiceCommands) 
            : base(hiCommandingServiceCommands)
        {
            
        }

        /// <summary>
        /// Used when Execute is called without a timeout.
        /// </summary>
        protected static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(60);

        public virtual void Execute(Channel channel, TimeSpan? timeout = null)
        {
            if (Logger.IsDebugEnabled) Logger.Debug(this, $"Execute: side={channel.Side}, timeout={(timeout == null ? "null" : timeout.Value.TotalMilliseconds.ToString())}");
            using (ResourceManager.WaitOnMutex(CommonMutexNames.GetMutexName(channel.Device)))
            {
                var hiCommandingServiceStrategy = channel.GetHiCommandingServiceStrategy();
                var side = channel.Side;

                // Segments are rebuilt on every Execute, so a later call with a different channel
                // or side replaces the earlier split.
                foreach (var writeHiCommandingServiceOperationCommand in HiCommandingServiceCommands.OfType<IWriteHiCommandingServiceOperationCommand>())
                {
                    if (Logger.IsDebugEnabled) Logger.Debug(this, $"Preparing to write {writeHiCommandingServiceOperationCommand.GetType().Name}: RawData={{{writeHiCommandingServiceOperationCommand.RawData}}}");
                    writeHiCommandingServiceOperationCommand.Segments =
                            GenerateSegments(hiCommandingServiceStrategy,
                                side,
                                writeHiCommandingServiceOperationCommand.RawData);
                }

                if (Logger.IsDebugEnabled) Logger.Debug(this, $"Writing...");

                // Write runs after every write command has its Segments, and it stays inside the
                // mutex scope.
                hiCommandingServiceStrategy.Write(this, side, timeout ?? DefaultTimeout);

                if (Logger.IsDebugEnabled) Logger.Debug(this, $"...done writing.");
            }
        }

        public abstract IReadOnlyList<byte[]> GenerateSegments(HiCommandingServiceStrategy strategy, Side side, IReadOnlyList<byte> data);
    }
}
