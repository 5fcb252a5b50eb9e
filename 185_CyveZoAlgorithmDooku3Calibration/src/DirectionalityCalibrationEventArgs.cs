using System;

namespace CyveZo.Algorithm.Dooku3.Calibration
{
    /// <summary>
    /// Event data passed to DirectionalityCalibrationMessageEvent handlers. Fields are public and
    /// mutable, so a handler sees whatever the sender set before raising the event.
    /// </summary>
    public class DirectionalityCalibrationEventArgs : EventArgs
    {
        #region Public interface

        /// <summary>
        /// The reached stated
        /// </summary>
        public DirectionalityCalibrationEventState State;

        /// <summary>
        /// The sort of message to be shown
        /// </summary>
        public DirectionalityCalibrationMessageType MessageType;

        /// <summary>
        /// The message to be shown
        /// </summary>
        public string Message;

        #region iOS directionality test only
        /// <summary>
        /// The name of the field where to write in the GUI.
        /// </summary>
        public string FieldName;
        #endregion

        #endregion
    }
}
