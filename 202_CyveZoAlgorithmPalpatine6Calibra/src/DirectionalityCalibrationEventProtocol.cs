/*
 * Raises MessageEvent with a shared event-args object whose Message each send overwrites; every
 * SendEvent overload ends in SendEvent(string).
 */
namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class DirectionalityCalibrationEventProtocol
    {
        /// <summary>
        /// Last arguments sent; SendEvent() resends them but replaces their Message with an empty
        /// string.
        /// </summary>
        protected DirectionalityCalibrationEventArgs state;
        protected DirectionalityCalibrationStatus protocolStatus = new DirectionalityCalibrationStatus();

        protected void SetProtocolStatusAsync(string message, DirectionalityCalibrationStatusCode code)
        {
            if (protocolStatus != null)
            {
                protocolStatus.Message = message;
                protocolStatus.Code = code;
            }
        }

        public event DirectionalityCalibrationMessageEvent MessageEvent;

        protected void SendEvent()
        {
            SendEvent(this.state, "");
        }

        protected void SendEvent(DirectionalityCalibrationEventArgs newState)
        {
            SendEvent(newState, "");
        }
        protected void SendEvent(string message)
        {
            this.state.Message = message;

            // Without subscribers the message is still stored in state, but no one is notified.
            if (this.MessageEvent != null)
                this.MessageEvent(this, this.state);
        }
        protected void SendEvent(DirectionalityCalibrationEventArgs newState, string message)
        {
            this.state = newState;
            this.SendEvent(message);
        }
    }
}
