using System;

namespace CyveZo.Algorithm.Dooku1.Calibration
{
    /// <summary>
    /// Contains event details
    /// </summary>
    public class DirectionalityCalibrationEventArgs : EventArgs
    {
        /// <summary>
        /// Current event state 
        /// indicates the current state and action. This can be necessary for any meaningful response 
        /// to this event.
        /// </summary>
        public DirectionalityCalibrationEventState State;

        /// <summary>
        /// Defines how this instance should be treated. This multi-purpose member may
        /// provide status information, provide user information, indicate that software
        /// reads or writes to the device, indicate that software waits action from the user, 
        /// multiple combinations are possible.
        /// </summary>
        public DirectionalityCalibrationMessageType MessageType;

        /// <summary>
        /// Contains a message providing event details
        /// </summary>
        public string Message;

        /// <summary>
        /// Contains the fieldname that focus is brought upon
        /// </summary>
        public string FieldName;
    }
}
