using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.System
{
    /// <summary>
    /// One end of the remote link: serializes outgoing packet batches onto the channel and reads
    /// incoming ones. System packets are processed at once; all others go through the dispatch
    /// strategy's queues.
    /// </summary>
    public abstract class RemoteChannelRouterBase : IDisposable
    {
        private readonly IRemoteChannel _channel;
        private readonly IRemoteCommunicationSerializer _serializer;
        private bool _disposed;

        protected RemoteChannelRouterBase(IRemoteChannel channel, IRemoteCommunicationSerializer serializer, ILoggerFactory loggerFactory, string loggerName)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            _serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
            Logger = (loggerFactory ?? new NullLoggerFactory()).CreateLogger(loggerName);
            _channel.DataReceived += OnDataReceived;
        }

        protected ILogger Logger { get; }

        public RemoteCommunicationSystemState State { get; protected set; }

        internal DispatchStrategy DispatchStrategy { get; set; }

        public abstract Task InitializeAsync();

        public abstract Task BeginResetAsync();

        public abstract Task EndResetAsync();

        protected abstract Task OnCommandRootReceived(CommandRoot root);

        protected abstract Task ProcessPacket(CommandRoot root);

        internal abstract Task<IEnumerable<ResponseBase>> ProcessPacket(DispatchItem item);

        protected async Task SendAsync(CommandRoot root)
        {
            DispatchStrategy.AssignSequenceNumber(root);
            await _channel.SendAsync(_serializer.Serialize(root)).ConfigureAwait(false);
        }

        protected async Task ProcessRawCommandRoot(CommandRoot root)
        {
            await ProcessPacket(root.GetSystemPacketsFromCommandRoot()).ConfigureAwait(false);
            DispatchStrategy.Enqueue(root.GetBlePacketsFromCommandRoot());
        }

        protected void LogPerformance(CommandBase command, Guid commandId, TimeSpan elapsed)
        {
            Logger.Debug($"{command.CommandType}, Id: {commandId} answered in {elapsed.TotalMilliseconds} ms");
        }

        private async void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                await OnCommandRootReceived(_serializer.Deserialize(e.Data)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error processing received data: {ex.Message}");
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                _disposed = true;
                _channel.DataReceived -= OnDataReceived;
                DispatchStrategy?.Reset();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
