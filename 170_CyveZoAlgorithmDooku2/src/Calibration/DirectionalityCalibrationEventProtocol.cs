namespace CyveZo.Algorithm.Dooku2.Calibration
{
    /// <summary>
    /// Base for classes that report calibration progress through MessageEvent. State holds the last
    /// event arguments sent.
    /// </summary>
    public class DirectionalityCalibrationEventProtocol
    {
        protected DirectionalityCalibrationEventArgs State;

        /// <summary>
        /// Set protocol status
        /// </summary>
        /// <param name="message">The message</param>
        /// <param name="code">status code</param>
        protected void SetProtocolStatusAsync(string message, DirectionalityCalibrationStatusCode code)
        {
            // This only updates ProtocolStatus. No event is raised, nothing is awaited, and a null
            // status is ignored.
            if (ProtocolStatus == null) return;
            ProtocolStatus.Message = message;
            ProtocolStatus.Code = code;
        }

        /// <summary>
        /// Gets or sets the MessageEvent.
        /// </summary>
        /// <value>The MessageEvent.</value>
        public event DirectionalityCalibrationMessageEvent MessageEvent;

        /// <summary>
        /// Sends the event.
        /// </summary>
        protected void SendEvent()
        {
            // Resends the current State and clears its message to "".
            SendEvent(State, "");
        }

        /// <summary>
        /// Sends the event.
        /// </summary>
        /// <param name="newState">The new state.</param>
        protected void SendEvent(DirectionalityCalibrationEventArgs newState)
        {
            SendEvent(newState, "");
        }

        /// <summary>
        /// Sends the event.
        /// </summary>
        protected void SendEvent(string message)
        {
            // State must already be set. This overload writes into it before raising the event.
            State.Message = message;
            // The event is raised only when there are subscribers. State is updated either way.
            if (MessageEvent != null)
            {
                MessageEvent(this, State);
            }
        }

        /// <summary>
        /// Sends the event.
        /// </summary>
        /// <param name="newState">The new state.</param>
        /// <param name="message">The message</param>
        protected void SendEvent(DirectionalityCalibrationEventArgs newState, string message)
        {
            State = newState;
            SendEvent(message);
        }

        protected DirectionalityCalibrationStatus ProtocolStatus = new DirectionalityCalibrationStatus();
    }
}
