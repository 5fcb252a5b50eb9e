/*
 * Carries the state, message type, text and field name passed with each calibration message event.
 */
using System;


namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    public class DirectionalityCalibrationEventArgs : EventArgs
    {
        public DirectionalityCalibrationEventState State;
        public DirectionalityCalibrationMessageType MessageType;
        public string Message;
        
        public string FieldName;
    }

}
