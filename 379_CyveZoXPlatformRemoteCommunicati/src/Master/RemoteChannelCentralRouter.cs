/*
 * Carries command traffic from the central side over a remote channel and matches each reply to
 * its request. SendAsync wraps a command in a Central-origin CommandRoot and registers it in
 * PendingCommands under its Id. It then sends it and waits until DispatchResponse signals the
 * entry with a response carrying the same Id. Received roots are screened in OnCommandRootReceived
 * and split into dispatch items: events go to the registered event dispatcher, responses go to
 * pending commands, and commands are only logged. A shared State gates both directions: Ready
 * after InitializeAsync, Resetting after BeginResetAsync, and Live once EndResetAsync gets a
 * successful reset reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.Utility;
using CyveZo.XPlatform.RemoteCommunication.Domain.BaseClasses;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;
using CyveZo.XPlatform.RemoteCommunication.Domain.Names;
using CyveZo.XPlatform.RemoteCommunication.Domain.Objects.System;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.RemoteCommunication.Central.Master
{
    internal class RemoteChannelCentralRouter : RemoteChannelRouterBase, IRemoteChannelCentralRouter
    {
        #region Fields

        private readonly ICentralSettings _settings;
        /// <summary>
        /// This field stays null until RegisterEventDispatcher is called. Until then, any event
        /// that reaches DispatchEvent throws InvalidOperationException.
        /// </summary>
        private IEventDispatcher _eventDispatcher;

        #endregion

        #region Properties

        /// <summary>
        /// Entries are keyed by command Id. An entry is added in SendAsync before sending and
        /// removed in WaitForCommandResponse, whether the wait succeeds or times out.
        /// </summary>
        protected ConcurrentDictionary<Guid, PendingCommand> PendingCommands { get; }
        RemoteCommunicationSystemState IRemoteChannelCentralRouter.State => base.State;

        #endregion

        public RemoteChannelCentralRouter(IRemoteChannel channel, IRemoteCommunicationSerializer serializer, ICentralSettings settings, ILoggerFactory loggerFactory)
            : base(channel, serializer, loggerFactory, "RemoteChannelCentralRouter")
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
            PendingCommands = new ConcurrentDictionary<Guid, PendingCommand>();
            // The strategy is stored on the base property. EndResetAsync resets it before it
            // resends the reset command.
            DispatchStrategy = new CentralDispatchStrategy(Logger, this, settings);
        }

        public void RegisterEventDispatcher(IEventDispatcher eventDispatcher)
        {
            _eventDispatcher = eventDispatcher ?? throw new ArgumentNullException(nameof(eventDispatcher));
        }

        /// <summary>
        /// Moving to Ready lets only LocalClasses commands through SendAsync. In this class, only
        /// EndResetAsync later sets Live.
        /// </summary>
        public override Task InitializeAsync()
        {
            return Task.Run(() =>
            {
                State = RemoteCommunicationSystemState.Ready;
            });
        }

        public async Task<T> SendAsync<T>(CommandBase command, TimeSpan timeout) where T : ResponseBase
        {
            if (command == null) throw new ArgumentNullException(nameof(command));

            // The command is rejected only when all three nested tests fail. It passes in Live, in
            // Ready with a LocalClasses command, or in Resetting with ResetSystem. For example, a
            // non-LocalClasses command sent while Ready throws.
            if (State != RemoteCommunicationSystemState.Live)
                if (State != RemoteCommunicationSystemState.Ready || command.CommandType.MessageOwner != MessageOwner.LocalClasses)
                    if (State != RemoteCommunicationSystemState.Resetting || command.CommandType != (TransportNameBase)CommandName.ResetSystem)
                        throw new InvalidOperationException($"The router state {State} is not ready to handle this command {command.CommandType}");

            var commandId = command.Id;

            // The using block disposes the pending command after the result is returned or an
            // exception leaves the method.
            using (var pendingCommand = new PendingCommand(commandId, command))
            {
                // The entry is registered before sending. A reply that arrives before the wait
                // starts still finds its entry.
                PendingCommands[commandId] = pendingCommand;
                var commandRoot = CreateCommandRootFromCommand(command, commandId);
                Logger.Debug($"Sending {command.CommandType}, Id: {command.Id}");

                var timer = Stopwatch.StartNew();
                // The reset command is awaited directly. Every other command is sent from a
                // thread-pool task through Task.Run.
                if (command.CommandType == (TransportNameBase)CommandName.ResetSystem)
                {
                    await base.SendAsync(commandRoot).ConfigureAwait(false);
                }
                else
                {
                    await Task.Run(async () => await base.SendAsync(commandRoot).ConfigureAwait(false)).ConfigureAwait(false);
                }

                await WaitForCommandResponse(pendingCommand, timeout).ConfigureAwait(false);
                timer.Stop();
                LogPerformance(command, commandId, timer.Elapsed);

                // The response matched by Id is cast to T. A response of another type throws
                // InvalidCastException.
                return (T)pendingCommand.Response;
            }
        }

        public Task SendAsync(EventBase eventbase)
        {
            var commands = new CommandRoot
            {
                Events = new[] { eventbase },
                Origin = CommandOrigin.Central
            };

            return base.SendAsync(commands);
        }

        /// <summary>
        /// Wraps the single command in a root whose origin is Central.
        /// </summary>
        private CommandRoot CreateCommandRootFromCommand(CommandBase command, Guid commandId)
        {
            command.Id = commandId;
            var commands = new CommandRoot
            {
                Commands = new[] { command },
                Origin = CommandOrigin.Central
            };

            return commands;
        }

        /// <summary>
        /// On timeout, the entry is removed before TimeoutException is thrown. EndResetAsync
        /// catches that exception to retry the reset.
        /// </summary>
        private async Task WaitForCommandResponse(PendingCommand pendingCommand, TimeSpan timeout)
        {
            if (!await pendingCommand.Wait(timeout).ConfigureAwait(false))
            {
                Logger.Error($"Timeout ({timeout}) waiting for response to command {pendingCommand.Command.CommandType}, Id: {pendingCommand.Command.Id}");
                PendingCommands.TryRemove(pendingCommand.Id, out PendingCommand _);
                Logger.Debug($"Command id {pendingCommand.Id} removed (E)");
                throw new TimeoutException($"Timed out waiting for response to command {pendingCommand.Command.CommandType}, Id: {pendingCommand.Command.Id}");
            }

            PendingCommands.TryRemove(pendingCommand.Id, out PendingCommand _);
            Logger.Debug($"Command id {pendingCommand.Id} removed");

        }

        protected override async Task OnCommandRootReceived(CommandRoot root)
        {
            // A root with the wrong origin is logged at Fatal level but is still processed.
            if (root.Origin != CommandOrigin.Peripheral)
            {
                Logger.WriteLog(LogLevel.Fatal, $"Unexpected origin for command received: {root.Origin}. Expected: Peripheral");
            }

            // While Resetting, a root is dropped unless it holds a ResetSystem response. For
            // example, a root carrying only events is ignored.
            if (State == RemoteCommunicationSystemState.Resetting && !root.Responses.Any(x => (TransportNameBase)x.ResponseType == (TransportNameBase)ResponseName.ResetSystem))
            {
                Logger.Warn($"State=Resetting. Ignoring command={root}");
                return;
            }

            await ProcessRawCommandRoot(root).ConfigureAwait(false);
        }

        protected override async Task ProcessPacket(CommandRoot root)
        {
            var packets = root.CreateDispatchItems();
            foreach (var packet in packets)
            {
                await DispatchPacket(packet).ConfigureAwait(false);
            }
        }

        internal override async Task<IEnumerable<ResponseBase>> ProcessPacket(DispatchItem item)
        {
            await DispatchPacket(item).ConfigureAwait(false);
            // This overload dispatches one item and answers with a HandledResponse that carries
            // the item's Id.
            return new[] { new HandledResponse { Id = item.Id } };
        }

        private async Task DispatchPacket(DispatchItem item)
        {
            // Before Live, only LocalClasses items, and while Resetting the reset reply (the only
            // root let through then), reach the dispatcher or the pending commands. Other events
            // and responses are silently dropped.
            if (State == RemoteCommunicationSystemState.Live || State == RemoteCommunicationSystemState.Resetting || item.MessageOwner == MessageOwner.LocalClasses)
            {
                if (item.Item is EventBase evt)
                {
                    await DispatchEvent(evt).ConfigureAwait(false);
                }
                if (item.Item is ResponseBase rsp)
                {
                    DispatchResponse(rsp);
                }
            }

            // Commands are never dispatched on the central side. They are logged as errors in
            // every state.
            if (item.Item is CommandBase command)
            {
                Logger.Error($"Unexpected Command(s) received: {command.CommandType}");
            }
        }

        private void DispatchResponse(ResponseBase response)
        {
            // A response with no pending entry is only warned about. This happens, for example,
            // when it arrives after a timeout has removed the entry.
            if (PendingCommands.TryGetValue(response.Id, out PendingCommand command))
            {
                Logger.Debug($"Response {response.ResponseType} with Id {response.Id} received. Signalling response");
                command.SetSignalResponse(response);
            }
            else
            {
                Logger.Warn($"Unknown Response {response.ResponseType} with Id {response.Id} received!");
            }
        }

        private async Task DispatchEvent(EventBase evt)
        {
            if (_eventDispatcher != null)
            {
                await _eventDispatcher.DispatchEvent(evt).ConfigureAwait(false);
            }
            else
            {
                throw new InvalidOperationException("Event dispatcher not setup");
            }
        }

        public override Task BeginResetAsync()
        {
            Logger.Debug($"Reset begin");
            // In Resetting, SendAsync accepts only ResetSystem, and received roots without a reset
            // reply are dropped.
            State = RemoteCommunicationSystemState.Resetting;

            return Task.CompletedTask;
        }

        public override async Task EndResetAsync()
        {
            // Entries left by earlier sends are discarded, so late replies to them are logged as
            // unknown.
            PendingCommands.Clear();
            DispatchStrategy.Reset();

            // Each failed reply or timeout uses one of five attempts, and other exceptions
            // propagate. For example, three timeouts followed by a success reach Live on the
            // fourth send.
            var maxRetries = 5;
            ResetSystemResponse response = null;
            while (maxRetries > 0)
            {
                try
                {
                    response = await SendAsync<ResetSystemResponse>(new ResetSystemCommand(), _settings.ResetSystemSendCommandTimeout).ConfigureAwait(false);
                    if (response.IsSuccess())
                    {
                        State = RemoteCommunicationSystemState.Live;
                        Logger.Debug("Reset performed successfully");
                        return;
                    }

                    maxRetries--;
                }
                catch (TimeoutException)
                {
                    maxRetries--;
                }
            }

            // In Unknown, SendAsync rejects every command. The error reports the last reply
            // received, even if later attempts timed out; only when every attempt timed out is the
            // generic message thrown.
            State = RemoteCommunicationSystemState.Unknown;
            if (response != null)
            {
                Logger.Error("Problem while resetting peripheral, code: " + response.ErrorCode + " - message: " + response.ErrorMessage);
                throw new InvalidOperationException($"Reset of peripheral unit completed with errors: {response.ErrorCode} - {response.ErrorMessage}");
            }
            else
            {
                throw new InvalidOperationException("Reset of peripheral unit completed with errors");
            }
        }
    }
}
