/*
 * Event data carrying a requested TargetData, which can only be set from inside the class.
 */
using Privevex.IMC2.DataDefinitions;
using CyveZo.XPlatform.Curves;
using System;

namespace CyveZo.Fuse2.AutoREM2.Backend
{
    public class TargetCurveRequestedEventArgs : EventArgs
    {
        public TargetData TargetData { get; private set; }

        public TargetCurveRequestedEventArgs(TargetData targetData)
        {
            this.TargetData = targetData;
        }
    }
}
