/*
 * Drives the start of a live-assistance session for a state-machine context. Initialize stores the
 * context, subscribes to teleaudiology session updates and publishes a HandoverBLE command on the
 * remote fitting data channel. The session handler then reacts to the reported weblink status by
 * starting the web link, continuing the state machine with a read-only flag, or requesting
 * termination. Dispose removes the subscription.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.OpenTok.Signals;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public sealed class LiveAssistanceInitializer : ILiveAssistanceInitializer
    {
        private IFuseContext _Context;
        private readonly IEventAggregator _EventAggregator;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        public LiveAssistanceInitializer(IEventAggregator eventAggregator
            , IFittingAPIConnectionHandler connectionHandler)
        {
            _EventAggregator = eventAggregator;
            _ConnectionHandler = connectionHandler;
        }

        /// <summary>
        /// Subscribing before publishing means a session update sent in reply to the handover
        /// command finds the handler already attached. The context has to be set first because two
        /// handler branches use it.
        /// </summary>
        public void Initialize(IFuseContext context)
        {
            _Context = context;
            SubcribeToEvents();
            StartHandoverBLE();
        }

        private void StartHandoverBLE()
        {
            _EventAggregator.GetEvent<TeleAudiologySendRemoteDataEvent>().Publish(new EventArgs<DataChannel,object>(DataChannel.RemoteFittingData, CommandType.HandoverBLE));
        }

        private void SubcribeToEvents()
        {
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>().Subscribe(OnTeleaudiologySession);
        }

        private void UnsubcribeFromEvents()
        {
            _EventAggregator?.GetEvent<TeleaudiologySessionEvent>().Unsubscribe(OnTeleaudiologySession);
        }

        /// <summary>
        /// A null argument or any status other than the three listed matches no case and is
        /// ignored.
        /// </summary>
        private void OnTeleaudiologySession(ITeleAudiologyViewModel? arg)
        {
            switch (arg?.WeblinkStatus)
            {
                case WeblinkStatus.HandoverBLEDone:
                    _ConnectionHandler.InitializeWebLink().Await();
                    break;

                case WeblinkStatus.Connected:
                    Continue(arg.CanReadFromDataBase).Await();
                    break;

                case WeblinkStatus.TimedOut:
                    _Context.RequestTermination().Await();
                    break;
            }
        }

        /// <summary>
        /// The flag is inverted: canReadFromDatabase false yields IsReadOnlyForTSGDevice true, and
        /// the parameters go to the context's action-performed notification.
        /// </summary>
        private Task Continue(bool canReadFromDatabase)
        {
            var parameters = new ParameterCollection()
            {
                { "IsReadOnlyForTSGDevice", !canReadFromDatabase },
            };
            return _Context.RaiseActionPerformed(parameters);
        }

        public void Dispose()
        {
            UnsubcribeFromEvents();
        }
    }
}
