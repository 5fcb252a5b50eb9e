/*
 * Carries the frequency and intensity of a changed measured point to event handlers; both are
 * fixed at construction.
 */
using System;

namespace CyveZo.Fuse.UI.Pediatrics
{
    public class MeasuredPointChangedEventArgs : EventArgs
    {
        public MeasuredPointChangedEventArgs(double frequency, double intensity)
        {
            Frequency = frequency;
            Intensity = intensity;
        }

        public double Frequency { get; private set; }
        public double Intensity { get; private set; }
    }
}
