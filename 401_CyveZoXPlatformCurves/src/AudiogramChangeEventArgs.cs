using System;
using CyveZo.XPlatform.Common;

namespace CyveZo.XPlatform.Curves
{
    /// <summary>
    /// Raised for an audiogram change on one ear.
    /// </summary>
    public class AudiogramChangeEventArgs : EventArgs
    {
        public AudiogramChangeEventArgs(EarSide side)
        {
            Side = side;
        }

        public EarSide Side { get; private set; }
    }
}
