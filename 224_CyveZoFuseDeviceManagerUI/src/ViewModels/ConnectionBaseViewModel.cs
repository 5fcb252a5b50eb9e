/*
 * Holds a connection state machine and a string service for view models, passing them to
 * BaseViewModel with a close command. The constructors chain from fewest to most arguments, with
 * each missing argument defaulting to null.
 */
using System;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ConnectionBaseViewModel : BaseViewModel, IDisposable
    {
        public StateMachine StateMachine { get; set; }

        public ConnectionBaseViewModel()
            : this(null)
        {

        }

        public ConnectionBaseViewModel(IStringServiceManager stringService)
            : this(stringService, null)
        {

        }

        /// <summary>
        /// The close command is taken from the state machine's CloseCommand, or is null when no
        /// machine is given.
        /// </summary>
        public ConnectionBaseViewModel(IStringServiceManager stringService, StateMachine connectionStateMachine)
            : this(stringService, connectionStateMachine,
            connectionStateMachine == null ? null : connectionStateMachine.CloseCommand)
        {
            StringService = stringService;
            StateMachine = connectionStateMachine;
        }

        public ConnectionBaseViewModel(IStringServiceManager stringService, StateMachine connectionStateMachine, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            StringService = stringService;
            StateMachine = connectionStateMachine;
        }

        /// <summary>
        /// Because this is declared with new, a call made through a BaseViewModel reference does
        /// not reach this method. Calls through IDisposable do reach it, and it only forwards to
        /// the base Dispose.
        /// </summary>
        public new void Dispose()
        {
            base.Dispose();
        }
    }
}
