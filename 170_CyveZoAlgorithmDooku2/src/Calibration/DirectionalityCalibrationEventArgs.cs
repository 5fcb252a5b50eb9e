/*
 * Carries one calibration event: its state, the kind of message, its text and, for text prompts,
 * the name of the field to fill.
 */
using System;
using MathNet.Numerics.LinearAlgebra;


namespace CyveZo.Algorithm.Dooku2.Calibration
{
    public class DirectionalityCalibrationEventArgs : EventArgs
    {
        public DirectionalityCalibrationEventState State;
        public DirectionalityCalibrationMessageType MessageType;
        public string Message;
        public string FieldName;
    }
    
}
