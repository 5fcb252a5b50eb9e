namespace CyveZo.Fuse.DeviceManager.UI.Common
{
    /// <summary>
    /// A state the state machine (Sender) hands to the dialog's view-model step command.
    /// </summary>
    public class ConnectionViewModelStateParameter
    {
        public object Sender { get; private set; }
        public ConnectionViewModelStates ConnectionState { get; private set; }

        public ConnectionViewModelStateParameter()
        {
        }

        public ConnectionViewModelStateParameter(object sender, ConnectionViewModelStates connectionState)
        {
            Sender = sender;
            ConnectionState = connectionState;
        }
    }

    /// <summary>
    /// A state the state machine (Sender) hands to the dialog's connection-state command.
    /// </summary>
    public class ConnectionStateParameter
    {
        public object Sender { get; private set; }
        public ConnectionStates ConnectionState { get; private set; }

        public ConnectionStateParameter(object sender, ConnectionStates connectionState)
        {
            Sender = sender;
            ConnectionState = connectionState;
        }
    }
}
