/*
 * Event data holding left and right signal strengths as integers, fixed at construction; the
 * constructor takes left before right.
 */
using System;

namespace CyveZo.Fuse3.Shared.Common
{
    public class SignalStrengthEventArgs : EventArgs
    {
        public SignalStrengthEventArgs(int leftSignalStrength, int rightSignalStrength)
        {
            LeftSignalStrength = leftSignalStrength;
            RightSignalStrength = rightSignalStrength;
        }
        public int LeftSignalStrength { get; private set; }
        public int RightSignalStrength { get; private set; }
    }
}
